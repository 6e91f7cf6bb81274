/*
 * Wraps individual SQL Server stored procedures as methods on the Database class, using the
 * ConnectionString, Cache and CacheKey members it shares with the rest of the class. Write methods
 * each open their own SqlConnection, bind their arguments as named parameters, run the procedure
 * with ExecuteNonQuery and close the connection in a finally block. Several lookups first ask a
 * MethodCache built from the method name and arguments, and only on a miss call
 * ExecuteAndReturnDataSet and store a non-null result with a Short or Long expiration. Most
 * methods log exceptions through TelrinoLog and turn them into a null, 0, false or 1006 result.
 * GetReverseCustomCarrierCodeTranslation and AssignPackItem have no local catch, and one
 * SetContent overload can join a caller's connection and transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    /// <summary>
    /// Invokes stored procedures in the database.
    /// </summary>
    public partial class Database
    {
        #region Delete

        #region DeleteOutputItem

        /// <summary>
        /// Delete output item.
        /// </summary>
        /// <param name="packageID"></param>
        /// <param name="shipmentID"></param>
        /// <param name="shipmentRequisitionID"></param>
        /// <param name="pendingID"></param>
        /// <param name="packItemID"></param>
        /// <param name="contentID"></param>
        /// <param name="endOfDayID"></param>
        /// <param name="consolidatedShipmentID"></param>
        /// <param name="insuranceID"></param>
        /// <param name="outputTypeID"></param>
        public void DeleteOutputItem(int packageID, int shipmentID, int shipmentRequisitionID, int pendingID, int packItemID, int contentID, int endOfDayID, int consolidatedShipmentID, int insuranceID, int outputTypeID)
        {
            // Declared outside the try so the finally block can reach it. It stays null only if
            // the SqlConnection constructor itself throws, for example on a malformed connection
            // string.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                // The command is bound to this method's own connection, so the delete never runs
                // inside a caller's transaction.
                SqlCommand cmd = new SqlCommand("DeleteOutputItem", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // All ten ids go through NullableSqlParameter.Create rather than AddWithValue.
                // What reaches the procedure for a given id value, such as 0, is decided by that
                // helper.
                cmd.Parameters.Add(NullableSqlParameter.Create("@PackageID", packageID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PendingID", pendingID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PackItemID", packItemID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ContentID", contentID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@EndOfDayID", endOfDayID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@InsuranceID", insuranceID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@OutputTypeID", outputTypeID));

                // The connection is opened only after every parameter is built, so a failure while
                // building parameters never leaves a connection open.
                conn.Open();
                // The affected-row count is discarded, so callers get no indication of how many
                // rows, if any, were removed.
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Because the method is void, a caller
                // cannot tell whether the delete ran.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // Runs on success and on failure. The null check covers the case where the
                // SqlConnection constructor threw before conn was assigned.
                if (conn != null)
                    conn.Close();
            }
        }
        /// <summary>
        /// Delete output items.
        /// </summary>
        /// <param name="shipmentRequisitionID"></param>
        public void DeleteOutputItems(int shipmentRequisitionID)
        {
            // Same open, run, close pattern as DeleteOutputItem, narrowed to the single shipment
            // requisition id.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("DeleteOutputItems", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The only filter passed. Its value goes through the same NullableSqlParameter
                // helper as the ids in DeleteOutputItem.
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors are logged only. Nothing tells the caller that the items may still exist.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // Closes the connection even when Open or ExecuteNonQuery threw.
                if (conn != null)
                    conn.Close();
            }
        }

        #endregion

        #endregion

        #region Get

        #region SetShipmentCustomerData

        /// <summary>
        /// Set Shipment customer data.
        /// </summary>
        /// <param name="shipmentID"></param>
        /// <param name="duns"></param>
        /// <param name="vendorNumber"></param>
        /// <param name="locationIdentifier"></param>
        public void SetShipmentCustomerData(int shipmentID, string duns, string vendorNumber, string locationIdentifier)
        {
            // Null until the constructor succeeds, which is what the finally check relies on.
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetShipmentCustomerData", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // The shipment id is sent with AddWithValue, so its int value is always passed as
                // given. The three customer strings go through NullableSqlParameter.Create
                // instead.
                cmd.Parameters.AddWithValue("@ShipmentID", shipmentID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomerDUNS", duns));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomerVendorNumber", vendorNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomerLocationIdentifier", locationIdentifier));

                // Opened after all four parameters are attached, so a parameter problem cannot
                // leak an open connection.
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Logged and swallowed. The caller has no return value to detect that the customer
                // data was not stored.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // The connection is closed whether the update succeeded or not.
                if (conn != null)
                    conn.Close();
            }
        }

        #endregion

        #region GetCustomer

        /// <summary>
        /// Get a customer record.
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        public DataSet GetCustomer(int customerID)
        {
            // Stays null when the cache misses and the query yields nothing or throws, so callers
            // must check for null.
            DataSet myDataSet = null;

            try
            {
                // The cache entry is identified by the shared Cache and CacheKey, the method name
                // and the id as text. For example, customer 42 uses the arguments "GetCustomer"
                // and "42", so each id gets its own entry.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetCustomer", customerID.ToString());
                // The null check below treats a null result as a cache miss.
                object results = myMethodCache.Get();

                if (results != null)
                {
                    // If anything other than a DataSet were stored under this key, the cast would
                    // throw InvalidCastException. That exception is caught below, and the method
                    // then returns null.
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@CustomerID", customerID) };
                    // The helper is given SlidingExpiration.None. The expiration that applies to
                    // this result is the one passed to Insert on the next line.
                    myDataSet = ExecuteAndReturnDataSet("GetCustomer", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // Only non-null results are cached, so a failed lookup is retried on the next
                    // call. Customer records are kept with the Long expiration, unlike the Short
                    // one used by the shipment lookups.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Long);
                }
            }
            catch (Exception ex)
            {
                // Cache or database failures are logged and the method falls through to return
                // whatever myDataSet holds, normally null.
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetReverseCustomCarrierCodeTranslation

        /// <summary>
        /// Get a reverse custom carrier code translation.
        /// </summary>
        /// <param name="carrierID"></param>
        /// <param name="carrierServiceTypeID"></param>
        /// <param name="carrierPackageTypeID"></param>
        /// <param name="payerTypeID"></param>
        /// <param name="codTypeID"></param>
        /// <param name="saturdayDelivery"></param>
        /// <param name="customerCarrierServiceID"></param>
        /// <param name="residential"></param>
        /// <returns></returns>
        public string GetReverseCustomCarrierCodeTranslation(int carrierID, int carrierServiceTypeID, int carrierPackageTypeID, int payerTypeID, int codTypeID, bool? saturdayDelivery, int customerCarrierServiceID, bool? residential)
        {
            // There is no try/catch here, so exceptions from ExecuteAndReturnDataSet or
            // DataRowReader reach the caller, unlike the other lookups in this class.
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
            parms.Add(NullableSqlParameter.Create("@CarrierServiceTypeID", carrierServiceTypeID));
            parms.Add(NullableSqlParameter.Create("@CarrierPackageTypeID", carrierPackageTypeID));
            parms.Add(NullableSqlParameter.Create("@PayerTypeID", payerTypeID));
            parms.Add(NullableSqlParameter.Create("@CODTypeID", codTypeID));
            // saturdayDelivery and residential are nullable bools and are handed to
            // NullableSqlParameter.Create as they are, null included.
            parms.Add(NullableSqlParameter.Create("@SaturdayDelivery", saturdayDelivery));
            parms.Add(NullableSqlParameter.Create("@Residential", residential));
            // CostOptionID is always sent as 0. Callers have no way to choose another cost option
            // through this method.
            parms.Add(NullableSqlParameter.Create("@CostOptionID", 0));
            parms.Add(NullableSqlParameter.Create("@CustomerCarrierServiceID", customerCarrierServiceID));

            // The Long expiration is passed straight to the helper instead of going through a
            // MethodCache instance as the other lookups do.
            DataSet myDataSet = ExecuteAndReturnDataSet("GetReverseCustomCarrierCodeTranslation", parms, false, MethodCache.SlidingExpiration.Long);

            // The reader wraps the returned DataSet. Which row it reads, and what it gives for a
            // missing row or column, is decided by DataRowReader.
            DataRowReader reader = new DataRowReader(myDataSet);
            // Only the CustomCarrierCode column is returned. Every other column of the result is
            // dropped.
            return reader.GetString("CustomCarrierCode");
        }

        #endregion

        #region GetPackagePrintUser

        /// <summary>
        /// Gets the package printing user information.
        /// </summary>
        /// <param name="packageReference"></param>
        /// <returns></returns>
        public DataSet GetPackagePrintUser(string packageReference)
        {
            // Stays null if the lookup fails, so the caller must handle a null result.
            DataSet myDataSet = null;

            try
            {
                // The raw packageReference string is the cache argument, so references that differ
                // only by case or spacing get separate entries.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetPackagePrintUser", packageReference);
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    // The same reference string is sent unchanged to the procedure.
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@PackageReference", packageReference) };
                    myDataSet = ExecuteAndReturnDataSet("GetPackagePrintUser", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // Print-user data is cached with the Short expiration, so later changes show
                    // up sooner than for customers.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed. The return value is then whatever was assigned before the
                // failure, normally null.
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetShipmentPayers

        /// <summary>
        /// Get a shipment payer record.
        /// </summary>
        /// <param name="shipmentID"></param>
        /// <returns></returns>
        public DataSet GetShipmentPayers(int shipmentID)
        {
            // Null result means a cache miss followed by a failed or empty query.
            DataSet myDataSet = null;

            try
            {
                // Keyed per shipment id, so payers of different shipments never share an entry.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetShipmentPayers", shipmentID.ToString());
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@ShipmentID", shipmentID) };
                    myDataSet = ExecuteAndReturnDataSet("GetShipmentPayers", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // Cached only when the procedure returned a DataSet, with the Short
                    // expiration.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetShipmentSender

        /// <summary>
        /// Get a shipment sender record.
        /// </summary>
        /// <param name="shipmentID"></param>
        /// <returns></returns>
        public DataSet GetShipmentSender(int shipmentID)
        {
            // Remains null on failure.
            DataSet myDataSet = null;

            try
            {
                // Cache entry per shipment id under the GetShipmentSender method name, separate
                // from the GetShipmentPayers entry for the same id.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetShipmentSender", shipmentID.ToString());
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@ShipmentID", shipmentID) };
                    myDataSet = ExecuteAndReturnDataSet("GetShipmentSender", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // A null result is not cached, so repeated misses query the database each
                    // time.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetPackItemsByPackageID

        /// <summary>
        /// Get pack items by package ID.
        /// </summary>
        /// <param name="packageID"></param>
        /// <returns></returns>
        public DataSet GetPackItemsByPackageID(int packageID)
        {
            // Returned as null if the query fails.
            DataSet myDataSet = null;

            try
            {
                // Keyed by package id. Pack items changed through AddPackItem, AssignPackItem or
                // DeletePackItem may still be served from this cache until the Short expiration
                // passes, since none of those methods touch it.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetPackItemsByPackageID", packageID.ToString());
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@PackageID", packageID) };
                    myDataSet = ExecuteAndReturnDataSet("GetPackItemsByPackageID", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // Short expiration, inserted only for non-null results.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetShipmentPackagesByID

        /// <summary>
        /// Get a shipment package record.
        /// </summary>
        /// <param name="shipmentID"></param>
        /// <returns></returns>
        public DataSet GetShipmentPackagesByID(int shipmentID)
        {
            DataSet myDataSet = null;

            try
            {
                // Cache entry per shipment id under its own method name.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetShipmentPackagesByID", shipmentID.ToString());
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@ShipmentID", shipmentID) };
                    myDataSet = ExecuteAndReturnDataSet("GetShipmentPackagesByID", sqlParms, false, MethodCache.SlidingExpiration.None);
                    // Stored with the Short expiration when a DataSet came back.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region GetPackItemRecordIdentifiers

        /// <summary>
        /// Get pack item record identifiers.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <returns></returns>
        public DataSet GetPackItemRecordIdentifiers(int packItemID)
        {
            // Null is returned when the query throws.
            DataSet myDataSet = null;

            try
            {
                // No MethodCache is used here, so every call queries the database.
                SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@PackItemID", packItemID) };
                myDataSet = ExecuteAndReturnDataSet("GetPackItemRecordIdentifiers", sqlParms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                // Failures are logged and yield null.
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        /// <summary>
        /// Get contents for the pack item.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <returns></returns>
        public DataSet GetPackItemContents(int packItemID)
        {
            DataSet myDataSet = null;

            try
            {
                // Uncached like GetPackItemRecordIdentifiers, so contents are always read fresh.
                SqlParameter[] sqlParms = new SqlParameter[] { new SqlParameter("@PackItemID", packItemID) };
                myDataSet = ExecuteAndReturnDataSet("GetPackItemContents", sqlParms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                // Logged. The caller receives null.
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        /// <summary>
        /// Assigns a pack item ID to a package.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <param name="packageID"></param>
        public void AssignPackItem(int packItemID, int packageID)
        {
            // Plain SqlParameter objects are used, so both ids are sent exactly as given,
            // including 0.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@PackItemID", packItemID));
            parms.Add(new SqlParameter("@PackageID", packageID));
            // There is no local try/catch. Any error handling for this assignment belongs to
            // ExecuteCmd.
            ExecuteCmd("AssignPackItem", parms, false);
        }

        /// <summary>
        /// Gets a list of pack items that fix the given parameter values.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <param name="customIdentifier"></param>
        /// <param name="sscc"></param>
        /// <returns></returns>
        public DataSet GetPackItem(int packItemID, string customIdentifier, string sscc)
        {
            // Null is returned if building the parameters or running the query throws.
            DataSet myDataSet = null;

            try
            {
                // A fixed three-slot array, with each slot filled before the call. The procedure
                // receives all three criteria on every call.
                SqlParameter[] sqlParms = new SqlParameter[3];
                sqlParms[0] = NullableSqlParameter.Create("@PackItemID", packItemID);
                // The string criteria go through NullableSqlParameter.Create, so what reaches the
                // procedure for null or empty values is decided by that helper.
                sqlParms[1] = NullableSqlParameter.Create("@CustomIdentifier", customIdentifier);
                sqlParms[2] = NullableSqlParameter.Create("@SSCC", sscc);

                // Uncached, so a pack item looked up right after AddPackItem or SetPackItemSSCC
                // reflects the current database state.
                myDataSet = ExecuteAndReturnDataSet("GetPackItem", sqlParms, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        #endregion

        #region Set

        #region SetContent

        /// <summary>
        /// Set a content record.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tran"></param>
        /// <param name="contentID"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public bool SetContent(SqlConnection conn, SqlTransaction tran, int contentID, double quantity)
        {
            // Starts false and becomes true only after ExecuteNonQuery returns without throwing.
            bool retVal = false;

            try
            {
                // The command is bound to the caller's connection rather than a new one, so it can
                // take part in the caller's unit of work.
                SqlCommand cmd = new SqlCommand("SetContent", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Enlisting in the caller's transaction is required when one is given, because
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command carries that transaction.
                if (tran != null) cmd.Transaction = tran;

                cmd.Parameters.AddWithValue("@ContentID", contentID);
                cmd.Parameters.AddWithValue("@Quantity", quantity);

                // The connection is opened only if needed. With a transaction the connection is
                // already open, and reopening it would throw.
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                // The row count is ignored. A content id that matches no row still counts as
                // success.
                cmd.ExecuteNonQuery();

                retVal = true;
            }
            catch (Exception ex)
            {
                // Errors include a null conn, which throws at the State check and lands here.
                TelrinoLog.WriteException(ex);
                // Failure is reported as false, but an open transaction is neither rolled back nor
                // committed here; that stays with the caller.
                retVal = false;
            }
            finally
            {
                // Closes only when no transaction was given. With a transaction, the caller owns
                // the connection and must commit or roll back before closing it.
                if (tran == null && conn != null)
                    conn.Close();
            }

            // True means the procedure ran without an exception, not that any row changed.
            return retVal;
        }
        /// <summary>
        /// Set a content record.
        /// </summary>
        /// <param name="contentID"></param>
        /// <param name="quantity"></param>
        /// <returns></returns>
        public bool SetContent(int contentID, double quantity)
        {
            // Same result rules as the transactional overload: true only when ExecuteNonQuery
            // completes.
            bool retVal = false;
            SqlConnection conn = null;

            try
            {
                // This overload always uses its own connection and never joins an outside
                // transaction.
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetContent", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // Both values are sent with AddWithValue, so quantity goes out as a float value
                // exactly as passed.
                cmd.Parameters.AddWithValue("@ContentID", contentID);
                cmd.Parameters.AddWithValue("@Quantity", quantity);

                conn.Open();
                cmd.ExecuteNonQuery();

                retVal = true;
            }
            catch (Exception ex)
            {
                // Logged, then reported to the caller as false.
                TelrinoLog.WriteException(ex);
                retVal = false;
            }
            finally
            {
                // Always closed here, since this overload owns the connection.
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }

        #endregion

        #region DeletePackItem

        /// <summary>
        /// Deletes a pack item.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <returns></returns>
        public int DeletePackItem(int packItemID)
        {
            // Replaced either by the procedure's @ReturnCode or by 1006 when an exception occurs.
            int retVal = 0;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);

                SqlCommand cmd = new SqlCommand("DeletePackItem", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@PackItemID", packItemID);
                // The procedure reports its outcome through this output parameter rather than a
                // result set.
                cmd.Parameters.Add("@ReturnCode", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Convert.ToInt32 returns the procedure's code. If the procedure leaves the output
                // as SQL NULL, the value is DBNull, the conversion throws InvalidCastException,
                // and the catch turns it into 1006.
                retVal = Convert.ToInt32(cmd.Parameters["@ReturnCode"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // Every exception, whether from connecting, running or converting, is reported as
                // the fixed code 1006 instead of a procedure-supplied code.
                retVal = 1006;
            }
            finally
            {
                // Closed in every case once the connection object exists.
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }

        #endregion

        #region SetPackItemSSCC

        /// <summary>
        /// Sets the SSCC number of a pack item.
        /// </summary>
        /// <param name="packItemID"></param>
        /// <param name="sscc"></param>
        public void SetPackItemSSCC(int packItemID, string sscc)
        {
            SqlConnection conn = null;

            try
            {
                // Each call opens its own connection, so this update is committed on its own,
                // independent of other calls.
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetPackItemSSCC", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PackItemID", packItemID);
                // The SSCC string passes through NullableSqlParameter.Create, while the pack item
                // id is sent as given.
                cmd.Parameters.Add(NullableSqlParameter.Create("@SSCC", sscc));

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Logged and swallowed. The caller cannot tell whether the SSCC was stored.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // The connection is released even when the update failed.
                if (conn != null)
                    conn.Close();
            }
        }

        #endregion

        #endregion

        #region Add

        #region AddPackItem

        /// <summary>
        /// Adds a pack item.
        /// </summary>
        /// <param name="orderID"></param>
        /// <param name="pickListID"></param>
        /// <param name="packItemTypeID"></param>
        /// <param name="parentPackItemID"></param>
        /// <param name="customIdentifier"></param>
        /// <param name="weight"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="positionInContainer"></param>
        /// <param name="contentDescription"></param>
        /// <param name="closed"></param>
        /// <returns></returns>
        public int AddPackItem(int orderID, int pickListID, int packItemTypeID, int parentPackItemID, string customIdentifier, double weight,
            double length, double width, double height, int positionInContainer, string contentDescription, bool closed)
        {
            // Left unassigned here. Both the try and the catch assign it, so the compiler accepts
            // the return below.
            int retVal;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);

                SqlCommand cmd = new SqlCommand("AddPackItem", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@OrderID", orderID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickListID", pickListID));
                // The type id and the Closed flag use AddWithValue and are always sent as given.
                // The other values go through NullableSqlParameter.Create.
                cmd.Parameters.AddWithValue("@PackItemTypeID", packItemTypeID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@ParentPackItemID", parentPackItemID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CustomIdentifier", customIdentifier));
                // Weight uses the three-argument overload with false, unlike Length, Width and
                // Height. What that flag changes is defined by NullableSqlParameter.
                cmd.Parameters.Add(NullableSqlParameter.Create("@Weight", weight, false));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Length", length));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Width", width));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Height", height));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PositionInContainer", positionInContainer));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ContentDescription", contentDescription));
                cmd.Parameters.AddWithValue("@Closed", closed);
                // The procedure returns the new pack item id through this output parameter.
                cmd.Parameters.Add("@PackItemID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // An unboxing cast. If the output is DBNull, InvalidCastException is thrown and
                // caught, so the method returns 0. A result of 0 therefore signals that no id was
                // obtained.
                retVal = (int)cmd.Parameters["@PackItemID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // 0 is the failure value callers must test for, since the new id comes only from
                // the output parameter.
                retVal = 0;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }

        #endregion

        #region AddMessage

        /// <summary>
        /// Adds a message record.
        /// </summary>
        /// <param name="functionID"></param>
        /// <param name="shipmentID"></param>
        /// <param name="packageID"></param>
        /// <param name="contentID"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public int AddMessage(int functionID, int shipmentID, int packageID, int contentID, string body)
        {
            // Assigned in both the try and the catch before the return.
            int retVal;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddMessage", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // FunctionID is always sent as its int value. Shipment, package and content ids go
                // through NullableSqlParameter.Create.
                cmd.Parameters.AddWithValue("@FunctionID", functionID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PackageID", packageID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ContentID", contentID));
                // Body is added with AddWithValue. A null body gives the parameter a null Value,
                // which ADO.NET sends as no value rather than as SQL NULL, so the procedure's own
                // default or error applies.
                cmd.Parameters.AddWithValue("@Body", body);
                cmd.Parameters.Add("@MessageID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Unboxing cast of the new message id. A DBNull output throws, is caught, and
                // yields 0.
                retVal = (int)cmd.Parameters["@MessageID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // 0 marks a failed insert.
                retVal = 0;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Gets a message.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="shipmentID"></param>
        /// <param name="packageID"></param>
        /// <param name="contentID"></param>
        /// <returns></returns>
        public DataSet GetMessage(int function, int shipmentID, int packageID, int contentID)
        {
            // Returned as null when the cache misses and the query fails.
            DataSet myDataSet = null;

            try
            {
                // The key is built from all four arguments in a fixed order: function, shipment,
                // package, content. For example, (3, 10, 0, 0) and (3, 0, 10, 0) produce different
                // entries because position matters.
                StringCollection scKey = new StringCollection();
                scKey.Add(function.ToString());
                scKey.Add(shipmentID.ToString());
                scKey.Add(packageID.ToString());
                scKey.Add(contentID.ToString());
                
                // This constructor overload takes the whole StringCollection as the argument part
                // of the key instead of a single string.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetMessage", scKey);
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlSPParms = new SqlParameter[4];
                    // Plain SqlParameter objects are used, so zero ids reach the procedure as 0.
                    // AddMessage instead sends the same ids through NullableSqlParameter.Create.
                    sqlSPParms[0] = new SqlParameter("@FunctionID", function);
                    sqlSPParms[1] = new SqlParameter("@ShipmentID", shipmentID);
                    sqlSPParms[2] = new SqlParameter("@PackageID", packageID);
                    sqlSPParms[3] = new SqlParameter("@ContentID", contentID);

                    myDataSet = ExecuteAndReturnDataSet("GetMessage", sqlSPParms, false, MethodCache.SlidingExpiration.None);
                    // Cached with the Short expiration. A message added or changed through
                    // AddMessage or SetMessage may not appear here until the entry expires.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        /// <summary>
        /// Gets a message.
        /// </summary>
        /// <param name="messageID"></param>
        /// <returns></returns>
        public DataSet GetMessageByID(int messageID)
        {
            DataSet myDataSet = null;

            try
            {
                // Keyed by message id alone, separate from the four-part GetMessage key, so the
                // two lookups cache independently.
                MethodCache myMethodCache = new MethodCache(Cache, CacheKey, "GetMessageByID", messageID.ToString());
                object results = myMethodCache.Get();

                if (results != null)
                {
                    myDataSet = (DataSet)results;
                }
                else
                {
                    SqlParameter[] sqlSPParms = new SqlParameter[] { new SqlParameter("@MessageID", messageID) };
                    myDataSet = ExecuteAndReturnDataSet("GetMessageByID", sqlSPParms, false, MethodCache.SlidingExpiration.None);
                    // Inserted with the Short expiration only when a DataSet came back.
                    if (myDataSet != null) myMethodCache.Insert(myDataSet, MethodCache.SlidingExpiration.Short);
                }
            }
            catch (Exception ex)
            {
                // Logged. A null DataSet is returned.
                TelrinoLog.WriteException(ex);
            }

            return myDataSet;
        }

        /// <summary>
        /// Sets the state of a message.
        /// </summary>
        /// <param name="messageID"></param>
        /// <param name="messageStateID"></param>
        public void SetMessage(int messageID, int messageStateID)
        {
            SqlConnection conn = null;

            try
            {
                // Runs on its own connection. No cache entry from GetMessage or GetMessageByID is
                // updated, so cached copies may show the old state until they expire.
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("SetMessage", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@MessageID", messageID);
                // Both values go out as given through AddWithValue.
                cmd.Parameters.AddWithValue("@MessageStateID", messageStateID);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Logged and swallowed. The caller has no result to confirm the state change.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // Closed regardless of outcome.
                if (conn != null)
                    conn.Close();
            }
        }

        #endregion

        #region AddRatedShipment

        /// <summary>
        /// Adds a rated shipment.
        /// </summary>
        /// <param name="carrierID"></param>
        /// <param name="carrierServiceID"></param>
        /// <param name="shipDate"></param>
        /// <param name="receiverOrganization"></param>
        /// <param name="receiverAddress1"></param>
        /// <param name="receiverAddress2"></param>
        /// <param name="receiverAddress3"></param>
        /// <param name="receiverCity"></param>
        /// <param name="receiverRegion"></param>
        /// <param name="receiverPostalCode"></param>
        /// <param name="receiverCountryCode"></param>
        /// <param name="senderOrganization"></param>
        /// <param name="senderAddress1"></param>
        /// <param name="senderAddress2"></param>
        /// <param name="senderAddress3"></param>
        /// <param name="senderCity"></param>
        /// <param name="senderRegion"></param>
        /// <param name="senderPostalCode"></param>
        /// <param name="senderCountryCode"></param>
        /// <param name="saturdayPickup"></param>
        /// <param name="saturdayDelivery"></param>
        /// <param name="freightCost"></param>
        /// <param name="accessorialCost"></param>
        /// <param name="otherCost"></param>
        /// <param name="totalCost"></param>
        /// <param name="netRateCost"></param>
        /// <param name="commitmentLevel"></param>
        /// <param name="sundayPickup"></param>
        /// <param name="currencyId"></param>
        /// <returns></returns>
        public int AddRatedShipment(int carrierID, int carrierServiceID, DateTime shipDate, string receiverOrganization, string receiverAddress1, string receiverAddress2, string receiverAddress3, string receiverCity, string receiverRegion, string receiverPostalCode, string receiverCountryCode, string senderOrganization, string senderAddress1, string senderAddress2, string senderAddress3, string senderCity, string senderRegion, string senderPostalCode, string senderCountryCode, bool saturdayPickup, bool saturdayDelivery, double freightCost, double accessorialCost, double otherCost, double totalCost, double netRateCost, string commitmentLevel, bool sundayPickup, int currencyId)
        {
            // Assigned on both the success and failure paths before the return.
            int retVal;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddRatedShipment", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@CarrierID", carrierID);
                cmd.Parameters.AddWithValue("@CarrierServiceID", carrierServiceID);
                // ShipDate uses the overload with true. How that flag and the DateTime value are
                // mapped is up to NullableSqlParameter.
                cmd.Parameters.Add(NullableSqlParameter.Create("@ShipDate", shipDate, true));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReceiverOrganization", receiverOrganization));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress1", receiverAddress1));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress2", receiverAddress2));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ReceiverAddress3", receiverAddress3));
                // City, region, postal code and country code are sent with AddWithValue. A null
                // string leaves the parameter's Value null, which ADO.NET sends as no value rather
                // than as SQL NULL.
                cmd.Parameters.AddWithValue("@ReceiverCity", receiverCity);
                cmd.Parameters.AddWithValue("@ReceiverRegion", receiverRegion);
                cmd.Parameters.AddWithValue("@ReceiverPostalCode", receiverPostalCode);
                cmd.Parameters.AddWithValue("@ReceiverCountryCode", receiverCountryCode);
                cmd.Parameters.Add(NullableSqlParameter.Create("@SenderOrganization", senderOrganization));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SenderAddress1", senderAddress1));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SenderAddress2", senderAddress2));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SenderAddress3", senderAddress3));
                cmd.Parameters.AddWithValue("@SenderCity", senderCity);
                cmd.Parameters.AddWithValue("@SenderRegion", senderRegion);
                cmd.Parameters.AddWithValue("@SenderPostalCode", senderPostalCode);
                cmd.Parameters.AddWithValue("@SenderCountryCode", senderCountryCode);
                cmd.Parameters.AddWithValue("@SaturdayPickup", saturdayPickup);
                // With CommandType.StoredProcedure, SqlClient binds parameters by name. Adding
                // SundayPickup between the Saturday flags does not depend on the method's
                // parameter order.
                cmd.Parameters.AddWithValue("@SundayPickup", sundayPickup);
                cmd.Parameters.AddWithValue("@SaturdayDelivery", saturdayDelivery);
                cmd.Parameters.AddWithValue("@FreightCost", freightCost);
                cmd.Parameters.AddWithValue("@AccessorialCost", accessorialCost);
                cmd.Parameters.AddWithValue("@OtherCost", otherCost);
                cmd.Parameters.AddWithValue("@TotalCost", totalCost);
                cmd.Parameters.AddWithValue("@NetRateCost", netRateCost);
                cmd.Parameters.Add(NullableSqlParameter.Create("@CommitmentLevel", commitmentLevel));
                // The currencyId argument is bound to the procedure's @CurrencyCodeID parameter.
                cmd.Parameters.AddWithValue("@CurrencyCodeID", currencyId);
                // The procedure hands back the new rated shipment id through this output
                // parameter.
                cmd.Parameters.Add("@RatedShipmentID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Unboxing cast. A DBNull output throws, is caught, and the method returns 0.
                retVal = (int)cmd.Parameters["@RatedShipmentID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // 0 tells the caller that no rated shipment id was obtained.
                retVal = 0;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }

        #endregion

        #region AddRatedPackage

        /// <summary>
        /// Adds a rated package.
        /// </summary>
        /// <param name="ratedShipmentID"></param>
        /// <param name="carrierPackageTypeID"></param>
        /// <param name="taskIdentifier"></param>
        /// <param name="batchIdentifier"></param>
        /// <param name="weight"></param>
        /// <param name="length"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="insurance"></param>
        /// <param name="cod"></param>
        /// <param name="hold"></param>
        /// <param name="additionalHandling"></param>
        /// <param name="oversize"></param>
        /// <param name="deliveryConfirmation"></param>
        /// <param name="nonStandardContainer"></param>
        /// <param name="freightClass"></param>
        /// <param name="nmfc"></param>
        /// <param name="freightCost"></param>
        /// <param name="accessorialCost"></param>
        /// <param name="otherCost"></param>
        /// <param name="totalCost"></param>
        /// <param name="netRateCost"></param>
        /// <param name="currencyId"></param>
        /// <returns></returns>
        public int AddRatedPackage(int ratedShipmentID, int carrierPackageTypeID, string taskIdentifier, string batchIdentifier, int weight,
                                    double length, double width, double height, bool insurance, bool cod, bool hold, bool additionalHandling,
                                    bool oversize, bool deliveryConfirmation, bool nonStandardContainer, string freightClass, string nmfc,
                                    double freightCost, double accessorialCost, double otherCost, double totalCost, double netRateCost, int currencyId)
        {
            // Assigned in the try or the catch before being returned.
            int retVal;
            SqlConnection conn = null;

            try
            {
                conn = new SqlConnection(ConnectionString);

                SqlCommand cmd = new SqlCommand("AddRatedPackage", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // The rated shipment id links this package to a row created by AddRatedShipment.
                // It is sent as given with AddWithValue.
                cmd.Parameters.AddWithValue("@RatedShipmentID", ratedShipmentID);
                cmd.Parameters.AddWithValue("@CarrierPackageTypeID", carrierPackageTypeID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@TaskIdentifier", taskIdentifier));
                cmd.Parameters.Add(NullableSqlParameter.Create("@BatchIdentifier", batchIdentifier));
                // Weight is an int here and uses the two-argument Create, unlike the double weight
                // with a false flag in AddPackItem.
                cmd.Parameters.Add(NullableSqlParameter.Create("@Weight", weight));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Length", length));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Width", width));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Height", height));
                // The seven service flags are sent as plain bit values through AddWithValue and
                // are never routed through NullableSqlParameter.
                cmd.Parameters.AddWithValue("@Insurance", insurance);
                cmd.Parameters.AddWithValue("@COD", cod);
                cmd.Parameters.AddWithValue("@Hold", hold);
                cmd.Parameters.AddWithValue("@AdditionalHandling", additionalHandling);
                cmd.Parameters.AddWithValue("@Oversize", oversize);
                cmd.Parameters.AddWithValue("@DeliveryConfirmation", deliveryConfirmation);
                cmd.Parameters.AddWithValue("@NonStandardContainer", nonStandardContainer);
                cmd.Parameters.Add(NullableSqlParameter.Create("@FreightClass", freightClass));
                cmd.Parameters.Add(NullableSqlParameter.Create("@NMFC", nmfc));
                cmd.Parameters.AddWithValue("@FreightCost", freightCost);
                cmd.Parameters.AddWithValue("@AccessorialCost", accessorialCost);
                cmd.Parameters.AddWithValue("@OtherCost", otherCost);
                cmd.Parameters.AddWithValue("@TotalCost", totalCost);
                cmd.Parameters.AddWithValue("@NetRateCost", netRateCost);
                // The currencyId argument is bound to @CurrencyCodeID, matching AddRatedShipment.
                cmd.Parameters.AddWithValue("@CurrencyCodeID", currencyId);
                cmd.Parameters.Add("@RatedPackageID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Unboxing cast of the output id. DBNull throws InvalidCastException, which is
                // caught below.
                retVal = (int)cmd.Parameters["@RatedPackageID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                // 0 is returned for any failure, including a missing output value.
                retVal = 0;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }

            return retVal;
        }
        #endregion

        #endregion

        #endregion
    }
}
