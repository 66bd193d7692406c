using System.Collections.Generic;
using System.Data.Common;

namespace syteTor.dwConnection
{
    /// <summary>
    /// One kind of database connection, as clsDWConnection uses it.
    /// </summary>
    interface IDBConnection
    {
        bool Init(string strConnectionData);
        DbConnection GetConnection();
        DbCommand GetNewCommand(string strQuery);
        void FillParams(DbCommand cmd, List<clsDWParameter> lParams);
        void UpdateDWParams(DbCommand cmd, List<clsDWParameter> lParams);
    }
}
