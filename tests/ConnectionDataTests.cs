/*
 * Tests TryToRecognizeConnectionData through the Recognize helper, which asserts that recognition
 * succeeds and gives the expected type, then returns the rebuilt string for comparison. The cases
 * are SQL Server data with differently spelled keys, a plain Access path, and front ends whose
 * MSysObjects row for HAG_T_CLINIC links to another .mdb or to an ODBC DSN. The linked cases write
 * that row with StandIn.Run before Init or Recognize reads the front end. The last test checks how
 * clsSQLConnection.FillParams builds table-valued and output parameters.
 */
using System.Data;
using System.Data.SqlClient;
using System.IO;
using syteTor.dwConnection;
using Xunit;

namespace Tests
{
    public class ConnectionDataTests
    {
        private static string Recognize(string data, string user, string password, enmDWCTypeDB type, int forcedTimeout, enmDWCTypeDB expectedType)
        {
            string res = "";
            // resType starts as LinkedAccess, which no case expects, so the Equal assert fails if
            // recognition returns true without setting a type.
            enmDWCTypeDB resType = enmDWCTypeDB.edwctdb_LinkedAccess;
            Assert.True(clsConnHelpfulFuncs.TryToRecognizeConnectionData(data, user, password, type, forcedTimeout, ref res, ref resType));
            Assert.Equal(expectedType, resType);
            return res;
        }

        [Fact]
        public void RecognisesSqlServerDataAndAccessPaths()
        {
            // Server becomes Data Source and Initial Catalog becomes DataBase, while User ID and
            // Password are kept. With ForcedTimeout 0, the data's own timeout of 5 is used.
            Assert.Equal("Data Source=srv;DataBase=clinic;User Id=u;Password=p;CONNECTION TIMEOUT=5",
                Recognize("Server=srv;Initial Catalog=clinic;User ID=u;Password=p;Connect Timeout=5", "", "", enmDWCTypeDB.edwctdb_MSSQL, 0, enmDWCTypeDB.edwctdb_MSSQL));
            // The data has UID but no password, and the user and password arguments are empty, so
            // the result uses Integrated Security=SSPI. ForcedTimeout 30 replaces the data's 5.
            Assert.Equal("Data Source=srv;DataBase=clinic;Integrated Security=SSPI;CONNECTION TIMEOUT=30",
                Recognize("Data Source=srv;Database=clinic;UID=u;Connect Timeout=5", "", "", enmDWCTypeDB.edwctdb_MSSQL, 30, enmDWCTypeDB.edwctdb_MSSQL));
            // The user and password come from the arguments. The data has no timeout and
            // ForcedTimeout is 0, so CONNECTION TIMEOUT is left empty.
            Assert.Equal("Data Source=srv;DataBase=clinic;User Id=u;Password=p;CONNECTION TIMEOUT=",
                Recognize("Server=srv;Database=clinic;Integrated Security=false", "u", "p", enmDWCTypeDB.edwctdb_MSSQL, 0, enmDWCTypeDB.edwctdb_MSSQL));
            // DSN data gives Data Source=localhost and a timeout of 15, and the database comes
            // from DATABASE. A user with an empty password still gives SSPI.
            Assert.Equal("Data Source=localhost;DataBase=mysql;Integrated Security=SSPI;CONNECTION TIMEOUT=15",
                Recognize("DSN=SqlServerStandIn;DATABASE=mysql", "standin", "", enmDWCTypeDB.edwctdb_MSSQL, 0, enmDWCTypeDB.edwctdb_MSSQL));
            Assert.Equal("/clinic/doctorwn.mdb",
                Recognize("/clinic/doctorwn.mdb", "", "", enmDWCTypeDB.edwctdb_Access, 0, enmDWCTypeDB.edwctdb_Access));
            // Init only builds the SqlConnection and doesn't open it, so it succeeds without a
            // reachable server.
            Assert.True(new clsDWConnection().Init("Server=srv;Database=clinic;Connect Timeout=5", "u", "p", enmDWCTypeDB.edwctdb_MSSQL));
        }

        [Fact]
        public void LinkedFrontEndOpensItsAccessBackEnd()
        {
            using (StandIn backEnd = new StandIn(Path.Combine(Path.GetTempPath(), "dw_test_back"), "dw_test_back"))
            using (StandIn frontEnd = new StandIn(Path.Combine(Path.GetTempPath(), "dw_test_front"), "dw_test_front"))
            {
                // The link's DATABASE part names the back end's .mdb, so a LinkedAccess Init on
                // the front end connects to the back end.
                frontEnd.Run("INSERT INTO MSysObjects (Name, Connect) VALUES (?, ?)", "HAG_T_CLINIC", ";DATABASE=" + backEnd.Mdb);
                clsDWConnection db = new clsDWConnection();
                Assert.True(db.Init(frontEnd.Mdb, "", "", enmDWCTypeDB.edwctdb_LinkedAccess));
                db.Open();
                clsDWParameters param = new clsDWParameters();
                param.Add("Vat", 18m);
                Assert.Equal(1, db.Execute("INSERT INTO HAG_T_PARAMETR (VAT) VALUES (@Vat)", param));
                db.Close();
                // The row is read through backEnd, which proves the insert went to the linked file
                // and not to the front end.
                Assert.Equal("18.00", backEnd.Rows("SELECT VAT FROM HAG_T_PARAMETR"));
                // Init catches any failure, so a missing front end gives false instead of an
                // exception.
                Assert.False(new clsDWConnection().Init(Path.Combine(frontEnd.Folder, "missing.mdb"), "", "", enmDWCTypeDB.edwctdb_LinkedAccess));
            }
        }

        [Fact]
        public void LinkedFrontEndWithAnOdbcLinkIsSqlServerFromTheDsn()
        {
            using (StandIn frontEnd = new StandIn(Path.Combine(Path.GetTempPath(), "dw_test_odbc"), "dw_test_odbc"))
            {
                // Through an ODBC link the type becomes MSSQL and the database comes from the
                // link. UID and PWD aren't carried over, so the result is SSPI.
                frontEnd.Run("INSERT INTO MSysObjects (Name, Connect) VALUES (?, ?)", "HAG_T_CLINIC", "ODBC;DSN=SqlServerStandIn;UID=standin;PWD=;DATABASE=dw_test_odbc");
                Assert.Equal("Data Source=localhost;DataBase=dw_test_odbc;Integrated Security=SSPI;CONNECTION TIMEOUT=15",
                    Recognize(frontEnd.Mdb, "", "", enmDWCTypeDB.edwctdb_LinkedAccess, 0, enmDWCTypeDB.edwctdb_MSSQL));
            }
        }

        [Fact]
        public void SqlParametersCarryTableTypesAndOutputs()
        {
            clsDWParameters param = new clsDWParameters();
            param.AddDataTable("Rows", new DataTable(), "dbo.T_ROWS");
            param.Add("Count", 0, false, true, DbType.Int32);
            // A SqlCommand with no connection is enough, because FillParams only adds parameters.
            SqlCommand cmd = new SqlCommand();
            new clsSQLConnection().FillParams(cmd, param.m_Params);

            Assert.Equal(SqlDbType.Structured, cmd.Parameters["@Rows"].SqlDbType);
            Assert.Equal("dbo.T_ROWS", cmd.Parameters["@Rows"].TypeName);
            Assert.Equal(ParameterDirection.InputOutput, cmd.Parameters["@Count"].Direction);
            Assert.Equal(DbType.Int32, cmd.Parameters["@Count"].DbType);
        }
    }
}
