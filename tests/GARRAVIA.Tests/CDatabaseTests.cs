/*
 * Runs each job of CDatabase against a SQLite database reached through ODBC, plus the string
 * formatting, the connection-string handling and the named logger. Every test gets a fresh
 * instance, but the static Config class runs only once per process, so all the tests share one
 * SQLite file and each one creates its own table. The tests check the shared state that CDatabase
 * keeps after each call: Rows, ResultSet and Excep.
 */
namespace GARRAVIA.Tests
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Odbc;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using GARRAVIA.Database;
    using GARRAVIA.Log;
    using Xunit;

    /// <summary>
    /// The library's jobs through unixODBC and the SQLite3 driver, as configured in database.config.
    /// </summary>
    public class CDatabaseTests
    {
        private readonly CDatabase m_objDB;

        public CDatabaseTests()
        {
            // Calling the empty Init forces the static constructor of Config to run first, so
            // database.config already holds the SQLITE entry when GetDatabase reads it.
            Config.Init();
            m_objDB = CDatabaseHandler.GetDatabase("Sqlite");
        }

        private void CreateTable(string p_strTable)
        {
            // Each test passes its own table name because the SQLite file lives for the whole run,
            // and a second CREATE TABLE with the same name would fail.
            m_objDB.ExecuteNonQuery("CREATE TABLE " + p_strTable + " (ID integer PRIMARY KEY, NAME varchar(20))");
            m_objDB.ExecuteNonQuery("INSERT INTO " + p_strTable + " VALUES (1, 'a'), (2, 'b')");
        }

        [Fact]
        public void GetDatabaseFindsNamesWhateverTheirCaseAndNullForUnknown()
        {
            Assert.NotNull(m_objDB);
            // The lookup ignores case and returns the very same instance, not an equal copy.
            Assert.Same(m_objDB, CDatabaseHandler.GetDatabase("SQLITE"));
            Assert.Null(CDatabaseHandler.GetDatabase("nothere"));
            Assert.True(m_objDB.TestConnection());
        }

        [Fact]
        public void QueryAndNonQuerySetResultSetAndRows()
        {
            CreateTable("T_QUERY");
            // With no WHERE clause both inserted rows are changed, so Rows holds the affected
            // count, 2.
            Assert.True(m_objDB.ExecuteNonQuery("UPDATE T_QUERY SET NAME = 'c'"));
            Assert.Equal(2, m_objDB.Rows);

            Assert.True(m_objDB.ExecuteQuery("SELECT * FROM T_QUERY WHERE ID = 2"));
            Assert.Equal(1, m_objDB.Rows);
            Assert.Equal("c", m_objDB.ResultSet.Tables[0].Rows[0]["NAME"]);
        }

        [Fact]
        public void QueryWithoutThrowKeepsTheError()
        {
            // Passing false makes the call return false and keep the exception in Excep; the
            // default call on 143 throws it instead.
            Assert.False(m_objDB.ExecuteQuery("SELECT * FROM NO_TABLE", false));
            Assert.IsType<OdbcException>(m_objDB.Excep);
            Assert.Throws<OdbcException>(() => m_objDB.ExecuteQuery("SELECT * FROM NO_TABLE"));
        }

        [Fact]
        public void UpdateWritesAChangedRowBack()
        {
            CreateTable("T_UPDATE");
            m_objDB.ExecuteQuery("SELECT * FROM T_UPDATE");
            CDataSet objSet = m_objDB.ResultSet;
            // Row index 1 is the row with ID 2. Together with the added row ID 3, Update has to
            // write one change and one insert.
            objSet.Tables[0].Rows[1]["NAME"] = "changed";
            objSet.Tables[0].Rows.Add(3, "added");

            Assert.True(m_objDB.Update(objSet));
            Assert.Equal(3, objSet.Tables[0].Rows.Count);
            m_objDB.ExecuteQuery("SELECT NAME FROM T_UPDATE ORDER BY ID");
            // Ordered by ID, the names must read a, then changed, then added, which proves that
            // both changes reached the table.
            Assert.Equal(new object[] { "a", "changed", "added" }, m_objDB.ResultSet.Tables[0].Rows.Cast<DataRow>().Select(r => r["NAME"]));
        }

        [Fact]
        public void TransactionCommitsAllOrRollsBackAll()
        {
            CreateTable("T_TRANS");
            Assert.True(m_objDB.Transaction(new ArrayList { "DELETE FROM T_TRANS WHERE ID = 1", "INSERT INTO T_TRANS VALUES (3, 'c')" }));

            // The second statement fails, so the DELETE before it must be rolled back as well. The
            // table keeps IDs 2 and 3, which 169 and 170 check.
            Assert.Throws<OdbcException>(() => m_objDB.Transaction(new ArrayList { "DELETE FROM T_TRANS", "INSERT INTO NO_TABLE VALUES (1)" }));
            m_objDB.ExecuteQuery("SELECT ID FROM T_TRANS ORDER BY ID");
            Assert.Equal(2, m_objDB.Rows);
            // Converting to Int64 keeps the check independent of the integer type the driver
            // returns.
            Assert.Equal(3L, Convert.ToInt64(m_objDB.ResultSet.Tables[0].Rows[1]["ID"]));
        }

        [Fact]
        public void FormatDBValueQuotesStringsAndUsesADecimalPoint()
        {
            CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;
            // German culture writes 12.5 as 12,5, so the expected "12.5" shows that decimals are
            // formatted with a point whatever the culture. A single quote inside a string is
            // doubled.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("'O''Brien'", m_objDB.FormatDBValue("O'Brien"));
                Assert.Equal("12.5", m_objDB.FormatDBValue(12.5m));
                // The date is concatenated with the current culture's default format and wrapped
                // in CONVERT(datetime, ...).
                Assert.Equal("CONVERT(datetime, '" + new DateTime(2026, 1, 2) + "')", m_objDB.FormatDBValue(new DateTime(2026, 1, 2)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objCulture;
            }
        }

        [Fact]
        public void ConnectionStringSplitsTheDriverPartWhereverItStands()
        {
            // The Driver part is moved to the front. When it stands last, as on 194, the rest
            // keeps its trailing semicolon: "Server=s;".
            Assert.Equal("Driver={FreeTDS};Server=s;Database=x", new CDatabase("Server=s;Driver={FreeTDS};Database=x", EDBType.ODBC).Connection);
            Assert.Equal("Driver={FreeTDS};Server=s;", new CDatabase("Server=s;Driver={FreeTDS}", EDBType.ODBC).Connection);
        }

        [Fact]
        public void LoggerAppendsALinePerCallBesideTheApplication()
        {
            CLogger objLogger = CLoggerHandler.GetLogger("Error");
            Assert.Same(objLogger, CLoggerHandler.GetLogger("ERROR"));
            Assert.Null(CLoggerHandler.GetLogger(""));

            // A new GUID makes the line unique in a log file that keeps growing across runs.
            string strMessage = Guid.NewGuid().ToString();
            objLogger.Log(new InvalidOperationException(strMessage), ELogLevel.Error);
            string strLog = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log"));
            // The fields are separated by tabs: level, full exception type, then message.
            Assert.Contains("Error\tSystem.InvalidOperationException\t" + strMessage, strLog);
        }
    }
}
