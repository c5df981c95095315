namespace GARRAVIA.Log
{
    using System;
    using System.IO;

    /// <summary>
    /// Appends one line per call to the text file named after the logger (e.g. Error.log) in the
    /// folder of the application, where database.config is read too.
    /// </summary>
    public class CLogger
    {
        private static readonly object s_objLock = new object();

        private string m_strName;

        public CLogger(string p_strName)
        {
            this.m_strName = p_strName;
        }

        /// <summary>
        /// writes time, level, type, message and stack of the exception
        /// </summary>
        public void Log(Exception p_excException, ELogLevel p_objLevel)
        {
            string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.m_strName + ".log");
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + p_objLevel + "\t" + p_excException.GetType().FullName + "\t" + p_excException.Message + "\t" + (p_excException.StackTrace ?? string.Empty).Replace(Environment.NewLine, " | ");

            lock (s_objLock)
            {
                File.AppendAllText(strFile, strLine + Environment.NewLine);
            }
        }
    }
}
