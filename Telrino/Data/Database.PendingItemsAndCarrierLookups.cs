/*
 * Wraps SQL Server stored procedures for shipment processing. It covers user defaults, outputs,
 * pending items and their errors, batch identifiers, packages, printers and carrier lookups. Most
 * read methods cache their results through MethodCache under the method name and arguments: they
 * check the cache, call the procedure on a miss, and store any non-null result with a Long
 * (DataSets) or Short (carrier IDs) sliding expiration. Some calls go through the
 * ExecuteAndReturnDataSet and ExecuteCmd helpers; others open their own SqlConnection and close it
 * in a finally block. Most methods log exceptions and return null, 0, false or an empty string,
 * but AddPendingItem records an error row through AddPendingItemError and then rethrows.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace Telrino.Data
{
	public partial class Database : DatabaseCore
	{
		#region Public Methods :: Get Methods (Shipment Processing)

		/// <summary>
		/// Returns the default settings for one user at one location, cached per combination of all
		/// five arguments. For example, carrier 2, user "a", location 3 and location 4 are two
		/// separate entries. On a miss the GetUserDefaultsByLocation procedure is run and a
		/// non-null DataSet is kept with a long sliding expiration.
		/// </summary>
		public DataSet GetUserDefaultsByLocation( int carrierID, 
			string userName,
			int locationID,
			int function,
			int accountID )
		{
			// Stays null if the lookup fails before a DataSet is produced, so callers must handle
			// a null return.
			DataSet result = null;

			try
			{
				// Retrieve the user profile from the cache
				StringCollection keys = new StringCollection();
				// The keys are added in a fixed order so that the same five arguments always build
				// the same collection for MethodCache.
				keys.Add(carrierID.ToString());
				keys.Add(userName);
				keys.Add(locationID.ToString());
				keys.Add(function.ToString());
				keys.Add(accountID.ToString());
				// The cache entry is identified by the method name plus the key collection, so
				// other methods in this class using different names never share entries with this
				// one.
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetUserDefaultsByLocation", keys);

				// A null from Get is treated as a miss, so a DataSet is only served from the cache
				// after a non-null result was inserted below.
				object cacheResult = methodCache.Get();
				if (cacheResult != null)
				{
					// The user defaults are in the cache
					result = (DataSet) cacheResult;
				}
				else
				{
					// The user defaults are not in the cache - get them from the database
					SqlParameter[] parameters = new SqlParameter[5];
					parameters[0] = new SqlParameter("@CarrierID", carrierID);
					parameters[1] = new SqlParameter("@UserName", userName);
					parameters[2] = new SqlParameter("@LocationID", locationID);
					parameters[3] = new SqlParameter("@FunctionID", function);
					// The other four values go in as plain SqlParameter objects; only the account
					// ID goes through NullableSqlParameter.Create.
					parameters[4] = NullableSqlParameter.Create("@AccountID", accountID); // This might be null

					// SlidingExpiration.None is passed to the helper here, while the insert below
					// uses Long. GetOutputs, by contrast, passes Long to this helper and does no
					// caching of its own.
					result = ExecuteAndReturnDataSet("GetUserDefaultsByLocation", parameters, false, MethodCache.SlidingExpiration.None);

					// Store the user defaults in the cache if they are available
					if (result != null)
					{
						// Only non-null results are stored, so a lookup that produced nothing is
						// tried against the database again on the next call.
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown. If it came from Insert after the query
				// succeeded, result already holds the DataSet and that DataSet is still returned.
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Returns one output record by ID, cached per ID string with the same miss-then-insert
		/// steps as GetUserDefaultsByLocation.
		/// </summary>
		public DataSet GetOutput( int ID )
		{
			DataSet result = null;

			try
			{
				// Retrieve the output from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetOutput", ID.ToString());

				// A cached DataSet is returned as is, so changes made to the output in the
				// database are not seen until the entry expires.
				object cacheResult = methodCache.Get();
				if (cacheResult != null)
				{
					// The output is in the cache
					result = (DataSet)cacheResult;
				}
				else
				{
					// The output is  not in the cache - get it from the database
					SqlParameter[] parameters = new SqlParameter[1];
					parameters[0] = new SqlParameter("@ID", ID);

					// The query runs only on a cache miss; a null result is returned without being
					// cached.
					result = ExecuteAndReturnDataSet("GetOutput", parameters, false, MethodCache.SlidingExpiration.None);

					// Store the outputs in the cache 
					if (result != null)
					{
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure is logged and null is returned, or the DataSet read before a failing
				// Insert.
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Returns the outputs for a carrier and user. There is no try/catch here, so exceptions
		/// from ExecuteAndReturnDataSet reach the caller, unlike the cached lookups around it. The
		/// Long expiration is handed to the helper rather than to a local MethodCache.
		/// </summary>
		public DataSet GetOutputs( int carrierID, string userName )
		{
			System.Collections.Generic.List<SqlParameter> parameters = new System.Collections.Generic.List<SqlParameter>();
			parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
            parameters.Add(NullableSqlParameter.Create( "@UserName", userName ));			
            
			// Both parameters go through NullableSqlParameter.Create before the list is passed to
			// the helper.
			return ExecuteAndReturnDataSet("GetOutputs", parameters, false, MethodCache.SlidingExpiration.Long);
		}

		#endregion

		#region Public Methods :: Custom Methods

		public int AddPendingItem( 
            int functionID, 
            int carrierID, 
            int carrierPackageTypeID,
			int carrierServiceID, 
            string wayBillNumber, 
            string shipperReference,
			string attentionTo, 
            string organization,
			string address1, 
            string address2, 
            string address3,
			string city, 
            string region,
			string postalCode, 
            string countryCode,
			string phone, 
            string email,
			double weight, 
            double length, 
            double width, 
            double height, 
			int CODTypeID, 
            double CODValue, 
            bool hold,
			double insuranceValue, 
            DateTime despatchDate,
			string contentDescription,
			bool useAlternateServices, 
            int dutyPayerType, 
            string dutyAccountNumber,
			double dutyValue, 
            string aesTransactionNumber,
			bool documentsOnly,
			bool residential, 
            string reference1, 
            string reference2, 
            string reference3,
			string userName, 
            string customCarrierCode,
			DateTime requiredDate, 
            int shipmentGroupID,
			int billingPayerTypeID, 
            string billingAccountNumber, 
            string billingOrganization,
			string billingAddress1, 
            string billingAddress2, 
            string billingAddress3,
			string billingCity, 
            string billingRegion,
			string billingPostalCode, 
            string billingCountryCode,
			string returnToName, 
            string returnToOrganization,
			string returnToAddress1, 
            string returnToAddress2, 
            string returnToAddress3,
			string returnToCity, 
            string returnToRegion,
			string returnToPostalCode, 
            string returnToCountryCode,
            string returnToPhone, 
            bool process,
			string taskIdentifier, 
            string batchIdentifier,
			string pickListNumber, 
            int deliveryConfirmation,
			string purchaseOrderNumber, 
            string salesOrderNumber,
			bool printConditionalCustomLabel1, 
            bool printConditionalCustomLabel2, 
            bool printConditionalCustomLabel3,
			bool residentialIsNull, 
            bool additionalHandling, 
            bool nonFlatMachinable, 
            bool nonMachinable,
			bool nonRectangular, 
            bool flat,
			string shippingNotes, 
            string reference4, 
            string reference5, 
            string dutyPostalCode, 
            string dutyCountryCode,
			int termsOfSaleTypeID, 
            string termsOfSaleConsigneeAccountNumber, 
            string b13ATransactionNumber, 
            string accountNumber, 
            DateTime dateClosed,
			string shippingKey, 
            string reference6, 
            bool saturdayDelivery, 
            bool saturdayDeliveryIsNull,
			int? costCenterId,
            string costCenterCode,
            string costCenterMode,
			bool? err,
            string outputsXml,
			bool? certified,
			string mailPieceNumber,
            string codCurrencyCode,
            int dispositionMethod,
			bool? rrm,
            bool? registered,
            bool? returnReceipt,
            bool? restrictedDelivery)
        {
			// Only set from the @PendingID output once ExecuteCmd returns true, so it is 0 on
			// every other path, including inside the catch below.
			int result = 0;
            try
            {
			    // A List is used rather than a fixed array because the parameter count is long and
			    // changes with the boolean branches below.
			    System.Collections.Generic.List<SqlParameter> parameters = new System.Collections.Generic.List<SqlParameter>();	

                // Notice the system time is converted to user timezone for the timestamps below
                parameters.Add(new SqlParameter("@FunctionID", functionID));
				parameters.Add(NullableSqlParameter.Create( "@CarrierID", carrierID ));
				parameters.Add(NullableSqlParameter.Create( "@CarrierPackageTypeID",  carrierPackageTypeID));
                parameters.Add(NullableSqlParameter.Create( "@CarrierServiceID", carrierServiceID));
				parameters.Add(NullableSqlParameter.Create( "@WayBillNumber", wayBillNumber ));
				parameters.Add(NullableSqlParameter.Create( "@ShipperReference", shipperReference ));
				parameters.Add(NullableSqlParameter.Create( "@AttentionTo", attentionTo ));
				parameters.Add(NullableSqlParameter.Create( "@Organization", organization ));
				parameters.Add(NullableSqlParameter.Create( "@Address1", address1 ));
				parameters.Add(NullableSqlParameter.Create( "@Address2", address2 ));
				parameters.Add(NullableSqlParameter.Create( "@Address3", address3 ));
				parameters.Add(NullableSqlParameter.Create( "@City", city ));
				parameters.Add(NullableSqlParameter.Create( "@Region", region ));
				parameters.Add(NullableSqlParameter.Create( "@PostalCode", postalCode ));
				parameters.Add(NullableSqlParameter.Create( "@CountryCode", countryCode ));
				parameters.Add(NullableSqlParameter.Create( "@Phone", phone ));
				parameters.Add(NullableSqlParameter.Create( "@Email", email ));
				// Weight, DutyValue, DespatchDate, RequiredDate and DateClosed use the
				// three-argument overload of Create; the other nullable fields use the
				// two-argument form.
				parameters.Add(NullableSqlParameter.Create( "@Weight", weight, false ));
				parameters.Add(NullableSqlParameter.Create( "@Length", length ));
				parameters.Add(NullableSqlParameter.Create( "@Width", width ));
				parameters.Add(NullableSqlParameter.Create( "@Height", height ));
				parameters.Add(NullableSqlParameter.Create( "@CODTypeID", CODTypeID ));
                // CODValue, Hold and InsuranceValue are plain SqlParameter objects, so the given
                // number or flag is always sent as a value.
                parameters.Add(new SqlParameter("@CODValue", CODValue));
                parameters.Add(new SqlParameter("@Hold", hold));
                parameters.Add(new SqlParameter("@InsuranceValue", insuranceValue));
                // DespatchDate and RequiredDate are passed through DateInUserTimeZone before being
                // sent; DateClosed further down is sent exactly as given.
                parameters.Add(NullableSqlParameter.Create("@DespatchDate", DateInUserTimeZone(despatchDate), true));    
				parameters.Add(NullableSqlParameter.Create( "@ContentDescription", contentDescription ));
                parameters.Add(new SqlParameter("@UseAlternateServices", useAlternateServices));
				parameters.Add(NullableSqlParameter.Create( "@DutyPayerTypeID", dutyPayerType));
				parameters.Add(NullableSqlParameter.Create( "@DutyAccountNumber", dutyAccountNumber ));
				parameters.Add(NullableSqlParameter.Create( "@DutyValue", dutyValue, true ));
				parameters.Add(NullableSqlParameter.Create( "@AESTransactionNumber", aesTransactionNumber ));
                parameters.Add(new SqlParameter("@DocumentsOnly", documentsOnly));
				// residentialIsNull takes priority over residential. For example, residential true
				// with residentialIsNull true sends NULL, and residential is ignored.
				if (residentialIsNull)
				{
					parameters.Add(new SqlParameter("@Residential", DBNull.Value)); // Data type allows null values to be passed
				}
				else
				{
					parameters.Add(new SqlParameter("@Residential", residential));
				}
				parameters.Add(NullableSqlParameter.Create( "@Reference1", reference1 ));
				parameters.Add(NullableSqlParameter.Create( "@Reference2", reference2 ));
				parameters.Add(NullableSqlParameter.Create( "@Reference3", reference3 ));			
                parameters.Add(NullableSqlParameter.Create( "@UserName", userName ));			
    			parameters.Add(NullableSqlParameter.Create( "@CustomCarrierCode", customCarrierCode ));
                parameters.Add(NullableSqlParameter.Create( "@RequiredDate", DateInUserTimeZone( requiredDate), false ));
				parameters.Add(NullableSqlParameter.Create( "@ShipmentGroupID", shipmentGroupID ));
				parameters.Add(NullableSqlParameter.Create( "@BillingPayerTypeID", billingPayerTypeID ));
				parameters.Add(NullableSqlParameter.Create( "@BillingAccountNumber", billingAccountNumber ));
				parameters.Add(NullableSqlParameter.Create( "@BillingOrganization", billingOrganization ));
				parameters.Add(NullableSqlParameter.Create( "@BillingAddress1", billingAddress1 ));
				parameters.Add(NullableSqlParameter.Create( "@BillingAddress2", billingAddress2 ));
				parameters.Add(NullableSqlParameter.Create( "@BillingAddress3", billingAddress3 ));
				parameters.Add(NullableSqlParameter.Create( "@BillingCity", billingCity ));
				parameters.Add(NullableSqlParameter.Create( "@BillingRegion", billingRegion ));
				parameters.Add(NullableSqlParameter.Create( "@BillingPostalCode", billingPostalCode ));
				parameters.Add(NullableSqlParameter.Create( "@BillingCountryCode", billingCountryCode ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToName", returnToName ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToOrganization", returnToOrganization ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToAddress1", returnToAddress1 ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToAddress2", returnToAddress2 ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToAddress3", returnToAddress3 ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToCity", returnToCity ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToRegion", returnToRegion ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToPostalCode", returnToPostalCode ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToCountryCode", returnToCountryCode ));
				parameters.Add(NullableSqlParameter.Create( "@ReturnToPhone", returnToPhone ));
				// Process and the label, handling and machinable flags are plain bool parameters,
				// so they are never sent as NULL.
				parameters.Add(new SqlParameter("@Process", process));
				parameters.Add(NullableSqlParameter.Create( "@TaskIdentifier", taskIdentifier ));
				parameters.Add(NullableSqlParameter.Create( "@BatchIdentifier", batchIdentifier ));
				parameters.Add(NullableSqlParameter.Create( "@PickListNumber", pickListNumber ));
				parameters.Add(NullableSqlParameter.Create( "@DeliveryConfirmation", deliveryConfirmation ));
				parameters.Add(NullableSqlParameter.Create( "@PurchaseOrderNumber", purchaseOrderNumber ));
				parameters.Add(NullableSqlParameter.Create( "@SalesOrderNumber", salesOrderNumber ));
				parameters.Add(new SqlParameter("@PrintConditionalCustomLabel1", printConditionalCustomLabel1));
				parameters.Add(new SqlParameter("@PrintConditionalCustomLabel2", printConditionalCustomLabel2));
				parameters.Add(new SqlParameter("@PrintConditionalCustomLabel3", printConditionalCustomLabel3));
                parameters.Add(new SqlParameter("@AdditionalHandling", additionalHandling));
                parameters.Add(new SqlParameter("@NonFlatMachinable", nonFlatMachinable));  
                parameters.Add(new SqlParameter("@NonMachinable", nonMachinable));
                parameters.Add(new SqlParameter("@NonRectangular", nonRectangular));               
                parameters.Add(new SqlParameter("@Flat", flat));
				parameters.Add(NullableSqlParameter.Create( "@ShippingNotes", shippingNotes ));
				parameters.Add(NullableSqlParameter.Create( "@Reference4", reference4 ));
				parameters.Add(NullableSqlParameter.Create( "@Reference5", reference5 ));
				parameters.Add(NullableSqlParameter.Create( "@DutyPostalCode", dutyPostalCode ));
				parameters.Add(NullableSqlParameter.Create("@DutyCountryCode", dutyCountryCode ));
				parameters.Add(NullableSqlParameter.Create( "@TermsOfSaleTypeID", termsOfSaleTypeID ));
                // The termsOfSaleConsigneeAccountNumber argument is not read anywhere in this
                // method.
                parameters.Add(NullableSqlParameter.Create("@TermsOfSaleConsigneeAccountNumber", string.Empty)); // Always pass a blank string
                parameters.Add(NullableSqlParameter.Create("@B13ATransactionNumber", b13ATransactionNumber));
				parameters.Add(NullableSqlParameter.Create( "@AccountNumber", accountNumber ));
				parameters.Add(NullableSqlParameter.Create( "@DateClosed", dateClosed, false));
				parameters.Add(NullableSqlParameter.Create( "@ShippingKey", shippingKey ));
				parameters.Add(NullableSqlParameter.Create( "@Reference6", reference6 ));
				// Follows the same rule as Residential: saturdayDeliveryIsNull true sends NULL
				// whatever saturdayDelivery holds.
				if (saturdayDeliveryIsNull)
				{
					parameters.Add(new SqlParameter("@SaturdayDelivery", DBNull.Value));
				}
				else
				{
					parameters.Add(new SqlParameter("@SaturdayDelivery", saturdayDelivery));
				}
                // costCenterId and the nullable bools below are passed as Nullable values straight
                // to Create, while the other ints are passed as plain ints.
                parameters.Add(NullableSqlParameter.Create("@CostCenterID", costCenterId));
                parameters.Add(NullableSqlParameter.Create("@CostCenterCode", costCenterCode));
                parameters.Add(NullableSqlParameter.Create("@CostCenterMode", costCenterMode));
                parameters.Add(NullableSqlParameter.Create( "@ERR", err));
                parameters.Add(NullableSqlParameter.Create("@OutputsXml", outputsXml));
                parameters.Add(NullableSqlParameter.Create("@Certified", certified));
                parameters.Add(NullableSqlParameter.Create("@MailPieceNumber", mailPieceNumber));
                parameters.Add(NullableSqlParameter.Create( "@CODCurrencyCode", codCurrencyCode ));
                // dispositionMethod is a plain SqlParameter, so the given int is always sent.
                parameters.Add(new SqlParameter("@DispositionMethod", dispositionMethod));
                parameters.Add(NullableSqlParameter.Create( "@RRM", rrm ));
                parameters.Add(NullableSqlParameter.Create( "@Registered", registered ));
                parameters.Add(NullableSqlParameter.Create( "@ReturnReceipt", returnReceipt ));
                parameters.Add(NullableSqlParameter.Create( "@RestrictedDelivery", restrictedDelivery ));
                
                // Declared as an Int output parameter and added before execution so the procedure
                // can return the new row's ID through it.
                SqlParameter pendingIdParameter = new SqlParameter("@PendingID", SqlDbType.Int);
				pendingIdParameter.Direction = ParameterDirection.Output;
				parameters.Add(pendingIdParameter);
				
				// The boolean result decides whether the output value is read. A false return
				// leaves result at 0 without raising anything here; the third argument is true
				// here and false in AddPendingItemError.
				if (this.ExecuteCmd("AddPendingItem", parameters, true))
				{
					// The stored procedure succeeded - there was no error    
					result = (int) pendingIdParameter.Value; 
				}              				

			}
			catch (DatabaseException ex)
			{
				// The @PendingID may be 0 (a new error) or greater than 0 (an update to an existing error)
				AddPendingItemError( result, "Failed to add item to Pending table.  " + ex.ToString() );
				// A bare throw keeps the original exception and stack trace. AddPendingItemError
				// runs first and has no try/catch, so if it throws, its exception is the one that
				// leaves this method.
				throw;
			}

			return result;

		}

		#endregion

		#region Public Methods :: Batches

		/// <summary>
		/// Asks the GetNextBatchIdentifier procedure for a new batch identifier and returns it as a
		/// string. Any exception is logged and an empty string is returned. That includes a null
		/// scalar, whose ToString call would throw.
		/// </summary>
		public string GetNextBatchIdentifier()
		{
			string batchIdentifier = string.Empty;
			SqlConnection connection = null;

			try
			{
				// The connection is created inside the try so that a bad connection string is
				// logged like any other failure.
				connection = new SqlConnection(this.ConnectionString);
				SqlCommand cmd = new SqlCommand("GetNextBatchIdentifier", connection);
				cmd.CommandType = CommandType.StoredProcedure;

				connection.Open();

				// ExecuteScalar reads the first column of the first row; a DBNull result becomes
				// an empty string through ToString.
				batchIdentifier = cmd.ExecuteScalar().ToString();

			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}
			finally
			{
				// The null check covers failures thrown before the connection was assigned.
				if (connection != null)
				{
					connection.Close();
				}
			}

			return batchIdentifier;
		}

		/// <summary>
		/// Returns the boolean the GetBatchSummaryLabelRequired procedure gives for a pending item.
		/// Failures go to ThrowAndLogException instead of the logger; if that call returns rather
		/// than throwing, false is returned.
		/// </summary>
		public bool GetBatchSummaryLabelRequired(int pendingID)
		{
			bool required = false;
			SqlConnection connection = null;
			// Declared outside the try so the command can be passed to ThrowAndLogException in the
			// catch block.
			SqlCommand cmd = null;

			try
			{
				connection = new SqlConnection(this.ConnectionString);
				cmd = new SqlCommand("GetBatchSummaryLabelRequired",connection);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@PendingID", pendingID);

				connection.Open();

				// The cast needs a bool scalar; a null or non-bool result throws and takes the
				// catch path.
				required = (bool) cmd.ExecuteScalar();

			}
			catch (Exception ex)
			{
				
				this.ThrowAndLogException(ex, false, cmd); // Don't raise the event handler			
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}

			return required;
		}

		#endregion

        #region Public Methods :: Pending

    
		/// <summary>
		/// Writes an error description against a pending ID through the AddPendingItemError
		/// procedure. A pendingId of 0 is passed along as given. There is no try/catch, so failures
		/// reach the caller; AddPendingItem relies on this from inside its own catch block.
		/// </summary>
		public void AddPendingItemError( int pendingId, string description )
		{		   
		    System.Collections.Generic.List<SqlParameter> parameters = new System.Collections.Generic.List<SqlParameter>();		    			
		    parameters.Add(NullableSqlParameter.Create( "@PendingID", pendingId));
		    parameters.Add(NullableSqlParameter.Create( "@Description",description ));
									
		    // The bool returned by ExecuteCmd is discarded, so a non-throwing failure is not seen
		    // by callers.
		    this.ExecuteCmd("AddPendingItemError", parameters, false);			
		}

		/// <summary>
		/// Runs DeleteCompletedPendingItems for one user and returns the row count the procedure
		/// reports through an output parameter. Any failure is logged and 0 is returned, so 0 means
		/// either nothing was deleted or the call failed.
		/// </summary>
		public int DeleteCompletedPendingItems( string userName )
		{
			int pendingRowsDeleted;
			SqlConnection connection = null;

			try
			{
				connection = new SqlConnection(this.ConnectionString);
				SqlCommand cmd = new SqlCommand("DeleteCompletedPendingItems",connection);
				cmd.CommandType = CommandType.StoredProcedure;
				// userName goes through NullableSqlParameter.Create, unlike the output parameter
				// added next.
				cmd.Parameters.Add(NullableSqlParameter.Create("@UserName", userName)); // Required parameter
				cmd.Parameters.AddWithValue("@PendingRowsDeleted", SqlDbType.Int).Direction = ParameterDirection.Output;
				connection.Open();

				cmd.ExecuteNonQuery();

				// The output is read by name after ExecuteNonQuery. A NULL output would make the
				// int cast throw, which the catch turns into a return value of 0.
				pendingRowsDeleted = (int) cmd.Parameters["@PendingRowsDeleted"].Value;
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
				pendingRowsDeleted = 0;
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}

			return pendingRowsDeleted;
		}

		/// <summary>  
		/// Retrieves all the items in Pending that have not done the AutoProcessing yet
		/// </summary>		
		/// <param name="username">Pass in a username to return  username specific rows, or pass in an empty string to return rows for all users</param>
		/// <returns>A dataset containing the pending items</returns>
		public DataSet GetPendingItems(string username)
		{
			// Results are not cached here, so each call reads current pending rows from the
			// database. A failure leaves this null.
			DataSet result = null;

			try
			{				
				SqlParameter[] parameters = new SqlParameter[1];
				parameters[0] = NullableSqlParameter.Create("@UserName",username);
				result = ExecuteAndReturnDataSet("GetPendingItems", parameters, false, MethodCache.SlidingExpiration.None);
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

        #endregion

		#region Public Methods :: Get Methods (Other)

		/// <summary>
		/// Reads one package by ID with no caching, so each call queries the database; failures are
		/// logged and null is returned.
		/// </summary>
		public DataSet GetPackage(int packageID)
		{
			DataSet result = null;

			try
			{
				SqlParameter[] parameters = new SqlParameter[1];
				parameters[0] = new SqlParameter("@PackageID", packageID);
				result = ExecuteAndReturnDataSet("GetPackage", parameters, false, MethodCache.SlidingExpiration.None);
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Returns the printers for a user, cached per userName with a long sliding expiration,
		/// using the same get, query and insert steps as the other cached lookups.
		/// </summary>
		public DataSet GetPrinters( string userName )
		{
			DataSet result = null;

			try
			{
				// Retrieve the printers from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetPrinters", userName);

				// SetPrinterFault below does not remove this entry, so a cached DataSet keeps
				// whatever was read when it was stored until the entry expires.
				object cacheResult = methodCache.Get();
				if (cacheResult != null)
				{
					// The printers are in the cache
					result = (DataSet)cacheResult;
				}
				else
				{
					// The printers are not in the cache - get them from the database
					SqlParameter[] parameters = new SqlParameter[1];
					parameters[0] = NullableSqlParameter.Create("@UserName", userName);

					result = ExecuteAndReturnDataSet("GetPrinters", parameters, false, MethodCache.SlidingExpiration.None);

					// Store the printers in the cache if they are available
					if (result != null)
					{
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Sets the fault flag of one printer through the SetPrinterFault procedure using its own
		/// connection. Failures are logged and not rethrown.
		/// </summary>
		public void SetPrinterFault(int printerID, bool fault)
		{
			SqlConnection connection = null;

			try
			{
				connection = new SqlConnection(this.ConnectionString);
				SqlCommand cmd = new SqlCommand("SetPrinterFault",connection);
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@PrinterID", printerID);
				cmd.Parameters.AddWithValue("@Fault", fault);
				connection.Open();

				cmd.ExecuteNonQuery();

				// Written only after ExecuteNonQuery returns without throwing, and with the same
				// text whether fault is true or false.
				Classes.Logger.TelrinoLog.WriteWarning("Set Printer " + printerID.ToString() + " to fault state. Please check the printer.");
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}
			finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Returns all carriers. With useCache false the cache read is skipped but the fresh result
		/// is still inserted, so the call also refreshes the cached copy for later callers.
		/// </summary>
		public DataSet GetCarriers(bool useCache)
		{
			DataSet result = null;

			try
			{
				// Retrieve the carriers from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarriers");

				// Starting at null makes a skipped cache read take the database branch below.
				object cacheResult = null;
				if (useCache)
				{
					cacheResult = methodCache.Get();
				}

				if (cacheResult != null)
				{
					// The carriers is in the cache
					result = (DataSet)cacheResult;
				}
				else
				{
					// The carriers are not in the cache - get them from the database
					result = ExecuteAndReturnDataSet("GetCarriers", false, MethodCache.SlidingExpiration.None);

					// Store the carriers in the cache if they are available
					if (result != null)
					{
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Returns the services of one carrier, cached per carrierID. useCache works as in
		/// GetCarriers: false forces a database read and overwrites the cached entry.
		/// </summary>
		public DataSet GetCarrierServices(int carrierID, bool useCache)
		{
			DataSet result = null;

			try
			{
				// Retrieve the carrier services from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierServices", carrierID.ToString());

				object cacheResult = null;
				if (useCache)
				{
					cacheResult = methodCache.Get();
				}
			
				if (cacheResult != null)
				{
					// The services are in the cache
					result = (DataSet)cacheResult;
				}
				else
				{
					// The services are not in the cache - get them from the database
					SqlParameter[] parameters = new SqlParameter[1];
					parameters[0] = new SqlParameter("@CarrierID", carrierID);

					// Only the carrier ID is sent; the cache key and the parameter use the same
					// value.
					result = ExecuteAndReturnDataSet("GetCarrierServices", parameters, false, MethodCache.SlidingExpiration.None);

					// Store the services in the cache if they are available
					if (result != null)
					{
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Returns the package types of one carrier. Unlike GetCarrierServices, there is no way to
		/// bypass the cache, so changes show up only after the entry expires.
		/// </summary>
		public DataSet GetCarrierPackages(int carrierID)
		{
			DataSet result = null;

			try
			{
				// Retrieve the carrier packages from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierPackages", carrierID.ToString());

				object cacheResult = methodCache.Get();
				if (cacheResult != null)
				{
					// The packages are in the cache
					result = (DataSet)cacheResult;
				}
				else
				{
					// The packages is  not in the cache - get it from the database
					SqlParameter[] parameters = new SqlParameter[1];
					parameters[0] = new SqlParameter("@CarrierID", carrierID);

					result = ExecuteAndReturnDataSet("GetCarrierPackages", parameters, false, MethodCache.SlidingExpiration.None);

					// Store the packages in the cache if they are available
					if (result != null)
					{
						methodCache.Insert(result, MethodCache.SlidingExpiration.Long);
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return result;
		}

		/// <summary>
		/// Looks up the carrier of a shipment, caching a found ID with a short sliding expiration.
		/// The inner try/catch handles database failures and the outer one handles cache failures;
		/// both log and return 0. A 0 is never cached, so a missing shipment is queried again on
		/// every call.
		/// </summary>
		public int GetCarrierIDByShipmentID( int shipmentID )
		{
			int carrierID = 0;

			try
			{
				// Retrieve the carrierID from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierIDByShipmentID", shipmentID.ToString());

				object cacheResult = methodCache.Get();

				if (cacheResult != null)
				{
					// The carrierID was in the cache
					carrierID = (int) cacheResult;
				}
				else
				{
					// The carrierID was not in the cache so get it from the database
					SqlConnection connection = null;

					try
					{
						connection = new SqlConnection(this.ConnectionString);
						SqlCommand cmd = new SqlCommand("GetCarrierIDByShipmentID",connection);
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.Parameters.AddWithValue("@ShipmentID", shipmentID);	
						connection.Open();

						// The cacheResult variable is reused to hold the scalar, which is null
						// when the procedure returns no rows.
						cacheResult = cmd.ExecuteScalar();
						// Only null is excluded here. A DBNull scalar fails the int cast, the
						// inner catch logs it and 0 is returned.
						if (cacheResult != null)
						{
							// Found it - save it in the cache
							carrierID = (int) cacheResult;

							// Save the result to cache
							methodCache.Insert(carrierID, MethodCache.SlidingExpiration.Short);
						}
					}
					catch (Exception ex)
					{
						Classes.Logger.TelrinoLog.WriteException(ex);
					}
					finally
					{
						if (connection != null)
						{
							connection.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return carrierID; 
		}

        /// <summary>
        /// Looks up the carrier for a consolidated shipment the same way, cached per consolidated
        /// shipment ID with a short expiration.
        /// </summary>
        public int GetCarrierIDByConsolidatedShipmentID(int consolidatedShipmentID)
        {
            int carrierID = 0;

            try
            {
                // Retrieve the carrierID from the cache
                MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierIDByConsolidatedShipmentID", consolidatedShipmentID.ToString());

                object cacheResult = methodCache.Get();

                if (cacheResult != null)
                {
                    // The carrierID was in the cache
                    carrierID = (int)cacheResult;
                }
                else
                {
                    // The carrierID was not in the cache so get it from the database
                    SqlConnection connection = null;

                    try
                    {
                        connection = new SqlConnection(this.ConnectionString);
                        SqlCommand cmd = new SqlCommand("GetCarrierIDByConsolidatedShipmentID", connection);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@ConsolidatedShipmentID", consolidatedShipmentID);
                        connection.Open();

                        cacheResult = cmd.ExecuteScalar();

                        // Both null (no rows) and DBNull (a NULL column) are skipped, so either
                        // case returns 0 without an exception or a log entry, and nothing is
                        // cached.
                        if ((cacheResult != null) && (cacheResult != DBNull.Value))
                        {
                            // Found it - save it in the cache
                            carrierID = (int)cacheResult;

                            // Save the result to cache
                            methodCache.Insert(carrierID, MethodCache.SlidingExpiration.Short);
                        }
                    }
                    catch (Exception ex)
                    {
                        Classes.Logger.TelrinoLog.WriteException(ex);
                    }
                    finally
                    {
                        if (connection != null)
                        {
                            connection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Classes.Logger.TelrinoLog.WriteException(ex);
            }

            return carrierID;
        }

		/// <summary>
		/// Returns the carrier ID the GetDefaultAddressValidationCarrier procedure reports. The
		/// cache key has no arguments, so all callers share one entry until it expires.
		/// </summary>
		public int GetDefaultAddressValidationCarrier()
		{
			int carrierID = 0;

			try
			{
				// Retrieve the carrierID from the cache
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetDefaultAddressValidationCarrier");

				// A cached 0 cannot occur because only a found ID is inserted below; 0 is returned
				// only when nothing was found or a call failed.
				object cacheResult = methodCache.Get();

				if (cacheResult != null)
				{
					// The carrierID was in the cache
					carrierID = (int) cacheResult;
				}
				else
				{
					// The carrierID was not in the cache so get it from the database
					SqlConnection connection = null;

					try
					{
						connection = new SqlConnection(this.ConnectionString);
						SqlCommand cmd = new SqlCommand("GetDefaultAddressValidationCarrier",connection);
						cmd.CommandType = CommandType.StoredProcedure;
						connection.Open();

						cacheResult = cmd.ExecuteScalar();
						if (cacheResult != null)
						{
							// Found it - save it in the cache
							carrierID = (int) cacheResult;

							// Save the result to cache
							methodCache.Insert(carrierID, MethodCache.SlidingExpiration.Short);
						}
					}
					catch (Exception ex)
					{
						Classes.Logger.TelrinoLog.WriteException(ex);
					}
					finally
					{
						if (connection != null)
						{
							connection.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return carrierID; 
		}


		/// <summary>
		/// Looks up the carrier of a package, optionally including archived data, and caches a
		/// found ID for a short time.
		/// </summary>
		public int GetCarrierIDByPackageID(int packageID, bool includeArchivedData = false)
		{
			int carrierID = 0;

			try
			{
				// Retrieve the carrierID from the cache
				StringCollection keys = new StringCollection();
				keys.Add(packageID.ToString());
				// includeArchivedData is part of the key, so for package 42 the lookups with false
				// and with true are cached as two separate entries.
				keys.Add(includeArchivedData.ToString());
				MethodCache methodCache = new MethodCache(Cache, CacheKey, "GetCarrierIDByPackageID", keys);

				object cacheResult = methodCache.Get();

				if (cacheResult != null)
				{
					// The carrierID was in the cache
					carrierID = (int) cacheResult;
				}
				else
				{
					// The carrierID was not in the cache so get it from the database
					SqlConnection connection = null;

					try
					{
						connection = new SqlConnection(this.ConnectionString);
						SqlCommand cmd = new SqlCommand("GetCarrierIDByPackageID",connection);
						cmd.CommandType = CommandType.StoredProcedure;
						cmd.Parameters.AddWithValue("@PackageID", packageID);
						// The same flag is sent to the procedure, keeping the database query in
						// step with the cache key.
						cmd.Parameters.AddWithValue("@IncludeArchivedData", includeArchivedData);
						connection.Open();

						cacheResult = cmd.ExecuteScalar();
						// As in GetCarrierIDByShipmentID, only null is checked: no rows returns 0,
						// and a DBNull value is logged by the inner catch before 0 is returned.
						if (cacheResult != null)
						{
							// Found it - save it in the cache
							carrierID = (int) cacheResult;

							// Save the result to cache
							methodCache.Insert(carrierID, MethodCache.SlidingExpiration.Short);
						}
					}
					catch (Exception ex)
					{
						Classes.Logger.TelrinoLog.WriteException(ex);
					}
					finally
					{
						if (connection != null)
						{
							connection.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Classes.Logger.TelrinoLog.WriteException(ex);
			}

			return carrierID; 
		}

		#endregion
	}
}
