/*
 * Data-access methods of the partial Database class that run stored procedures for orders, pick
 * lists, pack items, customers, addresses, shipments, quotes and EEI status. A method either opens
 * its own SqlConnection, builds a stored-procedure SqlCommand and closes the connection in a
 * finally block, or hands its parameters to the inherited ExecuteCmd or ExecuteAndReturnDataSet
 * helpers. Several lookups first ask a MethodCache keyed by method name and argument, and store
 * only non-null results with a Short or Long sliding expiration. Most methods catch exceptions,
 * log them through TelrinoLog and return a default (false, 0, null or the code 1006), so callers
 * must check return values rather than expect exceptions. Output parameters carry generated IDs
 * and return codes back to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using Telrino.Classes.Logger;


namespace Telrino.Data
{
    /// <summary>
    /// Inherited DB methods
    /// </summary>
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Checks if order has enough data to do EEI Filing
        /// </summary>
        /// <param name="shipmentReference">Shipment's reference</param>
        /// <returns></returns>
        public bool CanDoEEIFiling(string shipmentReference)
        {
            // Stays false unless the procedure completes and its output flag is read, so every
            // failure path reads as "cannot file".
            bool candoeeifiling = false;
            // Declared outside the try so the finally block can reach it; it stays null if the
            // constructor throws, which is why finally checks for null before closing.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("CanDoEEIFiling", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ShipmentReference", shipmentReference);
                // Output-only bit parameter; its value exists only after the command has executed.
                cmd.Parameters.Add("@CanDoEEIFiling", SqlDbType.Bit).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Read only after ExecuteNonQuery, when output parameters are filled in. If the
                // procedure leaves the flag NULL the value is DBNull, the cast throws
                // InvalidCastException, the catch logs it and false is returned.
                candoeeifiling = (bool)cmd.Parameters["@CanDoEEIFiling"].Value;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a caller cannot tell a database error
                // from a real "false".
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    // Runs on success and on failure alike, so the connection is released either
                    // way.
                    conn.Close();
                }
            }
            return candoeeifiling;
        }

        /// <summary>
        /// Adds a transactional address
        /// </summary>
        /// <returns></returns>
        public int AddTransactionalAddress(int transactionalAddressTypeID, string organization, string contactName, string address1, string address2, string address3, string city, string region, string postalCode, string countryCode, string phone, string identificationNumber, int identificationNumberTypeID, string email, string jobTitle, string departmentName, string locationDescription, bool residential)
        {
            // Parameters are collected in a list and run through the inherited ExecuteCmd rather
            // than a locally opened connection; this method has no try/catch, so any exception
            // ExecuteCmd lets through reaches the caller.
            List<SqlParameter> spList = new List<SqlParameter>();
            // Remains 0 when ExecuteCmd reports failure, so a return of 0 means no address ID was
            // obtained.
            int trAddressID = 0;

            spList.Add(new SqlParameter("@TransactionalAddressTypeID", transactionalAddressTypeID));
            spList.Add(NullableSqlParameter.Create("@Organization", organization));
            spList.Add(NullableSqlParameter.Create("@ContactName", contactName));
            spList.Add(NullableSqlParameter.Create("@Address1", address1));
            spList.Add(NullableSqlParameter.Create("@Address2", address2));
            spList.Add(NullableSqlParameter.Create("@Address3", address3));
            spList.Add(NullableSqlParameter.Create("@City", city));
            spList.Add(NullableSqlParameter.Create("@Region", region));
            spList.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
            spList.Add(NullableSqlParameter.Create("@CountryCode", countryCode));
            spList.Add(NullableSqlParameter.Create("@Phone", phone));
            spList.Add(NullableSqlParameter.Create("@IdentificationNumber", identificationNumber));
            // The integer identification type goes through the same NullableSqlParameter.Create
            // helper as the strings, while the address type ID on the first parameter is a plain
            // SqlParameter.
            spList.Add(NullableSqlParameter.Create("@IdentificationNumberTypeID", identificationNumberTypeID));
            spList.Add(NullableSqlParameter.Create("@Email", email));
            spList.Add(NullableSqlParameter.Create("@JobTitle", jobTitle));
            spList.Add(NullableSqlParameter.Create("@DepartmentName", departmentName));
            spList.Add(NullableSqlParameter.Create("@LocationDescription", locationDescription));
            spList.Add(new SqlParameter("@Residential", residential));
            
            // A local reference to the output parameter is kept because it sits in a plain list,
            // not in a command's named collection, and its value is read back after execution.
            SqlParameter trAddressIDParam = new SqlParameter("@TransactionalAddressID", SqlDbType.Int);
            trAddressIDParam.Direction = ParameterDirection.Output;
            spList.Add(trAddressIDParam);

            if (ExecuteCmd("AddTransactionalAddress", spList, false))
            {
                // Read only when ExecuteCmd returned true; the cast expects the procedure to have
                // assigned an integer, and a DBNull here would throw out of this method.
                trAddressID = (int)trAddressIDParam.Value;
            }

            return trAddressID;
        }

        /// <summary>
        /// Get the relevant data for an Order to get a status from the government
        /// </summary>
        /// <returns></returns>
        public DataSet GetEEIStatus(string shipmentReference)
        {
            // Null is returned both when the query yields no DataSet and when an exception has
            // been logged.
            DataSet eeiStatus = null;
            try
            {
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@ShipmentReference", shipmentReference) };
                // No MethodCache lookup happens in this method and the query runs with
                // SlidingExpiration.None, unlike the address and organization lookups.
                eeiStatus = ExecuteAndReturnDataSet("GetEEIStatus", parms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return eeiStatus;
        }

        /// <summary>
        /// Gets user address
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public DataSet GetUserAddress(string userName)
        {
            DataSet userAddressDS = null;
            try
            {
                // The cache entry is identified by the shared Cache, this instance's CacheKey, the
                // method name and the user name, so each user has a separate entry.
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetUserAddress", userName);
                // Null means a cache miss; since only non-null DataSets are ever inserted, a
                // stored null cannot be told apart from a miss.
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    userAddressDS = (DataSet)cachedResult;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@UserName", userName) };
                    // On a miss the query runs with SlidingExpiration.None and this method does
                    // its own caching just below.
                    userAddressDS = ExecuteAndReturnDataSet("GetUserAddress", parms, false, MethodCache.SlidingExpiration.None);

                    if (userAddressDS != null)
                    {
                        // Per-user address data uses the Long expiration, while the pack item, BoL
                        // and quote lookups use Short. A null DataSet is never inserted, so a
                        // failed lookup is retried on the next call.
                        mCache.Insert(userAddressDS, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return userAddressDS;
        }

        /// <summary>
        /// Adds a customer. Returns ID of the added customer (0 if unable to add/update)
        /// </summary>
        /// <returns></returns>
        public int AddCustomer(string customerReference, string title, string firstName, string surname, string attentionTo, string organization, string address1, string address2, string address3, string city, string region, string postalCode, string country, string phone, string alternatePhone, string email, string notes, bool residential, string userName, string duns, string vendorNumber, string locationIdentifier, string outputItemPath, int customerID, int customerTypeID)
        {
            // 0 is the failure value promised by the summary; the catch block forces it on any
            // exception.
            int outputCustomerID = 0;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddCustomer", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                
                // InputOutput: the caller's customerID is sent in and the same parameter carries
                // the procedure's resulting ID back. In SQL Server an output parameter the
                // procedure does not assign returns its input value, so passing 42 to a procedure
                // that leaves it alone returns 42.
                SqlParameter customerIDParam = new SqlParameter("@CustomerID", SqlDbType.Int);
                customerIDParam.Direction = ParameterDirection.InputOutput;
                customerIDParam.Value = customerID;
                cmd.Parameters.Add(customerIDParam);
               
                // AddWithValue infers the SQL type from the .NET int and bool values, while the
                // text fields go through NullableSqlParameter.Create.
                cmd.Parameters.AddWithValue("@CustomerTypeID", customerTypeID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomerReference", customerReference));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Title", title));
                cmd.Parameters.Add(NullableSqlParameter.Create("@FirstName", firstName));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Surname", surname));
                cmd.Parameters.Add(NullableSqlParameter.Create("@AttentionTo", attentionTo));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Organization", organization));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Address1", address1));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Address2", address2));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Address3", address3));
                cmd.Parameters.Add(NullableSqlParameter.Create("@City", city));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Region", region));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Country", country));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Phone", phone));
                cmd.Parameters.Add(NullableSqlParameter.Create("@AlternatePhone", alternatePhone));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Email", email));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Notes", notes));
                cmd.Parameters.AddWithValue("@Residential", residential);
                cmd.Parameters.Add(NullableSqlParameter.Create("@UserName", userName));

                cmd.Parameters.Add(NullableSqlParameter.Create("@DUNS", duns));
                cmd.Parameters.Add(NullableSqlParameter.Create("@VendorNumber", vendorNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@LocationIdentifier", locationIdentifier));
                cmd.Parameters.Add(NullableSqlParameter.Create("@OutputItemPath", outputItemPath));

                conn.Open();
                cmd.ExecuteNonQuery();

                // Read from the parameter object's collection after execution; a DBNull here makes
                // the cast throw, which the catch turns into a return of 0.
                outputCustomerID = (int)cmd.Parameters["@CustomerID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // Set again so that 0 is returned on every failure, regardless of where in the try
                // the exception was raised.
                outputCustomerID = 0;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return outputCustomerID;
        }

        /// <summary>
        /// Checks if PackItem is included into an Order or any Order's PickList
        /// </summary>
        public bool PackItemIsInOrder(int orderID, int packItemID)
        {
            // Defaults to false, so an empty result, a failed cast or any exception all read as
            // "not in the order".
            bool packItemIsInOrder = false;
            try
            {
                // The inner catch handles every Exception, so the outer catch is reached only if
                // the inner catch or the finally block itself throws.
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(ConnectionString);
                    SqlCommand cmd = new SqlCommand("PackItemIsInOrder", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@OrderID", orderID);
                    cmd.Parameters.AddWithValue("@PackItemID", packItemID);

                    conn.Open();
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // procedure returns no rows.
                    object result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        // The cast needs a bit column; a DBNull or a different type throws, is
                        // logged by the inner catch, and false is returned.
                        packItemIsInOrder = (bool)result;
                    }
                }
                catch (Exception ex)
                {
                    TelrinoLog.WriteException(ex);
                }
                finally
                {
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return packItemIsInOrder;
        }

        /// <summary>
        /// Assigns a new box to all PickLists with this pack sizes (updates PacksClosed for the new/updated box in PickLists).
        /// </summary>
        /// <param name="packItemID"></param>
        public void AssignPackItemToChildOrdersPickLists(int packItemID)
        {
            // Failures are logged and not reported, so the caller gets no signal whether the
            // PickLists were updated.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AssignPackItemToChildOrdersPickLists", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PackItemID", packItemID);

                conn.Open();
                // Nothing is read back; the PacksClosed update described in the summary happens
                // entirely inside the procedure.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }            
        }

        /// <summary>
        /// Returns first oder's consignee address related to PackItem.
        /// </summary>
        /// <param name="packItemID">ID of PackItem.</param>
        /// <returns>DataSet containing the consignee address.</returns>
        public DataSet GetPackItemOrderAddress(int packItemID)
        {
            DataSet consigneeAddressDS = null;
            try
            {
                // The integer ID is turned into a string for the cache key, so pack item 15 is
                // stored under "15".
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetPackItemOrderAddress", packItemID.ToString());
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    consigneeAddressDS = (DataSet)cachedResult;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@PackItemID", packItemID) };
                    // Runs only on a cache miss; the result is cached by this method, not by the
                    // helper call.
                    consigneeAddressDS = ExecuteAndReturnDataSet("GetPackItemOrderAddress", parms, false, MethodCache.SlidingExpiration.None);

                    if (consigneeAddressDS != null)
                    {
                        // Short expiration for pack item addresses; a null result is not cached
                        // and is fetched again on the next call.
                        mCache.Insert(consigneeAddressDS, MethodCache.SlidingExpiration.Short);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return consigneeAddressDS;
        }

        /// <summary>
        /// Gets CarrierID by BoL number
        /// </summary>
        /// <param name="bolNumber">Bill of loading number</param>
        /// <returns>CarrierID</returns>
        public int GetCarrierIDByBoLNumber(string bolNumber)
        {
            // 0 is returned when no carrier is found, when the carrier column is NULL and on any
            // error.
            int carrierID = 0;
            try
            {
                // Cached values here are boxed ints, not DataSets, so the cast on a hit is to int.
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetCarrierIDByBoLNumber", bolNumber);
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    carrierID = (int)cachedResult;
                }
                else
                {
                    // The nested try logs database errors here; the outer catch covers failures
                    // from the cache calls and from the inner handlers.
                    SqlConnection conn = null;
                    try
                    {
                        conn = new SqlConnection(ConnectionString);
                        SqlCommand cmd = new SqlCommand("GetCarrierIDByBoLNumber", conn);
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@BoLNumber", bolNumber);

                        conn.Open();
                        // The same variable is reused to hold the scalar result; null means the
                        // procedure returned no row.
                        cachedResult = cmd.ExecuteScalar();
                        if (cachedResult != null)
                        {
                            // A NULL carrier column arrives as DBNull, fails this cast and is
                            // logged, so the Insert below is skipped.
                            carrierID = (int)cachedResult;

                            // Only a found carrier ID is cached; a BoL number with no carrier
                            // reaches the database on every call.
                            mCache.Insert(carrierID, MethodCache.SlidingExpiration.Short);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (conn != null)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return carrierID;
        }

        /// <summary>
        /// Gets packages (consignments) by BoLNumber
        /// </summary>
        /// <param name="bolNumber">Bill of loading number</param>
        /// <returns>DataSet</returns>
        public DataSet GetShipmentPackagesByBoLNumber(string bolNumber)
        {
            DataSet packagesDS = null;
            try
            {
                // The method name is part of the key, so this entry never collides with the
                // carrier lookup for the same BoL number.
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetShipmentPackagesByBoLNumber", bolNumber);
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    packagesDS = (DataSet)cachedResult;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@BoLNumber", bolNumber) };
                    packagesDS = ExecuteAndReturnDataSet("GetShipmentPackagesByBoLNumber", parms, false, MethodCache.SlidingExpiration.None);

                    if (packagesDS != null)
                    {
                        // Short expiration, like the other BoL and pack item lookups; a null
                        // DataSet is left uncached.
                        mCache.Insert(packagesDS, MethodCache.SlidingExpiration.Short);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return packagesDS;
        }

        /// <summary>
        /// Thin wrapper using the parameterless overload; it has no try/catch, so exceptions are
        /// whatever that overload lets through.
        /// </summary>
        public DataSet GetFreightQuoteEoDData()
        {
            return ExecuteAndReturnDataSet("GetFreightQuoteEoDData", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sets the EoD flag for one shipment; errors are logged and the caller gets no result.
        /// </summary>
        public void SetShipmentEoD(int shipmentID, bool eod)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetShipmentEoD", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ShipmentID", shipmentID);
                cmd.Parameters.AddWithValue("@EoD", eod);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }            
        }

        /// <summary>
        /// The shipment ID is a plain inferred int and the reference goes through
        /// NullableSqlParameter.Create; errors are logged, not returned.
        /// </summary>
        public void SetPackageReferenceByShipmentID(int shipmentID, string packageReference)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetPackageReferenceByShipmentID", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ShipmentID", shipmentID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@PackageReference", packageReference));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }            
        }

        /// <summary>
        /// Looks up one quote option, cached per quote and option pair.
        /// </summary>
        public DataSet GetQuote(string quoteIdentifier, string optionIdentifier)
        {
            DataSet quoteDS = null;
            try
            {
                // Both identifiers are added in a fixed order, quote then option, to form the
                // cache key, so each pair gets its own entry.
                StringCollection id = new StringCollection();
                id.Add(quoteIdentifier);
                id.Add(optionIdentifier);
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetQuote", id);
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    quoteDS = (DataSet)cachedResult;
                }
                else
                {
                    // The array size of 2 matches the two initializers that follow.
                    SqlParameter[] parms = new SqlParameter[2]{
                        new SqlParameter("@QuoteIdentifier", quoteIdentifier),
                        new SqlParameter("@OptionIdentifier", optionIdentifier)
                    };
                    quoteDS = ExecuteAndReturnDataSet("GetQuote", parms, false, MethodCache.SlidingExpiration.None);

                    if (quoteDS != null)
                    {
                        // Short expiration; a null DataSet is not cached, so a missing quote is
                        // queried again each time.
                        mCache.Insert(quoteDS, MethodCache.SlidingExpiration.Short);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return quoteDS;
        }

        /// <summary>
        /// Runs through ExecuteCmd and ignores its boolean result, so the caller has no indication
        /// whether the link was stored.
        /// </summary>
        public void AddPickListShipment(int shipmentID, int orderID, int pickListID, string pickListNumber)
        {
            List<SqlParameter> spList = new List<SqlParameter>();

            spList.Add(new SqlParameter("@ShipmentID", shipmentID));
            // The order and pick list IDs go through NullableSqlParameter.Create, while the
            // shipment ID is a plain SqlParameter.
            spList.Add(NullableSqlParameter.Create("@OrderID", orderID));
            spList.Add(NullableSqlParameter.Create("@PickListID", pickListID));
            spList.Add(NullableSqlParameter.Create("@PickListNumber", pickListNumber));

            ExecuteCmd("AddPickListShipment", spList, false);
        }

        /// <summary>
        /// Three outcomes: null if the query fails or returns no tables, an empty array if the
        /// first table has no rows, otherwise one ID per row in row order.
        /// </summary>
        public int[] GetPickListOrders(int pickListID)
        {
            int[] orderIDs = null;

            try
            {
                SqlParameter[] parms = new SqlParameter[] {
                    new SqlParameter("@PickListID", pickListID)
                };

                // Uncached query; each call reads the pick list's orders from the database.
                DataSet orders = ExecuteAndReturnDataSet("GetPickListOrders", parms, false, MethodCache.SlidingExpiration.None);
                if (orders != null && orders.Tables != null && orders.Tables.Count > 0)
                {
                    // IDs are gathered as boxed ints in an ArrayList and converted to a typed
                    // array in one step after the loop.
                    ArrayList idList = new ArrayList();

                    foreach (DataRow row in orders.Tables[0].Rows)
                    {
                        DataRowReader dr = new DataRowReader(row);

                        // Duplicates are kept, so an order that appears in two rows appears twice
                        // in the array.
                        idList.Add(dr.GetInt("OrderID"));
                    }

                    // ToArray(typeof(int)) needs every element to be a boxed Int32; any other type
                    // throws, the catch logs it and null is returned.
                    orderIDs = (int[])idList.ToArray(typeof(int));
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return orderIDs;
        }

        /// <summary>
        /// Uncached; returns the DataSet the procedure builds, or null after a logged error.
        /// </summary>
        public DataSet GetPackItemOrdersAndPickLists(int packItemID)
        {
            DataSet orders = null;
            try
            {
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@PackItemID", packItemID) };
                orders = ExecuteAndReturnDataSet("GetPackItemOrdersAndPickLists", parms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return orders;
        }

        /// <summary>
        /// Stores the closed flag with weight and dimensions; errors are logged and not reported.
        /// </summary>
        public void SetPackItemClosed(int packItemID, bool closed, double weight, double height, double width, double length)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetPackItemClosed", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PackItemID", packItemID);
                cmd.Parameters.AddWithValue("@Closed", closed);
                // Each double goes through NullableSqlParameter.Create with false as the third
                // argument, whereas AddOrder passes true for its date.
                cmd.Parameters.Add(NullableSqlParameter.Create("@Weight", weight, false));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Height", height, false));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Width", width, false));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Length", length, false));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }            
        }

        /// <summary>
        /// Gets user organization
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public DataSet GetUserOrganization(string userName)
        {
            DataSet userOrganizationDS = null;
            try
            {
                // Same key scheme as GetUserAddress; the different method name keeps the two
                // per-user entries apart.
                MethodCache mCache = new MethodCache(Cache, CacheKey, "GetUserOrganization", userName);
                object cachedResult = mCache.Get();
                if (cachedResult != null)
                {
                    userOrganizationDS = (DataSet)cachedResult;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@UserName", userName) };
                    userOrganizationDS = ExecuteAndReturnDataSet("GetUserOrganization", parms, false, MethodCache.SlidingExpiration.None);

                    if (userOrganizationDS != null)
                    {
                        // Long expiration as for the user address; a null result is not cached.
                        mCache.Insert(userOrganizationDS, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return userOrganizationDS;
        }

        /// <summary>
        /// Links an order to a pick list; failures are logged and the caller gets no result.
        /// </summary>
        public void AddOrderPickList(int orderID, int pickListID)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddOrderPickList", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@OrderID", orderID);
                cmd.Parameters.AddWithValue("@PickListID", pickListID);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }            
        }

        /// <summary>
        /// Gets all child PackItems for specified PackItem within PickList.
        /// </summary>
        /// <param name="orderID">ID of the Order</param>
        /// <param name="pickListID">In of the PickList</param>
        /// <param name="packItemID">ID of the PackItem</param>
        /// <returns>DataSet</returns>
        public DataSet GetPackItemChildren(int orderID, int pickListID, int packItemID)
        {
            // Null is returned when the query yields nothing or an exception is logged.
            DataSet childPackItems = null;

            try
            {
                // The order ID goes through NullableSqlParameter.Create, while the pick list and
                // pack item IDs are plain SqlParameters.
                SqlParameter[] parms = new SqlParameter[] {
                    NullableSqlParameter.Create("@OrderID", orderID),
                    new SqlParameter("@PickListID", pickListID), 
                    new SqlParameter("@PackItemID", packItemID)
                };

                childPackItems = ExecuteAndReturnDataSet("GetPackItemChildren", parms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return childPackItems;
        }

        /// <summary>
        /// Adds an Order
        /// </summary>
        /// <returns>0 if OK, error code otherwise</returns>
        public int AddOrder(string orderNumber, string releaseNumber, string orderReference1, string orderReference2, string orderReference3, string salesOrderNumber, string purchaseOrderNumber, DateTime orderDate, string shippingNotes, string customCarrierCode, out int orderID)
        {
            // 0 is the success code; otherwise the value is the procedure's return code or 1006
            // when an exception occurs.
            int returnValue = 0;
            // An out parameter must be assigned on every path; it stays 0 if execution fails
            // before the ID is read.
            orderID = 0;

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddOrder", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderNumber", orderNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReleaseNumber", releaseNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference1", orderReference1));
                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference2", orderReference2));
                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference3", orderReference3));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SalesOrderNumber", salesOrderNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PurchaseOrderNumber", purchaseOrderNumber));
                // The date is passed with true as the third argument to
                // NullableSqlParameter.Create, unlike the doubles in SetPackItemClosed.
                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderDate", orderDate, true));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShippingNotes", shippingNotes));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomCarrierCode", customCarrierCode));                

                // Both output parameters are output-only and have values only after
                // ExecuteNonQuery.
                cmd.Parameters.Add("@ReturnCode", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@OrderID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Read before the ID, so if reading the ID then throws, the catch still overwrites
                // this with 1006.
                returnValue = Convert.ToInt32(cmd.Parameters["@ReturnCode"].Value);
                // A DBNull ID makes this cast throw; the catch then returns 1006 and orderID stays
                // at 0.
                orderID = (int)cmd.Parameters["@OrderID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // A fixed code for any exception, separate from the success value 0.
                returnValue = 1006;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Adds the consignee through ExecuteCmd; its result is ignored and there is no local
        /// try/catch.
        /// </summary>
        public void AddOrderConsignee(int orderID, string organization, string contactName, string address1, string address2, string address3, string city, string region, string postalCode, string countryCode, string phone, string email, bool residential)
        {
            List<SqlParameter> spList = new List<SqlParameter>();

            spList.Add(new SqlParameter("@OrderID", orderID));
            spList.Add(NullableSqlParameter.Create("@Organization", organization));
            spList.Add(NullableSqlParameter.Create("@ContactName", contactName));
            spList.Add(NullableSqlParameter.Create("@Address1", address1));
            spList.Add(NullableSqlParameter.Create("@Address2", address2));
            spList.Add(NullableSqlParameter.Create("@Address3", address3));
            // City, region, postal code and country code use plain SqlParameter; a null string
            // here leaves the parameter without a value, which ADO.NET treats as not supplied, so
            // the procedure's default or error applies.
            spList.Add(new SqlParameter("@City", city));
            spList.Add(new SqlParameter("@Region", region));
            spList.Add(new SqlParameter("@PostalCode", postalCode));
            spList.Add(new SqlParameter("@CountryCode", countryCode));
            spList.Add(NullableSqlParameter.Create("@Phone", phone));
            spList.Add(NullableSqlParameter.Create("@Email", email));
            spList.Add(new SqlParameter("@Residential", residential));

            ExecuteCmd("AddOrderConsignee", spList, false);
        }

        /// <summary>
        /// Links a customer and its identifiers to an order; failures are logged only.
        /// </summary>
        public void AddOrderCustomer(int orderID, int customerID, string duns, string vendorNumber, string locationIdentifier)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddOrderCustomer", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@OrderID", orderID);
                // The customer ID goes through NullableSqlParameter.Create, while the order ID is
                // a plain inferred int.
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomerID", customerID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@DUNS", duns));
                cmd.Parameters.Add(NullableSqlParameter.Create("@VendorNumber", vendorNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@LocationIdentifier", locationIdentifier));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Adds an PickList
        /// </summary>
        /// <returns>0 if OK, error code otherwise</returns>
        public int AddPickList(int orderID, string pickListNumber, out int pickListID)
        {
            // Same pattern as AddOrder: 0 for success, the procedure's code, or 1006 on an
            // exception.
            int returnValue = 0;
            // Assigned up front so the out parameter has a value on every path, 0 on failure.
            pickListID = 0;

            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddPickList", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderID", orderID));
                // Added with AddWithValue rather than the nullable helper; a null pick list number
                // leaves the parameter without a value and is treated as not supplied.
                cmd.Parameters.AddWithValue("@PickListNumber", pickListNumber);

                cmd.Parameters.Add("@ReturnCode", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PickListID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Read before the ID, so a failure reading the ID still turns the result into
                // 1006.
                returnValue = Convert.ToInt32(cmd.Parameters["@ReturnCode"].Value);
                // A DBNull ID makes the cast throw; the catch returns 1006 and pickListID stays 0.
                pickListID = (int)cmd.Parameters["@PickListID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // The same fixed failure code that AddOrder uses.
                returnValue = 1006;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Deletes an Order
        /// </summary>
        /// <param name="orderID">Unique order ID</param>
        public void DeleteOrder(int orderID)
        {
            // Deletes by ID; errors are logged and not reported, so the caller cannot confirm the
            // deletion.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("DeleteOrder", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@OrderID", orderID);

                conn.Open();
                // Nothing is read back; whatever dependent rows are removed is decided inside the
                // procedure.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deletes an PickList
        /// </summary>
        /// <param name="pickListID">Unique pick list ID</param>
        public void DeletePickList(int pickListID)
        {
            // Same pattern as DeleteOrder, keyed by pick list ID; failures are logged only.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("DeletePickList", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PickListID", pickListID);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
    }
}
