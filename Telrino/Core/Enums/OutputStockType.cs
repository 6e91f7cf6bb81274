/*
 * Label and paper stock sizes, mostly thermal, plus standard paper sizes such as Letter, Legal and
 * A4.
 */
namespace Telrino.Core.Enums
{
    public enum OutputStockType
    {
        /// <summary>
        /// Values are implicit, so Default is 0; inserting a member shifts every later number.
        /// </summary>
        Default,
        Generic,
        Thermal25x1,
        Thermal25x2,
        Thermal25x375,
        Thermal4x3,
        Thermal45x45,
        Thermal4x65,
        Thermal4x5,
        Thermal4x6,
        Thermal45x65,
        Thermal3x2,
        Thermal6x85,
        ThermalUPS01774006_4x625,
        ThermalUPS0177400801_4x8,
        ThermalUPSWorldEase_4x11,
        ThermalDHLAWB_4x75,
        Letter_85x11,
        Thermal4x45,
        Thermal4x675,
        Thermal4x8,
        ThermalUPS_4x814two_part,
        Legal_85x14,
        Executive_725x105,
        A4,
        A5,
        A6,
        Thermal4inchcontinuous,
        Thermal4x425,
    }
}
