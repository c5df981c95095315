/*
 * Writes the export header and goods rows of one order into the ZATLAS tables, taking order data
 * from a caller's DataTable and fixed values from two master tables read per mandant. The first
 * row of the caller's table carries the header columns, and each row carries one goods position;
 * header and goods rows are linked by the key BelegTyp + BelegArt + BelegNr. UpdateExpDatWare
 * deletes the order's goods rows, inserts one row per position and stores the position count in
 * intAnzWare. UpdateExpDatKopf later writes that count as the header's position count, so on one
 * instance the goods call must come first. UpdateExpDatKopf tries an UPDATE by the key and falls
 * back to an INSERT when nothing was updated. All statements run through the one CDatabase set in
 * the constructor, and errors caught in the try blocks are logged and returned as null or false.
 */
using System;






using System.Data.Common;



using GARRAVIA.Log;

using GARRAVIA.Database;



using System.Data.SqlClient;

using FirebirdSql.Data.FirebirdClient;



using System.Data;



namespace GARRAVIA.CS.ZATLAS.SST.GDI

{
    /// <summary>
    /// Holds one database, one logger and a position count that passes from the goods write to the
    /// header write. An instance is not bound to a single order, so the count is whatever the last
    /// UpdateExpDatWare call left behind.
    /// </summary>
    class CZatlasUpdate

    {

        /// <summary>
        /// Database obtained under the name ZATLAS. Every select and write in this class runs
        /// through it, and the select methods read their result from its ResultSet right after
        /// ExecuteQuery.
        /// </summary>
        CDatabase m_objDB;

        /// <summary>
        /// Logger obtained under the name Error. Each catch block checks it for null before
        /// logging, so a missing logger only drops the message and never changes the return value.
        /// </summary>
        CLogger m_objLogger;

        /// <summary>
        /// Row count of the table passed to the last UpdateExpDatWare call, which UpdateExpDatKopf
        /// writes as KOPF_AnzahlPositionen. It starts at 0, so a header written before any goods
        /// call on this instance reports 0 positions.
        /// </summary>
        int intAnzWare;



        /// <summary>
        /// Either handler may return null. The selects and the header write then return null or
        /// false without touching the database. The goods delete has no such check, so its call
        /// throws, and its catch returns false.
        /// </summary>
        public CZatlasUpdate()

        {

            this.m_objLogger = CLoggerHandler.GetLogger("Error");

            this.m_objDB = CDatabaseHandler.GetDatabase("ZATLAS");



        }



        // Selektion der Import-Stammdaten

        public DataTable SelectDRfromStammdatenByMandant(string p_strmandant)

        {

            // Returns the first result table of all ZATLAS_Stammdaten rows for the mandant, or
            // null when there is no database or the query throws. The write methods read only
            // Rows[0], so with several rows the first one in the returned order wins.
            DataTable objdtb = null;



            // The mandant goes into the SQL text as a quoted literal. Null becomes an empty string
            // and each single quote is doubled, so an input of A'B is sent as 'A''B' and cannot
            // end the literal early.
            string strSQL = "SELECT * FROM ZATLAS_Stammdaten WHERE SEND_MANDANT ='" + (p_strmandant ?? string.Empty).Replace("'", "''") + "';";



            if (this.m_objDB != null)

            {

                try

                {

                    // ExecuteQuery fills m_objDB.ResultSet, which is read on the next line. If
                    // either step throws, objdtb keeps its null value.
                    this.m_objDB.ExecuteQuery(strSQL);

                    // Only the first table of the result set is used.
                    objdtb = this.m_objDB.ResultSet.Tables[0];



                }

                catch (Exception objException)

                {

                    // The error is only logged; the caller learns of it only through the null
                    // table.
                    if (this.m_objLogger != null)

                    {

                        this.m_objLogger.Log(objException, ELogLevel.Error);

                    }

                }

            }



            // Null covers both a missing database and a failed query, and the caller cannot tell
            // the two apart.
            return objdtb;

        }

        // Selektion der GDI Stammdaten

        public DataTable SelectDRfromGDIStammdatenByMandant(string p_strmandant)

        {

            // Same pattern against ZATLAS_GDI_Stammdaten. In the write methods this row supplies
            // the procedure, transport, transaction and participant values, while the other master
            // table supplies ident numbers, TINs, loading place and customs offices.
            DataTable objdtb = null;

            // Quoting works as in the other select: null becomes empty, and each single quote is
            // doubled.
            string strSQL = "SELECT * FROM ZATLAS_GDI_Stammdaten WHERE SEND_MANDANT ='" + (p_strmandant ?? string.Empty).Replace("'", "''") + "';";



            if (this.m_objDB != null)

            {

                try

                {

                    this.m_objDB.ExecuteQuery(strSQL);

                    objdtb = this.m_objDB.ResultSet.Tables[0];



                }

                catch (Exception objException)

                {

                    if (this.m_objLogger != null)

                    {

                        this.m_objLogger.Log(objException, ELogLevel.Error);

                    }

                }

            }



            return objdtb;



        }



        // Kopf Daten schreiben, analog GARRAVIA Modul

        public bool UpdateExpDatKopf(DataTable p_objdtb, string p_strMandant)

