namespace Telrino.ServiceReferencePierServe
{
    /// <summary>
    /// The members of the PierServe service reference's enums that the data layer sends.
    /// </summary>
    public enum TelrinoObjectSubTypesEnum
    {
        PonReport,
    }

    public enum TelrinoObjectActionsEnum
    {
        DisplayReport,
    }
}
