/*
 * Pairs an SCnr with a Cordelnr in one object.
 */
using System.Data.Common;
using System.Data.Odbc;
using System.Windows.Forms;
using Config = Microsoft.Win32.Registry;
using SCImpExpNET;

unsafe internal class IdExtidList
{
    public int SCnr;
    public int Cordelnr;
}
