/*
 * Kinds of output the system can produce, from labels and delivery proofs to international,
 * hazardous, custom and end-of-day documents.
 */
namespace Telrino.Core.Enums
{
    public enum OutputBaseType
    {
        /// <summary>
        /// No member has an explicit value, so NotSpecified is 0 and the default; inserting a
        /// member renumbers all later ones.
        /// </summary>
        NotSpecified,
        Label,
        ProofOfDelivery,
        InternationalDocument,
        EndOfDayDocument,
        ShipmentRequisition,
        Placeholder,
        AutomaticProcessing,
        InternationalLabel,
        LTLDocument,
        GeneralDocument,
        CustomInternationalDocument,
        CustomLTLDocument,
        CustomGeneralDocument,
        Packing,
        AdvanceShipNotice,
        HazardousDocument,
        HazardousContentDocument,
        ConditionalDocument,
        Document,
        ConsolidatedShippingDocument,
        InsuranceDocument,
        SummaryLabel,
        ElectronicReturnReceiptDocument,
        CarrierProducedHazardousDocument,
        ReturnDocument,
    }
}
