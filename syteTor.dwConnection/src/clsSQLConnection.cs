using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace syteTor.dwConnection
{
    class clsSQLConnection : IDBConnection
    {
        private SqlConnection m_Connection;

        /// <summary>
        /// The connection is made on the recognised string and left unopened.
        /// </summary>
        public bool Init(string strConnectionData)
        {
            try
            {
                this.m_Connection = new SqlConnection(strConnectionData);
                return true;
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

        public DbCommand GetNewCommand(string strQuery)
        {
            SqlCommand res = null;
            try
            {
                res = new SqlCommand(strQuery, this.m_Connection);
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
            return res;
        }

        /// <summary>
        /// After execution, this copies values from Output and InputOutput parameters back into
        /// the entries of the same name; the parameters are named "@" + m_Name.
        /// </summary>
        public void UpdateDWParams(DbCommand cmd, List<clsDWParameter> lParams)
        {
            try
            {
                foreach (SqlParameter param in cmd.Parameters)
                {
                    if ((param.Direction == ParameterDirection.Output) || (param.Direction == ParameterDirection.InputOutput))
                    {
                        clsDWParameter par = lParams.Find(pr => "@" + pr.m_Name == param.ParameterName);
                        if (par != null)
                            par.m_Value = param.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
        }

        /// <summary>
        /// SQL Server binds by name, so each entry is added as "@" + m_Name. A memo is NText, a
        /// DataTable from AddDataTable is a table parameter of the type DBTypeName, and an output
        /// entry is InputOutput with its m_DBType.
        /// </summary>
        public void FillParams(DbCommand cmd, List<clsDWParameter> lParams)
        {
            try
            {
                if (lParams != null)
                {
                    foreach (clsDWParameter par in lParams)
                    {
                        SqlParameter param = new SqlParameter("@" + par.m_Name, par.m_Value);
                        if (par.m_isMemo)
                            param.SqlDbType = SqlDbType.NText;
                        if (par.m_Value is DataTable)
                        {
                            param.SqlDbType = SqlDbType.Structured;
                            param.TypeName = par.DBTypeName;
                        }
                        if (par.m_isOutput)
                        {
                            param.Direction = ParameterDirection.InputOutput;
                            param.DbType = par.m_DBType;
                        }
                        cmd.Parameters.Add(param);
                    }
                }
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
        }
    }
}
