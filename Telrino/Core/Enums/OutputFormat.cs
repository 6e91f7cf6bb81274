/*
 * Output formats by explicit number from 1 to 16, so stored numbers stay fixed.
 */
namespace Telrino.Core.Enums
{
    public enum OutputFormat
    {
        /// <summary>
        /// No member is 0, so the default value has no name.
        /// </summary>
        Image = 1,
        Eltron = 2,
        Zebra = 3,
        Unimark = 4,
        Windows = 5,
        CrystalReports = 6,
        ActiveReports = 7,
        Bartender = 8,
        Telrino = 9,
        Loftware = 10,
        Datamax = 11,
        PDF = 12,
        ESCP = 13,
        HTML = 14,
        EndOfDayFile = 15,
        PDFRaw = 16
    }
}
