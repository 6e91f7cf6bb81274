/*
 * Provides two extension helpers: Clamp bounds an int to a range, and ToCurrencyString renders a
 * double with two or three decimals and no group separators.
 */
using System;

namespace Telrino.Classes
{
    public static class ExtensionMethods
    {
        public static int Clamp(this int val, int min, int max)
        {
            if (val < min)
                return min;
            if (val > max)
                return max;
            return val;
        }

        public static string ToCurrencyString(this double val)
        {
            try
            {
                // first, minimize the number of decimals required
                int numDecimal = 0;
                // Finds the fewest decimals at which the scaled value is whole; 12.5 stops at 1,
                // which is then raised to 2, giving "12.50".
                while (val * Math.Pow(10, numDecimal) != Math.Round(val * Math.Pow(10, numDecimal)))
                    numDecimal++;

                // display justification
                if (numDecimal < 2)
                    numDecimal = 2;
                else if (numDecimal >= 3)
                {
                    // Three or more decimals are cut to three; a trailing zero drops this to two,
                    // so 1.2001 gives "1.20" and 1.2345 gives "1.235".
                    string val3 = val.ToString("N3");
                    numDecimal = 3;
                    if (val3[val3.Length - 1] == '0')
                        numDecimal = 2;
                }


                string valString = val.ToString(String.Format("N{0}", numDecimal));
                // Group separators are stripped, so 1234.5 gives "1234.50"; the separator is
                // taken from the current culture.
                return valString.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator, "");
            }
            catch
            {
                return val.ToString("N2");
            }
        }
    }
}
