using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace syteTor.dwConnection
{
    /// <summary>
    /// Подключение к БД того типа, который распознан по данным подключения.
    /// </summary>
    public class clsDWConnection
    {
        private IDBConnection m_Connection;
        private enmDWCTypeDB m_TypeDB;
        private string m_LastError = "";

        /// <summary>
        /// Распознаёт данные подключения и создаёт подключение распознанного типа (не открывая его)
        /// </summary>
        public bool Init(string strConnectionData, string strUserName, string strPassword, enmDWCTypeDB TypeDB, int ForcedTimeout = 0)
        {
            try
            {
                string strRecognizedData = "";
                if (!clsConnHelpfulFuncs.TryToRecognizeConnectionData(strConnectionData, strUserName, strPassword, TypeDB, ForcedTimeout, ref strRecognizedData, ref m_TypeDB))
                    return false;
                switch (m_TypeDB)
                {
                    case enmDWCTypeDB.edwctdb_Access:
                        m_Connection = new clsAccessConnection();
                        break;
                    case enmDWCTypeDB.edwctdb_MSSQL:
                        m_Connection = new clsSQLConnection();
                        break;
                }
                return m_Connection.Init(strRecognizedData);
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
            return false;
        }

        /// <summary>
        /// An exception goes to the caller.
        /// </summary>
        public void Open()
        {
            m_Connection.GetConnection().Open();
        }

        /// <summary>
        /// Returns the rows affected, or 0 on an error, whose message GetLastError then gives.
        /// </summary>
        public int Execute(string strQuery, clsDWParameters Params)
        {
            try
            {
                List<clsDWParameter> lParams = Params.m_Params;
                if (m_TypeDB == enmDWCTypeDB.edwctdb_Access)
                {
                    // ODBC binds by position: each @name becomes ? and its entry, found by name
                    // case-insensitively, goes into the list in the same order. A name with no
                    // entry binds as Null. SQL Server binds by name, so its SQL and list go as
                    // they are.
                    lParams = new List<clsDWParameter>();
                    strQuery = Regex.Replace(strQuery, @"@\w+", m =>
                    {
                        string strName = m.Value.Substring(1);
                        clsDWParameter par = Params.m_Params.Find(p => String.Equals(p.m_Name, strName, StringComparison.OrdinalIgnoreCase));
                        lParams.Add(par ?? new clsDWParameter(strName, DBNull.Value));
                        return "?";
                    });
                }
                DbCommand cmd = m_Connection.GetNewCommand(strQuery);
                m_Connection.FillParams(cmd, lParams);
                int res = cmd.ExecuteNonQuery();
                m_Connection.UpdateDWParams(cmd, lParams);
                return res;
            }
            catch (Exception ex)
            {
                m_LastError = ex.Message;
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
            return 0;
        }

        public string GetLastError()
        {
            return m_LastError;
        }

        public void ClearLastError()
        {
            m_LastError = "";
        }

        /// <summary>
        /// Never throws, also when Init has failed.
        /// </summary>
        public void Close()
        {
            try
            {
                if ((m_Connection != null) && (m_Connection.GetConnection() != null))
                    m_Connection.GetConnection().Close();
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
        }
    }
}
