/*
 * Wraps stored procedures for pickups, carriers, rate groups, printers, payers and package
 * numbers, each returning a scalar, an array or a DataSet. Most lookups first check a MethodCache
 * entry built from the method name plus its arguments, and only on a miss open a connection or
 * call ExecuteAndReturnDataSet. The result is then stored with a short or long sliding expiration.
 * Errors are almost always caught and written to TelrinoLog, so callers see a default value (0,
 * null or an empty string) rather than an exception. GetPackageNumberByType chains
 * GetPackageNumbers and GetPackageNumber.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes.Logger;
using System.Collections.Generic;

namespace Telrino.Data
{
	public partial class Database : DatabaseCore
	{
		/// <summary>
		/// Get the internal carrierID using the package reference
		/// </summary>
		/// <returns>the carrier id, or 0 if not found</returns>
		public int GetCarrierIDByRef(string packageReference)
		{
			// Stays 0 unless the cache or the procedure yields a value, so 0 doubles as the
			// not-found answer.
			var result = 0;
			// The outer try covers the cache calls, and the inner one covers the database work;
			// both only log.
			try
			{
                // The package reference is the only key part, so each distinct reference gets its
                // own cached carrier id.
                var cache = new MethodCache(Cache, CacheKey, "GetCarrierIDByRef", packageReference);
                var returnValue = cache.Get();
                if (returnValue != null)
                {
                    result = (int)returnValue;
                }
                else
                {
                    SqlConnection oConnection = null;

                    try
                    {
                        oConnection = new SqlConnection(ConnectionString);
                        SqlCommand command = new SqlCommand("GetCarrierIDByRef", oConnection);
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@PackageReference", packageReference);
                        oConnection.Open();
                        // ExecuteScalar gives null when the procedure returns no rows; in that
                        // case nothing is cached and the next call for the same reference queries
                        // again.
                        returnValue = command.ExecuteScalar();
                        if (returnValue != null)
                        {
                            result = (int)returnValue;
                            // Only found ids are cached, and with the short expiration, so a
                            // reference that later maps to a carrier is picked up soon.
                            cache.Insert(result, MethodCache.SlidingExpiration.Short);
                        }
                    }
                    catch (Exception ex)
                    {
                        TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        // The connection may still be null if the constructor threw, hence the
                        // check before closing.
                        if (oConnection != null)
                        {
                            oConnection.Close();
                        }
                    }
                }
			}
			catch (Exception ex)
			{ 				
				TelrinoLog.WriteException(ex);
			}
			return result;
		}

		/// <summary>
		/// Get the internal carrierID using the pickup id
		/// </summary>
		/// <returns>the carrier id, or 0 if not found</returns>
		public int GetCarrierIDByPickupID(int pickupID)
		{
			// Uncached, unlike the reference lookup above: every call opens a connection.
			SqlConnection oConnection = null;
			int result = 0;
			try
			{
				oConnection = new SqlConnection(ConnectionString);
				SqlCommand command = new SqlCommand("GetCarrierIDByPickupID", oConnection);
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.AddWithValue("@PickupID", pickupID);

				oConnection.Open();
				// With no matching row ExecuteScalar returns null and the int cast throws; the
				// catch logs it and the method returns 0.
				result = (int)command.ExecuteScalar();
			}
			catch (Exception ex)
			{ 			
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (oConnection != null)
				{
					oConnection.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the specified pickup.
		/// </summary>
		/// <param name="pickupID">The pickup id.</param>
		public DataSet GetPickup(int pickupID, string pickupRequestNumber)
		{
			// Stays null if ExecuteAndReturnDataSet throws, so callers must handle a null DataSet.
			DataSet dsDS = null;

			try 
			{
				SqlParameter[] parms = new SqlParameter[2];
				parms[0] = new SqlParameter("@PickupID", pickupID);
				// Both identifiers are always sent; which one the procedure matches on is decided
				// in the database.
				parms[1] = new SqlParameter("@PickupRequestNumber", pickupRequestNumber);

				dsDS = ExecuteAndReturnDataSet("GetPickup", parms);
			}
			catch (Exception ex)
			{ 				
				TelrinoLog.WriteException(ex);
			}	

			return dsDS;
		}

		/// <summary>
		/// Cancels the specified pickup.
		/// </summary>
		/// <param name="pickupID">The pickup id.</param>
		public bool CancelPickup(int pickupID)
		{
			// Created before the try so the finally block can close it without a null check.
			SqlConnection oConnection = new SqlConnection();
			// Starts true: any completed ExecuteNonQuery counts as success, whatever the row
			// count, and only an exception turns it false.
			bool result = true;

			try
			{
				oConnection.ConnectionString = ConnectionString;
				SqlCommand command = new SqlCommand("CancelPickup", oConnection);
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.AddWithValue("@PickupID", pickupID);

				oConnection.Open();
				command.ExecuteNonQuery();
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
				result = false;
			}
			finally
			{
				oConnection.Close();
			}

			return result;
		}


		#region VOIDS

		public int[] GetCarrierServiceAlternates(int carrierServiceID)
		{
			// Null when the lookup fails or returns no table; an empty array when the table has no
			// rows.
			int[] result = null;
			try
			{
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrierServiceAlternates", carrierServiceID.ToString());
				object returnValue = cache.Get();
				if(returnValue != null)
				{
					// A cache hit hands back the cached array object itself, so callers should not
					// modify it.
					result = (int[]) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@CarrierServiceID",carrierServiceID);
					DataSet ds = ExecuteAndReturnDataSet("GetCarrierServiceAlternates",parms);

					// A DataSet without tables is neither converted nor cached, so such results
					// are fetched again on the next call.
					if(ds!=null&&ds.Tables!=null&&ds.Tables.Count > 0)
					{
						DataTable dt = ds.Tables[0];

						// The column index is resolved once by name, then reused for each row.
						int carrierServiceAlternateIndex = dt.Columns.IndexOf("CarrierServiceAlternateID");
                        
						result = new int[dt.Rows.Count];
						for (int i = 0;i < dt.Rows.Count; ++i)
						{
							// Convert.ToInt32 accepts any numeric column type; e.g. rows 12, 15
							// give the array {12, 15}.
							result[i] = Convert.ToInt32(dt.Rows[i][carrierServiceAlternateIndex]);

						}
						// Cached with the long expiration, including an empty array when there are
						// no alternates.
						cache.Insert(result,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{ 			
				TelrinoLog.WriteException(ex);
			}

			return result;
		}

		public DataSet GetRemotePrinters()
		{
			DataSet ds = null;

			try
			{
				// No key arguments, so one shared entry serves every caller.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRemotePrinters");
				object returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					ds = ExecuteAndReturnDataSet("GetRemotePrinters");

					// A null DataSet is never cached, so a failed load is retried on the next
					// call.
					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetRemotePrintersByOrganization(string organizationUniqueId)
		{
			DataSet ds = null;

			try
			{
				// Keyed by organization id, so each organization has its own cached printer list.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRemotePrintersByOrganization", organizationUniqueId);
				object returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@OrganizationUniqueID", organizationUniqueId);
					ds = ExecuteAndReturnDataSet("GetRemotePrintersByOrganization", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetMessageQueues()
		{
			DataSet ds = null;

			try
			{
				// One shared entry with no argument, cached the same way as the printer list.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetMessageQueues");
				object returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					ds = ExecuteAndReturnDataSet("GetMessageQueues");

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetRateGroupMembers(int rateGroupID, bool useCache)
		{
			DataSet ds = null;

			try
			{
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRateGroupMembers", rateGroupID.ToString());
				// Starts null so that useCache false forces a database read.
				object returnValue = null;

				// When useCache is false the read is skipped but the fresh result is still
				// inserted below, which replaces the cached entry for this rate group.
				if (useCache)
					returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@RateGroupID", rateGroupID);
					ds = ExecuteAndReturnDataSet("GetRateGroupMembers", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetRateGroupMembersByName(int rateGroupID, bool useCache, string rateGroupName)
		{
			DataSet ds = null;

			try
			{
				// The id and name are passed as separate key parts under this method's own name,
				// so each pair gets its own entry.
				StringCollection keys = new StringCollection();
				// The id and name are passed as separate key parts, so each id/name pair has its
				// own cache entry, separate from GetRateGroupMembers.
				keys.Add(rateGroupID.ToString());
				keys.Add(rateGroupName);

				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRateGroupMembersByName", keys);
				object returnValue = null;

				if (useCache)
					returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[2];
					parms[0] = new SqlParameter("@RateGroupID", rateGroupID);
					parms[1] = new SqlParameter("@RateGroupName", rateGroupName);
					ds = ExecuteAndReturnDataSet("GetRateGroupMembersByName", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetRateGroupMembersBySCACs(string scacsList, bool useCache)
		{
			DataSet ds = null;

			try
			{
				// The whole list string is the key, so the same carriers listed in another order
				// or with other spacing make a separate entry.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRateGroupMembersBySCACs", scacsList);
				object returnValue = null;

				if (useCache)
					returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@SCACsList", scacsList);
					// The list is sent as one string; the procedure splits it.
					ds = ExecuteAndReturnDataSet("GetRateGroupMembersBySCACs", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public DataSet GetRateGroupMembersByServiceSCACs(string serviceSCACsList, bool useCache)
		{
			DataSet ds = null;

			try
			{
				// Same caching rules as the SCAC lookup, keyed by the service list string.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetRateGroupMembersByServiceSCACs", serviceSCACsList);
				object returnValue = null;

				if (useCache)
					returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@ServiceSCACsList", serviceSCACsList);
					ds = ExecuteAndReturnDataSet("GetRateGroupMembersByServiceSCACs", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}
	
		public DataSet GetAddressCode(string code , int type)
		{
			DataSet ds = null;
			try
			{
				// Code and type are two key parts, so the same code under different types is
				// cached apart.
				StringCollection keys = new StringCollection();
				keys.Add(code);
				keys.Add(type.ToString());

				MethodCache cache = new MethodCache(Cache, CacheKey, "GetAddressCode", keys);
				object returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[2];
					parms[0] = new SqlParameter("@Code", code);
					parms[1] = new SqlParameter("@TypeID", type);
					ds = ExecuteAndReturnDataSet("GetAddressCode", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}
					
			return ds;
		}
		
		public int VerifyCarrierPackageType(int carrierID, int carrierPackageTypeID)
		{
			// Returns 0 when the lookup fails or gives no value.
			int result = 0;
			try
			{
				StringCollection keys = new StringCollection();
				keys.Add(carrierID.ToString());
				keys.Add(carrierPackageTypeID.ToString());

				MethodCache cache = new MethodCache(Cache, CacheKey, "VerifyCarrierPackageType", keys);
				object returnValue = cache.Get();
				if(returnValue != null)
				{
					result = (int) returnValue;
				}
				else
				{
					SqlConnection oConnection = null;

					try
					{
                        
						oConnection = new SqlConnection(ConnectionString);
						SqlCommand command = new SqlCommand("VerifyCarrierPackageType", oConnection);
						command.CommandType = CommandType.StoredProcedure;

						command.Parameters.AddWithValue("@CarrierID", carrierID);

						// The package type id goes in and comes back through the same parameter,
						// so the procedure can replace it with another value.
						SqlParameter parameter = new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeID);
						// InputOutput is what makes the procedure's value readable after
						// execution.
						parameter.Direction = ParameterDirection.InputOutput;
						command.Parameters.Add(parameter);

						oConnection.Open();
						command.ExecuteNonQuery();

						// Output values are only set after ExecuteNonQuery completes, so this read
						// must follow it.
						returnValue = command.Parameters["@CarrierPackageTypeID"].Value;

						if(returnValue!=null)
						{
							// If the procedure leaves the parameter as DBNull the cast throws, the
							// inner catch logs it and 0 is returned without caching.
							result = (int) returnValue;
							// Keyed by both carrier and package type id, e.g. (4, 7) and (4, 8)
							// are separate entries.
							cache.Insert(result,MethodCache.SlidingExpiration.Long);							
						}
						
					}
					catch(Exception ex) 
					{						
						TelrinoLog.WriteException(ex);
					}
					finally
					{
						if (oConnection != null)
						{
							oConnection.Close();
						}
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}
			return result;
		}

		public DataSet GetCachedPackages(string userName,
											string userIP, 
											string address1, 
											string city,
											string postalCode,
											int consolidatedShipmentID,
											bool masterBoL,
											string masterBoLNumber)
		{
			// Uncached: this lookup runs on every call.
			DataSet dsDS = null;

			try 
			{
				SqlParameter[] parms = new SqlParameter[8];
				parms[0] = new SqlParameter("@UserName", userName);
				// Three parameters are built with NullableSqlParameter.Create, while user name,
				// address, city, postal code and the master BoL flag are always sent as given.
				parms[1] = NullableSqlParameter.Create("@UserIP", userIP);
				parms[2] = new SqlParameter("@Address1", address1);
				parms[3] = new SqlParameter("@City", city);
				parms[4] = new SqlParameter("@PostalCode", postalCode);
				parms[5] = NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID);
				parms[6] = new SqlParameter("@MasterBoL", masterBoL);
				parms[7] = NullableSqlParameter.Create("@MasterBoLNumber", masterBoLNumber);

				dsDS = ExecuteAndReturnDataSet("GetCachedPackages", parms);
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}
			return dsDS;
		}

		public string GetPackageOtherIdentifier(int packageID)
		{
			// Empty string is the answer when nothing is found or the cache returns nothing.
			string label = string.Empty;
            
			// The cache calls sit outside any try, so an exception from them reaches the caller.
			MethodCache cache = new MethodCache(Cache, CacheKey, "GetPackageOtherIdentifier", packageID.ToString());
			object returnValue = cache.Get();
			if(returnValue != null)
			{
				// ToString already yields a string, so the cast changes nothing.
				label = (string) returnValue.ToString();
			}
			else
			{
				SqlConnection oConnection = null;
				try
				{						
					oConnection = new SqlConnection(ConnectionString);
					SqlCommand command = new SqlCommand("GetPackageOtherIdentifier", oConnection);
					command.CommandType = CommandType.StoredProcedure;

					command.Parameters.AddWithValue("@PackageID", packageID);

					oConnection.Open();
                    returnValue = command.ExecuteScalar();
                        
					// A DBNull scalar passes this check and its ToString is an empty string, which
					// is then cached.
					if(returnValue != null)
					{
						label = returnValue.ToString();
						// Short expiration, as with the other per-package lookups.
						cache.Insert(label,MethodCache.SlidingExpiration.Short);
					}
				}
				catch (Exception ex) 
				{
					TelrinoLog.WriteException(ex);
				}
				finally
				{
					if (oConnection != null)
					{
						oConnection.Close();
					}
				}
			}

			return label;
		}

		public void AddPayer(
			int shipmentID,
			int orderID,
			int payerTypeID,
			string accountNumber,
			string organization,
			string address1,
			string address2,
			string address3,
			string city,
			string region,
			string postalCode,
			string countryCode,
			int isPayingFor,
			string taxIdentifier)
		{
			// Built as a list and passed to ExecuteCmd, not as an array like the other calls here.
			List<SqlParameter> parmList = new List<SqlParameter>();
			// Shipment and order ids go through NullableSqlParameter.Create, whereas payer type
			// and isPayingFor are always sent as plain values.
			parmList.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
			parmList.Add(NullableSqlParameter.Create("@OrderID", orderID));
			parmList.Add(new SqlParameter("@PayerTypeID", payerTypeID));
			parmList.Add(NullableSqlParameter.Create("@AccountNumber", accountNumber));
			parmList.Add(NullableSqlParameter.Create("@Organization", organization));
			parmList.Add(NullableSqlParameter.Create("@Address1", address1));
			parmList.Add(NullableSqlParameter.Create("@Address2", address2));
			parmList.Add(NullableSqlParameter.Create("@Address3", address3));
			parmList.Add(NullableSqlParameter.Create("@City", city));
			parmList.Add(NullableSqlParameter.Create("@Region", region));
			parmList.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
			parmList.Add(NullableSqlParameter.Create("@CountryCode", countryCode));
			parmList.Add(new SqlParameter("@IsPayingFor", isPayingFor));
			parmList.Add(NullableSqlParameter.Create("@TaxIdentifier", taxIdentifier));
			// No try or catch here, so how failures surface depends on ExecuteCmd.
			ExecuteCmd("AddPayer", parmList, false);
		}

        public DataSet GetCarrierFunctionGroups(int carrierFunctionID)
        {
            DataSet ds = null;
            try
            {
                // Keyed by carrier function id and cached long, like the other DataSet lookups.
                MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrierFunctionGroups", carrierFunctionID.ToString());
                object returnValue = cache.Get();
                if (returnValue != null)
                {
                    ds = (DataSet)returnValue;
                }
                else
                {
                    SqlParameter[] parms = new SqlParameter[1];
                    parms[0] = new SqlParameter("@CarrierFunctionID", carrierFunctionID);
                    ds = ExecuteAndReturnDataSet("GetCarrierFunctionGroups", parms);
                    if (ds != null)
                    {
                        cache.Insert(ds, MethodCache.SlidingExpiration.Long);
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
		/// Gets the configured package numbers.
		/// </summary>
		public DataSet GetPackageNumbers()
		{
			DataSet ds = null;

			try
			{
				// One shared entry; GetPackageNumberByType reads through this cache.
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetPackageNumbers");
				object returnValue = cache.Get();

				if (returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					ds = ExecuteAndReturnDataSet("GetPackageNumbers");

					if (ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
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
		/// Gets the package number corres to the type parameter.
		/// </summary>
		/// <param name="packageNumberType">Type of the package number.</param>
		/// <returns>returns an empty string if not found</returns>
		public string GetPackageNumberByType(int packageNumberType)
		{
			// Served from the cache when possible, so only the final GetPackageNumber call hits
			// the database.
			DataSet ds  = GetPackageNumbers();
			
			if (ds != null)
			{
				// Filters the first table with a DataTable.Select expression, e.g. type 3 gives
				// "PackageNumberTypeID=3".
				DataRow [] drs =ds.Tables[0].Select("PackageNumberTypeID=" + packageNumberType.ToString());

				if (drs != null && drs.Length > 0)
				{
					// Only the first matching row is used, even if several share the type.
					DataRowReader r=new DataRowReader(drs[0]);
					// The row's ID column feeds GetPackageNumber, which reads the current number
					// uncached.
					return GetPackageNumber(r.GetInt("ID"));
				}

			}
			// Reached when the DataSet is null or no row matches the type.
			return string.Empty;
		}
		
		/// <summary>
		/// Gets the package number given packageNumberID.
		/// </summary>
		/// <param name="packageNumberID">The package number ID.</param>
		public string GetPackageNumber(int packageNumberID)
		{
			// Stays empty if the call fails, since the catch leaves it untouched.
			string packageNumber = string.Empty;
			SqlConnection oConnection = null;

			try
			{
				oConnection = new SqlConnection(ConnectionString);
				SqlCommand command = new SqlCommand("GetPackageNumber", oConnection);
				command.CommandType = CommandType.StoredProcedure;
				command.Parameters.AddWithValue("@PackageNumberID", packageNumberID);
				oConnection.Open();
				// A null scalar (no row) throws here and is logged, leaving the empty string. A
				// DBNull becomes an empty string through ToString.
				packageNumber = command.ExecuteScalar().ToString();
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (oConnection != null)
				{
					oConnection.Close();
				}
			}
			return packageNumber;
		}
		
		/// <summary>
		/// Get the packages that need to be re-printed.
		/// </summary>
		/// <returns>dataSet with packages</returns>
		public DataSet GetPackagesToRePrint()
		{
			// No cache and no catch in this method, unlike its neighbours.
			return ExecuteAndReturnDataSet("GetPackagesToRePrint");
		}

		public DataSet GetThirdParty(int thirdPartyID, bool useCache)
		{
			DataSet ds = null;

			try
			{
				MethodCache cache = new MethodCache(Cache, CacheKey, "GetThirdParty", thirdPartyID.ToString());
				// Same pattern as the rate group lookups: useCache false skips the read but still
				// refreshes the entry.
				object returnValue = null;

				if (useCache)
					returnValue = cache.Get();

				if(returnValue != null)
				{
					ds = (DataSet) returnValue;
				}
				else
				{
					SqlParameter[] parms = new SqlParameter[1];
					parms[0] = new SqlParameter("@ThirdPartyID", thirdPartyID);
					ds = ExecuteAndReturnDataSet("GetThirdParty", parms);

					if(ds != null)
					{
						cache.Insert(ds,MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}

			return ds;
		}

		public int GetCarrierServiceIDByPackageID(int packageID, bool includeArchivedData = false)
		{
			int result = 0;
			try
			{
				// The archived flag is a key part, as "True" or "False", so archived and
				// non-archived results are cached apart.
				StringCollection keys = new StringCollection();
				keys.Add(packageID.ToString());
				keys.Add(includeArchivedData.ToString());

				MethodCache cache = new MethodCache(Cache, CacheKey, "GetCarrierServiceIDByPackageID", keys);
				object returnValue = cache.Get();
				if(returnValue != null)
				{
					// Parses the cached value's text rather than casting, so the hit gives an int
					// from whatever object the cache returned.
					result = Int32.Parse(returnValue.ToString());
				}
				else
				{
					SqlConnection oConnection = null;

					try
					{
						oConnection = new SqlConnection(ConnectionString);
						SqlCommand command = new SqlCommand("GetCarrierServiceIDByPackageID", oConnection);
						command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@PackageID", packageID);
                        // Sent explicitly so the default false is passed as a real value, not left
                        // to the procedure.
                        command.Parameters.AddWithValue("@IncludeArchivedData", includeArchivedData);
                        
						oConnection.Open();
						returnValue = command.ExecuteScalar();

						if(returnValue != null)
						{
							// A DBNull result fails this cast, is logged, and leaves 0 without
							// caching.
							result = (int) returnValue;
							cache.Insert(result, MethodCache.SlidingExpiration.Short);							
						}
						
					}
					catch(Exception ex) 
					{
						TelrinoLog.WriteException(ex);
					}
					finally
					{
						if (oConnection != null)
						{
							oConnection.Close();
						}
					}
				}
			}
			catch (Exception ex) 
			{
				TelrinoLog.WriteException(ex);
			}
			return result;
		}

		#endregion VOIDS
	}
}
