/*
 * Tests that a Checklist reads questions and answers from XML and writes the answers back. The
 * first test also stores the answers as answer records under a checklist record in the order
 * database and reads them back. The second test checks which answers are kept.
 */
using System.Linq;
using System.Xml;
using Xunit;

public unsafe class ChecklistTests
{
    /// <summary>
    /// Question 2 sits inside header question 1, so nested questions must be found too.
    /// </summary>
    const string Spm = "<QuestionList>"
        + "<Question><QuestionID>1</QuestionID><QuestionType><Type>Header</Type></QuestionType>"
        + "<Question><QuestionID>2</QuestionID><QuestionType><Type>Text</Type></QuestionType></Question></Question>"
        + "<Question><QuestionID>3</QuestionID><QuestionType><Type>Number</Type></QuestionType></Question>"
        + "<Question><QuestionID>4</QuestionID><QuestionType><Type>YesNoNA</Type></QuestionType></Question>"
        + "<Question><QuestionID>5</QuestionID><QuestionType><Type>Date</Type></QuestionType></Question>"
        + "<Question><QuestionID>6</QuestionID><QuestionType><Type>DateTime</Type></QuestionType></Question>"
        + "</QuestionList>";

    /// <summary>
    /// Takes alternating id and value strings, so Svar("2", "x") gives one Answer with QuestionID 2
    /// and Value x.
    /// </summary>
    static string Svar(params string[] idVerdi)
    {
        string s = "<AnswerList><Version>1.0</Version>";
        for (int i = 0; i < idVerdi.Length; i += 2)
            s += "<Answer><QuestionID>" + idVerdi[i] + "</QuestionID><Value>" + idVerdi[i + 1] + "</Value></Answer>";
        return s + "</AnswerList>";
    }

    [Fact]
    public void Leser_skriver_og_lagrer_svar()
    {
        Felles.NyDatabase();
        Checklist c = new Checklist();
        c.ReadQuestionsFromXml(Spm);
        string svar = Svar("2", "Alt i orden", "3", "12.5", "4", "2");
        c.ReadAnswersFromXml(svar);
        // The written list must match the read one exactly, Version element included.
        Assert.Equal(svar, c.WriteAnswersToXml());

        uint liste = Felles.Ny(0x28A0, new sjekkliste { id = 1 });
        Assert.Equal(0, c.SaveToMelrefen(liste));
        // A second save still returns 0, and the walk below finds three records, not six.
        Assert.Equal(0, c.SaveToMelrefen(liste));
        Module1.r_crset(&liste);
        var lagret = new System.Collections.Generic.List<sjekklistesvar>();
        // Set 0x4FBA holds the answers in the order they were connected.
        for (int r = Module1.r_findfm(0x4FBA); r == 0; r = Module1.r_findnm(0x4FBA))
        {
            sjekklistesvar sv;
            Module1.r_recread(0x28A1, &sv);
            lagret.Add(sv);
        }
        Assert.Equal(new[] { 2, 3, 4 }, lagret.Select(sv => sv.questionid));
        // Copied to a local so that its fixed tekst field can be passed to sk as a pointer.
        sjekklistesvar tekst = lagret[0];
        Assert.Equal("Alt i orden", Module1.sk(tekst.tekst));
        Assert.Equal(12.5, lagret[1].num);
        // The YesNoNA answer ends up in status, not in num or tekst.
        Assert.Equal(2, lagret[2].status);
    }

    [Fact]
    public void Datoer_ukjente_og_manglende_svar()
    {
        Checklist c = new Checklist();
        c.ReadQuestionsFromXml(Spm);
        // Null while no answers have been read.
        Assert.Null(c.WriteAnswersToXml());
        c.ReadAnswersFromXml(Svar("1", "overskrift", "9", "ukjent", "5", "2026-12-01", "6", "2026-12-01 08:30"));
        // The header's answer and the answer to unknown question 9 are dropped. Dates are written
        // back as given.
        Assert.Equal(Svar("5", "2026-12-01", "6", "2026-12-01 08:30"), c.WriteAnswersToXml());
    }
}
