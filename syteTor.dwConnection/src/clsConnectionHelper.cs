using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;


namespace syteTor.dwConnection
{
    /// <summary>
    /// Параметры SQL запроса
    /// Entries are matched to ODBC parameters by m_Name, and the list order sets the binding order.
    /// </summary>
    [Serializable]
    class clsDWParameter
    {
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string m_Name = "";
        /// <summary>
        /// Значение параметра
        /// </summary>
        public object m_Value;
        /// <summary>
        /// Признак параметра типа Memo
        /// </summary>
        public bool m_isMemo;
        /// <summary>
        /// Признак выходного параметра
        /// </summary>
        public bool m_isOutput;
        /// <summary>
        /// Тип данных для SQL Server
        /// </summary>
        public string DBTypeName = "";
        /// <summary>
        /// The default is String. DBTypeName is set only by AddDataTable, to give the database type
        /// name of a table parameter.
        /// </summary>
        public System.Data.DbType m_DBType = System.Data.DbType.String;
        /// <summary>
        /// Конструктор по-умолчанию
        /// </summary>
        internal clsDWParameter() { }
        /// <summary>
        /// Конструктор параметра SQL запроса
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="Value">Значение</param>
        /// <param name="isMemo">Признак параметра типа Memo</param>
        /// <param name="isOutput">Признак выходного параметра</param>
        internal clsDWParameter(string name, object Value, bool isMemo = false, bool isOutput = false, System.Data.DbType dbType = System.Data.DbType.String)
        {
            // Value must not be null when the parameter is filled through
            // clsAccessConnection.FillParams, because its runtime type is read there.
            m_Name = name;
            m_Value = Value;
            m_isMemo = isMemo;
            m_isOutput = isOutput;
            m_DBType = dbType;
        }
        public override string ToString()
        {
            return String.Format("{0}: {1}", m_Name, m_Value==null?"is null":m_Value);
        }
    }

    /// <summary>
    /// Параметр
    /// </summary>
    [Serializable]
    public class clsDWParameters
    {
        /// <summary>
        /// Параметры
        /// </summary>
        internal List<clsDWParameter> m_Params;
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string m_Name = "";
        /// <summary>
        /// Значение параметра
        /// </summary>
        public object m_Value;
        /// <summary>
        /// Признак параметра типа Memo
        /// </summary>
        public bool m_isMemo;
        /// <summary>
        /// Конструкткор параметров SQL запроса
        /// </summary>
        public clsDWParameters()
        {
            // m_Name, m_Value and m_isMemo on this class are separate from the list entries and
            // are used only by ToString.
            try
            {
                m_Params = new List<clsDWParameter>();
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
        }
        /// <summary>
        /// Получить значение параметра по имени
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <returns></returns>
        public Object GetValue(string name)
        {
            // Returns the first entry with exactly this name, or null when there is none. A
            // missing name and a stored null therefore look the same.
            object res = null;
            try
            {
                clsDWParameter par = m_Params.Find(p => p.m_Name == name);
                if (par != null) res = par.m_Value;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);
            }
            return res;
        }
        /// <summary>
        /// Добавить параметр SQL запроса
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="Value">Значение</param>
        /// <param name="isMemo">Признак параметра типа Memo</param>
        /// <param name="isOutput">Вкл/Выкл выходного параметра</param>
        /// <returns></returns>
        public bool Add(string name, object Value, bool isMemo = false, bool isOutput = false, System.Data.DbType dbType = System.Data.DbType.String)
        {
            // Duplicate names are not rejected. GetValue and UpdateDWParams only ever see the
            // first of them.
            try
            {
                m_Params.Add(new clsDWParameter(name, Value, isMemo, isOutput,dbType));
                return true;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);

            }
            return false;
        }
        /// <summary>
        /// Добавить параметр SQL запроса с типом DataTable. 
        /// Релизовано для совместимости с SQL Server
        /// </summary>
        /// <param name="name">Имя параметра</param>
        /// <param name="Value">Значение</param>
        /// <param name="DBTypeName">Имя типа данных в БД</param>
        /// <returns></returns>
        public bool AddDataTable(string name, System.Data.DataTable Value, string DBTypeName)
        {
            try
            {
                // The table is stored as the value with the String DbType and no memo flag.
                // DBTypeName carries the database-side type name for SQL Server.
                clsDWParameter dwParams = new clsDWParameter(name, Value, false, false, System.Data.DbType.String);
                dwParams.DBTypeName = DBTypeName;

                m_Params.Add(dwParams);
                return true;
            }
            catch (Exception ex)
            {
                clsLogs.Log(clsLogs.enmLogLevels.ell_Error, true, ex.Message);

            }
            return false;
        }

        /// <summary>
        /// Количество параметров SQL запроса
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return m_Params.Count();
        }

        public override string ToString()
        {
            return String.Format("{0}: {1}", m_Name, m_Value == null ? "is null" : m_Value);
        }


       
    }


}
