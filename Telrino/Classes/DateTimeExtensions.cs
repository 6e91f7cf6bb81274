namespace Telrino.Classes
{
    using System;

    #region Classes

    #region DateTimeExtensions

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Subtract numberOfDays to the current date.
        /// </summary>
		/// <param name="current"></param>
        /// <param name="numberOfDays"></param>
        /// <returns> The resulting date </returns>
        public static DateTime SubtractDays(this DateTime current, int numberOfDays)
        {
            return current.Subtract(new TimeSpan(numberOfDays, 0, 0, 0));
        }

        /// <summary>
        /// Rounds the date up based upon the last value and whether the next date is near within numberOfHours.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="last"></param>
        /// <param name="numberOfHours"></param>
        /// <returns></returns>
        public static DateTime RoundUpOrAddHours(this DateTime current, DateTime? last, int numberOfHours)
        {
            return RoundUpOrAddSeconds(current, last, numberOfHours * 60 * 60);
        }

        /// <summary>
        /// Rounds the date up based upon the last value and whether the next date is near wthin numberOfMinutes.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="last"></param>
        /// <param name="numberOfMinutes"></param>
        /// <returns></returns>
        public static DateTime RoundUpOrAddMinutes(this DateTime current, DateTime? last, int numberOfMinutes)
        {
            return RoundUpOrAddSeconds(current, last, numberOfMinutes * 60);
        }

        /// <summary>
        /// Rounds the date up based upon the last value and whether the next date is near within numberOfSeconds.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="last"></param>
        /// <param name="numberOfSeconds"></param>
        /// <returns></returns>
        public static DateTime RoundUpOrAddSeconds(this DateTime current, DateTime? last, int numberOfSeconds)
        {
            // When the last run is within the interval, the next time is last plus the interval,
            // e.g. last 10:00 with 900 seconds gives 10:15.
            if (last.HasValue && last.Value.IsNearCurrent(numberOfSeconds))
            {
                DateTime ret = last.Value;
                return ret.AddSeconds(numberOfSeconds);
            }

            // The rounding uses the current time, not current, so the result is the next interval
            // boundary of today counted from midnight.
            TimeSpan td = DateTime.Now - (DateTime.Now.Date);
            // Adding .5 before rounding moves to the next boundary even when exactly on one, e.g.
            // 10:15:00 with 900 seconds gives 10:30:00; numberOfSeconds must not be zero.
            int multiplePartOfHour = Convert.ToInt32(Math.Round(td.TotalSeconds / numberOfSeconds + .5, 0));
            DateTime base_date = DateTime.Now - td;
            return base_date.AddSeconds(multiplePartOfHour * numberOfSeconds);
        }

        /// <summary>
        /// Rounds the minutes to upper numberOfMinutes.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="numberOfMinutes"></param>
        /// <returns></returns>
        public static DateTime RoundUpMinutes(this DateTime current, int numberOfMinutes)
        {
            return RoundUpSeconds(current, numberOfMinutes * 60);
        }

        /// <summary>
        /// Rounds the seconds up to some seconds.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="numberOfSeconds"></param>
        /// <returns></returns>
        public static DateTime RoundUpSeconds(this DateTime current, int numberOfSeconds)
        {
            // As in RoundUpOrAddSeconds, the current time is used and current is ignored.
            TimeSpan td = DateTime.Now - (DateTime.Now.Date);
            int multiplePartOfHour = Convert.ToInt32(Math.Round(td.TotalSeconds / numberOfSeconds + .5, 0));
            DateTime base_date = DateTime.Now - td;
            return base_date.AddSeconds(multiplePartOfHour * numberOfSeconds);
        }

        /// <summary>
        /// Determines whether the date lies less than numberOfSeconds before now.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="numberOfSeconds"></param>
        /// <returns></returns>
        public static bool IsNearCurrent(this DateTime current, int numberOfSeconds)
        {
            if (current == DateTime.MinValue)
                return false;

            // Future dates give a negative difference and so count as near.
            return ((DateTime.Now - current).TotalSeconds < numberOfSeconds);
        }

        /// <summary>
        /// Determines if the datetime is a time of day between the start time and end time of day.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public static bool IsTimeOfDayWithin(this DateTime current, TimeSpan startTime, TimeSpan endTime)
        {
            // Equal start and end mean the whole day.
            if (endTime == startTime)
                return true;

            // An end before the start is a window spanning midnight, e.g. 22:00 to 06:00 includes
            // 23:00 and 05:00.
            if (endTime < startTime)
                return current.TimeOfDay <= endTime || current.TimeOfDay >= startTime;
            else
                return current.TimeOfDay >= startTime && current.TimeOfDay <= endTime;
        }

        /// <summary>
        /// Returns the first available date in the month at day D. egs d.Next(15), .Next(10) Used where a monthly task runs on the Nth of the month.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="D"></param>
        /// <returns></returns>
        public static DateTime Next(this DateTime current, int D)
        {
            // On or after day D the target moves to next month; e.g. the 20th with D 15 gives the
            // 15th of next month. D above the target month's length spills into the following
            // month.
            return current.AddDays(1 - current.Day).AddMonths(current.Day >= D ? 1 : 0).AddDays(D - 1);
        }

        /// <summary>
        /// Returns the first available dayOfWeek after the current day.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="dayOfWeek"></param>
        /// <returns></returns>
        public static DateTime Next(this DateTime current, DayOfWeek dayOfWeek)
        {
            // The same weekday is kept only if its time of day is still ahead of now; otherwise a
            // full week is added.
            if (current.DayOfWeek == dayOfWeek && (current.TimeOfDay > DateTime.Now.TimeOfDay))
                return current;

            int offsetDays = dayOfWeek - current.DayOfWeek;
            if (offsetDays <= 0)
                offsetDays += 7;

            DateTime result = current.AddDays(offsetDays);
            return result;
        }

        public static TimeSpan GetValueNoMidnight(this TimeSpan current)
        {
            // Midnight is read as end of day, 23:59:59, so an end time of 00:00 covers the whole
            // day; days in the span are ignored.
            if (current.Hours == 0 && current.Minutes == 0 && current.Seconds == 0)
                return new TimeSpan(23, 59, 59);

            return current;
        }

        /// <summary>
        /// Sets teh date to the specified time - TimeSpan and returns the new Datetime.
        /// </summary>
        /// <param name="ts"></param>
        /// <returns></returns>
        public static DateTime SetTime(this DateTime current, TimeSpan ts)
        {
            // Any days part of ts is dropped; only hours through milliseconds are applied.
            return SetTime(current, ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds);
        }

        /// <summary>
        /// Sets the date part to that of dt, keeping the time.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime SetDate(this DateTime current, DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, current.Hour, current.Minute, current.Second, current.Millisecond);
        }

        /// <summary>
        /// Sets the time to the given hour and minute.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <returns></returns>
        public static DateTime SetTime(this DateTime current, int hour, int minute)
        {
            return SetTime(current, hour, minute, 0, 0);
        }

        /// <summary>
        /// Sets the time to the given hour, minute, second and millisecond.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        /// <param name="millisecond"></param>
        /// <returns></returns>
        public static DateTime SetTime(this DateTime current, int hour, int minute, int second, int millisecond)
        {
            // The Kind of current is not carried over; the result is Unspecified.
            DateTime dt = new DateTime(current.Year, current.Month, current.Day, hour, minute, second, millisecond);
            return dt;
        }
    }

    #endregion DateTimeExtensions

    #endregion Classes
}
