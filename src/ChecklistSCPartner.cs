/*
 * Keeps a checklist as a tree of questions read from XML, fills in answers from a second XML
 * document, and writes those answers back out as XML or into the database through Module1.
 * Checklist.ReadQuestionsFromXml has to run first, because ReadAnswersFromXml finds each answer's
 * item by QuestionID with a depth-first search of that tree. Each ChecklistItem stores its answer
 * in one of several fields, chosen by TypeCode. SetTypeCode derives TypeCode from the question's
 * Type text once all the question's children have been read. Both writers walk the tree depth
 * first, and only items marked as answered produce output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

unsafe internal partial class ChecklistItem
{
    /// <summary>
    /// Matched against the QuestionID of each answer; nothing keeps it unique, and lookups return
    /// the first match in depth-first order.
    /// </summary>
    int QuestionId;
    string Text;
    string TypeString;
    /// <summary>
    /// Chooses the answer field: 6 uses NumVal, 7 uses DateVal and TimeVal, 8 to 10 use StatusVal,
    /// 0 takes no answer, and any other value uses TextVal.
    /// </summary>
    short TypeCode;
    string TextVal;
    double NumVal;
    short StatusVal;
    /// <summary>
    /// Read back by GetAnswerValue as a DateTime.FromOADate day number with TimeVal added as
    /// minutes; as a ushort it can only hold 0 to 65535.
    /// </summary>
    ushort DateVal;
    short TimeVal;
    bool Editable;
    /// <summary>
    /// Only SetTypeCode sets this, for DateTime; it makes GetAnswerValue add hours and minutes to
    /// the date text.
    /// </summary>
    bool DateUseTime;
    /// <summary>
    /// True once SetAnswerValue has stored a value; only then do GetAnswerValue, WriteAnswerToXml
    /// and SaveToMelrefen treat the item as answered.
    /// </summary>
    bool Besvart;
    List<string> MenuItems;
    List<ChecklistItem> SubItems;

    /// <summary>
    /// The match on the Type text is exact and case-sensitive. A null or unlisted text leaves
    /// TypeCode at 0, as for Header, so that item never takes an answer. Date and DateTime both
    /// give 7, and only DateTime also sets DateUseTime.
    /// </summary>
    void SetTypeCode()
    {
        TypeCode = 0;
        if (TypeString != null)
        {
            if (TypeString == "Header") TypeCode = 0;
            else if (TypeString == "YesNoNA") TypeCode = 8;
            else if (TypeString == "YesNo") TypeCode = 9;
            else if (TypeString == "OkNA") TypeCode = 10;
            else if (TypeString == "Text") TypeCode = 4;
            else if (TypeString == "Number") TypeCode = 6;
            else if (TypeString == "ComboBox") TypeCode = 5;
            else if (TypeString == "Import") TypeCode = 11;
            else if (TypeString == "Link") TypeCode = 12;
            else if (TypeString == "DateTime") { DateUseTime = true; TypeCode = 7; }
            else if (TypeString == "Date") TypeCode = 7;
            else if (TypeString == "Predefined") TypeCode = 13;
            else if (TypeString == "GPSPosition") TypeCode = 14;
        }
    }
    /// <summary>
    /// Adds the text of each ListText child in document order and ignores other children; earlier
    /// entries are kept, so a second ListData element appends to the list.
    /// </summary>
    void ReadMenuItemFromXml(XmlNode ListDataNode)
    {
        XmlNode n = ListDataNode.FirstChild;
        while (n != null)
        {
            if (n.Name == "ListText")
            {
                MenuItems.Add(Module1.Xml_LesString(n));
            }
            n = n.NextSibling;
        }
    }

    /// <summary>
    /// Sets the answer from its text by TypeCode; a Header takes none. Numbers and dates are read
    /// in the invariant culture.
    /// </summary>
    void SetAnswerValue(string s)
    {
        short tid;
        switch (TypeCode)
        {
            // Header items return before Besvart is set, so any answer given for them is dropped.
            case 0:
                return;
            case 6:
                // The invariant culture means a decimal point: "3.5" gives 3.5, while "3,5" makes
                // double.Parse throw before Besvart is set.
                NumVal = double.Parse(s, CultureInfo.InvariantCulture);
                break;
            case 7:
                DateVal = Module1.lq(DateTime.Parse(s, CultureInfo.InvariantCulture), &tid);
                TimeVal = tid;
                break;
            case 8:
            case 9:
            case 10:
                // Parsed in the current culture; a non-numeric value throws and leaves the item
                // unanswered.
                StatusVal = short.Parse(s);
                break;
            default:
                // Text, ComboBox, Import, Link, Predefined and GPSPosition keep the raw string.
                TextVal = s;
                break;
        }
        Besvart = true;
    }

    /// <summary>
    /// The answer as text, or null when there is none.
    /// </summary>
    string GetAnswerValue()
    {
        if (!Besvart)
            return null;
        switch (TypeCode)
        {
            case 6:
                return NumVal.ToString(CultureInfo.InvariantCulture);
            case 7:
                // Rebuilds the moment as the day number plus TimeVal minutes; for example, TimeVal
                // 90 gives 01:30, and the time appears only when DateUseTime is set.
                DateTime d = DateTime.FromOADate(DateVal).AddMinutes(TimeVal);
                return d.ToString(DateUseTime ? "yyyy-MM-dd HH:mm" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
            case 8:
            case 9:
            case 10:
                // Current-culture text, which matches the parse in SetAnswerValue.
                return StatusVal.ToString();
            default:
                // Also covers TypeCode 0, although a Header is never marked as answered.
                return TextVal;
        }
    }

    /// <summary>
    /// Writes the answer as a sjekklistesvar under the checklist (set 0x4FBA), over the one for
    /// the same question if there is one, then the sub-items' answers. Returns the first nonzero
    /// result.
    /// </summary>
    public short SaveToMelrefen(uint SjekklisteDba)
    {
        sjekklistesvar sv;
        int ret = 0;
        if (Besvart)
        {
            // A checklist address that can't be made current leaves ret nonzero, so nothing is
            // written and the sub-items are skipped.
            ret = Module1.r_crset(&SjekklisteDba);
            // finn is forced to 1 when ret is nonzero, so neither the search nor an overwrite
            // follows.
            int finn = ret == 0 ? Module1.r_findfm(0x4FBA) : 1;
            // Steps through the members of set 0x4FBA, reading each into sv, until one has this
            // QuestionId; on a match finn stays 0 and that member is overwritten below.
            while (finn == 0 && Module1.r_recread(0x28A1, &sv) == 0 && sv.questionid != QuestionId)
                finn = Module1.r_findnm(0x4FBA);
            // The answer fields are copied whether or not a match was found, because both write
            // branches below use sv.
            sv.questionid = QuestionId;
            sv.status = StatusVal;
            sv.dato = DateVal;
            sv.tid = TimeVal;
            sv.num = NumVal;
            Module1.ks(TextVal, sv.tekst, 256);
            if (ret == 0 && finn == 0)
                ret = Module1.r_recwrite(0x28A1, &sv);
            else if (ret == 0)
            {
                // When no stored answer has this QuestionId, a new record is filled and then
                // connected in set 0x4FBA, which needs the checklist address again.
                ret = Module1.r_fillnew(0x28A1, &sv);
                if (ret == 0)
                    ret = Module1.r_connect(0x4FBA, &SjekklisteDba);
            }
        }
        // Sub-items are saved even when this item has no answer. The loop stops at the first
        // nonzero result, including one from this item.
        foreach (ChecklistItem thisItem in SubItems)
        {
            if (ret != 0)
                break;
            ret = thisItem.SaveToMelrefen(SjekklisteDba);
        }
        return (short)ret;
    }

    public ChecklistItem()
    {
        SubItems = new List<ChecklistItem>();
        MenuItems = new List<string>();
    }
    /// <summary>
    /// Depth-first search that returns this item, or the first descendant whose QuestionId matches,
    /// or null.
    /// </summary>
    public ChecklistItem GetItemByQuestionID(int QuestionID)
    {
        ChecklistItem c = null;

        if (QuestionId == QuestionID)
            return this;
        if (SubItems != null && SubItems.Count > 0)
        {
            c = null;
            foreach (ChecklistItem thisItem in SubItems)
            {
                c = thisItem.GetItemByQuestionID(QuestionID);
                if (c != null)
                    return c;
            }
        }
        return null;
    }
    /// <summary>
    /// Reads QuestionID, QuestionText, the QuestionType children and any nested Question elements,
    /// which become sub-items through recursion. TypeCode is set only at the end, after the Type
    /// text has been read.
    /// </summary>
    public void ReadQuestionFromXml(XmlElement QElem)
    {
        XmlNode n = null;
        XmlNode tn;
        ChecklistItem ch;
        XmlElement thisTypeElem;
        XmlElement ee = null;

        tn = null;
        thisTypeElem = null;
        ch = null;
        n = QElem.FirstChild;
        while (n != null)
        {
            if (n.Name == "QuestionID")
                QuestionId = Module1.Xml_LesLong(n);
            else if (n.Name == "QuestionText")
                Text = Module1.Xml_LesString(n);
            else if (n.Name == "QuestionType")
            {
                try
                {
                    // A node named QuestionType that isn't an element fails this cast, and the
                    // catch skips it.
                    thisTypeElem = (System.Xml.XmlElement)n;
                    tn = thisTypeElem.FirstChild;
                    while (tn != null)
                    {
                        if (tn.Name == "Type")
                            TypeString = Module1.Xml_LesString(tn);
                        else if (tn.Name == "ListData")
                            ReadMenuItemFromXml(tn);
                        else if (tn.Name == "Editable")
                            Editable = Module1.Xml_LesLong(tn) != 0;
                        tn = tn.NextSibling;
                    }
                }
                catch (InvalidCastException) { }
            }
            else if (n.Name == "Question")
            {
                try
                {
                    // Same guard for nested questions: a non-element node named Question is
                    // skipped, not added.
                    ee = (System.Xml.XmlElement)n;
                    ch = new ChecklistItem();
                    ch.ReadQuestionFromXml(ee);
                    SubItems.Add(ch);
                }
                catch (InvalidCastException) { }
            }
            n = n.NextSibling;
        }
        SetTypeCode();
    }

    /// <summary>
    /// Each Value child overwrites the one before it, so the last Value wins.
    /// </summary>
    public void ReadAnswerFromXml(XmlElement AElem)
    {
        XmlNode n = AElem.FirstChild;
        while (n != null)
        {
            if (n.Name == "Value")
            {
                SetAnswerValue(Module1.Xml_LesString(n));
            }
            n = n.NextSibling;
        }
    }

    /// <summary>
    /// Adds an Answer element for this item when it has an answer, then one for each answered
    /// descendant. All of them are flat siblings under AnswerListElem, so the tree shape isn't kept
    /// in the output.
    /// </summary>
    public void WriteAnswerToXml(XmlDocument doc, XmlElement AnswerListElem)
    {
        string s = GetAnswerValue();
        if (s != null)
        {
            XmlElement AElem = doc.CreateElement("Answer");
            AnswerListElem.AppendChild(AElem);
            Module1.Xml_AddLong(doc, AElem, "QuestionID", QuestionId);
            Module1.Xml_AddString(doc, AElem, "Value", s);
        }
        foreach (ChecklistItem thisItem in SubItems)
            thisItem.WriteAnswerToXml(doc, AnswerListElem);
    }
}
/// <summary>
/// Owns the top-level items; lookups and writers hand off to each item's recursive methods.
/// </summary>
unsafe internal class Checklist
{
    List<ChecklistItem> Items;
    /// <summary>
    /// Returns the first QuestionID child's value, or 0 when there is none; 0 then matches only an
    /// item whose QuestionId is 0, which includes any item read without a QuestionID.
    /// </summary>
    int GetQuestionIdFromAnswer(XmlElement AElem)
    {
        XmlNode n = AElem.FirstChild;
        while (n != null)
        {
            if (n.Name == "QuestionID")
                return Module1.Xml_LesLong(n);
            n = n.NextSibling;
        }
        return 0;
    }
    /// <summary>
    /// Searches each top-level tree in turn and returns the first match, or null.
    /// </summary>
    ChecklistItem GetItemByQuestionID(int QuestionID)
    {
        ChecklistItem c = null;
        if (Items != null && Items.Count > 0)
        {
            c = null;
            foreach (ChecklistItem thisItem in Items)
            {
                c = thisItem.GetItemByQuestionID(QuestionID);
                if (c != null)
                    return c;
            }
        }
        return null;
    }
    public Checklist()
    {
        Items = new List<ChecklistItem>();
    }
    /// <summary>
    /// Each Question child of the root element becomes an item.
    /// </summary>
    public void ReadQuestionsFromXml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        // LoadXml throws on malformed text before any item is added, so Items is left unchanged.
        doc.LoadXml(xml);
        // Only direct children named Question are read here; ChecklistItem reads the nested ones.
        foreach (XmlNode n in doc.DocumentElement.ChildNodes)
        {
            if (n.Name == "Question")
            {
                ChecklistItem ch = new ChecklistItem();
                ch.ReadQuestionFromXml((XmlElement)n);
                Items.Add(ch);
            }
        }
    }
    /// <summary>
    /// Each Answer child of the root element goes to the item with its QuestionID; an Answer for
    /// no known question is skipped.
    /// </summary>
    public void ReadAnswersFromXml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        foreach (XmlNode n in doc.DocumentElement.ChildNodes)
        {
            if (n.Name == "Answer")
            {
                // Answers for questions at any depth are found, because the lookup searches whole
                // trees.
                ChecklistItem c = GetItemByQuestionID(GetQuestionIdFromAnswer((XmlElement)n));
                if (c != null)
                    c.ReadAnswerFromXml((XmlElement)n);
            }
        }
    }
    /// <summary>
    /// Returns null instead of a document when no item produced an Answer element, so a checklist
    /// without answers never yields a document that holds only Version.
    /// </summary>
    public string WriteAnswersToXml()
    {
        XmlNode n;
        string res = null;

        XmlDocument doc = new XmlDocument();
        XmlElement AnswerListElem = doc.CreateElement("AnswerList");
        doc.AppendChild(AnswerListElem);
        Module1.Xml_AddString(doc, AnswerListElem, "Version", "1.0");
        foreach (ChecklistItem thisItem in Items)
            thisItem.WriteAnswerToXml(doc, AnswerListElem);
        // Scans the root's children for any Answer element; the Version element alone doesn't
        // count.
        bool AddAnswerToXml = false;
        n = AnswerListElem.FirstChild;
        while (n != null)
        {
            if (n.Name == "Answer")
            {
                AddAnswerToXml = true;
                break;
            }
            n = n.NextSibling;
        }
        if (AddAnswerToXml)
            res = Module1.Xml_DomToString(doc);
        return res;
    }
    /// <summary>
    /// Saves each top-level tree in order and returns the first nonzero result; with no items it
    /// returns 0.
    /// </summary>
    public short SaveToMelrefen(uint SjekklisteDba)
    {
        short ret = 0;

        if (Items != null && Items.Count > 0)
        {
            foreach (ChecklistItem thisItem in Items)
            {
                ret = thisItem.SaveToMelrefen(SjekklisteDba);
                if (ret != 0)
                {
                    break;
                }
            }
        }

        return ret;
    }
}
