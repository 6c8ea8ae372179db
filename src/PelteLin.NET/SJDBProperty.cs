using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;

using log4net;

namespace PelteLin.NET
{
    /// <summary>
    /// MS SQL Server DB specific property collection
    /// </summary>
    [Serializable()]
    public class SJDBProperty
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private void InitBlock()
        {
        }

        private string sCurrentUser = "";
        private bool bCheckConflicts = false;
        private bool bOpen = false;
        private SJQueries queries = null;
        private int mode = 1;

        /// <summary>
        /// property Databasename: name of db (name)
        /// </summary>
        private string sDBName;
        public virtual System.String Databasename
        {
            get { return sDBName; }
        }

        /// <summary>
        /// property: connection string
        /// </summary>
        private string sConnectionString;
        public virtual System.String ConnectionString
        {
            get { return sConnectionString; }
            set { sConnectionString = value; }
        }

        /// <summary>
        /// get an SJQuery object for some SQL queries
        /// </summary>
        public virtual SJQuery SJQuery
        {
            get
            {
                // All access to the transactional query and the query pool is serialized on this
                // instance, so a transaction started on one thread is also handed to callers on
                // other threads until it ends.
                lock (this)
                {
                    // While a transaction is open every caller gets the same query object, so all
                    // statements run inside that transaction instead of on a separate pooled
                    // query.
                    if (inTransactionMode)
                    {
                        log.Debug("Providing transactional query(" + Convert.ToString(qryTA.Index) + ")");
                        return qryTA;
                    }
                    // May return null; callers such as existsRecord and execQuery dereference the
                    // result without checking.
                    SJQuery Q = queries.SJQuery;
                    if (Q == null)
                    {
                        SJDBProperty.log.Warn(" SJDBProperty.getSJQuery returning null!");
                    }
                    return Q;
                }
            }
        }
        /// <summary>
        /// property sCurrentUser:current user
        /// </summary>
        public virtual System.String CurrentUser
        {
            get { return sCurrentUser; }
            set { sCurrentUser = value; }
        }

        /// <summary>
        /// readOnly property indicating, 
        /// if connection ist is established
        /// </summary>
        public virtual bool Open
        {
            get { return bOpen; }            
        }
        public bool inTransactionMode = false;
        private SJQuery qryTA = null;

        /// <summary>
        /// Constructor of SJDBProperty
        /// </summary>
        /// <param name="databaseName">database name for this connection</param>
        /// <param name="connectionString">connection string for this database</param> 
        public SJDBProperty(string databaseName, string connectionString)
        {
            InitBlock();
            if (log.IsDebugEnabled)
            {
                log.Debug("SJDBProperty is instantiated for database '" + databaseName + "'");
            }
            sConnectionString = connectionString;
            sDBName = databaseName;
        }

        /// <summary>
        /// supports garbage collector 
        /// </summary>
        ~SJDBProperty()
        {
            try
            {
                close();
            }
            catch (Exception e)
            {
                log.Error("  error at SJDBProperty finalizing...", e);
            }
        }

        /// <summary>
        /// opens the connection
        /// </summary>
        /// <param name="theUser">user name to log in</param>
        /// <param name="thePassword">password to log in</param>
        public virtual bool open(string theUser, string thePassword)
        {
            return _open(theUser, thePassword, false);
        }

        /// <summary>
        /// opens the connection
        /// </summary>
        /// <param name="theUser">user name to log in</param>
        /// <param name="thePassword">password to log in</param>
        /// <param name="throwException">Throw exception for error handling</param>
        public virtual bool open(string theUser, string thePassword, bool throwException)
        {
            return _open(theUser, thePassword, throwException);
        }

