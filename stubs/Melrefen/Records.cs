// Stand-in for the order system's database engine: the record types that SCPartner reads and
// writes, with only the fields that it uses. Strings are fixed NUL-terminated Latin-1 fields
// (Module1.ks / Module1.sk).
using System.Runtime.InteropServices;

unsafe internal struct kunder            // 0x27DF
{
    public int kundenr;                  // unique key
    public fixed sbyte navn[41];
    public fixed sbyte adresse[41];
    public fixed sbyte adresse2[41];
    public fixed sbyte postnr[11];
    public fixed sbyte poststed[31];
    public fixed sbyte telefon[21];
    public fixed sbyte mobil[21];
    public fixed sbyte kontakt[41];
    public fixed sbyte epost[61];
}

unsafe internal struct lever             // 0x27ED
{
    public int levernr;                  // unique key
    public fixed sbyte navn[41];
}

unsafe internal struct ordre             // 0x283E
{
    public int ordrenr;
    public int ordretype;
    public ushort dato;
    public ushort startdato;
    public ushort sluttdato;
    public ushort starttid;
    public ushort slutttid;
    public short lagerid;
    public short kontaktvalg;
    public int hovedansnr;
    public int saksbehnr;
    public double fastpris;
    public fixed sbyte stikkord[41];
    public fixed sbyte epost[61];
    public fixed sbyte jobbeskrivelse[256];
    public fixed sbyte fakturakommentar[256];
}

unsafe internal struct vareadr           // 0x2825
{
    public fixed sbyte navn[41];
    public fixed sbyte adresse[41];
    public fixed sbyte postnr[11];
    public fixed sbyte poststed[31];
}

unsafe internal struct ordpunkt          // 0x282D, a job of an order
{
    public int scid;
    public short jobtype;
    public short ferdig;
    public short egendeltakerliste;
    public int hovedansnr;
    public double fastpris;
    public fixed sbyte jobbnr[11];
    public fixed sbyte beskrivelse[81];
    public fixed sbyte kommentar[256];
}

[StructLayout(LayoutKind.Explicit, Size = 60)]
unsafe internal struct ordpunktbelast    // 0x2892, an activity
{
    [FieldOffset(0)] public ushort dato;
    [FieldOffset(2)] public short starttid;
    [FieldOffset(4)] public short slutttid;
    [FieldOffset(6)] public byte endret;
    [FieldOffset(17)] public fixed sbyte beskrivelse[31];
    [FieldOffset(52)] public int scid;
    [FieldOffset(56)] public int extid;
}

[StructLayout(LayoutKind.Explicit, Size = 456)]
unsafe internal struct medarb            // 0x2745, an employee
{
    [FieldOffset(0)] public int ansnr;
    [FieldOffset(4)] public fixed sbyte navn[41];
    [FieldOffset(45)] public fixed sbyte epost[61];
    [FieldOffset(106)] public fixed sbyte telefon[21];
    [FieldOffset(258)] public short status;   // bit 2 set: no handheld
}

internal struct deltaker                 // 0x2893, a participant
{
    public int ansnr;
    public short hovedans;
    public short ferdig;
    public int scid;
}

internal struct sjekkliste               // 0x28A0
{
    public int id;
}

unsafe internal struct sjekklistesvar    // 0x28A1, the answer to one question
{
    public int questionid;
    public short status;
    public ushort dato;
    public short tid;
    public double num;
    public fixed sbyte tekst[256];
}
