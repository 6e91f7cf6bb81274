/*
 * Reads the logger's application name from appSettings. A private nested reader wraps each
 * appSettings lookup with a typed conversion. When a lookup throws, the reader logs the exception
 * to TelrinoLog and Trace and returns 0, false or an empty string instead of rethrowing.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Text;

namespace Telrino.Classes.Logger
{
    internal class ConfigurationReader
    {

        /// <summary>
        /// Checks Logger.AppName, then TelrinoLogger.AppName, then falls back to "Telrino", and
        /// replaces "&amp;" with "and" in whatever is chosen.
        /// </summary>
        public static string LoggerAppName
        {
            get
            {
                string value = ConfigurationReader.ConfigurationNodeReader.GetString("Logger.AppName");
                if (string.IsNullOrEmpty(value))
                {
                    value = ConfigurationReader.ConfigurationNodeReader.GetString("TelrinoLogger.AppName");
                }
                if (string.IsNullOrEmpty(value))
                {
                    value = "Telrino";
                }
                // The replacement runs on the configured name and on the default alike, so "R&D
                // Tools" becomes "RandD Tools".
                value = value.Replace("&", "and");

                return value;
            }
        }

        private class ConfigurationNodeReader
        {
            public static int GetInt(string keyName)
            {
                try
                {
                    // A missing key gives null, which Convert.ToInt32 turns into 0. Text such as
                    // "abc" throws and also ends in 0, so a caller cannot tell either case from a
                    // real zero setting.
                    return Convert.ToInt32(ConfigurationManager.AppSettings.Get(keyName));
                }
                catch (Exception ex)
                {
                    TelrinoLog.WriteException(ex);
                    Trace.WriteLine(ex);
                }
                return 0;
            }

            public static bool GetBoolean(string keyName)
            {
                try
                {
                    // Accepts "true" or "false" in any letter case. A missing key gives false, and
                    // any other text throws, is logged, and then gives false.
                    return Convert.ToBoolean(ConfigurationManager.AppSettings.Get(keyName));
                }
                catch (Exception ex)
                {
                    TelrinoLog.WriteException(ex);
                    Trace.WriteLine(ex);
                }
                return false;
            }

            public static string GetString(string keyName)
            {
                try
                {
                    // AppSettings.Get returns null for an absent key, and the string overload of
                    // Convert.ToString passes it through, so this can return null. That is why
                    // LoggerAppName tests with IsNullOrEmpty. The empty-string return below is
                    // reached only after an exception.
                    return Convert.ToString(ConfigurationManager.AppSettings.Get(keyName));
                }
                catch (Exception ex)
                {
                    TelrinoLog.WriteException(ex);
                    Trace.WriteLine(ex);
                }
                return string.Empty;
            }
        }

    }

    
}
