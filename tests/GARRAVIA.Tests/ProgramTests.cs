/*
 * Starts the program under Mono as a separate process against a Firebird server and the ZATLAS
 * database, then checks the rows it writes there and the KZATLAS mark it sets in the GDI database.
 * Every test instance gets its own temporary folder and a random client name, and most tests build
 * a GDI database from gdi.sql and insert master data that points to it. The ZATLAS database is
 * shared across tests and runs, so the tests delete or filter rows by their reference keys. A
 * reference key is type, kind and document number, here "RA1001", and a goods key adds the
 * position, so position 10 gives "RA100110".
 */
namespace GARRAVIA.Tests
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using FirebirdSql.Data.FirebirdClient;
    using FirebirdSql.Data.Isql;
    using GARRAVIA.Database;
    using Xunit;

    /// <summary>
    /// The program started as a user starts it, under Mono, against the Firebird server and the
    /// ZATLAS stand-in; each test has its own client, master data and GDI database.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Takes the first line that starts with ISC_PASSWORD=, drops that 13-character prefix and
        /// strips the surrounding quotes.
        /// </summary>
        private static readonly string s_strPassword = File.ReadAllLines("/etc/firebird/3.0/SYSDBA.password").First(l => l.StartsWith("ISC_PASSWORD=")).Substring(13).Trim('"');
        private readonly string m_strFolder = Path.Combine(Path.GetTempPath(), "garravia-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// "M" plus 8 hex digits gives a 9-character client name, new for each test, so master data
        /// rows from other tests never match.
        /// </summary>
        private readonly string m_strMandant = "M" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly CDatabase m_objZatlas;

        public ProgramTests()
        {
            Config.Init();
            m_objZatlas = CDatabaseHandler.GetDatabase("ZATLAS");
            Directory.CreateDirectory(m_strFolder);
            // The Firebird server runs as its own user and writes its database files here.
            Process.Start("chmod", "777 " + m_strFolder).WaitForExit();
        }

        private string Gdi(string p_strFile)
        {
            // WIN1252 is the character set used for every connection to the GDI file in the test
            // folder.
            return new FbConnectionStringBuilder { DataSource = "127.0.0.1", Database = Path.Combine(m_strFolder, p_strFile), UserID = "SYSDBA", Password = s_strPassword, Charset = "WIN1252" }.ToString();
        }

        private string CreateGdiDatabase()
        {
            // The database file is created empty first, and then gdi.sql is run against it
            // statement by statement to build its tables and rows.
            FbConnection.CreateDatabase(Gdi("gdi.fdb"));
            using (var objConnection = new FbConnection(Gdi("gdi.fdb")))
            {
                var objScript = new FbScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gdi.sql")));
                objScript.Parse();
                var objBatch = new FbBatchExecution(objConnection);
                objBatch.AppendSqlStatements(objScript);
                objBatch.Execute();
            }
            return Path.Combine(m_strFolder, "gdi.fdb");
        }

        private void MasterData(string p_strMandantDB)
        {
            string strMandant = m_objZatlas.FormatDBValue(m_strMandant);
            m_objZatlas.ExecuteNonQuery("INSERT INTO ZATLAS_Stammdaten VALUES (" + strMandant + ", 'P100', 'K200', 'M01', 'DE123', 'DE004711', 'DE004712', 'DE987', 'DE-MUC')");
            // The second value is the GDI database path for this client, taken from the argument.
            // Some tests pass an empty or wrong path here on purpose.
            m_objZatlas.ExecuteNonQuery("INSERT INTO ZATLAS_GDI_Stammdaten VALUES (" + strMandant + ", " + m_objZatlas.FormatDBValue(p_strMandantDB) + ", '10', 'A', 0, 3, 3, 30, 'DE', 11, 10, '00', 'N325')");
        }

        private void Run(string p_strBelegNr, string p_strPath)
        {
            string strExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GARRAVIA.CS.ZATLAS.SST.GDI.exe");
            // Runs the program with the client, type R, kind A, the document number, the password,
            // the user, the GDI path, the port and the host. An exit code other than 0 fails the
            // test, so errors the program logs must still end with 0.
            var objStart = new ProcessStartInfo("mono", string.Join(" ", strExe, m_strMandant, "R", "A", p_strBelegNr, s_strPassword, "SYSDBA", p_strPath, "3050", "127.0.0.1")) { UseShellExecute = false };
            using (Process objProcess = Process.Start(objStart))
            {
                objProcess.WaitForExit();
                Assert.Equal(0, objProcess.ExitCode);
            }
        }

        private DataTable Zatlas(string p_strSql)
        {
            m_objZatlas.ExecuteQuery(p_strSql);
            return m_objZatlas.ResultSet.Tables[0];
        }

        private object Kzatlas()
        {
            using (var objConnection = new FbConnection(Gdi("gdi.fdb")))
            {
                objConnection.Open();
                return new FbCommand("SELECT KZATLAS FROM BELEG WHERE BELEGNR = 1001", objConnection).ExecuteScalar();
            }
        }

        [Fact]
        public void TransfersTheDocumentAndASecondRunRewritesIt()
        {
            string strPath = CreateGdiDatabase();
            MasterData(strPath);
            // Removes any header left from earlier runs, so the count of 1 below reflects this
            // test alone.
            m_objZatlas.ExecuteNonQuery("DELETE FROM ZATLAS_ExpDatKopf WHERE IDENT_ReferenzVorsystem_Kopf = 'RA1001'");

            // The second pass must leave exactly one header and the same goods rows, so a rerun
            // rewrites the document instead of adding to it.
            for (int i = 0; i < 2; i++)
            {
                Run("1001", strPath);

                DataTable objKopf = Zatlas("SELECT * FROM ZATLAS_ExpDatKopf WHERE IDENT_ReferenzVorsystem_Kopf = 'RA1001'");
                Assert.Equal(1, objKopf.Rows.Count);
                // The numeric columns are compared as boxed doubles, so they must come back from
                // ZATLAS as double values.
                Assert.Equal(2.0, objKopf.Rows[0]["KOPF_AnzahlPositionen"]);
                Assert.Equal("Alpen Import AG|Bahnhofstrasse 12|8001|Zuerich|CH", string.Join("|", new[] { "Name", "StrasseHNR", "PLZ", "Ort", "Land" }.Select(c => objKopf.Rows[0]["KOPF_Empfaenger_" + c])));
                Assert.Equal("EU", objKopf.Rows[0]["KOPF_ArtAnmeldung_Ausfuhr"]);
                Assert.Equal("P100", objKopf.Rows[0]["IDENT_PartnerNummer"]);
                Assert.Equal(30.0, objKopf.Rows[0]["KOPF_Befoerderungsmittel_Grenze_Art"]);

                DataTable objWare = Zatlas("SELECT * FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Kopf = 'RA1001' ORDER BY WARE_Positionsnummer");
                Assert.Equal(new[] { "RA100110", "RA100120" }, objWare.Rows.Cast<DataRow>().Select(r => r["IDENT_ReferenzVorsystem_Ware"]));
                Assert.Equal(3.5, objWare.Rows[1]["WARE_Eigenmasse"]);
                Assert.Equal("N325", objWare.Rows[1]["VORPAPIERE_Typ"]);
                // After each run, document 1001 must carry the mark "5" in KZATLAS.
                Assert.Equal("5", Kzatlas());
            }
        }

        [Fact]
        public void AGoodsRowWithoutWeightQuantityOrValueGetsNull()
        {
            string strPath = CreateGdiDatabase();
            MasterData(strPath);
            using (var objConnection = new FbConnection(Gdi("gdi.fdb")))
            {
                objConnection.Open();
                // Position 30 has no weight, quantity or total, so its four goods columns must be
                // written as NULL, not as zero.
                new FbCommand("INSERT INTO BELEGPOS (BELEGTYP, BELEGART, BELEGNR, POSNR, ISWARENNR, TEXT) VALUES ('R', 'A', 1001, 30, '49019900', 'Handbuch')", objConnection).ExecuteNonQuery();
            }

            Run("1001", strPath);

            DataRow objWare = Zatlas("SELECT * FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Ware = 'RA100130'").Rows[0];
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, new[] { "WARE_Eigenmasse", "WARE_Rohmasse", "AUSSENHANDELSSTATISKTIK_Menge", "AUSSENHANDELSSTATISKTIK_Wert" }.Select(c => objWare[c]));
        }

        [Fact]
        public void GoodsAreFalseWhenAnEarlierPositionFails()
        {
            // With an empty path no GDI database is needed, because this test calls
            // UpdateExpDatWare directly in-process with a hand-built table.
            MasterData("");
            m_objZatlas.ExecuteNonQuery("DELETE FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Ware = 'RA100110'");
            // Document R A 100, position 110, already holds the key of position 10 of R A 1001.
            m_objZatlas.ExecuteNonQuery("INSERT INTO ZATLAS_ExpDatWare (IDENT_ReferenzVorsystem_Kopf, IDENT_ReferenzVorsystem_Ware) VALUES ('RA100', 'RA100110')");
            var objPositions = new DataTable();
            foreach (string strColumn in new[] { "BelegTyp", "BelegArt", "BelegNr", "PosNr", "IsWarenNr", "text", "Gewicht", "IsWarenGew", "Menge", "Gesamt" })
            {
                objPositions.Columns.Add(strColumn);
            }
            objPositions.Rows.Add("R", "A", "1001", "10", "84713000", "Notebook", "8", "8.5", "4", "800");
            objPositions.Rows.Add("R", "A", "1001", "20", "84716060", "Tastatur", "3.5", "4", "10", "390.5");

            try
            {
                // Position 10 maps to RA100110, which the row inserted above already holds under
                // header RA100. The call must return false, and only one goods row may stay under
                // RA1001.
                Assert.False(new GARRAVIA.CS.ZATLAS.SST.GDI.CZatlasUpdate().UpdateExpDatWare(objPositions, m_strMandant));
                Assert.Equal(1, Zatlas("SELECT * FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Kopf = 'RA1001'").Rows.Count);
            }
            finally
            {
                // The planted row is removed even when an assertion fails, so it cannot block
                // position 10 in later tests or runs.
                m_objZatlas.ExecuteNonQuery("DELETE FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Kopf = 'RA100'");
            }
        }

        [Fact]
        public void AnUnknownDocumentWritesAndMarksNothing()
        {
            string strPath = CreateGdiDatabase();
            MasterData(strPath);

            Run("9999", strPath);

            Assert.Equal(0, Zatlas("SELECT * FROM ZATLAS_ExpDatKopf WHERE IDENT_ReferenzVorsystem_Kopf = 'RA9999'").Rows.Count);
            // Running for document 9999 must leave document 1001 unmarked, so KZATLAS stays NULL.
            Assert.Equal(DBNull.Value, Kzatlas());
        }

        [Fact]
        public void AMissingClientDatabaseIsCreatedAtPath()
        {
            // The master data names missing.fdb, but the test only expects the file passed on the
            // command line to exist afterwards.
            MasterData(Path.Combine(m_strFolder, "missing.fdb"));

            Run("1001", Path.Combine(m_strFolder, "gdi.fdb"));

            Assert.True(File.Exists(Path.Combine(m_strFolder, "gdi.fdb")));
        }

        [Fact]
        public void AClientWithoutMasterDataEndsInTheErrorLog()
        {
            string strLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log");
            // Remembers the log length, so that only the lines this run appends are searched on
            // 434.
            long lngBefore = File.Exists(strLog) ? new FileInfo(strLog).Length : 0;

            // No master data is inserted for this client. The run must still exit with 0, log an
            // IndexOutOfRangeException and leave the document unmarked.
            Run("1001", CreateGdiDatabase());

            string strNew = File.ReadAllText(strLog).Substring((int)lngBefore);
            Assert.Contains("System.IndexOutOfRangeException", strNew);
            Assert.Equal(DBNull.Value, Kzatlas());
        }
    }
}
