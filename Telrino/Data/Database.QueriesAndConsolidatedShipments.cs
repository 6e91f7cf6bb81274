/*
 * Wraps stored procedures for charges, shipment addresses, customer types, customers, contacts,
 * searches, carrier rating lookups, print engines, ports of entry and consolidated shipments
 * behind methods on the partial Database class. Some methods go through shared helpers
 * (ExecuteCmd, ExecuteAndReturnDataSet, ExecuteDeleteQuery). Others open their own SqlConnection,
 * build a SqlCommand, and close the connection in a finally block. Most methods log any exception
 * through TelrinoLog and return a default of null, 0 or false instead of throwing; AddCharge,
 * AddShipmentTransactionalAddress, DeleteContact and ListAddressBookTypes have no catch of their
 * own. Six Get methods read through a MethodCache keyed on their arguments. The methods share only
 * ConnectionString, Cache and CacheKey and need no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Inserts one charge row through the AddCharge procedure via ExecuteCmd. There is no
        /// try/catch here, so the caller sees whatever ExecuteCmd does on a database error. The
        /// optional currencyID and rateWeight default to 0 and are still sent, through
        /// NullableSqlParameter.Create like most of the other fields.
        /// </summary>
        public void AddCharge(int shipmentID, int packageID, int chargeTypeID, double chargeValue, string currencyCode, int rateTypeID, int currencyID = 0, double rateWeight = 0)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            parameters.Add(NullableSqlParameter.Create("@PackageID", packageID));
            // ChargeTypeID and ChargeValue are plain SqlParameters, so they bypass
            // NullableSqlParameter.Create and reach the procedure exactly as given, 0 included.
            parameters.Add(new SqlParameter("@ChargeTypeID", chargeTypeID));
            parameters.Add(new SqlParameter("@ChargeValue", chargeValue));
            parameters.Add(NullableSqlParameter.Create("@CurrencyCode", currencyCode));
            parameters.Add(NullableSqlParameter.Create("@RateTypeID", rateTypeID));
            // The argument currencyID is sent under the procedure parameter name @CurrencyCodeID,
            // so renaming either side must keep this pairing.
            parameters.Add(NullableSqlParameter.Create("@CurrencyCodeID", currencyID));
            parameters.Add(NullableSqlParameter.Create("@RateWeight", rateWeight));

            ExecuteCmd("AddCharge", parameters, false);
        }

        /// <summary>
        /// Inserts an insurance charge over its own connection rather than through ExecuteCmd. Any
        /// failure, from opening the connection to running the procedure, is logged and swallowed.
        /// Because the method returns void, callers get no signal that the row was not written.
        /// </summary>
        public void AddInsuranceCharge(int insuranceID, int rateTypeID, int chargeTypeID, double chargeValue, string currencyCode)
        {
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddInsuranceCharge", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@InsuranceID", insuranceID);
                cmd.Parameters.AddWithValue("@RateTypeID", rateTypeID);
                cmd.Parameters.AddWithValue("@ChargeTypeID", chargeTypeID);
                cmd.Parameters.AddWithValue("@ChargeValue", chargeValue);
                // Only the currency code goes through NullableSqlParameter.Create; the three IDs
                // and the value use AddWithValue, which infers the SQL type from the .NET value.
                cmd.Parameters.Add(NullableSqlParameter.Create("@CurrencyCode", currencyCode));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }
            finally
            {
                // conn stays null if the SqlConnection constructor itself throws, for example on a
                // malformed connection string, and the null check keeps the finally block from
                // throwing over the original error.
                if (conn != null)
                    conn.Close();
            }
        }

        public int AddShipmentTransactionalAddress(int shipmentID, int transactionalAddressTypeID, string organization, string contactName,
               string address1, string address2, string address3, string city, string region, string postalCode, string countryCode, string phone,
               string identificationNumber, int identificationNumberTypeID, string email, string jobTitle, string departmentName,
               string locationDescription, bool residential)
        {
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ShipmentID", shipmentID));
            parameters.Add(new SqlParameter("@TransactionalAddressTypeID", transactionalAddressTypeID));
            parameters.Add(NullableSqlParameter.Create("@Organization", organization));
            parameters.Add(NullableSqlParameter.Create("@ContactName", contactName));
            parameters.Add(NullableSqlParameter.Create("@Address1", address1));
            parameters.Add(NullableSqlParameter.Create("@Address2", address2));
            parameters.Add(NullableSqlParameter.Create("@Address3", address3));
            parameters.Add(NullableSqlParameter.Create("@City", city));
            parameters.Add(NullableSqlParameter.Create("@Region", region));
            parameters.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
            parameters.Add(NullableSqlParameter.Create("@CountryCode", countryCode));
            parameters.Add(NullableSqlParameter.Create("@Phone", phone));
            parameters.Add(NullableSqlParameter.Create("@IdentificationNumber", identificationNumber));
            parameters.Add(NullableSqlParameter.Create("@IdentificationNumberTypeID", identificationNumberTypeID));
            parameters.Add(NullableSqlParameter.Create("@Email", email));
            parameters.Add(NullableSqlParameter.Create("@JobTitle", jobTitle));
            parameters.Add(NullableSqlParameter.Create("@DepartmentName", departmentName));
            parameters.Add(NullableSqlParameter.Create("@LocationDescription", locationDescription));
            parameters.Add(new SqlParameter("@Residential", residential));

            // The output parameter must be in the list handed to ExecuteCmd so that this same
            // SqlParameter object receives the value after execution. The value is then read from
            // this local reference.
            SqlParameter outputParameter = new SqlParameter("@TransactionalAddressID", SqlDbType.Int);
            outputParameter.Direction = ParameterDirection.Output;
            parameters.Add(outputParameter);

            ExecuteCmd("AddShipmentTransactionalAddress", parameters, false);

            // The cast requires the procedure to have set the output to an int, and this method
            // has no catch around it.
            return (int)outputParameter.Value;
        }

        public int AddCustomerType(string description, out int customerTypeID)
        {
            int returnCode = 0;
            customerTypeID = 0;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddCustomerType", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@Description", description);

                cmd.Parameters.Add("@ReturnCode", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@CustomerTypeID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // ReturnCode is read before CustomerTypeID. If this read succeeds and the next one
                // throws, customerTypeID stays 0 and the catch overwrites returnCode with 1004.
                returnCode = Convert.ToInt32(cmd.Parameters["@ReturnCode"].Value);
                customerTypeID = (int)cmd.Parameters["@CustomerTypeID"].Value;
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
                // Every exception is reported as the fixed code 1004, so the return value does not
                // tell a connection failure from a procedure failure.
                returnCode = 1004;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return returnCode;
        }

        /// <summary>
        /// Deletes a customer type and returns true only when ExecuteNonQuery reports at least one
        /// affected row. A count of 0 gives false, and so does -1, which ADO.NET returns when the
        /// procedure does not report row counts; any exception also gives false.
        /// </summary>
        public bool DeleteCustomerType(int customerTypeID)
        {
            bool isDeleted = false;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("DeleteCustomerType", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@CustomerTypeID", customerTypeID);

                conn.Open();
                int rows = cmd.ExecuteNonQuery();

                isDeleted = (rows > 0);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
                isDeleted = false;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return isDeleted;
        }

        /// <summary>
        /// Delegates to ExecuteDeleteQuery and passes its int result straight through, whereas
        /// DeleteCustomerType and DeleteCustomer manage their own connection and return a bool.
        /// </summary>
        public int DeleteContact(int contactID)
        {
            return ExecuteDeleteQuery("DeleteContact", "@ContactID", contactID, false);
        }

        /// <summary>
        /// Runs the shipment search procedure with all sixteen filters and returns its DataSet, or
        /// null if anything throws. The two ship dates are converted with DateInUserTimeZone before
        /// being wrapped.
        /// </summary>
        public DataSet QueryShipments(int queryMode, string userName, int filterBy, DateTime shipDateFrom, DateTime shipDateTo,
            string attentionTo, string companyName, string city, string postalCode, string country, string bolNumber,
            string trackingNumber, int status, string carrierName, string basicQuery, string address1)
        {
            DataSet ds = null;

            try
            {
                // The array size must match the number of slots filled below. Adding a filter
                // means raising the size and giving the new filter the next index; otherwise the
                // helper receives a null slot or the assignment goes out of range.
                SqlParameter[] parameters = new SqlParameter[16];
                parameters[0] = NullableSqlParameter.Create("@QueryMode", queryMode);
                parameters[1] = NullableSqlParameter.Create("@UserName", userName);
                parameters[2] = NullableSqlParameter.Create("@FilterBy", filterBy);
                // Both date parameters pass false as a third argument to
                // NullableSqlParameter.Create, unlike the other filters here, which use the
                // two-argument form.
                parameters[3] = NullableSqlParameter.Create("@ShipDateFrom", DateInUserTimeZone(shipDateFrom), false);
                parameters[4] = NullableSqlParameter.Create("@ShipDateTo", DateInUserTimeZone(shipDateTo), false);
                parameters[5] = NullableSqlParameter.Create("@AttentionTo", attentionTo);
                parameters[6] = NullableSqlParameter.Create("@CompanyName", companyName);
                parameters[7] = NullableSqlParameter.Create("@City", city);
                parameters[8] = NullableSqlParameter.Create("@PostalCode", postalCode);
                parameters[9] = NullableSqlParameter.Create("@Country", country);
                parameters[10] = NullableSqlParameter.Create("@BoLNumber", bolNumber);
                parameters[11] = NullableSqlParameter.Create("@TrackingNumber", trackingNumber);
                parameters[12] = NullableSqlParameter.Create("@Status", status);
                parameters[13] = NullableSqlParameter.Create("@CarrierName", carrierName);
                parameters[14] = NullableSqlParameter.Create("@BasicQuery", basicQuery);
                parameters[15] = NullableSqlParameter.Create("@Address1", address1);

                // SlidingExpiration.None is passed and no MethodCache is consulted, so unlike the
                // carrier lookups below, every search goes to the database.
                ds = ExecuteAndReturnDataSet("QueryShipments", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Searches pickups by user, carrier and free-text query, and returns null after logging if
        /// the call fails.
        /// </summary>
        public DataSet QueryPickups(string userName, string carrierName, string basicQuery)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = NullableSqlParameter.Create("@UserName", userName);
                parameters[1] = NullableSqlParameter.Create("@CarrierName", carrierName);
                parameters[2] = NullableSqlParameter.Create("@BasicQuery", basicQuery);

                ds = ExecuteAndReturnDataSet("QueryPickups", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Searches customers by customer type and search text, passing recordCount and recordStart
        /// on to the procedure for paging. Returns null on any exception.
        /// </summary>
        public DataSet QueryCustomers(int customerTypeID, string query, string userName, int recordCount, int recordStart)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[5];
                parameters[0] = NullableSqlParameter.Create("@CustomerTypeID", customerTypeID);
                parameters[1] = NullableSqlParameter.Create("@SearchExpression", query);
                parameters[2] = NullableSqlParameter.Create("@UserName", userName);
                parameters[3] = NullableSqlParameter.Create("@RecordCount", recordCount);
                // RecordStart is a plain SqlParameter, so 0 is sent as the number 0, while
                // RecordCount goes through NullableSqlParameter.Create.
                parameters[4] = new SqlParameter("@RecordStart", recordStart);

                ds = ExecuteAndReturnDataSet("QueryCustomers", parameters, false, MethodCache.SlidingExpiration.None);

            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Follows the same pattern as DeleteCustomerType: true only for a positive affected-row
        /// count, and false for 0, -1 or any logged exception.
        /// </summary>
        public bool DeleteCustomer(int customerID)
        {
            bool isDeleted = false;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("DeleteCustomer", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@CustomerID", customerID);

                conn.Open();
                int rows = cmd.ExecuteNonQuery();

                isDeleted = (rows > 0);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
                isDeleted = false;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return isDeleted;
        }

        /// <summary>
        /// Lists address book types with no parameters and no MethodCache. There is no catch here,
        /// so errors reach the caller however ExecuteAndReturnDataSet handles them.
        /// </summary>
        public DataSet ListAddressBookTypes()
        {
            return ExecuteAndReturnDataSet("ListAddressBookTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Has the same search-and-page shape as QueryCustomers, without the customer type filter;
        /// it returns null on any exception.
        /// </summary>
        public DataSet QueryCostCenters(string query, string userName, int recordCount, int recordStart)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[4];
                parameters[0] = NullableSqlParameter.Create("@SearchExpression", query);
                parameters[1] = NullableSqlParameter.Create("@UserName", userName);
                parameters[2] = NullableSqlParameter.Create("@RecordCount", recordCount);
                parameters[3] = new SqlParameter("@RecordStart", recordStart);

                ds = ExecuteAndReturnDataSet("QueryCostCenters", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Looks up a cost center by sending both the numeric ID and the code, so which one is
        /// matched is decided inside the procedure. Unlike most methods here it builds a
        /// List&lt;SqlParameter&gt;, which ExecuteAndReturnDataSet also accepts.
        /// </summary>
        public DataSet GetCostCenter(int costCenterID, string costCenterCode)
        {
            DataSet ds = null;

            try
            {
                var parameters = new List<SqlParameter>();
                parameters.Add(NullableSqlParameter.Create("@ID", costCenterID));
                parameters.Add(NullableSqlParameter.Create("@Code", costCenterCode));
                ds = ExecuteAndReturnDataSet("GetCostCenter", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }


        /// <summary>
        /// Has the same shape as QueryCostCenters, but the procedure it calls is
        /// QueryShipRequisitions.
        /// </summary>
        public DataSet QueryRequisitions(string query, string userName, int recordCount, int recordStart)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[4];
                parameters[0] = NullableSqlParameter.Create("@SearchExpression", query);
                parameters[1] = NullableSqlParameter.Create("@UserName", userName);
                parameters[2] = NullableSqlParameter.Create("@RecordCount", recordCount);
                parameters[3] = new SqlParameter("@RecordStart", recordStart);

                ds = ExecuteAndReturnDataSet("QueryShipRequisitions", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Reads through a cache whose entry is identified by this instance's CacheKey, the method
        /// name and the argument strings. For example, carrierID 7 and userName "ops" give the keys
        /// "7" and "ops". A hit returns the cached DataSet without a database call; a miss runs the
        /// query and stores the result.
        /// </summary>
        public DataSet GetCarrierRating(int carrierID, string userName)
        {
            DataSet ds = null;

            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(carrierID.ToString());
                keys.Add(userName);

                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetCarrierRating", keys);

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = NullableSqlParameter.Create("@UserName", userName);
                    // The query itself is run with SlidingExpiration.None. Caching happens just
                    // below, with a Long sliding expiration, once the result is back.
                    ds = ExecuteAndReturnDataSet("GetCarrierRating", parameters, false, MethodCache.SlidingExpiration.None);

                    // A null DataSet is never stored, so a later call with the same keys queries
                    // the database again instead of reusing an empty entry.
                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Uses the same read-through caching as GetCarrierRating with a single key from
        /// carrierRatingID, passed through the string overload of MethodCache instead of a
        /// StringCollection.
        /// </summary>
        public DataSet GetCarrierRatingOptions(int carrierRatingID)
        {
            DataSet ds = null;

            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetCarrierRatingOptions", carrierRatingID.ToString());

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    parameters[0] = new SqlParameter("@CarrierRatingID", carrierRatingID);
                    ds = ExecuteAndReturnDataSet("GetCarrierRatingOptions", parameters, false, MethodCache.SlidingExpiration.None);

                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Returns the carrier package type ID from VerifyCarrierPackageType when that call returns
        /// a nonzero value. When it returns 0, the method falls back to the ID column of the
        /// carrier's default package type.
        /// </summary>
        public int GetMatchedOrDefaultCarrierPackageTypeID(int carrierID, int carrierPackageTypeID)
        {
            int matchedCarrierPackageTypeID = 0;

            try
            {
                matchedCarrierPackageTypeID = VerifyCarrierPackageType(carrierID, carrierPackageTypeID);

                if (matchedCarrierPackageTypeID == 0)
                {
                    // Only the first row of the first table is used. If the default lookup returns
                    // null, no tables or no rows, the indexing throws and the catch logs it. The
                    // method then returns 0, because the variable still holds the 0 from the
                    // verify step; the same holds if VerifyCarrierPackageType itself throws.
                    DataRow dr = GetDefaultCarrierPackageType(carrierID).Tables[0].Rows[0];
                    DataRowReader reader = new DataRowReader(dr);
                    matchedCarrierPackageTypeID = reader.GetInt("ID");
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return matchedCarrierPackageTypeID;
        }

        /// <summary>
        /// Caches per carrier and service pair: carrierID 3 and carrierServiceID 12 give the keys
        /// "3" and "12". Changing the key list changes which calls share a cache entry.
        /// </summary>
        public DataSet GetCarrierServiceRating(int carrierID, int carrierServiceID)
        {
            DataSet ds = null;

            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(carrierID.ToString());
                keys.Add(carrierServiceID.ToString());

                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetCarrierServiceRating", keys);

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@CarrierServiceID", carrierServiceID);
                    ds = ExecuteAndReturnDataSet("GetCarrierServiceRating", parameters, false, MethodCache.SlidingExpiration.None);

                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Uses the same caching pattern, keyed on rateEngineID alone.
        /// </summary>
        public DataSet GetRateEngine(int rateEngineID)
        {
            DataSet ds = null;

            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetRateEngine", rateEngineID.ToString());

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    parameters[0] = new SqlParameter("@RateEngineID", rateEngineID);
                    ds = ExecuteAndReturnDataSet("GetRateEngine", parameters, false, MethodCache.SlidingExpiration.None);

                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Unlike the other Get lookups in this group, this one is not cached and takes a nullable
        /// ID. It passes true as the third argument to NullableSqlParameter.Create, where
        /// QueryShipments passes false.
        /// </summary>
        public DataSet GetPrintEngine(int? printEngineID)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = NullableSqlParameter.Create("@ID", printEngineID, true);
                // The procedure called is GetCustomPrintEngine. A null printEngineID is sent as
                // NULL.
                ds = ExecuteAndReturnDataSet("GetCustomPrintEngine", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                Telrino.Classes.Logger.TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Uses the same caching pattern, keyed on portOfEntryID alone.
        /// </summary>
        public DataSet GetPortOfEntry(int portOfEntryID)
        {
            DataSet ds = null;

            try
            {
                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetPortOfEntry", portOfEntryID.ToString());

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1];
                    parameters[0] = new SqlParameter("@PortOfEntryID", portOfEntryID);
                    ds = ExecuteAndReturnDataSet("GetPortOfEntry", parameters, false, MethodCache.SlidingExpiration.None);

                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }

        /// <summary>
        /// Returns the consolidated shipment that holds the given package, or 0. ExecuteScalar
        /// returns null when the procedure yields no rows and DBNull.Value when the first column is
        /// NULL. Both cases, and any exception, leave the result at 0.
        /// </summary>
        public int GetConsolidatedShipmentIDByPackageID(int packageID)
        {
            int consolidatedShipmentID = 0;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(this.ConnectionString);
                SqlCommand cmd = new SqlCommand("GetConsolidatedShipmentIDByPackageID", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PackageID", packageID);

                conn.Open();
                object id = cmd.ExecuteScalar();

                // Unboxing with (int) requires the first column to come back as an SQL int. Any
                // other numeric type throws here, is logged, and gives 0.
                if ((id != null) && (id != DBNull.Value))
                    consolidatedShipmentID = (int)id;
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return consolidatedShipmentID;
        }

        /// <summary>
        /// Caches the defaults under all four arguments in order, so carrier 5, user "ops", account
        /// 0 and key 0 give "5", "ops", "0", "0". userName is a plain SqlParameter here, while
        /// accountID and shippingKeyID go through NullableSqlParameter.Create.
        /// </summary>
        public DataSet GetConsolidatedShippingDefaults(int carrierID, string userName, int accountID, int shippingKeyID)
        {
            DataSet ds = null;

            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(carrierID.ToString());
                keys.Add(userName);
                keys.Add(accountID.ToString());
                keys.Add(shippingKeyID.ToString());

                MethodCache cache = new MethodCache(this.Cache, this.CacheKey, "GetConsolidatedShippingDefaults", keys);

                object cachedValue = cache.Get();

                if (cachedValue != null)
                {
                    ds = (DataSet)cachedValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[4];
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@UserName", userName);
                    parameters[2] = NullableSqlParameter.Create("@AccountID", accountID);
                    parameters[3] = NullableSqlParameter.Create("@ShippingKeyID", shippingKeyID);
                    ds = ExecuteAndReturnDataSet("GetConsolidatedShippingDefaults", parameters, false, MethodCache.SlidingExpiration.None);

                    if (ds != null)
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }


        public int AddConsolidatedShipment(int carrierID, int consolidatedShipmentTypeID, int accountID, int shippingKeyID, string apiIdentifier,
        int brokerID, bool brokerUseCarrier, int brokerBillingPayerTypeID, string brokerBillingAccountNumber, int importerOfRecordID,
        int returnToID, string weightUOM, string dimensionsUOM, string currency, DateTime shipDate, int termsOfSaleTypeID,
        bool linehaulUseCarrier, string linehaulSCAC, int linehaulBillingPayerTypeID, string linehaulBillingPayerAccountNumber,
        string description, int portOfEntryID, string countryOfManufacture, string shipperReference, string parsNumber,
        string consolidatedUniqueShipmentIdentifier, string iORCode, string recipientCountry, int dutyPayerTypeID, string dutyPayerAccount,
        int billingPayerTypeID, string billingPayerAccount, string sEDExepmtNumber, string aESTransactionNumber)
        {
            int consolidatedShipmentID = 0;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(this.ConnectionString);
                SqlCommand cmd = new SqlCommand("AddConsolidatedShipment", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
                // ConsolidatedShipmentTypeID and the two UseCarrier flags are the only values
                // passed with AddWithValue; every other field goes through
                // NullableSqlParameter.Create.
                cmd.Parameters.AddWithValue("@ConsolidatedShipmentTypeID", consolidatedShipmentTypeID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@AccountID", accountID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShippingKeyID", shippingKeyID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ApiIdentifier", apiIdentifier));
                cmd.Parameters.Add(NullableSqlParameter.Create("@BrokerID", brokerID));
                cmd.Parameters.AddWithValue("@BrokerUseCarrier", brokerUseCarrier);
                cmd.Parameters.Add(NullableSqlParameter.Create("@BrokerBillingPayerTypeID", brokerBillingPayerTypeID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@BrokerBillingAccountNumber", brokerBillingAccountNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ImporterOfRecordID", importerOfRecordID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReturnToID", returnToID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@WeightUOM", weightUOM));
                cmd.Parameters.Add(NullableSqlParameter.Create("@DimensionsUOM", dimensionsUOM));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Currency", currency));
                // ShipDate passes true as the third argument and is sent without the
                // DateInUserTimeZone conversion that QueryShipments applies to its dates.
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipDate", shipDate, true));
                cmd.Parameters.Add(NullableSqlParameter.Create("@TermsOfSaleTypeID", termsOfSaleTypeID));
                cmd.Parameters.AddWithValue("@LinehaulUseCarrier", linehaulUseCarrier);
                cmd.Parameters.Add(NullableSqlParameter.Create("@LinehaulSCAC", linehaulSCAC));
                cmd.Parameters.Add(NullableSqlParameter.Create("@LinehaulBillingPayerTypeID", linehaulBillingPayerTypeID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@LinehaulBillingPayerAccountNumber", linehaulBillingPayerAccountNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Description", description));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PortOfEntryID", portOfEntryID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CountryOfManufacture", countryOfManufacture));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipperReference", shipperReference));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ParsNumber", parsNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ConsolidatedUniqueShipmentIdentifier", consolidatedUniqueShipmentIdentifier));
                cmd.Parameters.Add(NullableSqlParameter.Create("@IORCode", iORCode));
                cmd.Parameters.Add(NullableSqlParameter.Create("@RecipientCountry", recipientCountry));
                cmd.Parameters.Add(NullableSqlParameter.Create("@DutyPayerTypeID", dutyPayerTypeID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@DutyPayerAccount", dutyPayerAccount));
                cmd.Parameters.Add(NullableSqlParameter.Create("@BillingPayerTypeID", billingPayerTypeID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@BillingPayerAccount", billingPayerAccount));
                // The argument sEDExepmtNumber feeds the procedure parameter @SEDExemptNumber, and
                // the two spellings differ, so renaming must keep this mapping.
                cmd.Parameters.Add(NullableSqlParameter.Create("@SEDExemptNumber", sEDExepmtNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@AESTransactionNumber", aESTransactionNumber));
                cmd.Parameters.Add("@ConsolidatedShipmentID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // The output is read only after ExecuteNonQuery returns. The null check guards the
                // cast, and any exception from the cast is caught below, leaving the result at 0.
                object id = cmd.Parameters["@ConsolidatedShipmentID"].Value;

                if (id != null)
                    consolidatedShipmentID = (int)id;
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return consolidatedShipmentID;
        }

        /// <summary>
        /// Updates the state, description, API identifier and port of entry of an existing
        /// consolidated shipment. Success means only that no exception was thrown; the affected-row
        /// count is not checked, so an ID that matches nothing still returns true unless the
        /// procedure raises an error.
        /// </summary>
        public bool SetConsolidatedShipment(int consolidatedShipmentID, int consolidatedShipmentStateID, string description, string apiIdentifier, int portOfEntryID)
        {
            bool successful = false;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(this.ConnectionString);
                SqlCommand cmd = new SqlCommand("SetConsolidatedShipment", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ConsolidatedShipmentID", consolidatedShipmentID);
                cmd.Parameters.AddWithValue("@ConsolidatedShipmentStateID", consolidatedShipmentStateID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@Description", description));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ApiIdentifier", apiIdentifier));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PortOfEntryID", portOfEntryID));

                conn.Open();
                cmd.ExecuteNonQuery();

                successful = true;
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
                successful = false;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return successful;
        }

        /// <summary>
        /// Loads one consolidated shipment by ID with SlidingExpiration.None and no MethodCache,
        /// like the other uncached reads, and returns null on any logged exception.
        /// </summary>
        public DataSet GetConsolidatedShipment(int consolidatedShipmentID)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID);
                ds = ExecuteAndReturnDataSet("GetConsolidatedShipment", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception error)
            {
                TelrinoLog.WriteException(error);
            }

            return ds;
        }
    }
}
