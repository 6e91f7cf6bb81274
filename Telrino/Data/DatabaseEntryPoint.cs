/*
 * Wraps SQL Server stored procedures for carrier services, package types, special services,
 * accounts, carrier functions, outputs and lookup tables. Each method either builds its own
 * SqlConnection and SqlCommand or hands a parameter list to the DatabaseCore helpers
 * ExecuteAndReturnDataSet, ExecuteCmd and ExecuteDeleteQuery. Most methods catch any exception,
 * log it through TelrinoLog and then return a neutral value (0, false or null), so callers must
 * test the result rather than rely on exceptions. Several read-only lookups first check a
 * MethodCache entry keyed by base.Cache, base.CacheKey and a name, and query the database only on
 * a miss.
 */
namespace Telrino.Data
{
    using Telrino.Classes.Logger;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Runtime.CompilerServices;
    using System.Text;

    public partial class Database : DatabaseCore
    {
        public int AddCarrierService(int serviceId, int carrierId, int carrierServiceTypeId, string description, int displayOrder, bool displayDefault, bool enabled, string symbol, bool isInternational)
        {
            // The connection is created outside the try so that the finally block can always reach
            // it. Close on a connection that was never opened does nothing, so an early failure
            // still ends cleanly.
            SqlConnection connection = new SqlConnection();
            // Stays 0 unless execution succeeds, so 0 is the failure result that callers see.
            int num = 0;
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("AddCarrierService", connection) {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.Add(new SqlParameter("@ID", serviceId));
                command.Parameters.Add(new SqlParameter("@Description", description));
                command.Parameters.Add(new SqlParameter("@CarrierID", carrierId));
                command.Parameters.Add(new SqlParameter("@CarrierServiceTypeID", carrierServiceTypeId));
                command.Parameters.Add(new SqlParameter("@DisplayOrder", displayOrder));
                command.Parameters.Add(new SqlParameter("@DisplayDefault", displayDefault));
                // The flag is inverted for the column, so enabled = true is sent as @Disabled =
                // false.
                command.Parameters.Add(new SqlParameter("@Disabled", !enabled));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Symbol", symbol));
                command.Parameters.Add(new SqlParameter("@IsInternational", isInternational));
                connection.Open();
                command.ExecuteNonQuery();
                // The cast requires an int in the parameter; a DBNull value would throw here and
                // fall into the catch, giving 0.
                num = (int) command.Parameters["@ID"].Value;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so the method returns the default 0
                // instead of propagating the error.
                TelrinoLog.WriteException(exception);
            }
            finally
            {
                // Runs on success and failure alike, so the pooled connection is released even
                // when ExecuteNonQuery throws.
                connection.Close();
            }
            return num;
        }

        /// <summary>
        /// Returns the currencies for one carrier. It passes the VeryLong expiration rather than
        /// None, unlike the other lookups here. This method has no try block, so an exception from
        /// the base call is not caught here.
        /// </summary>
        public DataSet GetCarrierCurrencies(int carrierId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierID", carrierId));
            return base.ExecuteAndReturnDataSet("GetCarrierCurrencies", parameters, false, MethodCache.SlidingExpiration.VeryLong);
        }

