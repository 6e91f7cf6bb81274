/*
 * Writes and reads shipment contents, their materials and the materials' exemptions through named
 * database commands, as part of the Database class. Each Add method turns its arguments into
 * SqlParameter objects, appends Int output parameters, runs the command through ExecuteCmd and
 * then reads the new record's ID back from an output parameter. The ID that AddContent hands back
 * is what AddContentMaterial takes as its content ID, and the material ID that AddContentMaterial
 * hands back is what AddContentMaterialExemption takes, so records are created top-down in that
 * order. The two Get methods log any exception and return null instead of throwing, while the
 * three Add methods let exceptions reach their caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        #region Contents
        /// <summary>
        /// Add a Content for a Shipment Requisition or a Package (to calculate the package requirements)
        /// </summary>
        /// <param name="shipmentRequisitionID">ID of the Shipment Requisition to associate the content to</param>
        /// <param name="packageID">ID of the Package to associate the content to</param>
        /// <param name="pendingID">ID of the Pending record to associate the content to</param>
        /// <param name="packItemID">ID of the Pack Item to associate the content to</param>
        /// <param name="code">Code of the content (like Sales Order Item)</param>
        /// <param name="quantity">Quantity of the content</param>
        /// <param name="monetaryValue">MonetaryValue of the content</param>
        /// <param name="monetaryTotalValue">Total MonetaryValue of the content</param>
        /// <param name="weightExact">WeightExact of the content</param>
        /// <param name="description">Description of the content</param>
        /// <param name="originCountryCode">OriginCountryCode of the content</param>
        /// <param name="purchaseOrderNumber">PurchaseOrderNumber of the content</param>
        /// <param name="salesOrderNumber">SalesOrderNumber of the content</param>
        /// <param name="itemCode">ItemCode of the content</param>
        /// <param name="itemDescription">ItemDescription of the content</param>
        /// <param name="orderedQuantity">OrderedQuantity of the content</param>
        /// <param name="unitsOfMeasure">UnitsOfMeasure of the content</param>
        /// <param name="customerCode">CustomerCode of the content</param>
        /// <param name="positionInContainer">PositionInContainer of the content</param>
        /// <param name="backOrderedQuantity">BackOrderedQuantity of the content</param>
        /// <param name="partNumber">PartNumber of the content</param>
        /// <param name="binNumber">BinNumber of the content</param>
        /// <param name="lotNumber">LotNumber of the content</param>
        /// <param name="serialNumber">SerialNumber of the content</param>
        /// <param name="orderID">Orderid of the content</param>
        /// <param name="pickListID">PickListid of the content</param>
        /// <param name="hazardous">Hazardous of the content</param>
        /// <param name="hazardousExemptionID">HazardousExemptionID of the content</param>
        /// <param name="hazardousType">HazardousType of the content</param>
        /// <param name="hazardousUnits">HazardousUnits of the content</param>
        /// <param name="hazardousUnitsUOM">HazardousUnitsUOM of the content</param>
        /// <param name="hazardousDescription">HazardousDescription of the content</param>
        /// <param name="hazardousProperShippingName">HazardousProperShippingName of the content</param>
        /// <param name="hazardousIdentifier">HazardousIdentifier of the content</param>
        /// <param name="hazardousClass">HazardousClass of the content</param>
        /// <param name="hazardousSubClass">HazardousSubClass of the content</param>
        /// <param name="hazardousPackingGroup">HazardousPackingGroup of the content</param>
        /// <param name="hazardousTechnicalName">HazardousTechnicalName of the content</param>
        /// <param name="hazardousTotalQuantity">HazardousTotalQuantity of the content</param>
        /// <param name="hazardousTotalQuantityUOM">HazardousTotalQuantityUOM of the content</param>
        /// <param name="hazardousLabelCodes">HazardousLabelCodes of the content</param>
        /// <param name="hazardousAccessible">HazardousAccessible of the content</param>
        /// <param name="hazardousPassengerAircraft">HazardousPassengerAircraft of the content</param>
        /// <param name="hazardousCargoAircraftOnly">HazardousCargoAircraftOnly of the content</param>
        /// <param name="hazardousLabelCodesMask">HazardousLabelCodesMask of the content</param>
        /// <param name="hazardousRequiredInformation">HazardousRequiredInformation of the content</param>
        /// <param name="hazardousConsumerCommodity">HazardousConsumerCommodity of the content</param>
        /// <param name="hazardousPackingInstructions">HazardousPackingInstructions of the content</param>
        /// <param name="hazardousIsSpecialProvisionA1A2A51A109">HazardousIsSpecialProvisionA1A2A51A109 of the content</param>
        /// <param name="preferenceCriterion">PreferenceCriterion of the content</param>
        /// <param name="senderIsProducer">SenderIsProducer of the content</param>
        /// <param name="producerEvidence">ProducerEvidence of the content</param>
        /// <param name="regionalValueContentCalculatedUsingNetCostMethod">RegionalValueContentCalculatedUsingNetCostMethod of the content</param>
        /// <param name="regionalValueContentStartDate">RegionalValueContentStartDate of the content</param>
        /// <param name="regionalValueContentEndDate">RegionalValueContentEndDate of the content</param>
        /// <param name="jointProduction">JointProduction of the content</param>
        /// <param name="originRegion">OriginRegion of the content</param>
        /// <param name="totalWeight">TotalWeight of the content</param>
        /// <param name="packagingDescription">PackagingDescription of the content</param>
        /// <param name="nmfc">NMFC of the content</param>
        /// <param name="freightClass">FreightClass of the content</param>
        /// <param name="eccn">ECCN of the content</param>
        /// <param name="weightUOM">WeightUOM of the content</param>
        /// <returns>The return code of the operation, 1003 if the quantity is not positive</returns>
        public int AddContent(
                 int shipmentRequisitionID,
                 int packageID,
                 int pendingID,
                 int packItemID,
                 string code,
                 double quantity,
                 double monetaryValue,
                 double monetaryTotalValue,
                 double weightExact,
                 string description,
                 string originCountryCode,
                 string purchaseOrderNumber,
                 string salesOrderNumber,
                 string itemCode,
                 string itemDescription,
                 double orderedQuantity,
                 string unitsOfMeasure,
                 string customerCode,
                 int positionInContainer,
                 double backOrderedQuantity,
                 string partNumber,
                 string binNumber,
                 string lotNumber,
                 string serialNumber,
                 int orderID,
                 int pickListID,

            // hazardous
                NullableBoolean hazardous,
                int hazardousExemptionID,
                string hazardousType,
                double hazardousUnits,
                string hazardousUnitsUOM,
                string hazardousDescription,
                string hazardousProperShippingName,
                string hazardousIdentifier,
                string hazardousClass,
                string hazardousSubClass,
                string hazardousPackingGroup,
                string hazardousTechnicalName,
                double hazardousTotalQuantity,
                string hazardousTotalQuantityUOM,
                string hazardousLabelCodes,
                NullableBoolean hazardousAccessible,
                NullableBoolean hazardousPassengerAircraft,
                NullableBoolean hazardousCargoAircraftOnly,
                int hazardousLabelCodesMask,
                string hazardousRequiredInformation,
                NullableBoolean hazardousConsumerCommodity,
                string hazardousPackingInstructions,
                NullableBoolean hazardousIsSpecialProvisionA1A2A51A109,

                //preferential info
                 string preferenceCriterion,
                 NullableBoolean senderIsProducer,
                 int producerEvidence,
                 NullableBoolean regionalValueContentCalculatedUsingNetCostMethod,
                 DateTime regionalValueContentStartDate,
                 DateTime regionalValueContentEndDate,
                 NullableBoolean jointProduction,
                 string originRegion,
                 double totalWeight,
                 string packagingDescription,
                 string nmfc,
                 string freightClass,
                 string eccn,
                 string weightUOM,
                 int? currencyCodeID,
            // SDS
                 string materialKey,
                 string nameKey,
                 string innerPackagingType,
                 string packageInstructionType,
                 NullableBoolean reportableQuantity,
                 NullableBoolean mixture,
                 NullableBoolean solution,
                 NullableBoolean solid,
                 NullableBoolean molten,
                 NullableBoolean liquid,
                 NullableBoolean stabilized,
                 NullableBoolean waste,
                 NullableBoolean hot,
                 NullableBoolean marinePollutant,
                 NullableBoolean elevatedTemperature,
                 NullableBoolean empty,
                 NullableBoolean isMaterialNonHazmat,
                 NullableBoolean isMaterialNotInPackage,
                 NullableBoolean isInnerPackagingLiquid,
                 NullableBoolean showMarinePollutantLabel,
                 NullableBoolean showOrientationLabel,
                 string customInnerPackagingType,
                 string netExplosiveAbbreviation,
                 string authorization,
                 string ergNumber,
                 string additionalQuantityInformation,
                 string toxicInhalationHazardZone,
                 string otherRequiredInformation,
                 string emptyPackageType,
                 string netExplosiveQty,
                 string netExplosiveQtyUOM,
                 string specialProvision,

                //Radionuclide
                string radionuclideName,
                double radionuclideActivity,
                string radionuclideMeasure,
                string radionuclideRadioactivePackagingType,
                double radionuclideTransportIndex,
                string radionuclideRadioactiveLabelType,
                int radionuclideSurfaceReading,
                string radionuclidePhysicalForm,
                string radionuclideChemicalFormula,
                int radionuclideExceptedPackagesRadioactiveMaterialsIndicator,
                double radionuclideCriticalitySafetyIndex,
                double radionuclideLength,
                double radionuclideWidth,
                double radionuclideHeight,
                string radionuclideDimensionsUOM,
                out int contentID)
        {
            // result is replaced either by the 1003 rejection code or by the value the command
            // writes into @ReturnCode, so this initial 0 is never returned as it stands.
            int result = 0;
            // An out parameter must be assigned on every path, including the early 1003 return
            // below, so it is set to 0 before anything can exit; a caller that gets 1003 therefore
            // sees contentID 0 and knows no row was written.
            contentID = 0;

            // The negated test also rejects NaN, because every comparison with NaN is false; a
            // plain quantity <= 0 check would let NaN through. Examples: 0 returns 1003, -2.5
            // returns 1003, double.NaN returns 1003, and 0.001 passes. On rejection no parameter
            // is built and the database is not called.
            if (!(quantity > 0))
            {
                // 1003 is the only return code this method produces itself; every other code comes
                // from the command's @ReturnCode output.
                result = 1003;
                return result;
            }


            // Each entry is named with the @-prefixed name that the AddContent command expects, so
            // names here must stay in step with the command's parameters; the compiler cannot
            // catch a misspelled or renamed name.
            List<SqlParameter> list = new List<SqlParameter>();
            // All four owner IDs are sent together on every call; nothing here checks that at
            // least one of them is set or that any of them is positive, so that rule, if any,
            // belongs to the command.
            list.Add(NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID));
            list.Add(NullableSqlParameter.Create("@PackageID", packageID));
            list.Add(NullableSqlParameter.Create("@PendingID", pendingID));
            list.Add(NullableSqlParameter.Create("@PackItemID", packItemID));
            // The code argument is bound under the name @ContentCode, not @Code, which matters
            // when searching for where a parameter comes from.
            list.Add(NullableSqlParameter.Create("@ContentCode", code));
            // By this point quantity is known to be greater than zero and not NaN, because of the
            // guard at the top of the method.
            list.Add(NullableSqlParameter.Create("@Quantity", quantity));
            // Some numeric values are passed to Create with an extra true or false argument, which
            // selects a different Create overload whose effect is defined in NullableSqlParameter;
            // keep each flag with its value when moving or copying these lines, because dropping
            // it silently changes which overload runs.
            list.Add(NullableSqlParameter.Create("@MonetaryValue", monetaryValue, true));
            list.Add(NullableSqlParameter.Create("@MonetaryTotalValue", monetaryTotalValue, true));
            list.Add(NullableSqlParameter.Create("@WeightExact", weightExact, false));
            list.Add(NullableSqlParameter.Create("@Description", description));
            list.Add(NullableSqlParameter.Create("@OriginCountryCode", originCountryCode));
            list.Add(NullableSqlParameter.Create("@PurchaseOrderNumber", purchaseOrderNumber));
            list.Add(NullableSqlParameter.Create("@SalesOrderNumber", salesOrderNumber));
            list.Add(NullableSqlParameter.Create("@ItemCode", itemCode));
            list.Add(NullableSqlParameter.Create("@ItemDescription", itemDescription));
            list.Add(NullableSqlParameter.Create("@OrderedQuantity", orderedQuantity));
            list.Add(NullableSqlParameter.Create("@UnitsOfMeasure", unitsOfMeasure));
            list.Add(NullableSqlParameter.Create("@CustomerCode", customerCode));
            list.Add(NullableSqlParameter.Create("@PositionInContainer", positionInContainer));
            list.Add(NullableSqlParameter.Create("@BackOrderedQuantity", backOrderedQuantity));
            list.Add(NullableSqlParameter.Create("@PartNumber", partNumber));
            list.Add(NullableSqlParameter.Create("@BinNumber", binNumber));
            list.Add(NullableSqlParameter.Create("@LotNumber", lotNumber));
            list.Add(NullableSqlParameter.Create("@SerialNumber", serialNumber));
            list.Add(NullableSqlParameter.Create("@OrderID", orderID));
            list.Add(NullableSqlParameter.Create("@PickListID", pickListID));

            // hazardous
            list.Add(NullableSqlParameter.Create("@Hazardous", new bool?(hazardous.Value)));
            // The hazardous group mirrors the hazardous arguments one for one, including the
            // exemption ID and the label-codes mask, two ints for which AddContentMaterial has no
            // counterpart.
            list.Add(NullableSqlParameter.Create("@HazardousExemptionID", hazardousExemptionID));
            list.Add(NullableSqlParameter.Create("@HazardousType", hazardousType));
            // hazardousUnits and hazardousTotalQuantity carry the same false flag as WeightExact,
            // while other doubles such as OrderedQuantity are sent through the plain overload.
            list.Add(NullableSqlParameter.Create("@HazardousUnits", hazardousUnits, false));
            list.Add(NullableSqlParameter.Create("@HazardousUnitsUOM", hazardousUnitsUOM));
            list.Add(NullableSqlParameter.Create("@HazardousDescription", hazardousDescription));
            list.Add(NullableSqlParameter.Create("@HazardousProperShippingName", hazardousProperShippingName));
            list.Add(NullableSqlParameter.Create("@HazardousIdentifier", hazardousIdentifier));
            list.Add(NullableSqlParameter.Create("@HazardousClass", hazardousClass));
            list.Add(NullableSqlParameter.Create("@HazardousSubClass", hazardousSubClass));
            list.Add(NullableSqlParameter.Create("@HazardousPackingGroup", hazardousPackingGroup));
            list.Add(NullableSqlParameter.Create("@HazardousTechnicalName", hazardousTechnicalName));
            list.Add(NullableSqlParameter.Create("@HazardousTotalQuantity", hazardousTotalQuantity, false));
            list.Add(NullableSqlParameter.Create("@HazardousTotalQuantityUOM", hazardousTotalQuantityUOM));
            // Label codes travel as one string, and the integer mask goes separately under
            // @HazardousLabelCodesMask a few lines below; nothing in this method keeps the string
            // and the mask consistent with each other.
            list.Add(NullableSqlParameter.Create("@HazardousLabelCodes", hazardousLabelCodes));
            // Every NullableBoolean in this method is unwrapped through .Value and rewrapped as a
            // new bool? before reaching Create; AddContentMaterial follows the same pattern, so
            // new flags should be added the same way to reach the same Create overload.
            list.Add(NullableSqlParameter.Create("@HazardousAccessible", new bool?(hazardousAccessible.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousPassengerAircraft", new bool?(hazardousPassengerAircraft.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousCargoAircraftOnly", new bool?(hazardousCargoAircraftOnly.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousLabelCodesMask", hazardousLabelCodesMask));
            list.Add(NullableSqlParameter.Create("@HazardousRequiredInformation", hazardousRequiredInformation));
            // This flag is bound as @HazardousConsumerCommodity, whereas AddContentMaterial sends
            // its consumer-commodity flag as @ConsumerCommodity; each name belongs to its own
            // command and they are not interchangeable.
            list.Add(NullableSqlParameter.Create("@HazardousConsumerCommodity", new bool?(hazardousConsumerCommodity.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousPackingInstructions", hazardousPackingInstructions));
            list.Add(NullableSqlParameter.Create("@HazardousIsSpecialProvisionA1A2A51A109", new bool?(hazardousIsSpecialProvisionA1A2A51A109.Value)));

            //preferential info
            list.Add(NullableSqlParameter.Create("@PreferenceCriterion", preferenceCriterion));
            // The preferential group's two booleans use the same unwrap-and-rewrap pattern as the
            // hazardous flags, and producerEvidence is sent as a plain int.
            list.Add(NullableSqlParameter.Create("@SenderIsProducer", new bool?(senderIsProducer.Value)));
            list.Add(NullableSqlParameter.Create("@ProducerEvidence", producerEvidence));
            list.Add(NullableSqlParameter.Create("@RegionalValueContentCalculatedUsingNetCostMethod", new bool?(regionalValueContentCalculatedUsingNetCostMethod.Value)));
            // Both regional value content dates pass through DateInUserTimeZone before binding,
            // the only arguments here that go through a helper of this class instead of being
            // passed as given or rewrapped; both also carry the false flag.
            list.Add(NullableSqlParameter.Create("@RegionalValueContentStartDate", DateInUserTimeZone(regionalValueContentStartDate), false));
            list.Add(NullableSqlParameter.Create("@RegionalValueContentEndDate", DateInUserTimeZone(regionalValueContentEndDate), false));
            list.Add(NullableSqlParameter.Create("@JointProduction", new bool?(jointProduction.Value)));
            list.Add(NullableSqlParameter.Create("@OriginRegion", originRegion));
            // totalWeight is sent without the extra flag that weightExact carries, so the two
            // weights in this method go through different Create overloads even though both are
            // doubles.
            list.Add(NullableSqlParameter.Create("@TotalWeight", totalWeight));
            list.Add(NullableSqlParameter.Create("@PackagingDescription", packagingDescription));
            list.Add(NullableSqlParameter.Create("@NMFC", nmfc));
            list.Add(NullableSqlParameter.Create("@FreightClass", freightClass));
            list.Add(NullableSqlParameter.Create("@ECCN", eccn));
            // currencyCodeID follows weightUOM in the signature but is only added after the SDS
            // group below; the order of entries in this list does not follow the order of the
            // signature in several places.
            list.Add(NullableSqlParameter.Create("@WeightUOM", weightUOM));

            // SDS
            list.Add(NullableSqlParameter.Create("@MaterialKey", materialKey));
            // The SDS values map one for one onto parameters of matching names; Solution is added
            // before Mixture although the signature lists mixture first.
            list.Add(NullableSqlParameter.Create("@NameKey", nameKey));
            list.Add(NullableSqlParameter.Create("@InnerPackagingType", innerPackagingType));
            list.Add(NullableSqlParameter.Create("@PackageInstructionType", packageInstructionType));
            list.Add(NullableSqlParameter.Create("@ReportableQuantity", new bool?(reportableQuantity.Value)));
            list.Add(NullableSqlParameter.Create("@Solution", new bool?(solution.Value)));
            list.Add(NullableSqlParameter.Create("@Mixture", new bool?(mixture.Value)));
            list.Add(NullableSqlParameter.Create("@Solid", new bool?(solid.Value)));
            list.Add(NullableSqlParameter.Create("@Molten", new bool?(molten.Value)));
            list.Add(NullableSqlParameter.Create("@Liquid", new bool?(liquid.Value)));
            list.Add(NullableSqlParameter.Create("@Stabilized", new bool?(stabilized.Value)));
            list.Add(NullableSqlParameter.Create("@Waste", new bool?(waste.Value)));
            list.Add(NullableSqlParameter.Create("@Hot", new bool?(hot.Value)));
            list.Add(NullableSqlParameter.Create("@MarinePollutant", new bool?(marinePollutant.Value)));
            list.Add(NullableSqlParameter.Create("@ElevatedTemperature", new bool?(elevatedTemperature.Value)));
            list.Add(NullableSqlParameter.Create("@Empty", new bool?(empty.Value)));
            // These SDS flags are sent under the same names by AddContentMaterial, so a flag added
            // to one method's SDS group usually needs the same change in the other.
            list.Add(NullableSqlParameter.Create("@IsMaterialNonHazmat", new bool?(isMaterialNonHazmat.Value)));
            list.Add(NullableSqlParameter.Create("@IsMaterialNotInPackage", new bool?(isMaterialNotInPackage.Value)));
            list.Add(NullableSqlParameter.Create("@IsInnerPackagingLiquid", new bool?(isInnerPackagingLiquid.Value)));
            list.Add(NullableSqlParameter.Create("@ShowMarinePollutantLabel", new bool?(showMarinePollutantLabel.Value)));
            list.Add(NullableSqlParameter.Create("@ShowOrientationLabel", new bool?(showOrientationLabel.Value)));
            list.Add(NullableSqlParameter.Create("@CustomInnerPackagingType", customInnerPackagingType));
            list.Add(NullableSqlParameter.Create("@NetExplosiveAbbreviation", netExplosiveAbbreviation));
            list.Add(NullableSqlParameter.Create("@Authorization", authorization));
            list.Add(NullableSqlParameter.Create("@ErgNumber", ergNumber));
            list.Add(NullableSqlParameter.Create("@AdditionalQuantityInformation", additionalQuantityInformation));
            list.Add(NullableSqlParameter.Create("@ToxicInhalationHazardZone", toxicInhalationHazardZone));
            list.Add(NullableSqlParameter.Create("@OtherRequiredInformation", otherRequiredInformation));
            list.Add(NullableSqlParameter.Create("@EmptyPackageType", emptyPackageType));
            // The net explosive quantity is passed as a string, not a number, with its unit of
            // measure in a separate string, so no numeric check happens on it here.
            list.Add(NullableSqlParameter.Create("@NetExplosiveQty", netExplosiveQty));
            list.Add(NullableSqlParameter.Create("@NetExplosiveQtyUOM", netExplosiveQtyUOM));
            list.Add(NullableSqlParameter.Create("@SpecialProvision", specialProvision));
            // currencyCodeID is the only int? argument in the method, so it is the one ID here
            // that a caller can pass as null directly.
            list.Add(NullableSqlParameter.Create("@CurrencyCodeID", currencyCodeID));

            // Radionuclide parameter names differ from the argument names in places:
            // radionuclideMeasure becomes @RadionuclideActivityMeasure, and the length, width,
            // height and their unit become @RadionuclideDIMLength, @RadionuclideDIMWidth,
            // @RadionuclideDIMHeight and @RadionuclideDIMUnits.
            list.Add(NullableSqlParameter.Create("@RadionuclideName", radionuclideName));
            list.Add(NullableSqlParameter.Create("@RadionuclideActivityMeasure", radionuclideMeasure));
            list.Add(NullableSqlParameter.Create("@RadionuclideRadioactivePackagingType", radionuclideRadioactivePackagingType));
            list.Add(NullableSqlParameter.Create("@RadionuclideRadioactiveLabelType", radionuclideRadioactiveLabelType));
            list.Add(NullableSqlParameter.Create("@RadionuclideSurfaceReading", radionuclideSurfaceReading));
            list.Add(NullableSqlParameter.Create("@RadionuclidePhysicalForm", radionuclidePhysicalForm));
            list.Add(NullableSqlParameter.Create("@RadionuclideChemicalFormula", radionuclideChemicalFormula));
            list.Add(NullableSqlParameter.Create("@RadionuclideExceptedPackagesRadioactiveMaterialsIndicator", radionuclideExceptedPackagesRadioactiveMaterialsIndicator));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMLength", radionuclideLength));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMWidth", radionuclideWidth));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMHeight", radionuclideHeight));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMUnits", radionuclideDimensionsUOM));
            // The criticality safety index, activity and transport index are added after the
            // dimensions, not in signature order, and are passed without the extra flag.
            list.Add(NullableSqlParameter.Create("@RadionuclideCriticalitySafetyIndex", radionuclideCriticalitySafetyIndex));
            list.Add(NullableSqlParameter.Create("@RadionuclideActivity", radionuclideActivity));
            list.Add(NullableSqlParameter.Create("@RadionuclideTransportIndex", radionuclideTransportIndex));
            
            // @ReturnCode is an Int output with no input value; the command sets it during
            // execution and it becomes this method's result.
            SqlParameter paramResult = new SqlParameter("@ReturnCode", System.Data.SqlDbType.Int);
            paramResult.Direction = System.Data.ParameterDirection.Output;

            // @ContentID receives the ID of the newly written content, which a caller passes on as
            // contentID to AddContentMaterial.
            SqlParameter paramContentID = new SqlParameter("@ContentID", System.Data.SqlDbType.Int);
            paramContentID.Direction = System.Data.ParameterDirection.Output;

            // Both outputs must be in the list before ExecuteCmd runs, because their Value is only
            // filled in during execution and is read back from these same objects afterwards.
            list.Add(paramResult);
            list.Add(paramContentID);
            // The command name must match the database command; any exception from execution
            // propagates to the caller, because this method has no try block, and then neither
            // output is read.
            ExecuteCmd("AddContent", list, true);
            // Convert.ToInt32 accepts any boxed numeric type the provider returns for the output;
            // a DBNull left in @ReturnCode makes it throw InvalidCastException.
            result = Convert.ToInt32(paramResult.Value);

            // The direct cast needs a boxed int; a DBNull in @ContentID throws
            // InvalidCastException after the return code has been read. contentID is taken
            // whatever the return code says, so callers should look at the result before relying
            // on the ID.
            contentID = (int)paramContentID.Value; 

            // Returns 1003 for a zero, negative or NaN quantity, and otherwise exactly what the
            // command reported in @ReturnCode.
            return result;
        }

        /// <summary>
        /// Get the Contents associated with the specified Shipment Requisition and/or Package
        /// </summary>
        /// <param name="shipmentRequisitionID">Shipment Requisition ID</param>
        /// <param name="packageID">Package ID</param>
        /// <param name="pendingID">Pending ID</param>
        /// <param name="packItemID">Pack Item ID</param>
        /// <returns>A DataSet representing a GetContents result set</returns>
        public DataSet GetContents(int shipmentRequisitionID, int packageID, int pendingID, int packItemID)
        {
            // ds is only assigned by the ExecuteAndReturnDataSet call, so it stays null if
            // anything in the try block throws.
            DataSet ds = null;
            try
            {
                // All four IDs are always sent, even when a caller cares about only one of them;
                // how they combine to select rows is left to the GetContents command.
                SqlParameter[] parameters = new SqlParameter[4];
                parameters[0] = NullableSqlParameter.Create("@ShipmentRequisitionID", shipmentRequisitionID);
                parameters[1] = NullableSqlParameter.Create("@PackageID", packageID);
                parameters[2] = NullableSqlParameter.Create("@PendingID", pendingID);
                parameters[3] = NullableSqlParameter.Create("@PackItemID", packItemID);
                // The DataSet comes back from the command named GetContents; the false flag and
                // the None sliding-expiration value are simply passed through to
                // ExecuteAndReturnDataSet.
                ds = this.ExecuteAndReturnDataSet("GetContents", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the method returns null instead of
                // throwing, and callers must check for null before reading any table.
                TelrinoLog.WriteException(ex);
            }
            // Either the DataSet from the command or null after a logged exception.
            return ds;
        }

        /// <summary>
        /// Adds one material record beneath an existing content, identified by the contentID that
        /// AddContent returned, and hands back the new material's ID through ContentMaterialID.
        /// Unlike AddContent it neither checks quantity nor reads a return code and returns
        /// nothing, so failure shows only as an exception from ExecuteCmd or from the final cast.
        /// Its SDS and radionuclide groups mostly match AddContent's, while its hazardous group is
        /// smaller and adds label and air-label strings.
        /// </summary>
        public void AddContentMaterial(
                int contentID,
                double quantity,
                string quantityUOM,
                double weight,
                string weightUOM,
                NullableBoolean hazardous,
                string hazardousProperShippingName,
                string hazardousIdentifier,
                string hazardousClass,
                string hazardousSubClass,
                string hazardousPackingGroup,
                string hazardousTechnicalName,
                double hazardousTotalQuantity,
                string hazardousLabelCodes,
                string hazardousLabels,
                string hazardousAirLabels,
                NullableBoolean hazardousAccessible,
                NullableBoolean hazardousPassengerAircraft,
                NullableBoolean hazardousCargoAircraftOnly,
                string hazardousPackingInstructions,

                // SDS
                 string materialKey,
                 string nameKey,
                 string innerPackagingType,
                 string packageInstructionType,
                 NullableBoolean reportableQuantity,
                 NullableBoolean consumerCommodity,
                 NullableBoolean mixture,
                 NullableBoolean solution,
                 NullableBoolean solid,
                 NullableBoolean molten,
                 NullableBoolean liquid,
                 NullableBoolean stabilized,
                 NullableBoolean waste,
                 NullableBoolean hot,
                 NullableBoolean marinePollutant,
                 NullableBoolean elevatedTemperature,
                 NullableBoolean empty,
                 NullableBoolean isMaterialNonHazmat,
                 NullableBoolean isMaterialNotInPackage,
                 NullableBoolean isInnerPackagingLiquid,
                 NullableBoolean showMarinePollutantLabel,
                 NullableBoolean showOrientationLabel,
                 string customInnerPackagingType,
                 string netExplosiveAbbreviation,
                 string authorization,
                 string ergNumber,
                 string additionalQuantityInformation,
                 string toxicInhalationHazardZone,
                 string otherRequiredInformation,
                 string emptyPackageType,
                 string netExplosiveQty,
                 string netExplosiveQtyUOM,
                 string specialProvision,

                //Radionuclide
                string radionuclideName,
                double radionuclideActivity,
                string radionuclideMeasure,
                string radionuclideRadioactivePackagingType,
                double radionuclideTransportIndex,
                string radionuclideRadioactiveLabelType,
                int radionuclideSurfaceReading,
                string radionuclidePhysicalForm,
                string radionuclideChemicalFormula,
                int radionuclideExceptedPackagesRadioactiveMaterialsIndicator,
                double radionuclideCriticalitySafetyIndex,
                double radionuclideLength,
                double radionuclideWidth,
                double radionuclideHeight,
                string radionuclideDimensionsUOM,
                out int ContentMaterialID)
        {
            // C# requires the out parameter to be assigned before the method returns; 0 is its
            // value until the command's output replaces it.
            ContentMaterialID = 0;
            List<SqlParameter> list = new List<SqlParameter>();
            // contentID links the material to its parent content; nothing here checks that it is
            // non-zero or that the content exists, so a bad ID is caught, if at all, by the
            // command.
            list.Add(NullableSqlParameter.Create("@ContentID", contentID));
            // Quantity is not checked here, so zero, negative or NaN values go to the command
            // unchanged, unlike the guard in AddContent.
            list.Add(NullableSqlParameter.Create("@Quantity", quantity));
            list.Add(NullableSqlParameter.Create("@QuantityUOM", quantityUOM));
            // weight carries the same false flag as WeightExact in AddContent, while quantity uses
            // the plain overload.
            list.Add(NullableSqlParameter.Create("@Weight", weight, false));
            list.Add(NullableSqlParameter.Create("@WeightUOM", weightUOM));
            list.Add(NullableSqlParameter.Create("@Hazardous", new bool?(hazardous.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousProperShippingName", hazardousProperShippingName));
            list.Add(NullableSqlParameter.Create("@HazardousIdentifier", hazardousIdentifier));
            list.Add(NullableSqlParameter.Create("@HazardousClass", hazardousClass));
            list.Add(NullableSqlParameter.Create("@HazardousSubClass", hazardousSubClass));
            list.Add(NullableSqlParameter.Create("@HazardousPackingGroup", hazardousPackingGroup));
            list.Add(NullableSqlParameter.Create("@HazardousTechnicalName", hazardousTechnicalName));
            list.Add(NullableSqlParameter.Create("@HazardousTotalQuantity", hazardousTotalQuantity, false));
            list.Add(NullableSqlParameter.Create("@HazardousLabelCodes", hazardousLabelCodes));
            // Hazardous labels and air labels are separate strings that only this method sends;
            // AddContent has no matching parameters.
            list.Add(NullableSqlParameter.Create("@HazardousLabels", hazardousLabels));
            list.Add(NullableSqlParameter.Create("@HazardousAirLabels", hazardousAirLabels));
            list.Add(NullableSqlParameter.Create("@HazardousAccessible", new bool?(hazardousAccessible.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousPassengerAircraft", new bool?(hazardousPassengerAircraft.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousCargoAircraftOnly", new bool?(hazardousCargoAircraftOnly.Value)));
            list.Add(NullableSqlParameter.Create("@HazardousPackingInstructions", hazardousPackingInstructions));

            // SDS
            list.Add(NullableSqlParameter.Create("@MaterialKey", materialKey));
            list.Add(NullableSqlParameter.Create("@NameKey", nameKey));
            list.Add(NullableSqlParameter.Create("@InnerPackagingType", innerPackagingType));
            list.Add(NullableSqlParameter.Create("@PackageInstructionType", packageInstructionType));
            list.Add(NullableSqlParameter.Create("@ReportableQuantity", new bool?(reportableQuantity.Value)));
            // consumerCommodity is bound as @ConsumerCommodity here, not under the
            // @HazardousConsumerCommodity name that AddContent uses.
            list.Add(NullableSqlParameter.Create("@ConsumerCommodity", new bool?(consumerCommodity.Value)));
            list.Add(NullableSqlParameter.Create("@Solution", new bool?(solution.Value)));
            list.Add(NullableSqlParameter.Create("@Mixture", new bool?(mixture.Value)));
            list.Add(NullableSqlParameter.Create("@Solid", new bool?(solid.Value)));
            list.Add(NullableSqlParameter.Create("@Molten", new bool?(molten.Value)));
            list.Add(NullableSqlParameter.Create("@Liquid", new bool?(liquid.Value)));
            list.Add(NullableSqlParameter.Create("@Stabilized", new bool?(stabilized.Value)));
            list.Add(NullableSqlParameter.Create("@Waste", new bool?(waste.Value)));
            list.Add(NullableSqlParameter.Create("@Hot", new bool?(hot.Value)));
            list.Add(NullableSqlParameter.Create("@MarinePollutant", new bool?(marinePollutant.Value)));
            list.Add(NullableSqlParameter.Create("@ElevatedTemperature", new bool?(elevatedTemperature.Value)));
            list.Add(NullableSqlParameter.Create("@Empty", new bool?(empty.Value)));
            list.Add(NullableSqlParameter.Create("@IsMaterialNonHazmat", new bool?(isMaterialNonHazmat.Value)));
            list.Add(NullableSqlParameter.Create("@IsMaterialNotInPackage", new bool?(isMaterialNotInPackage.Value)));
            list.Add(NullableSqlParameter.Create("@IsInnerPackagingLiquid", new bool?(isInnerPackagingLiquid.Value)));
            list.Add(NullableSqlParameter.Create("@ShowMarinePollutantLabel", new bool?(showMarinePollutantLabel.Value)));
            list.Add(NullableSqlParameter.Create("@ShowOrientationLabel", new bool?(showOrientationLabel.Value)));
            list.Add(NullableSqlParameter.Create("@CustomInnerPackagingType", customInnerPackagingType));
            list.Add(NullableSqlParameter.Create("@NetExplosiveAbbreviation", netExplosiveAbbreviation));
            list.Add(NullableSqlParameter.Create("@Authorization", authorization));
            list.Add(NullableSqlParameter.Create("@ErgNumber", ergNumber));
            list.Add(NullableSqlParameter.Create("@AdditionalQuantityInformation", additionalQuantityInformation));
            list.Add(NullableSqlParameter.Create("@ToxicInhalationHazardZone", toxicInhalationHazardZone));
            list.Add(NullableSqlParameter.Create("@OtherRequiredInformation", otherRequiredInformation));
            list.Add(NullableSqlParameter.Create("@EmptyPackageType", emptyPackageType));
            list.Add(NullableSqlParameter.Create("@NetExplosiveQty", netExplosiveQty));
            list.Add(NullableSqlParameter.Create("@NetExplosiveQtyUOM", netExplosiveQtyUOM));
            list.Add(NullableSqlParameter.Create("@SpecialProvision", specialProvision));
            // The radionuclide names match those in AddContent, including the renamed activity
            // measure and the DIM dimension parameters, so a change to one block usually needs the
            // same change in the other.
            list.Add(NullableSqlParameter.Create("@RadionuclideName", radionuclideName));
            list.Add(NullableSqlParameter.Create("@RadionuclideActivityMeasure", radionuclideMeasure));
            list.Add(NullableSqlParameter.Create("@RadionuclideRadioactivePackagingType", radionuclideRadioactivePackagingType));
            list.Add(NullableSqlParameter.Create("@RadionuclideRadioactiveLabelType", radionuclideRadioactiveLabelType));
            list.Add(NullableSqlParameter.Create("@RadionuclideSurfaceReading", radionuclideSurfaceReading));
            list.Add(NullableSqlParameter.Create("@RadionuclidePhysicalForm", radionuclidePhysicalForm));
            list.Add(NullableSqlParameter.Create("@RadionuclideChemicalFormula", radionuclideChemicalFormula));
            list.Add(NullableSqlParameter.Create("@RadionuclideExceptedPackagesRadioactiveMaterialsIndicator", radionuclideExceptedPackagesRadioactiveMaterialsIndicator));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMLength", radionuclideLength));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMWidth", radionuclideWidth));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMHeight", radionuclideHeight));
            list.Add(NullableSqlParameter.Create("@RadionuclideDIMUnits", radionuclideDimensionsUOM));
            list.Add(NullableSqlParameter.Create("@RadionuclideCriticalitySafetyIndex", radionuclideCriticalitySafetyIndex));
            list.Add(NullableSqlParameter.Create("@RadionuclideActivity", radionuclideActivity));
            list.Add(NullableSqlParameter.Create("@RadionuclideTransportIndex", radionuclideTransportIndex));

            // This is the only output parameter; the command has no @ReturnCode, so success is
            // judged only by the absence of an exception.
            SqlParameter paramContentMaterialID = new SqlParameter("@ContentMaterialID", System.Data.SqlDbType.Int);
            paramContentMaterialID.Direction = System.Data.ParameterDirection.Output;

            list.Add(paramContentMaterialID);
            // Runs the AddContentMaterial command with the same true flag used by AddContent;
            // exceptions are not caught here and reach the caller before ContentMaterialID is
            // read.
            ExecuteCmd("AddContentMaterial", list, true);

            // The unboxing cast requires an int in the output, and a DBNull there throws
            // InvalidCastException. The value is what AddContentMaterialExemption expects as its
            // contentMaterialID.
            ContentMaterialID = (int)paramContentMaterialID.Value; 
        }
/// <summary>
        /// Get all the Material's for a Content.
        /// </summary>
        /// <param name="contentID">ID of the Content to get the materials from</param>
        /// <returns>ContentMaterial DataSet</returns>
        public DataSet GetContentMaterials(int contentID)
        {
            // ds stays null unless the command call completes, matching the pattern of
            // GetContents.
            DataSet ds = null;
            try
            {
                // Only the content ID is sent, so the result holds the materials added under that
                // one content by AddContentMaterial.
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = NullableSqlParameter.Create("@ContentID", contentID);
                // The false flag and the None sliding-expiration value are passed through
                // unchanged, as in GetContents.
                ds = this.ExecuteAndReturnDataSet("GetContentMaterials", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers get null on failure and must
                // check for it before reading tables.
                TelrinoLog.WriteException(ex);
            }
            // Either the materials DataSet or null after a logged exception.
            return ds;
        }

        /// <summary>
        /// Attaches one exemption, given as a type string and a name string, to an existing
        /// material identified by the ID from AddContentMaterial, and hands back the new
        /// exemption's ID. Neither string is checked for null or empty here; whatever
        /// NullableSqlParameter.Create produces from them is sent. Like AddContentMaterial it has
        /// no return code, and exceptions from ExecuteCmd reach the caller.
        /// </summary>
        public void AddContentMaterialExemption(
            int contentMaterialID,
            string type,
            string name,
            out int contentMaterialExemptionID)
        {
            // The out parameter must be assigned before return, so it is 0 until the command's
            // output is read.
            contentMaterialExemptionID = 0;

            List<SqlParameter> list = new List<SqlParameter>();
            // contentMaterialID is sent as given; nothing here checks that it refers to an
            // existing material.
            list.Add(NullableSqlParameter.Create("@ContentMaterialID", contentMaterialID));
            list.Add(NullableSqlParameter.Create("@Type", type));
            list.Add(NullableSqlParameter.Create("@Name", name));
            
            // The output receives the ID of the new exemption and is read back from this same
            // object after execution.
            SqlParameter paramContentMaterialExemptionID = new SqlParameter("@ContentMaterialExemptionID", System.Data.SqlDbType.Int);
            paramContentMaterialExemptionID.Direction = System.Data.ParameterDirection.Output;

            list.Add(paramContentMaterialExemptionID);
            // Runs the AddContentMaterialExemption command; it is the last step of the content,
            // material, exemption chain, and no output of it feeds another method in this class.
            ExecuteCmd("AddContentMaterialExemption", list, true);

            // The cast requires a boxed int in the output; a DBNull value throws
            // InvalidCastException instead of returning 0.
            contentMaterialExemptionID = (int)paramContentMaterialExemptionID.Value; 
        }
        
        #endregion 
    }
}
