/*
 * Wraps one database reached through ODBC or OLE DB and turns SQL text or a SqlCommand into a
 * filled CDataSet, an affected-row count, a batch run in one transaction, or a write-back of an
 * edited CDataSet. The constructor splits a Provider=... or Driver=... part off the connection
 * string; Connection joins the two parts again for the ODBC and OLE DB connection objects, while
 * the SqlCommand paths use only the remainder. The query, non-query, update and transaction calls
 * clear Excep and ResultSet, open the connection for DBType through ConnectDB, pass the work to a
 * private worker method and close the connection again through CloseDB in a finally block. Rows,
 * ResultSet and Excep are instance state written by these calls, so callers that share one
 * instance also share that state.
 */
namespace GARRAVIA.Database
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Odbc;
    using System.Data.OleDb;
    using System.Data.SqlClient;

    /// <summary>
    /// ConnectDB and CloseDB have cases only for OLEDB and ODBC; with ADO, ConnectDB opens nothing
    /// and returns false.
    /// </summary>
    public enum EDBType
    {
        OLEDB,
        ODBC,
        ADO
    }

    public class CDatabase : IDisposable
    {
        #region members
        /// <summary>
        /// Both connection objects are created by ConnectDB on first use from Connection and then
        /// reused across calls; CloseDB only closes them and Dispose disposes them, so a later
        /// change to Provider or SQLConnectionstring does not reach a connection object that
        /// already exists.
        /// </summary>
        private OdbcConnection m_objOdbcConnection = null;
        private OleDbConnection m_objOleDBConnection = null;

        /// <summary>
        /// Set only when a call made with p_bolThrowException false catches an error; the test,
        /// query, non-query, update and transaction calls clear it first.
        /// </summary>
        private Exception m_excException = null;
        private EDBType m_objDBType;
        /// <summary>
        /// Count from the latest Fill, ExecuteNonQuery or adapter Update; it is not reset when a
        /// call starts, so after a failed call it still holds the earlier count.
        /// </summary>
        private int m_intRows = 0;
        /// <summary>
        /// The query, non-query, update and transaction calls set this to null first, and only
        /// ExecuteQueryOdbc, ExecuteQueryOledb and ExecuteQuerySQL assign a new dataset, so only a
        /// successful ExecuteQuery leaves it non-null.
        /// </summary>
        private CDataSet m_objCDataset;
        #endregion

        #region properties
        public EDBType DBType
        {
            get { return m_objDBType; }
            set { m_objDBType = value; }
        }
        public string Connection
        {
            get
            {
                // The split-off part goes first. For example, Provider "Driver={X}" and a
                // remainder of "Server=s;" give "Driver={X};Server=s;". An empty Provider returns
                // the remainder unchanged.
                if (Provider != string.Empty)
                {
                    return Provider + ";" + this.SQLConnectionstring;
                }
                else
                {
                    return this.SQLConnectionstring;
                }
            }
        }
        /// <summary>
        /// The connection string without its Provider or Driver part; the SqlConnection objects in
        /// the SqlCommand paths are built from this alone.
        /// </summary>
        internal string SQLConnectionstring { get; set; }
        internal string Provider { get; set; }
        public int Rows
        {
            get { return m_intRows; }
        }
        public CDataSet ResultSet
        {
            get { return (m_objCDataset); }
        }

        public Exception Excep
        {
            get { return m_excException; }
        }
        #endregion

        #region constructors
        public CDatabase(string p_strConnectionString, EDBType p_intType)
        {
            // The keys are found case-insensitively in a lowered copy, but Provider and
            // SQLConnectionstring are cut from the original string at those positions, so their
            // casing is kept.
            int intIndex;
            int intLength;

            // extract provider, driver and sql connection
            if (p_strConnectionString.ToLower().Contains("driver"))
            {
                // Driver is checked before Provider, so when a string contains both, only the
                // Driver part is split off and the Provider part stays in SQLConnectionstring.
                intIndex = p_strConnectionString.ToLower().IndexOf("driver");
                string strValue = p_strConnectionString.ToLower().Substring(intIndex);
                // The length is the position of the first ';' within the part that starts at
                // intIndex, or the rest of the string when no ';' follows. Example:
                // "Server=s;Driver={X};Database=d" gives Provider "Driver={X}".
                intLength = (strValue + ";").IndexOf(";");
                this.Provider = p_strConnectionString.Substring(intIndex, intLength);
                // Removes the part together with its trailing ';' when there is one, and Math.Min
                // stops at the end when the part comes last. For "Server=s;Driver={X}", strValue
                // has length 10 and intLength is 10, so 10 characters are removed and "Server=s;"
                // remains. In the mid-string case, 11 characters are removed, leaving
                // "Server=s;Database=d".
                this.SQLConnectionstring = p_strConnectionString.Remove(intIndex, Math.Min(intLength + 1, strValue.Length));
            }
            else if (p_strConnectionString.ToLower().Contains("provider"))
            {
                // This is the same cut as in the Driver branch. For example, "Provider=P;Data
                // Source=f" gives Provider "Provider=P" and, after removing 11 characters from
                // index 0, SQLConnectionstring "Data Source=f".
                intIndex = p_strConnectionString.ToLower().IndexOf("provider");
                string strValue = p_strConnectionString.ToLower().Substring(intIndex);
                intLength = (strValue + ";").IndexOf(";");
                this.Provider = p_strConnectionString.Substring(intIndex, intLength);
                this.SQLConnectionstring = p_strConnectionString.Remove(intIndex, Math.Min(intLength + 1, strValue.Length));
            }
            else
            {
                // Without either key, the whole string becomes SQLConnectionstring and Connection
                // returns it unchanged.
                this.Provider = "";
                this.SQLConnectionstring = p_strConnectionString;
            }

            // set type
            this.DBType = p_intType;
        }

        /// <summary>
        /// DBType keeps its default, OLEDB, and both strings stay empty, so ConnectDB returns false
        /// until SQLConnectionstring is set; that setter is internal, so only this assembly can set
        /// it.
        /// </summary>
        public CDatabase()
        {
            // set properties
            this.Provider = string.Empty;
            this.SQLConnectionstring = string.Empty;

        }

        #endregion

        #region private
        /// <summary>
        /// connects db (needs to be closed)
        /// </summary>
        private bool ConnectDB()
        {
            // Returns true only when the connection for DBType is Open after this call. An empty
            // Connection, or a DBType without a case, returns false without touching any
            // connection. Errors from Open go to the caller, which either rethrows them or stores
            // them in Excep, depending on its p_bolThrowException.
            try
            {
                // check conection
                if (this.Connection.Length > 0)
                {
                    switch (this.m_objDBType)
                    {
                        // Only a Closed connection is opened, and one already Open is reused as it
                        // is. A connection in any other state is not opened and gives false.
                        case EDBType.OLEDB:
                            // check connection
                            if (this.m_objOleDBConnection == null)
                                this.m_objOleDBConnection = new OleDbConnection(this.Connection);

                            // open connection if not
                            if (this.m_objOleDBConnection.State == ConnectionState.Closed)
                                this.m_objOleDBConnection.Open();

                            // idle b4 execute
                            if (this.m_objOleDBConnection.State == ConnectionState.Open)
                                return true;

                            break;
                        // The same steps as the OLEDB case, on the ODBC connection object.
                        case EDBType.ODBC:
                            // check connection
                            if (this.m_objOdbcConnection == null)
                                this.m_objOdbcConnection = new OdbcConnection(this.Connection);

                            // open connection if not
                            if (this.m_objOdbcConnection.State == ConnectionState.Closed)
                                this.m_objOdbcConnection.Open();

                            if (this.m_objOdbcConnection.State == ConnectionState.Open)
                                return true;

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return false;
        }

        /// <summary>
        /// closes the connection
        /// </summary>
        private void CloseDB()
        {
            // Closes only the connection that matches the current DBType, and only when it is
            // Open; the object is kept, so the next ConnectDB reopens the same one.
            try
            {
                switch (this.m_objDBType)
                {
                    case EDBType.ODBC:
                        if (this.m_objOdbcConnection != null && this.m_objOdbcConnection.State == ConnectionState.Open)
                            this.m_objOdbcConnection.Close();
                        break;
                    case EDBType.OLEDB:
                        if (this.m_objOleDBConnection != null && this.m_objOleDBConnection.State == ConnectionState.Open)
                            this.m_objOleDBConnection.Close();
                        break;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        #region public connection
        /// <summary>
        /// provides database test connecetion
        /// </summary>
        public bool TestConnection()
        {
            // The throwing form, so connection errors reach the caller.
            return this.TestConnection(true);
        }

        /// <summary>
        /// provides database test connecetion
        /// </summary>
        public bool TestConnection(bool p_bolThrowException)
        {
            // Opens the connection and closes it again at once; true means it reached Open.
            // Without p_bolThrowException, an error is stored in Excep and false is returned, the
            // same result as ConnectDB returning false, so only Excep tells the two apart.
            this.m_excException = null;
            bool bolResult = false;

            try
            {
                // connect db
                if (this.ConnectDB())
                {
                    this.CloseDB();
                    bolResult = true;
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }
                throw ex;
            }

            return bolResult;
        }
        #endregion

        #region public query
        /// <summary>
        /// provides database query execution
        /// </summary>
        /// <param name="p_strSql"></param>
        public bool ExecuteQuery(string p_strSql)
        {
            // The throwing form, so errors propagate instead of being stored in Excep.
            return this.ExecuteQuery(p_strSql, true);
        }

        /// <summary>
        /// provides database query execution
        /// </summary>
        /// <param name="p_strSql"></param>
        public bool ExecuteQuery(string p_strSql, bool p_bolThrowException)
        {
            // Because ResultSet is cleared first, it stays null when the query fails, or when
            // DBType has no case below, such as ADO.
            this.m_excException = null;
            this.m_objCDataset = null;
            bool booResult = false;

            try
            {
                // ADO, and any other value without a case, falls out of the switch and returns
                // false without connecting.
                switch (this.m_objDBType)
                {
                    case EDBType.ODBC:
                        if (ConnectDB())
                        {
                            booResult = this.ExecuteQueryOdbc(p_strSql);
                        }
                        break;
                    case EDBType.OLEDB:
                        if (ConnectDB())
                        {
                            booResult = this.ExecuteQueryOledb(p_strSql);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // With p_bolThrowException false, the error is kept in Excep and false is
                // returned; the finally block still runs before the method returns.
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                // Runs after the normal return and after the catch has returned or rethrown, so no
                // connection opened by this call is left open between calls.
                this.CloseDB();
            }

            return booResult;
        }

        /// <summary>
        /// provides database query execution
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        public bool ExecuteQuery(SqlCommand p_objSQLCommand)
        {
            return this.ExecuteQuery(p_objSQLCommand, true);
        }

        /// <summary>
        /// provides database query execution
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        public bool ExecuteQuery(SqlCommand p_objSQLCommand, bool p_bolThrowException)
        {
            // ConnectDB has to return true first, so DBType must be OLEDB or ODBC and that
            // connection must open. The command itself then runs on a separate SqlConnection that
            // ExecuteQuerySQL builds from SQLConnectionstring.
            this.m_excException = null;
            this.m_objCDataset = null;
            bool booResult = false;

            try
            {
                if (ConnectDB())
                {
                    booResult = this.ExecuteQuerySQL(p_objSQLCommand);
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                this.CloseDB();
            }

            return booResult;
        }

        /// <summary>
        /// executes the query on an ODBC
        /// </summary>
        /// <param name="p_strSql"></param>
        private bool ExecuteQueryOdbc(string p_strSql)
        {
            // Runs on the connection that ConnectDB opened. Fill adds the rows to a new table in a
            // fresh CDataSet and returns how many rows it added, and that number becomes Rows.
            // SQLString is stored so that Update can later rebuild an adapter from the same
            // SELECT.
            bool booResult = false;
            try
            {
                // execute
                OdbcCommand objOdbcCommand = new OdbcCommand(p_strSql, m_objOdbcConnection);
                OdbcDataAdapter objOdbcDataAdapter = new OdbcDataAdapter(objOdbcCommand);
                CDataSet objCDataset = new CDataSet();
                objCDataset.SQLString = p_strSql;
                m_intRows = objOdbcDataAdapter.Fill(objCDataset);
                // ResultSet is replaced only after Fill succeeds, so a failed Fill leaves it at
                // the null the caller set.
                m_objCDataset = objCDataset;
                booResult = true;
            }
            catch (OdbcException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return booResult;
        }

        /// <summary>
        /// executes the query on an OLEDB
        /// </summary>
        /// <param name="p_strSql"></param>
        private bool ExecuteQueryOledb(string p_strSql)
        {
            // The OLE DB counterpart of ExecuteQueryOdbc, with the same steps.
            bool booResult = false;
            try
            {
                // execute
                OleDbCommand objOleDbCommand = new OleDbCommand(p_strSql, m_objOleDBConnection);
                OleDbDataAdapter objOleDbDataAdapter = new OleDbDataAdapter(objOleDbCommand);
                CDataSet objCDataset = new CDataSet();
                objCDataset.SQLString = p_strSql;
                m_intRows = objOleDbDataAdapter.Fill(objCDataset);
                m_objCDataset = objCDataset;
                booResult = true;
            }
            catch (OleDbException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return booResult;
        }

        /// <summary>
        /// executes the query on an SQL
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        private bool ExecuteQuerySQL(SqlCommand p_objSQLCommand)
        {
            // The caller's SqlCommand gets a new SqlConnection on SQLConnectionstring, which
            // replaces any connection it had; the command still references that connection after
            // this call.
            bool booResult = false;

            try
            {
                // connect
                CDataSet objCDataset;
                SqlDataAdapter objSQLAdapter = new SqlDataAdapter();
                SqlConnection objSQLConnection = new SqlConnection(SQLConnectionstring);
                p_objSQLCommand.Connection = objSQLConnection;

                // set command adapter
                objSQLAdapter.SelectCommand = p_objSQLCommand;

                // fill dataset
                objCDataset = new CDataSet();
                // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                // afterwards, so no Open call is needed here.
                this.m_intRows = objSQLAdapter.Fill(objCDataset);
                this.m_objCDataset = objCDataset;
                booResult = true;
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return booResult;
        }

        #endregion

        #region public non-query
        /// <summary>
        /// executes non queries
        /// </summary>
        /// <param name="p_strSql"></param>
        public bool ExecuteNonQuery(string p_strSql)
        {
            return this.ExecuteNonQuery(p_strSql, true);
        }

        /// <summary>
        /// executes non queries
        /// </summary>
        /// <param name="p_strSql"></param>
        public bool ExecuteNonQuery(string p_strSql, bool p_bolThrowException)
        {
            // Works like ExecuteQuery, but no dataset is built: ResultSet stays null and Rows
            // takes the count that the command reports.
            bool booResult = false;
            this.m_excException = null;
            this.m_objCDataset = null;

            try
            {
                // ADO, and any other type without a case, falls through and returns false.
                switch (this.m_objDBType)
                {
                    case EDBType.ODBC:
                        if (ConnectDB())
                        {
                            booResult = this.ExecuteNonQueryOdbc(p_strSql);
                        }
                        break;
                    case EDBType.OLEDB:
                        if (ConnectDB())
                        {
                            booResult = this.ExecuteNonQueryOledb(p_strSql);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                CloseDB();
            }

            return booResult;
        }

        /// <summary>
        /// executes non queries (SQL)
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        public bool ExecuteNonQuery(SqlCommand p_objSQLCommand)
        {
            return this.ExecuteNonQuery(p_objSQLCommand, true);
        }

        /// <summary>
        /// executes non queries (SQL)
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        public bool ExecuteNonQuery(SqlCommand p_objSQLCommand, bool p_bolThrowException)
        {
            // ConnectDB must succeed on the ODBC or OLE DB connection before the SqlCommand runs
            // on its own SqlConnection; CloseDB in the finally block closes only the ODBC or OLE
            // DB connection.
            this.m_objCDataset = null;

            bool booResult = false;
            this.m_excException = null;

            try
            {
                if (ConnectDB())
                {
                    booResult = this.ExecuteNonQuerySQL(p_objSQLCommand);
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                CloseDB();
            }

            return booResult;
        }

        /// <summary>
        /// executes a non query on an ODBC
        /// </summary>
        /// <param name="p_strSql"></param>
        private bool ExecuteNonQueryOdbc(string p_strSql)
        {
            // ExecuteNonQuery returns the number of rows affected by INSERT, UPDATE or DELETE and
            // -1 for other statements; that value becomes Rows.
            bool booResult = false;
            try
            {
                // execute
                OdbcCommand objOdbcCommand = new OdbcCommand(p_strSql, m_objOdbcConnection);
                m_intRows = objOdbcCommand.ExecuteNonQuery();
                booResult = true;

            }
            catch (OdbcException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return booResult;
        }

        /// <summary>
        /// executes a non query on an OLEDB
        /// </summary>
        /// <param name="p_strSql"></param>
        private bool ExecuteNonQueryOledb(string p_strSql)
        {
            // The OLE DB counterpart of ExecuteNonQueryOdbc.
            bool booResult = false;
            try
            {
                // execute
                OleDbCommand objOleDbCommand = new OleDbCommand(p_strSql, m_objOleDBConnection);
                m_intRows = objOleDbCommand.ExecuteNonQuery();
                booResult = true;

            }
            catch (OleDbException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return booResult;
        }

        /// <summary>
        /// executes a non query (SQL)
        /// </summary>
        /// <param name="p_objSQLCommand"></param>
        private bool ExecuteNonQuerySQL(SqlCommand p_objSQLCommand)
        {
            // Unlike Fill, ExecuteNonQuery needs an open connection, so the new SqlConnection is
            // opened here and closed in the finally block.
            bool booResult = false;

            try
            {
                // connect
                SqlConnection objSQLConnection = new SqlConnection(SQLConnectionstring);
                p_objSQLCommand.Connection = objSQLConnection;

                // open connection if needed
                if (p_objSQLCommand.Connection.State == ConnectionState.Closed)
                {
                    p_objSQLCommand.Connection.Open();
                }

                // execute
                this.m_intRows = p_objSQLCommand.ExecuteNonQuery();
                booResult = true;
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // close connection, also when the command throws
                if (p_objSQLCommand.Connection != null)
                    p_objSQLCommand.Connection.Close();
            }

            return booResult;
        }

        #endregion

        #region public update
        /// <summary>
        /// provides dataset-to-db updates
        /// </summary>
        public bool Update(DataSet p_objDataset)
        {
            return this.Update(p_objDataset, true);
        }

        /// <summary>
        /// provides dataset-to-db updates
        /// </summary>
        public bool Update(DataSet p_objDataset, bool p_bolThrowException)
        {
            // A caller that took p_objDataset from ResultSet must keep its own reference, because
            // this clears ResultSet.
            this.m_objCDataset = null;
            this.m_excException = null;

            CDataSet objCDataset = null;

            try
            {
                // type validation
                if (typeof(CDataSet) != p_objDataset.GetType())
                {
                    // The check compares the exact runtime type, so a plain DataSet or a class
                    // derived from CDataSet returns false without an exception, and the finally
                    // block still runs CloseDB. A null dataset throws from GetType and is handled
                    // by the catch like any other error.
                    return false;
                }
                else
                {
                    objCDataset = (CDataSet)p_objDataset;
                }

                // Success returns from inside the switch; ADO, or a ConnectDB that returns false,
                // reaches the final return false.
                switch (m_objDBType)
                {
                    case EDBType.ODBC:
                        if (this.ConnectDB())
                        {
                            bool bolResult = this.UpdateOdbc(objCDataset);
                            return bolResult;
                        }
                        break;
                    case EDBType.OLEDB:
                        if (this.ConnectDB())
                        {
                            bool bolResult = this.UpdateOledb(objCDataset);
                            return bolResult;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                // Closes the connection on every path, also after an exception.
                this.CloseDB();
            }
            return false;
        }

        /// <summary>
        /// provides dataset-to-db updates on Odbc
        /// </summary>
        private bool UpdateOdbc(CDataSet p_objCDataset)
        {
            // The command builder derives INSERT, UPDATE and DELETE statements from the SELECT in
            // SQLString, so that SELECT has to return a primary key or unique column of a single
            // table. OverwriteChanges puts only the primary key in the WHERE clause, and
            // SetAllValues false makes UPDATE set only changed columns. AcceptChangesDuringUpdate
            // marks written rows as unchanged, so a second Update does not send them again.
            try
            {
                // execute
                OdbcCommand objOdbcCommand = new OdbcCommand(p_objCDataset.SQLString, m_objOdbcConnection);
                OdbcDataAdapter objOdbcDataAdapter = new OdbcDataAdapter(objOdbcCommand);
                OdbcCommandBuilder objOdbcCommandBuilder = new OdbcCommandBuilder(objOdbcDataAdapter);
                objOdbcCommandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
                objOdbcCommandBuilder.SetAllValues = false;
                objOdbcDataAdapter.AcceptChangesDuringUpdate = true;
                // Only a dataset with no table yet is filled first; one from ExecuteQuery already
                // holds its rows and the caller's edits, which a second Fill would duplicate or
                // overwrite.
                if (p_objCDataset.Tables.Count == 0)
                    objOdbcDataAdapter.Fill(p_objCDataset);
                // Update returns the number of rows it wrote, and that number becomes Rows; a
                // dataset without changes gives 0.
                m_intRows = objOdbcDataAdapter.Update(p_objCDataset);
                return true;
            }
            catch (OdbcException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// provides dataset-to-db updates on Oledb
        /// </summary>
        private bool UpdateOledb(CDataSet p_objCDataset)
        {
            // The OLE DB counterpart of UpdateOdbc, with the same builder settings and the same
            // fill-only-when-empty rule.
            try
            {
                // execute													
                OleDbCommand objOleDbCommand = new OleDbCommand(p_objCDataset.SQLString, m_objOleDBConnection);
                OleDbDataAdapter objOleDbDataAdapter = new OleDbDataAdapter(objOleDbCommand);
                OleDbCommandBuilder objOleDbCommandBuilder = new OleDbCommandBuilder(objOleDbDataAdapter);
                objOleDbCommandBuilder.ConflictOption = ConflictOption.OverwriteChanges;
                objOleDbCommandBuilder.SetAllValues = false;
                objOleDbDataAdapter.AcceptChangesDuringUpdate = true;
                if (p_objCDataset.Tables.Count == 0)
                    objOleDbDataAdapter.Fill(p_objCDataset);
                m_intRows = objOleDbDataAdapter.Update(p_objCDataset);
                return true;
            }
            catch (OleDbException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region public transaction
        /// <summary>
        /// start transactions with ArrayList of sql strings
        /// </summary>
        /// <param name="p_arrSql"></param>
        public bool Transaction(ArrayList p_arrSql)
        {
            return this.Transaction(p_arrSql, true);
        }

        /// <summary>
        /// start transactions with ArrayList of sql strings
        /// </summary>
        /// <param name="p_arrSql"></param>
        public bool Transaction(ArrayList p_arrSql, bool p_bolThrowException)
        {
            this.m_excException = null;
            this.m_objCDataset = null;

            // An empty list counts as success. The method returns before the try, so CloseDB is
            // not called, and none is needed because nothing was opened.
            if (p_arrSql.Count < 1)
            {
                return true;
            }

            try
            {
                // Each per-type method runs every statement inside one transaction on the
                // connection that ConnectDB opened; ADO falls through to false.
                switch (m_objDBType)
                {
                    case EDBType.ODBC:
                        if (this.ConnectDB())
                        {
                            bool bolResult = this.TransactionOdbc(p_arrSql);
                            return bolResult;
                        }
                        break;
                    case EDBType.OLEDB:
                        if (this.ConnectDB())
                        {
                            bool bolResult = this.TransactionOledb(p_arrSql);
                            return bolResult;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return false;
                }

                throw ex;
            }
            finally
            {
                // Closes the connection on every path, also after an exception.
                this.CloseDB();
            }

            return false;
        }

        /// <summary>
        /// start transactions with ArrayList of sql strings (for ODBC)
        /// </summary>
        /// <param name="p_arrSql"></param>
        private bool TransactionOdbc(ArrayList p_arrSql)
        {
            // new transaction
            OdbcTransaction objTransaction = null;

            // All statements run through one command object under one ReadCommitted transaction,
            // and Commit happens only after the last one succeeds. The first failure rolls back
            // every earlier statement and rethrows the error to Transaction. For example, with {A,
            // B, C}, if B fails, A is rolled back and C never runs. Rows is not changed here.
            try
            {
                OdbcCommand objOdbcCommand;
                // Each item is cast to String, and a non-string item throws InvalidCastException.
                // The first item is read before the transaction begins, so a failure here leaves
                // objTransaction null with nothing to roll back.
                string strSql = (String)p_arrSql[0];
                objOdbcCommand = new OdbcCommand(strSql, m_objOdbcConnection);

                // start transaction
                objTransaction = m_objOdbcConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                // The command is enlisted before it executes anything; reusing the same command
                // keeps that enlistment for every later statement.
                objOdbcCommand.Transaction = objTransaction;
                objOdbcCommand.ExecuteNonQuery();

                // execute commands
                for (Int16 i = 1; i < p_arrSql.Count; i++)
                {
                    objOdbcCommand.CommandText = (String)p_arrSql[i];
                    objOdbcCommand.ExecuteNonQuery();
                }

                // transaction commit               	
                objTransaction.Commit();
                return true;
            }
            catch (OdbcException ex)
            {
                // transaction rollback
                if (objTransaction != null)
                {
                    // Rollback undoes every statement run since BeginTransaction; it is skipped
                    // when the transaction was never started.
                    objTransaction.Rollback();
                }

                throw ex;
            }
            catch (Exception ex)
            {
                // transaction rollback
                if (objTransaction != null)
                {
                    objTransaction.Rollback();
                }

                throw ex;
            }
        }

        /// <summary>
        /// start transactions with ArrayList of sql strings (for OLEDB)
        /// </summary>
        /// <param name="p_arrSql"></param>
        private bool TransactionOledb(ArrayList p_arrSql)
        {
            // new transaction
            OleDbTransaction objTransaction = null;

            // The OLE DB counterpart of TransactionOdbc, in the same order: command, transaction,
            // first statement, remaining statements, then commit or rollback.
            try
            {
                OleDbCommand objOleDbCommand;
                string strSql = (String)p_arrSql[0];
                objOleDbCommand = new OleDbCommand(strSql, m_objOleDBConnection);

                // start transaction
                objTransaction = m_objOleDBConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                objOleDbCommand.Transaction = objTransaction;
                objOleDbCommand.ExecuteNonQuery();

                // execute commands
                for (Int16 i = 1; i < p_arrSql.Count; i++)
                {
                    objOleDbCommand.CommandText = (String)p_arrSql[i];
                    objOleDbCommand.ExecuteNonQuery();
                }

                // transaction commit               	
                objTransaction.Commit();
                return true;
            }
            catch (OleDbException ex)
            {
                // transaction rollback
                if (objTransaction != null)
                {
                    objTransaction.Rollback();
                }

                throw ex;
            }
            catch (Exception ex)
            {
                // transaction rollback
                if (objTransaction != null)
                {
                    objTransaction.Rollback();
                }

                throw ex;
            }
        }

		#endregion
		 
		#region public format mthods
        /// <summary>
        /// formats db value for query statements
        /// </summary>
        /// <param name="p_objValue"></param>
        public string FormatDBValue(object p_objValue)
        {
            return this.FormatDBValue(p_objValue, true);
        }

        /// <summary>
        /// formats db value for query statements
        /// </summary>
        /// <param name="p_objValue"></param>
        public string FormatDBValue(object p_objValue, bool p_bolThrowException)
        {
            // Builds SQL literal text chosen by the exact runtime type name. A type that is not
            // listed, such as Single, Byte or Char, gives an empty string instead of an error.
            String strColumValue;

            try
            {
                strColumValue = "";
                Type objType = p_objValue.GetType();
                string strType = objType.FullName;
                switch (strType.ToLower())
                {
                    case "system.string":
                        // Single quotes are doubled and the text is wrapped in quotes, so O'Neil
                        // becomes 'O''Neil'.
                        strColumValue = "'" + ((String)p_objValue).Replace("'", "''") + "'";
                        break;
                    // The integer, decimal and double cases share one rule: Convert.ToString uses
                    // the current culture, and replacing ',' with '.' turns a comma decimal
                    // separator into a dot, so 1,5 becomes 1.5.
                    case "system.int16":
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = strColumValue.Replace(",", ".");
                        break;
                    case "system.int32":
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = strColumValue.Replace(",", ".");
                        break;
                    case "system.int64":
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = strColumValue.Replace(",", ".");
                        break;
                    case "system.decimal":
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = strColumValue.Replace(",", ".");
                        break;
                    case "system.double":
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = strColumValue.Replace(",", ".");
                        break;
                    case "system.datetime":
                        // The date text comes from the current culture and is wrapped in
                        // CONVERT(datetime, '...'), so the server has to read that culture's date
                        // format.
                        strColumValue = Convert.ToString(p_objValue);
                        strColumValue = "CONVERT(datetime, '" + strColumValue + "')";
                        break;
                    case "system.dbnull":
                        strColumValue = "NULL";
                        break;
                    case "system.boolean":
                        strColumValue = (bool)p_objValue ? "1" : "0";
                        break;
                    case "system.guid":
                        // Guid text is wrapped in quotes like a string; its hex digits and dashes
                        // contain no quote that would need doubling.
                        strColumValue = "'" + p_objValue.ToString() + "'";
                        break;
                }
            }
            catch (Exception ex)
            {
                // With p_bolThrowException false, the error is kept in Excep and an empty string
                // is returned, the same result as for an unsupported type.
                if (!p_bolThrowException)
                {
                    this.m_excException = ex;
                    return string.Empty;
                }

                throw ex;
            }

            return strColumValue;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// This is an explicit interface implementation, so it is reached only through an
        /// IDisposable reference, such as a using block. It closes the connection for the current
        /// DBType and then disposes both connection objects. The fields still reference the
        /// disposed objects afterwards, and ConnectDB would reuse them because it checks only for
        /// null.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                this.CloseDB();

                if (this.m_objOdbcConnection != null)
                {
                    this.m_objOdbcConnection.Dispose();
                }

                if (this.m_objOleDBConnection != null)
                {
                    this.m_objOleDBConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
