// CDatabaseHandler, like the batch program, is initialised by one thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GARRAVIA.Tests
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Adds the SQLite3 ODBC database "SQLITE" to the database.config that the program ships,
    /// before the first lookup reads it; its file is made new for each test run.
    /// </summary>
    static class Config
    {
        public static readonly string SqliteFile = Path.Combine(Path.GetTempPath(), "garravia-" + Guid.NewGuid().ToString("N") + ".sqlite");

        static Config()
        {
            string strConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.config");
            var xmlDocument = new XmlDocument();
            xmlDocument.Load(strConfig);
            if (xmlDocument.DocumentElement["SQLITE"] != null)
            {
                xmlDocument.DocumentElement.RemoveChild(xmlDocument.DocumentElement["SQLITE"]);
            }
            // The driver part stands second, as CDatabase must find it anywhere in the string.
            var xmlFragment = xmlDocument.CreateDocumentFragment();
            xmlFragment.InnerXml = "<SQLITE><CDatabaseConfig><ConnectionString>Database=" + SqliteFile + ";Driver=SQLite3;</ConnectionString><DatabaseType>MSDASQL</DatabaseType></CDatabaseConfig></SQLITE>";
            xmlDocument.DocumentElement.AppendChild(xmlFragment);
            xmlDocument.Save(strConfig);
            File.WriteAllBytes(SqliteFile, new byte[0]);
        }

        public static void Init() { }
    }
}
