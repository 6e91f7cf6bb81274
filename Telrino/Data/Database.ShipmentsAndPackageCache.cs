using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Collections.Generic;
using Telrino.Classes;
using Telrino.Classes.Logger;
using System.Data.Sql;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Gets a shipment data object for the given shipmentID.
        /// </summary>
        /// <param name="shipmentID">The shipmentID of the shipment object you want to receive.</param>
        /// <returns>A shipment object, or null if no corresponding shipment could be retrieved.</returns>
        public DataSet GetShipment(int shipmentID)
        {
            // Stays null when the query fails or throws, which is what the caller receives in
            // those cases.
            DataSet ds = null;

            try
            {
                // One cache entry per shipment: the key is the method name plus the ID as text, so
                // shipment 42 and shipment 43 are cached separately.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipment", shipmentID.ToString());
                object cacheEntry = methodCache.Get();

                // A null from Get is treated as a miss, so the database is queried only when
                // nothing is cached under this key.
                if (cacheEntry != null)
                {
                    // The cast holds because this key is only ever filled with the DataSet
                    // inserted below.
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1] { new SqlParameter("@ShipmentID", shipmentID) };

                    ds = ExecuteAndReturnDataSet("GetShipment", parameters, false);

                    // Null results are never cached, so a shipment that failed to load is queried
                    // again on the next call.
                    if (ds != null)
                    {
                        // Shipments use the short sliding expiration, while transactions,
                        // carriers, servers and cutoff times further down use the long one.
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging; if only the cache insert threw, ds
                // already holds the query result and is still returned.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        /// <summary>
        /// Unlike the neighbouring lookups, this one has no cache, so every call goes to the
        /// database.
        /// </summary>
        public DataSet GetPendingItemToPrint(int pendingID)
        {
            DataSet ds = null;

            try
            {
                SqlParameter[] parameters = new SqlParameter[] 
                {
                    new SqlParameter("@PendingID", pendingID)
                };

                ds = ExecuteAndReturnDataSet("GetPendingItemToPrint", parameters, false);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the method returns null instead of throwing.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        public void AddPendingTrackItems()
        {
            // Setting values are parsed with Convert.ToInt32 and nothing here catches the error,
            // so a non-numeric setting makes this method throw; "1" and "14" are used only when
            // the setting is absent.
            var trackStartDays = Convert.ToInt32(GetSetting(SettingType.BatchTrackingStartDays, "1"));
            var trackEndDays = Convert.ToInt32(GetSetting(SettingType.BatchTrackingEndDays, "14"));

            // Upper bound for the start offset, and also the width added on top of the lowest
            // allowed end value.
            int maxDays = 31;
            // The start offset is bounded to 0 through 31 days.
            trackStartDays = trackStartDays.Clamp(0, maxDays);

            // The end must exceed the start by at least one day, so the window never has zero or
            // negative length.
            int minEndDays = trackStartDays + 1;
            // The end bounds move with the start: with a start of 5 they become 6 and 37, so the
            // default end of 14 passes unchanged, while an end setting of 3 is below the lower
            // bound of 6.
            trackEndDays = trackEndDays.Clamp(minEndDays, minEndDays + maxDays);

            var p1 = new SqlParameter("@BatchTrackStartDays", trackStartDays);
            var p2 = new SqlParameter("@BatchTrackEndDays", trackEndDays);

            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(p1);
            parameterList.Add(p2);

            // No try/catch here, so a failing procedure call propagates to the caller.
            ExecuteCmd("AddPendingTrackItems", parameterList, false);
        }
        /// <summary>
        /// Gets a transaction data object for the given TransactionID.
        /// </summary>
        /// <param name="transactionID">The TransactionID of the transaction object you want to receive.</param>
        /// <returns>A transaction object, or null if no corresponding transaction could be retrieved.</returns>
        public DataSet GetTransaction(int transactionID)
        {
            DataSet ds = null;

            try
            {
                // Keyed by transaction ID in the same way as GetShipment, but the result is kept
                // under the long expiration.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetTransaction", transactionID.ToString());
                object cacheEntry = methodCache.Get();

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1] { new SqlParameter("@TransactionID", transactionID) };

                    ds = ExecuteAndReturnDataSet("GetTransaction", parameters, false);

                    // Only a non-null DataSet is stored, so a missing transaction is looked up
                    // again on the next call.
                    if (ds != null)
                    {
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the caller sees null, or the freshly queried DataSet if
                // only the cache insert failed.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        /// <summary>
        /// Deletes the cached package.
        /// </summary>
        /// <param name="packageCacheID">The package cache ID you want to delete.</param>
        /// <returns><c>true</c> if the cache item was deleted, otherwise <c>false</c>.</returns>
        public bool DeleteCachedPackage(Int32 packageCacheID)
        {
            // Returns true for any non-zero affected-row count and false only when the delete
            // touched no row; exceptions from the helper are not caught.
            int rowsAffected = ExecuteDeleteQuery("DeleteCachedPackage", "@PackageCacheID", packageCacheID);

            if (rowsAffected == 0)
            {
                return false;
            }

            return true;
        }
        public Int32 AddPackagesCache(string userName, string userIP, string address1, string city, string postalCode, Int32 consolidatedShipmentID, string packages, Int32 shipmentID, Int32 packageID, Boolean completed)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@UserName", userName));
            parameterList.Add(new SqlParameter("@UserIP", userIP));
            parameterList.Add(new SqlParameter("@Address1", address1));
            parameterList.Add(new SqlParameter("@City", city));
            parameterList.Add(new SqlParameter("@PostalCode", postalCode));
            // The consolidated shipment, packages, shipment and package values go through
            // NullableSqlParameter.Create, while the user, address and completed fields use plain
            // SqlParameter with the raw value.
            parameterList.Add(NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID));
            parameterList.Add(NullableSqlParameter.Create("@Packages", packages));
            parameterList.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            parameterList.Add(NullableSqlParameter.Create("@PackageID", packageID));
            parameterList.Add(new SqlParameter("@Completed", completed));

            // The output parameter must be in the list before the command runs, because its Value
            // is read only after ExecuteCmd returns.
            SqlParameter packageCacheID = new SqlParameter("@PackageCacheID", SqlDbType.Int);
            packageCacheID.Direction = ParameterDirection.Output;

            parameterList.Add(packageCacheID);

            ExecuteCmd("AddPackagesCache", parameterList, false);

            // Reads the ID written by the procedure; the cast expects the parameter to hold an
            // Int32 once the call is done.
            return (Int32)packageCacheID.Value;
        }
        /// <summary>
        /// Updates an existing package-cache row with a shipment and package ID, typically the row
        /// whose ID AddPackagesCache returned; failures are not caught.
        /// </summary>
        public void SetPackagesCache(Int32 packageCacheID, Int32 shipmentID, Int32 packageID)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@PackageCacheID", packageCacheID));
            parameterList.Add(new SqlParameter("@ShipmentID", shipmentID));
            // Only the package ID goes through NullableSqlParameter.Create; the cache row and
            // shipment IDs are always sent as given.
            parameterList.Add(NullableSqlParameter.Create("@PackageID", packageID));

            ExecuteCmd("SetPackagesCache", parameterList, false);
        }
        /// <summary>
        /// Adds the shipment group.
        /// </summary>
        /// <param name="groupReference">The group reference.</param>
        /// <returns>The <see cref="int"/> group id is returned.</returns>
        public Int32 AddShipmentGroup(string groupReference)
        {
            // Starts at 0, and 0 is what the caller gets if any step below throws.
            Int32 shipmentGroupID = 0;

            // Declared outside the try so the finally block can close it even when opening or
            // executing fails.
            SqlConnection conn = null;

            try
            {
				// Uses its own connection and command instead of the shared execute helpers, so
				// that the output parameter can be read straight from the command.
				conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddShipmentGroup", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@GroupReference", groupReference));

                // AddWithValue returns the new parameter, so its direction is set to Output in the
                // same statement.
                cmd.Parameters.AddWithValue("@ShipmentGroupID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                // Only readable after ExecuteNonQuery has completed; any failure before this line
                // jumps to the catch and leaves the ID at 0.
                shipmentGroupID = (Int32)cmd.Parameters["@ShipmentGroupID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                // Null when the connection constructor itself threw, in which case there is
                // nothing to close.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return shipmentGroupID;
        }
        /// <summary>
        /// Gets the default carrier package type.
        /// </summary>
        /// <param name="carrierID">The carrier ID.</param>
        public DataSet GetDefaultCarrierPackageType(int carrierID)
        {
            DataSet ds = null;

            try
            {
                // Cached per carrier ID under the long expiration, following the same get-or-query
                // pattern as GetShipment.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetDefaultCarrierPackageType", carrierID.ToString());
                object cacheEntry = methodCache.Get();

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1] { new SqlParameter("@CarrierID", carrierID) };

                    ds = ExecuteAndReturnDataSet("GetDefaultCarrierPackageType", parameters, false);

                    // A null result is not cached, so the next call for this carrier queries the
                    // database again.
                    if (ds != null)
                    {
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        public string GetPackageReference(int packageID, bool includeArchivedData = false)
        {
            // Empty string is the result for a non-positive ID, an unknown package, a NULL
            // reference or any error.
            string packageReference = string.Empty;

            try
            {
                // IDs of zero or below skip both the cache and the database and return the empty
                // string straight away.
                if (packageID > 0)
                {
                    StringCollection keyParams = new StringCollection();
                    keyParams.Add(packageID.ToString());
                    // The archived flag is part of the key, so a call for package 17 with false
                    // ("17", "False") and one with true ("17", "True") are cached separately.
                    keyParams.Add(includeArchivedData.ToString());

                    MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetPackageReference", keyParams);
                    object cacheEntry = methodCache.Get();

                    if (cacheEntry != null)
                    {
                        packageReference = (string)cacheEntry;
                    }
                    else
                    {
                        // Don't have data in cache - get data from database                     
                        SqlConnection conn = null;

                        // This inner try handles database and cast errors itself, so the outer
                        // catch only sees failures from building the key or reading the cache.
                        try
                        {
							conn = new SqlConnection(ConnectionString);
                            SqlCommand cmd = new SqlCommand("GetPackageReference", conn);
                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.AddWithValue("@PackageID", packageID);
                            cmd.Parameters.AddWithValue("@IncludeArchivedData", includeArchivedData);

                            conn.Open();

                            // ExecuteScalar returns the first column of the first row, null when
                            // no row comes back, and DBNull.Value when that column is NULL.
                            cacheEntry = cmd.ExecuteScalar();

                            // Both the no-row and the NULL-column cases are left uncached and give
                            // the empty string, so they are queried again on the next call.
                            if (cacheEntry != null && cacheEntry != DBNull.Value)
                            {
                                // Throws InvalidCastException if the column is not a string; the
                                // inner catch logs it and the empty string is returned.
                                packageReference = (string)cacheEntry;
                                methodCache.Insert(packageReference, MethodCache.SlidingExpiration.Short);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged only; packageReference keeps its empty-string value.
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
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return packageReference;
        }
        public DataSet GetShipmentPackagesToVoid(int shipmentID, int shipmentGroupID)
        {
            DataSet ds = null;

            try
            {
                // The key combines both IDs in this order, so every distinct shipment and group
                // pair gets its own entry.
                StringCollection keyParams = new StringCollection();
                keyParams.Add(shipmentID.ToString());
                keyParams.Add(shipmentGroupID.ToString());

                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetShipmentPackagesToVoid", keyParams);
                object cacheEntry = methodCache.Get();

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    // Add any parameters needed for this stored procedure to this array
                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@ShipmentID", shipmentID);
                    parameters[1] = new SqlParameter("@ShipmentGroupID", shipmentGroupID);

                    // Call the utility to execute the stored procedure and return the data as a DataSet object
                    ds = ExecuteAndReturnDataSet("GetShipmentPackagesToVoid", parameters, false);

                    // Only a successful, non-null result is cached, under the short expiration
                    // used for shipment data.
                    if (ds != null)
                    {
                        // Add the result to cache
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Short);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so the caller must handle a null DataSet.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        /// <summary>
        /// Creates an EEI filing record for a shipment reference and returns its new ID from the
        /// output parameter, or 0 on any failure.
        /// </summary>
        public Int32 AddEEIFiling(string shipmentReference)
        {
            Int32 eeiFilingID = 0;

            SqlConnection conn = null;

            try
            {
				conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddEEIFiling", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ShipmentReference", shipmentReference);

                // The filing ID comes back only through this output parameter, read after
                // ExecuteNonQuery.
                cmd.Parameters.AddWithValue("@EEIFilingID", SqlDbType.Int).Direction = ParameterDirection.Output;

                conn.Open();
                cmd.ExecuteNonQuery();

                eeiFilingID = (Int32)cmd.Parameters["@EEIFilingID"].Value;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);

                // Reset to 0 so that every failure path returns 0.
                eeiFilingID = 0;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return eeiFilingID;
        }
        /// <summary>
        /// Returns true only when the procedure runs without throwing; the affected-row count is
        /// not checked, so a reference that matches no filing still returns true.
        /// </summary>
        public Boolean UpdateEEIFiling(string shipmentReference, string itn, DateTime dateTimeReceived, string sentFrom, string sentFromName, string sentTo, string sentCc, string sentBcc, string subject, string body)
        {
            Boolean updated = false;

            SqlConnection conn = null;

            try
            {
				conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("UpdateEEIFiling", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ShipmentReference", shipmentReference);
                cmd.Parameters.AddWithValue("@ITN", itn);
                // The received timestamp uses the three-argument Create overload, while the email
                // fields use the two-argument one.
                cmd.Parameters.Add(NullableSqlParameter.Create("@DateTimeReceived", dateTimeReceived, true));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SentFrom", sentFrom));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SentFromName", sentFromName));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SentTo", sentTo));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SentCc", sentCc));
                cmd.Parameters.Add(NullableSqlParameter.Create("@SentBcc", sentBcc));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Subject", subject));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Body", body));

                conn.Open();
                cmd.ExecuteNonQuery();

                // Reached only after ExecuteNonQuery returns without an exception.
                updated = true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);

                // Any exception yields false after logging, including failure to open the
                // connection.
                updated = false;
            }
            finally
            {
                // The connection is closed on both the success and the failure path before the
                // result is returned.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            return updated;
        }
        public DataSet GetCustomCarrierCodeTranslation(string customCarrierCode, string userName)
        {
            DataSet ds = null;

            try
            {
                // A null or empty carrier code returns null without touching the cache or the
                // database.
                if (!String.IsNullOrEmpty(customCarrierCode))
                {
                    StringCollection keyParams = new StringCollection();
                    keyParams.Add(customCarrierCode);
                    // The user name is part of the key, so the same code is cached separately for
                    // each user and a translation for one user is never returned to another.
                    keyParams.Add(userName);

                    MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCustomCarrierCodeTranslation", keyParams);
                    object cacheEntry = methodCache.Get();

                    if (cacheEntry != null)
                    {
                        ds = (DataSet)cacheEntry;
                    }
                    else
                    {
                        SqlParameter[] parameters = new SqlParameter[2];
                        parameters[0] = new SqlParameter("@CustomCarrierCode", customCarrierCode);
                        parameters[1] = new SqlParameter("@UserName", userName);

                        // Both the code and the user name are passed to the procedure in the same
                        // order as they appear in the cache key.
                        ds = ExecuteAndReturnDataSet("GetCustomCarrierCodeTranslation", parameters, false);

                        if (ds != null)
                        {
                            // Translations are kept under the long expiration; null results are
                            // not stored.
                            methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        /// <summary>
        /// Gets a carrier data object for the given carrierServiceID.
        /// </summary>
        /// <param name="carrierServiceID">The carrierServiceID of the carrier object we want to receive.</param>
        /// <returns>A carrier object.</returns>
        public DataSet GetCarrierByCarrierService(int carrierServiceID)
        {
            DataSet ds = null;

            try
            {
                // One cache entry per carrier service ID, kept under the long expiration.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierByCarrierService", carrierServiceID.ToString());
                object cacheEntry = methodCache.Get();

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[1] { new SqlParameter("@CarrierServiceID", carrierServiceID) };

                    ds = ExecuteAndReturnDataSet("GetCarrierByCarrierService", parameters, false);

                    // A null result is not cached, so a service with no carrier is looked up again
                    // on every call.
                    if (ds != null)
                    {
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        public DataSet GetServer(bool useCache)
        {
            DataSet ds = null;

            try
            {
                // With no key arguments, all callers share one cache entry for the server list.
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetServer");

                object cacheEntry = null;

                // When useCache is false the read is skipped, but the fresh result below still
                // replaces the cached entry, so a forced reload also refreshes the cache for later
                // callers.
                if (useCache)
                {
                    cacheEntry = methodCache.Get();
                }

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    // Calls the overload without a parameter array because the procedure takes no
                    // arguments.
                    ds = ExecuteAndReturnDataSet("GetServer", false);

                    if (ds != null)
                    {
                        // The server list is cached under the long expiration only when the query
                        // returned a DataSet.
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        public DataSet GetLocationCutoffTime(int carrierID, string countryCode, string postCode)
        {
            DataSet ds = null;

            try
            {
                // The key is built from three parts: the carrier ID as text, the country code and
                // the post code, so each carrier, country and post code combination is cached on
                // its own.
                StringCollection keyParams = new StringCollection();
                keyParams.Add(carrierID.ToString());
                keyParams.Add(countryCode);
                keyParams.Add(postCode);

                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetLocationCutoffTime", keyParams);
                object cacheEntry = methodCache.Get();

                if (cacheEntry != null)
                {
                    ds = (DataSet)cacheEntry;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[3];
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@CountryCode", countryCode);
                    parameters[2] = new SqlParameter("@PostCode", postCode);

                    // The three parameters are passed to the procedure in the same order as the
                    // key parts.
                    ds = ExecuteAndReturnDataSet("GetLocationCutoffTime", parameters, false);

                    if (ds != null)
                    {
                        // Cutoff times are stored under the long expiration; a null result leaves
                        // the cache unchanged.
                        methodCache.Insert(ds, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so a failure returns null to the caller.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }
        /// <summary>
        /// Adds the handled package to the system.
        /// </summary>
        /// <param name="packageReference">Pacakge reference number.</param>
        /// <param name="attentionTo">The attention to value.</param>
        /// <param name="receiverPhone">The reciver phone number.</param>
        /// <param name="sentBy">The sent by value.</param>
        /// <param name="carrierPackageTypeID">The carrier package type ID.</param>
        /// <param name="weight">The pacakge weight.</param>
        /// <param name="weightExact">The exact package weight.</param>
        /// <param name="submittedWeight">The submitted weight.</param>
        /// <param name="length">The length.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="insurance">if set to <c>true</c> [insurance].</param>
        /// <param name="insuranceValue">The insurance value.</param>
        /// <param name="CODValue">The COD value.</param>
        /// <param name="COD">if set to <c>true</c> [COD].</param>
        /// <param name="contentDescription">The content description.</param>
        /// <param name="shipperReference">The shipper reference.</param>
        /// <param name="otherIdentifier">The other identifier.</param>
        /// <param name="holderName">Name of the holder.</param>
        /// <param name="holderOrganization">The holder organization.</param>
        /// <param name="holderAddress1">The holder address1.</param>
        /// <param name="holderAddress2">The holder address2.</param>
        /// <param name="holderAddress3">The holder address3.</param>
        /// <param name="holderCity">The holder city.</param>
        /// <param name="holderRegion">The holder region.</param>
        /// <param name="holderPostalCode">The holder postal code.</param>
        /// <param name="holderCountryCode">The holder country code.</param>
        /// <param name="holderPhone">The holder phone.</param>
        /// <param name="freightClass">The freight class.</param>
        /// <param name="documentsOnly">if set to <c>true</c> [documents only].</param>
        /// <param name="reference1">The reference1.</param>
        /// <param name="reference2">The reference2.</param>
        /// <param name="reference3">The reference3.</param>
        /// <param name="nmfc">The NMFC.</param>
        /// <param name="itemsOnPallet">The items on pallet.</param>
        /// <param name="receiverEmail">The receiver email.</param>
        /// <param name="dryIceWeight">The dry ice weight.</param>
        /// <param name="reference4">The reference4.</param>
        /// <param name="reference5">The reference5.</param>
        /// <param name="reference6">The reference6.</param>
        /// <param name="packageNotes">The package notes.</param>
        /// <param name="hazardousPackaging">The hazardous packaging.</param>
        /// <param name="hold">if set to <c>true</c> [hold].</param>
        /// <param name="deliveryConfirmation">if set to <c>true</c> [delivery confirmation].</param>
        /// <param name="hazardousPackage">if set to <c>true</c> [hazardous package].</param>
        /// <param name="shipmentID">The shipment ID.</param>
        /// <param name="externalPackageTypeIdentifier">The external package type identifier.</param>
        /// <param name="cubic">The cubic.</param>
        /// <param name="linear">The linear.</param>
        /// <param name="packageUniqueIdentifier">The package unique identifier.</param>
        /// <param name="fullIMpb">The full IMPB.</param>
        /// <param name="formattedBarcode">The formatted barcode.</param>
        /// <param name="currencyCodeForPostageAddOnly">The currency code for postage add only.</param>
        /// <param name="packageReference2">The package reference2.</param>
        /// <param name="hazardousPackageUnCode">The hazardous package UN code.</param>
        /// <param name="codpackageReference">The COD package reference.</param>
        /// <param name="hazardousPackagingQuantity">The hazardous packaging quantity.</param>
        /// <returns>The <see cref="int"/> package id is returned.</returns>
		public int AddHandledPackage(string packageReference, string attentionTo, string receiverPhone, string sentBy, int carrierPackageTypeID, int weight, double weightExact, double submittedWeight, double length, double width, double height, bool insurance, double insuranceValue, double CODValue, bool COD, string contentDescription, string shipperReference, string otherIdentifier, string holderName, string holderOrganization, string holderAddress1, string holderAddress2, string holderAddress3, string holderCity, string holderRegion, string holderPostalCode, string holderCountryCode, string holderPhone, string freightClass, bool documentsOnly, string reference1, string reference2, string reference3, string nmfc, int itemsOnPallet, string receiverEmail, double dryIceWeight, string reference4, string reference5, string reference6, string packageNotes, string hazardousPackaging, bool hold, bool deliveryConfirmation, bool hazardousPackage, int shipmentID, string externalPackageTypeIdentifier, double cubic, double linear, string packageUniqueIdentifier, string fullIMpb, string formattedBarcode, int currencyCodeForPostageAddOnly, string packageReference2, string hazardousPackageUnCode, string codpackageReference, int hazardousPackagingQuantity)
		{
			// Builds 57 input parameters plus the @PackageID output parameter for the
			// AddHandledPackage procedure.
			List<SqlParameter> parameterList = new List<SqlParameter>();
			parameterList.Add(NullableSqlParameter.Create("@PackageReference", packageReference));
			parameterList.Add(NullableSqlParameter.Create("@AttentionTo", attentionTo));
			parameterList.Add(NullableSqlParameter.Create("@ReceiverPhone", receiverPhone));
			parameterList.Add(NullableSqlParameter.Create("@SentBy", sentBy));
			// CarrierPackageTypeID, InsuranceValue, CODValue, DocumentsOnly and ShipmentID use
			// plain SqlParameter with the raw value, while every other input goes through
			// NullableSqlParameter.Create.
			parameterList.Add(new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeID));
			parameterList.Add(NullableSqlParameter.Create("@Weight", weight));
			parameterList.Add(NullableSqlParameter.Create("@WeightExact", weightExact));
			parameterList.Add(NullableSqlParameter.Create("@SubmittedWeight", submittedWeight));
			parameterList.Add(NullableSqlParameter.Create("@Length", length));
			parameterList.Add(NullableSqlParameter.Create("@Width", width));
			parameterList.Add(NullableSqlParameter.Create("@Height", height));
			parameterList.Add(NullableSqlParameter.Create("@Insurance", insurance));
			parameterList.Add(new SqlParameter("@InsuranceValue", insuranceValue));
			parameterList.Add(new SqlParameter("@CODValue", CODValue));
			parameterList.Add(NullableSqlParameter.Create("@COD", COD));
			parameterList.Add(NullableSqlParameter.Create("@ContentDescription", contentDescription));
			parameterList.Add(NullableSqlParameter.Create("@ShipperReference", shipperReference));
			parameterList.Add(NullableSqlParameter.Create("@OtherIdentifier", otherIdentifier));
			parameterList.Add(NullableSqlParameter.Create("@HolderName", holderName));
			parameterList.Add(NullableSqlParameter.Create("@HolderOrganization", holderOrganization));
			parameterList.Add(NullableSqlParameter.Create("@HolderAddress1", holderAddress1));
			parameterList.Add(NullableSqlParameter.Create("@HolderAddress2", holderAddress2));
			parameterList.Add(NullableSqlParameter.Create("@HolderAddress3", holderAddress3));
			parameterList.Add(NullableSqlParameter.Create("@HolderCity", holderCity));
			parameterList.Add(NullableSqlParameter.Create("@HolderRegion", holderRegion));
			parameterList.Add(NullableSqlParameter.Create("@HolderPostalCode", holderPostalCode));
			parameterList.Add(NullableSqlParameter.Create("@HolderCountryCode", holderCountryCode));
			parameterList.Add(NullableSqlParameter.Create("@HolderPhone", holderPhone));
			parameterList.Add(NullableSqlParameter.Create("@FreightClass", freightClass));
			parameterList.Add(new SqlParameter("@DocumentsOnly", documentsOnly));
			parameterList.Add(NullableSqlParameter.Create("@Reference1", reference1));
			parameterList.Add(NullableSqlParameter.Create("@Reference2", reference2));
			parameterList.Add(NullableSqlParameter.Create("@Reference3", reference3));
			parameterList.Add(NullableSqlParameter.Create("@NMFC", nmfc));
			parameterList.Add(NullableSqlParameter.Create("@ItemsOnPallet", itemsOnPallet));
			parameterList.Add(NullableSqlParameter.Create("@ReceiverEmail", receiverEmail));
			parameterList.Add(NullableSqlParameter.Create("@DryIceWeight", dryIceWeight));
			parameterList.Add(NullableSqlParameter.Create("@Reference4", reference4));
			parameterList.Add(NullableSqlParameter.Create("@Reference5", reference5));
			parameterList.Add(NullableSqlParameter.Create("@Reference6", reference6));
			parameterList.Add(NullableSqlParameter.Create("@PackageNotes", packageNotes));
			parameterList.Add(NullableSqlParameter.Create("@HazardousPackaging", hazardousPackaging));
			parameterList.Add(NullableSqlParameter.Create("@Hold", hold));
			parameterList.Add(NullableSqlParameter.Create("@DeliveryConfirmation", deliveryConfirmation));
			parameterList.Add(NullableSqlParameter.Create("@HazardousPackage", hazardousPackage));
			parameterList.Add(new SqlParameter("@ShipmentID", shipmentID));
			parameterList.Add(NullableSqlParameter.Create("@ExternalPackageTypeIdentifier", externalPackageTypeIdentifier));
			parameterList.Add(NullableSqlParameter.Create("@Cubic", cubic));
			parameterList.Add(NullableSqlParameter.Create("@Linear", linear));
			parameterList.Add(NullableSqlParameter.Create("@PackageUniqueIdentifier", packageUniqueIdentifier));
			// The fullIMpb argument is sent as @FullIntelligentMailPackageBarcode, so the argument
			// name and the procedure parameter name differ.
			parameterList.Add(NullableSqlParameter.Create("@FullIntelligentMailPackageBarcode", fullIMpb));
			parameterList.Add(NullableSqlParameter.Create("@FormattedBarcode", formattedBarcode));
			parameterList.Add(NullableSqlParameter.Create("@CurrencyCodeForPostageAddOnly", currencyCodeForPostageAddOnly));
			parameterList.Add(NullableSqlParameter.Create("@PackageReference2", packageReference2));
			parameterList.Add(NullableSqlParameter.Create("@HazardousPackageUnCode", hazardousPackageUnCode));
			parameterList.Add(NullableSqlParameter.Create("@CODPackageReference", codpackageReference));
			parameterList.Add(NullableSqlParameter.Create("@HazardousPackagingQuantity", hazardousPackagingQuantity));
		    
			// The output parameter receives the new package ID and has to be added to the list
			// before the command runs.
			SqlParameter packageID = new SqlParameter("@PackageID", SqlDbType.Int);
			packageID.Direction = ParameterDirection.Output;

			parameterList.Add(packageID);

			// Unlike the other ExecuteCmd calls in this class, this one passes true as the third
			// argument; there is no catch, so a failed insert throws to the caller.
			ExecuteCmd("AddHandledPackage", parameterList, true);

			// Read only after ExecuteCmd has returned; the cast expects the procedure to have set
			// an Int32 value.
			return (int)packageID.Value;
		}
    }
}
