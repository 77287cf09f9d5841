/*
 * Tests SCPartner's server start and stop, and its file logger. The first test runs SCPServer.Main
 * on its own STA thread with a temporary config and polls the static sd until it is started. It
 * then checks the debug log line and stops the server through the tray menu. The second test
 * drives ServerLogger directly to check level filtering, removal of old logs and cached writes.
 */
using System;
using System.IO;
using System.Threading;
using CrtImplementationDetails;
using SCPartner;
using Xunit;

public class ServerTests
{
    [Fact]
    public void Starter_logger_og_avslutter()
    {
        string conf = Path.Combine(Path.GetTempPath(), "scp" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(conf, "<SCPartnerServerConfiguration><MelrefenPath>x</MelrefenPath><LogDebugMessages>true</LogDebugMessages></SCPartnerServerConfiguration>");
        // sd is static, so it is cleared first; otherwise the poll below could see an earlier
        // run's instance.
        SCPServer.sd = null;
        Thread t = new Thread(() => SCPServer.Main(new[] { conf }));
        // The server shows a Windows Forms tray icon with a menu, which needs a single-threaded
        // apartment set before Start.
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // Polls up to 300 times at 100 ms, about 30 seconds, for the server to exist and report
        // Started.
        for (int i = 0; i < 300 && (SCPServer.sd == null || !SCPServer.sd.Started); i++)
            Thread.Sleep(100);
        Assert.True(SCPServer.sd.db_open);
        string logfil = Directory.GetFiles(Path.Combine(SCPServer.sd.CurrentPath, "log"))[0];
        Assert.Contains("|Debug|dbworker|SCPartner startet|dbworker ()", File.ReadAllText(logfil));

        // Clicking the first tray menu item ends Main, so the thread must finish within 10 seconds
        // and the database worker must have stopped.
        SCPServer.sd.notifyIcon.ContextMenuStrip.Items[0].PerformClick();
        Assert.True(t.Join(10000));
        Assert.False(SCPServer.sd.dbworker.IsAlive);
        ((EventHandler)ModuleUninitializer._ModuleUninitializer.Peek()).Invoke(null, EventArgs.Empty);
        Assert.False(SCPServer.sd.db_open);
    }

    [Fact]
    public void Logger_skriver_filtrerer_holder_igjen_og_sletter_gamle_filer()
    {
        string dir = Path.Combine(Path.GetTempPath(), "scp" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string gammel = Path.Combine(dir, "gammel.log"), ny = Path.Combine(dir, "ny.log");
        File.WriteAllText(gammel, "");
        File.WriteAllText(ny, "");
        // Mono takes the creation time from the older of the write and change times.
        File.SetLastWriteTime(gammel, DateTime.Today.AddDays(-8));
        // One file is eight days old and one seven, against MaxLogAge 7.
        File.SetLastWriteTime(ny, DateTime.Today.AddDays(-7));
        ServerLogger logger = new ServerLogger(dir, new SCPartnerServerConfiguration { MaxLogAge = 7 });
        DateTime when = new DateTime(2026, 12, 1, 14, 5, 9, 370);

        // A level-0 entry is not written and removes nothing, so only the two old files remain.
        logger.LogAdd(when, 0, "task", "debug av");
        Assert.Equal(2, Directory.GetFiles(dir).Length);
        // A level-1 entry writes today's file and deletes the eight-day file but keeps the
        // seven-day one.
        logger.LogAdd(when, 1, "task", "melding");
        Assert.False(File.Exists(gammel));
        Assert.True(File.Exists(ny));
        string dagens = Path.Combine(dir, "SCPartner" + DateTime.Today.ToString("yyyyMMdd") + ".log");
        Assert.Equal(logger.ToString(new LogEntry(when, 1, "task", "", "melding")), File.ReadAllText(dagens));

        logger.use_caching = true;
        // With caching on, 99 further entries stay in memory and the file keeps one line; the
        // hundredth writes them all, giving 1 + 100 = 101.
        for (int i = 0; i < 99; i++)
            logger.LogAdd(when, 1, "task", "x");
        Assert.Single(File.ReadAllLines(dagens));
        logger.LogAdd(when, 1, "task", "x");
        Assert.Equal(101, File.ReadAllLines(dagens).Length);
    }
}
