namespace syteTor.dwConnection
{
    /// <summary>
    /// Тип базы данных подключения
    /// </summary>
    public enum enmDWCTypeDB
    {
        /// <summary>
        /// Файл Access (.mdb)
        /// </summary>
        edwctdb_Access,
        /// <summary>
        /// Файл Access со связанной таблицей HAG_T_CLINIC
        /// </summary>
        edwctdb_LinkedAccess,
        /// <summary>
        /// SQL Server
        /// </summary>
        edwctdb_MSSQL
    }
}
