#region Namespaces

using System;

#endregion Namespaces

namespace Telrino.Classes
{
    /// <summary>
    /// Date time helper class.
    /// </summary>
    public class DateTimeHelper
    {
        /// <summary>
        /// Convert dt to date time with timezone.
        /// </summary>
        /// <param name="dt">The DT.</param>
        /// <param name="timezone">The timezone.</param>
        /// <returns></returns>
        public static DateTime DateInTimezone(DateTime dt, TimeZoneInfo timezone)
        {
            // MinValue is passed through unconverted so the "no date" marker is not shifted into a
            // different, invalid value.
            if (dt.Equals(DateTime.MinValue))
                return dt;

            return TimeZoneInfo.ConvertTime(dt, timezone);
        }

        /// <summary>
        /// Convert dt to date time with timezone.
        /// </summary>
        /// <param name="dto">The dto.</param>
        /// <param name="timezone">The timezone.</param>
        /// <returns></returns>
        public static DateTimeOffset DateInTimezone(DateTimeOffset dto, TimeZoneInfo timezone)
        {
            // The MinValue marker is returned as is, matching the DateTime overload.
            if (dto.Equals(DateTimeOffset.MinValue))
                return dto;

            return TimeZoneInfo.ConvertTime(dto, timezone);
        }

        /// <summary>
        /// DateTimeOffset to DateTime.
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(DateTimeOffset dto)
        {
            // The Kind of the result depends on the offset: zero gives Utc, the local offset at
            // that time gives Local, anything else gives Unspecified with the wall-clock time
            // kept.
            TimeSpan offset = dto.Offset;

            // Offset = 0, use UTC.
            if (offset.Equals(TimeSpan.Zero))
                return dto.UtcDateTime;

            // Offset = Local, must use local time as SQL returns date time.
            if (dto.Offset.Equals(TimeZoneInfo.Local.GetUtcOffset(dto.DateTime)))
                return DateTime.SpecifyKind(dto.DateTime, DateTimeKind.Local);

            // Not UTC, not local time, use the datetime returned.
            return dto.DateTime;
        }

        /// <summary>
        /// DateTime toDateTimeOffset.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTimeOffset ToDateTimeOffset(DateTime dt)
        {
            DateTimeOffset dto;

            // If the datetime is a UTC datetime then we want to offset it to local time upon passing.
            if (dt.Kind == DateTimeKind.Utc)
                dto = new DateTimeOffset(dt).ToLocalTime();
            else
                dto = new DateTimeOffset(dt);

            return dto;
        }

        /// <summary>
        /// Datetime within a timezone DateTimeOffset.
        /// </summary>
        /// <param name="dto">DateTime</param>
        /// <param name="timezone"></param>
        /// <returns></returns>
        public static DateTime DateTimeInTimezone(DateTimeOffset dto, TimeZoneInfo timezone)
        {
            // The MinValue marker bypasses conversion and comes back as DateTime.MinValue.
            if (dto.Equals(DateTimeOffset.MinValue))
                return dto.DateTime;

            // The returned DateTime is the wall-clock time in the target zone with Kind
            // Unspecified.
            return TimeZoneInfo.ConvertTime(dto, timezone).DateTime;
        }
    }
}
