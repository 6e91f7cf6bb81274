/*
 * Builds a short date-order string such as "d/m/y" (the lowercase first letter of each date part,
 * joined by the separator) and uses it to parse dates typed by users. The culture overload builds
 * that string from a CultureInfo's short date pattern. UserDateToDateTime calls that overload,
 * reads the first letter to choose the day, month and year order, and reads the second character
 * as the separator. It then splits the text and applies an optional time part through the SetTime
 * extension. The char-array overload builds the same kind of string from a literal pattern such as
 * "dd/mm/yyyy", but its Obsolete attribute with error set to true makes any call a compile error.
 * UserTimeFormat hands back the culture's short time pattern.
 */
#region Namespaces

using System;
using System.Globalization;
using System.Linq;
using Telrino.Classes;
using Telrino.Configuration;

#endregion Namespaces

namespace Telrino.Classes
{
    /// <summary>Telrino Class for UserDateFormat</summary>
    public class DateFormatHelper
    {
        /// <summary>Function UserDateFormat</summary>
        /// <remarks>Given a string of array chars containing a date format return the formated date</remarks>
        /// <param name="dateArray">Actually the only param allowed</param>
        /// <returns>Date formated</returns>
        [Obsolete("UserDateFormat is deprecated, please use UserDateFormat passing CultureInfo instead.", true)]
        public static string UserDateFormat(char[] dateArray)
        {
            // Stays empty when the length is not 8, 9 or 10 or when no branch below recognises a
            // separator, so the caller gets an empty string in that case.
            string userFormat = "";
            int length = dateArray.Length;
            string separator;
            string firstPart;

            // Ten characters means a two-letter day and month and a four-letter year; "dd/mm/yyyy"
            // gives "d/m/y" and "yyyy-mm-dd" gives "y-m-d", and the separator character is not
            // checked here.
            if (length == 10)
            {
                if (dateArray[0].ToString().ToLower() == "d")
                {
                    separator = dateArray[2].ToString();
                    userFormat = "d" + separator + "m" + separator + "y";
                }
                else
                {
                    if (dateArray[0].ToString().ToLower() == "m")
                    {
                        separator = dateArray[2].ToString();
                        userFormat = "m" + separator + "d" + separator + "y";
                    }
                    else
                    {
                        // Neither d nor m comes first, so a four-letter year is assumed; the
                        // separator is at index 4 and the letter at index 5 tells day from month.
                        separator = dateArray[4].ToString();
                        if (dateArray[5].ToString().ToLower() == "d")
                        {
                            userFormat = "y" + separator + "d" + separator + "m";
                        }
                        else
                        {
                            userFormat = "y" + separator + "m" + separator + "d";
                        }
                    }
                }
            }

            // This is not an else-if of the length-10 block, but its else branch only handles
            // length 8, so a ten-character result is kept.
            if (length == 9)
            {
                if (dateArray[0].ToString().ToLower() == "d")
                {
                    // With nine characters one part has a single letter: "d/mm/yyyy" has the
                    // separator at index 1, while "dd/m/yyyy" has a letter there, so index 2 is
                    // used instead.
                    separator = dateArray[1].ToString();
                    // Only '/', '-' and '.' count as separators when choosing between index 1 and
                    // index 2.
                    if (separator == "/" || separator == "-" || separator == ".")
                    {
                        userFormat = "d" + separator + "m" + separator + "y";
                    }
                    else
                    {
                        separator = dateArray[2].ToString();
                        userFormat = "d" + separator + "m" + separator + "y";
                    }
                }
                else
                {
                    if (dateArray[0].ToString().ToLower() == "m")
                    {
                        separator = dateArray[1].ToString();
                        if (separator == "/" || separator == "-" || separator == ".")
                        {
                            userFormat = "m" + separator + "d" + separator + "y";
                        }
                        else
                        {
                            separator = dateArray[2].ToString();
                            // Unlike the d branch, the m branch also checks index 2 and leaves the
                            // result empty when that character is not a separator.
                            if (separator == "/" || separator == "-" || separator == ".")
                            {
                                userFormat = "m" + separator + "d" + separator + "y";
                            }
                        }
                    }
                    else
                    {
                        // Year-first nine-character patterns such as "yyyy/m/dd" keep the
                        // separator at index 4; any other character there leaves the result empty.
                        separator = dateArray[4].ToString();
                        if (separator == "/" || separator == "-" || separator == ".")
                        {
                            if (dateArray[5].ToString().ToLower() == "d")
                            {
                                userFormat = "y" + separator + "d" + separator + "m";
                            }
                            else
                            {
                                userFormat = "y" + separator + "m" + separator + "d";
                            }
                        }
                    }
                }
            }
            else
            {
                // Eight characters covers single-letter day and month with a four-letter year
                // ("d/m/yyyy") and two-letter-year shapes such as "dd/mm/yy" or "yy/mm/dd".
                if (length == 8)
                {
                    //trying to cover also two number for day/month
                    firstPart = dateArray[0].ToString().ToLower();
                    if (firstPart == "d")
                    {
                        separator = dateArray[1].ToString();
                        if (separator == "/" || separator == "-" || separator == ".")
                        {
                            userFormat = "d" + separator + "m" + separator + "y";
                        }
                        else
                        {
                            // A second d means the "dd/mm/yy" shape, so the separator moves to
                            // index 2.
                            if (separator == "d")
                            {
                                separator = dateArray[2].ToString();
                                userFormat = "d" + separator + "m" + separator + "y";
                            }
                        }
                    }
                    else
                    {
                        if (firstPart == "m")
                        {
                            separator = dateArray[1].ToString();
                            if (separator == "/" || separator == "-" || separator == ".")
                            {
                                userFormat = "m" + separator + "d" + separator + "y";
                            }
                            else
                            {
                                if (separator == "m")
                                {
                                    separator = dateArray[2].ToString();
                                    userFormat = "m" + separator + "d" + separator + "y";
                                }
                            }
                        }
                        else
                        {
                            // Year first: a four-letter year ("yyyy/m/d") is tried with the
                            // separator at index 4, then a two-letter year ("yy/mm/dd") with the
                            // separator at index 2 and the day-or-month letter at index 3.
                            separator = dateArray[4].ToString();
                            if (separator == "/" || separator == "-" || separator == ".")
                            {
                                if (dateArray[5].ToString().ToLower() == "d")
                                {
                                    userFormat = "y" + separator + "d" + separator + "m";
                                }
                                else
                                {
                                    userFormat = "y" + separator + "m" + separator + "d";
                                }
                            }
                            else
                            {
                                separator = dateArray[2].ToString();
                                if (separator == "/" || separator == "-" || separator == ".")
                                {
                                    if (dateArray[3].ToString().ToLower() == "d")
                                    {
                                        userFormat = "y" + separator + "d" + separator + "m";
                                    }
                                    else
                                    {
                                        userFormat = "y" + separator + "m" + separator + "d";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return userFormat;
        } // end function UserDateFormat

        /// <summary>
        /// Format string to DATE USER format.
        /// </summary>
        /// <param name="userCulture">The user culture.</param>
        /// <returns>The formatted date. Format eg: d/m/y m-d-y y.m.d etc.</returns>
        public static string UserDateFormat(CultureInfo userCulture)
        {
            // The pattern is split on every character of the separator and empty parts are
            // dropped; at least three parts are required or the indexing throws.
            string dateSeparator = userCulture.DateTimeFormat.DateSeparator;
            string[] formatParts = userCulture.DateTimeFormat.ShortDatePattern.Split(dateSeparator.ToArray(), StringSplitOptions.RemoveEmptyEntries);

            // Takes the lowercase first letter of the first three parts and joins them with the
            // full separator; the pattern "M/d/yyyy" with "/" yields "m/d/y", and "dd.MM.yyyy"
            // with "." yields "d.m.y".
            return string.Format("{1}{0}{2}{0}{3}", dateSeparator, formatParts[0].Substring(0, 1).ToLower(), formatParts[1].Substring(0, 1).ToLower(), formatParts[2].Substring(0, 1).ToLower());
        }

        /// <summary>
        /// Format string to TIME USER format.
        /// </summary>
        /// <param name="userCulture">The user culture.</param>
        /// <returns>The formatted time. Format eg: H:s.ms TT</returns>
        public static string UserTimeFormat(CultureInfo userCulture)
        {       
            // The empty starting value is always replaced; the culture's ShortTimePattern, for
            // example "HH:mm", is returned unchanged.
            string timeFormat = string.Empty;
            timeFormat = userCulture.DateTimeFormat.ShortTimePattern;
            return timeFormat;
        }

        /// <summary>
        /// Take the User (CultureInfo) Date and format them in a DateTime format yyyy-mm-dd
        /// </summary>
        /// <param name="userDate">The user date.</param>
        /// <param name="userCulture">The user culture.</param>
        /// <returns>Entire date with time format (dd:hh:mm:ss)</returns>
        /// <remarks>Dates composed by only date parts (without time part) are managed correctly</remarks>
        public static DateTime UserDateToDateTime(string userDate, CultureInfo userCulture)
        {
            // Returned as is when parsing the date part throws, so DateTime.MinValue means the
            // date could not be read.
            DateTime date = DateTime.MinValue;
            // The empty catch absorbs bad numbers, missing parts and out-of-range values such as
            // month 13, without reporting which one failed.
            try
            {
                // Get userDateFormat based on userCulture
                string userDateFormat = UserDateFormat(userCulture);

                string firstPart = userDateFormat.Substring(0, 1);
                // Only the first character of the separator is kept, so a multi-character
                // separator is split on that one character.
                char separator = char.Parse(userDateFormat.Substring(1, 1));

                // The date and time must be divided by a single space; with more than one space
                // the date still parses, but the time is ignored because the check below needs
                // exactly two pieces.
                string[] fullDateChunks = userDate.Split(' ');

                string[] dateChunks = fullDateChunks[0].Split(separator);

                int year;
                int month;
                int day;
                // Any first letter other than d or m is read in year, month, day order.
                if (firstPart == "d")
                {
                    day = int.Parse(dateChunks[0]);
                    month = int.Parse(dateChunks[1]);
                    // Years are used as written, so a two-digit "21" becomes year 21.
                    year = int.Parse(dateChunks[2]);
                }
                else
                {
                    if (firstPart == "m")
                    {
                        month = int.Parse(dateChunks[0]);
                        day = int.Parse(dateChunks[1]);
                        year = int.Parse(dateChunks[2]);
                    }
                    else
                    {
                        year = int.Parse(dateChunks[0]);
                        month = int.Parse(dateChunks[1]);
                        day = int.Parse(dateChunks[2]);
                    }
                }

                // Get Time (if exist)
                date = new DateTime(year, month, day);
                if (fullDateChunks.Length == 2)
                {
                    int hour = 0;
                    int minute = 0;
                    int second = 0;

                    // "14:30" gives hour 14, minute 30 and second 0; a time with no colon makes
                    // timeChunks[1] throw, and the catch then returns the date at midnight because
                    // date was already assigned.
                    string[] timeChunks = fullDateChunks[1].Split(':');
                    // TryParse leaves 0 when it fails, so a non-numeric hour, minute or second
                    // becomes zero instead of an error.
                    int.TryParse(timeChunks[0], out hour);
                    int.TryParse(timeChunks[1], out minute);

                    if (timeChunks.Length >= 3)
                    {
                        int.TryParse(timeChunks[2], out second);
                    }

                    // Milliseconds are set to 0; an hour above 23 throws here, which leaves the
                    // date-only value in place.
                    date = date.SetTime(hour, minute, second, 0);
                }
            }
            catch
            { }

            return date;
        } // end function UserDateToDateTime
    } // end class DateFormatHelper
} // end namespace
