/*
 * Names each end-of-day run state, marked for data-contract serialization so members travel by
 * name; close-out, documentation, transmit and tidy-up phases each have started, finished and
 * failed states.
 */
using System.Runtime.Serialization;

namespace Telrino.Core.Enums
{
    [DataContract]
    public enum EndOfDayStates
    {
        /// <summary>
        /// Numbering starts at 1, so default value 0 matches no member; later members count up,
        /// making ProduceDocumentationWarning 17.
        /// </summary>
        [EnumMember] Started = 1,
        [EnumMember] Finished,
        [EnumMember] Failed,
        [EnumMember] Unknown,
        [EnumMember] CloseOutStarted,
        [EnumMember] CloseOutFinished,
        [EnumMember] CloseOutFailed,
        [EnumMember] ProduceDocumentationStarted,
        [EnumMember] ProduceDocumentationFinished,
        [EnumMember] ProduceDocumentationFailed,
        [EnumMember] TransmitDataStarted,
        [EnumMember] TransmitDataFinished,
        [EnumMember] TransmitDataFailed,
        [EnumMember] TidyUpStarted,
        [EnumMember] TidyUpFinished,
        [EnumMember] TidyUpFailed,
        [EnumMember] ProduceDocumentationWarning
    }
}