        /// <summary>
        /// opens the connection
        /// </summary>
        /// <param name="theUser">user name to log in</param>
        /// <param name="thePassword">password to log in</param>
        /// <param name="throwException">Throw exception for error handling</param>
        public virtual bool _open(string theUser, string thePassword, bool throwException)
        {
            bool bRet = false;
            if (log.IsDebugEnabled)
            {
                log.Debug("called SJDBProperty.open('" + theUser + "','***') ...");
            }
            string sConnectionStringBefore = sConnectionString;
            try
            {
                // The credentials are stored before the connection is tested, so they stay set
                // even when the test fails.
                sUsername = theUser;
                sPassword = thePassword;

                // look if username is missing in connnection string
                string sUser = SWUtil.extractParamValue(sConnectionString, "user id");
                if (sUser.Trim().Equals(""))
                {
                    log.Debug(" no 'user id' in connection string. Using user '" + theUser + "'...");
                    // Adds a separator so the new key is not glued onto the last existing pair,
                    // e.g. "Data Source=x" becomes "Data Source=x;User ID=u".
                    if (!sConnectionString.EndsWith(";"))
                        sConnectionString += ";";
                    sConnectionString += new SqlConnectionStringBuilder() { UserID = theUser }.ConnectionString;
                }
                else
                {
                    log.Debug("  found and use 'user id' in connection string...");
                }

                string sPass = SWUtil.extractParamValue(sConnectionString, "Password");
                if (sPass.Trim().Equals(""))
                {
                    log.Debug(" no 'Password' in connection string. Using password from open...");
                    if (!sConnectionString.EndsWith(";"))
                        sConnectionString += ";";
                    sConnectionString += new SqlConnectionStringBuilder() { Password = thePassword }.ConnectionString;
                }
                else
                {
                    log.Debug("  found and use 'Password' in connection string...");
                }
                
                log.Debug("Test of connection...");

                // A throwaway connection proves the login works; it is closed right away and no
                // connection stays open on this object.
                SqlConnection testConn = new SqlConnection(ConnectionString);
                testConn.Open();
                log.Debug("  Connection successfully opened.");
                testConn.Close();

                bRet = true;

                // Open and the query pool are set only after the test connection succeeds, so a
                // failed open leaves the previous state in place.
                bOpen = true;
                if (log.IsDebugEnabled)
                {
                    log.Debug(" successfully opened.");
                }

                // get new queries object
                queries = new SJQueries(this);
            }
            catch (Exception e)
            {
                // A failed open takes back the login it added to the connection string, so the next
                // open adds its own.
                sConnectionString = sConnectionStringBefore;

                // With throwException the caller handles the error and nothing is logged here;
                // otherwise the error is logged and false is returned.
                if (throwException)
                {
                    // Rethrowing the caught variable resets the stack trace to this line.
                    throw e;
                }

                log.Error(" open failed!", e);
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("leaving SJDBProperty.open() with result " + bRet);
            }
            return bRet;
        }

