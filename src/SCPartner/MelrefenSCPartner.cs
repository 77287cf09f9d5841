/*
 * Holds in-memory copies of orders, jobs, participants, customers and registrations read from the
 * database through Module1. It also has a logger that writes one file per day, a server
 * configuration with defaults, and two classes that renumber customers and suppliers.
 * MelrefenOrdre.lesOrdreGenerellInfo takes read locks unless prelocked, then reads the order, its
 * customer and its site address in that order, each step only when the one before returned 0. The
 * code treats a Module1 result of 0 as success, and lesVareadr and lesDeltakere treat 1 as no more
 * records. The renumber classes share RenumAlle, which moves every record to a temporary negative
 * number before writing any final number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SCImpExpNET;

namespace SCPartner
{
    /// <summary>
    /// Holds one material line. The constructor sets Tekst, Kommentar, varenr and punktnr to empty
    /// strings, while bilagnr, faktnr and SupplierOrderRef start null.
    /// </summary>
    internal class Matrreg
    {
        public int scid;
        public int HHExpId;
        public uint addr;
        public bool ExpHandyman;
        public bool ExtraRegning;
        public bool OrdreJobbAvsluttet;
        public bool SkaffeVare;
        public short fagkategori;
        public short pristype;
        public int levernr;
        public uint varedba;
        public int ordrenr;
        public int bestnr;
        public byte posttype;
        public int seddelnr;
        public ushort lopenr;
        public int lagerid;
        public int OrderID;
        public double antall;
        public double enhpris;
        public double rabatt;
        public double selvkost;
        public ushort regdato;
        public int ansnr;
        public string varenr;
        public string punktnr;
        public string bilagnr;
        public string faktnr;
        public string SupplierOrderRef;
        public string Tekst;
        public string Kommentar;

        public Matrreg()
        {
            Tekst = "";
            Kommentar = "";
            varenr = "";
            punktnr = "";
        }
    }
    /// <summary>
    /// Holds one hour line; as in Matrreg, Tekst, Kommentar, timenr and punktnr start empty instead
    /// of null.
    /// </summary>
    internal class Timereg
    {
        public int scid;
        public int HHExpId;
        public uint otmaddr;
        public bool ExpHandyman;
        public bool OrdreJobbAvsluttet;
        public short pristype;
        public int levernr;
        public uint timekatdba;
        public int ordrenr;
        public byte posttype;
        public int seddelnr;
        public ushort lopenr;
        public double antall;
        public double enhpris;
        public double rabatt;
        public double selvkost;
        public ushort regdato;
        public int ansnr;
        public string timenr;
        public string punktnr;
        public string Tekst;
        public string Kommentar;

        public Timereg()
        {
            Tekst = "";
            Kommentar = "";
            timenr = "";
            punktnr = "";
        }
    }
    /// <summary>
    /// One participant of an order or a job, as filled by lesDeltakere; addr is the address of the
    /// participant's own record.
    /// </summary>
    internal class MelrefenOrdreMedarb
    {
        public uint addr;
        public uint oaddr;
        public int scid;                    // id i SC-tabell
        public int ansnr;
        public int medarb_idx;
        /// <summary>
        /// Nonzero marks the main participant; lesDeltakere then copies this ansnr to the caller's
        /// hovedansnr.
        /// </summary>
        public short hovedans;
        public bool MedarbOk;
        public short ferdig;
        /// <summary>
        /// Navn, epost and telefon stay null when lesDeltakere finds no employee for the
        /// participant.
        /// </summary>
        public string Navn;
        public string epost;
        public string telefon;
    }
    internal class MelrefenOrdreHHBeskriv
    {
        public uint Addr;
        public int hsid;
        public int id;
        public ushort dato;
        public bool intern;
        public int ansnr;
        public string tekst;
    }

    /// <summary>
    /// Filled by lesKundeData; the site fields copy Navn, Adresse, Postnr and Poststed when the
    /// order has no site address.
    /// </summary>
    internal class MelrefenKunde
    {
        public int kundenr;
        public string Navn;
        public string Adresse;
        public string Adresse2;
        public string Postnr;
        public string Poststed;
        public string telefon;
        public string mobil;
        public string Kontakt;
        public string Epost;
    }

    internal class MelrefenOrdreQualityControl
    {
        public uint dba;
        public int id;
        public int MelrefenId;
        public int SchemaType;
        public bool EndretFraMelrefen;
        public bool PdfPrintFileOK;
        public byte ExternalStatus;
        public string Description;
        public string QualityControlQuestion;
        public string QualityControlAnswer;
    }

    internal class MelrefenOrdreAttachment
    {
        public uint dba;
        public int HHid;
        public int MelrefenId;
        public string Description;
        public string FileName;
    }

    internal class ImportMedarbData
    {
        public int ansnr;
        public int hovedans;
    }
    internal class ImportMedarbListe
    {
        public readonly List<ImportMedarbData> Deltakere = new List<ImportMedarbData>();
    }
    unsafe internal class _HåndholdtRegister  // lagre status på om det finnes registrering(er) du hvert register
    {
        public bool OrdreFinnes;
        public bool HarNyExtId;
        public bool HarUttak;
        public bool HarSjekklister;
        public bool HarNotat;
        public bool HarFerdigmeldinger;
        public bool EksportVent;
    }
    /// <summary>
    /// One job of an order with its own participants, attachments and quality controls; lesJobData
    /// fills it and appends it to JobbListe.
    /// </summary>
    unsafe internal class MelrefenJobList
    {
        public uint Addr;
        public int scid;
        public bool EgenDeltakerListe;
        public bool JobComplete;
        public short JobChg;
        public short JobType;
        public bool ExtraRegning;
        public int hovedansnr;
        public double Fastpris;
        public string Jobbnr;
        public string Beskrivelse;
        public string Kommentar;
        public string JobKommentar;
        public readonly List<MelrefenOrdreMedarb> Deltakere = new List<MelrefenOrdreMedarb>();
        public readonly List<MelrefenOrdreAttachment> Attachments = new List<MelrefenOrdreAttachment>();
        public readonly List<MelrefenOrdreQualityControl> QualityControls = new List<MelrefenOrdreQualityControl>();
        public readonly _HåndholdtRegister HåndholdtRegister = new _HåndholdtRegister();

        /// <summary>
        /// Copies the job record at op, which is the current record, into this job.
        /// </summary>
        public int JobGetData(ordpunkt* op)
        {
            uint dba;
            // Stores the current record's address so that lesDeltakere can make the job current
            // again. The fields below are copied whatever ret is, but the caller keeps the job
            // only when ret is 0.
            int ret = Module1.r_crget(&dba);
            Addr = dba;
            scid = op->scid;
            JobType = op->jobtype;
            JobComplete = op->ferdig != 0;
            EgenDeltakerListe = op->egendeltakerliste != 0;
            hovedansnr = op->hovedansnr;
            Fastpris = op->fastpris;
            Jobbnr = Module1.sk(op->jobbnr);
            Beskrivelse = Module1.sk(op->beskrivelse);
            Kommentar = Module1.sk(op->kommentar);
            return ret;
        }
    }
    unsafe internal partial class MelrefenOrdre
    {
        public int ordretype;
        public int ordrenr;
        public int old_ordrenr;
        public int sc_ordre;
        public int metodeparm;
        public int statusparm;
        public ushort dato;
        public short lagerid;
        public int hovedansnr;
        public int saksbehnr;
        public bool MedarbExp;
        public bool IkkeEksporterHovedordre;
        public bool ForceExport;
        public double fastpris;
        public ushort startdato;
        public ushort sluttdato;
        public ushort starttid;
        public ushort slutttid;
        /// <summary>
        /// Address of the order record, set by lesOrdreGenerellInfo before any read; every reader
        /// starts from it.
        /// </summary>
        public uint ordredba;
        public uint kundedba;
        public short kontaktvalg;
        public string SiteName;
        public string SiteAdress;
        public string SitePostnr;
        public string SitePoststed;
        public string Location;
        /// <summary>
        /// True when the order has no site address of its own, in which case the Site fields hold
        /// the customer's.
        /// </summary>
        public bool SiteIsCustAdress;
        public string Stikkord;
        public string Email;
        public string fakturakommentar;
        public string jobbeskrivelse;
        public string taskstr;
        public readonly _HåndholdtRegister HåndholdtRegister = new _HåndholdtRegister();
        public readonly List<MelrefenOrdreMedarb> medarbeidere = new List<MelrefenOrdreMedarb>();
        public readonly List<MelrefenJobList> JobbListe = new List<MelrefenJobList>();
        public readonly List<MelrefenOrdreAttachment> Attachments = new List<MelrefenOrdreAttachment>();
        public readonly List<MelrefenOrdreHHBeskriv> HHBeskriv = new List<MelrefenOrdreHHBeskriv>();
        public readonly List<MelrefenOrdreQualityControl> QualityControls = new List<MelrefenOrdreQualityControl>();
        public readonly List<Matrreg> mvarer = new List<Matrreg>();
        public readonly List<Timereg> mtimer = new List<Timereg>();
        public readonly MelrefenKunde kunde = new MelrefenKunde();

        /// <summary>
        /// Clears lists that start empty anyway and sets the main text fields to empty strings;
        /// SiteName, Email and Location still start null.
        /// </summary>
        public MelrefenOrdre()
        {
            JobbListe.Clear();
            medarbeidere.Clear();
            mvarer.Clear();
            mtimer.Clear();
            Stikkord = "";
            fakturakommentar = "";
            jobbeskrivelse = "";
            SiteAdress = "";
            SitePostnr = "";
            SitePoststed = "";
            kunde.Navn = "";
        }

        /// <summary>
        /// Reads the job at op into a new MelrefenJobList together with its participants. The job
        /// is added only when reading it returned 0. It is still added if reading the participants
        /// fails, because that result isn't returned.
        /// </summary>
        public int lesJobData(ordpunkt* op)
        {
            MelrefenJobList pJobData = new MelrefenJobList();
            int ret = pJobData.JobGetData(op);
            if (ret == 0)
            {
                // The job's list field is readonly, so a local copy of the reference is passed by
                // ref; lesDeltakere only adds to it.
                List<MelrefenOrdreMedarb> pDeltakere = pJobData.Deltakere;
                // HentSCPdata is set only for a positive scid, and OrderFirst only when the job
                // has no own participant list.
                bool HentSCPdata = pJobData.scid > 0;
                bool OrderFirst = pJobData.EgenDeltakerListe == false;
                // Set 0x4FAF is read from the job's address; with OrderFirst the order's own
                // participants come first, and any main participant found updates the job's
                // hovedansnr.
                lesDeltakere(
                    pJobData.Addr,
                    0x4FAF,
                    OrderFirst,
                    HentSCPdata,
                    ref pDeltakere,
                    ref pJobData.hovedansnr);
                JobbListe.Add(pJobData);
            }
            return ret;
        }

        /// <summary>
        /// Unless prelocked, takes read locks first and releases them through Module1.d_freeallA at
        /// the end, whatever the read result was. A failed lock returns -1 without reading
        /// anything.
        /// </summary>
        public int lesOrdreGenerellInfo(uint odba, bool prelocked)
        {
            int[] t;
            int ret = 0;
            if (!prelocked)
            {
                t = new int[17];
                t[0] = 0x283E;
                t[1] = 0x2825;
                t[2] = 0x2745;
                t[3] = 0x282D;
                t[4] = 0x4FAE;
                t[5] = 0x4F14;
                t[6] = 0x4ECE;
                t[7] = 0x27DF;
                t[8] = 0x4E70;
                t[9] = 0x4E73;
                t[10] = 0x4E7A;
                t[11] = 0x2892;
                t[12] = 0x4ED3;
                t[13] = 0x4F02;
                t[14] = 0x4ECD;
                t[15] = 0x4FB0;
                t[16] = 0;

                ret = Module1.r_locklist(114, t);
                if (ret != 0)
                {
                    Module1.lg(3, "Klarer ikke etablere read locks", "lesOrdreGenerellInfo, dba = " + odba);
                    return -1;
                }
            }
            Module1.lg(0, "", "Les ordredata. DBAddr = " + odba);
            ordredba = odba;
            // Each step runs only when the one before returned 0, so a missing customer also skips
            // the site address.
            ret = lesHovedData();
            if (ret == 0)
            {
                ret = lesKundeData();
                if (ret == 0)
                    ret = lesVareadr();
            }
            if (!prelocked)
                Module1.d_freeallA(Module1.Currtask);

            return ret;
        }

        /// <summary>
        /// Makes the order current and copies its fields; after a failed read the fields keep their
        /// earlier values.
        /// </summary>
        int lesHovedData()
        {
            ordre o = new ordre();
            // A local copy is passed because r_crset takes an address, and a field of a class
            // object can't give one without pinning.
            uint dba = ordredba;
            int ret = Module1.r_crset(&dba);
            if (ret == 0)
                ret = Module1.r_recread(0x283E, &o);
            if (ret == 0)
            {
                ordrenr = o.ordrenr;
                ordretype = o.ordretype;
                dato = o.dato;
                startdato = o.startdato;
                sluttdato = o.sluttdato;
                starttid = o.starttid;
                slutttid = o.slutttid;
                lagerid = o.lagerid;
                kontaktvalg = o.kontaktvalg;
                hovedansnr = o.hovedansnr;
                saksbehnr = o.saksbehnr;
                fastpris = o.fastpris;
                Stikkord = Module1.sk(o.stikkord);
                Email = Module1.sk(o.epost);
                jobbeskrivelse = Module1.sk(o.jobbeskrivelse);
                fakturakommentar = Module1.sk(o.fakturakommentar);
            }
            return ret;
        }

        /// <summary>
        /// The customer that owns the order (set 0x4F14).
        /// </summary>
        int lesKundeData()
        {
            kunder k = new kunder();
            uint dba = ordredba;
            int ret = Module1.r_crset(&dba);
            if (ret == 0)
                ret = Module1.r_findco(0x4F14);
            if (ret == 0)
                ret = Module1.r_crget(&dba);
            if (ret == 0)
                ret = Module1.r_recread(0x27DF, &k);
            if (ret == 0)
            {
                kundedba = dba;
                kunde.kundenr = k.kundenr;
                kunde.Navn = Module1.sk(k.navn);
                kunde.Adresse = Module1.sk(k.adresse);
                kunde.Adresse2 = Module1.sk(k.adresse2);
                kunde.Postnr = Module1.sk(k.postnr);
                kunde.Poststed = Module1.sk(k.poststed);
                kunde.telefon = Module1.sk(k.telefon);
                kunde.mobil = Module1.sk(k.mobil);
                kunde.Kontakt = Module1.sk(k.kontakt);
                kunde.Epost = Module1.sk(k.epost);
            }
            return ret;
        }

        /// <summary>
        /// The order's site address (set 0x4ECE); an order without one takes the customer's.
        /// </summary>
        int lesVareadr()
        {
            vareadr v;
            uint dba = ordredba;
            int ret = Module1.r_crset(&dba);
            if (ret == 0)
                ret = Module1.r_findfm(0x4ECE);
            if (ret == 0)
                ret = Module1.r_recread(0x2825, &v);
            // A result of 1 from any of the three calls is taken to mean there is no site address,
            // and ret is reset to 0 so the order read still succeeds; any other error is returned.
            SiteIsCustAdress = ret == 1;
            if (ret == 0)
            {
                SiteName = Module1.sk(v.navn);
                SiteAdress = Module1.sk(v.adresse);
                SitePostnr = Module1.sk(v.postnr);
                SitePoststed = Module1.sk(v.poststed);
            }
            else if (SiteIsCustAdress)
            {
                // Depends on lesKundeData having filled kunde first, which lesOrdreGenerellInfo
                // ensures; without that the values are empty or null.
                SiteName = kunde.Navn;
                SiteAdress = kunde.Adresse;
                SitePostnr = kunde.Postnr;
                SitePoststed = kunde.Poststed;
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Adds the participants that dba owns in set, after the order's own (set 0x4FAE) when
        /// OrderFirst is true. Name, e-mail and phone come from each one's employee (set 0x4FB0).
        /// </summary>
        int lesDeltakere(uint dba, int set, bool OrderFirst, bool HentSCPdata, ref List<MelrefenOrdreMedarb> Deltakere, ref int hovedansnr)
        {
            deltaker d;
            medarb m;
            uint daddr;
            int ret = 0;
            // The recursive call, with OrderFirst false, reads the order's own list once; if it
            // fails, this set isn't read.
            if (OrderFirst)
                ret = lesDeltakere(ordredba, 0x4FAE, false, HentSCPdata, ref Deltakere, ref hovedansnr);
            if (ret == 0)
                ret = Module1.r_crset(&dba);
            if (ret == 0)
                ret = Module1.r_findfm(set);
            while (ret == 0)
            {
                Module1.r_crget(&daddr);
                ret = Module1.r_recread(0x2893, &d);
                if (ret != 0)
                    break;
                MelrefenOrdreMedarb md = new MelrefenOrdreMedarb();
                md.addr = daddr;
                md.ansnr = d.ansnr;
                md.hovedans = d.hovedans;
                md.ferdig = d.ferdig;
                if (HentSCPdata)
                    md.scid = d.scid;
                // When several participants have hovedans set, the last one read decides
                // hovedansnr.
                if (d.hovedans != 0)
                    hovedansnr = d.ansnr;
                // Finding the employee changes the current record, which is why daddr is made
                // current again before stepping to the next member.
                if (Module1.r_findco(0x4FB0) == 0 && Module1.r_recread(0x2745, &m) == 0)
                {
                    md.Navn = Module1.sk(m.navn);
                    md.epost = Module1.sk(m.epost);
                    md.telefon = Module1.sk(m.telefon);
                }
                Deltakere.Add(md);
                Module1.r_crset(&daddr);
                ret = Module1.r_findnm(set);
            }
            // 1 marks the end of the set and becomes success; a read error returns its code, and
            // the participants already added stay in the list.
            if (ret == 1)
                ret = 0;
            return ret;
        }
    }
    unsafe internal class LogEntry
    {
        public DateTime when;
        public string task, source, msg;
        public int Type;

        /// <summary>
        /// _when is boxed and must hold a DateTime, or the cast throws InvalidCastException.
        /// </summary>
        public LogEntry(ValueType _when, int _type, string _ID, string _source, string _msg)
        {
            when = (System.DateTime)_when;
            Type = _type;
            task = _ID;
            source = _source;
            msg = _msg;
        }
    }
    unsafe internal partial class ServerLogger
    {
        private int nllen;
        private int trimlen;
        private int agelimit;
        private bool log_debug, log_info, log_error;
        /// <summary>
        /// Boxed DateTime for the day the current file name was made; it stays null until the first
        /// flush.
        /// </summary>
        private ValueType filedate;
        private string logdir;
        private string logfile;
        /// <summary>
        /// Entries waiting to be written; flush clears it only after the writer closes without an
        /// exception.
        /// </summary>
        private ArrayList entries;
        private StreamWriter sw;

        /// <summary>
        /// When false, every LogAdd writes at once; when true, entries wait until 100 are queued or
        /// flush is called.
        /// </summary>
        public bool use_caching = false;
        public readonly ArrayList must_resum;
        public readonly Hashtable failedQualityControls;
        public readonly Hashtable failedAttachment;

        /// <summary>
        /// The log levels and age limit are copied once, so later changes to config don't reach
        /// this logger.
        /// </summary>
        public ServerLogger(string logdir, SCPartnerServerConfiguration config)
        {
            this.logdir = logdir;
            log_debug = config.LogDebugMessages;
            log_info = config.LogInfoMessages;
            log_error = config.LogErrorMessages;
            agelimit = config.MaxLogAge;
            entries = new ArrayList();
            must_resum = new ArrayList();
            failedQualityControls = new Hashtable();
            failedAttachment = new Hashtable();
        }

        /// <summary>
        /// On the first call of a day: that day's file name, the folder made, old files deleted.
        /// </summary>
        private void CheckFile()
        {
            // Comparing with Today makes the first write after midnight switch to a new file,
            // named SCPartner followed by the date as yyyyMMdd.
            if (filedate == null || (DateTime)filedate != DateTime.Today)
            {
                filedate = DateTime.Today;
                logfile = "SCPartner" + DateTime.Today.ToString("yyyyMMdd") + ".log";
                Directory.CreateDirectory(logdir);
                // Old files are checked only when the day changes, not on every write.
                deleteOldLogfiles();
            }
        }

        /// <summary>
        /// Deletes any .log file in logdir created before today minus agelimit days. With 7, a file
        /// created eight days ago is deleted and one created seven days ago stays. Files that can't
        /// be deleted are left in place.
        /// </summary>
        private void deleteOldLogfiles()
        {
            int i;
            string fn;
            string[] fileEntries = null;
            fn = null;
            DateTime _age;
            TimeSpan ag = new TimeSpan(agelimit, 0, 0, 0);
            _age = DateTime.Today - ag;
            fileEntries = Directory.GetFiles(logdir, "*.log");
            for (i = 0; i < fileEntries.Length; i++)
            {
                fn = fileEntries[i];
                DateTime cdate = File.GetCreationTime(fn);
                if (cdate.Date < _age)
                {
                    try
                    {
                        File.Delete(fn);
                    }
                    catch (System.Exception) { }
                }
            }
        }

        public void flush()
        {
            IEnumerator myEnumerator = null;
            FileStream fs = null;
            LogEntry le = null;

            CheckFile();
            // Opened for appending with FileShare.ReadWrite, so other processes can keep the same
            // file open while this one writes.
            fs = new FileStream(logdir + "\\" + logfile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            try
            {
                this.sw = new StreamWriter(fs);
                myEnumerator = entries.GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    le = (LogEntry)myEnumerator.Current;
                    sw.Write(ToString(le));
                }
                // Closing before Clear ensures the text has reached the file before the queue is
                // emptied; if a write throws, the entries stay queued.
                sw.Close();
                entries.Clear();
            }
            finally
            {
                if (sw != null) sw.Dispose();
                if (fs != null) fs.Dispose();
            }
        }

        /// <summary>
        /// Type 0 passes only when log_debug is set, 1 only when log_info is set, and any other
        /// value only when log_error is set; an entry that doesn't pass is dropped without being
        /// stored.
        /// </summary>
        public void LogAdd(ValueType when, int type, String ID, String msg)
        {
            int i;
            string sta = null;
            string st;
            int j;
            string stamsg = null;
            st = null;
            bool test;
            LogEntry le = null;

            sta = "";
            stamsg = "";
            if (type == 0)
                test = log_debug;
            else if (type == 1)
                test = log_info;
            else
                test = log_error;
            if (test == false)
                return;

            if (type != 1)
            {
                st = Environment.StackTrace;
                i = st.IndexOf("SCPServer.log");
                if (i >= 0 && i < st.Length)
                {
                    i = st.IndexOf("SCPServer.", i + 14);
                    if (i >= 0 && i < st.Length)
                    {
                        j = st.IndexOf(Environment.NewLine, i);
                        if (j > i && j < st.Length)
                        {
                            sta = st.Substring(i + 10, j - (i + 10));
                            i = sta.IndexOf('(');
                            j = sta.IndexOf(":line");
                            if (j > 0)
                                stamsg = " - " + sta.Substring(j + 6);
                            if (i > 0)
                                sta = sta.Substring(0, i) + "()";
                            sta = sta + stamsg;
                        }
                    }
                }
            }

            le = new LogEntry(when, type, ID, sta, msg);
            entries.Add(le);
            // With caching on, the hundredth queued entry triggers the write.
            if (use_caching == false || entries.Count >= 100)
                flush();
        }
        /// <summary>
        /// Any value outside 0 to 4 gives Unknown.
        /// </summary>
        public string LogEntryTypename(short type)
        {
            String x;
            switch (type)
            {
                case 0: x = "Debug"; break;
                case 1: x = "Info"; break;
                case 2: x = "Advarsel"; break;
                case 3: x = "Error"; break;
                case 4: x = "Fatal"; break;
                default: x = "Unknown"; break;
            }
            return x;
        }
        public string ToString(LogEntry le)
        {
            // One line per entry: the time as HH.mm:ss,ff, the type name, task, message and
            // source, separated by | and ended by CRLF.
            string s = le.when.ToString("HH.mm:ss,ff") + "|" + LogEntryTypename((short)le.Type) + "|" + le.task + "|" + le.msg + "|" + le.source + "\r\n";
            return s;
        }
    }
    unsafe internal class SCPThread
    {
        public static int ticksPerSec;
        public static int selftestFreq;
        public static int importFreq;
        public static int exportFreq;

        static SCPThread()
        {
            exportFreq = 10;
            importFreq = 10;
            selftestFreq = 900;
            // TimeSpan.TicksPerSecond is 10,000,000.
            ticksPerSec = (int)TimeSpan.TicksPerSecond;
        }
    }
    unsafe internal class SyncTime
    {
        public DateTime t;
        public int h;
        public int m;
    }

    public class SCPartnerServerConfiguration
    {
        public string CustomerName;
        public string CustomerEmail;
        public string MelrefenPath;
        public string SCServerIP;
        public string DatabaseEngine;
        public int SCServerPort;
        public bool LogDebugMessages;
        public bool LogInfoMessages;
        public bool LogErrorMessages;
        public int MaxLogAge;
        public int PatchLevel;
        public int SyncIntervall;
        public string SyncTime1;
        public string SyncTime2;
        public string SyncTime3;
        public string SyncTime4;
        public string SyncTime5;

        /// <summary>
        /// Defaults: a local server address on port 3306, info and error logging on, debug logging
        /// off, and logs kept for seven days.
        /// </summary>
        public SCPartnerServerConfiguration()
        {
            CustomerName = "";
            CustomerEmail = "";
            MelrefenPath = "C:\\Melrefen";
            SCServerIP = "127.0.0.1";
            SCServerPort = 3306;
            LogDebugMessages = false;
            LogInfoMessages = true;
            LogErrorMessages = true;
            MaxLogAge = 7;
            PatchLevel = 6;
            SyncIntervall = 10;
        }
    }
}

/// <summary>
/// Renumbers customers in the database and gives each matching CSCCustomer the new number as its
/// external id. k holds one record from Module1.@new and is freed, together with cust, only through
/// Dispose.
/// </summary>
unsafe internal class KundeRenum : IDisposable
{
    private kunder* k;
    private CSCCustomer cust;
    private string logstr;

    private int RenumMetode;
    private int KundenrAdd;
    private int KundenrStart;

    private int RenumCount;
    private int TmpNumCount;
    private int TotalCount;
    private int LastKundenr;

    void FreeResources()
    {
        Module1.delete(k);
        if (cust != null) cust.Dispose();
    }

    public KundeRenum(CSCImpExpNET SCI, int RenumMetode, int start, int add)
    {
        this.RenumMetode = RenumMetode;
        KundenrStart = start;
        KundenrAdd = add;
        k = (kunder*)Module1.@new((uint)sizeof(kunder));
        cust = new CSCCustomer(SCI);
    }

    /// <summary>
    /// Renumbers every customer: first each to a temporary negative number, then to its new one.
    /// </summary>
    public int Renum()
    {
        // The lambda keeps the "old -> new" text for the failure message, then writes the record
        // that RenumAlle has just read into k.
        int ret = RenumAlle(0x27DF, (int*)k, RenumMetode, KundenrStart, KundenrAdd, ref LastKundenr, out TotalCount, (nyttnr, s) =>
        {
            logstr = "kundenr " + s;
            return CustomerChgNum(nyttnr);
        });
        // TmpNumCount counts first-pass moves and RenumCount counts final ones; a clash that
        // couldn't be resolved appears in neither.
        Module1.lg(1, "Omnummerert " + RenumCount + " av " + TotalCount + " kunder, " + TmpNumCount + " midlertidige nr", "KundeRenum");
        return ret;
    }

    /// <summary>
    /// Reads every record of type rec into buf, its number first, and hands each record's new
    /// number to ChgNum: in the order of the old numbers, first -1, -2, ..., then old + add
    /// (metode 0) or start, start + 1, ... (metode 1). last starts at the highest number in use.
    /// The first nonzero result stops the run.
    /// </summary>
    internal static int RenumAlle(int rec, int* buf, int metode, int start, int add, ref int last, out int antall, Func<int, string, int> ChgNum)
    {
        // Keyed by number, so two records with the same number make Add throw ArgumentException;
        // the order of the keys sets the order of renumbering.
        SortedList<int, uint> liste = new SortedList<int, uint>();
        uint dba;
        int ret = Module1.r_recfrst(rec);
        while (ret == 0)
        {
            Module1.r_crget(&dba);
            Module1.r_recread(rec, buf);
            liste.Add(*buf, dba);
            // last ends up at the highest number in use, and the ChgNum callbacks take numbers
            // above it when a write clashes.
            last = Math.Max(last, *buf);
            ret = Module1.r_recnext(rec);
        }
        antall = liste.Count;
        ret = 0;
        // Pass 0 moves each record to -(i+1), and pass 1 gives each its final number. For example,
        // old numbers 5, 9 and 12 become -1, -2 and -3, then 105, 109 and 112 with metode 0 and
        // add 100, or 1, 2 and 3 with metode 1 and start 1.
        for (int runde = 0; runde < 2; runde++)
            for (int i = 0; i < liste.Count && ret == 0; i++)
            {
                int nyttnr = runde == 0 ? -(i + 1) : metode == 0 ? liste.Keys[i] + add : start + i;
                dba = liste.Values[i];
                // The record is read again so that ChgNum works on its current contents, not those
                // read while building the list.
                ret = Module1.r_crset(&dba);
                if (ret == 0)
                    ret = Module1.r_recread(rec, buf);
                if (ret == 0)
                    ret = ChgNum(nyttnr, liste.Keys[i] + " -> " + nyttnr);
            }
        return ret;
    }

    /// <summary>
    /// Writes nyttnr into the record in k; when the write returns 3, it takes LastKundenr + 1
    /// instead, negative in the first pass. For example, with LastKundenr 500 a clash on -3 gives
    /// -501. It then gives the customer whose CustomerIDExt is the old number the new one. A failed
    /// save moves to the next higher number and tries again. A result of 3 is returned as 0, so one
    /// clash doesn't stop the run.
    /// </summary>
    public int CustomerChgNum(int nyttnr)
    {
        int ret;
        bool Lagret;
        int origKundenr;
        string s = null;

        origKundenr = k->kundenr;
        k->kundenr = nyttnr;
        ret = Module1.r_recwrite(0x27DF, k);
        if (ret == 3)
        {
            LastKundenr = LastKundenr + 1;
            if (nyttnr < 0)
                k->kundenr = -LastKundenr;
            else
                k->kundenr = LastKundenr;
            ret = Module1.r_recwrite(0x27DF, k);
        }
        if (ret == 0)
        {
            Lagret = true;
            // cust is matched by the old number, so a database record without a customer still
            // counts as stored.
            cust.Open("CustomerIDExt = '" + origKundenr + "'", "");
            if (cust.Count > 0)
            {
                s = "Kunde: " + cust.CompanyLastname + ", " + logstr;
                cust.ShowRecord = true;
                Lagret = false;
                while (ret == 0 && Lagret == false)
                {
                    if (cust.SetCustomerIDExt(k->kundenr.ToString()) && cust.Save())
                        Lagret = true;
                    else
                        Lagret = false;
                    if (Lagret == false)
                    {
                        LastKundenr = LastKundenr + 1;
                        if (nyttnr < 0)
                            k->kundenr = -LastKundenr;
                        else
                            k->kundenr = LastKundenr;
                        ret = Module1.r_recwrite(0x27DF, k);
                    }
                    else
                        break;
                }
            }
            cust.Close();
            // Lagret is false only when a customer was found but saving it didn't succeed before a
            // write returned nonzero.
            if (Lagret == false)
            {
                Module1.lg(3, "Feil ved lagring (duplikat...?)", s);
                if (ret == 0)
                    ret = 3;
            }
            else if (nyttnr < 0)
                TmpNumCount++;
            else
                RenumCount++;
        }
        if (ret == 3)
            ret = 0;
        return ret;
    }

    #region IDisposable Members

    /// <summary>
    /// Resources are freed only through Dispose, since the class has no finalizer.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            FreeResources();
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
/// <summary>
/// Renumbers suppliers with the same two-pass scheme, using CSCSupplier and SupplierIDExt, with l
/// as the record buffer.
/// </summary>
unsafe internal class LeverRenum : IDisposable
{
    private lever* l;
    private CSCSupplier supp;
    private string logstr;

    private int RenumMetode;
    private int LevernrAdd;
    private int LevernrStart;

    private int RenumCount;
    private int TmpNumCount;
    private int TotalCount;
    private int LastLevernr;

    void FreeResources()
    {
        Module1.delete(this.l);
        if (supp != null) supp.Dispose();
    }

    public LeverRenum(CSCImpExpNET SCI, int RenumMetode, int start, int add)
    {
        this.RenumMetode = RenumMetode;
        LevernrStart = start;
        LevernrAdd = add;
        // Sized to one lever record; RenumAlle reads its first int as the number.
        l = (lever*)Module1.@new((uint)sizeof(lever));
        supp = new CSCSupplier(SCI);
    }

    /// <summary>
    /// Renumbers every supplier as KundeRenum.Renum does the customers.
    /// </summary>
    public int Renum()
    {
        int ret = KundeRenum.RenumAlle(0x27ED, (int*)l, RenumMetode, LevernrStart, LevernrAdd, ref LastLevernr, out TotalCount, (nyttnr, s) =>
        {
            logstr = "levernr " + s;
            return SupplierChgNum(nyttnr);
        });
        Module1.lg(1, "Omnummerert " + RenumCount + " av " + TotalCount + " leverandører, " + TmpNumCount + " midlertidige nr", "LeverRenum");
        return ret;
    }

    /// <summary>
    /// Unlike CustomerChgNum, this retries with LastLevernr + 1 only in the negative first pass. In
    /// the final pass a write that returns 3 gives 0 without updating the supplier, and a failed
    /// save is logged once without trying another number.
    /// </summary>
    public int SupplierChgNum(int nyttnr)
    {
        int ret;
        bool Lagret;
        int origLevernr;
        string s = null;

        origLevernr = l->levernr;
        l->levernr = nyttnr;
        ret = Module1.r_recwrite(0x27ED, l);
        if (ret == 3)
        {
            if (nyttnr < 0)
            {
                LastLevernr = LastLevernr + 1;
                l->levernr = -LastLevernr;
                ret = Module1.r_recwrite(0x27ED, l);
            }
        }
        if (ret == 0)
        {
            Lagret = true;
            supp.Open("SupplierIDExt = '" + origLevernr + "'", "");
            if (supp.Count > 0)
            {
                s = "Leverandør: " + supp.SupplierDescription + ", " + logstr;
                supp.ShowRecord = true;
                Lagret = false;
                while (ret == 0 && Lagret == false)
                {
                    if (supp.SetSupplierIDExt(l->levernr.ToString()) && supp.Save())
                        Lagret = true;
                    else
                        Lagret = false;
                    if (Lagret == false && nyttnr < 0)
                    {
                        LastLevernr = LastLevernr + 1;
                        if (nyttnr < 0)
                            l->levernr = -LastLevernr;
                        else
                            l->levernr = LastLevernr;
                        ret = Module1.r_recwrite(0x27ED, l);
                    }
                    else
                        break;
                }
            }
            supp.Close();
            if (Lagret == false)
            {
                Module1.lg(3, "Feil ved lagring (duplikat...?)", s);
                if (ret == 0)
                    ret = 3;
            }
            else if (nyttnr < 0)
                TmpNumCount++;
            else
                RenumCount++;
        }
        if (ret == 3)
            ret = 0;
        return ret;
    }

    #region IDisposable Members

    /// <summary>
    /// As in KundeRenum, only Dispose frees l and supp.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            FreeResources();
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion
}
