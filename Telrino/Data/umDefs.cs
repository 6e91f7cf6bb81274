using System.Linq;

namespace Telrino.Data
{
    /// <summary>
    /// Identify the customisations that have ability to be edited in the system.
    /// </summary>
    public enum Customisations
    {
        /// <summary>
        /// 7 is skipped, so a stored 7 matches no customisation. CustomisationsGroup.Admin uses
        /// that same number.
        /// </summary>
        ArchiveFailureEmailTemplate = 1,
        BatchFailureEmailTemplate = 2,
        BPODEmailFailureEmailTemplate = 3,
        BrokerNotifierEmailTemplate = 4,
        EndOfDayFailureEmailTemplate = 5,
        ShipmentNotifierEmailTemplate = 6,
        FSMSFailureTemplate = 8,
        Admin_WelcomeEmailTemplate = 9,
        Admin_AccountCreatedEmailTemplate = 10,
        Admin_ResetEmailTemplate = 11,
        Admin_ChangePassword = 12
    }

    /// <summary>
    /// Defines locations from which a file must be included - used to identify and select correct set
    /// of customisations.
    /// </summary>
    public enum GeographicRegion
    {
        NAFTA = 1,
        EU = 2
    }

    /// <summary>
    /// These notification messages relate to the logic which is in local profiles.
    /// </summary>
    public enum NotificationMsgsType
    {
        None = 0,
        Global = 1,
        LocalProfile = 2,
        LocalLocation = 3
    }

    /// <summary>
    /// User resources are resources stored against the user. This means the header image or footer resources.
    /// </summary>
    public enum Resources
    {
        /// <summary>
        /// Numbering starts at 1, so default 0 matches no resource.
        /// </summary>
        HeaderResource = 1,
        FooterResource = 2,
    }

    /// <summary>
    /// None is 0 and Admin is 7. No value in between is defined.
    /// </summary>
    public enum CustomisationsGroup
    {
        None = 0,
        Admin = 7,
    }
}
