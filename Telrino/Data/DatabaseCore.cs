/*
 * Runs SQL Server stored procedures and raw SQL for derived data classes, logging failures and, on
 * request, rethrowing them as DatabaseException. Most calls open and close their own connection.
 * BeginTransaction instead opens one connection held in currentTransaction until Commit or a full
 * Rollback, and only ExecuteCmdAndReturnParameter and the ExecuteCmd overloads that take a
 * procedure name run on it. Reads may be cached through MethodCache in the ASP.NET cache, keyed by
 * CacheKey, the procedure name and the parameter values as strings. DataSets from
 * ExecuteAndReturnDataSet and ExecuteCmdAndReturnDataSet have their DateTimeOffset columns shifted
 * to the zone GetEffectiveTimeZone finds for Username and then turned into DateTime columns.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Telrino.Classes;
using Telrino.Classes.Logger;
using System.Collections.Generic;
using System.Collections.Specialized;

using classes = Telrino.Classes.Logger;

namespace Telrino.Data {
    /// <summary>
    /// Class that is used to hold database connections.
    /// NOTE: This class is generally NOT THREADSAFE!
    /// </summary>
    public abstract partial class DatabaseCore {
        /// <summary>
        /// Leaves the connection string empty and Username, CacheKey and the cache null. Username
        /// has a public setter, and RawUsername throws a NullReferenceException until it is set.
        /// </summary>
        protected DatabaseCore() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connectionString">SQL Server connection string.</param>
        /// <param name="context">HttpContext of the current request (if applicable).</param>
        /// <param name="cacheKey">Unique key for separating cache objects</param>
        public DatabaseCore(string connectionString, HttpContext context = null, string cacheKey = null) {
            // The process account is the fallback name whenever no request user is available,
            // including when reading the context fails below.
            this.Username = Environment.UserName;
            // Instances built without a cacheKey on the same machine get the same CacheKey, so
            // their MethodCache entries share that part of the key.
            this.CacheKey = (String.IsNullOrEmpty(cacheKey)) ? Environment.MachineName : cacheKey;
            _connectionString = connectionString;
            // Any exception from reading the context is swallowed, leaving _cache null and
            // Username as the process account; a null Cache turns off caching in
            // GetEffectiveTimeZone.
            try {
                if (context != null) {
                    if (context.Cache != null) {
                        _cache = context.Cache;
                    }

                    if (context.User != null && context.User.Identity != null) {
                        this.Username = context.User.Identity.Name;
                    }
                }
            }
            catch {
                // Do nothing, but don't throw either.
            }
        }

        /// <summary>
        /// When set, ThrowAndLogException writes errors through this logger; when null, it writes
        /// only to the event log.
        /// </summary>
        internal Telrino.Classes.Logger.TelrinoLog Logger { get; set; }

        /// <summary>
        /// Gets the raw username, which doesn't have the domain at the beginning.
        /// </summary>
        internal string RawUsername {
            get {
                int index = this.Username.IndexOf("\\");
                if (index > 0) {
                    return this.Username.Substring(index + 1);
                }
                return this.Username;
            }
        }

        /// <summary>
        /// The username of the person who is currently logged in.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Opens a connection owned by the new transaction, held only through currentTransaction
        /// until Commit or a full Rollback closes it. A leftover transaction whose Connection is
        /// null has already completed, so it is disposed and replaced; one that is still live makes
        /// this throw.
        /// </summary>
        public void BeginTransaction() {
            if (currentTransaction != null) {
                if (currentTransaction.Connection == null) {
                    //if there a transaction but there is no connection, then dispose of the transaction
                    currentTransaction.Dispose();
                }
                else {
                    throw new InvalidOperationException(
                        "Current transaction must be committed or rolled back before starting a new transaction");
                }
            }
            var connection = new SqlConnection(this.ConnectionString);
            connection.Open();
            currentTransaction = connection.BeginTransaction();
        }

        /// <summary>
        /// Needs a prior BeginTransaction; with no current transaction this throws a
        /// NullReferenceException. Rollback(savepointName) returns to the point saved here.
        /// </summary>
        public void CreateSavepoint(string savepointName) {
            currentTransaction.Save(savepointName);
        }

        /// <summary>
        /// Does nothing without a current transaction. The transaction and its connection are
        /// copied to locals first, because the Rollback called on a commit failure sets the field
        /// to null while the finally still has to close and dispose them.
        /// </summary>
        public void Commit() {
            if (currentTransaction != null) {
                SqlTransaction transaction = currentTransaction;
                // Read before Commit, since SqlTransaction.Connection returns null once the
                // transaction has completed.
                SqlConnection connection = currentTransaction.Connection;
                try {
                    currentTransaction.Commit();
                }
                catch (Exception ex) {
                    // With throwException set, ThrowAndLogException calls Rollback, which finds
                    // the transaction still set because the finally below has not run yet, and
                    // clears it.
                    this.ThrowAndLogException(ex, true, sqlCommand: null);
                }
                finally {
                    // Runs on success and failure alike, so the connection and transaction are
                    // released and a new BeginTransaction can follow.
                    if (connection != null) {
                        connection.Close();
                        connection.Dispose();
                    }
                    transaction.Dispose();
                    currentTransaction = null;
                }
                
            }
        }

        public void Rollback() {
            // Rolls back the whole transaction and closes its connection; does nothing when no
            // transaction is open.
            this.Rollback(null);
        }

        public void Rollback(string savepointName) {
            if (currentTransaction != null) {
                SqlTransaction transaction = currentTransaction;
                // Read before rolling back, since SqlTransaction.Connection returns null once the
                // transaction has completed.
                SqlConnection connection = currentTransaction.Connection;
                try {
                    // A null or empty name rolls back the whole transaction, which the finally
                    // below then closes with its connection; a rollback to a savepoint keeps it open.
                    if (!string.IsNullOrEmpty(savepointName)) {
                        currentTransaction.Rollback(savepointName);
                    }
                    else {
                        // Cleared first, so the Rollback that ThrowAndLogException calls after a
                        // failure here does not try this transaction again.
                        currentTransaction = null;
                        transaction.Rollback();
                    }
                }
                catch (Exception ex) {
                    this.ThrowAndLogException(ex, true, sqlCommand: null);
                }
                finally {
                    // Cleanup is skipped after a savepoint rollback. If that rollback fails, the
                    // Rollback inside ThrowAndLogException has already ended the whole transaction
                    // and released the connection, so nothing is left for this branch to do.
                    if (string.IsNullOrEmpty(savepointName)) {
                        if (connection != null) {
                            connection.Close();
                            connection.Dispose();
                        }
                        transaction.Dispose();
                        currentTransaction = null;
                    }
                }
            }
        }

        /// <summary>
        /// Executes a prepared sql strings
        /// </summary>
        /// <param name="szPreparedSQL"></param>
        /// <returns></returns>
        protected bool ExecuteSQL(string szPreparedSQL) {
            // Runs raw SQL text on its own connection, outside any current transaction. Failures
            // are logged and reported as false rather than rethrown.
            SqlConnection cnMsq = null;
            try {
                cnMsq = new SqlConnection(this.ConnectionString);
                SqlCommand cmd = new SqlCommand(szPreparedSQL, cnMsq);
                cmd.CommandType = CommandType.Text;
                cnMsq.Open();
                cmd.ExecuteNonQuery();
                cnMsq.Close();
            }
            catch (Exception ex) {
                TelrinoLog.WriteException(ex);
                return false;
            }
            finally {
                if (cnMsq != null) cnMsq.Close();
            }
            return true;
        }

        /// <summary>
        /// Returns Id when the procedure ran without error and 0 otherwise. The affected row count
        /// is not checked, so a delete that matched nothing still returns Id, and an Id of 0
        /// returns 0 either way.
        /// </summary>
        protected int ExecuteDeleteQuery(string procedureName, string fieldName, int Id, bool throwOnError = false) {
            var args = new List<SqlParameter>();
            args.Add( new SqlParameter(fieldName, Id));
            bool retVal = this.ExecuteDeleteQuery(procedureName, args, throwOnError);
            if (!retVal) {
                return 0;
            }
            return Id;
        }

        /// <summary>
        /// Unlike the list overload, success here means at least one affected row. A procedure that
        /// sets NOCOUNT ON makes ExecuteNonQuery return -1, which reads as false.
        /// </summary>
        protected bool ExecuteDeleteQuery(string procedureName, SqlParameter arg, bool throwOnError= false) {
            SqlConnection cConn = new SqlConnection();
            
            bool retval = true;
            SqlCommand cmd = null;
            try {

                cConn.ConnectionString = this._connectionString;
                cmd = new SqlCommand(procedureName, cConn);

                // Specify the command type as stored procedure 
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(arg);
                cConn.Open();
                // Returning inside the try still runs the finally, which closes the connection.
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, cmd);
                retval = false;
            }
            finally {
                cConn.Close();
            }
            return retval;
        }

        /// <summary>
        /// Returns true whenever no exception occurs, whatever the affected row count; after a
        /// logged error that is not rethrown, it returns false.
        /// </summary>
        protected bool ExecuteDeleteQuery(string procedureName, List<SqlParameter> args, bool throwOnError= false) {
            SqlConnection cConn = new SqlConnection();
            bool retval = true;
            SqlCommand cmd = null;
            try {

                cConn.ConnectionString = this._connectionString;
                cmd = new SqlCommand(procedureName, cConn);

                // Specify the command type as stored procedure 
                cmd.CommandType = CommandType.StoredProcedure;
                if (args != null && args.Count > 0) {
                    cmd.Parameters.AddRange(args.ToArray());
                }
                cConn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, cmd);
                retval = false;
            }
            finally {
                cConn.Close();
            }
            return retval;
        }

        protected int ExecuteCmdAndReturnResult(string spName, List<SqlParameter> args, bool throwOnError= false) {
            SqlConnection objConn = null;
            SqlCommand cmd = null;
            int retVal_Out = 0;

            try {
                // Open the connection
                objConn = new SqlConnection(_connectionString);
                objConn.Open();

                // Setup the connection between Command and Connection     
                cmd = new SqlCommand(spName);
                cmd.Connection = objConn;

                // Specify the command type as stored procedure
                cmd.CommandType = CommandType.StoredProcedure;

                if (args != null && args.Count > 0) {
                    cmd.Parameters.AddRange(args.ToArray());
                }

                // Execute the prepared command
                cmd.ExecuteNonQuery();
                retVal_Out =
                    Convert.ToInt32(cmd.Parameters["@Result"].Value);
            }
            catch (Exception e) {
                this.ThrowAndLogException(e, throwOnError, cmd);
            }
            finally {
                if (objConn != null) objConn.Close();
            }
            return retVal_Out;
        }

        protected SqlParameter ExecuteCmdAndReturnParameter(string cmdText, List<SqlParameter> parameters, string outputParameterName, bool throwOnError = false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            // A null list throws here, before the error handling in the array overload.
            return this.ExecuteCmdAndReturnParameter(cmdText, parameters.ToArray(), outputParameterName, throwOnError, cacheExpiry);
        }

        /// <summary>
        /// Adds an Int output parameter named outputParameterName and returns that parameter after
        /// the procedure runs, or null after an error that is not rethrown.
        /// </summary>
        protected SqlParameter ExecuteCmdAndReturnParameter(string cmdText, SqlParameter[] parameters, string outputParameterName, bool throwOnError = false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            SqlCommand cmd = null;
            SqlConnection objConn = null;
            SqlParameter result = null;

            try {
                //cache check
                var sc = new StringCollection();
                MethodCache methodCache = null;
                if (cacheExpiry != MethodCache.SlidingExpiration.None) {
                    if (parameters != null) {
                        foreach (SqlParameter p in parameters) {
                            string val = string.Empty;
                            if ((p.Value != null) && (p.Value != DBNull.Value)) {
                                val = p.Value.ToString();
                            }

                            sc.Add(val);
                        }
                    }
                    methodCache = new MethodCache(this.Cache, this.CacheKey, cmdText, sc);
                    object obj = methodCache.Get();
                    if (obj != null) {
                        // A cache hit returns the stored SqlParameter before any connection is
                        // opened or the procedure is run.
                        return (SqlParameter)obj;
                    }
                }
                // Joins the current transaction only while its connection is open; otherwise the
                // call runs on a new connection outside it.
                if (this.currentTransaction != null && this.currentTransaction.Connection != null && this.currentTransaction.Connection.State == ConnectionState.Open) {
                    cmd = new SqlCommand(cmdText, this.currentTransaction.Connection, this.currentTransaction);
                }
                else {
                    objConn = new SqlConnection(ConnectionString);
                    objConn.Open();
                    cmd = new SqlCommand(cmdText);
                    cmd.Connection = objConn;
                }
                cmd.CommandType = CommandType.StoredProcedure;
                // Parameters must not be null here. Each of the caller's SqlParameter objects
                // becomes part of this command's collection, and ADO.NET throws ArgumentException
                // if the same instance is later added to another command.
                for (int i = 0; i < parameters.Length; i++) {
                    cmd.Parameters.Add(parameters[i]);
                }
                cmd.Parameters.Add(outputParameterName, SqlDbType.Int).Direction = ParameterDirection.Output;

                cmd.ExecuteNonQuery();
                // The returned object stays in this command's parameter collection; with caching
                // on, that same instance is what later cache hits return.
                result = cmd.Parameters[outputParameterName];

                if (methodCache != null) {
                    methodCache.Insert(result, cacheExpiry);
                }
                return result;
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, cmd);
            }
            finally {
                // Only a connection opened here is closed; the transaction's connection stays open
                // for later calls.
                if (objConn != null) objConn.Close();
            }
            return null;
        }

        protected DataSet ExecuteCmdAndReturnDataSet(string spName, SqlParameter[] args, bool throwOnError= false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            return this.ExecuteAndReturnDataSet(spName, args, throwOnError, cacheExpiry);
        }

        protected DataSet ExecuteAndReturnDataSet(string spName, bool throwOnError= false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            return this.ExecuteAndReturnData(spName, true, null, throwOnError, cacheExpiry);
        }

        protected DataSet ExecuteAndReturnDataSet(string spName, SqlParameter arg, bool throwOnError= false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(arg);
            return this.ExecuteAndReturnDataSet(spName, sqlParams, throwOnError, cacheExpiry);
        }

        protected DataSet ExecuteAndReturnDataSet(string spName, List<SqlParameter> sqlParams, bool throwOnError= false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            // A null list throws here, outside the error handling in ExecuteAndReturnData.
            return this.ExecuteAndReturnData(spName, true, sqlParams.ToArray(), throwOnError, cacheExpiry);
        }

        protected DataSet ExecuteAndReturnDataSet(string spName, SqlParameter[] sqlParams, bool throwOnError= false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            return this.ExecuteAndReturnData(spName, true, sqlParams, throwOnError, cacheExpiry);
        }

        /// <summary>
        /// convertDates is false only for the lookup in GetEffectiveTimeZone, because conversion
        /// needs the time zone and would otherwise recurse. Returns null after an error that is not
        /// rethrown, which callers must check.
        /// </summary>
        private DataSet ExecuteAndReturnData(string spName, bool convertDates, SqlParameter[] sqlParams, bool throwOnError = false, MethodCache.SlidingExpiration cacheExpiry = MethodCache.SlidingExpiration.None) {
            DataSet ds = null;
            SqlConnection objConn = null;
            SqlCommand cmd = null;
            SqlDataAdapter da = null;

            try {
                var sc = new StringCollection();
                MethodCache methodCache = null;
                if (cacheExpiry != MethodCache.SlidingExpiration.None) {
                    if (sqlParams != null) {
                        foreach (SqlParameter p in sqlParams) {
                            string val = string.Empty;
                            if ((p.Value != null) && (p.Value != DBNull.Value)) {
                                val = p.Value.ToString();
                            }
                            sc.Add(val);
                        }
                    }
                    // Converted dates are in the user's time zone, so the user is part of the key.
                    sc.Add(this.Username);
                    methodCache = new MethodCache(this.Cache, this.CacheKey, spName, sc);
                    object obj = methodCache.Get();
                    if (obj != null) {
                        return (DataSet)obj;
                    }
                }
                // Runs on its own connection even while a transaction is open; Fill opens and
                // closes this connection itself.
                objConn = new SqlConnection(_connectionString);
                cmd = new SqlCommand(spName, objConn);
                cmd.CommandType = CommandType.StoredProcedure;
                if ((sqlParams != null) && (sqlParams.Count() > 0)) {
                    cmd.Parameters.AddRange(sqlParams);
                }

                da = new SqlDataAdapter(cmd);
                ds = new DataSet();
                da.Fill(ds);

                // The conversion happens before caching, so cached DataSets already hold values
                // for this instance's user, whose name is part of the cache key.
                if (convertDates) {
                    // ConvertToUsersTimezone logs its own failures and still returns a DataSet, so
                    // a conversion error leaves a result to cache and return, possibly only partly
                    // converted.
                    ds = this.ConvertToUsersTimezone(ds, true);
                }

                if (methodCache != null) {
                    methodCache.Insert(ds, cacheExpiry);
                }
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, cmd);
                // With throwOnError false, the caller gets null rather than an empty DataSet;
                // CastDataSet yields nothing for a null DataSet.
                ds = null;
            }
            finally {
                if (cmd != null) {
                    cmd.Dispose();
                    cmd = null;
                }
                if (da != null) {
                    da.Dispose();
                    da = null;
                }
                if (objConn != null) {
                    objConn.Close();
                    objConn.Dispose();
                    objConn = null;
                }
            }
            return ds;
        }

        /// <summary>
        /// Runs raw SQL on a connection that the adapter opens and closes itself. Errors are
        /// neither logged nor wrapped in DatabaseException but reach the caller as thrown, and no
        /// time zone conversion or caching applies.
        /// </summary>
        protected DataSet ExecuteSQLAndReturnDataSet(string preparedSQL, bool throwOnError = false) {
            SqlDataAdapter da = null;
            try {
                DataSet ds = new DataSet();
                da = new SqlDataAdapter(preparedSQL, this._connectionString);
                da.Fill(ds);
                return ds;
            }
            catch (Exception) {
                throw;
            }

        }

        /// <summary>
        /// Throws a big scary exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="throwException"></param>
        /// <param name="sqlAdapter"></param>
        protected void ThrowAndLogException(Exception ex, bool throwException,  SqlDataAdapter sqlAdapter = null) {
            // Reports the adapter's SelectCommand, else its UpdateCommand, else its InsertCommand,
            // so the logged text names the first one that is set.
            SqlCommand cmd = null;
            if (sqlAdapter != null) {
                cmd = sqlAdapter.SelectCommand;
                if (cmd == null) {
                    cmd = sqlAdapter.UpdateCommand;
                    if (cmd == null) {
                        cmd = sqlAdapter.InsertCommand;
                    }
                }
            }
            this.ThrowAndLogException(ex, throwException, cmd);
        }

        /// <summary>
        /// Throws a big scary exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="throwException"></param>
        /// <param name="sqlCommand"></param>
        protected void ThrowAndLogException(Exception ex, bool throwException,  SqlCommand sqlCommand = null) {
            // The wrapper's message lists the SQL Server errors, then the command text with each
            // parameter's value.
            DatabaseException newEx = DatabaseException.Create(ex, sqlCommand);
            if (Logger != null) {
                // The Logger writes to this database (a tenant's); cleared while it does, so a
                // failing log write ends in the Application log below instead of recursing.
                var logger = Logger;
                Logger = null;
                try {
                    logger.WriteTransactionException(newEx, null, LogLevel.Error);
                }
                finally {
                    Logger = logger;
                }
            }
            else {
                TelrinoLog.WriteEventLogOnly(newEx, applicationLogOnly: true);
            }
            // Errors that are not rethrown are only logged; callers then see their own failure
            // value, such as false, 0 or null.
            if (throwException) {
                // Any current transaction is rolled back before the throw, even when the failed
                // command ran outside it. If Rollback itself fails, it calls back here, but the
                // field is already null by then, so the nested Rollback does nothing and the
                // rollback failure is the exception that propagates.
                this.Rollback();
                throw newEx;
            }
        }

        /// <summary>
        /// Replaces whatever Connection the command had with a new one, so the command runs outside
        /// any current transaction; the caller keeps ownership of the command.
        /// </summary>
        protected bool ExecuteCmd(SqlCommand objCmd, bool throwOnError= false) {
            SqlConnection objConn = null;
            try {
                // Open the connection for select
                objConn = new SqlConnection(this.ConnectionString);
                objCmd.Connection = objConn;
                objConn.Open();

                // Execute the prepared command
                objCmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, objCmd);
            }
            finally {
                if (objConn != null) objConn.Close();
            }
            return false;
        }

        protected bool ExecuteCmd(string spName, SqlParameter parameter, bool throwOnError = false) {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(parameter);
            return this.ExecuteCmd(spName, sqlParams, throwOnError);
        }

        protected bool ExecuteCmd(string spName, List<SqlParameter> sqlParams, bool throwOnError = false) {
            // A null list throws here, outside the error handling.
            return this.ExecuteCmd(spName, sqlParams.ToArray(), throwOnError);
        }

        protected bool ExecuteCmd(string spName, bool throwOnError = false) {
            // The cast selects the array overload; a null array adds no parameters.
            return this.ExecuteCmd(spName, (SqlParameter[])null, throwOnError);
        }

        /// <summary>
        /// Joins the current transaction whenever it still has a connection, without the open-state
        /// check that ExecuteCmdAndReturnParameter makes. Returns true only if the procedure ran
        /// without an exception.
        /// </summary>
        protected bool ExecuteCmd(string spName, SqlParameter[] sqlParams, bool throwOnError = false) {
            var retVal = false;
            SqlCommand objCmd = null; ;
            SqlConnection objConn = null;

            try {
                if (this.currentTransaction != null && this.currentTransaction.Connection != null) {
                    objCmd = new SqlCommand(spName, this.currentTransaction.Connection, this.currentTransaction);
                }
                else {
                    objConn = new SqlConnection(_connectionString);
                    objConn.Open();
                    objCmd = new SqlCommand(spName);
                    objCmd.Connection = objConn;
                }
                objCmd.CommandType = CommandType.StoredProcedure;
                if ((sqlParams != null) && (sqlParams.Count() > 0)) {
                    objCmd.Parameters.AddRange(sqlParams);
                }
                // Execute the prepared command
                objCmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception ex) {
                this.ThrowAndLogException(ex, throwOnError, objCmd);
            }
            finally {
                // Closes only a connection opened here, never the transaction's.
                if (objConn != null) objConn.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Get the .NET connection string from the HttpContext.Current object.
        /// </summary>
        /// <returns>connection string</returns>
        public static string GetConnectionString(HttpContext context) {
            // Returns null when the context has no tenant. A tenant whose configured string
            // contains the text DBCONNECTIONSTRING gets Database.MasterConnectionString instead of
            // its own.
            TenantContext tenantContext = TenantContext.Get(context);
            if (tenantContext != null) {
                if (tenantContext.Database.ConnectionString.Contains("DBCONNECTIONSTRING")) {
                    return Database.MasterConnectionString;
                }
                return tenantContext.Database.ConnectionString;
            }
            return null;

        }

        private SqlTransaction CurrentTransaction {
            get { return this.currentTransaction; }
        }


        public string ConnectionString {
            get { return _connectionString; }
        }

        public System.Web.Caching.Cache Cache {
            get { return this._cache; }
        }

        public string CacheKey { get; private set; }

        private System.Web.Caching.Cache _cache;
        /// <summary>
        /// Stays empty only under the protected constructor; the public constructor stores its
        /// argument as given, even null.
        /// </summary>
        private string _connectionString = string.Empty;
        /// <summary>
        /// Shared by every transaction-aware method of this instance; BeginTransaction sets it, and
        /// Commit or a full Rollback clears it.
        /// </summary>
        private SqlTransaction currentTransaction = null;

        /// <summary>
        /// Reads the database name from the connection string without opening the connection, and
        /// compares it case-insensitively with databaseName, which must not be null.
        /// </summary>
        public bool IsProductDatatbase(string databaseName) {
            SqlConnection conn = new SqlConnection(this._connectionString);
            return (conn.Database.ToLower().Equals(databaseName.ToLower()));
        }
        #region Timezone Methods

        /// <summary>
        /// Resolution order: an empty username starts from the server's local zone, a cached entry
        /// for the name then replaces it, and the GetEffectiveTimeZone procedure is queried only
        /// when neither gave a zone. A zone found there is cached with Long sliding expiry; no row
        /// or a failed query gives the local zone uncached, so the next call queries again.
        /// </summary>
        public TimeZoneInfo GetEffectiveTimeZone(string username) {
            DataSet ds = null;
            string timeZoneName = string.Empty;
            TimeZoneInfo timeZoneInfo = null;
            MethodCache methodCache = null;
            if (String.IsNullOrEmpty(username)) {
                timeZoneInfo = TimeZoneInfo.Local;
            }
            if (this.Cache != null) {
                methodCache = new MethodCache(this.Cache, this.CacheKey, "GetEffectiveTimeZone", username);
                object obj = methodCache.Get();
                if (obj != null) {
                    timeZoneInfo = (TimeZoneInfo)obj;
                }
            }
            if (timeZoneInfo == null) {
                try {
                    // convertDates is false because conversion would call this method again.
                    // ExecuteAndReturnData logs its own errors and returns null here, so this
                    // catch sees only failures outside it.
                    ds = this.ExecuteAndReturnData("GetEffectiveTimeZone", false, new SqlParameter[] { new SqlParameter("@Username", username) });
                }
                catch (Exception ex) {
                    TelrinoLog.WriteException(ex);
                }
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                    timeZoneName = ds.Tables[0].Rows[0]["TimeZoneName"].ToString();
                    // A name that is not a time zone id known to this machine makes
                    // FindSystemTimeZoneById throw TimeZoneNotFoundException out of this method.
                    timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneName);
                    if (this.Cache != null) {
                        // methodCache was created above whenever Cache is not null, so it is set
                        // here.
                        methodCache.Insert(timeZoneInfo, MethodCache.SlidingExpiration.Long);
                    }
                }
                else {
                    timeZoneInfo = TimeZoneInfo.Local;
                }
            }

            return timeZoneInfo;
        }

        /// <summary>
        /// Reads the clock value of date as a wall time in the user's zone and returns the same
        /// instant in UTC. Example: in a zone at -05:00, 10:00 becomes 15:00 UTC. MinValue is
        /// returned as is, because with a positive offset its UTC value would fall below the
        /// DateTime range and throw.
        /// </summary>
        public DateTime DateInUserTimeZone(DateTime date) {
            if (date == DateTime.MinValue) {
                return date;
            }
            TimeZoneInfo timeZone = GetEffectiveTimeZone(this.Username);
            TimeSpan offset = timeZone.GetUtcOffset(date);
            DateTimeOffset offsetDateTime = new DateTimeOffset(date.Ticks, offset);
            return offsetDateTime.UtcDateTime;
        }

        public DateTime? DateInUserTimeZone(DateTime? date) {
            if ((date.HasValue) && (date.Value != DateTime.MinValue)) {
                return DateInUserTimeZone(date.Value);
            }
            return date;
        }

        public DateTimeOffset DateTimeOffsetInUserTimeZone(DateTime date) {
            // The user's wall time is converted to UTC first, and that UTC value is passed to
            // DateTimeHelper.ToDateTimeOffset.
            return DateTimeHelper.ToDateTimeOffset(DateInUserTimeZone(date));
        }

        /// <summary>
        /// Shifts DateTimeOffset columns in place; then, with toDateTime set and at least one such
        /// column, swaps in a copy whose DateTimeOffset columns are DateTime. Callers must use the
        /// returned DataSet, which can be a different object than ds. Errors are logged, and ds is
        /// returned as far as it got.
        /// </summary>
        public DataSet ConvertToUsersTimezone(DataSet ds, bool toDateTime = false) {
            try {

                bool convertTZ = ConvertColsToUsersTimezone(ds);
                if (toDateTime) {
                    if (convertTZ) {
                        ConvertDateTimeOffsetToType(ref ds, typeof(DateTime));
                    }
                }
            }
            catch (Exception ex) {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Works like the overload above, but DateTimeOffset columns become strings, formatted with
        /// formatString when one is given and with the default DateTimeOffset.ToString form
        /// otherwise.
        /// </summary>
        public DataSet ConvertToUsersTimezone(DataSet ds, string formatString) {
            try {
                bool convertTZ = ConvertColsToUsersTimezone(ds);
                if (convertTZ) {
                    ConvertDateTimeOffsetToType(ref ds, typeof(string), formatString);
                }
            }
            catch (Exception ex) {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// A column's DataType cannot be changed once its table holds rows, so the schema is cloned
        /// empty, retyped, and the rows are copied over by column name. ds is replaced only after
        /// every table is copied; on failure it is left as it was. Copied rows are new rows in the
        /// Added state.
        /// </summary>
        private void ConvertDateTimeOffsetToType(ref DataSet ds, Type targetType, string formatString = "") {
            try {
                DataSet dsConvert = ds.Clone();
                foreach (DataTable dt in dsConvert.Tables) {
                    for (int col = 0; col < dt.Columns.Count; col++) {
                        DataColumn column = dt.Columns[col];
                        if (column.DataType.Equals(typeof(DateTimeOffset))) {
                            column.DataType = targetType;
                        }
                    }
                }

                foreach (DataTable dt in ds.Tables) {
                    foreach (DataRow row in dt.Rows) {
                        // Tables are matched by name, which Fill makes unique (Table, Table1 and
                        // so on).
                        DataRow newRow = dsConvert.Tables[dt.TableName].NewRow();
                        foreach (DataColumn col in dt.Columns) {
                            // DBNull values and columns of other types are copied unchanged.
                            if (col.DataType.Equals(typeof(DateTimeOffset)) && row[col] != DBNull.Value) {
                                if (targetType == typeof(string)) {
                                    if (String.IsNullOrEmpty(formatString)) {
                                        newRow[col.ColumnName] = ((DateTimeOffset)row[col.ColumnName]).ToString();
                                    }
                                    else {
                                        newRow[col.ColumnName] = ((DateTimeOffset)row[col.ColumnName]).ToString(formatString);
                                    }
                                }
                                else if (targetType == typeof(DateTime)) {
                                    newRow[col.ColumnName] = DateTimeHelper.ToDateTime((DateTimeOffset)row[col.ColumnName]);
                                }
                                else {
                                    newRow[col.ColumnName] = row[col.ColumnName];
                                }
                            }
                            else {
                                newRow[col.ColumnName] = row[col.ColumnName];
                            }
                        }
                        dsConvert.Tables[dt.TableName].Rows.Add(newRow);
                    }
                }
                ds = dsConvert;
            }
            catch (Exception ex) {
                TelrinoLog.WriteException(ex);
            }

        }

        /// <summary>
        /// Returns true when any table has a DateTimeOffset column, even one with no rows or only
        /// nulls, and that result decides whether ConvertDateTimeOffsetToType runs. The time zone
        /// is looked up once per call, and values are rewritten in place.
        /// </summary>
        private bool ConvertColsToUsersTimezone(DataSet ds) {
            bool retVal = false;
            TimeZoneInfo tz = GetEffectiveTimeZone(this.Username);

            foreach (DataTable dt in ds.Tables) {
                foreach (DataColumn c in dt.Columns) {
                    if (c.DataType.Equals(typeof(DateTimeOffset))) {
                        retVal = true;
                        foreach (DataRow row in dt.Rows) {
                            if (!row[c].Equals(DBNull.Value)) {
                                row[c] = DateTimeHelper.DateInTimezone((DateTimeOffset)row[c], tz);
                            }
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion

    }
}
