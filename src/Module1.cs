using System;
using System.Runtime.InteropServices;
using System.Xml;

/// <summary>
/// The program's global helpers: native memory, fixed text fields, day numbers, the server log and
/// XML. The order database's calls are in the other part of this class.
/// </summary>
unsafe internal static partial class Module1
{
    public static void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void delete(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    public static void memset(void* p, int value, uint size)
    {
        for (uint i = 0; i < size; i++)
            ((byte*)p)[i] = (byte)value;
    }

    /// <summary>
    /// Copies s (null counts as empty) as Latin-1 into a field of len bytes: at most len - 1
    /// characters, then NUL.
    /// </summary>
    public static void ks(string s, sbyte* dst, int len)
    {
        int i = 0;
        if (s != null)
            for (; i < s.Length && i < len - 1; i++)
                dst[i] = (sbyte)(s[i] < 256 ? s[i] : '?');
        dst[i] = 0;
    }

    /// <summary>The text of a NUL-terminated Latin-1 field.</summary>
    public static string sk(sbyte* src)
    {
        string s = "";
        for (int i = 0; src[i] != 0; i++)
            s += (char)(byte)src[i];
        return s;
    }

    /// <summary>
    /// Returns the day number of t (whole days since 1899-12-30) and writes its minutes since
    /// midnight to *tid.
    /// </summary>
    public static ushort lq(DateTime t, short* tid)
    {
        *tid = (short)(t.Hour * 60 + t.Minute);
        return (ushort)t.Date.ToOADate();
    }

    public static void lg(int type, string msg, string id)
    {
        SCPartner.SCPServer.log(type, msg, id);
    }

    public static string Xml_LesString(XmlNode n)
    {
        return n.InnerText;
    }

    /// <summary>0 when the text is not a number.</summary>
    public static int Xml_LesLong(XmlNode n)
    {
        int.TryParse(n.InnerText, out int v);
        return v;
    }

    public static void Xml_AddString(XmlDocument doc, XmlElement parent, string name, string value)
    {
        XmlElement e = doc.CreateElement(name);
        e.InnerText = value;
        parent.AppendChild(e);
    }

    public static void Xml_AddLong(XmlDocument doc, XmlElement parent, string name, int value)
    {
        Xml_AddString(doc, parent, name, value.ToString());
    }

    public static string Xml_DomToString(XmlDocument doc)
    {
        return doc.OuterXml;
    }
}
