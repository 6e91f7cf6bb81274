/*
 * Declares the scheduling options: how often a run repeats, when repeating stops, whether monthly
 * repeats follow a day of the month or of the week, and whether runs occur within a time range or
 * at fixed times.
 */
using Telrino.Classes.Logger;

namespace Telrino.Classes
{
    /// <summary>
    /// Members have no explicit values, so Never is 0 and the default.
    /// </summary>
    public enum RepeatInterval
    {
        Never,
        Frequently,
        Hourly,
        Daily,
        Weekly,
        Monthly
    }

    public enum EndIndicator
    {
        Never,
        AfterNumberOfOccurances,
        AfterDateTime
    }

    public enum RepeatBy
    {
        DayOfTheMonth,
        DayOfTheWeek
    }

    public enum RunAtRange
    {
        /// <summary>
        /// Only this enum fixes its values explicitly, as 0 and 1.
        /// </summary>
        BetweenTimeRange = 0,
        AtSpecificTimes = 1
    }
}
