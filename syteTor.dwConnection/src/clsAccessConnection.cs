/*
 * Wraps an ODBC connection to a .mdb file behind IDBConnection and hands out commands and adapters
 * bound to it. Init must run first, because GetNewCommand and GetNewAdapter bind to whatever
 * connection Init stored, which is null before then. FillParams copies a clsDWParameter list into
 * a command before it runs. UpdateDWParams copies output and input-output values back into the
 * same list afterwards, matching entries by name. Failures are logged and become a false or null
 * result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;

namespace syteTor.dwConnection
{
    class clsAccessConnection : IDBConnection
    {
        /// <summary>
        /// Set only by Init. Nothing in this class opens or closes it, so callers do that through
        /// GetConnection.
        /// </summary>
        private OdbcConnection m_Connection;
        public bool Init(string strConnectionData)
        {
            try
            {
                // Text that starts with "Driver" is used as a ready ODBC string. Anything else is
                // treated as a file path and wrapped with the fixed Admin user and the
                // GetDWPassword value. Text shorter than six characters makes Substring throw,
                // which is logged and returns false.
                if (strConnectionData.Substring(0, 6) == "Driver")
                {
                    this.m_Connection = new OdbcConnection(strConnectionData);
                }
                else
                {
                    this.m_Connection = new OdbcConnection(string.Format("Driver={{Microsoft Access Driver (*.mdb)}};Dbq={0};Uid={1};Pwd={2}", strConnectionData, "Admin", clsConnHelpfulFuncs.GetDWPassword()));
                }
                
               
                // Constructing an OdbcConnection does not open it, so a wrong path or password
                // only shows up later, when the caller calls Open.
                return true;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_WarningLevel1, true, ex.Message);
            }
            return false;
        }
        public bool Init(string strMDBFile, string strUserName, string strPassword)
        {
            try
            {
                // Builds a string that starts with "Driver" and routes it through the one-argument
                // Init, whose prefix check then uses it unchanged.
                return Init(string.Format("Driver={{Microsoft Access Driver (*.mdb)}};Dbq={0};Uid={1};Pwd={2}",strMDBFile,"Admin",clsConnHelpfulFuncs.GetDWPassword()));
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_WarningLevel1, true, ex.Message);
            }
            return false;
        }
        public DbConnection GetConnection()
        {
            return m_Connection;
        }

        /// <summary>
        /// The adapter has no commands attached, so the caller must set them. The result is null
        /// only if construction throws.
        /// </summary>
        public DbDataAdapter GetNewDataAdapter()
        {
            OdbcDataAdapter res = null;
            try
            {
                res = new OdbcDataAdapter();
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                return res;
            }
            return res;
        }

        /// <summary>
        /// The command is bound to m_Connection as it is at this call, so a later Init does not
        /// rebind commands that already exist.
        /// </summary>
        public DbCommand GetNewCommand(string strQuery)
        {
            OdbcCommand res = null;
            try
            {
                res = new OdbcCommand(strQuery, this.m_Connection);
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                return res;
            }
            return res;
        }
         public DbDataAdapter GetNewAdapter(string strQuery)
        {
             OdbcDataAdapter res = null;
            try
            {
                res = new OdbcDataAdapter(strQuery, m_Connection);
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
                return res;
            }
            return res;
        }

         /// <summary>
         /// Call this after the command has executed. Only Output and InputOutput parameters are
         /// copied back; Input and ReturnValue parameters, and names absent from the list, are
         /// skipped. If several list entries share a name, Find updates only the first.
         /// </summary>
         public void UpdateDWParams(DbCommand cmd, List<clsDWParameter> lParams)
         {
            try
             {
                 clsDWParameter par=null;
                 // The foreach casts each parameter to OdbcParameter, so a command from another
                 // provider throws here; the exception is only logged.
                 foreach (OdbcParameter param in cmd.Parameters)
                 {
                     switch (param.Direction)
                     {
                         case System.Data.ParameterDirection.Output:
                         case System.Data.ParameterDirection.InputOutput:
                             par = lParams.Find(pr => pr.m_Name==param.ParameterName);
                             if (par != null)
                             {
                                 par.m_Value = param.Value;
                             }
                             break;
                     }
                 }

            }
             catch (Exception ex)
             {
                 clsLogs.Log( clsLogs.enmLogLevels.ell_Error, true,"",ex.Message);
             }
         }
         /// <summary>
         /// Adds one ODBC parameter per list entry, in list order. ODBC binds text-command
         /// parameters by position, so the list order must match the markers in the query. A null
         /// list adds nothing.
         /// </summary>
         public void FillParams(DbCommand cmd, List<clsDWParameter> lParams)
         {
             try
             {
                 if ((lParams != null) )
                 {
                     foreach (clsDWParameter par in lParams)
                     {
                         if (!par.m_isMemo)
                         {
                             // A null m_Value throws here: the entries before it stay added, and
                             // the entries after it are skipped after the exception is logged.
                             switch (par.m_Value.GetType().ToString())
                             {
                                 case "System.DateTime":
                                     cmd.Parameters.Add(new OdbcParameter(par.m_Name, OdbcType.DateTime));
                                     cmd.Parameters[par.m_Name].Value = par.m_Value;
                                     if (cmd.Parameters[par.m_Name].Value != System.DBNull.Value)
                                     {
                                         // DateTime.MinValue becomes 1753-01-01 at noon, not
                                         // midnight, and DateTime.MaxValue becomes the last whole
                                         // second of 9999-12-31. Other dates pass through
                                         // unchanged apart from the second truncation below.
                                         if ((DateTime)cmd.Parameters[par.m_Name].Value == DateTime.MinValue)
                                         {
                                             cmd.Parameters[par.m_Name].Value = DateTime.Parse("1753-01-01 12:00:00");
                                         }
                                         if ((DateTime)cmd.Parameters[par.m_Name].Value == DateTime.MaxValue)
                                         {
                                             cmd.Parameters[par.m_Name].Value = DateTime.Parse("9999-12-31 23:59:59");
                                         }
                                         // Drops the fraction of a second, e.g. 10:15:30.4567 becomes
                                         // 10:15:30.000, so the value does not carry sub-second
                                         // precision into the query.
                                         DateTime dtValue = (DateTime)cmd.Parameters[par.m_Name].Value;
                                         cmd.Parameters[par.m_Name].Value = dtValue.AddTicks(-(dtValue.Ticks % TimeSpan.TicksPerSecond));
                                     }
                                     break;
                                 default:
                                    // DBNull and every other non-DateTime value land here. The
                                    // constructor that takes a name and a value infers the ODBC
                                    // type from the value's runtime type.
                                    cmd.Parameters.Add(new OdbcParameter(par.m_Name, par.m_Value));
                                     break;
                             }
                         }
                         else
                         {
                             // Memo entries skip the type switch and are always bound as
                             // OdbcType.Text, so a null m_Value does not throw on this path.
                             cmd.Parameters.Add(new OdbcParameter(par.m_Name, OdbcType.Text));
                             cmd.Parameters[par.m_Name].Value = par.m_Value;
                         }
                     }
                 }
             }
             catch (Exception ex)
             {
                 clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, "",ex.Message);
             }
         }
    }
}
