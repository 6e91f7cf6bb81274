/*
 * Maps each client-side data request onto one stored procedure call through the helpers inherited
 * from DatabaseCore. Read methods build their parameters and return the DataSet from
 * ExecuteAndReturnDataSet. Delete methods pass a single key to ExecuteDeleteQuery and return its
 * int. Save methods send the record id as an InputOutput parameter and run ExecuteCmd; if it
 * reports success they return the id the procedure left in that parameter, and 0 if it does not.
 * Optional values go through NullableSqlParameter.Create and required ones through a plain
 * SqlParameter, and the methods here keep no state of their own between calls.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;

namespace Telrino.Data
{
    /// <summary>
    /// This class contains all of Client/Application Data methods for the
    /// Telrino.Web namespace. All methods use SqlClient data helper methods
    /// contained in the base class for accessing data providers and managing
    /// connection, parameter discovery and caching. Note that this is a
    /// partial class. The DB interaction methods are contained within a 
    /// common database base class and a provider specific sub class that 
    /// implement functionality specific to each datacase provider. All
    /// methods are wrapped as stored procedures.
    /// </summary>
    public partial class Database : DatabaseCore
    {
        #region Address

        /// <summary>
        /// Sends typeId as a plain SqlParameter, so the value goes to GetAddressCodes exactly as
        /// given, zero included. GetAddress below instead routes its id through the nullable
        /// helper.
        /// </summary>
        public DataSet GetAddressCodes(int typeId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            sqlParams.Add(new SqlParameter("@TypeID", typeId));

            return ExecuteAndReturnDataSet("GetAddressCodes", sqlParams, false);
        }

        public DataSet GetAddress(int addressId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // The address id goes through NullableSqlParameter.Create, so how a value such as 0
            // reaches the procedure is decided by that helper, not here.
            sqlParams.Add(NullableSqlParameter.Create("@AddressID", addressId));

            return ExecuteAndReturnDataSet("GetAddress", sqlParams, false);
            
        }

        /// <summary>
        /// Uses the ExecuteAndReturnDataSet overload that takes no parameters, because GetCountries
        /// needs no input.
        /// </summary>
        public DataSet GetCountries()
        {
            return ExecuteAndReturnDataSet("GetCountries", false);
        }

        #endregion

        #region Location

        public int DeleteLocation(int locationId)
        {
            return ExecuteDeleteQuery("DeleteLocation", "@LocationID", locationId, false);
        }

        /// <summary>
        /// Save/update a location
        /// </summary>
        /// <param name="locationID">the location id.</param>
        /// <param name="organizationID">the associated organization id.</param>
        /// <param name="localizationID">the associated localization id.</param>
        /// <param name="locationDescription">Location description.</param>
        /// <param name="SSCCLocationIdentifier">Location identifier used in label generation.</param>
        /// <param name="address1">Addess1</param>
        /// <param name="address2">Addess2</param>
        /// <param name="address3">Addess3</param>
        /// <param name="addressCity">Addess City</param>
        /// <param name="addressRegion">Addess Region</param>
        /// <param name="postalCode">Address Postal Code</param>
        /// <param name="countryCode">CountryMasterID3</param>
        /// <param name="useSameAddressReturn">USE same address for the return address?</param>
        /// <param name="returnAddress1">Address1 for the return address.</param>
        /// <param name="returnAddress2">Address2 for the return address.</param>
        /// <param name="returnAddress3">Address3 for the return address.</param>
        /// <param name="returnAddressCity">Address City for the return address.</param>
        /// <param name="returnAddressRegion">Address Region for the return address.</param>
        /// <param name="returnPostalCode">Postal Code for the return address.</param>
        /// <param name="returnCountryCode">CountryMasterID3 for the return address.</param>
        /// <param name="useSameAddressCOD">use the same address for COD?</param>
        /// <param name="codRemittanceCompany">Company name for the COD Remittance.</param>
        /// <param name="codRemittanceContactName">Contact Name for the COD Remittance.</param>
        /// <param name="codRemittancePhoneNumber">Phone Number for the COD Remittance.</param>
        /// <param name="codAddress1">Address 1 for the COD.</param>
        /// <param name="codAddress2">Address 2 for the COD.</param>
        /// <param name="codAddress3">Address 3 for the COD.</param>
        /// <param name="codAddressCity">Address City for the COD.</param>
        /// <param name="codAddressRegion">Address Region for the COD.</param>
        /// <param name="codPostalCode">Postal Code for the COD</param>
        /// <param name="codCountryCode">CountryMasterID3 for the COD</param>
        /// <param name="returnCompany">Company for the return address.</param>
        /// <param name="returnContactName">Contact Name for the return address.</param>
        /// <param name="returnPhoneNumber">Phone Number for the return address.</param>
        /// <param name="timezoneID">the Time Zone ID for this location.</param>
        /// <returns>the locationID, zero for failure.</returns>
        public int SetLocation(int locationID, int organizationID, int localizationID, string locationDescription, string SSCCLocationIdentifier,
            string address1, string address2, string address3, string addressCity, string addressRegion, string postalCode, string countryCode,
            bool useSameAddressReturn, string returnAddress1, string returnAddress2,
            string returnAddress3, string returnAddressCity, string returnAddressRegion, string returnPostalCode, string returnCountryCode,
            bool useSameAddressCOD, string codRemittanceCompany, string codRemittanceContactName, string codRemittancePhoneNumber,
            string codAddress1, string codAddress2, string codAddress3, string codAddressCity, string codAddressRegion, string codPostalCode, string codCountryCode,
            string returnCompany, string returnContactName, string returnPhoneNumber, int timezoneID)
        {

            // Builds the full parameter set in one list, runs SetLocation once and reads the id
            // back only after ExecuteCmd returns. The value of an InputOutput parameter is filled
            // in by the command, so reading it any earlier would still show the id that was passed
            // in.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter outLocationID = new SqlParameter("@LocationID", locationID);
            outLocationID.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(outLocationID);
            sqlParams.Add(new SqlParameter("@OrganizationID", organizationID));

            // The description and the SSCC location identifier may be absent, so both use the
            // nullable helper.
            sqlParams.Add(NullableSqlParameter.Create("@Description", locationDescription));
            sqlParams.Add(NullableSqlParameter.Create("@SSCCLocationIdentifier", SSCCLocationIdentifier));
            
            // The primary address splits in two. Address1, City, Region, PostalCode and
            // CountryCode use plain SqlParameter objects and are sent as given. Address2 and
            // Address3 go through the nullable helper because they are optional.
            sqlParams.Add(new SqlParameter("@Address1", address1));
            sqlParams.Add(NullableSqlParameter.Create("@Address2", address2));
            sqlParams.Add(NullableSqlParameter.Create("@Address3", address3));
            sqlParams.Add(new SqlParameter("@City", addressCity));
            sqlParams.Add(new SqlParameter("@Region", addressRegion));
            sqlParams.Add(new SqlParameter("@PostalCode", postalCode));
            sqlParams.Add(new SqlParameter("@CountryCode", countryCode));
            // localizationID is a plain int parameter, added here after the address fields rather
            // than in the method's parameter order.
            sqlParams.Add(new SqlParameter("@LocalizationID", localizationID));
            // useSameAddressReturn is sent under the name @UseSameAddress. The return-address
            // fields that follow are added whatever the flag's value, each through the nullable
            // helper, so the procedure receives both the flag and the fields.
            sqlParams.Add(new SqlParameter("@UseSameAddress", useSameAddressReturn));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnAddress1", returnAddress1));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnAddress2", returnAddress2));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnAddress3", returnAddress3));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnCity", returnAddressCity));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnRegion", returnAddressRegion));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnPostalCode", returnPostalCode));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnCountryCode", returnCountryCode));
            // timezoneID is a non-nullable int yet goes through NullableSqlParameter.Create, so
            // whether a 0 is sent as 0 or as a missing value depends on that helper's defaults.
            sqlParams.Add(NullableSqlParameter.Create("@TimezoneID", timezoneID));

            // The COD block mirrors the return block. A plain bool flag (@useSameAddressCOD,
            // written here in lower camel case) is followed by optional remittance contact and
            // address fields, all sent regardless of the flag.
            sqlParams.Add(new SqlParameter("@useSameAddressCOD", useSameAddressCOD));
            sqlParams.Add(NullableSqlParameter.Create("@CODRemittanceCompany", codRemittanceCompany));
            sqlParams.Add(NullableSqlParameter.Create("@CODRemittanceContactName", codRemittanceContactName));
            sqlParams.Add(NullableSqlParameter.Create("@CODRemittancePhoneNumber", codRemittancePhoneNumber));
            sqlParams.Add(NullableSqlParameter.Create("@CODAddress1", codAddress1));
            sqlParams.Add(NullableSqlParameter.Create("@CODAddress2", codAddress2));
            sqlParams.Add(NullableSqlParameter.Create("@CODAddress3", codAddress3));
            sqlParams.Add(NullableSqlParameter.Create("@CODCity", codAddressCity));
            sqlParams.Add(NullableSqlParameter.Create("@CODRegion", codAddressRegion));
            sqlParams.Add(NullableSqlParameter.Create("@CODPostalCode", codPostalCode));
            sqlParams.Add(NullableSqlParameter.Create("@CODCountryCode", codCountryCode));

            // The return company, contact and phone are added after the COD block even though they
            // belong to the return address.
            sqlParams.Add(NullableSqlParameter.Create("@ReturnCompany", returnCompany));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnContactName", returnContactName));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnPhoneNumber", returnPhoneNumber));


            // ExecuteCmd reports only success or failure; the new or existing id is taken from
            // outLocationID, not from the call's result.
            bool success = ExecuteCmd("SetLocation", sqlParams, false);
            if (success)
            {
                // The unboxing cast requires the procedure to have left an int in @LocationID. Any
                // other value, such as DBNull, makes the cast throw InvalidCastException instead
                // of returning 0.
                return (int)outLocationID.Value;
            }
            return 0;
        }

        /// <summary>
        /// Paged search: the expression may be absent and goes through the nullable helper. start
        /// and limit are passed through unchanged as plain ints, and the procedure decides what
        /// they select.
        /// </summary>
        public DataSet SearchLocations(string searchExpression, int start, int limit)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            sqlParams.Add(new SqlParameter("@Start", start));
            sqlParams.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchLocations", sqlParams, false);
        }

        /// <summary>
        /// Get the Location and Address/Client Details
        /// </summary>
        /// <param name="locationId">the location id.</param>
        /// <returns>The dataset with the data.</returns>
        public DataSet GetLocation(int locationId)
        {

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Unlike GetAddress, the location id is a plain SqlParameter, so the value is sent
            // exactly as passed.
            sqlParams.Add(new SqlParameter("@LocationID", locationId));

            return ExecuteAndReturnDataSet("GetLocation", sqlParams, false);
        }

        /// <summary>
        /// Get all of the locations.
        /// </summary>
        /// <returns>Dataset with the data..</returns>
        public DataSet GetLocations()
        {

            // Parameterless read of every location through the no-argument overload.
            return ExecuteAndReturnDataSet("GetLocations", false);
        }

        #endregion

        #region Custom Code Translation
        /// <summary>
        /// Delete an existing custom code translation.
        /// </summary>
        /// <param name="customCodeTranslationId">the ID of the translation to delete.</param>
        public int DeleteCustomCodeTranslation(int customCodeTranslationId)
        {
            // The key is named @CustomCodeID, matching the InputOutput parameter that
            // SetCustomCodeTranslation uses for the same record.
            return ExecuteDeleteQuery("DeleteCustomCodeTranslation", "@CustomCodeID", customCodeTranslationId, false);
        }

        public int SetCustomCodeTranslation(int customCodeTranslationId, int? carrierId, string customCode, int? carrierServiceId, int? carrierPackageTypeId, int? payerTypeId, int? CodTypeId,
            bool? isSaturdayDelivery, int? costOptionId, int? customerCarrierServiceId, bool? isResidential)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // Pass the existing id to update or the caller's new-record value to insert. For
            // example, if the procedure writes 12 back, the method returns 12.
            SqlParameter outID = new SqlParameter("@CustomCodeID", customCodeTranslationId);
            outID.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(outID);
            sqlParams.Add(NullableSqlParameter.Create("@CarrierID", carrierId));
            sqlParams.Add(NullableSqlParameter.Create("@CustomCode", customCode));
            sqlParams.Add(NullableSqlParameter.Create("@CarrierServiceId", carrierServiceId));
            sqlParams.Add(NullableSqlParameter.Create("@CarrierPackageTypeId", carrierPackageTypeId));
            sqlParams.Add(NullableSqlParameter.Create("@PayerTypeId", payerTypeId));
            sqlParams.Add(NullableSqlParameter.Create("@CODTypeId", CodTypeId));
            sqlParams.Add(NullableSqlParameter.Create("@CostOptionId", costOptionId));
            sqlParams.Add(NullableSqlParameter.Create("@CustomerCarrierServiceID", customerCarrierServiceId));
            // The Saturday and residential flags are bool? so they can be left unset, unlike the
            // plain bool flags used elsewhere in this class.
            sqlParams.Add(NullableSqlParameter.Create("@SaturdayDelivery", isSaturdayDelivery));
            sqlParams.Add(NullableSqlParameter.Create("@Residential", isResidential));

            bool success = ExecuteCmd("SetCustomCodeTranslation", sqlParams, false);
            if (success)
            {
                // Read only after a successful ExecuteCmd. The cast needs an int in the parameter
                // and throws if the procedure left something else.
                return (int)outID.Value;
            }
            return 0;
        }

        /// <summary>
        /// Same paging pattern as SearchLocations: a nullable expression plus raw start and limit
        /// values.
        /// </summary>
        public DataSet SearchCustomCodeTranslations(string searchExpression, int start, int limit)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            sqlParams.Add(new SqlParameter("@Start", start));
            sqlParams.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchCustomCodeTranslations", sqlParams, false);
        }

        /// <summary>
        /// Calls the procedure GetCustomCarrierCodeTranslations, whose name differs from this
        /// method's. The carrier id goes through the nullable helper.
        /// </summary>
        public DataSet GetCustomCodeTranslations(int carrierId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@CarrierID", carrierId));

            return ExecuteAndReturnDataSet("GetCustomCarrierCodeTranslations", sqlParams, false);
        }
        #endregion

        #region Container Type

        /// <summary>
        /// Parameterless read of every container type.
        /// </summary>
        public DataSet GetContainerTypes()
        {
            return ExecuteAndReturnDataSet("GetContainerTypes", false);
        }

        public DataSet GetContainerType(int Id)
        {
            // Despite the plural name, this is one SqlParameter passed to the single-parameter
            // overload of ExecuteAndReturnDataSet.
            SqlParameter sqlParams = new SqlParameter("@ID", Id);

            return ExecuteAndReturnDataSet("GetContainerType", sqlParams, false);
        }

        /// <summary>
        /// Set the ContainerType.
        /// </summary>
        /// <param name="Id">the ID for the entry. Set to zero for new.</param>
        /// <param name="singularDescription">the singular description.</param>
        /// <param name="pluralDescription">The plural description.</param>
        public int SetContainerType(int Id, string singularDescription, string pluralDescription)
        {

            // Usage example: SetContainerType(0, "Box", "Boxes") sends 0 in @ID. If the procedure
            // assigns and writes back 42, the method returns 42; if ExecuteCmd returns false, it
            // returns 0.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter id = new SqlParameter("@ID", Id);
            id.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(id);

            // Both descriptions are plain parameters, so they are sent as given with no nullable
            // handling.
            sqlParams.Add(new SqlParameter("@SingularDescription", singularDescription));
            sqlParams.Add(new SqlParameter("@PluralDescription", pluralDescription));


            bool success = ExecuteCmd("SetContainerType", sqlParams, false);
            if (success)
            {
                return (int)id.Value;
            }

            return 0;

        }

        /// <summary>
        /// Delete an existing container type
        /// </summary>
        /// <param name="Id">the ID of the container to delete.</param>
        public int DeleteContainerType(int Id)
        {
            // Same @ID key name that SetContainerType uses, so ids returned by the save can be
            // passed straight here.
            return ExecuteDeleteQuery("DeleteContainerType", "@ID", Id, false);
        }
        #endregion

        #region Hazardous

        /// <summary>
        /// The hazardous reference reads from here through GetHazardousLabelCodes each call one
        /// parameterless procedure and return its DataSet unchanged.
        /// </summary>
        public DataSet GetHazardousCertificationMethods()
        {
            return ExecuteAndReturnDataSet("GetHazardousCertificationMethods", false);
        }

        public DataSet GetHazardousShippingMethods()
        {
            return ExecuteAndReturnDataSet("GetHazardousShippingMethods", false);
        }

        public DataSet GetHazardousShippingModes()
        {
            return ExecuteAndReturnDataSet("GetHazardousShippingModes", false);
        }


        public DataSet GetHazardousCategories()
        {
            return ExecuteAndReturnDataSet("GetHazardousCategories", false);
        }

        public DataSet GetHazardousPermitTypes()
        {
            return ExecuteAndReturnDataSet("GetHazardousPermitTypes", false);
        }

        public DataSet GetHazardousExemptions()
        {
            return ExecuteAndReturnDataSet("GetHazardousExemptions", false);
        }

        public int DeleteHazardousExemption(int id)
        {
            // The key is sent as @ID, the name SetHazardousExemption uses for its InputOutput id.
            return ExecuteDeleteQuery("DeleteHazardousExemption", "@ID", id, false);
        }

        public int SetHazardousExemption(int id, string description)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter paramId = new SqlParameter("@ID", id);
            paramId.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(paramId);
            sqlParams.Add(new SqlParameter("@Description", description));

            bool success = ExecuteCmd("SetHazardousExemption", sqlParams, false);
            if (success)
            {
                return (int)paramId.Value;
            }
            return 0;
        }

        public DataSet GetHazardousHelpLineContacts(int locationId)
        {


            // A single SqlParameter is built, so the single-parameter overload of
            // ExecuteAndReturnDataSet is used.
            SqlParameter sqlParams = new SqlParameter("@LocationID", locationId);

            return ExecuteAndReturnDataSet("GetHazardousHelpLineContacts", sqlParams, false);
        }

        public int SetHazardousHelpLineContact(int userId, string fullName, string phone, int locationId, bool active, string contractNumber)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter paramId = new SqlParameter("@ID", userId);
            paramId.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(paramId);
            sqlParams.Add(new SqlParameter("@FullName", fullName));
            sqlParams.Add(new SqlParameter("@Phone", phone));
            sqlParams.Add(new SqlParameter("@LocationID", locationId));
            sqlParams.Add(new SqlParameter("@Active", active));
            // Only the contract number is optional, so only it goes through the nullable helper.
            sqlParams.Add(NullableSqlParameter.Create("@ContractNumber", contractNumber));

            bool success = ExecuteCmd("SetHazardousHelpLineContact", sqlParams, false);
            if (success)
            {
                return (int)paramId.Value;
            }
            return 0;
        }

        public int DeleteHazardousHelpLineContact(int userId)
        {
            // userId is handed to ExecuteDeleteQuery as the key of the contact to remove, and its
            // result is returned unchanged.
            return ExecuteDeleteQuery("DeleteHazardousHelpLineContact", "ID", userId, false);
        }

        public DataSet GetHazardousLabelCodes()
        {
            return ExecuteAndReturnDataSet("GetHazardousLabelCodes", false);
        }


        #endregion

        #region Content Code

        public DataSet GetContentCodes()
        {
            // Parameterless read of every content code.
            return ExecuteAndReturnDataSet("GetContentCodes", false);
        }

        public int DeleteContentCode(int id)
        {
            // Calls the procedure DeleteContentCodeByID, paired with SetContentCodeByID below.
            return ExecuteDeleteQuery("DeleteContentCodeByID", "@ID", id, false);
        }

        public int SetContentCode(int id, string code, string description)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter paramId = new SqlParameter("@ID", id);
            paramId.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(paramId);
            sqlParams.Add(NullableSqlParameter.Create("@Code", code));
            sqlParams.Add(NullableSqlParameter.Create("@Description", description));

            bool success = ExecuteCmd("SetContentCodeByID", sqlParams, false);
            if (success)
            {
                return (int)paramId.Value;
            }
            return 0;
        }

        #endregion

        #region Consolidated Shipping Default

        public DataSet GetConsolidatedShippingDefaults()
        {
            // Calls GetAllConsolidatedShippingDefaults, whose name differs from this method's.
            return ExecuteAndReturnDataSet("GetAllConsolidatedShippingDefaults", false);
        }

        public DataSet GetConsolidatedShippingDefault(int defaultId)
        {
            // The one id parameter is created by the nullable helper and passed to the
            // single-parameter overload.
            SqlParameter sqlParams = NullableSqlParameter.Create("@ID", defaultId);

            return ExecuteAndReturnDataSet("GetConsolidatedShippingDefault", sqlParams, false);
        }

        public DataSet GetPortsOfEntry()
        {
            // Calls the procedure GetAllPortsOfEntry with no parameters.
            return ExecuteAndReturnDataSet("GetAllPortsOfEntry", false);
        }

        /// <summary>
        /// Delete an existing consolidated shipping default
        /// </summary>
        /// <param name="consolidatedShippingDefaultID">the ID of the default to delete.</param>
        public int DeleteConsolidatedShippingDefault(int consolidatedShippingDefaultID)
        {
            // The key is named @ConsolidatedShippingDefaultID here, while the save method uses @ID
            // for the same record.
            return ExecuteDeleteQuery("DeleteConsolidatedShippingDefault", "@ConsolidatedShippingDefaultID", consolidatedShippingDefaultID, false);
        }


        /// <summary>
        /// Only the id and the two "use carrier" flags are plain parameters; everything else is
        /// nullable. When a flag such as linehaulUseCarrier is set, the matching SCAC, payer type
        /// and account fields are still sent, possibly as null. Returns the written-back id, or 0
        /// on failure.
        /// </summary>
        public int SetConsolidatedShippingDefault(int id,
            int? brokerId,
            bool brokerUseCarrier,
            int? brokerBillingPayerTypeID,
            string brokerBillingAccountNumber,
            int? importerOfRecordID,
            int? returnToID,
            string weightUOM,
            string dimensionsUOM,
            string currency,
            int? termsOfSaleTypeID,
            bool linehaulUseCarrier,
            string linehaulSCAC,
            int? linehaulBillingPayerTypeID,
            string linehaulBillingAccountNumber,
            int? portOfEntryID,
            string description,
            int? importerOfRecordFacilityID)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // InputOutput id: send the existing id to update a default. On success the procedure's
            // value is returned; for example, a write-back of 8 returns 8.
            SqlParameter paramID = new SqlParameter("@ID", id);
            paramID.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(paramID);
            sqlParams.Add(NullableSqlParameter.Create("@BrokerID", brokerId));
            // brokerUseCarrier and linehaulUseCarrier are plain bools and are always sent, unlike
            // the optional billing fields beside them.
            sqlParams.Add(new SqlParameter("@BrokerUseCarrier", brokerUseCarrier));
            sqlParams.Add(NullableSqlParameter.Create("@BrokerBillingPayerTypeID", brokerBillingPayerTypeID));
            sqlParams.Add(NullableSqlParameter.Create("@BrokerBillingAccountNumber", brokerBillingAccountNumber));
            sqlParams.Add(NullableSqlParameter.Create("@ImporterOfRecordID", importerOfRecordID));
            sqlParams.Add(NullableSqlParameter.Create("@ReturnToID", returnToID));
            sqlParams.Add(NullableSqlParameter.Create("@WeightUOM", weightUOM));
            sqlParams.Add(NullableSqlParameter.Create("@DimensionsUOM", dimensionsUOM));
            sqlParams.Add(NullableSqlParameter.Create("@Currency", currency));
            sqlParams.Add(NullableSqlParameter.Create("@TermsOfSaleTypeID", termsOfSaleTypeID));
            sqlParams.Add(new SqlParameter("@LinehaulUseCarrier", linehaulUseCarrier));
            sqlParams.Add(NullableSqlParameter.Create("@LinehaulSCAC", linehaulSCAC));
            sqlParams.Add(NullableSqlParameter.Create("@LinehaulBillingPayerTypeID", linehaulBillingPayerTypeID));
            sqlParams.Add(NullableSqlParameter.Create("@LinehaulBillingAccountNumber", linehaulBillingAccountNumber));
            sqlParams.Add(NullableSqlParameter.Create("@PortOfEntryID", portOfEntryID));
            sqlParams.Add(NullableSqlParameter.Create("@Description", description));
            sqlParams.Add(NullableSqlParameter.Create("@ImporterOfRecordFacilityID", importerOfRecordFacilityID));
            


            // The id is read back only when ExecuteCmd reports success; otherwise the method
            // returns 0.
            bool success = ExecuteCmd("SetConsolidatedShippingDefault", sqlParams, false);
            if (success)
            {
                return (int)paramID.Value;
            }
            return 0;
        }

        #endregion

        #region Custom Rate Engine


        public DataSet GetCustomRateEngines()
        {
            // Parameterless read of every custom rate engine.
            return ExecuteAndReturnDataSet("GetCustomRateEngines", false);
        }

        /// <summary>
        /// Delete an existing custom rate engine.
        /// </summary>
        /// <param name="Id">the ID of the engine to delete.</param>
        public int DeleteCustomRateEngine(int Id)
        {
            return ExecuteDeleteQuery("DeleteCustomRateEngine", "@ID", Id, false);
        }

        /// <summary>
        /// Set the CustomRateEngine.
        /// </summary>
        /// <param name="Id">the ID for the entry. Set to zero for new.</param>
        /// <param name="description">the description.</param>
        /// <param name="uri">the URI for the rate engine service.</param>
        /// <param name="useServiceCredentials">the useServiceCredentials boolean.</param>
        /// <param name="useProxyIfConfigured">the useProxyIfConfigured boolean.</param>
        public int SetCustomRateEngine(int Id, string description, string uri, bool useServiceCredentials, bool useProxyIfConfigured)
        {

            // Example: SetCustomRateEngine(0, "Main", uri, true, false) sends 0 in @ID. If the
            // procedure returns 3 in that parameter, the method returns 3; if ExecuteCmd fails, it
            // returns 0.
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            SqlParameter id = new SqlParameter("@ID", Id);
            id.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(id);

            sqlParams.Add(new SqlParameter("@Description", description));
            // The URI is passed as a plain string parameter; nothing here parses or checks it
            // before storing.
            sqlParams.Add(new SqlParameter("@URI", uri));
            sqlParams.Add(new SqlParameter("@UseServiceCredentials", useServiceCredentials));
            sqlParams.Add(new SqlParameter("@UseProxyIfConfigured", useProxyIfConfigured));

            bool success = ExecuteCmd("SetCustomRateEngine", sqlParams, false);
            if (success)
            {
                return (int)id.Value;
            }

            return 0;

        }

        #endregion

        #region Project

        public int SetProject(int id, string name, string description, bool? available, string lastModifiedBy, string tabColor, int? pDEDatabaseID, string tabTextColor, string buttonColor,
            string buttonTextColor, bool? locked, string lockPwd, string reportsFolder, bool popOnOne, bool refreshAllPanels, bool staticResults, bool? allowActiveXControls,
            bool? allowBlankSearches, bool? trapKeypadHotKeys, bool? use2008Styling, bool? enableLogging, bool? showBanner, string helpFile, bool? showEditControls, int? topX, int? browserCompatibility)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // The parameter name is @Id, cased differently from the @ID used elsewhere. The
            // procedure both reads and writes it.
            SqlParameter intID = new SqlParameter("@Id", id);
            intID.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(intID);

            sqlParams.Add(new SqlParameter("@Name", name));
            sqlParams.Add(new SqlParameter("@Description", description));
            // available, locked and the other bool? settings can be left unset, while popOnOne,
            // refreshAllPanels and staticResults below are plain bools and are always sent.
            sqlParams.Add(NullableSqlParameter.Create("@Available", available));
            sqlParams.Add(NullableSqlParameter.Create("@LastModifiedBy", lastModifiedBy));
            sqlParams.Add(new SqlParameter("@TabColor", tabColor));
            sqlParams.Add(NullableSqlParameter.Create("@PDEDatabaseId", pDEDatabaseID));
            sqlParams.Add(new SqlParameter("@TabTextColor", tabTextColor));
            sqlParams.Add(new SqlParameter("@ButtonColor", buttonColor));
            sqlParams.Add(new SqlParameter("@ButtonTextColor", buttonTextColor));
            sqlParams.Add(NullableSqlParameter.Create("@Locked", locked));
            sqlParams.Add(new SqlParameter("@LockPwd", lockPwd));
            sqlParams.Add(new SqlParameter("@ReportsFolder", reportsFolder));
            sqlParams.Add(new SqlParameter("@PopOnOne", popOnOne));
            sqlParams.Add(new SqlParameter("@RefreshAllPanels", refreshAllPanels));
            sqlParams.Add(new SqlParameter("@StaticResults", staticResults));
            sqlParams.Add(NullableSqlParameter.Create("@AllowActiveXControls", allowActiveXControls));
            sqlParams.Add(NullableSqlParameter.Create("@AllowBlankSearches", allowBlankSearches));
            sqlParams.Add(NullableSqlParameter.Create("@TrapKeypadHotKeys", trapKeypadHotKeys));
            sqlParams.Add(NullableSqlParameter.Create("@Use2008Styling", use2008Styling));
            sqlParams.Add(NullableSqlParameter.Create("@EnableLogging", enableLogging));
            sqlParams.Add(NullableSqlParameter.Create("@ShowBanner", showBanner));
            sqlParams.Add(NullableSqlParameter.Create("@HelpFile", helpFile));
            sqlParams.Add(NullableSqlParameter.Create("@ShowEditControls", showEditControls));
            sqlParams.Add(NullableSqlParameter.Create("@TopX", topX));
            sqlParams.Add(NullableSqlParameter.Create("@BrowserCompatibility", browserCompatibility));

            // On success the cast reads the id back from intID; the cast throws if the procedure
            // left something other than an int there.
            bool success = ExecuteCmd("SetProject", sqlParams, false);
            if (success)
            {
                return (int)intID.Value;
            }
            return 0;
        }
        /// <summary>
        /// Same paging pattern as the other searches: a nullable expression plus raw start and
        /// limit values.
        /// </summary>
        public DataSet SearchProjects(string searchExpression, int start, int limit)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            sqlParams.Add(new SqlParameter("@Start", start));
            sqlParams.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchProjects", sqlParams, false);
        }

        public DataSet GetProject(int projectId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Calls GetProjectDetails, with the id routed through the nullable helper.
            sqlParams.Add(NullableSqlParameter.Create("@ProjectId", projectId));

            return ExecuteAndReturnDataSet("GetProjectDetails", sqlParams, false);
        }

        public int DeleteProject(int id)
        {
            // The delete key is named @ProjectID, while SetProject uses @Id for the same record.
            return ExecuteDeleteQuery("DeleteProject", "@ProjectID", id, false);
        }

        /// <summary>
        /// Get the projects by user and profile
        /// </summary>
        /// <param name="userId">the user id</param>
        /// <param name="profileId">the profile id - should not have a value if userid is non-zero</param>
        private DataSet GetProjects(int userId, int profileId)
        {
            // Both ids go through the nullable helper. The public wrappers pass 0 for the id they
            // are not filtering on, and how that 0 reaches the procedure is decided by
            // NullableSqlParameter.Create.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@UserID", userId));
            sqlParams.Add(NullableSqlParameter.Create("@ProfileId", profileId));

            return ExecuteAndReturnDataSet("GetProjects", sqlParams, false);
        }

        /// <summary>
        /// Get the projects for the specified user.
        /// </summary>
        /// <param name="userId">the user.</param>
        public DataSet GetProjectsByUserId(int userId)
        {
            // Example: GetProjectsByUserId(7) calls GetProjects(7, 0), which sends user 7 with
            // profile 0, as the summary above expects.
            return GetProjects(userId, 0);
        }

        /// <summary>
        /// Get the projects for the specific profile.
        /// </summary>
        /// <param name="profileId">the profile.</param>
        public DataSet GetProjectsByProfileId(int profileId)
        {
            // Example: GetProjectsByProfileId(4) calls GetProjects(0, 4), leaving the user id at
            // 0.
            return GetProjects(0, profileId);
        }

        public DataSet GetProjectSecurity(int projectId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Reads the security entries for one project, with the id routed through the nullable
            // helper.
            sqlParams.Add(NullableSqlParameter.Create("@ProjectId", projectId));

            return ExecuteAndReturnDataSet("GetProjectSecurity", sqlParams, false);
        }

        


        public int SetProjectSecurity(int id, int? projectId, string usergroupId, int? permissions, bool? isDefault, int? profileId, int? userId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Named @id in lower case, while DeleteProjectSecurity uses @Id for the same record.
            SqlParameter intID = new SqlParameter("@id", id);
            intID.Direction = ParameterDirection.InputOutput;
            sqlParams.Add(intID);

            sqlParams.Add(NullableSqlParameter.Create("@ProjectId", projectId));
            sqlParams.Add(new SqlParameter("@UserGroupId", usergroupId));
            // Permissions is an int? and goes through the nullable helper, which sends a missing
            // value as NULL; allowZero keeps 0 as a permission value.
            sqlParams.Add(NullableSqlParameter.Create("@Permissions", permissions, true));
            sqlParams.Add(NullableSqlParameter.Create("@IsDefault", isDefault));
            sqlParams.Add(NullableSqlParameter.Create("@ProfileId", profileId));
            sqlParams.Add(NullableSqlParameter.Create("@UserId", userId));

            // As in the other save methods, the id is read from intID only after ExecuteCmd
            // reports success.
            bool success = ExecuteCmd("SetProjectSecurity", sqlParams, false);
            if (success)
            {
                return (int)intID.Value;
            }

            return 0;
        }

        /// <summary>
        /// Delete an existing Security entry.
        /// </summary>
        /// <param name="id">the id of the security entry.</param>
        public int DeleteProjectSecurity(int id)
        {
            // Passes the entry id under @Id and returns ExecuteDeleteQuery's result unchanged.
            return ExecuteDeleteQuery("DeleteProjectSecurity", "@Id", id, false);
        }

        #endregion

        #region Group
        /// <summary>
        /// Same paging pattern as the other searches: a nullable expression plus raw start and
        /// limit values.
        /// </summary>
        public DataSet SearchGroups(string searchExpression, int start, int limit)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            sqlParams.Add(new SqlParameter("@Start", start));
            sqlParams.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchGroups", sqlParams, false);
        }

        /// <summary>
        /// Example: GetGroupSecurityByUserId(5) calls GetGroupSecurity(5, 0), with the profile id
        /// left at 0.
        /// </summary>
        public DataSet GetGroupSecurityByUserId(int userId)
        {
            return GetGroupSecurity(userId, 0);
        }

        /// <summary>
        /// Example: GetGroupSecurityByProfileId(2) calls GetGroupSecurity(0, 2), with the user id
        /// left at 0.
        /// </summary>
        public DataSet GetGroupSecurityByProfileId(int profileId)
        {
            return GetGroupSecurity(0, profileId);
        }

        public DataSet GetGroupSecurity()
        {
            // Calls the helper with both ids at 0, so neither a user nor a profile is given.
            return GetGroupSecurity(0, 0);
        }

        /// <summary>
        /// Shared helper for the three public overloads. Both ids go through the nullable helper,
        /// which decides how a 0 reaches GetGroupSecurity.
        /// </summary>
        private DataSet GetGroupSecurity(int userId, int profileId)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            sqlParams.Add(NullableSqlParameter.Create("@UserID", userId));
            sqlParams.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            

            return ExecuteAndReturnDataSet("GetGroupSecurity", sqlParams, false);
        }
        #endregion

    }
}
