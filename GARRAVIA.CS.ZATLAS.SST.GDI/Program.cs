/*
 * Exports one document, its header and its positions, from a Firebird database into the
 * datawarehouse through CZatlasUpdate, then flags the header row. Main loads settings, reads nine
 * positional arguments, and looks up MANDANT_DB for the datawarehouse. It then creates the
 * Firebird database if that file is absent and fills two tables filtered by type, kind and number.
 * Only when a header row exists does it pass positions, then the header, to the update object
 * before setting kzatlas. Each step logs its own exception and carries on with whatever values
 * earlier steps left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GARRAVIA.CS.ZATLAS;
using System.Data;
using FirebirdSql.Data;
using FirebirdSql.Data.FirebirdClient;
using System.IO;
using GARRAVIA.Log;

namespace GARRAVIA.CS.ZATLAS.SST.GDI
{
    class Program
    {
        static void Main(string[] args)
        {
            CLogger logger = CLoggerHandler.GetLogger("Error");
            CZatlasUpdate objCZatlas = new CZatlasUpdate();
            // SortedList.Add throws ArgumentException if two settings rows share a Key, and no try
            // block surrounds this loop.
            SortedList hshParameter = new SortedList();
            using (DataTable dtImport = objCZatlas.SelectSettings())
            {
                foreach (DataRow drImport in dtImport.Rows)
                {
                    hshParameter.Add(drImport["Key"].ToString(), drImport["Value"].ToString());
                }
            }

            string strBelegTyp = "";
            string strBelegArt = "";
            string strBelegNr = "";
            string strDatawarehouse = "";
            string strServer = "";
            string strPassword = "";
            string strUserName = "";
            string strPath = "";
            string strPort = "";
            


            // Arguments are positional: datawarehouse, type, kind, number, password, user,
            // database path, port, server. With fewer than nine, the IndexOutOfRangeException is
            // logged and the unread fields stay "". For example, with seven arguments both port
            // and server remain empty.
            try
            {
                strDatawarehouse = args[0];
                strBelegTyp = args[1];
                strBelegArt = args[2];
                strBelegNr = args[3];
                strPassword = args[4];
                strUserName = args[5];
                strPath = args[6];
                strPort = args[7];
                strServer = args[8];
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Log(ex, ELogLevel.Error);
            }

            string strMandantDB = "";

            // Only the first returned row is read. An empty result throws on Rows[0], which is
            // logged and leaves strMandantDB as "".
            try
            {
                DataTable dtGDIStammdaten = objCZatlas.SelectDRfromGDIStammdatenByMandant(strDatawarehouse);
                strMandantDB = dtGDIStammdaten.Rows[0]["MANDANT_DB"].ToString();
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Log(ex, ELogLevel.Error);
            }

            FbConnectionStringBuilder objConnectionStringBuilder = new FbConnectionStringBuilder();
            objConnectionStringBuilder.DataSource = strServer;
            objConnectionStringBuilder.Database = strPath;
            objConnectionStringBuilder.UserID = strUserName;
            objConnectionStringBuilder.Password = strPassword;
            // Convert.ToInt32 throws FormatException on an empty or non-numeric port, and this
            // line is not inside any try block.
            objConnectionStringBuilder.Port = Convert.ToInt32(strPort);
            objConnectionStringBuilder.Charset = "WIN1252";
            objConnectionStringBuilder.ServerType = FbServerType.Default;
            int pageSize = 8192;
            bool forcedWrites = true;
            bool overwrite = false;
            FbConnection myfbConn = new FbConnection(objConnectionStringBuilder.ToString());
            // The existence check uses the MANDANT_DB path, but CreateDatabase targets the
            // Database value from args[6]. With overwrite false, creating over an existing file
            // fails, and that failure is only logged.
            if (!File.Exists(strMandantDB))
            {
                try
                {
                    FbConnection.CreateDatabase
                      (
                        objConnectionStringBuilder.ToString(),
                        pageSize,
                        forcedWrites,
                        overwrite
                      );
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Log(ex, ELogLevel.Error);
                }
            }

            DataTable dtBeleg = new DataTable("BELEG");
            DataTable dtBelegPos = new DataTable("BELEGPOS");
            FbDataAdapter myAdapter;
            FbDataAdapter myAdapterPos;
            // Both queries use the one connection opened here and the same three filter values,
            // and each adapter is disposed right after its Fill. A failure at Open or in either
            // query is logged and leaves the remaining tables empty.
            try
            {
                myfbConn.Open();
                myAdapter = new FbDataAdapter("SELECT * FROM BELEG a WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR", myfbConn);
                myAdapter.SelectCommand.Parameters.AddWithValue("@BELEGTYP", strBelegTyp);
                myAdapter.SelectCommand.Parameters.AddWithValue("@BELEGART", strBelegArt);
                myAdapter.SelectCommand.Parameters.AddWithValue("@BELEGNR", strBelegNr);
                myAdapterPos = new FbDataAdapter("SELECT * FROM BELEGPOS a WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR", myfbConn);
                myAdapterPos.SelectCommand.Parameters.AddWithValue("@BELEGTYP", strBelegTyp);
                myAdapterPos.SelectCommand.Parameters.AddWithValue("@BELEGART", strBelegArt);
                myAdapterPos.SelectCommand.Parameters.AddWithValue("@BELEGNR", strBelegNr);
                myAdapter.Fill(dtBeleg);
                myAdapter.Dispose();
                myAdapterPos.Fill(dtBelegPos);
                myAdapterPos.Dispose();
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Log(ex, ELogLevel.Error);
            }
            // At least one matching header row is required, while positions may be empty. The
            // connection is closed only on this branch.
            if (dtBeleg.Rows.Count >= 1)
            {
                // Positions are written before the header, and both calls receive the
                // datawarehouse key.
                try
                {
                    // WaWi - Daten einspielen
                    objCZatlas.UpdateExpDatWare(dtBelegPos, strDatawarehouse);

                    // Belegkopf - Daten einspielen
                    objCZatlas.UpdateExpDatKopf(dtBeleg, strDatawarehouse);

                    FbCommand myCommandUpdate = new FbCommand();
                    myCommandUpdate.CommandText = "UPDATE BELEG a SET a.kzatlas = @kzatlas WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR";

                    myCommandUpdate.Connection = myfbConn;
                    myCommandUpdate.Parameters.Add("@kzatlas", FbDbType.VarChar);
                    myCommandUpdate.Parameters.Add("@BELEGTYP", FbDbType.VarChar);
                    myCommandUpdate.Parameters.Add("@BELEGART", FbDbType.VarChar);
                    // BELEGNR is bound as Integer here, though the selects pass it as a string. A
                    // non-numeric number makes Convert.ToInt32 throw after both warehouse updates
                    // have already run.
                    myCommandUpdate.Parameters.Add("@BELEGNR", FbDbType.Integer);

                    myCommandUpdate.Parameters["@kzatlas"].Value = "5";
                    myCommandUpdate.Parameters["@BELEGTYP"].Value = strBelegTyp;
                    myCommandUpdate.Parameters["@BELEGART"].Value = strBelegArt;
                    myCommandUpdate.Parameters["@BELEGNR"].Value = Convert.ToInt32(strBelegNr);

                    // Every BELEG row matching type, kind and number receives the new kzatlas
                    // value.
                    myCommandUpdate.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Log(ex, ELogLevel.Error);
                }
                finally
                {
                    // The connection is closed whether the updates succeeded or threw.
                    myfbConn.Close();
                }
            }
        }
    }
}
