// Stand-in for the scheduling system's (SC) import/export library: the SC server keeps its data in
// a MySQL-type database, and these classes read and write that database (made by sc.sql) through
// MySqlConnector. Only the members that SCPartner calls are here.
using System;
using System.Data;
using MySqlConnector;

namespace SCImpExpNET
{
    public class CSCImpExpNET
    {
        internal MySqlConnection conn;

        public bool Connect(string server, int port)
        {
            var cs = new MySqlConnectionStringBuilder { Server = server, Port = (uint)port, UserID = "sc", Password = "sc", Database = "sc" };
            try
            {
                conn = new MySqlConnection(cs.ConnectionString);
                conn.Open();
                return true;
            }
            catch (MySqlException)
            {
                conn = null;
                return false;
            }
        }
    }

    /// <summary>
    /// The rows of one table that Open finds, sitting on the first; its external id can be changed
    /// and saved.
    /// </summary>
    public abstract class CSCRecord : IDisposable
    {
        readonly CSCImpExpNET sci;
        readonly string table, idColumn, extColumn;
        protected DataRow row;
        DataTable rows = new DataTable();

        protected CSCRecord(CSCImpExpNET sci, string table)
        {
            this.sci = sci;
            this.table = table;
            idColumn = table + "ID";
            extColumn = table + "IDExt";
        }

        public bool ShowRecord { get; set; }

        public int Count => rows.Rows.Count;

        /// <summary>The filter is the caller's WHERE clause, handed on as it is.</summary>
        public void Open(string filter, string sort)
        {
            string sql = "SELECT * FROM " + table + " WHERE " + filter + (string.IsNullOrEmpty(sort) ? "" : " ORDER BY " + sort);
            rows = new DataTable();
            new MySqlDataAdapter(sql, sci.conn).Fill(rows);
            row = rows.Rows.Count > 0 ? rows.Rows[0] : null;
        }

        protected bool SetExt(string value)
        {
            if (row == null)
                return false;
            row[extColumn] = value;
            return true;
        }

        /// <summary>False when the database refuses the row, as for a duplicate external id.</summary>
        public bool Save()
        {
            var cmd = new MySqlCommand("UPDATE " + table + " SET " + extColumn + " = @ext WHERE " + idColumn + " = @id", sci.conn);
            cmd.Parameters.AddWithValue("@ext", row[extColumn]);
            cmd.Parameters.AddWithValue("@id", row[idColumn]);
            try
            {
                return cmd.ExecuteNonQuery() == 1;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>The value of column in the row of linked whose id this row holds.</summary>
        protected string Linked(string linked, string column)
        {
            var cmd = new MySqlCommand("SELECT " + column + " FROM " + linked + " WHERE " + linked + "ID = @id", sci.conn);
            cmd.Parameters.AddWithValue("@id", row[linked + "ID"]);
            return cmd.ExecuteScalar() as string;
        }

        public void Close()
        {
            rows = new DataTable();
            row = null;
        }

        public void Dispose() => Close();
    }

    public class CSCCustomer : CSCRecord
    {
        public CSCCustomer(CSCImpExpNET sci) : base(sci, "Customer") { }
        public string CompanyLastname => row["CompanyLastname"] as string;
        public bool SetCustomerIDExt(string value) => SetExt(value);
    }

    public class CSCSupplier : CSCRecord
    {
        public CSCSupplier(CSCImpExpNET sci) : base(sci, "Supplier") { }
        public string SupplierDescription => row["SupplierDescription"] as string;
        public bool SetSupplierIDExt(string value) => SetExt(value);
    }

    public class CSCSchedule : CSCRecord
    {
        public CSCSchedule(CSCImpExpNET sci) : base(sci, "Schedule") { }
        public string Description => row["Description"] as string;
        public DateTime StartTime => (DateTime)row["StartTime"];
        public DateTime EndTime => (DateTime)row["EndTime"];
        public int ScheduleID => (int)row["ScheduleID"];
        public string ScheduleIDExt => row["ScheduleIDExt"] as string;
        public void GetEmployeeIDExt(ref string ext) => ext = Linked("Employee", "EmployeeIDExt");
        public void GetAssignmentIDExt(ref string ext) => ext = Linked("Assignment", "AssignmentIDExt");
    }

    public class CSCEmployee
    {
    }
}
