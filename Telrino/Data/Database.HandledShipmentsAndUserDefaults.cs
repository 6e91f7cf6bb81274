/*
 * Data-access methods on the partial Database class that write handled shipments, pickups, package
 * references, record identifiers and package history through stored procedures. They also read
 * back shipment IDs, package IDs, carrier-function data and user defaults. Insert methods return
 * the new row's ID from an int output parameter, which is read after the procedure has run. Some
 * methods build a parameter list and hand it to ExecuteCmd or ExecuteAndReturnDataSet. Others open
 * their own SqlConnection, log any exception through TelrinoLog instead of rethrowing, and return
 * 0 or null in that case. Most lookups check a MethodCache entry, keyed by method name plus the
 * call's arguments, before calling the database, and store only non-null results.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Data;
using System.Data.SqlClient;
using System.Web;

using Telrino.Common;
using Telrino.Classes.Logger;
using TelrinoLog = Telrino.Classes.Logger.TelrinoLog;

#endregion

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        #region Shipment Actions

        public int AddHandledShipment(
            bool isResidential,
            string countryCode,
            string organization,
            string address1,
            string address2,
            string address3,
            string city,
            string region,
            string postalCode,
            int carrierID,
            int carrierServiceID,
            DateTime shipmentDate,
            bool isReturn,
            string userName,
            int brokerID,
            string receiverIdentificationNumber,
            string ultimateDestinationCountryCode,
            bool senderReceiverRelated,
            double totalDutyValue,
            string aesTransactionNumber,
            string exportTransactionNumber,
            string estimatedDeliveryCode,
            string clientIdentifier,
            string estimatedDeliveryDayCode,int carrierServiceAlternateCount,
            int customerCarrierServicesID,
            string shippingNotes,
            string purchaseOrderNumber,
            string salesOrderNumber,
            int termsOfSale,
            int suggestedCarrierServiceID,
            string pickListNumber,
            bool receiverAddressModified,
            DateTime? orderDate,
            bool live,
            int shipmentGroupID,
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
            int customerID,
            string customerDUNS,
            string customerVendorNumber,
            string customerLocationIdentifier,
            int accountID,
            string shippingKey,
            string carrierName,
            int routeID,
            bool requiresASN,
            string shipmentDescription,
            string customCarrierCode,
            string bolNumber,
            string termsOfSaleConsigneeAccountNumber,
            string b13ATransactionNumber,
            int consolidatedShipmentID,
            string quoteIdentifier,
            string optionIdentifier,
            bool shipToHold,
            string shipmentIdentifier,
            bool IsWorldEase,
            int importerOfRecordID,
            bool masterBoL,
            string masterBolNumber,
            int worldEaseID,
            string brokerReference,
            string externalCarrierIdentifier,
            string externalServiceIdentifier,
            int meterID,
            int costCenterID,
            string costCenterCode,
            DateTime commitmentDate,
            int numberOfPieces,
            string externalReceiverID,
            int pouchID,
            string accountCode,
            string companyCode,
            int shipForUserID,
            string ShippingTrackingNumber,
            bool lithiumBattery,
            int returnType,
            string routeCode,
            int thirdPartyCarrierID,
            string weightUOM,
            string dimensionsUOM,
            string pickupInstructions,
            string hazardousOtherRequiredInformation,
            string hazardousInstructions,
            string hazardousAdditionalHandling,
            bool hazardousShipment,
            string thirdPartyHazardousReference,
            bool executionDisabled,
            int currencyCodeForPostageAddOnly = 0)
        {
            // Each field uses one of two wrappers. The core address fields, CarrierID, UserName
            // and most flags use new SqlParameter, while the optional fields use
            // NullableSqlParameter.Create. Keep a field's existing choice when editing, because
            // the two wrappers are not shown to behave alike.
            List<SqlParameter> parameterList = new List<SqlParameter>();

            // The new SqlParameter(name, value) form infers the SQL type from the CLR value, so a
            // bool such as isResidential is sent as a bit.
            parameterList.Add(new SqlParameter("@Residential", isResidential));
            parameterList.Add(new SqlParameter("@CountryCode", countryCode));
            parameterList.Add(new SqlParameter("@Organization", organization));
            // If address1 is null, SqlClient sends no value for @Address1. The procedure's default
            // then applies, or the call fails if it has none. An explicit SQL NULL would need
            // DBNull.Value.
            parameterList.Add(new SqlParameter("@Address1", address1));
            parameterList.Add(NullableSqlParameter.Create("@Address2", address2));
            parameterList.Add(NullableSqlParameter.Create("@Address3", address3));
            parameterList.Add(new SqlParameter("@City", city));
            parameterList.Add(new SqlParameter("@Region", region));
            parameterList.Add(new SqlParameter("@PostalCode", postalCode));
            parameterList.Add(new SqlParameter("@CarrierID", carrierID));
            parameterList.Add(NullableSqlParameter.Create("@CarrierServiceID", carrierServiceID));
            // ShipmentDate is bound as given, with the extra true argument. OrderDate and
            // CommitmentDate, by contrast, are first passed through DateInUserTimeZone.
            parameterList.Add(NullableSqlParameter.Create("@ShipmentDate", shipmentDate, true));
            parameterList.Add(new SqlParameter("@IsReturn", isReturn));
            parameterList.Add(new SqlParameter("@UserName", userName));
            parameterList.Add(NullableSqlParameter.Create("@BrokerID", brokerID));
            parameterList.Add(NullableSqlParameter.Create("@ReceiverIdentificationNumber", receiverIdentificationNumber));
            parameterList.Add(NullableSqlParameter.Create("@UltimateDestinationCountryCode", ultimateDestinationCountryCode));
            parameterList.Add(new SqlParameter("@SenderReceiverRelated", senderReceiverRelated));
            // TotalDutyValue is a double and gets the same extra true argument as ShipmentDate.
            parameterList.Add(NullableSqlParameter.Create("@TotalDutyValue", totalDutyValue, true));
            parameterList.Add(NullableSqlParameter.Create("@AESTransactionNumber", aesTransactionNumber));
            parameterList.Add(NullableSqlParameter.Create("@ExportTransactionNumber", exportTransactionNumber));
            parameterList.Add(NullableSqlParameter.Create("@EstimatedDeliveryCode", estimatedDeliveryCode));
            parameterList.Add(NullableSqlParameter.Create("@ClientIdentifier", clientIdentifier));
            parameterList.Add(NullableSqlParameter.Create("@EstimatedDeliveryDayCode", estimatedDeliveryDayCode));
            // CarrierServiceAlternateCount uses a plain SqlParameter, so a count of 0 is sent as
            // 0. Because the argument is an int variable rather than a literal 0, the (string,
            // object) constructor is chosen and not the SqlDbType overload.
            parameterList.Add(new SqlParameter("@CarrierServiceAlternateCount", carrierServiceAlternateCount));
            parameterList.Add(NullableSqlParameter.Create("@CustomerCarrierServicesID", customerCarrierServicesID));
            parameterList.Add(NullableSqlParameter.Create("@ShippingNotes", shippingNotes));
            parameterList.Add(NullableSqlParameter.Create("@PurchaseOrderNumber", purchaseOrderNumber));
            parameterList.Add(NullableSqlParameter.Create("@SalesOrderNumber", salesOrderNumber));
            // The termsOfSale argument binds to @TermsOfSaleTypeID, not to a parameter named after
            // it.
            parameterList.Add(NullableSqlParameter.Create("@TermsOfSaleTypeID", termsOfSale));
            parameterList.Add(NullableSqlParameter.Create("@SuggestedCarrierServiceID", suggestedCarrierServiceID));
            parameterList.Add(NullableSqlParameter.Create("@PickListNumber", pickListNumber));
            // receiverAddressModified binds to @AddressModified.
            parameterList.Add(new SqlParameter("@AddressModified", receiverAddressModified));
            // orderDate is the only nullable date here. It goes through DateInUserTimeZone and
            // then Create with two false arguments, whereas CommitmentDate gets only one.
            parameterList.Add(NullableSqlParameter.Create("@OrderDate",DateInUserTimeZone(orderDate),false,false));
            parameterList.Add(new SqlParameter("@Live", live));
            parameterList.Add(NullableSqlParameter.Create("@ShipmentGroupID", shipmentGroupID));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToName", returnToName));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToOrganization", returnToOrganization));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToAddress1", returnToAddress1));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToAddress2", returnToAddress2));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToAddress3", returnToAddress3));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToCity", returnToCity));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToRegion", returnToRegion));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToPostalCode", returnToPostalCode));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToCountryCode", returnToCountryCode));
            parameterList.Add(NullableSqlParameter.Create("@ReturnToPhone", returnToPhone));
            parameterList.Add(NullableSqlParameter.Create("@CustomerID", customerID));
            parameterList.Add(NullableSqlParameter.Create("@CustomerDUNS", customerDUNS));
            parameterList.Add(NullableSqlParameter.Create("@CustomerVendorNumber", customerVendorNumber));
            parameterList.Add(NullableSqlParameter.Create("@CustomerLocationIdentifier", customerLocationIdentifier));
            parameterList.Add(NullableSqlParameter.Create("@AccountID", accountID));
            parameterList.Add(NullableSqlParameter.Create("@ShippingKey", shippingKey));
            parameterList.Add(NullableSqlParameter.Create("@CarrierName", carrierName));
            parameterList.Add(NullableSqlParameter.Create("@RouteID", routeID));
            parameterList.Add(new SqlParameter("@RequiresASN", requiresASN));
            parameterList.Add(NullableSqlParameter.Create("@ShipmentDescription", shipmentDescription));
            parameterList.Add(NullableSqlParameter.Create("@CustomCarrierCode", customCarrierCode));
            parameterList.Add(NullableSqlParameter.Create("@BoLNumber", bolNumber));
            parameterList.Add(NullableSqlParameter.Create("@TermsOfSaleConsigneeAccountNumber", termsOfSaleConsigneeAccountNumber));
            parameterList.Add(NullableSqlParameter.Create("@B13ATransactionNumber", b13ATransactionNumber));
            parameterList.Add(NullableSqlParameter.Create("@ConsolidatedShipmentID", consolidatedShipmentID));
            parameterList.Add(NullableSqlParameter.Create("@QuoteIdentifier", quoteIdentifier));
            parameterList.Add(NullableSqlParameter.Create("@OptionIdentifier", optionIdentifier));
            parameterList.Add(new SqlParameter("@ShipToHold", shipToHold));
            parameterList.Add(NullableSqlParameter.Create("@ShipmentIdentifier", shipmentIdentifier));
            parameterList.Add(new SqlParameter("@IsWorldEase", IsWorldEase));
            parameterList.Add(NullableSqlParameter.Create("@ImporterOfRecordID", importerOfRecordID));
            parameterList.Add(new SqlParameter("@MasterBoL", masterBoL));
            parameterList.Add(NullableSqlParameter.Create("@MasterBolNumber", masterBolNumber));
            parameterList.Add(NullableSqlParameter.Create("@WorldEaseID", worldEaseID));
            parameterList.Add(NullableSqlParameter.Create("@BrokerReference", brokerReference));
            parameterList.Add(NullableSqlParameter.Create("@ExternalCarrierIdentifier", externalCarrierIdentifier));
            parameterList.Add(NullableSqlParameter.Create("@ExternalServiceIdentifier", externalServiceIdentifier));
            parameterList.Add(NullableSqlParameter.Create("@MeterID", meterID));
            parameterList.Add(NullableSqlParameter.Create("@CostCenterID", costCenterID));
            parameterList.Add(NullableSqlParameter.Create("@CostCenterCode", costCenterCode));
            // commitmentDate is non-nullable but is still converted by DateInUserTimeZone before
            // binding, the same as OrderDate.
            parameterList.Add(NullableSqlParameter.Create("@CommitmentDate", DateInUserTimeZone(commitmentDate),false));
            parameterList.Add(NullableSqlParameter.Create("@NumberOfPieces", numberOfPieces));
            parameterList.Add(NullableSqlParameter.Create("@ExternalReceiverID", externalReceiverID));
            parameterList.Add(NullableSqlParameter.Create("@PouchID", pouchID));
            parameterList.Add(NullableSqlParameter.Create("@AccountCode", accountCode));
            parameterList.Add(NullableSqlParameter.Create("@CompanyCode", companyCode));
            parameterList.Add(NullableSqlParameter.Create("@ShipForUserID", shipForUserID));
            parameterList.Add(NullableSqlParameter.Create("@ShippingTrackingNumber", ShippingTrackingNumber));
            // LithiumBattery is a bool but, unlike the other flags, goes through
            // NullableSqlParameter.Create rather than new SqlParameter.
            parameterList.Add(NullableSqlParameter.Create("@LithiumBattery", lithiumBattery));
            parameterList.Add(NullableSqlParameter.Create("@ReturnType", returnType));
            // routeCode binds to @RoutingCode, while routeID was bound to @RouteID above.
            parameterList.Add(NullableSqlParameter.Create("@RoutingCode", routeCode));
            parameterList.Add(NullableSqlParameter.Create("@ThirdPartyCarrierID", thirdPartyCarrierID));
            // This parameter is added here, out of signature order. When the caller omits it, the
            // default 0 is passed to Create.
            parameterList.Add(NullableSqlParameter.Create("@CurrencyCodeForPostageAddOnly", currencyCodeForPostageAddOnly));
            parameterList.Add(NullableSqlParameter.Create("@WeightUOM", weightUOM));
            parameterList.Add(NullableSqlParameter.Create("@DimensionsUOM", dimensionsUOM));
            parameterList.Add(NullableSqlParameter.Create("@PickupInstructions", pickupInstructions));
            parameterList.Add(NullableSqlParameter.Create("@HazardousOtherRequiredInformation", hazardousOtherRequiredInformation));
            parameterList.Add(NullableSqlParameter.Create("@HazardousInstructions", hazardousInstructions));
            parameterList.Add(NullableSqlParameter.Create("@HazardousAdditionalHandling", hazardousAdditionalHandling));
            // HazardousShipment is a plain bit, while the hazardous text fields around it go
            // through Create.
            parameterList.Add(new SqlParameter("@HazardousShipment", hazardousShipment));
            parameterList.Add(NullableSqlParameter.Create("@ThirdPartyHazardousReference", thirdPartyHazardousReference));

            // Created with an explicit SqlDbType.Int and no value, so it can be marked Output and
            // filled by the procedure with the new shipment's ID.
            SqlParameter shipmentIDParam = new SqlParameter("@ShipmentID", SqlDbType.Int);
            // ExecutionDisabled is the last input parameter. It is sent as a plain bit.
            parameterList.Add(new SqlParameter("@ExecutionDisabled", executionDisabled));
            // Without Output direction, SqlClient would send @ShipmentID as an input and never
            // copy the procedure's value back, leaving Value unset.
            shipmentIDParam.Direction = ParameterDirection.Output;
            parameterList.Add(shipmentIDParam);
            
            // The output value is filled only once this call has run the procedure, so the read
            // below must stay after it.
            ExecuteCmd("AddHandledShipment", parameterList,true);

            // The unboxing cast requires the procedure to leave an int in @ShipmentID. If it is
            // DBNull the cast throws InvalidCastException, and if it is null it throws
            // NullReferenceException; either goes straight to the caller.
            return (int)shipmentIDParam.Value;
        }
         

        public int AddHandledPickup(
            string userName,
            bool live,
            int accountID,
            int historyStateID,
            int carrierID,
            int carrierServicesID,
            string carrierName,
            DateTime pickupDate,
            string pickupAfterTime,
            string pickupBeforeTime,
            int numberOfPieces,
            double totalWeight,
            string pickupInstructions,
            string pickupReference,
            string pickupWaybillNumber,
            string confirmationEmailOne,
            string confirmationEmailTwo,
            string name,
            string companyName,
            string street,
            string locale,
            string other,
            string city,
            string region,
            string postalCode,
            string country,
            bool residential,
            string email,
            string phone,
            string pickupRequestNumber,
            string pickupLocationReference,
            string auxiliaryReference,
            double totalCost)
        {
            // Declared before the try so the finally block can reach it. If the constructor
            // throws, conn stays null and the null check skips Close.
            SqlConnection conn = null;
            // Stays 0 unless the procedure runs and its output is read successfully.
            int newPickupID=0;
            try
            {                
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddHandledPickup", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(NullableSqlParameter.Create("@UserName", userName));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Live", live));
                cmd.Parameters.Add(NullableSqlParameter.Create("@AccountID", accountID));
                // HistoryStateID alone uses AddWithValue, so it is always sent as the given int.
                cmd.Parameters.AddWithValue("@HistoryStateID", historyStateID);
                cmd.Parameters.Add(NullableSqlParameter.Create("@CarrierID", carrierID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CarrierServicesID", carrierServicesID));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CarrierName", carrierName));
                // PickupDate gets the same extra true argument as ShipmentDate and, like it, is
                // not converted by DateInUserTimeZone.
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupDate", pickupDate, true));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupAfterTime", pickupAfterTime));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupBeforeTime", pickupBeforeTime));
                cmd.Parameters.Add(NullableSqlParameter.Create("@NumberOfPieces", numberOfPieces));
                // TotalWeight and TotalCost are doubles passed through Create, like every field
                // here except HistoryStateID.
                cmd.Parameters.Add(NullableSqlParameter.Create("@TotalWeight", totalWeight));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupInstructions", pickupInstructions));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupReference", pickupReference));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupWaybillNumber", pickupWaybillNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ConfirmationEmailOne", confirmationEmailOne));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ConfirmationEmailTwo", confirmationEmailTwo));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Name", name));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CompanyName", companyName));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Street", street));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Locale", locale));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Other", other));
                cmd.Parameters.Add(NullableSqlParameter.Create("@City", city));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Region", region));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Country", country));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Residential", residential));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Email", email));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Phone", phone));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupRequestNumber", pickupRequestNumber));
                cmd.Parameters.Add(NullableSqlParameter.Create("@PickupLocationReference", pickupLocationReference));
                cmd.Parameters.Add(NullableSqlParameter.Create("@AuxiliaryReference", auxiliaryReference));
                cmd.Parameters.Add(NullableSqlParameter.Create("@TotalCost", totalCost));

                // Add(name, SqlDbType) returns the new parameter, so its Direction can be set in
                // the same statement.
                cmd.Parameters.Add("@PickupID", System.Data.SqlDbType.Int).Direction = ParameterDirection.Output;

                // The connection is opened only after every parameter is built, so it is held just
                // for the execute.
                conn.Open();
                cmd.ExecuteNonQuery();

                // Read back by name after ExecuteNonQuery. If the procedure leaves it DBNull, the
                // cast throws, and the catch turns that into a 0 return.
                newPickupID = (int)cmd.Parameters["@PickupID"].Value;

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the caller sees only the 0 left in
                // newPickupID.
                TelrinoLog.WriteException(ex);
            }
            finally
            {
                if (conn != null)
                {
                    // Runs on both success and failure, so the connection is released even when
                    // ExecuteNonQuery or the cast throws.
                    conn.Close();
                }
            }
            return newPickupID;
        }

        
         

        /// <summary>
        /// Attaches a reference string to a package through the AddPackageReference procedure.
        /// Errors are logged and not rethrown, so the caller gets no signal when nothing was saved.
        /// </summary>
        public void AddPackageReference(int packageId,string packageReference)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(ConnectionString);
                SqlCommand cmd = new SqlCommand("AddPackageReference", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PackageID", packageId);
                // If packageReference is null, AddWithValue leaves Value null. SqlClient then
                // sends no value, and any resulting procedure error is caught and logged below.
                cmd.Parameters.AddWithValue("@PackageReference", packageReference);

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
                    // Closed in finally, so the connection is released whether or not the
                    // procedure succeeded.
                    conn.Close();
                }
            }
        }

        public int AddRecordIdentifier(
            int shipmentID,
            int packageID,
            int eeiFilingID,
            int contentID,
            int packItemID,
            int pendingID,
            bool pendingPackageLevel,
            int orderID,
            int pickListID,
            string key1,
            string key2,
            string key3,
            string key4,
            string key5,
            string key6)
        {  
            // Every ID and key goes through NullableSqlParameter.Create; only pendingPackageLevel
            // uses a plain SqlParameter.
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(NullableSqlParameter.Create("@ShipmentID", shipmentID));
            parameterList.Add(NullableSqlParameter.Create("@PackageID", packageID));
            parameterList.Add(NullableSqlParameter.Create("@EEIFilingID", eeiFilingID));
            parameterList.Add(NullableSqlParameter.Create("@ContentID", contentID));
            parameterList.Add(NullableSqlParameter.Create("@PackItemID", packItemID));
            parameterList.Add(NullableSqlParameter.Create("@PendingID", pendingID));
            parameterList.Add(new SqlParameter("@PendingPackageLevel", pendingPackageLevel));
            parameterList.Add(NullableSqlParameter.Create("@OrderID", orderID));
            parameterList.Add(NullableSqlParameter.Create("@PickListID", pickListID));
            parameterList.Add(NullableSqlParameter.Create("@Key1", key1));
            parameterList.Add(NullableSqlParameter.Create("@Key2", key2));
            parameterList.Add(NullableSqlParameter.Create("@Key3", key3));
            parameterList.Add(NullableSqlParameter.Create("@Key4", key4));
            parameterList.Add(NullableSqlParameter.Create("@Key5", key5));
            parameterList.Add(NullableSqlParameter.Create("@Key6", key6));

            // The local is named shipmentIDParam but carries @RecordIdentifierID. It is an int
            // output parameter filled by the procedure.
            SqlParameter shipmentIDParam = new SqlParameter("@RecordIdentifierID", SqlDbType.Int);
            shipmentIDParam.Direction = ParameterDirection.Output;
            parameterList.Add(shipmentIDParam);
            
            // Unlike AddHandledShipment, ExecuteCmd is called here without the third argument.
            ExecuteCmd("AddRecordIdentifier", parameterList);

            // Same rule as in AddHandledShipment: the procedure must set an int, otherwise the
            // cast throws to the caller.
            return (int)shipmentIDParam.Value;
        }


        /// <summary>
        /// Convenience overload that records package history with no user name and no signer.
        /// </summary>
        public void AddPackageHistory(
           int packageID,
           int historyStateID,
           string location,
           DateTime dateOccurred,
           string description)
        {
            // Forwards String.Empty for both userName and signedForBy. userName is a plain
            // SqlParameter, so it is sent as an empty string rather than left unsent.
            AddPackageHistory(packageID, historyStateID, location, dateOccurred, description, String.Empty, String.Empty); 
        }
        /// <summary>
        /// Records a change in the state of the specified package.
        /// </summary>
        public void AddPackageHistory(
            int packageID,
            int historyState,
            string location,
            DateTime dateOccurred,
            string description,
            string userName,
            string signedForBy)
        {            
            // No output parameter and no try/catch, so this method returns nothing and lets
            // ExecuteCmd's behaviour on failure stand.
            List<SqlParameter> parameterList = new List<SqlParameter>();

            parameterList.Add(new SqlParameter("@PackageID", packageID));
            // The historyState argument binds to @HistoryStateID.
            parameterList.Add(new SqlParameter("@HistoryStateID", historyState));
            parameterList.Add(NullableSqlParameter.Create("@Location", location));
            // dateOccurred is converted by DateInUserTimeZone before binding, using the same
            // single false argument as CommitmentDate.
            parameterList.Add(NullableSqlParameter.Create("@DateOccurred", DateInUserTimeZone(dateOccurred),false));
            parameterList.Add(NullableSqlParameter.Create("@Description", description));
            // A null userName here would leave the parameter unsent; the short overload avoids
            // this by passing String.Empty.
            parameterList.Add(new SqlParameter("@UserName", userName));
            parameterList.Add(NullableSqlParameter.Create("@SignedForBy", signedForBy));
            
            ExecuteCmd("AddPackageHistory", parameterList);
        }


        /// <summary>
        /// Maps a package ID to its shipment ID. It checks a MethodCache entry first and falls back
        /// to the GetShipmentID procedure on a miss. Returns 0 when no row is found, when the
        /// scalar is DBNull, or on any exception.
        /// </summary>
        public int GetShipmentIDByID(int packageID)
        {
            int result = 0;
            try
            {
                // The key criterion is the package ID as a string, so package 42 uses "42" and
                // each package has its own cache entry.
                MethodCache cacheManager = new MethodCache(base.Cache, base.CacheKey, "GetShipmentIDByID", packageID.ToString());

                object cacheValue = cacheManager.Get();

                // A cache hit returns without opening a connection.
                if (cacheValue != null)
                {
                    result = (int)cacheValue;
                }
                else
                {
                    SqlConnection conn = null;
                    try
                    {
                        conn = new SqlConnection(ConnectionString);
                        SqlCommand cmd = new SqlCommand("GetShipmentID", conn);
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@PackageID", packageID);

                        conn.Open();

                        // ExecuteScalar returns null when the result has no rows and DBNull.Value
                        // when the first column is NULL. The DBNull case passes the null check,
                        // makes the cast throw, and is logged by the inner catch, leaving result
                        // at 0.
                        cacheValue = cmd.ExecuteScalar();
                        if (cacheValue != null)
                        {
                            result = (int)cacheValue;
                            // Only a non-null scalar is cached, with Short sliding expiration, so
                            // a package with no shipment is queried again on every call.
                            cacheManager.Insert(result, MethodCache.SlidingExpiration.Short);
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
                // The outer catch covers exceptions from building the MethodCache, from Get, and
                // from casting a cached value.
                TelrinoLog.WriteException(ex);
            }

            return result;
        }

        /// <summary>
        /// Marks a package void through the VoidPackage procedure for the given user. It gives no
        /// result either way, because invalid input is skipped silently and database errors are
        /// logged and swallowed.
        /// </summary>
        public void VoidPackage(
            int packageID,
            string userName)
        {
            // A packageID of 0 or less, or a null or empty userName, skips the database entirely.
            if ((packageID > 0) && 
                (!String.IsNullOrEmpty(userName)))
            {
                SqlConnection conn = null;
                try
                {
                    conn = new SqlConnection(ConnectionString);
                    SqlCommand cmd = new SqlCommand("VoidPackage", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@PackageID", packageID);
                    cmd.Parameters.AddWithValue("@UserName", userName);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // Logged and not rethrown, so a failed void looks the same to the caller as a
                    // successful one.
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

        /// <summary>
        /// Returns the package ID for a reference string. The new modifier hides the inherited
        /// GetPackageIDByRef, so calls made through a DatabaseCore-typed reference reach the base
        /// member, not this one.
        /// </summary>
        public new int GetPackageIDByRef(string packageReference, bool includeArchivedData = false)
        {
            int result = 0;
            try
            {
                // A null or empty reference returns 0 without any cache or database access.
                if (!String.IsNullOrEmpty(packageReference))
                {
                    StringCollection criteria = new StringCollection();
                    criteria.Add(packageReference);
                    // The flag is part of the key as "True" or "False". For example, reference
                    // "PKG1" gives the criteria ["PKG1","False"] or ["PKG1","True"], so archived
                    // and non-archived lookups are cached separately.
                    criteria.Add(includeArchivedData.ToString());
                    MethodCache cacheManager = new MethodCache(base.Cache, base.CacheKey, "GetPackageIDByRef", criteria);

                    object cacheValue = cacheManager.Get();

                    if (cacheValue != null)
                    {
                        result = (int)cacheValue;
                    }
                    else
                    {
                        SqlConnection conn = null;

                        try
                        {
                            conn = new SqlConnection(ConnectionString);
                            SqlCommand cmd = new SqlCommand("GetPackageIDByRef", conn);
                            cmd.CommandType = CommandType.StoredProcedure;

                            cmd.Parameters.AddWithValue("@PackageReference", packageReference);
                            cmd.Parameters.AddWithValue("@IncludeArchivedData", includeArchivedData);

                            conn.Open();

                            // Same scalar rules as in GetShipmentIDByID: no row gives null and 0,
                            // while a DBNull value throws inside the try, is logged, and gives 0.
                            cacheValue = cmd.ExecuteScalar();
                            if (cacheValue != null)
                            {
                                result = (int)cacheValue;
                                // Only found IDs are cached, with Short expiration, so unknown
                                // references always go back to the procedure.
                                cacheManager.Insert(result, MethodCache.SlidingExpiration.Short);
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
            }
            catch (Exception ex)
            {
                // Catches exceptions from building the cache key or reading the cache, so the
                // method itself never throws.
                TelrinoLog.WriteException(ex);
            }

            return result;
        }

        

        #endregion

        #region GetCarrierFunction
        /// <summary>
        /// Returns the DataSet from the GetCarrierFunction procedure for a carrier and function, or
        /// null on failure. The cache is read only when useCache is true, but every non-null result
        /// is stored with Long expiration regardless. A call with useCache false therefore
        /// refreshes the entry that later cached calls will read.
        /// </summary>
        public DataSet GetCarrierFunction(int carrierID, int functionID, bool useCache = false)
        {
            DataSet result = null;
            try
            {
                StringCollection criteria = new StringCollection();
                // A carrierID of 0 is left out of the key. (0, 5) gives ["5"] and (12, 5) gives
                // ["12","5"], and the differing element counts keep the two entries apart.
                if (carrierID != 0)
                {
                    criteria.Add(carrierID.ToString());
                }
                criteria.Add(functionID.ToString());

                MethodCache cacheManager = new MethodCache(base.Cache, base.CacheKey, "GetCarrierFunction", criteria);

                // Starting at null means a call with useCache false always falls through to the
                // database.
                object cacheValue = null;
                if (useCache)
                {
                    cacheValue=cacheManager.Get();
                }

                if (cacheValue != null)
                {
                    result = (System.Data.DataSet)cacheValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[2];
                    // carrierID is still sent to the procedure when it is 0, through Create; only
                    // the cache key omits it.
                    parameters[0] = NullableSqlParameter.Create("@CarrierID", carrierID);
                    parameters[1] = NullableSqlParameter.Create("@FunctionID", functionID);

                    // Caching here is done by cacheManager; the helper is given
                    // SlidingExpiration.None.
                    result = ExecuteAndReturnDataSet("GetCarrierFunction", parameters, false, MethodCache.SlidingExpiration.None);

                    if (result != null)
                    {
                        // A null result is not cached, so the next call queries the procedure
                        // again.
                        cacheManager.Insert(result, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and result is returned as whatever it held, which is
                // null if the failure happened before assignment.
                TelrinoLog.WriteException(ex);
            }

            return result;
        }
        #endregion

        #region GetUserDefaults

        /// <summary>
        /// Loads cost-center user defaults for one carrier, user, function and account. Results are
        /// cached per combination with Long expiration, and the method returns null when the helper
        /// yields null or anything throws.
        /// </summary>
        public DataSet GetCostCenterUserDefaults(int carrierID, string userName, int function, int accountID)
        {
            DataSet result = null;
            try
            {
                // The key uses all four arguments in this order. For example, (3, userName, 2, 0)
                // gives ["3", userName, "2", "0"], so changing the order or the set of arguments
                // changes every key.
                StringCollection criteria = new StringCollection();
                criteria.Add(carrierID.ToString());
                // StringCollection accepts a null userName, so a null user still produces a key.
                criteria.Add(userName);
                criteria.Add(function.ToString());
                criteria.Add(accountID.ToString());

                MethodCache cacheManager = new MethodCache(base.Cache, base.CacheKey, "GetCostCenterUserDefaults", criteria);

                object cacheValue = cacheManager.Get();

                if (cacheValue != null)
                {
                    result = (DataSet)cacheValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[4];
                    // CarrierID, UserName and FunctionID use plain SqlParameter; only AccountID
                    // goes through Create.
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@UserName", userName);
                    parameters[2] = new SqlParameter("@FunctionID", function);
                    parameters[3] = NullableSqlParameter.Create("@AccountID", accountID);

                    // ExecuteAndReturnDataSet is given SlidingExpiration.None because this method
                    // does its own caching below.
                    result = ExecuteAndReturnDataSet("GetCostCenterUserDefaults", parameters, false, MethodCache.SlidingExpiration.None);

                    if (result != null)
                    {
                        // Only a non-null DataSet is stored.
                        cacheManager.Insert(result, MethodCache.SlidingExpiration.Long);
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
        /// Follows the same pattern as GetCostCenterUserDefaults but filters by account type. It
        /// uses its own method name in the key, so equal numbers passed as account type and as
        /// account ID never share an entry.
        /// </summary>
        public DataSet GetUserDefaultsByAccountType(int carrierID, string userName, int function, int accountType)
        {
            DataSet result = null;
            try
            {
                StringCollection criteria = new StringCollection();
                criteria.Add(carrierID.ToString());
                criteria.Add(userName);
                criteria.Add(function.ToString());
                // For example, accountType 4 contributes "4" as the last key element.
                criteria.Add(accountType.ToString());

                MethodCache cacheManager = new MethodCache(base.Cache, base.CacheKey, "GetUserDefaultsByAccountType", criteria);

                object cacheValue = cacheManager.Get();

                if (cacheValue != null)
                {
                    result = (DataSet)cacheValue;
                }
                else
                {
                    SqlParameter[] parameters = new SqlParameter[4];
                    parameters[0] = new SqlParameter("@CarrierID", carrierID);
                    parameters[1] = new SqlParameter("@UserName", userName);
                    parameters[2] = new SqlParameter("@FunctionID", function);
                    // The accountType argument binds to @AccountTypeID and, like AccountID in the
                    // sibling methods, goes through Create.
                    parameters[3] = NullableSqlParameter.Create("@AccountTypeID", accountType);

                    result = ExecuteAndReturnDataSet("GetUserDefaultsByAccountType", parameters, false, MethodCache.SlidingExpiration.None);

                    if (result != null)
                    {
                        // Null results are not cached and are retried on the next call.
                        cacheManager.Insert(result, MethodCache.SlidingExpiration.Long);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the caller gets null.
                TelrinoLog.WriteException(ex);
            }

            return result;
        }


        /// <summary>
        /// Loads user defaults without a local MethodCache or try/catch. It relies on
        /// ExecuteAndReturnDataSet, which is handed SlidingExpiration.Long instead of None as in
        /// the cached siblings.
        /// </summary>
        public DataSet GetUserDefaults(int carrierID, string userName, int function, int accountID)
        {
            List<SqlParameter> parameterList = new List<SqlParameter>();
            parameterList.Add(new SqlParameter("@CarrierID", carrierID));
            parameterList.Add(new SqlParameter("@UserName", userName));
            parameterList.Add(new SqlParameter("@FunctionID", function));
            // AccountID goes through Create while the other three are plain, matching
            // GetCostCenterUserDefaults.
            parameterList.Add(NullableSqlParameter.Create("@AccountID", accountID));
            return ExecuteAndReturnDataSet("GetUserDefaults", parameterList, false, MethodCache.SlidingExpiration.Long);
        }

        #endregion
    
    }
}
