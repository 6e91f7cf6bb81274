/*
 * Wraps stored procedure calls for orders, pick lists, shipments, packages, products and lookup
 * lists. Each method builds SqlParameters from its arguments and then either runs the procedure on
 * its own SqlConnection or passes it to the inherited ExecuteAndReturnDataSet or ExecuteCmd
 * helpers. Many lookups use the same cache-aside pattern. A MethodCache is built from the
 * instance's Cache and CacheKey, the method name and the argument values as tokens. A hit is cast
 * back to the stored type; a miss queries the database and inserts a non-null result with a Short
 * or Long sliding expiration. Most methods log exceptions through TelrinoLog and return a default,
 * but the List methods, GetPendingItemUsers and AddPackageHistoryTrackFailed have no catch and let
 * exceptions reach the caller.
 */
namespace Telrino.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using System.Collections.Specialized;
	using Telrino.Classes.Logger;

	/// <summary>
	/// Order service database object, derived from DatabaseCore, which wraps the stored procedure calls
	/// used by the order service library.
	/// </summary>
	public partial class Database : DatabaseCore
	{
		#region Methods
		/// <summary>
		/// Determine the PackItemType based on the product information and the packItemTypeID
		/// </summary>
		/// <param name="packItemTypeID"></param>
		/// <param name="carrierID"></param>
		public Int32 GetCarrierPackItemType(
			int packItemTypeID,
			int carrierID)
		{
			// mappingID stays 0 whenever no value is obtained: a cache miss whose scalar is null,
			// or an exception in either try block. Callers therefore receive 0 rather than an
			// error.
			int mappingID = 0;
			try
			{
				// Both arguments become key tokens, packItemTypeID first and carrierID second, so
				// each pair gets its own tokens. For example, 5 and 12 give "5" and "12".
				StringCollection cachKeyTokens = new StringCollection();
				cachKeyTokens.Add(packItemTypeID.ToString());
				cachKeyTokens.Add(carrierID.ToString());
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetCarrierPackItemType",
					cachKeyTokens);

				// A hit is the boxed int stored by the Insert below, so the direct unboxing cast
				// matches the stored type.
				object result = methodCache.Get();
				if (result != null)
				{
					mappingID = (int)result;
				}
				else
				{
					// The connection is declared outside the inner try so that the finally block
					// can close it even when Open or ExecuteScalar throws.
					SqlConnection sqlConnection = null;

					try
					{
						sqlConnection = new SqlConnection(ConnectionString);
						SqlCommand sqlCmd = new SqlCommand("GetCarrierPackItemType", sqlConnection);
						sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
						sqlCmd.Parameters.AddWithValue("@PackItemTypeID", packItemTypeID);
						sqlCmd.Parameters.AddWithValue("@CarrierID", carrierID);
						sqlConnection.Open();
						// ExecuteScalar reads the first column of the first row and gives null
						// when the procedure returns no rows. That null leaves mappingID at 0 and
						// caches nothing, so the next call with the same pair queries again.
						result = sqlCmd.ExecuteScalar();
						if (result != null)
						{
							// A database NULL arrives as DBNull.Value rather than null, and
							// Convert.ToInt32 throws InvalidCastException on it. The inner catch
							// logs that exception, and 0 is returned without being cached.
							mappingID = System.Convert.ToInt32(result);
							// The mapping is cached with the Long sliding expiration, as
							// GetCarrierPackageType does, while most other lookups here use Short.
							methodCache.Insert(mappingID, MethodCache.SlidingExpiration.Long);
						}
					}
					catch (Exception ex)
					{
						TelrinoLog.WriteException(ex);
					}
					finally
					{ 
						if (sqlConnection != null)
						{
							sqlConnection.Close();
						}
					}
				}
			}
			catch (Exception ex1)
			{
				// This catch covers failures outside the database call, such as building the
				// MethodCache or reading from it. The inner catch handles errors from the
				// connection and the query.
				TelrinoLog.WriteException(ex1);
			}
			return mappingID;
		}

		/// <summary>
		/// GetOrder
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="orderNumber"></param>
		/// <param name="releaseNumber"></param>
		public DataSet GetOrder(int orderID, string orderNumber, string releaseNumber)
		{
			// No cache is used, so every call runs the procedure. Any exception is logged and null
			// is returned instead of a DataSet.
			try
			{
				//build the parameters
				List<SqlParameter> parameters = new List<SqlParameter>();
				// All three values are wrapped by NullableSqlParameter.Create and sent together as
				// a List to the List overload of ExecuteAndReturnDataSet.
				parameters.Add(NullableSqlParameter.Create("@OrderID", orderID));
				parameters.Add(NullableSqlParameter.Create("@OrderNumber", orderNumber));
				parameters.Add(NullableSqlParameter.Create("@ReleaseNumber", releaseNumber));

				DataSet dataSet = this.ExecuteAndReturnDataSet("GetOrder", parameters);

				return dataSet;
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			return null;
		}

		/// <summary>
		/// GetOrderAddress
		/// </summary>
		/// <param name="orderAddressID"></param>
		/// <returns></returns>
		public DataSet GetOrderAddress(int orderAddressID)
		{
			// dataSet starts as null, and that null is what the method returns when anything in
			// the try block fails.
			DataSet dataSet = null;
			try
			{
				// The key has a single token, orderAddressID as text, so address 17 is cached
				// under "17" for the method name "GetOrderAddress".
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetOrderAddress",
					orderAddressID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					// A hit returns the stored DataSet without touching the database for as long
					// as the Short sliding expiration keeps the entry alive.
					dataSet = (DataSet)result;
				}
				else
				{
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@OrderAddressID", orderAddressID);
					dataSet = this.ExecuteAndReturnDataSet("GetOrderAddress", inputParams);
					// Only a non-null DataSet is cached. A null result is not stored, so the next
					// call for the same ID queries again.
					if (dataSet != null)
					{
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// GetOrderPickLists
		/// </summary>
		/// <param name="orderID"></param>
		/// <returns></returns>
		public Int32[] GetOrderPickLists(int orderID)
		{
			// The result is null when the query fails or returns no table, and an empty array when
			// the first table has no rows. Callers need to handle both cases.
			Int32[] pickListIDs = null;
			try
			{
				SqlParameter[] inputParams = new SqlParameter[1];
				inputParams[0] = new SqlParameter("@OrderID", orderID);
				DataSet dataSet = this.ExecuteAndReturnDataSet("GetOrderPickLists", inputParams);
				// Only the first table is read; any further tables in the DataSet are ignored.
				if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
				{
					ArrayList tempPickItemIDs = new ArrayList();
					foreach (DataRow row in dataSet.Tables[0].Rows)
					{
						Telrino.Data.DataRowReader drr = new DataRowReader(row);
						// Each row adds its PickListID column, read through DataRowReader.GetInt,
						// so the array keeps the row order of the first table.
						tempPickItemIDs.Add(drr.GetInt("PickListID"));
					}
					// ToArray(typeof(int)) copies the boxed values into an Int32 array, which is
					// what makes the int[] cast valid. An element that is not an int would make
					// the copy throw; the catch would log it and leave the result null.
					pickListIDs = (int[]) tempPickItemIDs.ToArray(typeof(int));
				}			
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			return pickListIDs;
		}

		/// <summary>
		/// GetPayer
		/// </summary>
		/// <param name="payerID"></param>
		/// <returns></returns>
		public DataSet GetPayer(int payerID)
		{
			// Same cache-aside pattern as GetOrderAddress, keyed on payerID as text. A non-null
			// result from the GetPayer procedure is cached with Short expiration.
			DataSet dataSet = null;
			try
			{
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetPayer",
					payerID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@PayerID", payerID);
					dataSet = this.ExecuteAndReturnDataSet("GetPayer", inputParams);
					if (dataSet != null)
					{
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// GetPickList
		/// </summary>
		/// <param name="pickListID"></param>
		/// <returns></returns>
		public DataSet GetPickList(int pickListID)
		{
			// Keyed on pickListID as text. A hit skips the query, and a miss caches a non-null
			// DataSet from GetPickList with Short expiration.
			DataSet dataSet = null;
			try
			{
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetPickList",
					pickListID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@PickListID", pickListID);
					dataSet = this.ExecuteAndReturnDataSet("GetPickList", inputParams);
					if (dataSet != null)
					{
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// GetOrderPickListPackItems
		/// </summary>
		/// <param name="orderID"></param>
		/// <param name="pickListID"></param>
		/// <returns></returns>
		public Int32[] GetOrderPickListPackItems(int orderID, int pickListID)
		{
			// Not cached. The result is null on failure or when no table comes back; otherwise the
			// array holds one PackItemID per row of the first table, in row order.
			Int32[] packItemIDs = null;
			try
			{
				SqlParameter[] inputParams = new SqlParameter[2];
				// orderID is built with NullableSqlParameter.Create, while pickListID is sent as a
				// plain SqlParameter.
				inputParams[0] = NullableSqlParameter.Create("@OrderID", orderID);
				inputParams[1] = new SqlParameter("@PickListID", pickListID);
				DataSet dataSet = this.ExecuteAndReturnDataSet("GetOrderPickListPackItems", inputParams);
				if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
				{
					ArrayList tempPickItemIDs = new ArrayList();
					foreach (DataRow row in dataSet.Tables[0].Rows)
					{
						Telrino.Data.DataRowReader drr = new DataRowReader(row);
						tempPickItemIDs.Add(drr.GetInt("PackItemID"));
					}
					packItemIDs = (int[]) tempPickItemIDs.ToArray(typeof(int));
				}			
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			return packItemIDs;
		}

		/// <summary>
		/// GetShipmentOrders
		/// </summary>
		/// <param name="shipmentID"></param>
		public Int32[] GetShipmentOrders(int shipmentID)
		{
			// Unlike GetOrderPickLists and GetOrderPickListPackItems, this array lookup is cached,
			// keyed on shipmentID as text.
			Int32[] orderIDs = null;
			try
			{
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetShipmentOrders",
					shipmentID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					// A hit is the Int32[] inserted below and is returned as is.
					orderIDs = (Int32[])result;
				}
				else
				{
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@ShipmentID", shipmentID);
					DataSet dataSet = this.ExecuteAndReturnDataSet("GetShipmentOrders", inputParams);
					// Nothing is cached when the DataSet is null or has no tables, so those cases
					// query again on every call. An empty first table gives an empty, non-null
					// array, which is cached like any other result.
					if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
					{
						ArrayList list = new ArrayList();
						foreach (DataRow row in dataSet.Tables[0].Rows)
						{
							Telrino.Data.DataRowReader drr = new DataRowReader(row);
							list.Add(drr.GetInt("OrderID"));
						}
						orderIDs = (Int32[]) list.ToArray(typeof(int));
						// The array is cached with Short expiration only after it is fully built,
						// so a failure inside the loop leaves no cache entry.
						methodCache.Insert(orderIDs, MethodCache.SlidingExpiration.Short);
					}			
				}
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			return orderIDs;
		}

		/// <summary>
		/// GetShipDateByPackageID
		/// </summary>
		/// <param name="packageID"></param>
		/// <param name="includeArchivedData"></param>
		/// <returns></returns>
		public DateTime GetShipDateByPackageID(int packageID, bool includeArchivedData = false)
		{
			// dt starts at DateTime.Now. A missing row, a failure or a cache error therefore all
			// return the current time, which callers cannot tell apart from a real ship date.
			DateTime dt = DateTime.Now;
			try
			{
				// includeArchivedData is part of the key, so package 42 gets two entries, with
				// tokens "42","False" and "42","True", and the two modes never share a cached
				// date.
				StringCollection cachKeyTokens = new StringCollection();
				cachKeyTokens.Add(packageID.ToString());
				cachKeyTokens.Add(includeArchivedData.ToString());
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetShipDateByPackageID",
					cachKeyTokens);

				object result = methodCache.Get();
				if (result != null)
				{
					dt = (DateTime)result;
				}
				else
				{
					SqlConnection sqlConnection = null;
					try
					{
						sqlConnection = new SqlConnection(ConnectionString);
						SqlCommand sqlCmd = new SqlCommand("GetShipDateByPackageID", sqlConnection);
						sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
						sqlCmd.Parameters.AddWithValue("@PackageID", packageID);
						sqlCmd.Parameters.AddWithValue("@IncludeArchivedData", includeArchivedData);
						sqlConnection.Open();
						// A null from ExecuteScalar (no rows) keeps DateTime.Now and caches
						// nothing. A DBNull value makes Convert.ToDateTime throw into the catch,
						// with the same outcome.
						result = sqlCmd.ExecuteScalar();
						if (result != null)
						{
							dt = System.Convert.ToDateTime(result);
							// The date is cached with Short expiration, unlike the Long expiration
							// used in GetCarrierPackItemType.
							methodCache.Insert(dt, MethodCache.SlidingExpiration.Short);
						}
					}
					catch (Exception ex)
					{
						TelrinoLog.WriteException(ex);
					}
					finally
					{ 
						if (sqlConnection != null)
						{
							sqlConnection.Close();
						}
					}
				}
			}
			catch (Exception ex1)
			{
				TelrinoLog.WriteException(ex1);
			}
			return dt;
		}

		/// <summary>
		/// GetPackagesToVoidByReference
		/// </summary>
		/// <param name="shipperReference"></param>
		/// <param name="reference1"></param>
		/// <param name="reference2"></param>
		/// <param name="reference3"></param>
		/// <param name="reference4"></param>
		/// <param name="reference5"></param>
		/// <param name="reference6"></param>
		/// <returns></returns>
		public DataSet GetPackagesToVoidByReference(
			string shipperReference,
			string reference1,
			string reference2,
			string reference3,
			string reference4,
			string reference5,
			string reference6
			)
		{
			// Not cached. Each call runs the procedure with the shipper reference and six
			// references, all wrapped by NullableSqlParameter.Create, and returns null if anything
			// throws.
			DataSet dataSet = null;
			try
			{
				// The array length must equal the number of assignments below. Adding a parameter
				// without enlarging it throws IndexOutOfRangeException, which the catch would log
				// and turn into a null result.
				SqlParameter[] inputParams = new SqlParameter[7];
				inputParams[0] = NullableSqlParameter.Create("@ShipperReference", shipperReference);
				inputParams[1] = NullableSqlParameter.Create("@Reference1", reference1);
				inputParams[2] = NullableSqlParameter.Create("@Reference2", reference2);
				inputParams[3] = NullableSqlParameter.Create("@Reference3", reference3);
				inputParams[4] = NullableSqlParameter.Create("@Reference4", reference4);
				inputParams[5] = NullableSqlParameter.Create("@Reference5", reference5);
				inputParams[6] = NullableSqlParameter.Create("@Reference6", reference6);
				dataSet = this.ExecuteAndReturnDataSet("GetPackagesToVoidByReference", inputParams);
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}

			return dataSet;
		}

		/// <summary>
		/// AddOrderShipment
		/// </summary>
		/// <param name="shipmentID"></param>
		/// <param name="orderID"></param>
		/// <param name="orderNumber"></param>
		/// <param name="releaseNumber"></param>
		/// <param name="orderReference1"></param>
		/// <param name="orderReference2"></param>
		/// <param name="orderReference3"></param>
		/// <param name="salesOrderNumber"></param>
		/// <param name="purchaseOrderNumber"></param>
		/// <param name="orderDate"></param>
		/// <param name="shippingNotes"></param>
		/// <param name="customCarrierCode"></param>
		public void AddOrderShipment(
			int shipmentID,
			int orderID,
			string orderNumber,
			string releaseNumber,
			string orderReference1,
			string orderReference2,
			string orderReference3,
			string salesOrderNumber,
			string purchaseOrderNumber,
			DateTime orderDate,
			string shippingNotes,
			string customCarrierCode)
		{
			// Runs the procedure through ExecuteNonQuery. Exceptions are logged and swallowed, so
			// the method returns normally whether or not the procedure succeeded.
			SqlConnection sqlConnection = null;

			try
			{
				sqlConnection = new SqlConnection(ConnectionString);
				SqlCommand sqlCmd = new SqlCommand("AddOrderShipment", sqlConnection);
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.Parameters.AddWithValue("@ShipmentID", shipmentID);
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@OrderID", orderID));
				// orderNumber is added with AddWithValue, while the other string values go through
				// NullableSqlParameter.Create.
				sqlCmd.Parameters.AddWithValue("@OrderNumber", orderNumber);
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@ReleaseNumber", releaseNumber));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference1", orderReference1));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference2", orderReference2));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@OrderReference3", orderReference3));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@SalesOrderNumber", salesOrderNumber));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@PurchaseOrderNumber", purchaseOrderNumber));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@OrderDate", orderDate, true));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@ShippingNotes", shippingNotes));
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@CustomCarrierCode", customCarrierCode));

				// The connection is opened only after every parameter is added, so it is held just
				// for the ExecuteNonQuery call and then closed in finally.
				sqlConnection.Open();
				sqlCmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (sqlConnection != null)
				{
					sqlConnection.Close();
				}
			}
		}

		/// <summary>
		/// ListCodeTranslations
		/// </summary>
		/// <returns></returns>
		public DataSet ListCodeTranslations()
		{
			// No try/catch and no cache. Each call queries the database, and any exception from
			// ExecuteAndReturnDataSet reaches the caller.
			return this.ExecuteAndReturnDataSet("ListCodeTranslations");
		}

		/// <summary>
		/// List EOD Accounts
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public DataSet ListEndOfDayAccounts(string userName)
		{
			// userName is the only filter. Like the other List methods, this one has no catch, so
			// errors propagate instead of being logged.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@UserName", userName);
			return this.ExecuteAndReturnDataSet("ListEndOfDayAccounts", inputParams);
		}

		/// <summary>
		/// List Accounts
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public DataSet ListAccounts(string userName)
		{
			// Same shape as ListEndOfDayAccounts: one @UserName parameter, no cache and no catch.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@UserName", userName);
			return this.ExecuteAndReturnDataSet("ListAccounts", inputParams);
		}

		/// <summary>
		/// List Shipping Keys
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public DataSet ListShippingKeys(string userName)
		{
			// One @UserName parameter, no cache; exceptions reach the caller.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@UserName", userName);
			return this.ExecuteAndReturnDataSet("ListShippingKeys", inputParams);
		}

		/// <summary>
		/// Lists the OutputType for the current user
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public DataSet ListOutputTypes(string userName)
		{
			// Uncached lookup filtered by @UserName; exceptions are not caught here.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@UserName", userName);
			return this.ExecuteAndReturnDataSet("ListOutputTypes", inputParams);
		}

		/// <summary>
		/// ListScales
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public DataSet ListScales(string userName)
		{
			// Uncached lookup filtered by @UserName; exceptions are not caught here.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@UserName", userName);
			return this.ExecuteAndReturnDataSet("ListScales", inputParams);
		}

		/// <summary>
		/// ListCarriers
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public DataSet ListCarriers(string userName, string language)
		{
			// Both userName and language are sent as plain SqlParameters, so the result is queried
			// fresh for each user and language pair.
			SqlParameter[] inputParams = new SqlParameter[2];
			inputParams[0] = new SqlParameter("@UserName", userName);
			inputParams[1] = new SqlParameter("@Language", language);
			return this.ExecuteAndReturnDataSet("ListCarriers", inputParams);
		}

		/// <summary>
		/// ListServices
		/// </summary>
		/// <param name="carrierID"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public DataSet ListServices(int carrierID, string language)
		{
			// Both carrierID and language are plain parameters; the result is not cached, and
			// exceptions reach the caller.
			SqlParameter[] inputParams = new SqlParameter[2];
			inputParams[0] = new SqlParameter("@CarrierID", carrierID);
			inputParams[1] = new SqlParameter("@Language", language);
			return this.ExecuteAndReturnDataSet("ListServices", inputParams);
		}

		/// <summary>
		/// ListPackageTypes
		/// </summary>
		/// <param name="carrierID"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public DataSet ListPackageTypes(int carrierID, string language)
		{
			// Same parameters as ListServices, @CarrierID and @Language, sent to the
			// ListPackageTypes procedure; no cache and no catch.
			SqlParameter[] inputParams = new SqlParameter[2];
			inputParams[0] = new SqlParameter("@CarrierID", carrierID);
			inputParams[1] = new SqlParameter("@Language", language);
			return this.ExecuteAndReturnDataSet("ListPackageTypes", inputParams);
		}

		/// <summary>
		/// ListCarrierSupportedOutputs
		/// </summary>
		/// <param name="carrierID"></param>
		/// <returns></returns>
		public DataSet ListCarrierSupportedOutputs(int carrierID)
		{
			// carrierID is the only parameter; no cache and no catch.
			SqlParameter[] inputParams = new SqlParameter[1];
			inputParams[0] = new SqlParameter("@CarrierID", carrierID);
			return this.ExecuteAndReturnDataSet("ListCarrierSupportedOutputs", inputParams);
		}

		/// <summary>
		/// GetPackageHistory
		/// </summary>
		/// <param name="packageID"></param>
		/// <param name="includeArchivedData"></param>
		/// <returns></returns>
		public DataSet GetPackageHistory(int packageID, bool includeArchivedData = false)
		{
			// Not cached. includeArchivedData is false unless the caller passes true, and it is
			// sent as @IncludeArchivedData. A failure is logged and null is returned.
			DataSet dataSet = null;

			try
			{
				SqlParameter[] inputParams = new SqlParameter[2];
				inputParams[0] = new SqlParameter("@PackageID", packageID);
				inputParams[1] = new SqlParameter("@IncludeArchivedData", includeArchivedData);
				dataSet = this.ExecuteAndReturnDataSet("GetPackageHistory", inputParams);
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
		
			return dataSet;
		}

		/// <summary>
		/// AddPackageHistoryTrackFailed
		/// </summary>
		/// <param name="packageID"></param>
		/// <param name="userName"></param>
		public void AddPackageHistoryTrackFailed(
			int packageID,
			string userName)
		{
			// GetSetting receives "3" as its default argument. If the value it returns cannot be
			// converted, Convert.ToInt32 throws before any database call, and with no catch here
			// the exception reaches the caller.
			int batchTrackingFailureLimit = Convert.ToInt32(this.GetSetting(Telrino.Data.SettingType.BatchTrackingFailureLimit, "3"));
			// treat 0 or negative as 'Infinite retries'
			if (batchTrackingFailureLimit <= 0)
			{
				// A setting of "0" or "-5" becomes 2147483647, so the retry limit is never reached
				// in practice, while "3" stays 3.
				batchTrackingFailureLimit = Int32.MaxValue;
			}

			List<SqlParameter> parameters = new List<SqlParameter>();
			parameters.Add(new SqlParameter("@PackageID", packageID));
			parameters.Add(new SqlParameter("@UserName", userName));
			parameters.Add(new SqlParameter("@DoNotBatchTrackRetryLimit", batchTrackingFailureLimit));

			// No catch surrounds ExecuteCmd, so any exception it raises is not logged here and
			// goes to the caller.
			this.ExecuteCmd("AddPackageHistoryTrackFailed", parameters);
		}

		/// <summary>
		/// GetPendingItemUsers
		/// </summary>
		/// <returns></returns>
		public DataSet GetPendingItemUsers()
		{
			// Takes no parameters, uses no cache and has no catch.
			return this.ExecuteAndReturnDataSet("GetPendingItemUsers");
		}

		/// <summary>
		/// Set the shipment ASN sent indicator.
		/// </summary>
		/// <param name="shipmentID"></param>
		/// <param name="requiresASN"></param>
		public void SetShipmentASNSent(int shipmentID, bool requiresASN)
		{
			// The requiresASN argument is what gets sent as @ASNSent. Exceptions are logged and
			// swallowed, and with no return value the caller gets no signal of failure.
			SqlConnection sqlConnection = null;

			try
			{
				sqlConnection = new SqlConnection(ConnectionString);
				SqlCommand sqlCmd = new SqlCommand("SetShipmentASNSent", sqlConnection);
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.Parameters.AddWithValue("@ShipmentID", shipmentID);
				sqlCmd.Parameters.AddWithValue("@ASNSent", requiresASN);

				sqlConnection.Open();
				sqlCmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (sqlConnection != null)
				{
					sqlConnection.Close();
				}
			}

		}

		/// <summary>
		/// Get Routes
		/// </summary>
		/// <param name="daysOfWeekID"></param>
		/// <param name="shipTime"></param>
		/// <param name="parameter1"></param>
		/// <param name="parameter2"></param>
		/// <param name="parameter3"></param>
		/// <param name="weight"></param>
		/// <param name="packageCount"></param>
		/// <param name="declaredValue"></param>
		/// <param name="customerIdentifier"></param>
		/// <param name="originLocationID"></param>
		/// <param name="destination"></param>
		/// <returns></returns>
		public DataSet GetRoutes(
			int daysOfWeekID,
			int shipTime,
			string parameter1,
			string parameter2,
			string parameter3,
			double weight,
			int packageCount,
			double declaredValue,
			string customerIdentifier,
			int originLocationID,
			string destination)
		{
			// Not cached. daysOfWeekID, shipTime, weight, packageCount and declaredValue are plain
			// SqlParameters. The three parameters, customerIdentifier, originLocationID and
			// destination go through NullableSqlParameter.Create.
			DataSet dataSet = null;

			try
			{ 
				// The array size must match the eleven assignments below. An extra assignment
				// without enlarging it throws IndexOutOfRangeException, which the catch logs
				// before the method returns null.
				SqlParameter[] inputParams = new SqlParameter[11];
				inputParams[0] = new SqlParameter("@DaysOfWeekID", daysOfWeekID);
				inputParams[1] = new SqlParameter("@ShipTime", shipTime);
				inputParams[2] = NullableSqlParameter.Create("@Parameter1", parameter1);
				inputParams[3] = NullableSqlParameter.Create("@Parameter2", parameter2);
				inputParams[4] = NullableSqlParameter.Create("@Parameter3", parameter3);
				inputParams[5] = new SqlParameter("@Weight", weight);
				inputParams[6] = new SqlParameter("@PackageCount", packageCount);
				inputParams[7] = new SqlParameter("@DeclaredValue", declaredValue);
				inputParams[8] = NullableSqlParameter.Create("@CustomerIdentifier", customerIdentifier);
				inputParams[9] = NullableSqlParameter.Create("@OriginLocationID", originLocationID);
				inputParams[10] = NullableSqlParameter.Create("@Destination", destination);
				dataSet = this.ExecuteAndReturnDataSet("GetRoutes", inputParams);
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}

			return dataSet;
		}

		/// <summary>
		/// GetCustomers
		/// </summary>
		/// <param name="customerReference"></param>
		/// <param name="city"></param>
		/// <param name="region"></param>
		/// <param name="postalCode"></param>
		/// <returns></returns>
		public DataSet GetCustomers(string customerReference, string city, string region, string postalCode)
		{
			// A failure anywhere leaves dataSet null, and that null is returned.
			DataSet dataSet = null;

			try
			{ 
				// All four strings become key tokens, and StringCollection accepts null, so a call
				// with only a postal code still produces four tokens, three of them null.
				StringCollection cachKeyTokens = new StringCollection();
				cachKeyTokens.Add(customerReference);
				cachKeyTokens.Add(city);
				cachKeyTokens.Add(region);
				cachKeyTokens.Add(postalCode);
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetCustomers",
					cachKeyTokens);

				// A hit returns the cached DataSet for that exact combination of the four filters.
				// Any differing filter is a separate entry.
				object result = methodCache.Get();
				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{ 
					SqlParameter[] inputParams = new SqlParameter[4];
					inputParams[0] = NullableSqlParameter.Create("@CustomerReference", customerReference);
					inputParams[1] = NullableSqlParameter.Create("@City", city);
					inputParams[2] = NullableSqlParameter.Create("@Region", region);
					inputParams[3] = NullableSqlParameter.Create("@PostalCode", postalCode);
					dataSet = this.ExecuteAndReturnDataSet("GetCustomers", inputParams);
					if (dataSet != null)
					{
						// Only a non-null result is cached, with Short expiration.
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// Void Shipment By PackageID
		/// </summary>
		/// <param name="packageID"></param>
		/// <param name="userName"></param>
		public void VoidShipmentByPackageID(int packageID, string userName)
		{
			// Exceptions are logged and swallowed, and the method returns void, so a failed void
			// operation is visible only in the log.
			SqlConnection sqlConnection = null;

			try
			{
				sqlConnection = new SqlConnection(ConnectionString);
				SqlCommand sqlCmd = new SqlCommand("VoidShipmentByPackageID", sqlConnection);
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.Parameters.AddWithValue("@PackageID", packageID);
				sqlCmd.Parameters.AddWithValue("@UserName", userName);

				sqlConnection.Open();
				sqlCmd.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (sqlConnection != null)
				{
					sqlConnection.Close();
				}
			}
		}

		/// <summary>
		/// GetProduct
		/// </summary>
		/// <param name="productID"></param>
		/// <param name="productNumber"></param>
		/// <param name="productReference1"></param>
		/// <param name="productReference2"></param>
		/// <param name="productReference3"></param>
		/// <param name="productReference4"></param>
		/// <param name="useCache"></param>
		/// <returns></returns>
		public DataSet GetProduct(
			int productID,
			string productNumber,
			string productReference1,
			string productReference2,
			string productReference3,
			string productReference4,
			bool useCache)
		{
			DataSet dataSet = null;
			try
			{
				// productID and all five strings are key tokens, so the same product looked up by
				// ID or by number is cached as two separate entries.
				StringCollection cachKeyTokens = new StringCollection();
				cachKeyTokens.Add(productID.ToString());
				cachKeyTokens.Add(productNumber);
				cachKeyTokens.Add(productReference1);
				cachKeyTokens.Add(productReference2);
				cachKeyTokens.Add(productReference3);
				cachKeyTokens.Add(productReference4);
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetProduct",
					cachKeyTokens);

				// When useCache is false, the read is skipped but the fresh result is still
				// inserted below. Such a call therefore refreshes the cached entry for later
				// callers that do use the cache.
				object result = null;
				if (useCache)
				{
					result = methodCache.Get();
				}

				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{ 
					// Every lookup value is wrapped by NullableSqlParameter.Create, including
					// productID.
					SqlParameter[] inputParams = new SqlParameter[6];
					inputParams[0] = NullableSqlParameter.Create("@ProductID", productID);
					inputParams[1] = NullableSqlParameter.Create("@ProductNumber", productNumber);
					inputParams[2] = NullableSqlParameter.Create("@ProductReference1", productReference1);
					inputParams[3] = NullableSqlParameter.Create("@ProductReference2", productReference2);
					inputParams[4] = NullableSqlParameter.Create("@ProductReference3", productReference3);
					inputParams[5] = NullableSqlParameter.Create("@ProductReference4", productReference4);
					dataSet = this.ExecuteAndReturnDataSet("GetProduct", inputParams);
					if (dataSet != null)
					{
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// SetPackItemParent
		/// </summary>
		/// <param name="packItemID"></param>
		/// <param name="parentPackItemID"></param>
		public bool SetPackItemParent(int packItemID, int parentPackItemID)
		{
			// success becomes true only when ExecuteNonQuery reports at least one affected row. A
			// count of 0, or -1 when the procedure does not report row counts, gives false, as
			// does any exception.
			bool success = false;

			SqlConnection sqlConnection = null;

			try
			{
				sqlConnection = new SqlConnection(ConnectionString);
				SqlCommand sqlCmd = new SqlCommand("SetPackItemParent", sqlConnection);
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.Parameters.AddWithValue("@PackItemID", packItemID);
				// parentPackItemID goes through NullableSqlParameter.Create, while packItemID is
				// added directly with AddWithValue.
				sqlCmd.Parameters.Add(NullableSqlParameter.Create("@ParentPackItemID", parentPackItemID));

				sqlConnection.Open();
				int result = sqlCmd.ExecuteNonQuery();
			    success = result > 0;
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
				success = false;
			}
		    finally
			{
				if (sqlConnection != null)
				{
					sqlConnection.Close();
				}
			}

			return success;
		}

		/// <summary>
		/// GetPackageCredentials
		/// </summary>
		/// <param name="packageID"></param>
		/// <returns></returns>
		public DataSet GetPackageCredentials(int packageID)
		{
			// Cached by packageID as text with Short expiration; null on failure.
			DataSet dataSet = null;

			try
			{
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetPackageCredentials",
					packageID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{ 
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@PackageID", packageID);
					dataSet = this.ExecuteAndReturnDataSet("GetPackageCredentials", inputParams);
					if (dataSet != null)
					{
						// A null DataSet is not cached, so a package whose lookup returned nothing
						// is queried again on the next call.
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Short);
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
		/// CountContentByPartAndSerialNumber
		/// </summary>
		/// <param name="partNumber"></param>
		/// <param name="serialNumber"></param>
		/// <returns></returns>
		public int CountContentByPartAndSerialNumber(
			string partNumber,
			string serialNumber)
		{
			// mappingID starts at 1, not 0, so a null scalar or any failure returns 1. Callers
			// cannot tell that apart from a real count of 1.
			int mappingID = 1;

			SqlConnection sqlConnection = null;

			try
			{
				sqlConnection = new SqlConnection(ConnectionString);
				SqlCommand sqlCmd = new SqlCommand("CountContentByPartAndSerialNumber", sqlConnection);
				sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
				sqlCmd.Parameters.AddWithValue("@PartNumber", partNumber);
				sqlCmd.Parameters.AddWithValue("@SerialNumber", serialNumber);

				sqlConnection.Open();
				// Not cached, so each call counts afresh. A DBNull value would make
				// Convert.ToInt32 throw into the catch, and the result would stay 1.
				object result = sqlCmd.ExecuteScalar();
				if (result != null)
				{
					mappingID = System.Convert.ToInt32(result);
				}
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (sqlConnection != null)
				{ 
				  sqlConnection.Close();
				}
			}

			return mappingID;
		}

		/// <summary>
		/// GetCarrierPackageType
		/// </summary>
		/// <param name="carrierPackageTypeID"></param>
		public DataSet GetCarrierPackageType(int carrierPackageTypeID)
		{
			// Keyed on carrierPackageTypeID as text. A non-null result is cached with the Long
			// sliding expiration, as in GetCarrierPackItemType.
			DataSet dataSet = null;

			try
			{ 
				MethodCache methodCache = new MethodCache(
					this.Cache,
					this.CacheKey,
					"GetCarrierPackageType",
					carrierPackageTypeID.ToString());

				object result = methodCache.Get();
				if (result != null)
				{
					dataSet = (DataSet)result;
				}
				else
				{ 
					SqlParameter[] inputParams = new SqlParameter[1];
					inputParams[0] = new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeID);
					dataSet = this.ExecuteAndReturnDataSet("GetCarrierPackageType", inputParams);
					if (dataSet != null)
					{
						methodCache.Insert(dataSet, MethodCache.SlidingExpiration.Long);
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
		/// GetContent Detail
		/// </summary>
		/// <param name="queryType"></param>
		/// <param name="key1"></param>
		/// <param name="key2"></param>
		/// <param name="key3"></param>
		/// <param name="key4"></param>
		/// <param name="key5"></param>
		/// <param name="key6"></param>
		/// <returns></returns>
		public DataSet GetContentByRecordIdentifier(
			int queryType,
			string key1,
			string key2,
			string key3,
			string key4,
			string key5,
			string key6
			)
		{
			// Not cached. queryType is a plain parameter, and the six keys go through
			// NullableSqlParameter.Create. A failure is logged and null is returned.
			DataSet dataSet = null;
			try
			{
				SqlParameter[] inputParams = new SqlParameter[7];
				inputParams[0] = new SqlParameter("@QueryType", queryType);
				inputParams[1] = NullableSqlParameter.Create("@Key1", key1);
				inputParams[2] = NullableSqlParameter.Create("@Key2", key2);
				inputParams[3] = NullableSqlParameter.Create("@Key3", key3);
				inputParams[4] = NullableSqlParameter.Create("@Key4", key4);
				inputParams[5] = NullableSqlParameter.Create("@Key5", key5);
				inputParams[6] = NullableSqlParameter.Create("@Key6", key6);
				dataSet = this.ExecuteAndReturnDataSet("GetContentByRecordIdentifier", inputParams);
			}
			catch (Exception ex)
			{
				TelrinoLog.WriteException(ex);
			}

			return dataSet;
		}
		#endregion
	}
}
