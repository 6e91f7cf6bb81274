/*
 * Runs stored procedures and a few inline SQL statements for tenants, e-mail templates, image
 * resources, shipment transactions, manifests, currencies, licensing data, notifications and
 * server literals. Each method builds its SqlParameter list and hands it to the inherited Execute
 * helpers. Output and InputOutput parameters are read only after ExecuteCmd reports success;
 * otherwise the method returns 0, false or a default. Some lookups are cached through MethodCache
 * with a very long sliding expiration. SetTenantPassword chains GetTenant, an ALTER LOGIN
 * statement and SetTenant, and the currency methods chain a cached carrier lookup with a fallback
 * to the ISO currency table.
 */
namespace Telrino.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using Telrino.Classes;
    using Telrino.Classes.Logger;
    using Telrino.Common;
    using Telrino.Models;

    public partial class Database : DatabaseCore
    {
        public DataSet GetEmailTemplate(int id)
        {
            // The id is sent as @ID, and the whole result set of the procedure comes back to the
            // caller unchanged.
            SqlParameter param = new SqlParameter("@ID", id);

            return this.ExecuteAndReturnDataSet("GetEmailTemplate", param, false);
        }

        public int SetEmailTemplate(int Id, string description, byte[] contents)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter idParam = new SqlParameter("@ID", Id);
            // InputOutput sends the caller's id and lets the procedure write back the ID of the
            // row it saved, which is then returned.
            idParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(idParam);
            parameters.Add(NullableSqlParameter.Create("@Value", contents));
            parameters.Add(NullableSqlParameter.Create("@Description", description));

            if (this.ExecuteCmd("SetEmailTemplate", parameters, false))
            {
                // A direct (int) cast unboxes, so it succeeds only if the procedure leaves a boxed
                // Int32 in the parameter.
                return (int)idParam.Value;
            }

            // A failed command gives 0, which callers get in place of an ID.
            return 0;
        }

        #region Tenant Stored Procedures

        public int AllocateTenant(int tenantType, string name, string hostname)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // The parameter is declared with an explicit Int type and size 4 because it carries no
            // input value from which ADO.NET could infer its type.
            SqlParameter param = new SqlParameter("@ID", SqlDbType.Int, 4);
            param.Direction = ParameterDirection.Output;
            parameters.Add(param);

            parameters.Add(NullableSqlParameter.Create("@Name", name));
            parameters.Add(NullableSqlParameter.Create("@HostName", hostname));
            parameters.Add(NullableSqlParameter.Create("@TenantType", tenantType));

            // The generated tenant ID is read from the output parameter only when the command
            // succeeded; otherwise the method returns 0.
            if (this.ExecuteCmd("AllocateTenant", parameters, false))
            {
                return Convert.ToInt32(param.Value);
            }

            return 0;
        }

        public bool SetTenantPassword(int id, string newPassword)
        {
            // The tenant must exist with at least one row in its first table; the stored
            // connection string supplies the SQL login whose password is changed.
            DataSet tenant = this.GetTenant(id);
            if (tenant != null && tenant.Tables.Count > 0 && tenant.Tables[0].Rows.Count > 0)
            {
                Tenant tenantData = new Tenant(tenant);

                // The builder parses the tenant's stored connection string so the login name can
                // be taken from its UserID and, later, a new Password written into it.
                SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder(tenantData.ConnectionString);
                // A "]" in the login name is doubled so the name stays inside the bracketed
                // identifier, and a single quote in the password is doubled so it stays inside the
                // string literal. For example, a password of ab'c is written as 'ab''c'. A null
                // password becomes an empty string. CHECK_POLICY = OFF makes SQL Server skip its
                // password policy checks for this login.
                string sql = string.Format("ALTER LOGIN [{0}] WITH Password = '{1}', CHECK_POLICY = OFF", sqlConnection.UserID.Replace("]", "]]"), (newPassword ?? string.Empty).Replace("'", "''"));
                // The stored connection string is rewritten only after the login change succeeds,
                // so the saved password never gets ahead of the one the server accepts.
                if (this.ExecuteSQL(sql))
                {
                    // Setting Password on the builder and calling ToString keeps every other key
                    // of the original connection string and replaces only the password.
                    sqlConnection.Password = newPassword;
                    // All other tenant fields are written back as they were read. TenantType is
                    // nullable, and .Value throws InvalidOperationException if it holds no value.
                    // The method reports success only when SetTenant returns a non-zero ID.
                    return this.SetTenant(tenantData.ID, tenantData.Name, tenantData.HostName, tenantData.Enabled, sqlConnection.ToString(), tenantData.Priority, tenantData.SqlServerID, tenantData.TenantType.Value) != 0;
                }
            }

            // Returns false when the tenant is not found or the login change fails.
            return false;
        }

        public int SetTenant(int id, string name, string hostname, bool enabled, string connectionString, int? priority, int sqlServerID, int tenantType)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter param = new SqlParameter("@ID", id);
            // The caller's id goes in, and the procedure's ID comes back through the same
            // parameter.
            param.Direction = ParameterDirection.InputOutput;
            parameters.Add(param);

            parameters.Add(NullableSqlParameter.Create("@Name", name));
            parameters.Add(NullableSqlParameter.Create("@HostName", hostname));
            parameters.Add(NullableSqlParameter.Create("@Enabled", enabled));
            parameters.Add(new SqlParameter("@ConnectionString", connectionString));
            parameters.Add(NullableSqlParameter.Create("@Priority", priority));
            parameters.Add(NullableSqlParameter.Create("@SqlServerID", sqlServerID));
            parameters.Add(NullableSqlParameter.Create("@TenantType", tenantType));

            if (this.ExecuteCmd("SetTenant", parameters, false))
            {
                return Convert.ToInt32(param.Value);
            }

            return 0;
        }

        public DataSet SearchTenants(string searchTerm, bool includeUnallocated, int start, int limit)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // The search term, the flag for unallocated tenants and the paging values go to the
            // procedure as given; start and limit are not checked here.
            parameters.Add(NullableSqlParameter.Create("@SearchTerm", searchTerm));
            parameters.Add(new SqlParameter("@IncludeUnAllocated", includeUnallocated));
            parameters.Add(new SqlParameter("@Start", start));
            parameters.Add(new SqlParameter("@Limit", limit));

            return this.ExecuteAndReturnDataSet("SearchTenants", parameters, false);
        }

        public int DeleteTenant(int id)
        {
            // The id is bound to @ID, and the integer result of the shared delete helper is
            // returned as it is.
            return this.ExecuteDeleteQuery("DeleteTenant", "@ID", id, false);
        }

        public DataSet GetTenant(int id)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@ID", id));
            // An empty identifier is sent alongside the numeric ID, so this lookup goes by ID
            // alone.
            parameters.Add(NullableSqlParameter.Create("@Identifier", string.Empty));
            return this.ExecuteAndReturnDataSet("GetTenant", parameters, false);
        }

        #endregion

        #region Resources

        public DataSet GetResources()
        {
            return this.ExecuteAndReturnDataSet("GetResources", false);
        }

        public DataSet GetResource(Resources rid)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            // The enum value is cast to its underlying int to form @ID.
            parameters[0] = new SqlParameter("@ID", (int)rid);
            return this.ExecuteAndReturnDataSet("GetResource", parameters, false);
        }

        public int SetResource(Resources id, byte[] contents, string fileName)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The resource ID is sent in and the ID written back by the procedure is returned, or
            // 0 on failure.
            SqlParameter idParam = new SqlParameter("@ID", (int)id);
            idParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(idParam);
            // The stored name is the file name without its extension. For "logo.png", Name is
            // "logo".
            parameters.Add(NullableSqlParameter.Create("@Name", System.IO.Path.GetFileNameWithoutExtension(fileName)));
            parameters.Add(NullableSqlParameter.Create("@Contents", contents));
            // The MIME type is built from the extension with its dot removed, so "logo.png" gives
            // "image/png" and a name with no extension gives "image/". fileName must not be null:
            // GetExtension(null) returns null, and the Replace call would then throw.
            string mime = System.IO.Path.GetExtension(fileName).Replace(".", "");
            parameters.Add(NullableSqlParameter.Create("@MimeType", string.Format("image/{0}", mime)));
            if (this.ExecuteCmd("SetResource", parameters, false))
            {
                return Convert.ToInt32(idParam.Value);
            }

            return 0;
        }

        #endregion

        #region Amber Road

        public void UpdateAmberRoadTransaction(ref string transactionId, ref int internalId, string requestXml, string ackXml, string responseXml, string status, string shipmentServerGuid, string bookingReferenceNumber = null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The transaction ID goes to the procedure and comes back from it. NVarChar with Size
            // 50 is set explicitly because a string output parameter needs a size to receive its
            // value.
            SqlParameter param = NullableSqlParameter.Create("@transactionID", transactionId);
            param.Direction = ParameterDirection.InputOutput;
            param.Size = 50;
            param.SqlDbType = SqlDbType.NVarChar;
            parameters.Add(param);

            // @id always starts at 0. The incoming value of internalId is not sent; the ref is
            // only assigned from the output after the call.
            SqlParameter internalIdParam = NullableSqlParameter.Create("@id", 0);
            internalIdParam.Direction = ParameterDirection.InputOutput;
            internalIdParam.SqlDbType = SqlDbType.Int;
            parameters.Add(internalIdParam);

            parameters.Add(NullableSqlParameter.Create("@requestXml", requestXml));
            parameters.Add(NullableSqlParameter.Create("@ackXml", ackXml));
            parameters.Add(NullableSqlParameter.Create("@responseXml", responseXml));

            parameters.Add(new SqlParameter("@status", status));
            parameters.Add(NullableSqlParameter.Create("@shipmentServerID", shipmentServerGuid));
            // The booking reference is added only when it is non-empty; otherwise the parameter is
            // left out of the call entirely.
            if (!string.IsNullOrEmpty(bookingReferenceNumber))
            {
                parameters.Add(NullableSqlParameter.Create("@bookingReferenceNumber", bookingReferenceNumber));
            }

            // If the command fails, both ref arguments keep the values the caller passed.
            if (this.ExecuteCmd("UpdateAmberRoadExportTransaction", parameters, false))
            {
                transactionId = Convert.ToString(param.Value);
                // internalId is overwritten only when the procedure returned a non-null ID, so a
                // DBNull output leaves the caller's value in place.
                if (internalIdParam.Value != DBNull.Value)
                {
                    internalId = Convert.ToInt32(internalIdParam.Value);
                }
            }
        }

        public DataSet GetUpdatedAmberRoadTransactionStatus(string shipmentServerID)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@shipmentServerID", shipmentServerID));

            return this.ExecuteAndReturnDataSet("GetUpdatedAmberRoadTransactionStatus", parameters, false);
        }

        public DataSet GetPendingAmberRoadTransactions()
        {
            // An empty parameter list is passed so the list-taking overload of the helper can be
            // used.
            var parameters = new List<SqlParameter>();

            return this.ExecuteAndReturnDataSet("GetPendingAmberRoadTransactions", parameters, false);
        }

        public DataSet GetAmberRoadExportResult(string transactionID)
        {
            return this.ExecuteAndReturnDataSet("GetAmberRoadExportResult", new SqlParameter("@ID", transactionID), false);
        }

        public int SetAmberRoadExportComplete(string transactionID)
        {
            // The success flag of ExecuteCmd is mapped to 1 or 0.
            if (this.ExecuteCmd("SetAmberRoadExportComplete", new SqlParameter("@ID", transactionID), false))
            {
                return 1;
            }

            return 0;
        }

        #endregion

        #region Reports and Other things

        public DataSet GetAllShipmentsToManifest(int accountId, DateTime dateClosed)
        {
            var dsResult = new DataSet();

            // The same query runs twice with two different third arguments. Rows of the first set
            // are kept apart, and rows of the second set that share a PackageReference with the
            // first are dropped.
            DataSet dsErrShipments = this.GetShipmentsToManifest(accountId, dateClosed, 65);

            DataSet dsShipmentsAll = this.GetShipmentsToManifest(accountId, dateClosed, 87);

            // The loop runs backwards so that RemoveAt only shifts rows already visited. With five
            // rows, removing index 3 leaves indices 0 to 2 still to check and unchanged.
            for (int i = dsShipmentsAll.Tables[0].Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = dsShipmentsAll.Tables[0].Rows[i];
                DataRowReader drr = new DataRowReader(dr);
                // A null PackageReference is compared as an empty string. Single quotes are
                // doubled so the value stays inside the quoted literal of the DataTable filter
                // expression.
                if (dsErrShipments.Tables[0].Select(string.Format("PackageReference='{0}'", (drr.GetString("PackageReference") ?? string.Empty).Replace("'", "''"))).Length > 0)
                {
                    dsShipmentsAll.Tables[0].Rows.RemoveAt(i);
                }
            }

            // The tables are copied because a DataTable can belong to only one DataSet at a time,
            // and adding an original that is still owned by its source set would throw.
            dsResult.Tables.Add(dsErrShipments.Tables[0].Copy());
            dsResult.Tables[0].TableName = "Certified ERR Shipments";
            dsResult.Tables.Add(dsShipmentsAll.Tables[0].Copy());
            dsResult.Tables[1].TableName = "Certified Shipments";

            return dsResult;
        }

        public string GetSSFVersionNumberForAccount(int accountID)
        {
            // This default is returned when the procedure yields no row or throws. A first cell
            // that is not a string, such as DBNull, gives null through the as cast.
            string SSFVersionNumber = "1.3";

            SqlParameter param = new SqlParameter("@AccountID", accountID);

            try
            {
                DataSet ds = this.ExecuteAndReturnDataSet("GetSSFVersionNumberForAccount", param, false);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    SSFVersionNumber = ds.Tables[0].Rows[0].ItemArray[0] as string;
                }
            }
            catch
            {
                // Don't catch up if an error occurred  - Let the default value get passed back
            }

            return SSFVersionNumber;
        }

        public string GetUSPSECertifiedBarcodeType(int accountID)
        {
            // "Legacy" is returned when there is no row or any exception occurs. As above, a
            // non-string first cell yields null.
            string barcodeType = "Legacy";

            SqlParameter param = new SqlParameter("@AccountID", accountID);

            try
            {
                DataSet ds = this.ExecuteAndReturnDataSet("GetUSPSECertifiedBarcodeType", param, false);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    barcodeType = ds.Tables[0].Rows[0].ItemArray[0] as string;
                }
            }
            catch
            {
                // Don't catch up if an error occurred  - Let the default value get passed back
            }

            return barcodeType;
        }

        public string GetAmberRoadGlobalTransactionID(int transactionID)
        {
            string globalTransactionID = string.Empty;

            DataSet ds = this.ExecuteAndReturnDataSet("GetAmberRoadGlobalTransactionID", new SqlParameter("@ID", transactionID), false);
            // A value is read only when exactly one row comes back; zero rows or several rows give
            // an empty string.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count == 1)
            {
                globalTransactionID = ds.Tables[0].Rows[0].ItemArray[0] as string;
            }

            return globalTransactionID;
        }

        public string GetSchemaName()
        {
            string SchemaName = string.Empty;

            // SCHEMA_NAME() with no argument returns the default schema of the current database
            // user.
            DataSet ds = this.ExecuteSQLAndReturnDataSet("SELECT SCHEMA_NAME()", false);

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // ToString on a DBNull cell gives an empty string, so a null schema also results
                // in "".
                SchemaName = ds.Tables[0].Rows[0][0].ToString();
            }

            return SchemaName;
        }
        
        public DataSet GetShipmentRequisitionByID(string ID)
        {
            System.Data.DataSet dsShipmentRequisition = null;

            try
            {
                // A non-numeric ID makes Convert.ToInt32 throw FormatException, which is logged,
                // and null is returned. A null string converts to 0 and is queried as ID 0.
                int intID = System.Convert.ToInt32(ID);

                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@ID", intID);                

                dsShipmentRequisition = this.ExecuteAndReturnDataSet("GetShipRequisitionByID", parameters, false);
            }
            catch (Exception ex)
            {
                // Any failure, in parsing or in the query, is logged and ends with the null
                // initial value being returned.
                TelrinoLog.WriteException(ex);
            }

            return dsShipmentRequisition;
        }

        public bool UpdatePackageUniqueIdentifier(int packageID, string packageUniqueIdentifier)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@PackageID", packageID);
            parameters[1] = new SqlParameter("@PackageUniqueIdentifier", packageUniqueIdentifier);

            // Returns ExecuteCmd's success flag; no result rows are read.
            return this.ExecuteCmd("UpdatePackageUniqueIdentifier", parameters, false);
        }

        public bool UpdateShipmentThirdPartyHazardousIdentifier(int shipmentID, string uniqueIdentifier)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@ShipmentID", shipmentID);
            parameters[1] = new SqlParameter("@UniqueIdentifier", uniqueIdentifier);

            return this.ExecuteCmd("UpdateShipmentThirdPartyHazardousIdentifier", parameters, false);
        }

        public DataSet GetAllTimezones()
        {
            return ExecuteAndReturnDataSet("GetAllTimeZones", false);
        }

        public DataSet GetCurrencyCodes()
        {
            // This overload caches the result with a very long sliding expiration, so later
            // changes to the currency table may not show until the entry expires.
            return this.ExecuteAndReturnDataSet("GetCurrencyCodes", false, MethodCache.SlidingExpiration.VeryLong);
        }

        public DataRow GetCurrencyCodeID(string currencyCode)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@CurrencyCode", currencyCode);
            // Also cached. Returns the first matching row, or null when there is none.
            DataSet ds = this.ExecuteAndReturnDataSet("GetCurrencyCodeId", parameters, false, MethodCache.SlidingExpiration.VeryLong);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0];
            }

            return null;
        }

        public DataSet GetCurrencyCode(int carrierID, string carrierCurrency)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@CarrierID", carrierID));
            parameters.Add(new SqlParameter("@CarrierCurrency", carrierCurrency));
            // Also cached, keyed through the helper by the carrier ID and the carrier's currency
            // string.
            return this.ExecuteAndReturnDataSet("GetCurrencyCode", parameters, false, MethodCache.SlidingExpiration.VeryLong);
        }

        public string GetCurrencyCode(int currencyID)
        {
            // Works from the cached full currency list instead of querying by ID, then filters it
            // in memory.
            DataSet ds = this.GetCurrencyCodes();
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // The int is formatted straight into the filter expression, so no quoting is
                // needed. An ID of 5 gives the filter "ID = 5".
                DataRow[] drs = ds.Tables[0].Select(string.Format("ID = {0}", currencyID));
                if (drs.Length > 0)
                {
                    DataRowReader reader = new DataRowReader(drs[0]);
                    return reader.GetString("Code");
                }
            }

            // An empty string is returned when the list is empty or no row has the ID.
            return string.Empty;
        }

        public string GetCarrierCurrencyCode(int carrierID, string ISOCurrencyCode, out int ISOCurrencyID, out string ISOCurrencySymbol)
        {
            // The carrier-specific mapping comes first. When its CarrierCurrencyCode is null, the
            // ISO table supplies the ID and symbol, and the ISO code passed in is returned
            // unchanged.
            DataSet ds = this.GetCarrierCurrencyCodeByCode(carrierID, ISOCurrencyCode);
            DataRowReader reader = new DataRowReader(ds);
            if (!reader.GetIsNull("CarrierCurrencyCode"))
            {
                // Both branches assign the two out values, as C# requires, and both read them from
                // columns named ID and Symbol.
                ISOCurrencyID = reader.GetInt("ID");
                ISOCurrencySymbol = reader.GetString("Symbol");
                return reader.GetString("CarrierCurrencyCode");
            }
            else
            {
                DataRow dr = this.GetCurrencyCodeID(ISOCurrencyCode);
                reader = new DataRowReader(dr);
                ISOCurrencyID = reader.GetInt("ID");
                ISOCurrencySymbol = reader.GetString("Symbol");
                return ISOCurrencyCode;
            }
        }

        public string GetCarrierCurrencyCode(int carrierID, string ISOCurrencyCode)
        {
            DataSet ds = this.GetCarrierCurrencyCodeByCode(carrierID, ISOCurrencyCode);
            DataRowReader reader = new DataRowReader(ds);
            // Same lookup as the overload above, without the ID and symbol: returns the carrier's
            // code when one is mapped, otherwise the ISO code that was passed in.
            if (!reader.GetIsNull("CarrierCurrencyCode"))
            {
                return reader.GetString("CarrierCurrencyCode");
            }
            else
            {
                return ISOCurrencyCode;
            }
        }

        private DataSet GetCarrierCurrencyCodeByCode(int carrierID, string ISOCurrencyCode)
        {
            // The carrier ID and ISO code form the cache key, so each carrier and currency pair is
            // cached separately. Both public GetCarrierCurrencyCode overloads share these entries.
            StringCollection stringCollection = new StringCollection();
            stringCollection.Add(carrierID.ToString());
            stringCollection.Add(ISOCurrencyCode);
            var cache = new MethodCache(Cache, CacheKey, "GetCarrierCurrencyCode", stringCollection);
            // Caching is switched on explicitly for this lookup before the first Get.
            cache.Enabled = true;
            DataSet ds = (DataSet)cache.Get();
            // On a cache miss, the procedure is run and its result stored with a very long sliding
            // expiration.
            if (ds == null)
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@CarrierID", carrierID));
                parameters.Add(new SqlParameter("@CurrencyCode", ISOCurrencyCode));
                ds = this.ExecuteAndReturnDataSet("GetCarrierCurrencyCodeByCode", parameters, false);
                cache.Insert(ds, MethodCache.SlidingExpiration.VeryLong);
            }

            return ds;
        }

        [Obsolete("Report gathering and upload now handled by reporting task")]
        public DataSet GetLicensingReportData()
        {
            try
            {
                return this.ExecuteAndReturnDataSet("GetLicensingReportData", false);
            }
            catch (Exception ex)
            {
                // The error is written to the event log only and then rethrown to the caller.
                Classes.Logger.TelrinoLog.WriteEventLogOnly(ex, "Error Gathering Licensing Report Data");
                throw ex;
            }
        }

        public bool UpdateLicenseReportData(int transactionType, int locationID, int carrierID, int packageCount, int carrierServiceID, string sslUserName, string httpUsername, 
            string workstationIdentifier, bool isErr, bool isTracked, bool isGroupShipping, bool isAes, bool isHazmat, 
            bool isCrossBorder, bool isPack, bool isBlackBox, bool isROWTransaction, bool isInternational, bool IsShipmentRequisition)
        {
            // Any exception, including one raised while building the parameters, is swallowed and
            // reported as false.
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(new SqlParameter("@TransactionType", transactionType));
                parameters.Add(new SqlParameter("@LocationID", locationID));
                parameters.Add(new SqlParameter("@CarrierID", carrierID));
                parameters.Add(new SqlParameter("@CarrierServiceID", carrierServiceID));
                parameters.Add(new SqlParameter("@UserName", sslUserName));
                parameters.Add(new SqlParameter("@RawUserName", httpUsername));
                parameters.Add(new SqlParameter("@WorkstationIdentifier", workstationIdentifier));
                parameters.Add(new SqlParameter("@ERR", isErr));
                parameters.Add(new SqlParameter("@Track", isTracked));
                parameters.Add(new SqlParameter("@GroupShip", isGroupShipping));
                parameters.Add(new SqlParameter("@AES", isAes));
                parameters.Add(new SqlParameter("@HazMat", isHazmat));
                parameters.Add(new SqlParameter("@CrossBorder", isCrossBorder));
                parameters.Add(new SqlParameter("@Pack", isPack));
                parameters.Add(new SqlParameter("@Blackbox", isBlackBox));
                parameters.Add(new SqlParameter("@ROW", isROWTransaction));
                // Package count is sent with the transaction flags as one staging row for the
                // licensing report.
                parameters.Add(new SqlParameter("@PackageCount", packageCount));

                parameters.Add(new SqlParameter("@International", isInternational));
                parameters.Add(new SqlParameter("@Requisition", IsShipmentRequisition));

                return this.ExecuteCmd("UpdateLicenseReportData", parameters, false);
            }
            catch
            {
                return false;
            }
        }

        public DataSet GetLicenseReportStagingData()
        {
            return this.ExecuteAndReturnDataSet("GetLicensingTransactionData", false);
        }

        public DataSet GetLicenseReportsConfigData()
        {
            // Calls the same procedure as the obsolete GetLicensingReportData but without its
            // logging and rethrow, so exceptions reach the caller directly.
            return this.ExecuteAndReturnDataSet("GetLicensingReportData", false);
        }

        public bool ClearReportingData()
        {
            // Builds the command itself, with CommandType.StoredProcedure, and uses the ExecuteCmd
            // overload that takes a ready-made SqlCommand.
            SqlCommand cmd = new SqlCommand("ClearReportingData");
            cmd.CommandType = CommandType.StoredProcedure;
            return this.ExecuteCmd(cmd, false);
        }

        #endregion

        public DataSet GetDataForRetransmitERRDocument(int documentId)
        {
            return this.ExecuteAndReturnDataSet("GetDataForRetransmitERRDocument", new SqlParameter("@DocumentID", documentId), false);
        }

        /// <summary>
        /// Returns 1 when either unit is null or empty or the command fails, so multiplying by the
        /// result leaves a quantity unchanged. For example, an empty newUOM gives 1.
        /// </summary>
        public double GetUOMConversionFactor(string originalUOM, string newUOM)
        {
            if (!string.IsNullOrEmpty(originalUOM) && !string.IsNullOrEmpty(newUOM))
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                double val = 0;
                // The parameter is created with a double value so ADO.NET gives it a
                // floating-point SQL type; the value itself is ignored because the direction is
                // Output.
                SqlParameter param = new SqlParameter("@ConversionFactor", val);
                param.Direction = ParameterDirection.Output;
                parameters.Add(param);
                parameters.Add(NullableSqlParameter.Create("@OriginalUOM", originalUOM));
                parameters.Add(NullableSqlParameter.Create("@NewUOM", newUOM));

                if (this.ExecuteCmd("GetUOMConversionFactor", parameters, false))
                {
                    // The factor is read only after a successful call.
                    return Convert.ToDouble(param.Value);
                }
            }

            return 1;
        }

        public bool SetUserShowHazardousNotification(string userName, bool showHazardousNotification)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@UserName", userName);
            parameters[1] = new SqlParameter("@ShowHazardousNotification", showHazardousNotification);

            return this.ExecuteCmd("SetUserShowHazardousNotification", parameters, false);
        }

        public DataSet GetEndOfDayStatus(int carrierID, int accountID, int shippingKeyID, string identifier)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@CarrierID", carrierID));
            parameters.Add(new SqlParameter("@AccountID", accountID));
            // shippingKeyID and identifier go through NullableSqlParameter.Create, while the
            // carrier and account IDs are plain parameters.
            parameters.Add(NullableSqlParameter.Create("@ShippingKeyID", shippingKeyID));
            parameters.Add(NullableSqlParameter.Create("@Identifier", identifier));

            return this.ExecuteAndReturnDataSet("GetEndOfDayStatus", parameters, false);
        }

        public DataSet GetActiveNotificationMessages(DateTime currentdatetime,string userName=null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@currentDate", currentdatetime, false));
            // userName defaults to null when the caller leaves it out.
            parameters.Add(NullableSqlParameter.Create("@userName", userName));
            return this.ExecuteAndReturnDataSet("GetActiveNotificationMessages", parameters, false);
        }

        public DataSet GetNotificationMessages(int? notificationId = null)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null notificationId is passed through NullableSqlParameter.Create, not filtered
            // out here.
            parameters.Add(NullableSqlParameter.Create("@notificationID", notificationId));
            return this.ExecuteAndReturnDataSet("GetNotificationMessages", parameters, false);
        }

        public int SetNotificationMsg(int type, int? locationId, int? profileId, string notification, bool active, string description, DateTime? startsOn, DateTime? endsOn, string displayAt, int notificationId = 0)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // 0 is the default ID. The ID written back by the procedure is returned after the
            // save.
            SqlParameter param = new SqlParameter("@NotificationID", notificationId);
            param.Direction = ParameterDirection.InputOutput;
            parameters.Add(param);
            parameters.Add(NullableSqlParameter.Create("@Type", type));
            parameters.Add(NullableSqlParameter.Create("@LocationID", locationId));
            parameters.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            parameters.Add(NullableSqlParameter.Create("@Notification", notification));
            parameters.Add(NullableSqlParameter.Create("@Active", active));
            parameters.Add(NullableSqlParameter.Create("@Description", description));

            // Guarantee a start date at midnight
            if (startsOn.HasValue)
            {
                // Rebuilding the value through the DateTime constructor also sets Kind to
                // Unspecified. A value of 14:30 on any day becomes 00:00:00 on that day.
                startsOn = new DateTime(startsOn.Value.Year, startsOn.Value.Month, startsOn.Value.Day, 0, 0, 0, 0);
            }

            parameters.Add(NullableSqlParameter.Create("@StartsOn", startsOn, true, false));

            // Guarantee an end date at 1 second before midnight
            if (endsOn.HasValue)
            {
                // Any end time on a given day becomes 23:59:59.000 on that same day, with
                // milliseconds set to zero.
                endsOn = new DateTime(endsOn.Value.Year, endsOn.Value.Month, endsOn.Value.Day, 23, 59, 59, 0);
            }

            parameters.Add(NullableSqlParameter.Create("@EndsOn", endsOn, true, false));

            parameters.Add(NullableSqlParameter.Create("@DisplayAt", displayAt));
            if (this.ExecuteCmd("SetNotificationMsg", parameters, false))
            {
                // The (int) cast needs the procedure to leave a boxed Int32 in @NotificationID; 0
                // is returned when the command fails.
                return (int)param.Value;
            }

            return 0;
        }

        public int DeleteNotificationMsg(int notificationId)
        {
            // The ID is bound under the parameter name given here and sent through the shared
            // delete helper.
            return ExecuteDeleteQuery("DeleteNotificationMsg", "@notificaitonID", notificationId, false);
        }

        public DataSet GetAllProfiles()
        {
            return ExecuteAndReturnDataSet("GetAllProfiles", false);
        }

        #region Localization and Literals

        public DataSet GetListOptionTranslations(int listID, string language, int listOrder)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            parameters.Add(new SqlParameter("@ListID", listID));
            parameters.Add(NullableSqlParameter.Create("@Language", language));
            // The list ID, language and list order are sent as given, and the procedure's rows
            // come back to the caller.
            parameters.Add(new SqlParameter("@ListOrder", listOrder));
            return this.ExecuteAndReturnDataSet("GetListOptionTranslations", parameters, false);
        }

        public DataSet GetServerLiteral(ServerLiteral literalID, string language)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // The enum value is cast to int and sent as @MessageID. Results are cached per literal
            // and language with a very long sliding expiration.
            parameters.Add(new SqlParameter("@MessageID", (int)literalID));
            parameters.Add(new SqlParameter("@Language", language));

            return this.ExecuteAndReturnDataSet("GetServerLiteral", parameters, false, MethodCache.SlidingExpiration.VeryLong);
        }

        public string GetServerLiteralValue(ServerLiteral messageType, string language)
        {
            // Reads the Text column through DataRowReader from the cached literal DataSet, so
            // repeated calls do not reach the database while the cache entry lives.
            DataRowReader reader = new DataRowReader(this.GetServerLiteral(messageType, language));
            return reader.GetString("Text");
        }

        public DataSet GetServerLiterals(string language, string pageName)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@Language", language);
            parameters[1] = new SqlParameter("@PageName", pageName);

            // Unlike GetServerLiteral, this page-wide lookup is not cached.
            return ExecuteAndReturnDataSet("GetServerLiterals", parameters, false);
        }

        public bool CleanTemplateTranslations()
        {
            // Returns only the success flag of the procedure call.
            return this.ExecuteCmd("CleanTemplateTranslations", false);
        }

        #endregion

        public DataSet GetOutputRulesByFunctionAndOuputType(int functionID, int documentID, int ruleLevel)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@FunctionID", functionID));
            // The documentID argument is sent as @OutputTypeID.
            parameters.Add(new SqlParameter("@OutputTypeID", documentID));
            parameters.Add(new SqlParameter("@RuleLevel", ruleLevel));
            return this.ExecuteAndReturnDataSet("GetOutputRulesByFunctionAndOuputType", parameters, false);
        }
    }
}
