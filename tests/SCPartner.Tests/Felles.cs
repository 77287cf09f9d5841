using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using MySqlConnector;
using SCImpExpNET;
using SCPartner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the tests share: a new order database and a server log in a new folder, and SC rows in
/// MariaDB (loaded from stubs/SCImpExpNET/sc.sql).
/// </summary>
unsafe static class Felles
{
    public static string LogDir;
    public const string Tilkobling = "Server=127.0.0.1;User ID=sc;Password=sc;Database=sc";

    public static void NyDatabase()
    {
        LogDir = Path.Combine(Path.GetTempPath(), "scp" + Guid.NewGuid().ToString("N"));
        SCPServer.sd = new SCPServerData();
        SCPServer.sd.logger = new ServerLogger(LogDir, new SCPartnerServerConfiguration { LogDebugMessages = true });
        Module1.d_open("");
    }

    public static string Logg()
    {
        SCPServer.sd.logger.flush();
        return File.ReadAllText(Directory.GetFiles(LogDir)[0]);
    }

    /// <summary>Empties the SC tables, then runs sql; returns a connected CSCImpExpNET.</summary>
    public static CSCImpExpNET SC(string sql)
    {
        Sql("DELETE FROM Customer; DELETE FROM Supplier; DELETE FROM Employee; DELETE FROM Assignment; DELETE FROM Schedule; " + sql);
        var sci = new CSCImpExpNET();
        Assert.True(sci.Connect("127.0.0.1", 3306));
        return sci;
    }

    public static string Sql(string sql)
    {
        using (var conn = new MySqlConnection(Tilkobling))
        {
            conn.Open();
            return new MySqlCommand(sql, conn).ExecuteScalar()?.ToString();
        }
    }

    /// <summary>A new record of type rec, owned by *eier in set when set is not 0; returns its address.</summary>
    public static uint Ny<T>(int rec, T post, int set = 0, uint eier = 0) where T : unmanaged
    {
        uint dba;
        Assert.Equal(0, Module1.r_fillnew(rec, &post));
        if (set != 0)
            Assert.Equal(0, Module1.r_connect(set, &eier));
        Module1.r_crget(&dba);
        return dba;
    }

    public static T Les<T>(uint dba, int rec) where T : unmanaged
    {
        T post;
        Assert.Equal(0, Module1.r_crset(&dba));
        Assert.Equal(0, Module1.r_recread(rec, &post));
        return post;
    }

    public static object Felt(object o, string navn)
    {
        return o.GetType().GetField(navn, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>A private pointer field (Mono's Pointer.Unbox gives a wrong address).</summary>
    public static void* Peker(object o, string navn)
    {
        FieldInfo f = o.GetType().GetField(navn, BindingFlags.NonPublic | BindingFlags.Instance);
        DynamicMethod dm = new DynamicMethod(navn, typeof(IntPtr), new[] { typeof(object) }, typeof(Felles).Module, true);
        ILGenerator il = dm.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, f);
        il.Emit(OpCodes.Ret);
        return (void*)(IntPtr)dm.Invoke(null, new[] { o });
    }
}
