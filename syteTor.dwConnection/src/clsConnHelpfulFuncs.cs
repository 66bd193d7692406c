/*
 * Turns a connection description into a final connection string and a database type.
 * TryToRecognizeConnectionData is the entry point. For a bare path of the linked-Access type, it
 * first opens the .mdb through DAO and reads the link stored on one table. A string containing ';'
 * is split by ParseConnectionString, and its gaps are filled from the separate login and password,
 * an ODBC DSN probe and a forced timeout, then rebuilt as an MSSQL string. A string without ';'
 * passes through unchanged as Access. GetDWPassword supplies the fixed password used both here and
 * by clsAccessConnection.
 */
using System;
using System.Data.Odbc;
using Microsoft.Win32;
using System.Threading;


namespace syteTor.dwConnection
{
    /// <summary>
    /// Вспомогательные функции работы с подключением к БД.
    /// </summary>
    static class clsConnHelpfulFuncs
    {
        /// <summary>
        /// Разбор строки подключения
        /// </summary>
        /// <param name="inConnectionData">строка подключения</param>
        /// <param name="strDSN">DSN</param>
        /// <param name="strUserName">имя пользователя</param>
        /// <param name="strPassword">пароль</param>
        /// <param name="strDB">имя базы данных</param>
        /// <param name="strDataSource">сервер</param>
        /// <param name="strTimeOut">таймаут</param>
        /// <param name="isWinAuth">истина если требуется авторизация средствами ОС</param>
        private static void ParseConnectionString(string inConnectionData, ref string strDSN, ref string strUserName, ref string strPassword, ref string strDB,
                                                            ref string strDataSource, ref string strTimeOut, ref bool isWinAuth)
        {
            // Fields the string does not name keep the values the caller passed in, which is why
            // the caller starts them all as empty strings and false.
            try
            {
                // Each part is split at its first '=' only, so a value may itself contain '='.
                // Keys are compared case-insensitively. When a key repeats, the last value wins.
                string[] defs = inConnectionData.Split(';');
                for (int j = 0; j < defs.Length; j++)
                {
                    if (defs[j].Length < 1) continue;
                    // Example: "Driver={X};DSN=dw;UID=sa;Pwd=a=b" yields DSN "dw", user "sa" and
                    // password "a=b"; the Driver part matches no case and is ignored.
                    string[] splStr = defs[j].Split(new char[] { '=' }, 2);
                    if (splStr.Length < 2) continue;

                    // Keys are upper-cased but not trimmed, so a part such as " DSN=dw" with a
                    // leading space matches no case and is dropped.
                    switch (splStr[0].ToUpper())
                    {
                        case "DSN"://odbc 
                            strDSN = splStr[1];
                            break;
                        case "UID"://odbc 
                        case "USER ID"://odbc, sql
                            strUserName = splStr[1];
                            break;
                        case "PWD"://odbc 
                        case "PASSWORD"://odbc, sql
                            strPassword = splStr[1];
                            break;
                        case "DATABASE"://odbc 
                        case "INITIAL CATALOG"://sql
                            strDB = splStr[1];
                            break;
                        case "DATA SOURCE"://sql
                        case "SERVER"://sql
                        case "ADDRESS"://sql
                        case "ADDR"://sql
                        case "NETWORK ADDRESS"://sql
                            strDataSource = splStr[1];
                            break;
                        case "CONNECT TIMEOUT"://sql
                        case "CONNECTION TIMEOUT"://odbc
                            strTimeOut = splStr[1];
                            break;
                        // Integrated Security switches on Windows authentication unless it is
                        // "false" or "no".
                        case "INTEGRATED SECURITY":
                            // Example: "SSPI", "true" and "yes" all give true, while " No " gives
                            // false after trimming.
                            isWinAuth = (splStr[1].Trim().ToUpper() != "FALSE") && (splStr[1].Trim().ToUpper() != "NO");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, the fields set before it keep their values, and the caller gets
                // no sign that parsing stopped.
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                
            }
        }
        /// <summary>
        /// Попытка распознать введённую пользователем строку подключения
        /// </summary>
        /// <param name="inConnectionData">введённая строка</param>
        /// <param name="inUserName">логин</param>
        /// <param name="inPassword">пароль</param>
        /// <param name="inTypeDB">введённый тип подключения</param>
        /// <param name="outConnectionData">выходная строка подключения</param>
        /// <param name="outTypeDB">выходной тип БД</param>
        /// <returns>истина при удачном распознавании</returns>
        internal static bool TryToRecognizeConnectionData(string inConnectionData, string inUserName, string inPassword, enmDWCTypeDB inTypeDB,
                                                                    int ForcedTimeout, ref string outConnectionData, ref enmDWCTypeDB outTypeDB)
        {
            // ForcedTimeout above zero replaces any timeout found; zero or less keeps the timeout
            // from the string or from the probe.
            try
            {
                ///если клиент передал только имя базы
                if (
                    (inConnectionData.IndexOf(";") < 0) &&
                    (inTypeDB == enmDWCTypeDB.edwctdb_LinkedAccess)
                   )
                {
                    ///..то получаем вспомогательные данные для соединения
                    if (!GetDirectConnection(inConnectionData, ref outConnectionData, ref outTypeDB))
                    {
                        clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true,"connection error");
                        return false;
                    }
                    // The linked-table result replaces the input, so the rest of the method
                    // handles it as if the caller had passed it. An ODBC link contains ';' and is
                    // parsed, while a bare database path has none and ends in the Access branch.
                    inConnectionData = outConnectionData;
                    inTypeDB = outTypeDB;
                }


                ///если строка подключения - полная
                if (inConnectionData.IndexOf(";") > -1)
                {
                    ///сборка разбитой строки подключения
                    string strDSN = "", strUserName = "", strPassword = "", strDB = "", strDataSource = "", strTimeOut = "";
                    bool isWinAuth = false;
                    ParseConnectionString(inConnectionData, ref strDSN, ref strUserName, ref strPassword, ref strDB, ref strDataSource, ref strTimeOut, ref isWinAuth);

                    ///возможно пользователь ввёл данные о пользователе не в строке подключения, 
                    ///поэтому вносим эти данные в переменные, если там их ещё нет
                    if ((strUserName.Length < 1) && (inUserName.Length>0))
                        strUserName = inUserName;
                    // A login and password passed separately only fill gaps, so values inside the
                    // string win. After that, Windows authentication is forced whenever the
                    // password is empty or whitespace, even if a user is set; for example,
                    // "UID=sa" with no PWD ends as Integrated Security=SSPI.
                    if ((strPassword.Length < 1) && (inPassword.Length>0 ))
                        strPassword = inPassword;
                    ///определяем тип авторизации по их наличию
                    if (((strUserName.Length < 1) && (strPassword.Length < 1))||(String.IsNullOrWhiteSpace(strPassword)))
                        isWinAuth = true;

                    ///получаем недостающую свойства сервера по его id в DSN, если он указан
                    if ((strDataSource.Length < 1) && (strDSN.Length > 0))
                        if (!TryToGetODBCProperties(strDSN, strUserName, strPassword, ref strDataSource, ref strDB, ref strTimeOut))
                            return false;
                    // A DSN is probed only when no server was named, and a failed probe fails the
                    // whole call with false.
                    if (ForcedTimeout > 0)
                        strTimeOut = ForcedTimeout.ToString();

                    // Both forms always include Data Source, DataBase and CONNECTION TIMEOUT, even
                    // when empty. For example, "Server=srv;Uid=u;Pwd=p" with ForcedTimeout 0
                    // becomes "Data Source=srv;DataBase=;User Id=u;Password=p;CONNECTION
                    // TIMEOUT=".
                    if (!isWinAuth)
                        outConnectionData = String.Format("Data Source={0};DataBase={1};User Id={2};Password={3};CONNECTION TIMEOUT={4}", strDataSource, strDB, strUserName, strPassword, strTimeOut);
                    else
                        outConnectionData = String.Format("Data Source={0};DataBase={1};Integrated Security=SSPI;CONNECTION TIMEOUT={2}", strDataSource, strDB, strTimeOut);

                    outTypeDB= enmDWCTypeDB.edwctdb_MSSQL;

                    return true;
                }
                else
                {
                    // No ';' means a plain file path. It is returned unchanged as Access, which is
                    // the form clsAccessConnection.Init wraps in a driver string.
                    outConnectionData = inConnectionData;
                    outTypeDB = enmDWCTypeDB.edwctdb_Access;
                    return true;
                }
                
               

            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                
            }
            return false;
        }

        /// <summary>
        /// Opens a real ODBC connection through the DSN only to read back what the driver reports.
        /// The server name is always overwritten. The database is taken only when strDB is empty,
        /// and the timeout only when ConnectionTimeout is positive. Any open failure is logged and
        /// returns false.
        /// </summary>
        private static bool TryToGetODBCProperties(string strDSN, string strUserName, string strPassword, 
                    ref string strDataSource, ref string strDB, ref string strTimeOut)
        {
            try
            {
                // strDB is empty when the parsed string named no database, and in that case the
                // DSN's own default database applies.
                string strConnectionData = String.Format("DSN={0};DataBase={1};UID={2};PWD={3};", strDSN, strDB, strUserName, strPassword);
                using (OdbcConnection objConn =new OdbcConnection(strConnectionData))
                {
                    objConn.Open();
                    strDataSource = objConn.DataSource;
                    if (String.IsNullOrEmpty(strDB))
                        strDB = objConn.Database;
                    if (objConn.ConnectionTimeout>0)
                        strTimeOut = objConn.ConnectionTimeout.ToString();
                    objConn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                
            }
            return false;
        }

        /// <summary>
        /// Each table entry minus 33 minus its index becomes one character, so the result has
        /// exactly as many characters as the table has entries. The same value serves as the ODBC
        /// Pwd in clsAccessConnection and as the DAO pwd in GetDirectConnection.
        /// </summary>
        internal static string GetDWPassword()
        {
            string strPass = "";
            long[] key = { 100, 106, 100, 114, 108, 107, 116, 109 };
            for (int i = 0; i < key.Length; i++)
            {
                strPass += Convert.ToChar(key[i] - 33 - i);
            }
            return strPass;
        }    

        /// <summary>
        /// Takes the DSN from the first "dsn=" part and reads the Server value of that machine DSN
        /// under HKEY_LOCAL_MACHINE. It returns the value only when it contains a comma; otherwise,
        /// or on any error, it returns null.
        /// </summary>
        private static string TryToGetServerFromLink(string link)
        {
            try
            {
                string[] linkProperties = link.Split(';');
                string DSN = "";
                foreach (string property in linkProperties)
                {
                    string[] param = property.Split('=');
                    if (param.Length > 1)
                    {
                        if (param[0].ToLower() == "dsn")
                        {
                            DSN = param[1];
                            break;
                        }
                    }
                }
                object ret = null;
                try
                {
                    // Registry.GetValue returns null for a missing key, and other registry errors
                    // are swallowed, so both cases end in a null result.
                    ret = Registry.GetValue(String.Format(@"HKEY_Local_Machine\Software\ODBC\ODBC.ini\{0}\", DSN), "Server", null);
                }
                catch (Exception) { }
                if (ret != null)
                {
                    string[] serverProperties = ret.ToString().Split(',');
                    if (serverProperties.Length > 1)
                    {
                        return ret.ToString();
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Opens the .mdb with the fixed password and reads the Connect string of table
        /// HAG_T_CLINIC to learn where that table's data is held.
        /// </summary>
        private static bool GetDirectConnection(string PathToMDB, ref string strConnectionData, ref enmDWCTypeDB TypeDB)
        {
            try
            {

                dao.Database db = null;
                dao.DBEngine dbeng = new dao.DBEngine();
                
                // Makes up to 50 attempts 100 ms apart, about five seconds in all. Only
                // ExternalException is retried; any other exception returns false at once.
                for (int i = 0; i < 50; i++)
                {
                    try
                    {
                        db = dbeng.OpenDatabase(PathToMDB, false, false, ";pwd=" + GetDWPassword());
                        break;
                    }
                    catch (System.Runtime.InteropServices.ExternalException cex)
                    {
                        clsLogs.Log(clsLogs.enmLogLevels.ell_WarningLevel1, true, "Try ({0}) to get direct connection is failed. ErrorCode = {1}.Error: {2} ",i,cex.ErrorCode,cex.Message);  
                    }
                    catch (Exception ex)
                    {
                        clsLogs.Log(clsLogs.enmLogLevels.ell_WarningLevel1, true, "Unexpected error on getting direct connection : {0}", ex.Message);
                        return false;
                    }                    
                    Thread.Sleep(100);                    
                }
                string connect;
                try
                {
                    // The finally block closes the database even when the table lookup throws, and
                    // that exception then reaches the outer catch and returns false.
                    connect = db.TableDefs["HAG_T_CLINIC"].Connect;
                }
                finally
                {
                    db.Close();
                }

                // Example: for "ODBC;DSN=dw;DATABASE=x", index is 0 and Substring(5) gives
                // "DSN=dw;DATABASE=x". ";server=" plus the registry value is appended when
                // TryToGetServerFromLink finds one.
                int index = connect.IndexOf("ODBC");
                int startIndex = 0;
                if (index > -1)
                {
                    strConnectionData = connect.Substring(index + 5);
                    string server = TryToGetServerFromLink(connect);
                    if (server != null) strConnectionData+= (";server="+server);
                    TypeDB = enmDWCTypeDB.edwctdb_MSSQL;
                }
                else
                {
                    // Example: for ";DATABASE=x.mdb", startIndex is 10 and no later ';' exists, so
                    // the rest of the string, "x.mdb", is returned. If "DATABASE=" is absent,
                    // strConnectionData keeps its old value, yet the type is still Access and the
                    // result is true.
                    index = connect.IndexOf("DATABASE=");
                    if (index > -1)
                    {
                        startIndex = index + 9;
                        index = connect.IndexOf(";", startIndex);
                        if (index > -1)
                            strConnectionData = connect.Substring(startIndex, index - startIndex);
                        else
                            strConnectionData = connect.Substring(startIndex);
                    }
                    TypeDB = enmDWCTypeDB.edwctdb_Access;
                }
                return true;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                
                return false;
            }
        }
    }






}
