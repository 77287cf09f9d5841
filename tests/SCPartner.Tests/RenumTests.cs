/*
 * Checks that KundeRenum and LeverRenum renumber customers and suppliers in the order database.
 * They also update the matching IDExt values in SC's Customer and Supplier tables in MariaDB.
 * Covers numbers already taken in SC, a customer with no SC row, a save that SC holds back and
 * then refuses, and a supplier number that is taken in the order database.
 */
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using Xunit;

public unsafe class RenumTests
{
    /// <summary>The numbers of the records of type rec, in address order.</summary>
    static string Numre(int rec)
    {
        string s = "";
        kunder k;   // the larger record; kundenr and levernr come first
        for (int r = Module1.r_recfrst(rec); r == 0; r = Module1.r_recnext(rec))
        {
            Module1.r_recread(rec, &k);
            s += k.kundenr + " ";
        }
        return s.Trim();
    }

    [Fact]
    public void Kunder_omnummereres_i_begge_systemer_etter_begge_metoder()
    {
        Felles.NyDatabase();
        foreach (int nr in new[] { 30, 10, 20 })
            Felles.Ny(0x27DF, new kunder { kundenr = nr });
        var sci = Felles.SC("INSERT INTO Customer (CustomerIDExt, CompanyLastname) VALUES ('30', 'C'), ('10', 'A'), ('20', 'B');");
        const string sc = "SELECT GROUP_CONCAT(CustomerIDExt ORDER BY CompanyLastname SEPARATOR ' ') FROM Customer";

        // With these arguments, every number is raised by 100: 30 → 130, 10 → 110, 20 → 120.
        using (KundeRenum kr = new KundeRenum(sci, 0, 0, 100))
            Assert.Equal(0, kr.Renum());
        Assert.Equal("130 110 120", Numre(0x27DF));
        Assert.Equal("110 120 130", Felles.Sql(sc));

        // The numbers are reassigned from 1 in order of the old numbers: 110 → 1, 120 → 2, 130 →
        // 3. Read in address order, that gives 3 1 2.
        using (KundeRenum kr = new KundeRenum(sci, 1, 1, 0))
            Assert.Equal(0, kr.Renum());
        Assert.Equal("3 1 2", Numre(0x27DF));
        Assert.Equal("1 2 3", Felles.Sql(sc));
        Assert.Contains("Omnummerert 3 av 3 kunder, 3 midlertidige nr", Felles.Logg());
    }

    [Fact]
    public void Kunde_med_duplikat_i_SC_faar_neste_ledige_nummer_og_kunde_uten_SC_flyttes_bare_her()
    {
        Felles.NyDatabase();
        Felles.Ny(0x27DF, new kunder { kundenr = 1 });
        Felles.Ny(0x27DF, new kunder { kundenr = 2 });
        // SC already uses 3 for 'Annen'. So customer 1 ends at 4, and customer 2, which has no SC
        // row, gets 5 in the order database only.
        var sci = Felles.SC("INSERT INTO Customer (CustomerIDExt, CompanyLastname) VALUES ('1', 'A'), ('3', 'Annen');");
        using (KundeRenum kr = new KundeRenum(sci, 1, 3, 0))
            Assert.Equal(0, kr.Renum());
        Assert.Equal("4 5", Numre(0x27DF));
        Assert.Equal("4", Felles.Sql("SELECT CustomerIDExt FROM Customer WHERE CompanyLastname = 'A'"));
    }

    [Fact]
    public void Kunde_som_ikke_kan_skrives_om_etter_duplikat_i_SC_gir_feilen_videre()
    {
        Felles.NyDatabase();
        uint dba = Felles.Ny(0x27DF, new kunder { kundenr = 1 });
        var sci = Felles.SC("INSERT INTO Customer (CustomerIDExt, CompanyLastname) VALUES ('1', 'A');");
        using (var annen = new MySqlConnection(Felles.Tilkobling))
        using (KundeRenum kr = new KundeRenum(sci, 0, 0, 100))
        {
            // Another SC client is adding a customer with the temporary number -1, so the save waits.
            annen.Open();
            var tr = annen.BeginTransaction();
            new MySqlCommand("INSERT INTO Customer (CustomerIDExt, CompanyLastname) VALUES ('-1', 'Annen')", annen, tr).ExecuteNonQuery();
            Task<int> renum = Task.Run(() =>
            {
                uint d = dba;
                Module1.r_crset(&d);
                // The current record is kept per thread, so it is set on the task's own thread. It
                // is then read straight into KundeRenum's private k, the customer that
                // CustomerChgNum changes.
                Module1.r_recread(0x27DF, Felles.Peker(kr, "k"));
                return kr.CustomerChgNum(-1);
            });
            // Polls for up to 200 × 50 ms for SC's UPDATE to show up as waiting.
            for (int i = 0; i < 200 && Felles.Sql("SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE INFO LIKE 'UPDATE Customer%'") == "0"; i++)
                Thread.Sleep(50);
            // The server shuts down meanwhile, so the rewrite after the refused save fails.
            Module1.d_close();
            tr.Commit();
            // Committing the other row makes the waiting save fail, and with the database closed,
            // the rewrite returns -1.
            Assert.Equal(-1, renum.Result);
        }
    }

    [Fact]
    public void Leverandor_med_duplikat_beholder_sitt_nummer()
    {
        Felles.NyDatabase();
        uint dba = Felles.Ny(0x27ED, new lever { levernr = 1 });
        var sci = Felles.SC("INSERT INTO Supplier (SupplierIDExt, SupplierDescription) VALUES ('1', 'A'), ('2', 'Annen');");
        // Number 2 is taken in SC by 'Annen', so SC's row for A is left at -1 and the error is
        // logged, while the order database moves to 2.
        using (LeverRenum lr = new LeverRenum(sci, 0, 0, 1))
            Assert.Equal(0, lr.Renum());
        Assert.Equal("2", Numre(0x27ED));
        Assert.Equal("-1", Felles.Sql("SELECT SupplierIDExt FROM Supplier WHERE SupplierDescription = 'A'"));
        Assert.Contains("|Error|Leverandør: A, levernr 1 -> 2|Feil ved lagring (duplikat...?)|", Felles.Logg());

        Felles.Ny(0x27ED, new lever { levernr = 3 });
        using (LeverRenum lr = new LeverRenum(sci, 0, 0, 0))
        {
            lever* l = (lever*)Felles.Peker(lr, "l");
            Module1.r_crset(&dba);
            Module1.r_recread(0x27ED, l);
            // Number 3 is already used in the order database. The call still returns 0, and the
            // supplier keeps 2.
            Assert.Equal(0, lr.SupplierChgNum(3));
        }
        Assert.Equal("2 3", Numre(0x27ED));
    }
}
