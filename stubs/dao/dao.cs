// Stand-in for DAO, the COM engine of Access, which doesn't exist here. It opens the .mdb through
// the ODBC driver of the same name (the Access stand-in over MariaDB) and gives a table's link
// from the MSysObjects row of that name, where Access keeps it.
using System.Data.Odbc;
using System.Runtime.InteropServices;

namespace dao
{
    public class DBEngine
    {
        public Database OpenDatabase(string Name, object Options, object ReadOnly, object Connect)
        {
            OdbcConnection conn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + Name + Connect);
            conn.Open();
            return new Database(conn);
        }
    }

    public class Database
    {
        private OdbcConnection m_Connection;

        internal Database(OdbcConnection conn)
        {
            m_Connection = conn;
        }

        public TableDefs TableDefs
        {
            get { return new TableDefs(m_Connection); }
        }

        public void Close()
        {
            m_Connection.Close();
        }
    }

    public class TableDefs
    {
        private OdbcConnection m_Connection;

        internal TableDefs(OdbcConnection conn)
        {
            m_Connection = conn;
        }

        /// <summary>
        /// An unknown table throws a COMException, as DAO does for an unknown item.
        /// </summary>
        public TableDef this[string Name]
        {
            get
            {
                OdbcCommand cmd = new OdbcCommand("SELECT Connect FROM MSysObjects WHERE Name = ?", m_Connection);
                cmd.Parameters.AddWithValue("Name", Name);
                object connect = cmd.ExecuteScalar();
                if (connect == null)
                    throw new COMException("Item not found in this collection: " + Name);
                return new TableDef { Connect = connect.ToString() };
            }
        }
    }

    public class TableDef
    {
        public string Connect;
    }
}
