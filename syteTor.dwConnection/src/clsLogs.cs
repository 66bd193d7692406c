using System;

namespace syteTor.dwConnection
{
    /// <summary>
    /// Журнал: одна строка на вызов в стандартный поток ошибок.
    /// </summary>
    public static class clsLogs
    {
        public enum enmLogLevels
        {
            ell_Error,
            ell_WarningLevel1
        }

        /// <summary>
        /// Callers also pass an error message as strFormat with no args, so it is then written as
        /// it is and its braces are not read as format items.
        /// </summary>
        public static void Log(enmLogLevels Level, bool withTime, string strFormat, params object[] args)
        {
            string strLine = String.Format("{0}: {1}", Level, args.Length > 0 ? String.Format(strFormat, args) : strFormat);
            if (withTime)
                strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + strLine;
            Console.Error.WriteLine(strLine);
        }
    }
}
