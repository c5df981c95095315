namespace GARRAVIA.Log
{
    using System.Collections.Generic;

    /// <summary>
    /// Process-wide registry of named loggers, one per name, looked up by lower-cased name.
    /// </summary>
    public class CLoggerHandler
    {
        private static readonly Dictionary<string, CLogger> Loggers = new Dictionary<string, CLogger>();

        /// <summary>
        /// Returns null for a null or empty name; the first call for a name creates its logger.
        /// </summary>
        public static CLogger GetLogger(string p_strName)
        {
            CLogger objLogger = null;

            if (p_strName != null && p_strName != string.Empty)
            {
                lock (Loggers)
                {
                    if (!Loggers.TryGetValue(p_strName.ToLower(), out objLogger))
                    {
                        objLogger = new CLogger(p_strName);
                        Loggers.Add(p_strName.ToLower(), objLogger);
                    }
                }
            }

            return objLogger;
        }
    }
}
