namespace Telrino.Data
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data.SqlClient;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Web.Caching;
    using System.Xml;
    using Telrino.Classes;
    using Telrino.Classes.Logger;
    using Telrino.Configuration;

    #endregion

    /// <summary>
    /// Provides base functionality for accessing and managing data in SQL Server
    /// associated with the <see cref="Database"/> class.
    /// </summary>
    public partial class Database : DatabaseCore
    {
        #region Events
        /// <summary>
        /// Occurs when the SqlBulkCopy has added rows.
        /// </summary>
        public event SqlRowsCopiedEventHandler BulkCopyRowsAdded { add { OnBulkCopyComplete += value; } remove { OnBulkCopyComplete -= value; } }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        private Database() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="context">The http context.</param>
        /// <param name="cacheKey">The cache key.</param>
        public Database(string connectionString, System.Web.HttpContext context = null, string cacheKey = null) : base(connectionString, context, cacheKey) { }

        #endregion

        #region Internal

        /// <summary>
        /// This reads the connection string of the installed product rather than the
        /// ConnectionString this instance was built with.
        /// </summary>
        static internal string MasterConnectionString
        {
            get
            {
                return Install.Instance.ProductInfo.ConnectionString;
            }
        }

        #endregion

        #region Public Methods

        #region Server

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                try
                {
                    // The query runs through ExecuteCmdAndReturnDataSet. Every failure is
                    // swallowed, so a caller sees null both when the server is unreachable and
                    // when no version row exists.
                    DataSet dataSet = ExecuteCmdAndReturnDataSet("GetServer", null);

                    // A null version is returned unless the first table has a row and a
                    // DatabaseVersion column.
                    if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Columns.Contains("DatabaseVersion"))
                    {
                        DataRowReader row = new DataRowReader(dataSet.Tables[0].Rows[0]);
                        return row.GetString("DatabaseVersion");
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Truncates the logs.
        /// </summary>
        public void TruncateLogs()
        {
            // The proc is run with caching off, so each call truncates again.
            ExecuteAndReturnDataSet("TruncateLogs", false, MethodCache.SlidingExpiration.None);
        }

        #endregion

        #region Shipments

        /// <summary>
        /// Gets the shipments to manifest.
        /// </summary>
        /// <param name="accountID">The account id.</param>
        /// <param name="closedDate">The closed date.</param>
        /// <param name="specialServiceID">The special service ID.</param>
        /// <returns></returns>
        public DataSet GetShipmentsToManifest(int accountID, DateTime closedDate, int specialServiceID = 65)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@AccountID", accountID));
            parameters.Add(new SqlParameter("@SpecialServiceID", specialServiceID));
            // Only the date part is sent, so any time component of closedDate is ignored when
            // selecting shipments.
            parameters.Add(new SqlParameter("@ClosedDate", closedDate.Date));

            return ExecuteAndReturnDataSet("GetShipmentsToManifest", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sets the shipment as manifested.
        /// </summary>
        /// <param name="shipmentID">The shipment id.</param>
        /// <param name="endOfDayID">The end of day id.</param>
        /// <returns></returns>
        public DataSet SetShipmentAsManifested(int shipmentID, int endOfDayID)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@ShipmentID", shipmentID);
            parameters[1] = new SqlParameter("@EndOfDayID", endOfDayID);

            return ExecuteAndReturnDataSet("SetShipmentAsManifested", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sets the shipment as manifested.
        /// </summary>
        /// <param name="accountID">The account id.</param>
        /// <param name="endOfDayID">The end of day id.</param>
        /// <param name="closedDate">The closed date.</param>
        /// <returns></returns>
        public DataSet SetShipmentsAsManifested(int accountID, int endOfDayID, DateTime closedDate)
        {
            SqlParameter[] parameters = new SqlParameter[3];
            parameters[0] = new SqlParameter("@AccountID", accountID);
            parameters[1] = new SqlParameter("@EndOfDayID", endOfDayID);
            // Unlike GetShipmentsToManifest, the full DateTime is passed here, including its time
            // of day.
            parameters[2] = new SqlParameter("@ClosedDate", closedDate);

            return ExecuteAndReturnDataSet("SetShipmentsAsManifested", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the worldEase ids to manifest.
        /// </summary>
        /// <param name="accountID">The account ID.</param>
        /// <returns></returns>
        public DataSet GetWorldEaseIDsToManifest(int accountID)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@AccountID", accountID);

            return ExecuteAndReturnDataSet("GetWorldEaseIDsToManifest", parameters, false, MethodCache.SlidingExpiration.None);
        }

        #endregion

        #region Charges

        /// <summary>
        /// Gets the charge base types.
        /// </summary>
        /// <returns></returns>
        public DataSet GetChargeBaseTypes()
        {
            return ExecuteAndReturnDataSet("GetChargeBaseTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the type of the charge.
        /// </summary>
        /// <param name="chargeBaseType">Type of the charge base.</param>
        /// <returns></returns>
        public DataSet GetChargeTypes(int chargeBaseType)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = NullableSqlParameter.Create("@ChargeBaseTypeID", chargeBaseType);
            return ExecuteAndReturnDataSet("GetChargeTypes", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the charge type.
        /// </summary>
        /// <param name="chargeTypeID">The ID of the charge type to find the base type for.</param>
        /// <returns>The ID of base type.</returns>
        public int GetChargeBaseType(int chargeTypeID)
        {
            SqlParameter parameter = new SqlParameter("chargeTypeID", chargeTypeID);
            // The result is cached with VeryLong sliding expiry, so a change to charge mappings
            // may not be seen until the entry expires.
            DataSet dataSet = ExecuteAndReturnDataSet("GetChargeBaseType", parameter, false, MethodCache.SlidingExpiration.VeryLong);
            // A missing table, an empty result or a result without an ID column all map to 0,
            // which callers must treat as "not found". The cast below requires ID to be a non-null
            // int column.
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Columns.Contains("ID"))
            {
                return (int)dataSet.Tables[0].Rows[0]["ID"];
            }
            return 0;
        }

        /// <summary>
        /// Gets the total charge types.
        /// </summary>
        /// <param name="chargeBaseTypeID">The charge base type ID.</param>
        /// <returns></returns>
        public int GetTotalChargeType(int chargeBaseTypeID)
        {
            SqlParameter parameter = new SqlParameter("chargeBaseTypeID", chargeBaseTypeID);
            // This lookup is cached just like GetChargeBaseType. IsTotalChargeType relies on both
            // lookups staying consistent with each other.
            DataSet dataSet = ExecuteAndReturnDataSet("GetTotalChargeType", parameter, false, MethodCache.SlidingExpiration.VeryLong);
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 && dataSet.Tables[0].Columns.Contains("ID"))
            {
                return (int)dataSet.Tables[0].Rows[0]["ID"];
            }
            return 0;
        }

        /// <summary>
        /// Determines whether a charge type is a total.
        /// </summary>
        /// <param name="chargeType">The charge type ID.</param>
        /// <returns>
        /// <c>true</c> if [is total charge type] [the specified chargeType]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsTotalChargeType(int chargeType)
        {
            // This makes two cached lookups: the charge type's base type, then that base type's
            // total type. When neither lookup finds a row, both return 0, so the result is true
            // only for chargeType 0. For example, if type 12 has base 3 and the total type of base
            // 3 is 12, the result is true.
            return (GetTotalChargeType(GetChargeBaseType(chargeType)) == chargeType);
        }
        #endregion

        #region Postal Codes

        /// <summary>
        /// Gets the smart post hub.
        /// </summary>
        /// <param name="accountId">The account id.</param>
        /// <returns></returns>
        public DataSet GetSmartPostHub(int accountId)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@AccountID", accountId);

            return ExecuteAndReturnDataSet("GetSmartPostHub", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the postal codes.
        /// </summary>
        /// <returns></returns>
        public DataSet GetPostalCodes()
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            return ExecuteAndReturnDataSet("GetAllPostalCodes", parameters, false, MethodCache.SlidingExpiration.None);
        }

        #endregion

        #region Shipments Cache

        /// <summary>
        /// Gets a specific cached shipment, normally directly from carriers
        /// </summary>
        /// <param name="shipmentID">The id of the shipment to load from cache</param>
        /// <returns>DataSet containing Request and Response</returns>
        public DataSet GetCachedShipment(int shipmentID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));

            return ExecuteAndReturnDataSet("GetCachedShipment", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Adds shipment to cache
        /// </summary>
        /// <param name="shipmentID">The shipment ID</param>
        /// <param name="request">Request sent to carriers</param>
        /// <param name="response">Response from carriers converted to string</param>
        public void AddShipmentsCache(int shipmentID, string request, string response)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            parameters.Add(NullableSqlParameter.Create("@Request", request));
            parameters.Add(NullableSqlParameter.Create("@Response", response));

            // The cached request and response are stored as given. Null values go through
            // NullableSqlParameter.
            ExecuteCmd("AddShipmentsCache", parameters, false);
        }

        #endregion

        #region PostageMeter

        /// <summary>
        /// Gets a postage meter
        /// </summary>
        /// <param name="serialNumber">The serial number of the meter</param>
        /// <returns>Dataset containing postage meter information</returns>
        public DataSet GetMeter(string serialNumber)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A fixed ID of 0 is sent, so the lookup depends on the serial number.
            parameters.Add(NullableSqlParameter.Create("@ID", 0));
            parameters.Add(new SqlParameter("@SerialNumber", serialNumber));

            return ExecuteAndReturnDataSet("GetMeter", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sets a postage meter
        /// </summary>
        /// <param name="serialNumber">The serial number of the meter</param>
        /// <param name="userName">Username of the user adding this meter</param>
        /// <param name="controlSum">The control sum in cents</param>
        /// <param name="postageRemaining">The postage remaining in cents</param>
        /// <param name="totalSpend">The total spend in cents</param>
        /// <returns>Affected rows</returns>
        public int SetMeterFunds(string serialNumber, string userName, double controlSum, double postageRemaining, double totalSpend)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            int id = 0;
            SqlParameter parameterID = new SqlParameter("@ID", id);
            // The ID is output only, so the initial 0 is not sent to the procedure.
            parameterID.Direction = ParameterDirection.Output;
            parameters.Add(parameterID);
            parameters.Add(NullableSqlParameter.Create("@UserName", userName));
            parameters.Add(new SqlParameter("@SerialNumber", serialNumber));
            parameters.Add(new SqlParameter("@ControlSum", controlSum));
            parameters.Add(new SqlParameter("@TotalSpend", totalSpend));
            parameters.Add(new SqlParameter("@PostageRemaining", postageRemaining));

            // The output ID is read only when the command reports success. A database NULL maps to
            // 0, so 0 means either a failure or no ID.
            if (ExecuteCmd("SetMeterFunds", parameters, false))
            {
                return parameterID.Value == DBNull.Value ? 0 : (int)parameterID.Value;
            }
            return 0;
        }

        /// <summary>
        /// Sets a postage meter
        /// </summary>
        /// <param name="serialNumber">The serial number</param>
        /// <param name="modelNumber">Model Number</param>
        /// <param name="name">The name</param>
        /// <param name="description">The decription</param>
        /// <param name="SMIVersion">The version of the Software Module API</param>
        /// <param name="firmwareVersion">The firmware version</param>
        /// <param name="postageRemaining">The amount of funds remaining in cents.</param>
        /// <param name="totalSpend">The total amount spend in cents.</param>
        /// <param name="controlSum">The control sum in cents.</param>
        /// <param name="userID">The user id of the user adding this postage meter</param>
        /// <returns>The id of the postage meter</returns>
        public int SetMeter(string serialNumber, string modelNumber, string name, string description, string SMIVersion, string firmwareVersion, double postageRemaining, double totalSpend, double controlSum, int userID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            int id = 0;
            SqlParameter parameterID = new SqlParameter("@ID", id);
            // InputOutput sends 0 to the procedure and reads the ID it sets back into the same
            // parameter after execution.
            parameterID.Direction = ParameterDirection.InputOutput;
            parameters.Add(parameterID);
            parameters.Add(NullableSqlParameter.Create("@SerialNumber", serialNumber));
            parameters.Add(NullableSqlParameter.Create("@ModelNumber", modelNumber));
            parameters.Add(NullableSqlParameter.Create("@Name", name));
            parameters.Add(NullableSqlParameter.Create("@Description", description));
            parameters.Add(NullableSqlParameter.Create("@SMIVersion", SMIVersion));
            parameters.Add(NullableSqlParameter.Create("@FirmwareVersion", firmwareVersion));
            parameters.Add(new SqlParameter("@PostageRemaining", postageRemaining));
            parameters.Add(new SqlParameter("@TotalSpend", totalSpend));
            parameters.Add(new SqlParameter("@ControlSum", controlSum));
            parameters.Add(NullableSqlParameter.Create("@UserID", userID));

            if (ExecuteCmd("SetMeter", parameters, false))
            {
                // The cast requires the procedure to set @ID to a non-null int.
                return (int)parameterID.Value;
            }
            return 0;
        }

        /// <summary>
        /// Sets a postage meter
        /// </summary>
        /// <param name="meterID">The ID of the meter</param>
        /// <param name="carrierSpent">Amount spent on this postage.</param>
        /// <param name="postageSpent">Amount spent on this carrier.</param>
        /// <param name="userName">Name of user making this meter spend.</param>
        /// <param name="costCentreID">Cost centre to add this spend to.</param>
        public void AddMeterPostage(int meterID, double carrierSpent, double postageSpent, int costCentreID, string userName)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(NullableSqlParameter.Create("@MeterID", meterID));
            parameters.Add(new SqlParameter("@PostageMeterSpent", postageSpent));
            parameters.Add(new SqlParameter("@CarrierSpent", carrierSpent));
            parameters.Add(NullableSqlParameter.Create("@CostCentreID", costCentreID));
            parameters.Add(NullableSqlParameter.Create("@UserName", userName));

            // Neither the carrier amount nor the postage amount is validated or rounded here. Both
            // are sent as doubles.
            ExecuteCmd("AddMeterPostage", parameters, false);
        }

        #endregion

        #region Users

        /// <summary>
        /// Gets the enabled users or groups.
        /// </summary>
        /// <param name="isGroup">if set to <c>true</c> [is group].</param>
        /// <returns></returns>
        public StringCollection GetEnabledUsersOrGroups(bool isGroup)
        {
            // The collection is created before the try block. On any failure the names gathered so
            // far, possibly none, are returned instead of an exception.
            StringCollection userNames = new StringCollection();
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@IsGroup", isGroup);

                DataSet dataSet = ExecuteAndReturnDataSet("GetEnabledUsersOrGroups", parameters, false, MethodCache.SlidingExpiration.None);
                // Only the first table is read. Every row adds its UserName, and duplicates are
                // kept.
                if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                {
                    foreach (DataRow dataRow in dataSet.Tables[0].Rows)
                    {
                        DataRowReader row = new DataRowReader(dataRow);
                        userNames.Add(row.GetString("UserName"));
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return userNames;
        }

        /// <summary>
        /// Determines whether [is user enabled] [the specified user name].
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>
        /// 	<c>true</c> if [is user enabled] [the specified user name]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserEnabled(string userName)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("IsUserEnabled", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@UserName", userName);

                connection.Open();
                object result = sqlCommand.ExecuteScalar();
                // ExecuteScalar gives null when the procedure returns no rows, which is treated as
                // disabled. A non-bool value fails the cast and also ends as false through the
                // catch.
                if (result != null)
                {
                    return (bool)result;
                }
                return false;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return false;
            }
            finally
            {
                // The connection is closed here on every path, including the early returns inside
                // the try.
                if (connection != null) connection.Close();
            }
        }
        #endregion
        #region Releasing Shipment

        /// <summary>
        /// Gets the history state of a package.
        /// </summary>
        /// <param name="packageID">The package ID.</param>
        /// <returns></returns>
        public int GetPackageHistoryState(int packageID)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("GetPackageHistoryState", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@PackageID", packageID);

                connection.Open();
                // No row maps to 0, and so does any failure. Callers cannot tell the two apart.
                object result = sqlCommand.ExecuteScalar();
                if (result != null)
                {
                    return (int)result;
                }
                return 0;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return 0;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Settings if a shipment has been released.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <param name="shipDate">The ship date.</param>
        /// <param name="releasedOk">if set to <c>true</c> [released OK].</param>
        /// <param name="errorDescription">The error description.</param>
        /// <param name="userName">Name of the user.</param>
        public void ReleaseShipment(int shipmentID, DateTime shipDate, bool releasedOk, string errorDescription, string userName)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("ReleaseShipment", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@ShipmentID", shipmentID);
                sqlCommand.Parameters.AddWithValue("@ReleasedOk", releasedOk);
                sqlCommand.Parameters.AddWithValue("@ErrorDescription", errorDescription);
                sqlCommand.Parameters.AddWithValue("@UserName", userName);
                sqlCommand.Parameters.AddWithValue("@ShipDate", shipDate);

                connection.Open();
                // Failures are logged and not rethrown, so callers get no sign that the release
                // was not recorded.
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Gets the transaction by shipment ID and function ID.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <param name="functionID">The function ID.</param>
        /// <returns></returns>
        public DataSet GetTransactionByShipmentIDAndFunctionID(int shipmentID, int functionID)
        {
            // The result stays null when the call throws, so callers must check for null as well
            // as for empty tables.
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@ShipmentID", shipmentID);
                parameters[1] = new SqlParameter("@FunctionID", functionID);

                dataSet = ExecuteAndReturnDataSet("GetTransactionByShipmentIDAndFunctionID", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Figures what needs to be released.
        /// </summary>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <param name="packageID">The package ID.</param>
        /// <returns></returns>
        public DataSet GetShipReleaseInformation(int shipmentID, int packageID)
        {
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@ShipmentID", shipmentID);
                // The package ID goes through NullableSqlParameter, unlike the shipment ID.
                parameters[1] = NullableSqlParameter.Create("@PackageID", packageID);

                dataSet = ExecuteAndReturnDataSet("GetShipReleaseInformation", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Gets the type of the consolidated shipment trailer.
        /// </summary>
        /// <param name="consolidatedShipmentID">The consolidated shipment ID.</param>
        /// <returns></returns>
        public int GetConsolidatedShipmentTrailerType(int consolidatedShipmentID)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("GetConsolidatedShipmentTrailerType", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@ConsolidatedShipmentID", consolidatedShipmentID);

                connection.Open();
                // No row and any failure both map to 0.
                object result = sqlCommand.ExecuteScalar();
                if (result != null)
                {
                    return (int)result;
                }
                return 0;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return 0;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Gets the account ID.
        /// </summary>
        /// <param name="accountNumber">The account number.</param>
        /// <param name="carrierID">The carrier ID.</param>
        /// <returns></returns>
        public int GetAccountID(string accountNumber, int carrierID)
        {
            StringCollection arguments = new StringCollection();
            arguments.Add(accountNumber);
            arguments.Add(carrierID.ToString());

            // The cache entry is keyed by both the account number and the carrier ID, so the same
            // account number under two carriers gets separate entries.
            MethodCache cache = new MethodCache(Cache, CacheKey, "GetAccountID", arguments);

            object result = cache.Get();
            if (result != null)
            {
                // A cache hit returns without touching the database.
                return (int)result;
            }
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("GetAccountID", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@AccountNumber", accountNumber);
                sqlCommand.Parameters.AddWithValue("@CarrierID", carrierID);

                connection.Open();
                result = sqlCommand.ExecuteScalar();

                // ExecuteScalar returns null when there are no rows. Such misses are not cached,
                // so an unknown account queries the database every time. A DBNull result fails the
                // cast and ends in the catch, which also returns 0.
                if (result != null)
                {
                    int id = (int)result;
                    // Only found IDs are cached, with Long sliding expiry.
                    cache.Insert(id, MethodCache.SlidingExpiration.Long);
                    return id;
                }
                return 0;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return 0;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }
        #endregion
        #region Consolidated Shipments

        /// <summary>
        /// Gets the consolidated shipment progress.
        /// </summary>
        /// <param name="consolidatedShipmentID">The consolidated shipment ID.</param>
        /// <returns></returns>
        public DataSet GetConsolidatedShipmentProgress(int consolidatedShipmentID)
        {
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID);

                dataSet = ExecuteAndReturnDataSet("GetConsolidatedShipmentProgress", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Voids the shipment requistiion.
        /// </summary>
        /// <param name="shipmentRequisitionID">The shipment requisition ID.</param>
        public void VoidShipmentRequisition(int shipmentRequisitionID)
        {
            // An exception from ExecuteCmd is logged and swallowed, so a void that fails leaves
            // the caller unaware.
            try
            {
                SqlParameter parameter = new SqlParameter("@ShipmentRequisitionID", shipmentRequisitionID);
                ExecuteCmd("VoidShipmentRequisition", parameter, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
        }

        /// <summary>
        /// Voids the consolidated package.
        /// </summary>
        /// <param name="consolidatedShipmentID">The consolidated shipment ID.</param>
        public bool VoidPackagesByConsolidatedShipmentID(int consolidatedShipmentID, string userName)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("VoidPackagesByConsolidatedShipmentID", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@ConsolidatedShipmentID", consolidatedShipmentID);
                sqlCommand.Parameters.AddWithValue("@UserName", userName);

                connection.Open();
                sqlCommand.ExecuteNonQuery();
                // True means the procedure ran without error. It does not say how many packages
                // were voided.
                return true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // Any exception is logged and reported as false.
                return false;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        /// <summary>
        /// Gets the consolidated shipment documents by date.
        /// </summary>
        /// <param name="fromDate">From date.</param>
        /// <param name="numberOfDays">The number of days.</param>
        /// <returns></returns>
        public DataSet GeConsolidatedShipmentDocumentsByDate(DateTime fromDate, int numberOfDays, int accountID)
        {
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];

                // The window starts numberOfDays whole days before fromDate and keeps fromDate's
                // time of day. For example, fromDate 10th 14:30 with numberOfDays 7 gives a start
                // of 3rd 14:30. A numberOfDays of 0 starts at fromDate itself.
                TimeSpan daysToSubtractFromFromDate = new TimeSpan(numberOfDays, 0, 0, 0);
                parameters[0] = new SqlParameter("@FromDate", DateTimeOffsetInUserTimeZone(fromDate.Subtract(daysToSubtractFromFromDate)));
                parameters[1] = NullableSqlParameter.Create("@AccountID", accountID);
                // The end is fromDate's own day at 23:59, so the range covers the rest of that
                // day. Both ends are converted to the user's time zone before they are sent.
                parameters[2] = new SqlParameter("@EndDate", DateTimeOffsetInUserTimeZone(fromDate.SetTime(23, 59)));

                dataSet = ExecuteAndReturnDataSet("GeConsolidatedShipmentDocumentsByDate", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Gets the consolidated shipments.
        /// </summary>
        /// <param name="carrierID">The carrier ID.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="use">The use.</param>
        /// <returns></returns>
        public DataSet GetConsolidatedShipments(int carrierID, int accountID, int use)
        {
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];

                parameters[0] = NullableSqlParameter.Create("@CarrierID", carrierID);
                parameters[1] = NullableSqlParameter.Create("@AccountID", accountID);
                // The use value is always sent as given, unlike the carrier and account IDs, which
                // go through NullableSqlParameter.
                parameters[2] = new SqlParameter("@Use", use);

                dataSet = ExecuteAndReturnDataSet("GetConsolidatedShipments", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Gets the open consolidated shipment.
        /// </summary>
        /// <param name="IORCode">The IOR code.</param>
        /// <param name="shipDate">The ship date.</param>
        /// <param name="consolidatedShipmentTypeID">The consolidated shipment type ID.</param>
        /// <param name="accountID">The account ID.</param>
        /// <param name="shippinghKeyID">The shipping key ID.</param>
        /// <returns></returns>
        public DataSet GetOpenConsolidatedShipment(string IORCode, DateTime shipDate, int consolidatedShipmentTypeID, int accountID, int shippinghKeyID)
        {
            DataSet dataSet = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[5];
                parameters[0] = NullableSqlParameter.Create("@IORCode", IORCode);
                // The extra true argument changes how NullableSqlParameter builds the ship date
                // parameter. The other four parameters use the default behaviour.
                parameters[1] = NullableSqlParameter.Create("@ShipDate", shipDate, true);
                parameters[2] = NullableSqlParameter.Create("@ConsolidatedShipmentTypeID", consolidatedShipmentTypeID);
                parameters[3] = NullableSqlParameter.Create("@AccountID", accountID);
                parameters[4] = NullableSqlParameter.Create("@ShippingKeyID", shippinghKeyID);

                dataSet = ExecuteAndReturnDataSet("GetOpenConsolidatedShipment", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }
        #endregion

        #region Packages

        /// <summary>
        /// Determines whether [is package international] [the specified package ID].
        /// </summary>
        /// <param name="packageID">The package ID.</param>
        /// <returns>
        /// 	<c>true</c> if [is package international] [the specified package ID]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsPackageInternational(int packageID)
        {
            // The cache key is the package ID alone.
            MethodCache cache = new MethodCache(Cache, CacheKey, "IsPackageInternational", packageID.ToString());

            object result = cache.Get();
            if (result != null)
            {
                return (bool)result;
            }

            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("IsPackageInternational", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@PackageID", packageID);

                connection.Open();
                result = sqlCommand.ExecuteScalar();
                // A null result (no row) returns false without caching. Only a real answer is
                // cached, and only for the Short period.
                if (result != null)
                {
                    bool b = (bool)result;
                    cache.Insert(b, MethodCache.SlidingExpiration.Short);
                    return b;
                }
                return false;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return false;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        #endregion

        #region Quotes

        /// <summary>
        /// Adds a quote to the logs.
        /// </summary>
        /// <param name="userName">The username of the client</param>
        /// <param name="xml">The xml of the quote</param>
        public bool AddQuote(string userName, string xml)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);
                SqlCommand sqlCommand = new SqlCommand("AddQuote", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Parameters.AddWithValue("@UserName", userName);
                // The XML is normalised before the connection opens. Malformed XML throws inside
                // the try, so the method returns false with nothing written.
                sqlCommand.Parameters.AddWithValue("@Xml", PrepareXmlParameter(xml));

                connection.Open();
                sqlCommand.ExecuteNonQuery();

                // True only means the insert ran without throwing.
                return true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return false;
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }
        #endregion

        #region Carriers

        /// <summary>
        /// Get Carrier
        /// </summary>
        /// <param name="carrierID"></param>
        /// <param name="useCache"></param>
        /// <param name="language">The language.</param>
        /// <returns></returns>
        public DataSet GetCarrier(int carrierID, bool useCache, string language = null)
        {
            DataSet dataSet = null;
            try
            {
                // The cache key holds carrierID and the language, so each language gets its own
                // cached set.
                MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrier", carrierID.ToString() + "|" + language);

                object result = null;

                // With useCache false the cache is not read, but the freshly fetched set below
                // still replaces the cached entry.
                if (useCache)
                {
                    result = cache.Get();
                }

                if (result != null)
                {
                    dataSet = (DataSet)result;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = NullableSqlParameter.Create("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@Language", language);
                    // Caching is turned off for this inner call, so the only cache involved is the
                    // MethodCache entry above.
                    dataSet = ExecuteAndReturnDataSet("GetCarrier", parameters, false, MethodCache.SlidingExpiration.None);

                    // Only non-null results are cached. After a failure, the null result is
                    // returned and nothing is stored.
                    if (dataSet != null)
                    {
                        cache.Insert(dataSet, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        /// <summary>
        /// Get Carrier Name For Shipment
        /// </summary>
        /// <param name="shipmentID"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        public DataSet GetCarrierNameForShipment(int shipmentID, bool useCache)
        {
            DataSet dataSet = null;
            try
            {
                // The cache key is the shipment ID alone.
                MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrierNameForShipment", shipmentID.ToString());

                object result = null;

                // With useCache false the read is skipped, but the result is still written to the
                // cache below.
                if (useCache)
                {
                    result = cache.Get();
                }

                if (result != null)
                {
                    dataSet = (DataSet)result;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    parameters[0] = NullableSqlParameter.Create("@ShipmentID", shipmentID);
                    // The database is queried only on a cache miss or when useCache is false.
                    dataSet = ExecuteAndReturnDataSet("GetCarrierNameForShipment", parameters, false, MethodCache.SlidingExpiration.None);

                    if (dataSet != null)
                    {
                        // VeryShort expiry keeps the shipment-to-carrier name mapping close to
                        // current.
                        cache.Insert(dataSet, MethodCache.SlidingExpiration.VeryShort);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return dataSet;
        }

        #endregion

        #region Utility

        /// <summary>
        /// XmlDocument documents with doctype elements will generate query errors.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string PrepareXmlParameter(string xml)
        {
            // SQL Server rejects xml parameter values that carry a DOCTYPE or an encoding that
            // disagrees with the text it receives. The document is therefore reparsed and
            // reserialised before it is sent. LoadXml throws on empty or malformed input, and
            // callers catch or propagate that exception.
            XmlDocument document = new XmlDocument();
            // No resolver is set, so a DOCTYPE or external entity reference in the incoming XML is
            // not fetched or expanded during LoadXml.
            document.XmlResolver = null;
            document.LoadXml(xml);

            // After a successful LoadXml the document has at least a root element, so FirstChild
            // is never null here. It is either the existing declaration or the first node before
            // or at the root.
            if (document.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
            {
                // A .NET string reaches SQL Server as UTF-16, so the declaration must say utf-16.
                // When there was no declaration, one is inserted at the start of the document.
                document.InsertBefore(document.CreateXmlDeclaration("1.0", "utf-16", null), document.FirstChild);
            }
            else
            {
                // An existing declaration (for example one saying encoding="utf-8") is replaced
                // instead of kept. If it were kept, SQL Server would try to switch encodings while
                // parsing and fail.
                document.ReplaceChild(document.CreateXmlDeclaration("1.0", "utf-16", null), document.FirstChild);
            }

            // OuterXml serialises the whole document, including the new declaration and any
            // comments or processing instructions around the root.
            return document.OuterXml;
        }

        /// <summary>
        /// Adds the shipment and package charges from XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void AddShipmentAndPackageChargesFromXml(string xml)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Unlike AddQuote, there is no catch here, so malformed XML or a database error
            // propagates to the caller.
            parameters.Add(new SqlParameter("@Xml", PrepareXmlParameter(xml)));

            ExecuteCmd("AddShipmentAndPackageChargesFromXml", parameters, false);
        }

        #endregion

        /// <summary>
        /// Sets the ship release information.
        /// </summary>
        /// <param name="packageID">The package ID.</param>
        /// <param name="weight">The weight.</param>
        /// <param name="weightExact">The exact weight.</param>
        /// <param name="otherIdentifier">The other identifier.</param>
        /// <param name="width">The width.</param>
        /// <param name="length">The length.</param>
        /// <param name="height">The height.</param>
        public void SetShipReleaseInformation(int packageID, int weight, double weightExact, string otherIdentifier, double width, double length, double height)
        {
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(ConnectionString);

                SqlCommand sqlCommand = new SqlCommand("SetShipReleaseInformation", connection);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                sqlCommand.Parameters.AddWithValue("@PackageID", packageID);
                sqlCommand.Parameters.AddWithValue("@Weight", weight);
                sqlCommand.Parameters.AddWithValue("@WeightExact", weightExact);
                // OtherIdentifier is the only parameter built with NullableSqlParameter. The
                // numeric values are sent exactly as given.
                sqlCommand.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@OtherIdentifier", otherIdentifier));
                sqlCommand.Parameters.AddWithValue("@Width", width);
                sqlCommand.Parameters.AddWithValue("@Length", length);
                sqlCommand.Parameters.AddWithValue("@Height", height);

                connection.Open();
                // Errors are logged and swallowed, so a failed update leaves the package unchanged
                // with no signal to the caller.
                sqlCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (connection != null) connection.Close();
            }
        }

        #endregion
    }
}