        /// <summary>
        /// close the connection 
        /// </summary>
        public virtual void close()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty: closing...");
            }
            // Only clears the flag; the query pool and any open transaction are left untouched.
            bOpen = false;
        }

        /// <summary>
        /// get SQL formatted timestamp string
        /// </summary>
        /// <param name="dt">timestamp to be converted</param>
        /// <returns>string with SQL timestamp</returns>
        public virtual string getSQLTimestamp(DateTime dt)
        {
            string sRet = SWUtil.getDateTimeToMSSQLStr(dt);
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty.getSQLTimestamp returning '" + sRet + "'");
            }
            return sRet;
        }

        /// <summary>
        /// get SQL formatted date string
        /// </summary>
        /// <param name="dt">date to be converted</param>
        /// <returns>string with SQL date</returns>
        public virtual string getSQLDate(DateTime dt)
        {
            string sRet = SWUtil.getDateToMSSQLStr(dt);
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty.getSQLDate returning '" + sRet + "'");
            }
            return sRet;
        }

        /// <summary>
        /// get SQL formatted integer(yes=1/no=0) string
        /// </summary>
        /// <param name="b">Boolean to be converted</param>
        /// <returns>string with SQL boolean as integer</returns>
        public virtual string getSQLBoolean(bool b)
        {
            string sRet;
            if (b)
            {
                sRet = "1";
            }
            else
            {
                sRet = "0";
            }
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty.getSQLBoolean returning '" + sRet + "'");
            }
            return sRet;
        }

        /// <summary>
        /// get SQL formatted float string
        /// </summary>
        /// <param name="f">float to be converted</param>
        /// <returns>string with SQL float</returns>
        public virtual string getSQLFloat(float f)
        {
            // The invariant culture keeps the decimal separator a point, as SQL needs it.
            string sRet = f.ToString(CultureInfo.InvariantCulture);
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty.getSQLFloat returning '" + sRet + "'");
            }
            return sRet;
        }

        /// <summary>
        /// get SQL formatted double string
        /// </summary>
        /// <param name="d">double to be converted</param>
        /// <returns>string with SQL double</returns>
        public virtual string getSQLDouble(double d)
        {
            string sRet = d.ToString();
            // Under a culture such as de-DE, 1.5 formats as "1,5", which SQL would read as two
            // values; the replace turns it into "1.5".
            sRet = sRet.Replace(",", "."); // must change decimal seperator to . !
            if (log.IsDebugEnabled)
            {
                log.Debug(" SJDBProperty.getSQLDouble returning '" + sRet + "'");
            }
            return sRet;
        }

        // current username
        private string sUsername;

        // current password
        private string sPassword;

        /// <summary>
        /// check if a record given by a SQL string exists
        /// </summary>
        /// <param name="sSQL">SQL selection string</param>
        public virtual bool existsRecord(string sSQL)
        {
            bool bRet;
            if (log.IsDebugEnabled)
            {
                log.Debug("called SJDBProperty.existsRecord('" + sSQL + "')...");
            }
            bRet = false;
            
            SJQuery q = this.SJQuery;
            try
            {
                q.SQL = sSQL;
                q.open();
                // True as soon as one row is returned; the remaining rows are never read.
                bRet = q.ResultSet.Read();
            }
            catch (Exception e)
            {
                log.Error("existsRecord(" + sSQL + ") failed.", e);
                // The query is closed and released on both the error and the success path so it
                // returns to the pool before the exception propagates.
                q.close();
                q.setFree();
                throw e;
            }

            q.close();
            q.setFree();

            if (log.IsDebugEnabled)
            {
                log.Debug("leaving SJDBProperty.existsRecord returning " + bRet);
            }
            return bRet;
        }

        /// <summary>
        /// execute an SQL statement
        /// </summary>
        /// <param name="sSQL">SQL string to be done</param>
        public virtual bool execQuery(string sSQL)
        {
            // -1 is passed as the command timeout for the default case.
            return execQuery(sSQL, -1);
        }

        /// <summary>
        /// execute an SQL statement
        /// </summary>
        /// <param name="sSQL">SQL string to be done</param>
        public virtual bool execQuery(string sSQL, int commandTimeOutInSeconds)
        {
            bool bRet;
            if (log.IsDebugEnabled)
            {
                log.Debug("called SJDBProperty.execQuery('" + sSQL + "')...");
            }
            SJQuery q = this.SJQuery;
            try
            {
                q.SQL = sSQL;
                q.execSQL(commandTimeOutInSeconds);
                // Returns true or throws; false is never returned.
                bRet = true;
            }
            catch (Exception e)
            {
                log.Error("execQuery(" + sSQL + ") failed.", e);
                q.close();
                q.setFree();
                throw e;
            }
            
            q.close();
            q.setFree();
            if (log.IsDebugEnabled)
            {
                log.Debug("leaving SJDBProperty.execQuery returning " + bRet);
            }
            return bRet;
        }

        ////////////////////////////////////////////////////////////////////
        // some convenient methods to fetch values from the database
        // returning the first row of the query
        ////////////////////////////////////////////////////////////////////

        public int getInt(string sql, string field)
        {
            int value = 0;

            SJQuery q = this.SJQuery;
            try
            {
                q.SQL = sql;
                q.open();
                if (q.ResultSet.Read())
                {
                    // Only the first row is read. With no rows the result is 0. A DBNull value
                    // makes Convert.ToInt32 throw.
                    value = Convert.ToInt32(q.ResultSet[field]);
                }
                q.close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Release in finally, but close only on success; on an exception the query is
                // released without being closed.
                q.setFree();
            }
            return value;
        }
        /// <summary>
        /// Any failure, including bad SQL or a missing column, yields defaultValue. A query with no
        /// rows still yields 0, not defaultValue.
        /// </summary>
        public int getInt(string sql, string field, int defaultValue)
        {
            try
            {
                return getInt(sql, field);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        public string getStr(string sql, string field)
        {
            // With no rows the result is the empty string. DBNull also converts to the empty
            // string.
            string value = "";

            SJQuery q = this.SJQuery;
            try
            {
                q.SQL = sql;
                q.open();
                if (q.ResultSet.Read())
                {
                    value = Convert.ToString(q.ResultSet[field]);
                }
                q.close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                q.setFree();
            }
            return value;
        }
        public DateTime getDate(string sql, string field)
        {
            DateTime value = DateTime.MinValue;

            // The value is converted to text and parsed back, both with German date rules, e.g.
            // "31.12.2020 13:45:00".
            IFormatProvider culture = new CultureInfo("de-DE", true);
            string res;

            SJQuery q = this.SJQuery;
            try
            {
                q.SQL = sql;
                q.open();
                if (q.ResultSet.Read())
                {
                    res = Convert.ToString(q.ResultSet[field], culture);
                    // DBNull gives an empty string and maps to DateTime.MinValue, the same value
                    // returned when there are no rows.
                    if (string.IsNullOrEmpty(res))
                    {
                        value = DateTime.MinValue;
                    }
                    else
                    {
                        value = DateTime.Parse(res, culture, DateTimeStyles.NoCurrentDateDefault);
                    }
                }
                q.close();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                q.setFree();
            }
            return value;
        }
        public string addInsertStmtIDphrase()
        {
            string s = ";SELECT @@IDENTITY AS id";
            return s;
        }

        ////////////////////////////////////////////////////
        // transaction handling:
        // startTransaction, commit, rollback
        ////////////////////////////////////////////////////

        /// <summary>
        /// starts a transaction
        /// </summary>
        /// <returns>true, if a transaction could be started</returns>
        public bool startTransaction()
        {
            bool bOk = true;
            // Transactions do not nest; a second start returns false and leaves the current
            // transaction running.
            if (inTransactionMode)
            {
                SJDBProperty.log.Warn("Already in Transaction Mode!");
                bOk = false;
            }
            else
            {
                // The query is taken before inTransactionMode is set, so it comes from the pool
                // and not from the SJQuery shortcut.
                qryTA = this.SJQuery;
                qryTA.startTA();
                inTransactionMode = true;
            }
            return bOk;
        }

        /// <summary>
        /// commit the previously started transaction
        /// </summary>
        /// <returns>true, if the transaction could be committed</returns>
        public bool commit()
        {
            bool bRet = false;
            try
            {
                if (inTransactionMode)
                {
                    SJDBProperty.log.Debug("Committing transaction...");
                    qryTA.commitTA();
                    qryTA.setFree();
                    inTransactionMode = false;
                    bRet = true;
                }
                else
                {
                    SJDBProperty.log.Warn("Not in Transaction Mode, cannot commit.");
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                SJDBProperty.log.Error("Error at commiting transaction.", e);
                rollback();
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// performes a rollback, if a query could not be performed adequately
        /// </summary>
        /// <returns>true, if the performed rollback was successfull</returns>
        public bool rollback()
        {
            bool bRet = false;
            try
            {
                if (inTransactionMode)
                {
                    SJDBProperty.log.Debug("Rollback of transaction...");
                    qryTA.rollbackTA();
                    qryTA.setFree();
                    inTransactionMode = false;
                    bRet = true;
                }
                else
                {
                    SJDBProperty.log.Warn("Not in Transaction Mode, cannot rollback.");
                    bRet = false;
                }
            }
            catch (Exception e)
            {
                SJDBProperty.log.Error("Error at Rollback of transaction.", e);
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// getBLOBinFile
        /// </summary>
        public bool getBLOBinFile(string sql, string blobfield, string targetfile)
        {
            bool bRet = false;
           
            try {
               
                log.Debug("getting BLOB in file " + targetfile);

                // Uses its own connection string instead of the query pool, so it runs outside any
                // open transaction. The adapter opens and closes the connection inside Fill.
                SqlConnection conn = new SqlConnection(this.ConnectionString);
                // Using the SqlDataAdapter and the CommandBuilder  
                SqlDataAdapter da = new SqlDataAdapter(sql, conn);
                SqlCommandBuilder cb = new SqlCommandBuilder(da);
                DataSet ds = new DataSet("MyBLOBs");

                byte[] MyBLOB = new byte[0];
                int BufferSize = 0; //size of the data stream in bytes
                da.Fill(ds, "MyBLOBs");

                // The table is filled as "MyBLOBs" and looked up as "MyBLOBS"; the lookup works
                // because DataSet table names match without regard to case when only one table
                // fits.
                if (ds.Tables["MyBLOBS"].Rows.Count > 0)
                {
                    // Only the first row is written. A DBNull in the field fails the cast and is
                    // logged as an error with a false result.
                    DataRow row = ds.Tables["MyBLOBS"].Rows[0];
                    //Read the byte array from field doc from SQL  Server storing in blob of type image

                    MyBLOB = (byte[])row[blobfield];
                    //get the size of the BLOB
                    BufferSize = MyBLOB.Length;
                    //open FileStream with write mode with the filename read from SQL Server database
                    FileStream fs = new FileStream(targetfile, FileMode.Create, FileAccess.Write);
                    //write the BLOB from the dataset to the local disk
                    fs.Write(MyBLOB, 0, BufferSize);
                    //close the FileStream
                    fs.Close();
                    // Any existing target file is overwritten, since FileMode.Create truncates it.
                    bRet = true;
                }
                else {
                    log.Error(" query returns no dataset");
                }
            }
            catch (Exception e) {
                log.Error("Error getting BLOB in file",e);
            }
            return bRet;
        }  
 
    }//end of class
}//end of namespace
