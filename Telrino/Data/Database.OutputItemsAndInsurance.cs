/*
 * Wraps stored procedures that read output items for several kinds of source record, read shipment
 * view data, charges and history, store diagnostic log files, record shipment senders, returns and
 * voids, and move insurance records through bought, shipped, failed and void states. Most readers
 * share one pattern: they build a MethodCache from the class's Cache and CacheKey, the method name
 * and the argument values. A hit returns the cached object; a miss runs the procedure of the same
 * name and caches any non-null DataSet with a short sliding expiry. Writers open their own
 * SqlConnection, add parameters, execute, and close the connection in a finally block. Most
 * methods catch exceptions, log them through TelrinoLog, and return null, false, 0 or an empty
 * string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        #region Label Mgmt

        /// <summary>
        /// Reads output items for a consolidated shipment and one output type. The key list handed
        /// to MethodCache holds both ids as strings in argument order, so a call with (7, 2) gives
        /// "7" then "2", and a call with (2, 7) gives a different list.
        /// </summary>
        public DataSet GetOutputItemsConsolidatedShipment(int consolidatedShipmentID, int outputTypeID)
        {
            // ds stays null if the lookup or the query throws, so callers get null on failure
            // rather than an exception.
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(consolidatedShipmentID.ToString());
                keys.Add(outputTypeID.ToString());
                // One MethodCache instance serves both the lookup just below and the insert after
                // a miss, so both use the same method name and key list.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsConsolidatedShipment", keys);
                object cacheIndex = methodCache.Get();

                // A hit skips the database entirely. The cached object goes through 'as', so
                // anything other than a DataSet under this key comes back as null instead of
                // throwing.
                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@ConsolidatedShipmentID", consolidatedShipmentID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                // Reached only on a cache miss. The procedure's result replaces the null in ds.
                ds = ExecuteAndReturnDataSet("GetOutputItemsConsolidatedShipment", param, false);

                // A null result is not cached, so the next call with the same ids queries the
                // database again instead of returning a cached miss.
                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup, the query or the insert are all logged and swallowed
                // here. ds keeps its value at the moment of the throw, which is null unless the
                // query already returned and the insert failed.
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Content reader with the same cache-then-query pattern. A content id of 5 asked with
        /// output types 1 and 2 gives two different key lists, so each output type is stored on its
        /// own.
        /// </summary>
        public DataSet GetOutputItemsContent(int contentID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(contentID.ToString());
                keys.Add(outputTypeID.ToString());
                // The name string differs per reader while the key lists can coincide. For
                // example, GetOutputItemsContent(3, 1) and GetOutputItemsEndOfDay(3, 1) both build
                // the key list "3", "1".
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsContent", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@ContentID", contentID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsContent", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// End-of-day reader. Like the readers above, it returns null both when the procedure
        /// yields nothing and when any step throws, so the return value alone does not tell the two
        /// apart.
        /// </summary>
        public DataSet GetOutputItemsEndOfDay(int endOfDayID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(endOfDayID.ToString());
                keys.Add(outputTypeID.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsEndOfDay", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@EndOfDayID", endOfDayID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsEndOfDay", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Insurance output reader. Its results are cached under the "GetOutputItemsInsurance"
        /// name, apart from GetInsurance below, which makes no MethodCache call at all.
        /// </summary>
        public DataSet GetOutputItemsInsurance(int insuranceID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(insuranceID.ToString());
                keys.Add(outputTypeID.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsInsurance", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@InsuranceID", insuranceID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsInsurance", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        public DataSet GetOutputItemsPacking(int packItemID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(packItemID.ToString());
                keys.Add(outputTypeID.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsPacking", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@PackItemID", packItemID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsPacking", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Pending reader. SetPendingCompleted below takes the same kind of pending id but makes no
        /// MethodCache call, so it does not clear what this reader has cached.
        /// </summary>
        public DataSet GetOutputItemsPending(int pendingID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(pendingID.ToString());
                keys.Add(outputTypeID.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsPending", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@PendingID", pendingID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsPending", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipment requisition reader. It follows the same pattern and failure behaviour as the
        /// readers above.
        /// </summary>
        public DataSet GetOutputItemsShipmentRequisition(int shipmentRequisitionID, int outputTypeID)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(shipmentRequisitionID.ToString());
                keys.Add(outputTypeID.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsShipmentRequisition", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[2];
                param[0] = new SqlParameter("@ShipmentRequisitionID", shipmentRequisitionID);
                param[1] = new SqlParameter("@OutputTypeID", outputTypeID);
                ds = ExecuteAndReturnDataSet("GetOutputItemsShipmentRequisition", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipping reader with four inputs. All four, the archive flag included, go into the key
        /// list. GetOutputItemsShipping(5, 12, 3) ends its list with "False", while (5, 12, 3,
        /// true) ends with "True", so the two calls build different lists.
        /// </summary>
        public DataSet GetOutputItemsShipping(int packageID, int shipmentID, int outputTypeID, bool includeArchivedData = false)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(packageID.ToString());
                keys.Add(shipmentID.ToString());
                keys.Add(outputTypeID.ToString());
                keys.Add(includeArchivedData.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemsShipping", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[4];
                // The package and shipment ids go through NullableSqlParameter.Create, while the
                // output type and flag use plain SqlParameter. What Create sends for a given int
                // is decided inside Create, not here.
                param[0] = NullableSqlParameter.Create("@PackageID", packageID);
                param[1] = NullableSqlParameter.Create("@ShipmentID", shipmentID);
                param[2] = new SqlParameter("@OutputTypeID", outputTypeID);
                // bool maps to an SQL bit. Leaving the optional argument out still sends an
                // explicit false rather than leaving the parameter to the procedure's own default.
                param[3] = new SqlParameter("@IncludeArchivedData", includeArchivedData);
                ds = ExecuteAndReturnDataSet("GetOutputItemsShipping", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        #endregion Label Mgmt

        /// <summary>
        /// Stores a diagnostic log file as raw bytes with its MIME type and a tag. There is no
        /// try/catch at this level, so whatever ExecuteCmd lets escape reaches the caller, unlike
        /// in the readers above.
        /// </summary>
        public void AddDiagnosticLogFile(string mimeType, byte[] content, string tag)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("MimeType", mimeType));
            param.Add(new SqlParameter("Content", content));
            param.Add(new SqlParameter("Tag", tag));
            ExecuteCmd("AddDiagnosticLogFile", param);
        }

        /// <summary>
        /// Lists diagnostic log files, either for one id or for a null id. The method has no
        /// try/catch, so failures from the cache or the query reach the caller. id.ToString() turns
        /// null into a key string too, so the call without an id is cached as well.
        /// </summary>
        public DataSet GetDiagnosticLogFiles(int? id = null)
        {
            DataSet ds = null;
            StringCollection keys = new StringCollection();
            keys.Add(id.ToString());
            MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetDiagnosticLogFiles", keys);
            object cacheIndex = methodCache.Get();

            if (cacheIndex != null)
            {
                ds = cacheIndex as DataSet;
                return ds;
            }

            // Uses the single-parameter overload of ExecuteAndReturnDataSet rather than the
            // array-and-flag form used by the output item readers.
            ds = ExecuteAndReturnDataSet("GetDiagnosticLogFiles", NullableSqlParameter.Create("@ID", id));

            if (ds != null)
                methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);

            return ds;
        }

        /// <summary>
        /// Marks a pending record complete and passes ExecuteCmd's bool straight back. There is no
        /// logging or catch at this level.
        /// </summary>
        public bool SetPendingCompleted(int pendingID)
        {
            SqlParameter param = new SqlParameter("@PendingID", pendingID);
            return ExecuteCmd("SetPendingCompleted", param);
        }

        /// <summary>
        /// Asks the database whether a package is voided. Any failure, including an unreachable
        /// server, is logged and reported as false, so false covers both "not voided" and "could
        /// not tell".
        /// </summary>
        public bool IsPackageVoided(int packageID)
        {
            // Declared outside the try so the finally block can close it.
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("IsPackageVoided", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@PackageID", packageID);

                // The command and its parameters are set up before the connection opens, so a
                // failure while building them happens before any connection is opened.
                myConnection.Open();

                // ExecuteScalar gives the first column of the first row, or null when no row comes
                // back. A DBNull value fails the (bool) cast and lands in the catch, which also
                // answers false.
                object isVoided = myCommand.ExecuteScalar();

                if (isVoided != null)
                    return (bool)isVoided;
                else
                    return false;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return false;
            }
            finally
            {
                // The null check covers a throw from the SqlConnection constructor before
                // myConnection is assigned. Close runs on every other exit, including both returns
                // above.
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Gets a shipment's carrier name, cached as a string. A missing row and an error both give
        /// string.Empty. Only a non-null scalar is cached, so an empty answer is looked up again on
        /// the next call.
        /// </summary>
        public string GetShipmentCarrierName(int shipmentID)
        {
            // Uses the single-string MethodCache constructor, so shipment 42 gives the key "42"
            // under the name "GetShipmentCarrierName".
            MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentCarrierName", shipmentID.ToString());
            object cacheIndex = methodCache.Get();

            if (cacheIndex != null)
            {
                // A hard cast, unlike the 'as' in the DataSet readers. This code sits outside the
                // try, so a non-string under this key would throw to the caller.
                return (string)cacheIndex;
            }

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("GetShipmentCarrierName", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@ShipmentID", shipmentID);

                myConnection.Open();

                // cacheIndex is reused to hold the query result. A DBNull value fails the string
                // cast below and falls into the catch, which returns string.Empty.
                cacheIndex = myCommand.ExecuteScalar();

                if (cacheIndex != null)
                {
                    string carrierName = (string)cacheIndex;
                    methodCache.Insert(carrierName, MethodCache.SlidingExpiration.Short);
                    return carrierName;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
                return string.Empty;
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Fetches one output item by numeric id, without caching. SqlDataAdapter.Fill opens a
        /// closed connection itself and closes it again afterwards, so no Open call is needed here.
        /// On error ds is either null or the new DataSet, possibly only partly filled.
        /// </summary>
        public DataSet GetOutputItemByID(int ID)
        {
            DataSet ds = null;

            try
            {
                //Assemble the name value parameter
                SqlParameter nvParam = new SqlParameter();
                nvParam = new SqlParameter("@ID", ID);
                SqlConnection myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("GetOutputItemByID", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                if (nvParam != null)
                    myCommand.Parameters.Add(nvParam);

                SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
                ds = new DataSet();
                // Fill adds each result set the procedure returns as a table, named Table, Table1
                // and so on in the order they arrive.
                myDataAdapter.Fill(ds);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Convenience overload that turns grouped items off and, through the default argument,
        /// leaves archived data off.
        /// </summary>
        public DataSet GetOutputItemByGuid(Guid guid)
        {
            return GetOutputItemByGuid(guid, false);
        }

        /// <summary>
        /// Reads an output item by GUID. The GUID in its hyphenated "D" text form, the grouping
        /// flag and the archive flag all enter the key list. The same GUID asked with and without
        /// grouped items therefore builds different lists and caches separate results.
        /// </summary>
        public DataSet GetOutputItemByGuid(Guid guid, bool includeGroupedItems, bool includeArchivedData = false)
        {
            DataSet ds = null;
            try
            {
                StringCollection keys = new StringCollection();
                keys.Add(guid.ToString());
                keys.Add(includeGroupedItems.ToString());
                keys.Add(includeArchivedData.ToString());
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutputItemByGuid", keys);
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[3];
                param[0] = new SqlParameter("@Guid", guid);
                param[1] = new SqlParameter("@IncludeGroupedItems", includeGroupedItems);
                param[2] = new SqlParameter("@IncludeArchivedData", includeArchivedData);

                ds = ExecuteAndReturnDataSet("GetOutputItemByGuid", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipment packages for a view, keyed by the shipment id alone.
        /// GetShipmentPackagesForView(42), GetShipmentOutputsForView(42), GetShipmentCharges(42)
        /// and GetShipmentForView(42) all build the key "42" and differ only by the name string.
        /// </summary>
        public DataSet GetShipmentPackagesForView(int shipmentID)
        {
            DataSet ds = null;

            try
            {
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentPackagesForView", shipmentID.ToString());
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetShipmentPackagesForView", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipment outputs for a view. It runs its own procedure under its own name string and
        /// otherwise follows the packages reader above.
        /// </summary>
        public DataSet GetShipmentOutputsForView(int shipmentID)
        {
            DataSet ds = null;

            try
            {
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentOutputsForView", shipmentID.ToString());
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetShipmentOutputsForView", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipment charges with the same cached pattern. On failure the caller receives null in
        /// place of a DataSet.
        /// </summary>
        public DataSet GetShipmentCharges(int shipmentID)
        {
            DataSet ds = null;

            try
            {
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentCharges", shipmentID.ToString());
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetShipmentCharges", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Invoice charges come from their own procedure and are cached under their own name,
        /// separate from the GetShipmentCharges entry for the same shipment id.
        /// </summary>
        public DataSet GetShipmentInvoiceCharges(int shipmentID)
        {
            DataSet ds = null;

            try
            {
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentInvoiceCharges", shipmentID.ToString());
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetShipmentInvoiceCharges", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Main shipment view data with the same cache-then-query pattern and the same
        /// null-on-failure result.
        /// </summary>
        public DataSet GetShipmentForView(int shipmentID)
        {
            DataSet ds = null;

            try
            {
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentForView", shipmentID.ToString());
                object cacheIndex = methodCache.Get();

                if (cacheIndex != null)
                {
                    ds = cacheIndex as DataSet;
                    return ds;
                }

                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetShipmentForView", param, false);

                if (ds != null)
                    methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Shipment history is not cached, so every call runs the procedure. Failures are logged
        /// and give null.
        /// </summary>
        public DataSet GetShipmentHistory(int ShipmentID)
        {
            DataSet ds = null;

            try
            {
                var param = new SqlParameter[1];
                param[0] = new SqlParameter("@ShipmentID", ShipmentID);
                // Uses the same positional parameter array and false flag as the cached readers,
                // without the MethodCache lookup.
                ds = ExecuteAndReturnDataSet("GetShipmentHistory", param, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        /// <summary>
        /// Records the sending user of a shipment by user name. Failures are logged and swallowed,
        /// and the method returns nothing, so the caller gets no signal either way.
        /// </summary>
        public void AddShipmentSenderByUserName(int shipmentID, string userName)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("AddShipmentSenderByUserName", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@ShipmentID", shipmentID);
                myCommand.Parameters.AddWithValue("@UserName", userName);

                myConnection.Open();

                // ExecuteNonQuery's affected-row count is discarded, so a procedure that matches
                // no shipment looks the same to the caller as one that did.
                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        public void AddShipmentReturn(int packageID, string associatedTrackingNumber, int carrierID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("AddShipmentReturn", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@ReturnShipmentPackageID", packageID);
                myCommand.Parameters.AddWithValue("@AssociatedTrackingNumber", associatedTrackingNumber);
                myCommand.Parameters.AddWithValue("@CarrierID", carrierID);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        public void VoidAssociatedShipmentReturns(int shipmentID, int packageID, string userName)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("VoidReturnShipment", myConnection);
                
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@ShipmentID", shipmentID);
                myCommand.Parameters.AddWithValue("@ShipmentPackageID", packageID);
                myCommand.Parameters.AddWithValue("@UserName", userName);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Runs the ClearPackagesCache procedure and makes no MethodCache call. Returns true only
        /// if ExecuteNonQuery completes without throwing.
        /// </summary>
        public bool ClearPackagesCache(string userName, string userIP)
        {
            SqlConnection myConnection = null;
            // Starts false and is set only after execution, so a throw at any earlier step,
            // including Open, leaves it false.
            bool success = false;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("ClearPackagesCache", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@UserName", userName);
                myCommand.Parameters.Add(NullableSqlParameter.Create("@UserIP", userIP));

                myConnection.Open();

                myCommand.ExecuteNonQuery();
                success = true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }

            return success;
        }

        #region Insurance

        /// <summary>
        /// Reads insurance records by insurance id and shipment id, with no caching, so every call
        /// queries the database. Both ids go through NullableSqlParameter.Create. Errors are logged
        /// and give null.
        /// </summary>
        public DataSet GetInsurance(int insuranceID, int shipmentID)
        {
            DataSet ds = null;

            try
            {
                var param = new SqlParameter[2];
                param[0] = NullableSqlParameter.Create("@InsuranceID", insuranceID);
                param[1] = NullableSqlParameter.Create("@ShipmentID", shipmentID);
                ds = ExecuteAndReturnDataSet("GetInsurance", param);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return ds;
        }

        public int AddInsurance(string userName, int insuranceProviderID, string goodsDescription, int assuredID,
            int shipperID, int consigneeID, DateTime shipDate, string trackingNumber, string marksAndNumbers)
        {
            // Starts at 0 so every failure path, logged in the catch, returns 0.
            int newInsuranceID = 0;
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("AddInsurance", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@UserName", userName);
                myCommand.Parameters.AddWithValue("@InsuranceProviderID", insuranceProviderID);
                myCommand.Parameters.AddWithValue("@GoodsDescription", goodsDescription);
                myCommand.Parameters.AddWithValue("@AssuredID", assuredID);
                myCommand.Parameters.AddWithValue("@ShipperID", shipperID);
                myCommand.Parameters.AddWithValue("@ConsigneeID", consigneeID);
                // ShipDate goes through NullableSqlParameter.Create with an extra true argument,
                // unlike the AddWithValue parameters around it. What that argument selects is
                // decided inside Create.
                myCommand.Parameters.Add(NullableSqlParameter.Create("@ShipDate", shipDate, true));
                myCommand.Parameters.AddWithValue("@TrackingNumber", trackingNumber);
                myCommand.Parameters.AddWithValue("@MarksAndNumbers", marksAndNumbers);
                // Declared as an int output with no input value. SqlClient fills it only once the
                // command has run, which is why it is read after ExecuteNonQuery.
                myCommand.Parameters.Add("@InsuranceID", SqlDbType.Int).Direction = ParameterDirection.Output;

                myConnection.Open();

                myCommand.ExecuteNonQuery();

                // A DBNull output fails the (int) cast and drops into the catch, leaving
                // newInsuranceID at 0.
                newInsuranceID = (int)myCommand.Parameters["@InsuranceID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }

            return newInsuranceID;
        }

        /// <summary>
        /// Marks an insurance as bought with its broker, reference, policy and certificate numbers
        /// and the insured sum in figures and in words. Errors are logged only, so the caller
        /// cannot tell whether the update happened.
        /// </summary>
        public void SetInsuranceBought(int insuranceID, int brokerID, string referenceNumber, string policyNumber,
            string certificateNumber, double sumInsured, string sumInsuredWords)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("SetInsuranceBought", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@InsuranceID", insuranceID);
                // BrokerID is the only parameter here built through NullableSqlParameter.Create.
                // The rest go through AddWithValue directly.
                myCommand.Parameters.Add(NullableSqlParameter.Create("@BrokerID", brokerID));
                myCommand.Parameters.AddWithValue("@ReferenceNumber", referenceNumber);
                myCommand.Parameters.AddWithValue("@PolicyNumber", policyNumber);
                myCommand.Parameters.AddWithValue("@CertificateNumber", certificateNumber);
                // AddWithValue infers SqlDbType.Float from the double, so the sum is sent as a
                // binary floating-point value. For example, 1234.56 is sent as the nearest double.
                myCommand.Parameters.AddWithValue("@SumInsured", sumInsured);
                myCommand.Parameters.AddWithValue("@SumInsuredWords", sumInsuredWords);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Links an insurance to the shipment it went out with, using the same open, execute and
        /// close sequence. Errors are logged only.
        /// </summary>
        public void SetInsuranceShipped(int insuranceID, int shipmentID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("SetInsuranceShipped", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@InsuranceID", insuranceID);
                myCommand.Parameters.AddWithValue("@ShipmentID", shipmentID);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Marks an insurance as failed and stores a description of why. Errors are logged only and
        /// nothing is returned.
        /// </summary>
        public void SetInsuranceFailed(int insuranceID, string description)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("SetInsuranceFailed", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@InsuranceID", insuranceID);
                myCommand.Parameters.AddWithValue("@Description", description);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }

        /// <summary>
        /// Voids an insurance by id. Like the other Set methods, it returns nothing and reports
        /// errors only to the log.
        /// </summary>
        public void SetInsuranceVoid(int insuranceID)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(ConnectionString);
                SqlCommand myCommand = new SqlCommand("SetInsuranceVoid", myConnection);

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@InsuranceID", insuranceID);

                myConnection.Open();

                myCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Close();
            }
        }
        #endregion Insurance
    }
}
