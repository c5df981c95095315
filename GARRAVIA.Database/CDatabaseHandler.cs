/*
 * Loads the database entries from database.config in the application base directory into a static
 * map on first use, and hands out the shared CDatabase for a name. GetDatabase calls Init while
 * IsInit is false; Init rebuilds the map under a lock, picks the connection string form and
 * EDBType from each entry's DatabaseType, and keeps only entries whose TestConnection succeeds.
 * Every caller that asks for a name gets the same CDatabase instance, including its Rows,
 * ResultSet and Excep.
 */
namespace GARRAVIA.Database
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class CDatabaseHandler
    {
        /// <summary>
        /// Volatile, so a thread reading it outside the lock sees the true that is written only
        /// after the map has been filled.
        /// </summary>
        private static volatile bool s_blnIsInit = false;
        private static Dictionary<string, CDatabase> Databases = null;
        // Init runs under this lock, so a second thread waits for the first to finish the map.
        private static readonly object s_objInitLock = new object();

        private static bool IsInit
        {
            get { return s_blnIsInit; }
            set { s_blnIsInit = value; }
        }

        /// <summary>
        /// All members are static, so instances hold no state.
        /// </summary>
        public CDatabaseHandler() { }

        public static CDatabase GetDatabase(string p_strName)
        {
            // Returns null for a null or empty name, for an unknown name, and for an entry that
            // failed its connection test. Keys and the name are both lowercased, so "Main" and
            // "MAIN" find the element named Main.
            CDatabase p_objDb = null;
            // initialize first
            if (!IsInit)
            {
                Init();
            }
            // get database by name
            if (p_strName != null && p_strName != string.Empty)
            {
                Databases.TryGetValue(p_strName.ToLower(), out p_objDb);
            }
            return (p_objDb);

        }

        /// <summary>
        /// initializes the databases from the config file
        /// </summary>
        public static bool Init()
        {
            bool bolResult = false;
            lock (s_objInitLock)
            try
            {
                // check if already initialized
                if (IsInit)
                {
                    return true;
                }

                Databases = new Dictionary<string, CDatabase>();

                string strName = string.Empty;
                string strConnectionString = string.Empty;
                string strType = string.Empty;
                CDatabase objDataBase = null;

                // get the xml document
                string strXmlDatei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database.config");

                // load xml
                var xmlDocument = new XmlDocument();
                // With no resolver, external resources referenced by the file are not fetched
                // while it loads.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(strXmlDatei);

                // Any other root returns false with IsInit still false and an empty map, so
                // lookups return null and each GetDatabase call loads the file again.
                if (xmlDocument.DocumentElement.Name.Equals("DatabaseSettings"))
                {
                    foreach (XmlElement databaseElement in xmlDocument.DocumentElement.ChildNodes)
                    {
                        // Each child of the root is one database, and its lowercased element name
                        // becomes the key. A repeated ConnectionString or DatabaseType element
                        // overwrites the earlier value.
                        strName = databaseElement.Name.ToLower();
                        objDataBase = null;
                        strConnectionString = string.Empty;
                        strType = string.Empty;

                        foreach (XmlElement propertyElement in databaseElement.ChildNodes)
                        {
                            if (propertyElement.Name.Equals("CDatabaseConfig"))
                            {
                                foreach (XmlElement konfigElement in propertyElement.ChildNodes)
                                {
                                    if (konfigElement.Name.Equals("ConnectionString"))
                                    {
                                        strConnectionString = konfigElement.InnerText;
                                    }
                                    else if (konfigElement.Name.Equals("DatabaseType"))
                                    {
                                        strType = konfigElement.InnerText;
                                    }
                                }
                            }
                        }

                        // create database
                        if (strType.ToLower().Contains("msdasql"))
                        {
                            // The checks run in this order and the first case-insensitive match
                            // wins. Oledb types are prefixed as Provider=... and odbc types as
                            // Driver=..., which the CDatabase constructor splits off again; for
                            // example, type Some.OleDb.1 with "Data Source=f" becomes
                            // "Provider=Some.OleDb.1;Data Source=f". A type that matches none
                            // leaves the entry skipped.
                            objDataBase = new CDatabase(strConnectionString, EDBType.ODBC);
                        }
                        else if (strType.ToLower().Contains("oledb"))
                        {
                            objDataBase = new CDatabase("Provider=" + strType + ";" + strConnectionString, EDBType.OLEDB);
                        }
                        else if (strType.ToLower().Contains("odbc"))
                        {
                            objDataBase = new CDatabase("Driver=" + strType + ";" + strConnectionString, EDBType.ODBC);
                        }
                        else if (strType.ToLower().Contains("ado"))
                        {
                            objDataBase = new CDatabase(strConnectionString, EDBType.ADO);
                        }

                        // check connection
                        if (objDataBase != null)
                        {
                            // TestConnection() rethrows connection errors, so one unreachable
                            // entry makes Init throw; IsInit stays false, and the next call starts
                            // over with a new map.
                            if (objDataBase.TestConnection())
                            {
                                // When a name repeats, the first entry that passed its test is
                                // kept.
                                if(!Databases.ContainsKey(strName))
                                {
                                    Databases.Add(strName, objDataBase);
                                }
                            }
                        }
                    }

                    // set is init
                    IsInit = true;
                    bolResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return bolResult;
        }
    }
}
