/*
 * Tests Execute's error path on an Access connection, and the rounding of DateTime values by
 * clsAccessConnection.FillParams.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using syteTor.dwConnection;
using Xunit;

namespace Tests
{
    public class DWConnectionTests
    {
        [Fact]
        public void ExecuteOnAMissingTableGivesZeroAndKeepsTheErrorUntilCleared()
        {
            using (StandIn standIn = new StandIn(Path.Combine(Path.GetTempPath(), "dw_test_error"), "dw_test_error"))
            {
                clsDWConnection db = new clsDWConnection();
                Assert.True(db.Init(standIn.Mdb, "", "", enmDWCTypeDB.edwctdb_Access));
                db.Open();
                clsDWParameters param = new clsDWParameters();
                param.Add("Vat", 18m);

                // Execute catches the error from the unknown table, returns 0 and keeps the
                // message until ClearLastError is called.
                Assert.Equal(0, db.Execute("UPDATE NO_SUCH_TABLE SET VAT = @Vat", param));
                Assert.Contains("NO_SUCH_TABLE", db.GetLastError());
                db.ClearLastError();
                Assert.Equal("", db.GetLastError());
                db.Close();
            }
        }

        [Fact]
        public void AccessDatesDropTheFractionOfASecond()
        {
            OdbcCommand cmd = new OdbcCommand();
            // The value is 10:15:30 plus 456 ms and 7 ticks, and only 10:15:30 is expected back.
            // The name has no @ because ODBC binds by position.
            new clsAccessConnection().FillParams(cmd, new List<clsDWParameter> { new clsDWParameter("At", new DateTime(2025, 3, 15, 10, 15, 30, 456).AddTicks(7)) });
            Assert.Equal(new DateTime(2025, 3, 15, 10, 15, 30), cmd.Parameters["At"].Value);
        }
    }
}