        {



            // ermitteln der Werte aus den Stammdaten

            DataTable objdtbStammdatenFMS = SelectDRfromStammdatenByMandant(p_strMandant);

            // Both master tables are read again on every call. If either comes back null or
            // without rows, the first Rows[0] read below throws outside any try block, so the
            // exception reaches the caller instead of a false result. p_objdtb must have at least
            // one row, and only that first row feeds the header.
            DataTable objdtbStammdatenGDI = SelectDRfromGDIStammdatenByMandant(p_strMandant);



            // SQL Insert Statement

            SqlCommand objCmd = new SqlCommand();



            // Prüfen ob Zeile existiert und Update oder New im Insert



            string strSQLSelectupdate = "UPDATE ZATLAS_ExpDatKopf " +

                                          "SET IDENT_PartnerNummer = @IDENT_PartnerNummer, " +

                                            "IDENT_KundenNummer = @IDENT_KundenNummer, " +

                                            "IDENT_Mandantennummer = @IDENT_Mandantennummer, " +

                                            "KOPF_ArtAnmeldung_Ausfuhr = @KOPF_ArtAnmeldung_Ausfuhr, " +

                                            "KOPF_ArtAnmeldung_Ueberfuehrung = @KOPF_ArtAnmeldung_Ueberfuehrung, " +

                                            "KOPF_Bestimmungsland = @KOPF_Bestimmungsland, " +

                                            "KOPF_ZeitpunktAnmeldung = @KOPF_ZeitpunktAnmeldung, " +

                                            "KOPF_BeteiligtenKonstellation = @KOPF_BeteiligtenKonstellation, " +

                                            "KOPF_AntragAufErstattung = @KOPF_AntragAufErstattung, " +

                                            "KOPF_GesamtRohmasse = @KOPF_GesamtRohmasse, " +

                                            "KOPF_Bezugsnummer = @KOPF_Bezugsnummer, " +

                                            "KOPF_AnzahlPositionen = @KOPF_AnzahlPositionen, " +

                                            "KOPF_Ladeort_Code = @KOPF_Ladeort_Code, " +

                                            "KOPF_Befoerderungsmittel_Inland_Verkehrszweig = @KOPF_Befoerderungsmittel_Inland_Verkehrszweig, " +

                                            "KOPF_Befoerderungsmittel_Grenze_Verkehrszweig = @KOPF_Befoerderungsmittel_Grenze_Verkehrszweig, " +

                                            "KOPF_Befoerderungsmittel_Grenze_Art = @KOPF_Befoerderungsmittel_Grenze_Art, " +

                                            "KOPF_Befoerderungsmittel_Grenze_Staat = @KOPF_Befoerderungsmittel_Grenze_Staat, " +

                                            "KOPF_Ausfuhrzollstelle_Dienststellennummer = @KOPF_Ausfuhrzollstelle_Dienststellennummer, " +

                                            "KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer = @KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer, " +

                                            "KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer = @KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer, " +

                                            "KOPF_GV_Art = @KOPF_GV_Art, " +

                                            "KOPF_GV_Rechnungspreis = @KOPF_GV_Rechnungspreis, " +

                                            "KOPF_GV_Waehrung = @KOPF_GV_Waehrung, " +

                                            "KOPF_Empfaenger_Name = @KOPF_Empfaenger_Name, " +

                                            "KOPF_Empfaenger_StrasseHNR = @KOPF_Empfaenger_StrasseHNR, " +

                                            "KOPF_Empfaenger_PLZ = @KOPF_Empfaenger_PLZ, " +

                                            "KOPF_Empfaenger_Ort = @KOPF_Empfaenger_Ort, " +

                                            "KOPF_Empfaenger_Land = @KOPF_Empfaenger_Land, " +

                                            "KOPF_Anmelder_DtZollnummer = @KOPF_Anmelder_DtZollnummer, " +

                                            "KOPF_Anmelder_TIN = @KOPF_Anmelder_TIN, " +

                                            "KOPF_DezentrKommpartner_TIN = @KOPF_DezentrKommpartner_TIN " +

                                          "WHERE IDENT_ReferenzVorsystem_Kopf = @IDENT_ReferenzVorsystem_Kopf";



            // The insert names the same columns as the update. IDENT_ReferenzVorsystem_Kopf, which
            // the update uses only in its WHERE clause, becomes a stored column here. A fixed
            // VLOG_AUFTRAG literal is added, so the one parameter set built below serves both
            // statements.
            string strSQLInsert = "INSERT INTO ZATLAS_ExpDatKopf (IDENT_PartnerNummer, IDENT_KundenNummer, IDENT_Mandantennummer, IDENT_ReferenzVorsystem_Kopf, KOPF_ArtAnmeldung_Ausfuhr, KOPF_ArtAnmeldung_Ueberfuehrung, KOPF_Bestimmungsland, KOPF_ZeitpunktAnmeldung, KOPF_BeteiligtenKonstellation, KOPF_AntragAufErstattung, KOPF_GesamtRohmasse, KOPF_Bezugsnummer, KOPF_AnzahlPositionen, KOPF_Befoerderungsmittel_Inland_Verkehrszweig, KOPF_Befoerderungsmittel_Grenze_Verkehrszweig, KOPF_Befoerderungsmittel_Grenze_Art, KOPF_Befoerderungsmittel_Grenze_Staat, KOPF_Ladeort_Code, KOPF_Ausfuhrzollstelle_Dienststellennummer, KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer, KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer, KOPF_GV_Art, KOPF_GV_Rechnungspreis, KOPF_GV_Waehrung, KOPF_DezentrKommpartner_TIN, KOPF_Empfaenger_Name, KOPF_Empfaenger_StrasseHNR, KOPF_Empfaenger_PLZ, KOPF_Empfaenger_Ort, KOPF_Empfaenger_Land, KOPF_Anmelder_TIN, KOPF_Anmelder_DtZollnummer, VLOG_AUFTRAG) VALUES (@IDENT_PartnerNummer, @IDENT_KundenNummer, @IDENT_Mandantennummer, @IDENT_ReferenzVorsystem_Kopf, @KOPF_ArtAnmeldung_Ausfuhr, @KOPF_ArtAnmeldung_Ueberfuehrung, @KOPF_Bestimmungsland, @KOPF_ZeitpunktAnmeldung, @KOPF_BeteiligtenKonstellation, @KOPF_AntragAufErstattung, @KOPF_GesamtRohmasse, @KOPF_Bezugsnummer, @KOPF_AnzahlPositionen, @KOPF_Befoerderungsmittel_Inland_Verkehrszweig, @KOPF_Befoerderungsmittel_Grenze_Verkehrszweig, @KOPF_Befoerderungsmittel_Grenze_Art, @KOPF_Befoerderungsmittel_Grenze_Staat, @KOPF_Ladeort_Code, @KOPF_Ausfuhrzollstelle_Dienststellennummer, @KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer, @KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer, @KOPF_GV_Art, @KOPF_GV_Rechnungspreis, @KOPF_GV_Waehrung, @KOPF_DezentrKommpartner_TIN, @KOPF_Empfaenger_Name, @KOPF_Empfaenger_StrasseHNR, @KOPF_Empfaenger_PLZ, @KOPF_Empfaenger_Ort, @KOPF_Empfaenger_Land, @KOPF_Anmelder_TIN, @KOPF_Anmelder_DtZollnummer, '120');";



            // Initialisieren



            //ArtAnmeldung_Ausfuhr

            objCmd.Parameters.Add("@KOPF_ArtAnmeldung_Ausfuhr", SqlDbType.VarChar);



            //ArtAnmeldung_Ueberfuehrung

            objCmd.Parameters.Add("@KOPF_ArtAnmeldung_Ueberfuehrung", SqlDbType.VarChar);



            //Bestimmungsland

            objCmd.Parameters.Add("@KOPF_Bestimmungsland", SqlDbType.VarChar);



            //Zeitpunkt der Anmeldung

            objCmd.Parameters.Add("@KOPF_ZeitpunktAnmeldung", SqlDbType.Decimal);



            //Ladeort

            objCmd.Parameters.Add("@KOPF_Ladeort_Code", SqlDbType.VarChar);



            //Beteiligten Konstellation

            objCmd.Parameters.Add("@KOPF_BeteiligtenKonstellation", SqlDbType.VarChar);



            //Antrag auf Erstattung

            objCmd.Parameters.Add("@KOPF_AntragAufErstattung", SqlDbType.Decimal);



            //Gesamtrohmasse

            objCmd.Parameters.Add("@KOPF_GesamtRohmasse", SqlDbType.Decimal);



            //Bezugsnummer

            objCmd.Parameters.Add("@KOPF_Bezugsnummer", SqlDbType.VarChar);



            //Anzahl der Positionen

            objCmd.Parameters.Add("@KOPF_AnzahlPositionen", SqlDbType.Decimal);



            //Befoerderungsmittel Inland Verkehrszweig

            objCmd.Parameters.Add("@KOPF_Befoerderungsmittel_Inland_Verkehrszweig", SqlDbType.Decimal);



            //Befoerderungsmittel Grenze Verkehrszweig

            objCmd.Parameters.Add("@KOPF_Befoerderungsmittel_Grenze_Verkehrszweig", SqlDbType.Decimal);



            //Befoerderungsmittel Grenze Art

            objCmd.Parameters.Add("@KOPF_Befoerderungsmittel_Grenze_Art", SqlDbType.Decimal);



            //Befoerderungsmittel Grenze Staat

            objCmd.Parameters.Add("@KOPF_Befoerderungsmittel_Grenze_Staat", SqlDbType.VarChar);



            //Vorgesehene Ausgangszoll

            objCmd.Parameters.Add("@KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer", SqlDbType.VarChar);



            //GV_Art

            objCmd.Parameters.Add("@KOPF_GV_Art", SqlDbType.Decimal);



            //GV_Rechnungspreis

            objCmd.Parameters.Add("@KOPF_GV_Rechnungspreis", SqlDbType.Decimal);



            //Währung

            objCmd.Parameters.Add("@KOPF_GV_Waehrung", SqlDbType.VarChar);



            //Empfänger Name

            objCmd.Parameters.Add("@KOPF_Empfaenger_Name", SqlDbType.VarChar);



            //Empfänger Strasse und Hausnummer

            objCmd.Parameters.Add("@KOPF_Empfaenger_StrasseHNR", SqlDbType.VarChar);



            //Empfänger PLZ

            objCmd.Parameters.Add("@KOPF_Empfaenger_PLZ", SqlDbType.VarChar);



            //Empfänger Ort

            objCmd.Parameters.Add("@KOPF_Empfaenger_Ort", SqlDbType.VarChar);



            //Empfänger Land

            objCmd.Parameters.Add("@KOPF_Empfaenger_Land", SqlDbType.VarChar);



            //Anmelder_DtZollnummer

            objCmd.Parameters.Add("@KOPF_Anmelder_DtZollnummer", SqlDbType.Decimal);



            //Anmelder_TIN

            objCmd.Parameters.Add("@KOPF_Anmelder_TIN", SqlDbType.VarChar);



            //AusfuhrZoll

            objCmd.Parameters.Add("@KOPF_Ausfuhrzollstelle_Dienststellennummer", SqlDbType.VarChar);



            //AusfuhrZoll_eAM

            objCmd.Parameters.Add("@KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer", SqlDbType.VarChar);



            //DezentrKommpartnerTin

            objCmd.Parameters.Add("@KOPF_DezentrKommpartner_TIN", SqlDbType.VarChar);



            #region datum



            // Month, day, hour and minute are taken from a single DateTime.Now read, so the parts
            // cannot come from different moments. Each part is padded to two digits.
            string strMonat, strTag, strStunden, strMinuten;



            // Local machine time; the year is read from this same value when the timestamp is
            // joined.
            DateTime nowDateTime = DateTime.Now;

            strMonat = nowDateTime.Month.ToString();

            // A single-digit value gets a leading zero, so month 3 becomes 03 while 11 stays 11.
            // This keeps every part two characters long and the joined value at a fixed layout.
            if (strMonat.Length == 1)

            {



                strMonat = "0" + strMonat;



            }



            strTag = nowDateTime.Day.ToString();

            if (strTag.Length == 1)

            {

                strTag = "0" + strTag;

            }



            // DateTime.Hour runs from 0 to 23, so nine in the evening gives 21 and nine in the
            // morning, after padding, gives 09.
            strStunden = nowDateTime.Hour.ToString();

            if (strStunden.Length == 1)

            {

                strStunden = "0" + strStunden;

            }





            // With a four-digit year the joined timestamp has 12 digits. Month 3, day 7, hour 9
            // and minute 5 give 03070905 after the year.
            strMinuten = nowDateTime.Minute.ToString();



            if (strMinuten.Length == 1)

            {

                strMinuten = "0" + strMinuten;

            }



            #endregion



            //Ab hier die Parameter füllen



            if (p_objdtb.Rows[0]["L_ISOA2Land"].ToString() == "LI" || p_objdtb.Rows[0]["L_ISOA2Land"].ToString() == "IS" || p_objdtb.Rows[0]["L_ISOA2Land"].ToString() == "NO" || p_objdtb.Rows[0]["L_ISOA2Land"].ToString() == "CH")

            {

                // Destination codes LI, IS, NO and CH give EU. Any other value, including an empty
                // one from a database null, gives EX. The comparison is exact and case-sensitive,
                // so li gives EX.
                objCmd.Parameters["@KOPF_ArtAnmeldung_Ausfuhr"].Value = "EU";

            }

            else

            {

                objCmd.Parameters["@KOPF_ArtAnmeldung_Ausfuhr"].Value = "EX";

            }



            // ToString turns a database null into an empty string, not DBNull, so this parameter
            // never sends NULL.
            objCmd.Parameters["@KOPF_ArtAnmeldung_Ueberfuehrung"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_ArtAnmeldung_Ueberfuehrung"].ToString();



            if (p_objdtb.Rows[0]["L_ISOA2Land"].ToString() != null)

            {

                // The same ISO code from L_ISOA2Land is also written as the recipient country
                // further down.
                objCmd.Parameters["@KOPF_Bestimmungsland"].Value = p_objdtb.Rows[0]["L_ISOA2Land"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Bestimmungsland"].Value = System.DBNull.Value;

            }



            // The year of the same clock read is put in front of the padded month, day, hour and
            // minute. The string is converted to the numeric parameter type when it is sent.
            objCmd.Parameters["@KOPF_ZeitpunktAnmeldung"].Value = nowDateTime.Year.ToString() + strMonat + strTag + strStunden + strMinuten;



            objCmd.Parameters["@KOPF_BeteiligtenKonstellation"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_BeteiligtenKonstellation"].ToString();



            // The raw column value is passed without ToString, so a database null stays DBNull and
            // the decimal parameter sends NULL.
            objCmd.Parameters["@KOPF_AntragAufErstattung"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_AntragAufErstattung"];



            if (p_objdtb.Rows[0]["Gewicht"].ToString() != null)

            {

                // The header's gross mass is the Gewicht value of the first row as stored, not a
                // sum over the positions.
                objCmd.Parameters["@KOPF_GesamtRohmasse"].Value = p_objdtb.Rows[0]["Gewicht"];

            }

            else

            {

                objCmd.Parameters["@KOPF_GesamtRohmasse"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["BelegNr"].ToString() != null)

            {

                // The reference joins BelegTyp, BelegArt and BelegNr without a separator, so R, A
                // and 1234 give RA1234. The same string becomes IDENT_ReferenzVorsystem_Kopf below
                // and the key of the goods delete.
                objCmd.Parameters["@KOPF_Bezugsnummer"].Value = p_objdtb.Rows[0]["BelegTyp"].ToString() + p_objdtb.Rows[0]["BelegArt"].ToString() + p_objdtb.Rows[0]["BelegNr"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Bezugsnummer"].Value = System.DBNull.Value;

            }



            // The count comes from the shared field, not from p_objdtb. It matches this order only
            // when UpdateExpDatWare ran for the same order on this instance beforehand.
            objCmd.Parameters["@KOPF_AnzahlPositionen"].Value = intAnzWare;



            // The two Verkehrszweig values are passed raw, so database nulls stay NULL. Grenze_Art
            // below goes through ToString and reaches its decimal parameter as text.
            objCmd.Parameters["@KOPF_Befoerderungsmittel_Inland_Verkehrszweig"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_Befoerderungsmittel_Inland_Verkehrszweig"];



            objCmd.Parameters["@KOPF_Befoerderungsmittel_Grenze_Verkehrszweig"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_Befoerderungsmittel_Grenze_Verkehrszweig"];



            objCmd.Parameters["@KOPF_Befoerderungsmittel_Grenze_Art"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_Befoerderungsmittel_Grenze_Art"].ToString();



            objCmd.Parameters["@KOPF_Befoerderungsmittel_Grenze_Staat"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_Befoerderungsmittel_Grenze_Staat"].ToString();



            // This is filled from the master column KOPF_Ausfuhrzollstelle_Dienststellennummer,
            // the same source as the export office further down, so both parameters carry the same
            // office.
            objCmd.Parameters["@KOPF_VorgeseheneAusgangszollstelle_Dienststellennnummer"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_Ausfuhrzollstelle_Dienststellennummer"].ToString();



            objCmd.Parameters["@KOPF_GV_Art"].Value = objdtbStammdatenGDI.Rows[0]["KOPF_GV_Art"];



            if (p_objdtb.Rows[0]["Brutto"].ToString() != null)

            {

                // Brutto is passed raw as the invoice price, and ISOWaehr below supplies its
                // currency code as text.
                objCmd.Parameters["@KOPF_GV_Rechnungspreis"].Value = p_objdtb.Rows[0]["Brutto"];

            }

            else

            {

                objCmd.Parameters["@KOPF_GV_Rechnungspreis"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["ISOWaehr"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_GV_Waehrung"].Value = p_objdtb.Rows[0]["ISOWaehr"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_GV_Waehrung"].Value = System.DBNull.Value;

            }



            // Recipient name, street, postcode and town come from the L_ columns of the first row
            // as text. ToString turns database nulls into empty strings.
            if (p_objdtb.Rows[0]["L_Name1"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_Empfaenger_Name"].Value = p_objdtb.Rows[0]["L_Name1"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Empfaenger_Name"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["L_Strasse"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_Empfaenger_StrasseHNR"].Value = p_objdtb.Rows[0]["L_Strasse"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Empfaenger_StrasseHNR"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["L_PLZ"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_Empfaenger_PLZ"].Value = p_objdtb.Rows[0]["L_PLZ"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Empfaenger_PLZ"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["L_Ort"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_Empfaenger_Ort"].Value = p_objdtb.Rows[0]["L_Ort"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Empfaenger_Ort"].Value = System.DBNull.Value;

            }



            if (p_objdtb.Rows[0]["L_ISOA2Land"].ToString() != null)

            {

                objCmd.Parameters["@KOPF_Empfaenger_Land"].Value = p_objdtb.Rows[0]["L_ISOA2Land"].ToString();

            }

            else

            {

                objCmd.Parameters["@KOPF_Empfaenger_Land"].Value = System.DBNull.Value;

            }



            // A constant; it is not read from any table.
            objCmd.Parameters["@KOPF_Anmelder_DtZollnummer"].Value = 1;



            // The TIN, loading place, customs offices and partner TIN all come from the first FMS
            // master row for the mandant.
            objCmd.Parameters["@KOPF_Anmelder_TIN"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_Anmelder_TIN"].ToString();



            objCmd.Parameters["@KOPF_Ladeort_Code"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_Ladeort_Code"].ToString();



            objCmd.Parameters["@KOPF_Ausfuhrzollstelle_Dienststellennummer"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_Ausfuhrzollstelle_Dienststellennummer"].ToString();



            objCmd.Parameters["@KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_Ausfuhrzollstelle_eAM_Dienststellennummer"].ToString();



            objCmd.Parameters["@KOPF_DezentrKommpartner_TIN"].Value = objdtbStammdatenFMS.Rows[0]["KOPF_DezentrKommpartner_TIN"].ToString();



            // Ident-Überschriften der Datenbankzeile

            objCmd.Parameters.Add("@IDENT_PartnerNummer", SqlDbType.VarChar);

            // The ident parameters are added here, after the others. Each one must be in the
            // collection before the command runs, because both statements reference them.
            objCmd.Parameters["@IDENT_PartnerNummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_PartnerNummer"].ToString();



            objCmd.Parameters.Add("@IDENT_KundenNummer", SqlDbType.VarChar);

            objCmd.Parameters["@IDENT_KundenNummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_KundenNummer"].ToString();



            objCmd.Parameters.Add("@IDENT_Mandantennummer", SqlDbType.VarChar);

            objCmd.Parameters["@IDENT_Mandantennummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_Mandantennummer"].ToString();



            // The update's WHERE clause matches this key, and the insert stores it. Its value
            // equals the Bezugsnummer above and the IDENT_ReferenzVorsystem_Kopf of the goods
            // rows.
            objCmd.Parameters.Add("@IDENT_ReferenzVorsystem_Kopf", SqlDbType.VarChar);

            objCmd.Parameters["@IDENT_ReferenzVorsystem_Kopf"].Value = p_objdtb.Rows[0]["BelegTyp"].ToString() + p_objdtb.Rows[0]["BelegArt"].ToString() + p_objdtb.Rows[0]["BelegNr"].ToString();



            // Without a database the method returns false and runs neither statement.
            if (this.m_objDB != null)

            {

                bool blnReturn;



                try

                {

                    // The update runs first, so a header that already exists for this reference is
                    // overwritten in place rather than duplicated.
                    objCmd.CommandText = strSQLSelectupdate;

                    this.m_objDB.ExecuteNonQuery(objCmd);



                    // When m_objDB.Rows is 0 after the update, the same command object is switched
                    // to the insert text and run again with every parameter value unchanged.
                    if (m_objDB.Rows == 0)

                    {



                        objCmd.CommandText = strSQLInsert;

                        this.m_objDB.ExecuteNonQuery(objCmd);

                    }



                    // True once the update, or the update followed by the insert, finished without
                    // throwing.
                    blnReturn = true;

                }

                catch (Exception objException)

                {

                    if (this.m_objLogger != null)

                    {

                        this.m_objLogger.Log(objException, ELogLevel.Error);

                    }

                    // A failure in either statement is logged and reported as false; the exception
                    // does not reach the caller.
                    blnReturn = false;

                }

                return blnReturn;

            }

            else

            {

                return false;

            }

        }



        // Warendaten schreiben, analog GARRAVIA Modul

        public bool UpdateExpDatWare(DataTable p_objdtb, string p_strMandant)

        {

            // Zunächst ALLE Werte löschen, die unter der eigenen Referenznummer liegen, um einen Insert durchführen zu können.



            DataTable objdtbStammdatenFMS = SelectDRfromStammdatenByMandant(p_strMandant);

            // Both master tables are read for the mandant. A null table or one without rows makes
            // the Rows[0] reads in the loop throw outside the insert's try block, so that
            // exception reaches the caller.
            DataTable objdtbStammdatenGDI = SelectDRfromGDIStammdatenByMandant(p_strMandant);



            bool blnReturn = false;



            // Stored in the shared field for the following UpdateExpDatKopf call. With an empty
            // table the count becomes 0, and building the delete below throws on Rows[0] before
            // anything is deleted.
            intAnzWare = p_objdtb.Rows.Count;



            // Löschen

            string strSQL = "DELETE FROM ZATLAS_ExpDatWare WHERE IDENT_ReferenzVorsystem_Kopf = '" + (p_objdtb.Rows[0]["BelegTyp"].ToString() + p_objdtb.Rows[0]["BelegArt"].ToString() + p_objdtb.Rows[0]["BelegNr"].ToString()).Replace("'", "''") + "'";



            // The delete removes all existing goods rows of this order, so a repeated transfer
            // rewrites the positions instead of duplicating them. If the delete fails, the error
            // is logged and the method returns false before any insert.
            try

            {

                // There is no null check on m_objDB here. With no database this call throws, and
                // the catch returns false.
                this.m_objDB.ExecuteNonQuery(strSQL);

            }

            catch (Exception objException)

            {

                if (this.m_objLogger != null)

                {

                    this.m_objLogger.Log(objException, ELogLevel.Error);

                }

                return false;

            }



            // Insert erstellen



            SqlCommand objCmd = new SqlCommand();



            // The 23 parameters are added once and reused for every position. Each pass of the
            // loop assigns all of them, so no value carries over from the previous position.
            objCmd.Parameters.Add("@IDENT_PartnerNummer", SqlDbType.VarChar);

            objCmd.Parameters.Add("@IDENT_KundenNummer", SqlDbType.VarChar);

            objCmd.Parameters.Add("@IDENT_Mandantennummer", SqlDbType.VarChar);

            objCmd.Parameters.Add("@IDENT_ReferenzVorsystem_Kopf", SqlDbType.VarChar);

            objCmd.Parameters.Add("@IDENT_ReferenzVorsystem_Ware", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Positionsnummer", SqlDbType.Decimal);

            objCmd.Parameters.Add("@WARE_Warennummer_KN8", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Warennummer_TARIC", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Warennummer_ErsterZusatz", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Warennummer_ZweiterZusatz", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Warennummer_nationaleAngaben", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Warenbezeichnung", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_RegistriernummerFremdsystem", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Vermerk", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Ursprungsbundesland", SqlDbType.VarChar);

            objCmd.Parameters.Add("@WARE_Eigenmasse", SqlDbType.Decimal);

            objCmd.Parameters.Add("@WARE_Rohmasse", SqlDbType.Decimal);

            objCmd.Parameters.Add("@VERFAHREN_Angemeldetes", SqlDbType.Decimal);

            objCmd.Parameters.Add("@VERFAHREN_Vorangegangenes", SqlDbType.VarChar);

            objCmd.Parameters.Add("@VERFAHREN_Weiteres", SqlDbType.VarChar);

            objCmd.Parameters.Add("@AUSSENHANDELSSTATISKTIK_Menge", SqlDbType.Decimal);

            objCmd.Parameters.Add("@AUSSENHANDELSSTATISKTIK_Wert", SqlDbType.Decimal);

            objCmd.Parameters.Add("@VORPAPIERE_Typ", SqlDbType.VarChar);



            // Runs one insert per row of p_objdtb, in table order. A failed insert is logged, and
            // the loop goes on with the next position.
            for (short i = 0; i <= intAnzWare - 1; i++)

            {

                //Zuweisen der Werte



                // ident-Daten

                objCmd.Parameters["@IDENT_PartnerNummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_PartnerNummer"].ToString();

                objCmd.Parameters["@IDENT_KundenNummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_KundenNummer"].ToString();

                objCmd.Parameters["@IDENT_Mandantennummer"].Value = objdtbStammdatenFMS.Rows[0]["IDENT_Mandantennummer"].ToString();

                // The goods key appends PosNr to the header key, so header RA1234 with position 1
                // gives RA12341. The header key is rebuilt from each row, while the delete above
                // used only the first row's key.
                objCmd.Parameters["@IDENT_ReferenzVorsystem_Ware"].Value = p_objdtb.Rows[i]["BelegTyp"].ToString() + p_objdtb.Rows[i]["BelegArt"].ToString() + p_objdtb.Rows[i]["BelegNr"].ToString() + p_objdtb.Rows[i]["PosNr"].ToString();

                objCmd.Parameters["@IDENT_ReferenzVorsystem_Kopf"].Value = p_objdtb.Rows[i]["BelegTyp"].ToString() + p_objdtb.Rows[i]["BelegArt"].ToString() + p_objdtb.Rows[i]["BelegNr"].ToString();



                // Warenpositionsnummer die jeder Ware innerhalb einer Ausfuhr zugeordnet ist

                objCmd.Parameters["@WARE_Positionsnummer"].Value = p_objdtb.Rows[i]["PosNr"].ToString();



                // 1. Zeile

                if (p_objdtb.Rows[i]["IsWarenNr"] != null)

                {

                    // Only the KN8 goods number is taken from the row. The TARIC and
                    // additional-code fields below are sent as NULL for every position.
                    objCmd.Parameters["@WARE_Warennummer_KN8"].Value = p_objdtb.Rows[i]["IsWarenNr"].ToString();

                }

                else

                {

                    objCmd.Parameters["@WARE_Warennummer_KN8"].Value = System.DBNull.Value;

                }



                objCmd.Parameters["@WARE_Warennummer_TARIC"].Value = System.DBNull.Value;

                objCmd.Parameters["@WARE_Warennummer_ErsterZusatz"].Value = System.DBNull.Value;

                objCmd.Parameters["@WARE_Warennummer_ZweiterZusatz"].Value = System.DBNull.Value;

                objCmd.Parameters["@WARE_Warennummer_nationaleAngaben"].Value = System.DBNull.Value;



                // 2.Zeile

                if (p_objdtb.Rows[i]["text"] != null)

                {

                    // The goods description is the row's text column as a string.
                    objCmd.Parameters["@WARE_Warenbezeichnung"].Value = p_objdtb.Rows[i]["text"].ToString();

                }

                else

                {

                    objCmd.Parameters["@WARE_Warenbezeichnung"].Value = System.DBNull.Value;

                }



                // 3.Zeile

                objCmd.Parameters["@WARE_RegistriernummerFremdsystem"].Value = System.DBNull.Value;



                // 4.Zeile

                objCmd.Parameters["@WARE_Vermerk"].Value = System.DBNull.Value;

                // Registration number, remark and origin state are sent as NULL for every
                // position.
                objCmd.Parameters["@WARE_Ursprungsbundesland"].Value = System.DBNull.Value;



                // 5. Zeile SQL

                if (p_objdtb.Rows[i]["Gewicht"] != System.DBNull.Value)

                {

                    // The weights, quantity and value are passed as strings into numeric
                    // parameters, which convert them back in the same culture that ToString used.
                    objCmd.Parameters["@WARE_Eigenmasse"].Value = p_objdtb.Rows[i]["Gewicht"].ToString();

                }

                else

                {

                    objCmd.Parameters["@WARE_Eigenmasse"].Value = System.DBNull.Value;

                }



                if (p_objdtb.Rows[i]["IsWarenGew"] != System.DBNull.Value)

                {

                    // IsWarenGew supplies the gross mass, while Gewicht above supplies the net
                    // mass. Each is checked for DBNull on its own, so one can be NULL while the
                    // other has a value.
                    objCmd.Parameters["@WARE_Rohmasse"].Value = p_objdtb.Rows[i]["IsWarenGew"].ToString();

                }

                else

                {

                    objCmd.Parameters["@WARE_Rohmasse"].Value = System.DBNull.Value;

                }



                // 6. Zeile

                objCmd.Parameters["@VERFAHREN_Angemeldetes"].Value = objdtbStammdatenGDI.Rows[0]["VERFAHREN_Angemeldetes"].ToString();

                // Both procedure codes come from the first GDI master row and are the same for
                // every position. VERFAHREN_Angemeldetes is passed as text to a decimal parameter,
                // so that master column must hold a number for the insert to succeed.
                objCmd.Parameters["@VERFAHREN_Vorangegangenes"].Value = objdtbStammdatenGDI.Rows[0]["VERFAHREN_Vorangegangenes"].ToString();



                // wird nicht benutzt

                objCmd.Parameters["@VERFAHREN_Weiteres"].Value = System.DBNull.Value;



                // 8. Zeile

                if (p_objdtb.Rows[i]["Menge"] != System.DBNull.Value)

                {

                    // Quantity and total value for the trade statistics come from Menge and
                    // Gesamt. Each is sent as text, or as NULL when the column holds a database
                    // null.
                    objCmd.Parameters["@AUSSENHANDELSSTATISKTIK_Menge"].Value = p_objdtb.Rows[i]["Menge"].ToString();

                }

                else

                {

                    objCmd.Parameters["@AUSSENHANDELSSTATISKTIK_Menge"].Value = System.DBNull.Value;

                }



                if (p_objdtb.Rows[i]["Gesamt"] != System.DBNull.Value)

                {

                    objCmd.Parameters["@AUSSENHANDELSSTATISKTIK_Wert"].Value = p_objdtb.Rows[i]["Gesamt"].ToString();

                }

                else

                {

                    objCmd.Parameters["@AUSSENHANDELSSTATISKTIK_Wert"].Value = System.DBNull.Value;

                }



                // 9. Zeile

                objCmd.Parameters["@VORPAPIERE_Typ"].Value = objdtbStammdatenGDI.Rows[0]["VORPAPIERE_Typ"].ToString();

                // Ende der Komplettset an Parametern



                if (this.m_objDB != null)

                {

                    // Each insert has its own try block, so one failing position does not stop the
                    // rest of the loop.
                    try

                    {

                        // die Datenbank Tabelle verwendet die Datentypen VARCHAR2 und NUMBER. In .NET wird

                        // VARCHAR und INTEGER verwendet, daher fliegt der Query aus dem ADO Command.

                        // um dies zu verhindern werden Parameter benutzt.

                        objCmd.CommandText = "INSERT INTO ZATLAS_ExpDatWare (IDENT_PartnerNummer, IDENT_KundenNummer, IDENT_Mandantennummer, IDENT_ReferenzVorsystem_Kopf, IDENT_ReferenzVorsystem_Ware, WARE_Positionsnummer, WARE_Warennummer_KN8, WARE_Warennummer_TARIC, WARE_Warennummer_ErsterZusatz, WARE_Warennummer_ZweiterZusatz, WARE_Warennummer_nationaleAngaben, WARE_Warenbezeichnung, WARE_RegistriernummerFremdsystem, WARE_Vermerk, WARE_Ursprungsbundesland, WARE_Eigenmasse, WARE_Rohmasse, VERFAHREN_Angemeldetes, VERFAHREN_Vorangegangenes, VERFAHREN_Weiteres, AUSSENHANDELSSTATISKTIK_Menge, AUSSENHANDELSSTATISKTIK_Wert, VORPAPIERE_Typ) VALUES (@IDENT_PartnerNummer, @IDENT_KundenNummer, @IDENT_Mandantennummer, @IDENT_ReferenzVorsystem_Kopf, @IDENT_ReferenzVorsystem_Ware, @WARE_Positionsnummer, @WARE_Warennummer_KN8, @WARE_Warennummer_TARIC, @WARE_Warennummer_ErsterZusatz, @WARE_Warennummer_ZweiterZusatz, @WARE_Warennummer_nationaleAngaben, @WARE_Warenbezeichnung, @WARE_RegistriernummerFremdsystem, @WARE_Vermerk, @WARE_Ursprungsbundesland, @WARE_Eigenmasse, @WARE_Rohmasse, @VERFAHREN_Angemeldetes, @VERFAHREN_Vorangegangenes, @VERFAHREN_Weiteres, @AUSSENHANDELSSTATISKTIK_Menge, @AUSSENHANDELSSTATISKTIK_Wert, @VORPAPIERE_Typ)";

                        // The same SqlCommand is executed on every pass. The command text is set
                        // again with identical text, and only the parameter values change.
                        this.m_objDB.ExecuteNonQuery(objCmd);

                        // The method result is true only when every position was inserted; an
                        // earlier failure is kept, and the result stays false when there is no
                        // database.
                        blnReturn = (i == 0) || blnReturn;

                    }

                    catch (Exception objException)

                    {

                        if (this.m_objLogger != null)

                        {

                            this.m_objLogger.Log(objException, ELogLevel.Error);

                        }

                        blnReturn = false;

                    }



                }

            } // Ende der For Schleife

            return blnReturn;

        }



        // Selektion der Settings-Parameter





        public DataTable SelectSettings()
        {

            // Reads every row of the settings table with no filter and no mandant condition.
            string strSQL = "SELECT * FROM Settings_GARRAVIA_ZATLAS_GDI";



            // Ergebnismenge



            DataTable objdtb = null;



            if (this.m_objDB != null)
            {

                try
                {

                    this.m_objDB.ExecuteQuery(strSQL);
                    // As in the mandant selects, only the first table of the result set is
                    // returned.
                    objdtb = this.m_objDB.ResultSet.Tables[0];

                }

                catch (Exception objException)
                {

                    if (this.m_objLogger != null)
                    {

                        this.m_objLogger.Log(objException, ELogLevel.Error);
                    }
                }
            }



            // Null means either that there is no database or that the query failed and was logged.
            return objdtb;

        }

    }
}
