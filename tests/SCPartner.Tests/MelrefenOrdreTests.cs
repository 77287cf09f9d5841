/*
 * Builds a small order in the in-memory database: a customer, an order in the customer's set, an
 * optional site address, one job, and participants linked to employee records. The tests check
 * what MelrefenOrdre reads from it. The second test also checks that a write lock held by another
 * thread blocks the read, and that the reader frees its own locks afterwards.
 */
using System.Threading;
using SCPartner;
using Xunit;

public unsafe class MelrefenOrdreTests
{
    /// <summary>
    /// Addresses that NyOrdre fills in, used as expected values.
    /// </summary>
    uint ordre, kunde, job;

    /// <summary>An order of customer 100 with job "1"; the order has participant 7 as main one.</summary>
    void NyOrdre(bool vareadresse, short egenDeltakerliste)
    {
        Felles.NyDatabase();
        kunder k = new kunder { kundenr = 100 };
        Module1.ks("Kari Kunde", k.navn, 41);
        Module1.ks("Kundeveien 1", k.adresse, 41);
        kunde = Felles.Ny(0x27DF, k);
        ordre o = new ordre { ordrenr = 5000, hovedansnr = 7 };
        Module1.ks("lekkasje", o.stikkord, 41);
        ordre = Felles.Ny(0x283E, o, 0x4F14, kunde);
        if (vareadresse)
        {
            vareadr v = new vareadr();
            Module1.ks("Byggeplass", v.adresse, 41);
            // Without this record, the order falls back to the customer's address, as checked at
            // the end of the second test.
            Felles.Ny(0x2825, v, 0x4ECE, ordre);
        }
        ordpunkt op = new ordpunkt { scid = 3, egendeltakerliste = egenDeltakerliste };
        Module1.ks("1", op.jobbnr, 11);
        job = Felles.Ny(0x282D, op, 0x4F02, ordre);
        // Participant 7 belongs to the order (set 0x4FAE) as main one; participant 8 belongs to
        // the job (set 0x4FAF).
        Deltaker(7, 1, ordre, 0x4FAE);
        Deltaker(8, 0, job, 0x4FAF);
    }

    static void Deltaker(int ansnr, short hovedans, uint eier, int set)
    {
        medarb m = new medarb { ansnr = ansnr };
        Module1.ks("Ansatt " + ansnr, m.navn, 41);
        uint ma = Felles.Ny(0x2745, m);
        // scid is 40 + ansnr, so participant 8 gets 48, as checked in the first test.
        uint d = Felles.Ny(0x2893, new deltaker { ansnr = ansnr, hovedans = hovedans, scid = 40 + ansnr }, set, eier);
        // Ny leaves the new participant current, so this makes it a member of its employee in set
        // 0x4FB0.
        Assert.Equal(0, Module1.r_connect(0x4FB0, &ma));
    }

    MelrefenOrdre LesJob(MelrefenOrdre mo)
    {
        ordpunkt op = Felles.Les<ordpunkt>(job, 0x282D);
        Assert.Equal(0, mo.lesJobData(&op));
        return mo;
    }

    [Fact]
    public void Leser_ordre_kunde_vareadresse_jobb_og_deltakere()
    {
        NyOrdre(true, 0);
        MelrefenOrdre mo = new MelrefenOrdre();
        Assert.Equal(0, mo.lesOrdreGenerellInfo(ordre, false));
        Assert.Equal(5000, mo.ordrenr);
        Assert.Equal("lekkasje", mo.Stikkord);
        Assert.Equal(kunde, mo.kundedba);
        Assert.Equal("Kari Kunde", mo.kunde.Navn);
        Assert.Equal("Byggeplass", mo.SiteAdress);
        Assert.False(mo.SiteIsCustAdress);
        LesJob(mo);
        MelrefenJobList j = Assert.Single(mo.JobbListe);
        Assert.Equal(job, j.Addr);
        Assert.Equal("1", j.Jobbnr);
        // With egendeltakerliste 0, the order's participant 7 comes first, then the job's own
        // participant 8. With 1, as in the second test, only 8 is listed.
        Assert.Equal(new[] { 7, 8 }, j.Deltakere.ConvertAll(d => d.ansnr).ToArray());
        Assert.Equal("Ansatt 8", j.Deltakere[1].Navn);
        Assert.Equal(48, j.Deltakere[1].scid);
        Assert.Equal(7, j.hovedansnr);
        Assert.Contains("|Les ordredata. DBAddr = " + ordre + "|", Felles.Logg());
    }

    [Fact]
    public void Venter_paa_laas_og_frigir_sine_egne()
    {
        NyOrdre(false, 1);
        int annen = 0;
        // The thread ends without freeing its lock, and locks are kept by task id, so the lock
        // stays in place.
        Thread t = new Thread(() => { annen = Module1.Currtask; Module1.r_locklist('w', new[] { 0x283E, 0 }); });
        t.Start();
        t.Join();
        MelrefenOrdre mo = new MelrefenOrdre();
        // The read returns -1 while another task holds the write lock.
        Assert.Equal(-1, mo.lesOrdreGenerellInfo(ordre, false));
        Module1.d_freeallA(annen);
        Assert.Equal(0, mo.lesOrdreGenerellInfo(ordre, false));
        // This lock is granted only if the read above freed the locks it took.
        t = new Thread(() => annen = Module1.r_locklist('w', new[] { 0x283E, 0 }));
        t.Start();
        t.Join();
        Assert.Equal(0, annen);

        Assert.True(mo.SiteIsCustAdress);
        Assert.Equal("Kundeveien 1", mo.SiteAdress);
        LesJob(mo);
        Assert.Equal(new[] { 8 }, mo.JobbListe[0].Deltakere.ConvertAll(d => d.ansnr).ToArray());
    }
}