        public int AddCarrierPackageType(int packageId, int carrierId, string description, int displayOrder, bool displayDefault, bool enabled, bool carrierDefault, string symbol, int carrierPackageTypeGroupId)
        {
            SqlConnection connection = new SqlConnection();
            int num = 0;
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("AddCarrierPackageType", connection) {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.Add(new SqlParameter("@Description", description));
                command.Parameters.Add(new SqlParameter("@CarrierID", carrierId));
                command.Parameters.Add(new SqlParameter("@DisplayOrder", displayOrder));
                command.Parameters.Add(new SqlParameter("@DisplayDefault", displayDefault));
                // Inverted like the other writes: enabled = false is stored as @Disabled = true.
                command.Parameters.Add(new SqlParameter("@Disabled", !enabled));
                command.Parameters.Add(new SqlParameter("@CarrierDefault", carrierDefault));
                command.Parameters.Add(new SqlParameter("@ID", packageId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Symbol", symbol));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierPackageTypeGroupID", carrierPackageTypeGroupId));
                connection.Open();
                command.ExecuteNonQuery();
                num = (int) command.Parameters["@ID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            finally
            {
                connection.Close();
            }
            return num;
        }

        /// <summary>
        /// Updates one package type's description, group and disabled flag. It returns true unless
        /// an exception is thrown, in which case it logs and returns false. Unlike the add methods,
        /// it takes disabled directly and does not invert it.
        /// </summary>
        public bool SetCarrierPackageType(int packageTypeId, string description, int carrierPackageTypeGroupId, bool disabled)
        {
            SqlConnection connection = new SqlConnection();
            // Starts as true and is cleared only in the catch, so a procedure that affects no rows
            // still reports success.
            bool flag = true;
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("SetCarrierPackageType", connection)
                {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.Add(new SqlParameter("@CarrierPackageTypeID", packageTypeId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Description", description));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierPackageTypeGroupID", carrierPackageTypeGroupId));
                // @InvoicePackageTypeID is always sent as an empty string here, whatever the
                // caller passes.
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@InvoicePackageTypeID", string.Empty));
                command.Parameters.Add(new SqlParameter("@Disabled", disabled));
                connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
                flag = false;
            }
            finally
            {
                connection.Close();
            }
            return flag;
        }

        /// <summary>
        /// Lists the package requisitions for one shipment requisition with no cache expiration.
        /// Any exception is logged and null is returned, so callers must null-check the DataSet.
        /// </summary>
        public DataSet GetPackageRequisitions(int shipRequisitionID)
        {
            DataSet set = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@ShipmentRequisitionID", shipRequisitionID) };
                set = base.ExecuteAndReturnDataSet("GetPackageRequisitions", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Reads one package type through GetCarrierPackageType with expiration None. It lets
        /// exceptions from the base call propagate, because it has no catch of its own.
        /// </summary>
        public DataSet GetCarrierPackageTypeWithNoCaching(int carrierPackageTypeId)
        {
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeId) };
            return base.ExecuteAndReturnDataSet("GetCarrierPackageType", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Updates a carrier service's name, type, ordering, flags and SCAC code. It returns false
        /// only when an exception is thrown.
        /// </summary>
        public bool SetCarrierService(int serviceId, string serviceName, int serviceTypeId, int displayOrder, bool displayDefault, bool enabled, string SCAC, bool hazardousEnabled, bool isInternational)
        {
            SqlConnection connection = new SqlConnection();
            bool flag = true;
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("SetCarrierService", connection) {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.Add(new SqlParameter("@CarrierServiceID", serviceId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Description", serviceName));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierServiceTypeID", serviceTypeId));
                command.Parameters.Add(new SqlParameter("@DisplayOrder", displayOrder));
                command.Parameters.Add(new SqlParameter("@DisplayDefault", displayDefault));
                // The enabled argument is inverted for the column, as in AddCarrierService.
                command.Parameters.Add(new SqlParameter("@Disabled", !enabled));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@SCAC", SCAC));
                command.Parameters.Add(new SqlParameter("@HazardousEnabled", hazardousEnabled));
                command.Parameters.Add(new SqlParameter("@IsInternational", isInternational));
                connection.Open();
                command.ExecuteNonQuery();
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
                flag = false;
            }
            finally
            {
                connection.Close();
            }
            return flag;
        }

        public void AddSpecialService(int shipmentID, int packageID, int quoteID, int specialServicesID, string specialServiceValue, int shipmentRequsitionID)
        {
            List<SqlParameter> parameters = new List<SqlParameter> {
                DatabaseCore.NullableSqlParameter.Create("@ShipmentID", shipmentID),
                DatabaseCore.NullableSqlParameter.Create("@PackageID", packageID),
                DatabaseCore.NullableSqlParameter.Create("@QuoteID", quoteID),
                DatabaseCore.NullableSqlParameter.Create("@SpecialServicesID", specialServicesID),
                DatabaseCore.NullableSqlParameter.Create("@SpecialServiceValue", specialServiceValue),
                DatabaseCore.NullableSqlParameter.Create("@ExternalSpecialServiceIdentifier", string.Empty),
                DatabaseCore.NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequsitionID)
            };
            base.ExecuteCmd("AddSpecialService", parameters, false);
        }

        /// <summary>
        /// Returns the special services recorded for a shipment requisition, or null after logging
        /// if the query throws.
        /// </summary>
        public DataSet GetSpecialServices(int shipRequisitionID)
        {
            DataSet set = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@ShipmentRequisitionID", shipRequisitionID) };
                set = base.ExecuteAndReturnDataSet("GetSpecialServices", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Returns the special-service mappings for a carrier in the given language. Both values
        /// are sent as plain SqlParameters, and on error the method logs and returns null.
        /// </summary>
        public DataSet GetCarrierSpecialServiceMappings(int carrierID, string language)
        {
            DataSet set = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierID", carrierID), new SqlParameter("@Language", language) };
                set = base.ExecuteAndReturnDataSet("GetCarrierSpecialServiceMappings", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Returns the permission rows for an account from GetIOPCPPPermissions, or null when the
        /// query throws.
        /// </summary>
        public DataSet GetIOPCPPPermissions(int accountID)
        {
            DataSet set = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@AccountID", accountID) };
                set = base.ExecuteAndReturnDataSet("GetIOPCPPPermissions", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// A cache-aside read: it looks up the "GetCarrierSpecialServices" cache entry, and on a
        /// miss it queries with expiration None and stores the result itself with the Long
        /// expiration.
        /// </summary>
        public DataSet GetCarrierSpecialServices()
        {
            DataSet set = null;
            try
            {
                MethodCache cache = new MethodCache(base.Cache, base.CacheKey, "GetCarrierSpecialServices");
                object obj2 = cache.Get();
                // A non-null cache hit skips the database entirely. The cast assumes that only
                // DataSets are stored under this key, which holds for the insert below.
                if (obj2 != null)
                {
                    set = (DataSet) obj2;
                }
                else
                {
                    set = base.ExecuteAndReturnDataSet("GetCarrierSpecialServices", false, MethodCache.SlidingExpiration.None);
                    // Null results are not cached, so after a failed query the next call goes to
                    // the database again.
                    if (set != null)
                    {
                        cache.Insert(set, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Lists the special services that can be edited for a carrier, through
        /// ListEditableCarrierSpecialServices. On error it logs and returns null.
        /// </summary>
        public DataSet GetCarrierEditableSpecialServices(int carrierID)
        {
            DataSet set = null;
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierID", carrierID) };
                set = base.ExecuteAndReturnDataSet("ListEditableCarrierSpecialServices", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Sets the disabled flag on one carrier special-service mapping. It returns whatever
        /// ExecuteCmd reports, or false when an exception is thrown.
        /// </summary>
        public bool UpdateCarrierEditableSpecialServiceDisabled(int specialservicemappingID, bool disabledValue)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierSpecialServiceMappingID", specialservicemappingID), new SqlParameter("@CarrierSpecialServiceMappingsDisabled", disabledValue) };
                return base.ExecuteCmd("SetEditableCarrierSpecialServiceMappingDisabled", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        public int SetRateGroupMember(int groupMemberId, int rateGroupId, int carrierId, int carrierServiceId, int carrierPackageTypeId, int displayOrder)
        {
            SqlConnection connection = new SqlConnection();
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("SetRateGroupMember", connection) {
                    CommandType = CommandType.StoredProcedure
                };
                // InputOutput is what lets the procedure write a value back into this same
                // parameter object, which is read after execution.
                SqlParameter parameter = new SqlParameter("@RateGroupMemberID", groupMemberId) {
                    Direction = ParameterDirection.InputOutput
                };
                command.Parameters.Add(parameter);
                command.Parameters.Add(new SqlParameter("@RateGroupId", rateGroupId));
                command.Parameters.Add(new SqlParameter("@CarrierId", carrierId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierserviceId", carrierServiceId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CarrierPackageTypeID", carrierPackageTypeId));
                command.Parameters.Add(new SqlParameter("@DisplayOrder", displayOrder));
                connection.Open();
                command.ExecuteNonQuery();
                // If the procedure leaves the parameter NULL, this cast throws
                // InvalidCastException. The catch then logs it and sets the result to 0.
                groupMemberId = (int)parameter.Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
                groupMemberId = 0;
            }
            finally
            {
                connection.Close();
            }
            return groupMemberId;
        }

        /// <summary>
        /// Returns the account and shipping key types without caching or exception handling.
        /// </summary>
        public DataSet GetAccountAndShippingKeyTypes()
        {
            return base.ExecuteAndReturnDataSet("GetAccountAndShippingKeyTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Fetches the stored key bytes for an account and key type, reads the "Key" column through
        /// DataRowReader and decodes it as UTF-8. It returns null when the column yields no bytes
        /// or when any step throws.
        /// </summary>
        public string GetSecurityKey(int accountID, int keyTypeID)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { DatabaseCore.NullableSqlParameter.Create("@AccountID", accountID), DatabaseCore.NullableSqlParameter.Create("@KeyTypeID", keyTypeID) };
                DataSet set = base.ExecuteAndReturnDataSet("GetSecurityKey", parameters, false, MethodCache.SlidingExpiration.None);
                Telrino.Data.DataRowReader reader = new DataRowReader(set);
                byte[] byteArray = reader.GetByteArray("Key");
                if (byteArray != null)
                {
                    // UTF8.GetString turns the raw bytes into text. For example, the bytes 0x41
                    // 0x42 become "AB".
                    return Encoding.UTF8.GetString(byteArray);
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        public int SetAccount(int accountId, string newName, string newNumber, int carrierId, string signatureReleaseNumber, string displayAccountNumber, int autoCloseTime, int accountTypeId, string ssfFileVersionNumber = "1.3", string barcodeType = "Legacy", int currencyID = 150, bool CPPPriorityMailExpressEnabled = false, bool CPPPriorityMailEnabled = false, int CODCurrencyID = 0, int? shipmentIdentifierID = default(int?))
        {
            // This guard runs before any database work. Both newNumber and newName must be
            // non-null, newNumber must not be blank after Trim, newName may be at most 200
            // characters, and newNumber and signatureReleaseNumber at most 100 each. For example,
            // newNumber = "   " trims to length 0, so the method returns 0 without opening a
            // connection.
            if ((((newNumber != null) && (newName != null)) && (((newNumber != null) && (newNumber.Trim().Length != 0)) && (((newName == null) || (newName.Length <= 200)) && ((newNumber == null) || (newNumber.Length <= 100))))) && ((signatureReleaseNumber == null) || (signatureReleaseNumber.Length <= 100)))
            {
                SqlConnection connection = new SqlConnection();
                try
                {
                    connection.ConnectionString = base.ConnectionString;
                    SqlCommand command = new SqlCommand("SetAccount", connection)
                    {
                        CommandType = CommandType.StoredProcedure
                    };
                    // The caller's accountId goes in and the procedure's value comes back through
                    // this same parameter.
                    SqlParameter parameter = new SqlParameter("@AccountID", accountId) {
                        Direction = ParameterDirection.InputOutput
                    };
                    command.Parameters.Add(parameter);
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Description", newName));
                    command.Parameters.Add(new SqlParameter("@AccountNumber", newNumber));
                    command.Parameters.Add(new SqlParameter("@CarrierID", carrierId));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@SignatureReleaseNumber", signatureReleaseNumber));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@DisplayAccountNumber", displayAccountNumber));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@AccountTypeID", accountTypeId));
                    // The postal and manifest fields below are always sent as fixed 0 or
                    // empty-string values; none of them comes from the caller.
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@PackageNumberID", 0));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@SmartPostHubID", 0));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@MailerID", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@TrackingNumberID", 0));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@PostalServicePassword", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@PostalServiceUserID", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@EntryFacilityZipCode", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@ManifestNumberRange", 0));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@BPODPassword", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CommunicationType", string.Empty));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@USPS_SSF_FileVersion", ssfFileVersionNumber));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@USPS_BarcodeFormat", barcodeType));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CurrencyCodeID", currencyID));
                    command.Parameters.Add(new SqlParameter("@CPPPriorityMailExpressEnabled", CPPPriorityMailExpressEnabled));
                    command.Parameters.Add(new SqlParameter("@CPPPriorityMailEnabled", CPPPriorityMailEnabled));
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@CODCurrencyCodeID", CODCurrencyID));
                    // shipmentIdentifierID is the only nullable int argument; it is passed to
                    // NullableSqlParameter.Create as it stands.
                    command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@ShipmentIdentifierID", shipmentIdentifierID));
                    connection.Open();
                    command.ExecuteNonQuery();
                    accountId = (int) parameter.Value;
                }
                catch (Exception exception)
                {
                    TelrinoLog.WriteException(exception);
                    // Forces the failure result to 0 so that a caller cannot mistake the accountId
                    // it passed in for a saved record.
                    accountId = 0;
                }
                finally
                {
                    connection.Close();
                }
                return accountId;
            }
            // This is reached only when the validation guard above rejects the inputs.
            return 0;
        }

        /// <summary>
        /// Same cache-aside pattern as GetCarrierSpecialServices, under the "GetFunctions" key: a
        /// cache hit returns the cached DataSet, and a miss queries and stores any non-null result
        /// with the Long expiration.
        /// </summary>
        public DataSet GetFunctions()
        {
            DataSet set = null;
            try
            {
                MethodCache cache = new MethodCache(base.Cache, base.CacheKey, "GetFunctions");
                object obj2 = cache.Get();
                if (obj2 != null)
                {
                    set = (DataSet) obj2;
                }
                else
                {
                    set = base.ExecuteAndReturnDataSet("GetFunctions", false, MethodCache.SlidingExpiration.None);
                    if (set != null)
                    {
                        cache.Insert(set, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        public DataSet GetAllCarrierServices()
        {
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CarrierID", DBNull.Value) };
            return base.ExecuteAndReturnDataSet("GetCarrierServices", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Updates the proxy setting for one carrier function row. The result of ExecuteCmd is
        /// ignored, and exceptions are not caught here.
        /// </summary>
        public void SetCarrierFunction(int id, bool useProxyIfConfigured)
        {
            List<SqlParameter> parameters = new List<SqlParameter> {
                new SqlParameter("@ID", id),
                new SqlParameter("@UseProxyIfConfigured", useProxyIfConfigured)
            };
            base.ExecuteCmd("SetCarrierFunction", parameters, false);
        }

        public int AddCarrierFunction(int carrierId, int functionId, string uri, string uriTest, string postType, string requestXslt, string responseXslt, string formParameter, bool encodeRequest)
        {
            SqlConnection connection = new SqlConnection();
            int num = 0;
            try
            {
                connection.ConnectionString = base.ConnectionString;
                SqlCommand command = new SqlCommand("AddCarrierFunction", connection) {
                    CommandType = CommandType.StoredProcedure
                };
                command.Parameters.Add(new SqlParameter("@CarrierId", carrierId));
                command.Parameters.Add(new SqlParameter("@FunctionId", functionId));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@Uri", uri));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@UriTest", uriTest));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@PostType", postType));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@RequestXslt", requestXslt));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@ResponseXslt", responseXslt));
                command.Parameters.Add(DatabaseCore.NullableSqlParameter.Create("@FormParameter", formParameter));
                command.Parameters.Add(new SqlParameter("@EncodeRequest", encodeRequest));
                // Add(name, SqlDbType) returns the created parameter, so its Direction can be set
                // inline. Without Output, the value read after execution would not be filled in by
                // the procedure.
                command.Parameters.Add("@ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                connection.Open();
                command.ExecuteNonQuery();
                num = (int) command.Parameters["@ID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            finally
            {
                connection.Close();
            }
            return num;
        }

        /// <summary>
        /// Cache-aside read of payer types under the "GetPayerTypes" key, with the same miss, query
        /// and insert steps as GetFunctions.
        /// </summary>
        public DataSet GetAllPayerTypes()
        {
            DataSet set = null;
            try
            {
                MethodCache cache = new MethodCache(base.Cache, base.CacheKey, "GetPayerTypes");
                object obj2 = cache.Get();
                if (obj2 != null)
                {
                    set = (DataSet) obj2;
                }
                else
                {
                    set = base.ExecuteAndReturnDataSet("GetPayerTypes", false, MethodCache.SlidingExpiration.None);
                    if (set != null)
                    {
                        cache.Insert(set, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Replaces the extension mapping for an output in two steps. It first deletes the existing
        /// mappings through ExecuteDeleteQuery, then inserts one new mapping with order 1. It
        /// returns the ID written back by the procedure, or 0.
        /// </summary>
        public int SetOutputExtensionMapping(int outputId, int outputExtensionId)
        {
            SqlConnection connection = new SqlConnection();
            int num = 0;
            try
            {
                // The insert runs only when the delete call returns nonzero and outputExtensionId
                // is positive. For example, outputExtensionId = 0 still runs the delete, but the
                // method returns 0 and inserts nothing.
                if ((base.ExecuteDeleteQuery("DeleteOutputExtensionMappings", "OutputID", outputId, false) != 0) && (outputExtensionId > 0))
                {
                    connection.ConnectionString = base.ConnectionString;
                    SqlCommand command = new SqlCommand("SetOutputExtensionMapping", connection) {
                        CommandType = CommandType.StoredProcedure
                    };
                    // Sends num, which is still 0 at this point, as the starting value of the
                    // InputOutput @ID. The procedure's written-back value then replaces it.
                    SqlParameter parameter = new SqlParameter("@ID", num) {
                        Direction = ParameterDirection.InputOutput
                    };
                    command.Parameters.Add(parameter);
                    command.Parameters.Add(new SqlParameter("@OutputID", outputId));
                    command.Parameters.Add(new SqlParameter("@OutputExtensionID", outputExtensionId));
                    command.Parameters.Add(new SqlParameter("@OutputExtensionOrder", 1));
                    connection.Open();
                    command.ExecuteNonQuery();
                    num = (int) parameter.Value;
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
                num = 0;
            }
            finally
            {
                // This also runs when the guard skipped the insert and the connection was never
                // opened; Close then has no effect.
                connection.Close();
            }
            return num;
        }

        /// <summary>
        /// Forwards to SetOutput with 0 as the first argument, wrapping each non-nullable int in
        /// int?. It passes null in three argument positions that have no matching parameter here.
        /// The result is SetOutput's return value, unchanged.
        /// </summary>
        public int AddOutput(int userId, int carrierId, int outputTypeId, int outputProducerId, int outputPrinterId, int outputFormatId, int outputStockId, int printerId, int printMarginLeft, int printMarginTop, bool printLandscape, int printRotateTypeId, int printResizePercentage, int viewRotateTypeId, int viewResizePercentage, string itemPath, int copies, string userName, string password, string sqlCommand, bool printLater, bool autoCrop, int? autoCropRotateTypeID, int? autoCropResizeTypeID, int? autoCropResizePercentage, int? topPosition, int? leftPosition, int? printStockID, bool paginate, bool letBrowserResize)
        {
            return this.SetOutput(0, new int?(userId), new int?(carrierId), new int?(outputTypeId), outputProducerId, outputPrinterId, outputFormatId, null, new int?(outputStockId), new int?(printerId), new int?(printMarginLeft), new int?(printMarginTop), printLandscape, new int?(printRotateTypeId), new int?(printResizePercentage), new int?(viewRotateTypeId), new int?(viewResizePercentage), itemPath, copies, userName, password, sqlCommand, printLater, null, null, autoCrop, autoCropRotateTypeID, autoCropResizeTypeID, autoCropResizePercentage, topPosition, leftPosition, printStockID, paginate, letBrowserResize);
        }

        /// <summary>
        /// Cache-aside read of terms-of-sale types under the "GetTermsOfSaleTypes" key; null
        /// results are not stored.
        /// </summary>
        public DataSet GetAllTermOfSaleTypes()
        {
            DataSet set = null;
            try
            {
                MethodCache cache = new MethodCache(base.Cache, base.CacheKey, "GetTermsOfSaleTypes");
                object obj2 = cache.Get();
                if (obj2 != null)
                {
                    set = (DataSet) obj2;
                }
                else
                {
                    set = base.ExecuteAndReturnDataSet("GetTermsOfSaleTypes", false, MethodCache.SlidingExpiration.None);
                    if (set != null)
                    {
                        cache.Insert(set, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return set;
        }

        /// <summary>
        /// Looks up importer-of-record facilities by country code, passed through
        /// NullableSqlParameter.Create. It returns null after logging if the query throws.
        /// </summary>
        public DataSet GetImporterOfRecordFacilitiesByCountryCode(string countryCode)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { DatabaseCore.NullableSqlParameter.Create("@CountryCode", countryCode) };
                return base.ExecuteAndReturnDataSet("GetImporterOfRecordFacilitiesByCountryCode", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Same lookup keyed by importer-of-record code instead of country code. It uses the same
        /// null-on-exception result.
        /// </summary>
        public DataSet GetImporterOfRecordFacilitiesByIORCode(string IORCode)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[] { DatabaseCore.NullableSqlParameter.Create("@IORCode", IORCode) };
                return base.ExecuteAndReturnDataSet("GetImporterOfRecordFacilitiesByIORCode", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }
    }
}
