/*
 * Tests ScheduleSyncItem in both directions. One direction reads a schedule row from an SC
 * database built from SQL. The other reads an activity from the order database, then checks the
 * export decision and deletion. FraSC opens and reads one schedule by id, Post exposes a named
 * record as a raw pointer, and Aktivitet builds an employee, participant and activity chain tied
 * to a job.
 */
using System;
using SCImpExpNET;
using Xunit;

public unsafe class ScheduleSyncItemTests
{
    /// <summary>
    /// Returns the item's named record as a raw pointer, so the asserts can read its struct members
    /// directly.
    /// </summary>
    static ordpunktbelast* Post(ScheduleSyncItem s, string navn)
    {
        return (ordpunktbelast*)Felles.Peker(s, navn);
    }

    static ScheduleSyncItem FraSC(CSCImpExpNET sci, int id)
    {
        CSCSchedule schd = new CSCSchedule(sci);
        // Open must run before ReadFromSC so the item reads the row that matches the ScheduleID
        // filter.
        schd.Open("ScheduleID = " + id, "");
        ScheduleSyncItem s = new ScheduleSyncItem();
        s.ReadFromSC(schd);
        return s;
    }

    /// <summary>An activity of job in the order database, with its participant and that one's employee.</summary>
    static uint Aktivitet(uint job, short status, int scid, byte endret)
    {
        uint m = Felles.Ny(0x2745, new medarb { ansnr = 12, status = status });
        uint d = Felles.Ny(0x2893, new deltaker { ansnr = 12 }, 0x4FB0, m);
        uint a = Felles.Ny(0x2892, new ordpunktbelast { scid = scid, endret = endret }, 0x4FB1, d);
        // A non-zero return from connecting the job fails the test before the activity is used.
        Assert.Equal(0, Module1.r_connect(0x4F06, &job));
        return a;
    }

    [Fact]
    public void Fra_SC_fra_ordredatabasen_eksport_og_sletting()
    {
        CSCImpExpNET sci = Felles.SC("INSERT INTO Employee VALUES (1, '12'); INSERT INTO Assignment VALUES (1, '1234;5');"
            + "INSERT INTO Schedule VALUES (7, '77', 'Service', '2026-12-01 08:30', '2026-12-01 10:15', 1, 1);");
        ScheduleSyncItem s = FraSC(sci, 7);
        ordpunktbelast* start = Post(s, "StartRec");
        Assert.Equal("Service", Module1.sk(start->beskrivelse));
        // The date is stored as the whole-day part of the OLE Automation date, cast to ushort.
        Assert.Equal((ushort)new DateTime(2026, 12, 1).ToOADate(), start->dato);
        // Times are minutes since midnight: 08:30 gives 8*60+30 = 510, and 10:15 gives 615 on the
        // end record.
        Assert.Equal(510, start->starttid);
        Assert.Equal(615, Post(s, "SluttRec")->slutttid);
        Assert.Equal(7, start->scid);
        Assert.Equal(77, start->extid);
        Assert.Equal(12, Felles.Felt(s, "AnsattNr"));
        // The assignment text '1234;5' splits at the semicolon into order 1234 and point "5", and
        // a present point marks the order as a job.
        Assert.Equal(1234, Felles.Felt(s, "OrdreNr"));
        Assert.Equal("5", Felles.Felt(s, "PunktNr"));
        Assert.Equal(true, Felles.Felt(s, "SCOrdreErJobb"));

        Felles.NyDatabase();
        uint job = Felles.Ny(0x282D, new ordpunkt());
        uint aktiv = Aktivitet(job, 0, 0, 0);
        s = new ScheduleSyncItem();
        // Zero means the read worked; with status 0, no scid and no change flag, the activity
        // still needs export.
        Assert.Equal(0, s.ReadFromMelrefen(aktiv));
        Assert.True(s.NeedExport());
        int res = 0;
        s.SlettAktivitet(&res);
        Assert.Equal(0, res);
        // After deletion, only the job can still be made current, and the 0x4F06 set and a
        // participant record are still found.
        Assert.Equal(-1, Module1.r_crset(&aktiv));
        Assert.Equal(0, Module1.r_crset(&job));
        Assert.Equal(1, Module1.r_findfm(0x4F06));
        Assert.Equal(1, Module1.r_recfrst(0x2893));
    }

    [Fact]
    public void Oppdrag_uten_punkt_og_ansatt_uten_nummer()
    {
        CSCImpExpNET sci = Felles.SC("INSERT INTO Employee VALUES (1, '12'), (2, '');"
            + "INSERT INTO Assignment VALUES (1, '1234'), (2, '1234;');"
            + "INSERT INTO Schedule VALUES (1, NULL, '', NOW(), NOW(), 1, 1), (2, NULL, '', NOW(), NOW(), 1, 2), (3, NULL, '', NOW(), NOW(), 2, 1);");
        ScheduleSyncItem s = FraSC(sci, 1);
        Assert.Equal(1234, Felles.Felt(s, "OrdreNr"));
        // With no semicolon the point stays null, and with a trailing one it becomes an empty
        // string; neither counts as a job.
        Assert.Null(Felles.Felt(s, "PunktNr"));
        Assert.Equal(false, Felles.Felt(s, "SCOrdreErJobb"));
        s = FraSC(sci, 2);
        Assert.Equal(1234, Felles.Felt(s, "OrdreNr"));
        Assert.Equal("", Felles.Felt(s, "PunktNr"));
        Assert.Equal(false, Felles.Felt(s, "SCOrdreErJobb"));
        // Schedule 3 points at employee 2, whose number is empty, so reading it throws
        // FormatException.
        Assert.Throws<FormatException>(() => FraSC(sci, 3));
    }

    [Fact]
    public void Eksport_etter_status_scid_og_endring_og_sletting_etter_feil()
    {
        Felles.NyDatabase();
        uint job = Felles.Ny(0x282D, new ordpunkt());
        ScheduleSyncItem s = new ScheduleSyncItem();
        // Status 2 is not exported even without an scid.
        s.ReadFromMelrefen(Aktivitet(job, 2, 0, 0));
        Assert.False(s.NeedExport());
        // An activity that already has an scid is not exported until its change flag is set.
        s.ReadFromMelrefen(Aktivitet(job, 0, 5, 0));
        Assert.False(s.NeedExport());
        uint aktiv = Aktivitet(job, 0, 5, 1);
        s.ReadFromMelrefen(aktiv);
        Assert.True(s.NeedExport());

        // With res already non-zero, SlettAktivitet leaves both res and the activity record as
        // they were.
        int res = 5;
        s.SlettAktivitet(&res);
        Assert.Equal(5, res);
        Assert.Equal(0, Module1.r_crset(&aktiv));
    }
}
