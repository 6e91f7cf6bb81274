/*
 * Product, shipping-key, invoice lookup, third-party, server, user-message, credential, scale and
 * printer records are read and written here. Each method packs its arguments into SqlParameter
 * objects and hands them, with a command name, to ExecuteCmd, ExecuteAndReturnDataSet or
 * ExecuteDeleteQuery. Most save methods send the record id as an InputOutput parameter and, when
 * ExecuteCmd reports success, cast the value written back to int and return it; on failure they
 * return 0. SetUserMessage and SetServer return 1 or 0 instead, and SetServerToken returns a
 * string. Every read returns its DataSet untouched and passes false with
 * MethodCache.SlidingExpiration.None. No state is kept between calls, so the methods can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.Caching;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Save a master product record
        /// </summary>
        /// <param name="productId">The product id primary key for the master product record</param>
        /// <param name="productNumber">The product number or 'code'</param>
        /// <param name="productName">The product name or 'description'</param>
        /// <param name="reference1">User defined reference1</param>
        /// <param name="reference2">User defined reference2</param>
        /// <param name="reference3">User defined reference3</param>
        /// <param name="reference4">User defined reference4</param>
        /// <param name="contentCode">User defined content code</param>
        /// <param name="hazardous">Is the product hazardous or not</param>
        /// <param name="hazAccessible">Is the hazmat setion visible or not</param>
        /// <param name="hazDOTIdentifier">Hazmat identifier</param>
        /// <param name="hazDOTClass">Hazmat class</param>
        /// <param name="hazDOTSubClass">Hazmat subclass</param>
        /// <param name="hazDOTProperShippingName">Hazmat proper shipping name</param>
        /// <param name="hazDOTLabelType">Hazmat label type</param>
        /// <param name="hazDOTPackingGroup">Hazmat packing group</param>
        /// <param name="weight">Hez weight of the product</param>
        /// <param name="weightUnitID">Primary key that represents the weight UOM</param>
        /// <param name="containerTypeID">Hazmat container type</param>
        /// <param name="qtyPerContainer">Hazmat quantity per container</param>
        /// <param name="hazDOTSymbols">Hazmat symbols</param>
        /// <param name="hazDOTSpecialProvisions">Hazmat special provisions</param>
        /// <param name="hazDOTPackExceptions">Hazmat packing exceptions</param>
        /// <param name="hazDOTPackBulk">Hazmat packing bulk instructions</param>
        /// <param name="hazDOTPackNonBulk">Hazmat pakcing non bulk instructions</param>
        /// <param name="hazDOTPassengerQtyLimits">Hazmat passenger limit</param>
        /// <param name="hazDOTPassengerQtyLimitsUnitID">Primary key that represents the passenger limit UOM</param>
        /// <param name="hazDOTPassengerQtyLimitsForbidden">Are passenger limits forbidden</param>
        /// <param name="hazDOTPassengerQtyLimitsNoLimit">Are there passenger limits</param>
        /// <param name="hazDOTCargoQtyLimits">Hazmat cargo limits</param>
        /// <param name="hazDOTCargoQtyLimitsUnitID">Primary key that represents the cargo limit UOM</param>
        /// <param name="hazDOTCargoQtyLimitsForbidden">Are cargo limits forbidden</param>
        /// <param name="hazDOTCargoQtyLimitsNoLimit">Are there cargo limits</param>
        /// <param name="hazDOTVesselStowageLocation">Hazmat vessel stowage location</param>
        /// <param name="hazDOTVesselStowageOther">Hazmat vessel stowage other instructions</param>
        /// <param name="hazDOTMarinePollutant">Hazmat is it a marine pollutant</param>
        /// <param name="hazDOTSMP">Hazmat is it a SMP</param>
        /// <param name="hazDOTLimitedQty">Hazmat limited quantity</param>
        /// <param name="hazDOTLimitedQtyUnitID">Primary key that represents the limited quantity UOM</param>
        /// <param name="hazDOTReportableQty">Hazmat reportable quantity</param>
        /// <param name="hazDOTReportableQtyUnitID">Primary key that represents the reportable quantity UOM</param>
        /// <param name="hazDOTCategoryID">Hazmat category</param>
        /// <param name="hazDOTTechnicalName">Hazmat technical name</param>
        /// <param name="hazDOTHazardousShippingMethodID">Hazmat hazardous shipping method</param>
        /// <param name="hazDOTHazardousShippingModeID">Hazmat hazardous shipping mode</param>
        /// <param name="hazDOTColumnTwoExceptions">Hazmat column two exceptions</param>
        /// <param name="hazDOTConsumerCommodity">Hazmat consumer commodity</param>
        /// <param name="hazDOTSubsiduaryRisk">Hazmat subsiduary risk</param>
        /// <param name="hazDOTPermitTypeID">Hazmat permit type</param>
        /// <param name="hazDOTPermitNumber">Hazmat permit number</param>
        /// <param name="hazDOTInhalationHazard">Hazmat inhalation hazard</param>
        /// <param name="hazDOTInhalationHazardZone">Hazmat inhalation hazard zone</param>
        /// <param name="hazDOTCertificationMethodID">Hazmat certification method</param>
        /// <param name="hazDOTPoisonous">Is the material poisonous</param>
        /// <param name="hazDOTIsLimitedQuantity">Is it a limited quantity hazmat</param>
        /// <param name="hazDOTLabelCodesMask">Mask representing all the hazmat labels assigned to this product</param>
        /// <param name="hazardousPackingInstructions">Custom packing instructions</param>
        /// <param name="isHazSpecialProvisionA1A2A51A109">ORM-D</param>
        /// <param name="hazDOTIs500KGExempt">&lt;= 500kg for air exemptions</param>
        public int SetProduct(int productId,
                                string productNumber,
                                string productName,
                                string reference1,
                                string reference2,
                                string reference3,
                                string reference4,
                                string contentCode,
                                bool hazardous,
                                bool hazAccessible,
                                string hazDOTIdentifier,
                                string hazDOTClass,
                                string hazDOTSubClass,
                                string hazDOTProperShippingName,
                                string hazDOTLabelType,
                                string hazDOTPackingGroup,
                                double? weight,
                                int? weightUnitID,
                                int? containerTypeID,
                                int? qtyPerContainer,
                                string hazDOTSymbols,
                                string hazDOTSpecialProvisions,
                                string hazDOTPackExceptions,
                                string hazDOTPackBulk,
                                string hazDOTPackNonBulk,
                                double? hazDOTPassengerQtyLimits,
                                int? hazDOTPassengerQtyLimitsUnitID,
                                bool hazDOTPassengerQtyLimitsForbidden,
                                bool hazDOTPassengerQtyLimitsNoLimit,
                                double? hazDOTCargoQtyLimits,
                                int? hazDOTCargoQtyLimitsUnitID,
                                bool hazDOTCargoQtyLimitsForbidden,
                                bool hazDOTCargoQtyLimitsNoLimit,
                                string hazDOTVesselStowageLocation,
                                string hazDOTVesselStowageOther,
                                bool hazDOTMarinePollutant,
                                bool hazDOTSMP,
                                double? hazDOTLimitedQty,
                                int? hazDOTLimitedQtyUnitID,
                                double? hazDOTReportableQty,
                                int? hazDOTReportableQtyUnitID,
                                int? hazDOTCategoryID,
                                string hazDOTTechnicalName,
                                int? hazDOTHazardousShippingMethodID,
                                int? hazDOTHazardousShippingModeID,
                                string hazDOTColumnTwoExceptions,
                                bool hazDOTConsumerCommodity,
                                string hazDOTSubsiduaryRisk,
                                int? hazDOTPermitTypeID,
                                string hazDOTPermitNumber,
                                bool hazDOTInhalationHazard,
                                string hazDOTInhalationHazardZone,
                                int? hazDOTCertificationMethodID,
                                bool? hazDOTPoisonous,
                                bool? hazDOTIsLimitedQuantity,
                                int? hazDOTLabelCodesMask,
                                string hazardousPackingInstructions,
                                bool? isHazSpecialProvisionA1A2A51A109,
                                bool? hazDOTIs500KGExempt,
								string HTSUnitOfMeasure,
								string HTSScheduleBTariffCode,
								string HTSDescription,
								string HTSISOCountryOrigin,
								double? HTSWeight,
								double? HTSUnitValue,
                                string exportControlClassificationNumber,
								int? currencyId
            )
        {
            // Each argument becomes one named parameter. Strings and nullable numbers go through
            // NullableSqlParameter.Create, while the plain bool flags use the SqlParameter
            // constructor directly.
            List<SqlParameter> paramz = new List<SqlParameter>();

            // The id travels both ways through this one parameter: the caller's productId is sent
            // in, and the value the command writes back is returned at the end. The reference is
            // kept in productIdParam because it is read again after ExecuteCmd.
            SqlParameter productIdParam = new SqlParameter("@ProductID", productId);

            // Without InputOutput direction, ADO.NET would not copy the command's value back into
            // productIdParam.Value, and the cast at the end would only see the id that was passed
            // in.
            productIdParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(productIdParam);
            paramz.Add(NullableSqlParameter.Create("@ProductNumber", productNumber));
            paramz.Add(NullableSqlParameter.Create("@ProductReference1", reference1));
            paramz.Add(NullableSqlParameter.Create("@ProductReference2", reference2));
            paramz.Add(NullableSqlParameter.Create("@ProductReference3", reference3));
            paramz.Add(NullableSqlParameter.Create("@ProductReference4", reference4));
            paramz.Add(NullableSqlParameter.Create("@ContentCode", contentCode));
            // hazardous and hazAccessible are non-nullable bools, so they are built with the plain
            // constructor and always carry true or false.
            paramz.Add(new SqlParameter("@Hazardous", hazardous));
            paramz.Add(new SqlParameter("@HazAccessible", hazAccessible));
            paramz.Add(NullableSqlParameter.Create("@ProductName", productName));
            paramz.Add(NullableSqlParameter.Create("@HazDOTIdentifier", hazDOTIdentifier));
            paramz.Add(NullableSqlParameter.Create("@HazDOTClass", hazDOTClass));
            paramz.Add(NullableSqlParameter.Create("@HazDOTProperShippingName", hazDOTProperShippingName));
            paramz.Add(NullableSqlParameter.Create("@HazDOTLabelType", hazDOTLabelType));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPackingGroup", hazDOTPackingGroup));
            paramz.Add(NullableSqlParameter.Create("@HazDOTSubClass", hazDOTSubClass));
            // weight, weightUnitID, containerTypeID and qtyPerContainer are nullable. A null here
            // is handed to NullableSqlParameter.Create in the same way as the nullable strings.
            paramz.Add(NullableSqlParameter.Create("@Weight", weight));
            paramz.Add(NullableSqlParameter.Create("@WeightUnitID", weightUnitID));
            paramz.Add(NullableSqlParameter.Create("@ContainerTypeID", containerTypeID));
            paramz.Add(NullableSqlParameter.Create("@QtyPerContainer", qtyPerContainer));
            paramz.Add(NullableSqlParameter.Create("@HazDOTSymbols", hazDOTSymbols));
            paramz.Add(NullableSqlParameter.Create("@HazDOTSpecialProvisions", hazDOTSpecialProvisions));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPackExceptions", hazDOTPackExceptions));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPackBulk", hazDOTPackBulk));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPackNonBulk", hazDOTPackNonBulk));
            // Both passenger flags are sent exactly as given. Only the Forbidden flag changes the
            // values that follow; the NoLimit flag clears nothing.
            paramz.Add(new SqlParameter("@HazDOTPassengerQtyLimitsForbidden", hazDOTPassengerQtyLimitsForbidden));
            paramz.Add(new SqlParameter("@HazDOTPassengerQtyLimitsNoLimit", hazDOTPassengerQtyLimitsNoLimit));
            // This block has to run before the two Create calls below because they read these
            // local variables. Moving it after them would send the caller's values unchanged.
            if (hazDOTPassengerQtyLimitsForbidden == true) // We don't call them on the page so we need to manually clear them here
            {
                // Example: forbidden is true, the limit is 12.5 and the unit is 3; the method
                // sends 0.0 and 0 instead. When forbidden is false, the caller's values pass
                // through as they are, nulls included.
                hazDOTPassengerQtyLimitsUnitID = 0;
                hazDOTPassengerQtyLimits = 0.0;
            }
            paramz.Add(NullableSqlParameter.Create("@HazDOTPassengerQtyLimits", hazDOTPassengerQtyLimits));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPassengerQtyLimitsUnitID", hazDOTPassengerQtyLimitsUnitID));
            paramz.Add(new SqlParameter("@HazDOTCargoQtyLimitsForbidden", hazDOTCargoQtyLimitsForbidden));
            paramz.Add(new SqlParameter("@HazDOTCargoQtyLimitsNoLimit", hazDOTCargoQtyLimitsNoLimit));
            // Cargo limits follow the same rule as passenger limits. When this Forbidden flag is
            // true, the limit and its unit are overwritten with 0.0 and 0 before their parameters
            // are built, and the NoLimit flag is sent without clearing anything.
            if (hazDOTCargoQtyLimitsForbidden == true) // We don't call them on the page so we need to manually clear them here
            {
                hazDOTCargoQtyLimitsUnitID = 0;
                hazDOTCargoQtyLimits = 0.0;
            }
            // This reads the possibly cleared locals, so it must stay after the block above.
            paramz.Add(NullableSqlParameter.Create("@HazDOTCargoQtyLimits", hazDOTCargoQtyLimits));
            paramz.Add(NullableSqlParameter.Create("@HazDOTCargoQtyLimitsUnitID", hazDOTCargoQtyLimitsUnitID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTVesselStowageLocation", hazDOTVesselStowageLocation));
            paramz.Add(NullableSqlParameter.Create("@HazDOTVesselStowageOther", hazDOTVesselStowageOther));
            // Worked cases: marine false with SMP true sends true; marine true with SMP false
            // sends true; both false sends false. SMP itself is still sent unchanged on the next
            // line.
            paramz.Add(new SqlParameter("@HazDOTMarinePollutant", (hazDOTMarinePollutant || hazDOTSMP))); // VAPOR-935: if we click SMP we should automatically select marine pollutant
            paramz.Add(new SqlParameter("@HazDOTSMP", hazDOTSMP));
            paramz.Add(NullableSqlParameter.Create("@HazDOTLimitedQty", hazDOTLimitedQty));
            paramz.Add(NullableSqlParameter.Create("@HazDOTLimitedQtyUnitID", hazDOTLimitedQtyUnitID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTReportableQty", hazDOTReportableQty));
            paramz.Add(NullableSqlParameter.Create("@HazDOTReportableQtyUnitID", hazDOTReportableQtyUnitID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTCategoryID", hazDOTCategoryID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTTechnicalName", hazDOTTechnicalName));
            paramz.Add(NullableSqlParameter.Create("@HazDOTHazardousShippingMethodID", hazDOTHazardousShippingMethodID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTHazardousShippingModeID", hazDOTHazardousShippingModeID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTColumnTwoExceptions", hazDOTColumnTwoExceptions));
            paramz.Add(new SqlParameter("@HazDOTConsumerCommodity", hazDOTConsumerCommodity));
            paramz.Add(NullableSqlParameter.Create("@HazDOTSubsiduaryRisk", hazDOTSubsiduaryRisk));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPermitTypeID", hazDOTPermitTypeID));
            paramz.Add(NullableSqlParameter.Create("@HazDOTPermitNumber", hazDOTPermitNumber));
            paramz.Add(new SqlParameter("@HazDOTInhalationHazard", hazDOTInhalationHazard));
            paramz.Add(NullableSqlParameter.Create("@HazDOTInhalationHazardZone", hazDOTInhalationHazardZone));
            paramz.Add(NullableSqlParameter.Create("@HazDOTCertificationMethodID", hazDOTCertificationMethodID));
            paramz.Add(new SqlParameter("@HazDOTPoisonous", hazDOTPoisonous));
            paramz.Add(new SqlParameter("@HazDOTIsLimitedQuantity", hazDOTIsLimitedQuantity));
            paramz.Add(NullableSqlParameter.Create("@HazDOTLabelCodesMask", hazDOTLabelCodesMask));
            paramz.Add(NullableSqlParameter.Create("@HazardousPackingInstructions", hazardousPackingInstructions));
            paramz.Add(new SqlParameter("@IsHazSpecialProvisionA1A2A51A109", isHazSpecialProvisionA1A2A51A109));
            paramz.Add(new SqlParameter("@HazDOTIs500KGExempt", hazDOTIs500KGExempt));
			// The trade fields (unit of measure, Schedule B tariff code, description, country of
			// origin, weight and unit value) each map to an @HTS-prefixed parameter with the same
			// suffix.
			paramz.Add(NullableSqlParameter.Create("@HTSUnitOfMeasure", HTSUnitOfMeasure));
			paramz.Add(NullableSqlParameter.Create("@HTSScheduleBTariffCode", HTSScheduleBTariffCode));
			paramz.Add(NullableSqlParameter.Create("@HTSDescription", HTSDescription));
			paramz.Add(NullableSqlParameter.Create("@HTSISOCountryOrigin", HTSISOCountryOrigin));
			paramz.Add(NullableSqlParameter.Create("@HTSWeight", HTSWeight));
			paramz.Add(NullableSqlParameter.Create("@HTSUnitValue", HTSUnitValue));
			// exportControlClassificationNumber travels as @ECCN and currencyId as
			// @CurrencyCodeID, so anyone tracing these values into the command must look for those
			// names.
			paramz.Add(NullableSqlParameter.Create("@ECCN", exportControlClassificationNumber));
            paramz.Add(NullableSqlParameter.Create("@CurrencyCodeID", currencyId));

            // The bool from ExecuteCmd decides the result. True returns the id the command left in
            // @ProductID, and false returns 0, even if an existing id such as 42 was passed in.
            // That makes 0 the value a caller should test for failure.
            if (ExecuteCmd("SetProduct", paramz, false))
                return (int)productIdParam.Value;
            else
                return 0;
        }

        /// <summary>
        /// The search text, start and limit are passed through unchanged. Nothing here rejects a
        /// null expression, a negative start or a zero limit, so how those cases behave depends on
        /// the SearchProducts command.
        /// </summary>
        public DataSet SearchProducts(string searchExpression, int start, int limit)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();
            // A null searchExpression goes through NullableSqlParameter.Create, while the two ints
            // below use the plain constructor and always carry a value.
            paramz.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            paramz.Add(new SqlParameter("@Start", start));
            paramz.Add(new SqlParameter("@Limit", limit));
            return ExecuteAndReturnDataSet("SearchProducts", paramz, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Fetches one key as a DataSet. keyId is a plain int given to the SqlParameter
        /// constructor, so some id is always sent.
        /// </summary>
        public DataSet GetShippingKeyByID(int keyId)
        {
            SqlParameter param = new SqlParameter("@KeyID", keyId);
            return ExecuteAndReturnDataSet("GetShippingKeyByID", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Delete an individual shipping key from the system</summary>
        /// <param name="keyId">Shipping key ID</param>
        public int DeleteShippingKeys(int keyId)
        {
            // Despite the plural name, only one id is sent per call, as @ID. Whatever int
            // ExecuteDeleteQuery returns is handed back unchanged.
            return ExecuteDeleteQuery("DeleteShippingKeys", "@ID", keyId, false);
        }

        /// <summary>Get all shipping keys from the system</summary>
        public DataSet GetShippingKeys(int accountId)
        {
            // The account id is the only argument, so the returned keys are the ones the
            // GetShippingKeys command selects for that account value.
            SqlParameter param = NullableSqlParameter.Create("@AccountID", accountId);
            return ExecuteAndReturnDataSet("GetShippingKeys", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Save shipping keys</summary>
        /// <param name="keyId">Shipping key ID</param>
        /// <param name="description">Description</param>
        /// <param name="key">Key</param>
        /// <param name="shippingKeyTypeId">Type of shipping key (ie.. shipper)</param>
        public int SetShippingKeys(int keyId, int accountId, string description, string key, int shippingKeyTypeId, string additionalShippingKeyProperties = null)
        {
            // This uses the same id round trip as the other save methods: keyId goes in through
            // @ID and is read back after a successful call.
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter keyIdParam = new SqlParameter("@ID", keyId);
            keyIdParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(keyIdParam);
            // key, accountId and shippingKeyTypeId use the plain constructor, while description
            // and the extra properties go through NullableSqlParameter.Create.
            // additionalShippingKeyProperties is null whenever a caller omits it.
            paramz.Add(new SqlParameter("@ShippingKey", key));
            paramz.Add(new SqlParameter("@AccountID", accountId));
            paramz.Add(new SqlParameter("@ShippingKeyTypeID", shippingKeyTypeId));
            paramz.Add(NullableSqlParameter.Create("@Description", description));
            paramz.Add(NullableSqlParameter.Create("@AdditionalShippingKeyProperties", additionalShippingKeyProperties));

            // Returns the @ID value written back on success and 0 when ExecuteCmd reports failure.
            if (ExecuteCmd("SetShippingKeys", paramz, false))
                return (int)keyIdParam.Value;
            else
                return 0;
        }

        /// <summary>Get all B13A methods from the system</summary>
        public DataSet GetB13AMethods()
        {
            // The command takes no input, so the parameterless overload of ExecuteAndReturnDataSet
            // is used.
            return ExecuteAndReturnDataSet("GetB13AMethods", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Lists invoice carriers through the GetInvoiceCarriers command; no filter argument is
        /// sent from here.
        /// </summary>
        public DataSet GetInvoiceCarriers()
        {
            return ExecuteAndReturnDataSet("GetInvoiceCarriers", false, MethodCache.SlidingExpiration.None);
        }

        public int SetInvoiceCarrier(
            int invoiceCarrierId,
            string invoiceCarrierName,
            string externalCarrierIdentifier)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@InvoiceCarrierID", invoiceCarrierId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            // The carrier name uses the plain constructor. Only the external identifier goes
            // through NullableSqlParameter.Create, like the optional strings elsewhere in this
            // file.
            paramz.Add(new SqlParameter("@InvoiceCarrierName", invoiceCarrierName));
            paramz.Add(NullableSqlParameter.Create("@ExternalCarrierIdentifier", externalCarrierIdentifier));

            // The ternary keeps the same rule as the if/else forms elsewhere: success yields the
            // written-back id and failure yields 0.
            return ExecuteCmd("SetInvoiceCarrier", paramz, false) ? (int)resultParam.Value : 0;
        }

        public int DeleteInvoiceCarrier(int invoiceCarrierId)
        {
            return ExecuteDeleteQuery("DeleteInvoiceCarrier", "@InvoiceCarrierID", invoiceCarrierId, false);
        }

        /// <summary>
        /// Lists invoice special services; the command gets no arguments.
        /// </summary>
        public DataSet GetInvoiceSpecialServices()
        {
            return ExecuteAndReturnDataSet("GetInvoiceSpecialServices", false, MethodCache.SlidingExpiration.None);
        }

        public int SetInvoiceSpecialService(
            int invoiceSpecialServiceId,
            string invoiceSpecialServiceName,
            string externalSpecialServiceIdentifier)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@InvoiceSpecialServiceId", invoiceSpecialServiceId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            paramz.Add(new SqlParameter("@InvoiceSpecialServiceName", invoiceSpecialServiceName));
            paramz.Add(NullableSqlParameter.Create("@ExternalSpecialServiceIdentifier", externalSpecialServiceIdentifier));

            return ExecuteCmd("SetInvoiceSpecialService", paramz, false) ? (int)resultParam.Value : 0;
        }

        public int DeleteInvoiceSpecialService(int invoiceSpecialServiceId)
        {
            return ExecuteDeleteQuery("DeleteInvoiceSpecialService", "@InvoiceSpecialServiceId", invoiceSpecialServiceId, false);
        }

        /// <summary>
        /// Takes no carrier id, unlike GetInvoiceCarrierServices below, which narrows the rows to
        /// one carrier.
        /// </summary>
        public DataSet ListInvoiceCarrierServices()
        {
            return ExecuteAndReturnDataSet("ListInvoiceCarrierServices", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// The local is named paramz but holds a single SqlParameter, so the single-parameter
        /// overload of ExecuteAndReturnDataSet is called.
        /// </summary>
        public DataSet GetInvoiceCarrierServices(int invoiceCarrierID)
        {
            SqlParameter paramz = new SqlParameter("@InvoiceCarrierID", invoiceCarrierID);
            return ExecuteAndReturnDataSet("GetInvoiceCarrierServices", paramz, false, MethodCache.SlidingExpiration.None);
        }

        public int SetInvoiceCarrierService(int invoiceCarrierServiceId, string invoiceServiceName, int invoiceCarrierId, string externalServiceIdentifier)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@InvoiceCarrierServiceId", invoiceCarrierServiceId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            paramz.Add(new SqlParameter("@InvoiceServiceName", invoiceServiceName));
            // The parent carrier id is a plain int and is always sent, which ties the saved
            // service to that carrier.
            paramz.Add(new SqlParameter("@InvoiceCarrierId", invoiceCarrierId));
            paramz.Add(NullableSqlParameter.Create("@ExternalServiceIdentifier", externalServiceIdentifier));

            return ExecuteCmd("SetInvoiceCarrierService", paramz, false) ? (int)resultParam.Value : 0;
        }

        /// <summary>
        /// Sends one carrier service id per call and returns ExecuteDeleteQuery's int unchanged.
        /// </summary>
        public int DeleteInvoiceCarrierService(int invoiceCarrierServiceId)
        {
            return ExecuteDeleteQuery("DeleteInvoiceCarrierService", "@InvoiceCarrierServiceId", invoiceCarrierServiceId, false);
        }

        /// <summary>
        /// Lists invoice package types with no arguments.
        /// </summary>
        public DataSet GetInvoicePackageTypes()
        {
            return ExecuteAndReturnDataSet("GetInvoicePackageTypes", false, MethodCache.SlidingExpiration.None);
        }

        public int SetInvoicePackageType(int invoicePackageTypeID, string invoicePackageTypeName, string externalPackageTypeIdentifier)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@InvoicePackageTypeID", invoicePackageTypeID);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            paramz.Add(new SqlParameter("@InvoicePackageTypeName", invoicePackageTypeName));
            paramz.Add(NullableSqlParameter.Create("@ExternalPackageTypeIdentifier", externalPackageTypeIdentifier));

            return ExecuteCmd("SetInvoicePackageType", paramz, false) ? (int)resultParam.Value : 0;
        }

        public int DeleteInvoicePackageType(int invoicePackageTypeID)
        {
            return ExecuteDeleteQuery("DeleteInvoicePackageType", "@InvoicePackageTypeID", invoicePackageTypeID, false);
        }

        public DataSet GetThirdPartiesByTypeID(int thirdPartyTypeId)
        {
            SqlParameter param = NullableSqlParameter.Create("@ThirdPartyTypeID", thirdPartyTypeId);
            return ExecuteAndReturnDataSet("GetThirdParties", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Lists third party types; the command gets no arguments.
        /// </summary>
        public DataSet GetThirdPartyTypes()
        {
            return ExecuteAndReturnDataSet("GetThirdPartyTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Delete a third party</summary>
        /// <param name="thirdPartyId">Thirdparty ID</param>
        public int DeleteThirdParty(int thirdPartyId)
        {
            // Sends one third party id as @ThirdPartyID and returns ExecuteDeleteQuery's int as
            // is.
            return ExecuteDeleteQuery("DeleteThirdParty", "@ThirdPartyID", thirdPartyId, false);
        }

        /// <summary>Load a third party</summary>
        /// <param name="thirdPartyID">ThirdPartyID</param>
        public DataSet GetThirdParty(int thirdPartyID)
        {
            // Fetches a single third party as a DataSet keyed by @ThirdPartyID.
            SqlParameter param = NullableSqlParameter.Create("@ThirdPartyID", thirdPartyID);
            return ExecuteAndReturnDataSet("GetThirdParty", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Save a third party</summary>
        public int SetThirdParty(int thirdPartyId,
                                int thirdPartyTypeId,
                                int? accountId,
                                string address1,
                                string address2,
                                string address3,
                                string addressCity,
                                string addressRegion,
                                string postalCode,
                                string countryCode,
                                string contactName,
                                string contactCompany,
                                string phone,
                                string email,
                                string taxIdentifier,
                                int? taxIdentifierTypeId,
                                string brokerReference)
        {
            // thirdPartyId goes in and out through the InputOutput @ThirdPartyID. On success the
            // written-back id is returned; otherwise the method returns 0.
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultID = new SqlParameter("@ThirdPartyID", thirdPartyId);
            resultID.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultID);
            // Several arguments are renamed on the way to the command: addressCity becomes @City,
            // addressRegion @Region, contactName @Contact and contactCompany @Organization.
            paramz.Add(new SqlParameter("@ThirdPartyTypeId", thirdPartyTypeId));
            paramz.Add(NullableSqlParameter.Create("@AccountId", accountId));
            paramz.Add(NullableSqlParameter.Create("@Address1", address1));
            paramz.Add(NullableSqlParameter.Create("@Address2", address2));
            paramz.Add(NullableSqlParameter.Create("@Address3", address3));
            paramz.Add(NullableSqlParameter.Create("@City", addressCity));
            paramz.Add(new SqlParameter("@Region", addressRegion));
            paramz.Add(NullableSqlParameter.Create("@PostalCode", postalCode));
            paramz.Add(NullableSqlParameter.Create("@CountryCode", countryCode));
            paramz.Add(NullableSqlParameter.Create("@Contact", contactName));
            paramz.Add(NullableSqlParameter.Create("@Organization", contactCompany));
            paramz.Add(NullableSqlParameter.Create("@Phone", phone));
            paramz.Add(NullableSqlParameter.Create("@Email", email));
            paramz.Add(NullableSqlParameter.Create("@TaxIdentifier", taxIdentifier));
            // taxIdentifierTypeId, like accountId above, is a nullable int, and a null is handed
            // to NullableSqlParameter.Create unchanged.
            paramz.Add(NullableSqlParameter.Create("@TaxIdentifierTypeId", taxIdentifierTypeId));
            paramz.Add(NullableSqlParameter.Create("@BrokerReference", brokerReference));

            if (ExecuteCmd("SetThirdParty", paramz, false))
                return (int)resultID.Value;
            else
                return 0;
        }

        /// <summary>
        /// Stores a message for the recipients selected by allUsers or the three optional ids. It
        /// returns 1 when ExecuteCmd succeeds and 0 otherwise, not a record id, because no
        /// parameter is read back.
        /// </summary>
        public int SetUserMessage(bool allUsers, int? userID, int? locationID, int? profileID, string messageTitle, string messageContent)
        {
            // The three optional ids pass true as the third argument to
            // NullableSqlParameter.Create, the same form SetSecurityCredentials uses for its
            // carrier id. Title and content use the plain constructor.
            List<SqlParameter> paramz = new List<SqlParameter>
            {
                new SqlParameter("@AllUsers", allUsers),
                NullableSqlParameter.Create("@UserID", userID, true),
                NullableSqlParameter.Create("@LocationID", locationID,true),
                NullableSqlParameter.Create("@ProfileID", profileID,true),
                new SqlParameter("@MessageTitle", messageTitle),
                new SqlParameter("@MessageContent", messageContent)
            };

            return ExecuteCmd("SetUserMessage", paramz, false) ? 1 : 0;
        }

        /// <summary>
        /// Reads through the GetServer command with no arguments and returns the DataSet unchanged.
        /// </summary>
        public DataSet GetServer()
        {
            return ExecuteAndReturnDataSet("GetServer", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sends only the live flag and returns 1 on success or 0 on failure. Nothing is read back.
        /// </summary>
        public int SetServer(bool liveMode)
        {
            List<SqlParameter> paramz = new List<SqlParameter>();

            paramz.Add(new SqlParameter("@Live", liveMode));

            return ExecuteCmd("SetServer", paramz, false) ? 1 : 0;
        }

        /// <summary>
        /// The parameter is created with a Guid value, so its SQL type is inferred as a unique
        /// identifier before the call. Its InputOutput direction lets the command write a value
        /// back into it.
        /// </summary>
        public string SetServerToken()
        {
            SqlParameter serverClientKeyParam = new SqlParameter("@ServerClientKey", Guid.Empty);
            serverClientKeyParam.Direction = ParameterDirection.InputOutput;

            // Uses the single-parameter ExecuteCmd overload. On success it returns the ToString
            // form of the written-back value, so callers receive text rather than a Guid; on
            // failure it returns string.Empty.
            return ExecuteCmd("SetServerToken", serverClientKeyParam, false) ? serverClientKeyParam.Value.ToString() : string.Empty;
        }

        /// <summary>
        /// Lists payer types with no arguments.
        /// </summary>
        public DataSet GetPayerTypes()
        {
            return ExecuteAndReturnDataSet("GetPayerTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Delete an individual credential set from the system</summary>
        /// <param name="securityCredentialsId">Credential ID</param>
        public int DeleteSecurityCredentials(int securityCredentialsId)
        {
            // The credential id is sent as @ID. As with the other deletes, one id is sent per call
            // and ExecuteDeleteQuery's int is returned unchanged.
            return ExecuteDeleteQuery("DeleteSecurityCredentials", "@ID", securityCredentialsId, false);
        }

        /// <summary>Save a carrier credential</summary>
        /// <param name="securityCredentialId">Credential ID</param>
        /// <param name="carrierId">Carrier ID</param>
        public int SetSecurityCredentials(int securityCredentialId, string description, int? carrierId, string identifier, string password, bool isDefault)
        {
            // Uses the same InputOutput id pattern as the other save methods; the id written back
            // to @ID becomes the return value.
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@ID", securityCredentialId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            paramz.Add(NullableSqlParameter.Create("@Description", description));
            // A null carrierId is sent as NULL.
            paramz.Add(NullableSqlParameter.Create("@CarrierID", carrierId, true));
            paramz.Add(NullableSqlParameter.Create("@Identifier", identifier));
            // Identifier and password are handed to NullableSqlParameter.Create exactly as
            // received; this method does not transform them.
            paramz.Add(NullableSqlParameter.Create("@Password", password));
            // isDefault is a plain bool and is always sent.
            paramz.Add(new SqlParameter("@IsDefault", isDefault));

            // Returns the written-back credential id on success and 0 when ExecuteCmd reports
            // failure.
            if (ExecuteCmd("SetSecurityCredentials", paramz, false))
                return (int)resultParam.Value;
            else
                return 0;
        }

        /// <summary>Get all scales</summary>
        public DataSet GetScales()
        {
            // The result is held in a local only to be returned; no filtering happens here.
            DataSet scales = ExecuteAndReturnDataSet("GetScales", false, MethodCache.SlidingExpiration.None);
            return scales;
        }

        /// <summary>Get the scale types</summary>
        public DataSet GetScaleTypes()
        {
            // Lists scale types with no arguments.
            return ExecuteAndReturnDataSet("GetScaleTypes", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Load a scale</summary>
        /// <param name="scaleId">The scale ID</param>
        public DataSet GetScale(int scaleId)
        {
            // Fetches one scale as a DataSet keyed by @ScaleID.
            SqlParameter param = NullableSqlParameter.Create("@ScaleID", scaleId);
            return ExecuteAndReturnDataSet("GetScale", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Save a scale</summary>
        /// <param name="scaleId">The scale id</param>
        /// <param name="description">Scale description</param>
        /// <param name="scaleTypeId">Scale type ID</param>
        /// <param name="portNumber">Port number</param>
        /// <param name="portSettings">Port settings (in CSV format), namely: baud rate, parity, data bits and stop bits</param>
        public int SetScale(int scaleId, string description, int scaleTypeId, int? userId,
                int portNumber, string portSettings)
        {
            // scaleId goes in and out through the InputOutput @ScaleID, which is read back after a
            // successful call.
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@ScaleID", scaleId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            // userId is optional and goes through NullableSqlParameter.Create, so a scale can be
            // saved without a user.
            paramz.Add(NullableSqlParameter.Create("@UserID", userId));
            paramz.Add(NullableSqlParameter.Create("@Description", description));
            paramz.Add(new SqlParameter("@ScaleTypeID", scaleTypeId));
            // portNumber is sent as @ComPort and portSettings as @Settings, both with the plain
            // constructor. The settings text is passed through without being parsed or checked
            // here.
            paramz.Add(new SqlParameter("@ComPort", portNumber));
            paramz.Add(new SqlParameter("@Settings", portSettings));

            // Returns the written-back scale id on success and 0 on failure.
            if (ExecuteCmd("SetScale", paramz, false))
                return (int)resultParam.Value;
            else
                return 0;
        }

        /// <summary>Delete a scale</summary>
        /// <param name="scaleId">Scale ID</param>
        public int DeleteScale(int scaleId)
        {
            // Sends one scale id as @ScaleID and returns ExecuteDeleteQuery's int unchanged.
            return ExecuteDeleteQuery("DeleteScale", "@ScaleID", scaleId, false);
        }

        /// <summary>Get all printers in database. Does not cache.</summary>
        public DataSet GetPrintersNoCache(string userName)
        {
            // The userName argument is sent as @Name to the GetPrinters command; the command name
            // differs from this method's name.
            List<SqlParameter> paramz = new List<SqlParameter>();

            paramz.Add(NullableSqlParameter.Create("@Name", userName));

            // Passes SlidingExpiration.None, like every read in this file.
            return ExecuteAndReturnDataSet("GetPrinters", paramz, false, MethodCache.SlidingExpiration.None);
        }

        /// <returns>returns a dataset of printer models for dropdown lists</returns>
        public DataSet GetPrinterModels()
        {
            // Lists printer models with no arguments.
            return ExecuteAndReturnDataSet("GetPrinterModels", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Gets one printer by the identifier</summary>
        /// <param name="printerId">Printer ID</param>
        public DataSet GetPrinter(int printerId)
        {
            // printerId uses the plain constructor, so some id is always sent.
            SqlParameter param = new SqlParameter("@PrinterID", printerId);
            return ExecuteAndReturnDataSet("GetPrinter", param, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>Saves a printers information</summary>
        /// <returns>the printer identity, or 0 when saving fails</returns>
        public int SetPrinter(int printerId, int? printerModelId, string printerName, string printerLocation, bool isFaulty, bool isRemote, int? printerPort, int? organizationId)
        {
            // printerId goes in and out through the InputOutput @PrinterID and becomes the return
            // value after a successful call.
            List<SqlParameter> paramz = new List<SqlParameter>();

            SqlParameter resultParam = new SqlParameter("@PrinterID", printerId);
            resultParam.Direction = ParameterDirection.InputOutput;

            paramz.Add(resultParam);
            paramz.Add(NullableSqlParameter.Create("@PrinterModelID", printerModelId));
            // printerName travels as @Description, isFaulty as @Fault, isRemote as @Remote and
            // printerPort as @Port. The model id, port and organization id are nullable and go
            // through NullableSqlParameter.Create.
            paramz.Add(NullableSqlParameter.Create("@Description", printerName));
            paramz.Add(NullableSqlParameter.Create("@Location", printerLocation));
            paramz.Add(new SqlParameter("@Fault", isFaulty));
            paramz.Add(new SqlParameter("@Remote", isRemote));
            paramz.Add(NullableSqlParameter.Create("@Port", printerPort));
            paramz.Add(NullableSqlParameter.Create("@OrganizationId", organizationId));

            // ExecuteCmd's result picks between the id written back into @PrinterID and 0.
            if (ExecuteCmd("SetPrinter", paramz, false))
                return (int)resultParam.Value;
            else
                return 0;
        }

        /// <summary>Delete a printer</summary>
        /// <param name="printerId">Printer ID</param>
        public int DeletePrinter(int printerId)
        {
            // Sends one printer id as @PrinterID and returns ExecuteDeleteQuery's int as is.
            return ExecuteDeleteQuery("DeletePrinter", "@PrinterID", printerId, false);
        }

    }
}
