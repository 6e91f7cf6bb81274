/*
 * Wraps the carrier, rating-option, package-type, service, custom-label, package-number and
 * account stored procedures. Each method builds SqlParameter values and passes them with a
 * procedure name to a helper inherited from DatabaseCore. Readers return the procedure's DataSet,
 * writers report ExecuteCmd's outcome as a bool or as an ID, and deletes return the integer from
 * ExecuteDeleteQuery. Save methods that return an ID mark their first parameter InputOutput and
 * read it back after the call, so the value the procedure leaves there becomes the result.
 * GetCarrier can delegate to GetCarriers, and SetCarrierPackageType follows its own update with
 * SetCarrierPackageTypeDisplayOrder.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Telrino.Data
{
	public partial class Database : DatabaseCore
	{
		/// <summary>
		/// The lookup readers here take no arguments, so only the procedure name is sent and the
		/// DataSet holds whatever that procedure selects.
		/// </summary>
		public DataSet GetRateOptionApplicationTypes()
		{
			return this.ExecuteAndReturnDataSet("GetRateOptionApplicationTypes");
		}

		public DataSet GetRateOptionMarkupTypes()
		{
			return this.ExecuteAndReturnDataSet("GetRateOptionMarkupTypes");
		}

		public DataSet GetRateOptionApplyToTypes()
		{
			return this.ExecuteAndReturnDataSet("GetRateOptionApplyToTypes");
		}

		public DataSet GetChargeTypes()
		{
			return this.ExecuteAndReturnDataSet("GetChargeTypes");
		}

		public DataSet GetCarrier(int carrierID)
		{
			if (carrierID == 0)
			{
				return this.GetCarriers(this.GetSetting(SettingType.InstallLocation));
			}
			else
			{
				List<SqlParameter> parameters = new List<SqlParameter>() 
				{
					NullableSqlParameter.Create("@CarrierID", carrierID)
				};
				return this.ExecuteAndReturnDataSet("GetCarrier", parameters);
			}
		}

		/// <summary>
		/// The default installLocation is null, and it is handed to NullableSqlParameter.Create as
		/// is; how a missing location filters the list is decided inside the procedure.
		/// </summary>
		public DataSet GetCarriers(string installLocation = null)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@InstallLocation", installLocation)
			};

			return this.ExecuteAndReturnDataSet("GetCarriers", parameters);
		}

		public bool SetCarrierDisplayOrder(int carrierId, int displayOrder)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@CarrierID", carrierId),
				new SqlParameter("@DisplayOrder", displayOrder),
				new SqlParameter("@DisplayDefault", DBNull.Value),
				new SqlParameter("@Disabled", DBNull.Value)
			};
			if (this.ExecuteCmd("SetCarrierDisplayOrder", parameters))
			{
				return true;
			}
			return false;
		}

		public bool SetCarrierName(int carrierId, string carrierName, string carrierCode, bool disabled, bool display, bool isDefault, int? _invoiceCarrierID, string trackingUrl, bool consolidate, bool pointToPoint, bool merchantRating, bool addressValidation, bool defaultAddressValidation)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@CarrierID", carrierId),
				new SqlParameter("@CarrierName", carrierName),
				new SqlParameter("@Disabled", disabled),
				new SqlParameter("@Display", display),
				new SqlParameter("@DisplayDefault", isDefault),
				NullableSqlParameter.Create("@InvoiceCarrierID", _invoiceCarrierID),
				NullableSqlParameter.Create("@CarrierCode", carrierCode),
				NullableSqlParameter.Create("@TrackingUrl", trackingUrl),
				new SqlParameter("@Consolidate", consolidate),
				new SqlParameter("@PointToPoint", pointToPoint),
				new SqlParameter("@MerchantRating", merchantRating),
				new SqlParameter("@AddressValidation", addressValidation),
				new SqlParameter("@DefaultAddressValidation", defaultAddressValidation)
			};
			if (this.ExecuteCmd("SetCarrierName", parameters))
			{
				return true;
			}
			return false;
		}

		public DataSet SearchCarriers(string searchExpression, int start, int limit)
		{

			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@SearchExpression", searchExpression),
				new SqlParameter("@Start", start),
				new SqlParameter("@Limit", limit)
			};
			return this.ExecuteAndReturnDataSet("SearchCarriers", parameters);
		}

		/// <summary>
		/// Both IDs are sent to CloneCarrierRatingOptions and whatever that procedure selects is
		/// returned; no copying logic runs in this class.
		/// </summary>
		public DataSet CloneCarrierRatingOptions(int source, int target)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@Source", source),
				new SqlParameter("@Target", target)
			};
			return this.ExecuteAndReturnDataSet("CloneCarrierRatingOptions", parameters);
		}

		public DataSet GetCustomCarrierRatingOptions()
		{
			return this.ExecuteAndReturnDataSet("GetCustomCarrierRatingOptions");
		}

		public DataSet GetCarrierRatingOption(int carrierRatingOptionID)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@CarrierRatingOptionID", carrierRatingOptionID)
			};
			return this.ExecuteAndReturnDataSet("GetCarrierRatingOption", parameters);
		}

		public int DeleteCarrerRatingOption(int carrierRatingOptionID)
		{
			return this.ExecuteDeleteQuery("DeleteCarrierRatingOptions", "@ID", carrierRatingOptionID);
		}

		public int SetCarrierRatingOption(int carrierRatingOptionID, int carrierRatingID, bool rateOptionEnabled, int chargeTypeID, int rateOptionMarkupTypeID, int rateOptionApplicationTypeID, double rateOptionAmount, int rateOptionApplyToTypeID, int rateOptionOrder, bool createIfMissing)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@ID", carrierRatingOptionID) { Direction = ParameterDirection.InputOutput },
				new SqlParameter("@CarrierRatingID", carrierRatingID),
				new SqlParameter("@RateOptionEnabled", rateOptionEnabled),
				new SqlParameter("@ChargeTypeID", chargeTypeID),
				new SqlParameter("@RateOptionMarkupTypeID", rateOptionMarkupTypeID),
				new SqlParameter("@RateOptionApplicationTypeID", rateOptionApplicationTypeID),
				new SqlParameter("@RateOptionAmount", rateOptionAmount),
				new SqlParameter("@RateOptionApplyToTypeID", rateOptionApplyToTypeID),
				new SqlParameter("@RateOptionOrder", rateOptionOrder),
				new SqlParameter("@CreateIfMissing", createIfMissing)
			};
			if (this.ExecuteCmd("SetCarrierRatingOption", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		public DataSet GetCarrierRatingOptionsNoCache(int carrierRatingID)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@CarrierRatingID", carrierRatingID),
				NullableSqlParameter.Create("@EnabledOnly", false)
			};
			return this.ExecuteAndReturnDataSet("GetCarrierRatingOptions", parameters);
		}

		/// <summary>
		/// Deletes a carrier rating through ExecuteDeleteQuery, using the procedure name exactly as
		/// written, and returns its integer result.
		/// </summary>
		public int DeleteCarrierRating(int id)
		{
			return this.ExecuteDeleteQuery("DeleteCarringRating", "@ID", id);
		}

		public int SetCarrierRating(int id, int carrierID, int? carrierServiceID, int? carrierPackageTypeID, int rateTypeID, int rateBaseTypeID, int? accountID, int? rateEngineID, bool displayRate, bool updateRate, int? locationID, int? rateAsCarrierID, int? rateAsCarrierServiceID, int? rateAsCarrierPackageTypeID, bool optional, bool requireCustomRateEngineSuccess)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@ID", id) { Direction = ParameterDirection.InputOutput },
				new SqlParameter("@CarrierID", carrierID),
				NullableSqlParameter.Create("@CarrierServiceID", carrierServiceID),
				NullableSqlParameter.Create("@CarrierPackageTypeID", carrierPackageTypeID),
				new SqlParameter("@RateTypeID", rateTypeID),
				new SqlParameter("@RateBaseTypeID", rateBaseTypeID),
				NullableSqlParameter.Create("@AccountID", accountID),
				NullableSqlParameter.Create("@RateEngineID", rateEngineID),
				new SqlParameter("@DisplayRate", displayRate),
				new SqlParameter("@UpdateRate", updateRate),
				NullableSqlParameter.Create("@LocationID", locationID),
				NullableSqlParameter.Create("@RateAsCarrierID", rateAsCarrierID),
				NullableSqlParameter.Create("@RateAsCarrierServiceID", rateAsCarrierServiceID),
				NullableSqlParameter.Create("@RateAsCarrierPackageTypeID", rateAsCarrierPackageTypeID),
				new SqlParameter("@Optional", optional),
				NullableSqlParameter.Create("@RequireCustomRateEngineSuccess", requireCustomRateEngineSuccess)
			};
			if (this.ExecuteCmd("SetCarrierRating", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		public DataSet GetCarrierRatingByCarrier(int carrierId)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@CarrierID", carrierId)
			};
			return this.ExecuteAndReturnDataSet("GetCarrierRatingByCarrier", parameters);
		}

		public DataSet GetCarrierRatingByID(int carrierRatingId)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@CarrierRatingId", carrierRatingId)
			};
			return this.ExecuteAndReturnDataSet("GetCarrierRatingByID", parameters);
		}


		/// <summary>
		/// useCache true asks MethodCache.GetSlidingExpirationOrNone for the VeryLong sliding
		/// expiration; the default false requests its no-expiration option. GetAccount uses the
		/// same switch.
		/// </summary>
		public DataSet GetCarrierPackageTypes(int carrierId, bool useCache = false)
		{
			var parameters = new List<SqlParameter>() {
				NullableSqlParameter.Create("@CarrierID", carrierId)
			};

			return this.ExecuteAndReturnDataSet("GetCarrierPackageTypes", parameters, false, MethodCache.GetSlidingExpirationOrNone(useCache, MethodCache.SlidingExpiration.VeryLong));
		}

		public DataSet GetCarrierPackageTypeGroups()
		{
			return this.ExecuteAndReturnDataSet("GetCarrierPackageTypeGroups");
		}

		/// <summary>
		/// Saves in two procedure calls. SetCarrierPackageType stores the description, group and
		/// invoice type, then SetCarrierPackageTypeDisplayOrder stores the order, default and
		/// disabled state. The &amp;&amp; short-circuits, so the display call runs only if the
		/// first succeeds, and this method does not undo the first write when the second fails.
		/// enabled is inverted for the disabled flag, so true sends false. Because no parameter is
		/// read back, success returns the packageTypeId that was passed in.
		/// </summary>
		public int SetCarrierPackageType(int packageTypeId, string description, int? carrierPackageTypeGroupId, int displayOrder, bool displayDefault, bool enabled, int? invoicePackageTypeId)
		{
			var parameters = new List<SqlParameter>() {
				new SqlParameter("@CarrierPackageTypeID", packageTypeId),
				NullableSqlParameter.Create("@Description", description),
				NullableSqlParameter.Create("@CarrierPackageTypeGroupID", carrierPackageTypeGroupId),
				NullableSqlParameter.Create("@InvoicePackageTypeID", invoicePackageTypeId)
			};

			if (this.ExecuteCmd("SetCarrierPackageType", parameters) && this.SetCarrierPackageTypeDisplayOrder(packageTypeId, displayOrder, displayDefault, !enabled))
			{
				return packageTypeId;
			}
			return 0;
		}

		/// <summary>
		/// Passes a single SqlParameter rather than a list, using the one-parameter
		/// ExecuteAndReturnDataSet overload.
		/// </summary>
		public DataSet GetCarrierPackageTypeNoCache(int carrierPackageTypeId)
		{
			var parameter = new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeId);

			return this.ExecuteAndReturnDataSet("GetCarrierPackageType", parameter);
		}

		/// <summary>
		/// Unlike SetCarrierDisplayOrder, every flag is sent with a real value, so each call
		/// overwrites the default and disabled state along with the order.
		/// </summary>
		public bool SetCarrierPackageTypeDisplayOrder(int packageTypeId, int displayOrder, bool displayDefault, bool disabled)
		{
			var parameters = new List<SqlParameter>() {
				new SqlParameter("@CarrierPackageTypeID", packageTypeId),
				new SqlParameter("@DisplayOrder", displayOrder),
				new SqlParameter("@DisplayDefault", displayDefault),
				new SqlParameter("@Disabled", disabled)
			};

			if (this.ExecuteCmd("SetCarrierPackageTypeDisplayOrder", parameters))
			{
				return true;
			}
			return false;
		}

		public DataSet GetCarrierServiceTypes()
		{
			return this.ExecuteAndReturnDataSet("GetCarrierServiceTypes");
		}

		public DataSet GetCustomLabels()
		{
			return this.ExecuteAndReturnDataSet("GetCustomLabels");
		}

		public int DeleteCustomLabel(int customLabelId)
		{
			return this.ExecuteDeleteQuery("DeleteCustomLabel", "@CustomLabelID", customLabelId);
		}

		public int SetCustomLabel(int customLabelId, string labelName, string url, bool useServiceCredentials, bool useProxyIfConfigured)
		{
			var parameters = new List<SqlParameter>() {
				new SqlParameter("@CustomLabelID", customLabelId) { Direction = ParameterDirection.InputOutput },
				new SqlParameter("@LabelName", labelName),
				new SqlParameter("@URL", url),
				new SqlParameter("@UseServiceCredentials", useServiceCredentials),
				new SqlParameter("@UseProxyIfConfigured", useProxyIfConfigured)
			};

			if (this.ExecuteCmd("SetCustomLabel", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		public DataSet GetPackageNumberTypes()
		{
			return this.ExecuteAndReturnDataSet("GetPackageNumberTypes");
		}

		public DataSet GetPackageNumbersWithNoCaching()
		{
			return this.ExecuteAndReturnDataSet("GetPackageNumbers");
		}

		/// <summary>
		/// Returns ExecuteDeleteQuery's integer for the given package number ID.
		/// </summary>
		public int DeletePackageNumber(int packageNumberId)
		{
			return this.ExecuteDeleteQuery("DeletePackageNumber", "@PackageNumberID", packageNumberId);
		}

		public int SetPackageNumber(int packageNumberId, string description, long start, long stop, int increment, long? present, string prefix, int packageNumberTypeID)
		{
			var parameters = new List<SqlParameter>() {
				new SqlParameter("@PackageNumberID", packageNumberId) { Direction = ParameterDirection.InputOutput },
				new SqlParameter("@Description", description),
				new SqlParameter("@Start", start),
				new SqlParameter("@Stop", stop),
				new SqlParameter("@Increment", increment),
				NullableSqlParameter.Create("@Present", present),
				NullableSqlParameter.Create("@Prefix", prefix),
				new SqlParameter("@PackageNumberTypeID", packageNumberTypeID)
			};

			if (this.ExecuteCmd("SetPackageNumber", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		public DataSet GetSecurityCredentials(int carrierId)
		{
			var parameters = new List<SqlParameter>() {
				NullableSqlParameter.Create("@CarrierID", carrierId),
				new SqlParameter("@IsDefault", DBNull.Value)
			};

			return this.ExecuteAndReturnDataSet("GetSecurityCredentialsByCarrier", parameters);
		}

		public DataSet GetCarrierService(int carrierServiceID)
		{
			var parameter = new SqlParameter("@CarrierServiceId", carrierServiceID);

			return this.ExecuteAndReturnDataSet("GetCarrierService", parameter);
		}

		public int SetCarrierService(int serviceId, string serviceName, int serviceTypeId, int displayOrder, bool displayDefault, bool enabled, string SCAC, bool hazardousEnabled, bool isInternational, int? invoiceCarrierServiceID, bool isGuaranteed)
		{
			var parameters = new List<SqlParameter>() {
				new SqlParameter("@CarrierServiceID", serviceId),
				NullableSqlParameter.Create("@Description", serviceName),
				NullableSqlParameter.Create("@CarrierServiceTypeID", serviceTypeId),
				new SqlParameter("@DisplayOrder", displayOrder),
				new SqlParameter("@DisplayDefault", displayDefault),
				new SqlParameter("@Disabled", !enabled),
				NullableSqlParameter.Create("@SCAC", SCAC),
				new SqlParameter("@HazardousEnabled", hazardousEnabled),
				new SqlParameter("@IsInternational", isInternational),
				new SqlParameter("@IsGuaranteed", isGuaranteed),
				NullableSqlParameter.Create("@InvoiceCarrierServiceID", invoiceCarrierServiceID)
			};

			if (this.ExecuteCmd("SetCarrierServiceEx", parameters))
			{
				return serviceId;
			}
			return 0;
		}

		public DataSet SearchCarrierServices(string searchExpression, int start, int limit)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@SearchExpression", searchExpression),
				new SqlParameter("@Start", start),
				new SqlParameter("@Limit", limit)
			};
			return this.ExecuteAndReturnDataSet("SearchCarrierServices", parameters);
		}

		public DataSet GetCarrierServices(int carrierId)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@CarrierID", carrierId)
			};
			return this.ExecuteAndReturnDataSet("GetCarrierServices", parameters);
		}

		/// <summary>
		/// Sends the carrier ID to GetServiceAlternatesByCarrier as a single parameter and returns
		/// the procedure's DataSet.
		/// </summary>
		public DataSet GetAlternativeCarrierServices(int carrierId)
		{
			var parameter = new SqlParameter("@CarrierID", carrierId);

			return this.ExecuteAndReturnDataSet("GetServiceAlternatesByCarrier", parameter);
		}

		public int DeleteAlternativeCarrierService(int alternativeCarrierServiceId)
		{
			return this.ExecuteDeleteQuery("DeleteAlternativeCarrierService", "@ID", alternativeCarrierServiceId);
		}

		public int SetAlternativeCarrierService(int alternativeCarrierServiceId, int serviceId, int alternativeServiceId, int priority)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				new SqlParameter("@ID", alternativeCarrierServiceId) { Direction = ParameterDirection.InputOutput },
				new SqlParameter("@CarrierServiceID", serviceId),
				new SqlParameter("@CarrierServiceAlternateID", alternativeServiceId),
				new SqlParameter("@Priority", priority)
			};

			if (this.ExecuteCmd("SetAlternativeCarrierService", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		/// <summary>
		/// ExecuteCmd's result is discarded, so callers get no signal of whether the procedure
		/// succeeded.
		/// </summary>
		public void SetAddressValidators(string location)
		{
			SqlParameter parameter = NullableSqlParameter.Create("@Location", location);
			this.ExecuteCmd("SetAddressValidators", parameter);
		}

		/// <summary>
		/// Uses the same cache switch as GetCarrierPackageTypes: useCache true selects a VeryLong
		/// sliding expiration.
		/// </summary>
		public DataSet GetAccount(int accountId, bool useCache = false)
		{
			var parameters = new List<SqlParameter>() {
				NullableSqlParameter.Create("@AccountID", accountId)
			};

			return this.ExecuteAndReturnDataSet("GetAccount", parameters, false, MethodCache.GetSlidingExpirationOrNone(useCache, MethodCache.SlidingExpiration.VeryLong));
		}

		public int DeleteAccount(int accountID)
		{
			return this.ExecuteDeleteQuery("DeleteAccount", "ID", accountID);
		}

		public int SetAccount(int accountID, string accountName, string accountNumber, int carrierID, string signatureReleaseNumber, string displayAccountNumber, int accountTypeId, int? packageNumberID, int? smartPostHubID, string mailerID, int trackingNumberID, string postalServicePassword, string postalServiceUserID, string entryFacilityZipCode, int manifestNumberRange, string bpodPassword, int? communicationType, string ssfFileVersionNumber = "1.3", string barcodeType = "Legacy", int currencyID = 150, bool CPPPriorityMailExpressEnabled = false, bool CPPPriorityMailEnabled = false, int CODCurrencyID = 0, string CarrierSettings = "", int? shipmentIdentifierID = null)
		{
			var parameters = new List<SqlParameter>() {
			new SqlParameter("@AccountID", accountID) { Direction = ParameterDirection.InputOutput },
			NullableSqlParameter.Create("@Description", accountName),
			new SqlParameter("@AccountNumber", accountNumber),
			new SqlParameter("@CarrierID", carrierID),
			NullableSqlParameter.Create("@SignatureReleaseNumber", signatureReleaseNumber),
			NullableSqlParameter.Create("@DisplayAccountNumber", displayAccountNumber),
			NullableSqlParameter.Create("@AccountTypeID", accountTypeId),
			NullableSqlParameter.Create("@PackageNumberID", packageNumberID),
			NullableSqlParameter.Create("@SmartPostHubID", smartPostHubID),
			NullableSqlParameter.Create("@MailerID", mailerID),
			NullableSqlParameter.Create("@TrackingNumberID", trackingNumberID),
			NullableSqlParameter.Create("@PostalServicePassword", postalServicePassword),
			NullableSqlParameter.Create("@PostalServiceUserID", postalServiceUserID),
			NullableSqlParameter.Create("@EntryFacilityZipCode", entryFacilityZipCode),
			NullableSqlParameter.Create("@ManifestNumberRange", manifestNumberRange),
			NullableSqlParameter.Create("@BPODPassword", bpodPassword),
			NullableSqlParameter.Create("@CommunicationType", communicationType),
			NullableSqlParameter.Create("@USPS_SSF_FileVersion",ssfFileVersionNumber),
			NullableSqlParameter.Create("@USPS_BarcodeFormat",barcodeType),
			NullableSqlParameter.Create("@CurrencyCodeID",currencyID),
			new SqlParameter("@CPPPriorityMailExpressEnabled", CPPPriorityMailExpressEnabled),
			new SqlParameter("@CPPPriorityMailEnabled", CPPPriorityMailEnabled),			
			NullableSqlParameter.Create("@CODCurrencyCodeID", CODCurrencyID),
			NullableSqlParameter.Create("@CarrierSettings", CarrierSettings),
			NullableSqlParameter.Create("@ShipmentIdentifierID", shipmentIdentifierID)
			};

			if (this.ExecuteCmd("SetAccount", parameters))
			{
				return (int)parameters[0].Value;
			}
			return 0;
		}

		public DataSet GetAccounts(int carrierId)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@CarrierID", carrierId)
			};

			return this.ExecuteAndReturnDataSet("GetAccounts", parameters);
		}

		/// <summary>
		/// Works like SearchCarriers with the carrier ID added as a fourth parameter. The search
		/// text and paging values pass through unchecked.
		/// </summary>
		public DataSet SearchAccounts(string searchExpression, int start, int limit, int carrierId)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() 
			{
				NullableSqlParameter.Create("@SearchExpression", searchExpression),
				new SqlParameter("@Start", start),
				new SqlParameter("@Limit", limit),
				NullableSqlParameter.Create("@CarrierID", carrierId)
			};

			return this.ExecuteAndReturnDataSet("SearchAccounts", parameters);
		}

		/// <summary>
		/// Returns the configuration rows the procedure selects for one account. Unlike GetAccount,
		/// it offers no cache option.
		/// </summary>
		public DataSet GetAccountConfigurationSettings(int accountID)
		{
			List<SqlParameter> parameters = new List<SqlParameter>() {
				NullableSqlParameter.Create("@AccountID", accountID)
			};

			return this.ExecuteAndReturnDataSet("GetAccountConfigurationSettings", parameters);
		}
	}
}
