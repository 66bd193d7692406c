/*
 * Finds folders directly under the root of each fixed drive that contain the database file, and
 * runs four parameterised SQL statements against each one to move stored VAT values from the old
 * rate to the new rate. Every status and error line goes into one shared StringBuilder, which
 * GetOutput returns once RunForAllFolders has finished. Failures are caught at drive, folder and
 * call level, so a failure in one drive or folder does not stop the scan of the others.
 */
using System;
using System.IO;
using System.Text;
using syteTor.dwConnection;

namespace FixVat
{
    internal class Fixer
    {
        private const string DOCTOR_MDB = "doctorwn.mdb";
        /// <summary>
        /// Statements match rows on VAT_OLD and write VAT_NEW in its place.
        /// </summary>
        private const decimal VAT_OLD = 17m;
        private const decimal VAT_NEW = 18m;

        /// <summary>
        /// These two bounds limit stage 2 to HSB rows whose print date lies between them.
        /// </summary>
        private readonly DateTime CHANGE_VAT_DATE_FROM = new DateTime(2025, 1, 1);
        private readonly DateTime CHANGE_VAT_DATE_TO = new DateTime(2025, 6, 30);

        /// <summary>
        /// Nothing clears this buffer, so a second run appends to the output of the first.
        /// </summary>
        private StringBuilder _accumulatedOutput = new StringBuilder();

        public string GetOutput()
        {
            return _accumulatedOutput.ToString();
        }

        public void RunForAllFolders()
        {
            try
            {
                // Only fixed drives are processed, and removable, network and optical drives are
                // skipped.
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    try
                    {
                        if (drive.DriveType != DriveType.Fixed)
                        {
                            continue;
                        }
                        ProcessAllFolders(drive);
                    }
                    catch (Exception ex)
                    {
                        // This logs an error from one drive, and the loop then goes on to the next
                        // drive.
                        _accumulatedOutput.AppendLine("Error: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch handles a failure of GetDrives itself.
                _accumulatedOutput.AppendLine("Error: " + ex.Message);
            }
        }

        private void ProcessAllFolders(DriveInfo d)
        {
            // Name is the drive's root path, so only folders directly under the root are checked,
            // not deeper ones.
            foreach (var dir in Directory.GetDirectories(d.Name ?? string.Empty))
            {
                try
                {
                    if (IsDoctorwnFolder(dir))
                    {
                        ProcessDoctorwnFolder(dir);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private bool IsDoctorwnFolder(string folder)
        {
            // The file name is used as the search pattern, so any match means the database file
            // sits directly in this folder.
            return Directory.GetFiles(folder, DOCTOR_MDB).Length > 0;
        }

        private void ProcessDoctorwnFolder(string folder)
        {
            // Only stage 1's row count sets this flag, so the later stages never affect the
            // updated or nothing-to-update message.
            bool folderUpdated = false;
            clsDWConnection db = new clsDWConnection();

            try
            {
                db.Init(Path.Combine(folder, DOCTOR_MDB), "", "", enmDWCTypeDB.edwctdb_Access);
                db.Open();

                string sql = "UPDATE HAG_T_PARAMETR SET VAT =  @VatNew WHERE VAT = @VatOld";
                // One parameter set is shared by all four statements.
                clsDWParameters param = new clsDWParameters();
                param.Add("VatNew", VAT_NEW);
                param.Add("VatOld", VAT_OLD);
                param.Add("ChangeVatDate_From", CHANGE_VAT_DATE_FROM);
                param.Add("ChangeVatDate_to", CHANGE_VAT_DATE_TO);
                param.Add("LastDayOfTheYear", new DateTime(2024,12,31));
                param.Add("LastRecord_FromDate", new DateTime(2015, 1, 10));
                param.Add("FirstDayOfTheNextYear", new DateTime(2025, 1, 1));
                param.Add("SomeFarFutureDate", new DateTime(2030, 12, 31));

                // The error is cleared before each stage, so the message read afterwards belongs
                // to that stage alone.
                db.ClearLastError();
                int countUpdated1 = db.Execute(sql, param);
                if (!string.IsNullOrEmpty(db.GetLastError()))
                {
                    _accumulatedOutput.AppendLine("Error for folder (stage 1): " + folder + ". " + db.GetLastError());
                }
                // If stage 1 matches 0 rows, the folder is reported as having nothing to update,
                // even if later stages change rows.
                if (countUpdated1 > 0)
                {
                    folderUpdated = true;
                }

                db.ClearLastError();
                // Stage 2 only changes HSB rows whose HESHBONIT is non-zero.
                sql = "UPDATE HSB SET HSB.VAT =  @VatNew WHERE VAT=@vatOld AND HSB.HESHBONIT<>0 AND HSB.DATE_OF_PRINT_HESHBONIT BETWEEN @ChangeVatDate_From AND @ChangeVatDate_To";
                db.Execute(sql, param);
                if (!string.IsNullOrEmpty(db.GetLastError()))
                {
                    _accumulatedOutput.AppendLine("Error for folder (stage 2): " + folder + ". " + db.GetLastError());
                }

                db.ClearLastError();
                // Stage 3 sets the end date of the old-rate row in Hag_T_VAT, found by its start
                // date.
                sql = "UPDATE Hag_T_VAT SET tdate=@LastDayOfTheYear WHERE fdate = @LastRecord_FromDate AND VAT= @VatOld";
                db.Execute(sql, param);
                if (!string.IsNullOrEmpty(db.GetLastError()))
                {
                    _accumulatedOutput.AppendLine("Error for folder (stage 3): " + folder + ". " + db.GetLastError());
                }

                db.ClearLastError();
                // Stage 4 adds a Hag_T_VAT row for the new rate.
                sql =
                    "Insert into Hag_T_VAT (ID,FDATE,TDATE,VAT) values ( @ID,@FirstDayOfTheNextYear,@SomeFarFutureDate,@VatNew)";
                db.Execute(sql, param);
                if (!string.IsNullOrEmpty(db.GetLastError()))
                {
                    _accumulatedOutput.AppendLine("Error for folder (stage 4): " + folder + ". " + db.GetLastError());
                }
                if (folderUpdated)
                {
                    _accumulatedOutput.AppendLine("Folder " + folder + " - updated. ");
                }
                else
                {
                    _accumulatedOutput.AppendLine("Folder " + folder + " - nothing to update. ");
                }
            }
            catch (Exception ex)
            {
                // An exception here skips the stages that are left for this folder.
                _accumulatedOutput.AppendLine("Error for folder: " + folder + ". " + ex.Message);
            }
            finally
            {
                // Close runs even when Init, Open or a statement throws.
                db.Close();
            }
        }
    }
}
