/*
 * Runs FixVat.exe under mono as its own process. It uses one seeded clinic folder and one folder
 * whose doctorwn.mdb holds connection text naming a database that doesn't exist. The test then
 * checks output.log for one line per folder and checks the clinic's VAT values. The error folder
 * is removed in finally, and the clinic by disposing StandIn.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class FixVatTests
    {
        [Fact]
        public void MovesEachClinicFolderTo18AndLogsEveryFolder()
        {
            string missing = "/fixvat_test_missing";
            using (StandIn clinic = new StandIn("/fixvat_test_clinic", "fixvat_test_clinic"))
            {
                Directory.CreateDirectory(missing);
                File.WriteAllText(Path.Combine(missing, "doctorwn.mdb"), "Server=localhost;Database=fixvat_test_no_such_db;User=standin");
                try
                {
                    clinic.Run("INSERT INTO HAG_T_PARAMETR (VAT) VALUES (?)", 17m);
                    // Invoices 1 to 3 are dated from 2025-01-01 to 2025-06-30. Invoice 0 shares a
                    // date with invoice 2, and invoices 4 and 5 fall outside that span, so the
                    // check on HSB shows only 1 to 3 moving to 18.
                    foreach (object[] row in new[] {
                        new object[] { 1, "2025-01-01" }, new object[] { 2, "2025-03-15" }, new object[] { 3, "2025-06-30" },
                        new object[] { 0, "2025-03-15" }, new object[] { 4, "2024-12-15" }, new object[] { 5, "2025-07-01" } })
                        clinic.Run("INSERT INTO HSB (HESHBONIT, VAT, DATE_OF_PRINT_HESHBONIT) VALUES (?, ?, ?)", row[0], 17m, DateTime.Parse((string)row[1]));
                    // One VAT range covers 2015 to 2030. The check on Hag_T_VAT expects it to be
                    // split at 2025-01-01, closing the old range at 17 and opening a new one at
                    // 18.
                    clinic.Run("INSERT INTO Hag_T_VAT (FDATE, TDATE, VAT) VALUES (?, ?, ?)", new DateTime(2015, 1, 10), new DateTime(2030, 12, 31), 17m);

                    string dir = AppDomain.CurrentDomain.BaseDirectory;
                    // Deleting the old log makes the asserts read only this run's lines.
                    File.Delete(Path.Combine(dir, "output.log"));
                    Process fixVat = Process.Start(new ProcessStartInfo("mono", "FixVat.exe") { WorkingDirectory = dir, UseShellExecute = false });
                    // Fails if the process hasn't finished within 120000 ms, which is two minutes.
                    Assert.True(fixVat.WaitForExit(120000));

                    string log = File.ReadAllText(Path.Combine(dir, "output.log"));
                    Assert.Contains("Folder /fixvat_test_clinic - updated.", log);
                    // The error folder is logged with the database's message, and the clinic
                    // folder is still processed and updated.
                    Assert.Contains("Error for folder: /fixvat_test_missing. ", log);
                    Assert.Contains("fixvat_test_no_such_db", log);
                    Assert.Equal("18.00", clinic.Rows("SELECT VAT FROM HAG_T_PARAMETR"));
                    Assert.Equal("0|17.00; 1|18.00; 2|18.00; 3|18.00; 4|17.00; 5|17.00", clinic.Rows("SELECT HESHBONIT, VAT FROM HSB ORDER BY HESHBONIT"));
                    Assert.Equal("2015-01-10|2024-12-31|17.00; 2025-01-01|2030-12-31|18.00", clinic.Rows("SELECT FDATE, TDATE, VAT FROM Hag_T_VAT ORDER BY FDATE"));
                }
                finally
                {
                    Directory.Delete(missing, true);
                }
            }
        }
    }
}
