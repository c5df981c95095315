/*
 * Runs the SqlCommand overloads of CDatabase against ZATLAS, using the connection from
 * database.config. One insert with a unique key, an update that matches nothing, a select and a
 * failing insert check Rows, ResultSet and Excep after each call.
 */
namespace GARRAVIA.Tests
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using GARRAVIA.Database;
    using Xunit;

    /// <summary>
    /// The SqlCommand jobs against ZATLAS (the SQL Server stand-in), connected from database.config.
    /// </summary>
    public class SqlCommandTests
    {
        [Fact]
        public void NonQueryCountsRowsAndQueryFillsTheResultSet()
        {
            Config.Init();
            CDatabase objDB = CDatabaseHandler.GetDatabase("ZATLAS");
            // The key is a new GUID, so each run inserts its own settings row into the shared
            // table.
            string strKey = Guid.NewGuid().ToString("N");

            var objInsert = new SqlCommand("INSERT INTO Settings_GARRAVIA_ZATLAS_GDI ([Key], [Value]) VALUES (@Key, @Value)");
            objInsert.Parameters.Add("@Key", SqlDbType.VarChar).Value = strKey;
            // An NVarChar value with a non-ASCII letter checks that the text comes back unchanged
            // on 476.
            objInsert.Parameters.Add("@Value", SqlDbType.NVarChar).Value = "Zollstelle Süd";
            Assert.True(objDB.ExecuteNonQuery(objInsert));
            Assert.Equal(1, objDB.Rows);

            var objUpdate = new SqlCommand("UPDATE Settings_GARRAVIA_ZATLAS_GDI SET [Value] = 'x' WHERE [Key] = @Key");
            objUpdate.Parameters.Add("@Key", SqlDbType.VarChar).Value = "no such key";
            // An update that matches no row still counts as success, with Rows set to 0.
            Assert.True(objDB.ExecuteNonQuery(objUpdate));
            Assert.Equal(0, objDB.Rows);

            var objSelect = new SqlCommand("SELECT [Value] FROM Settings_GARRAVIA_ZATLAS_GDI WHERE [Key] = @Key");
            objSelect.Parameters.Add("@Key", SqlDbType.VarChar).Value = strKey;
            Assert.True(objDB.ExecuteQuery(objSelect));
            Assert.Equal(1, objDB.Rows);
            Assert.Equal("Zollstelle Süd", objDB.ResultSet.Tables[0].Rows[0]["Value"]);

            // With false the failure is not thrown: the call returns false and keeps the
            // SqlException in Excep.
            Assert.False(objDB.ExecuteNonQuery(new SqlCommand("INSERT INTO NO_TABLE VALUES (1)"), false));
            Assert.IsType<SqlException>(objDB.Excep);
        }
    }
}
