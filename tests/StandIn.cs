/*
 * Sets up a throwaway database for a test: a .mdb file that the ODBC driver opens, over a MariaDB
 * database created and filled with tables on construction. Every query opens its own connection
 * through that file, so Run, Rows and Dispose share only the path and the database name.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.IO;

namespace Tests
{
    /// <summary>
    /// A stand-in .mdb (see stubs/) in a folder of its own over a fresh MariaDB database loaded
    /// from stubs/tables.sql. Dispose drops the database and removes the folder.
    /// </summary>
    class StandIn : IDisposable
    {
        public readonly string Folder;
        public readonly string Mdb;
        private readonly string m_DB;

        public StandIn(string folder, string db)
        {
            Folder = folder;
            Mdb = Path.Combine(folder, "doctorwn.mdb");
            m_DB = db;
            Directory.CreateDirectory(folder);
            // The file names no database yet, so the DROP and CREATE below can connect before the
            // database exists; it is rewritten to name it once created.
            File.WriteAllText(Mdb, "Server=localhost;User=standin");
            Run("DROP DATABASE IF EXISTS " + db);
            Run("CREATE DATABASE " + db);
            File.WriteAllText(Mdb, "Server=localhost;Database=" + db + ";User=standin");
            // Chunks without CREATE, such as the whitespace after the last semicolon, are skipped.
            foreach (string ddl in File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tables.sql")).Split(';'))
                if (ddl.Contains("CREATE")) Run(ddl);
        }

        /// <summary>
        /// Runs SQL with ? bound to values in order.
        /// </summary>
        public void Run(string sql, params object[] values)
        {
            using (OdbcConnection conn = Open())
            {
                OdbcCommand cmd = new OdbcCommand(sql, conn);
                // ODBC binds by position, so the shared name p doesn't matter.
                foreach (object value in values) cmd.Parameters.AddWithValue("p", value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows as "a|b" joined with "; ", dates as yyyy-MM-dd.
        /// </summary>
        public string Rows(string sql)
        {
            List<string> rows = new List<string>();
            using (OdbcConnection conn = Open())
            using (OdbcDataReader reader = new OdbcCommand(sql, conn).ExecuteReader())
                while (reader.Read())
                {
                    string[] fields = new string[reader.FieldCount];
                    for (int i = 0; i < fields.Length; i++)
                        fields[i] = reader[i] is DateTime ? ((DateTime)reader[i]).ToString("yyyy-MM-dd") : Convert.ToString(reader[i], CultureInfo.InvariantCulture);
                    // Rows (1, "a") and (2, NULL) give "1|a; 2|", as a null converts to an empty
                    // string; no rows give "".
                    rows.Add(string.Join("|", fields));
                }
            return string.Join("; ", rows);
        }

        private OdbcConnection Open()
        {
            OdbcConnection conn = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + Mdb);
            conn.Open();
            return conn;
        }

        public void Dispose()
        {
            // The database is dropped first, as Run needs the .mdb in the folder to connect.
            Run("DROP DATABASE " + m_DB);
            Directory.Delete(Folder, true);
        }
    }
}
