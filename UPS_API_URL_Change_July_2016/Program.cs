/*
 * Points an installed product at new carrier endpoints. It finds the database connection string,
 * falling back to the main site's web.config when the product info lacks one. If the connector's
 * own web.config exists, it rewrites the two endpoint keys there and runs one SQL update against
 * the main database. Otherwise it stores the endpoints as settings in the main database and in
 * every non-master tenant database, running the same SQL on each. Results are combined with the
 * non-short-circuit &, so every step runs even after a failure, and the outcome is printed before
 * waiting for a key.
 */
using System;
using Telrino.Configuration;
using Telrino.Data;
using Telrino.Classes.Configuration;
using System.Data.SqlClient;
using System.Data;

namespace UPS_API_URL_Change_July_2016
{
    class Program
    {
        static void Main(string[] args)
        {
            bool bSuccessfulUpdate = false;
            try
            {
                ProductInfo _productInfo = Install.Instance.ProductInfo;

                // connect into the database
                if (string.IsNullOrEmpty(_productInfo.ConnectionString))
                {
                    // load the web.config
                    string webConfigPath = System.IO.Path.Combine(_productInfo.InstallPath, @"Projects Server\Web Site\Web.Config");
                    // If this file is missing, the connection string stays empty and every later
                    // database step uses it as it is.
                    if (System.IO.File.Exists(webConfigPath))
                    {
                        AppSettingsDocument webConfig = AppSettingsDocument.Get(webConfigPath);
                        // GetAnyString returns an empty string when no matching add element
                        // exists, so a missing entry leaves the connection string empty rather
                        // than null.
                        _productInfo.ConnectionString = webConfig.GetAnyString("/configuration/connectionStrings/add[@name='mainConnectionString']/@connectionString");
                    }
                }

                Console.WriteLine(string.Format("Detected Version: {0}", _productInfo.Version));
                Console.WriteLine(string.Format("Will set live uri to: '{0}'", Constants.UpsUriLive));
                Console.WriteLine(string.Format("Will set landed cost live uri to: '{0}'", Constants.UpsLandedCostUriLive));
                Console.WriteLine();

                string webConfigFile = System.IO.Path.Combine(_productInfo.InstallPath, @"Shipment Server\Web Site\Connectors\UPS\Web.Config");
                if (System.IO.File.Exists(webConfigFile))
                {
                    // make the change in the web.config
                    Console.WriteLine(string.Format("Updating settings within the connector web.config"));
                    AppSettingsDocument webConfig = AppSettingsDocument.Get(webConfigFile);
                    // SetKey only overwrites the value of an existing add element. A key absent
                    // from appSettings stays missing, raises no error and does not mark the
                    // document as modified.
                    webConfig.SetKey("Uri", Constants.UpsUriLive);
                    webConfig.SetKey("LandedCostUri", Constants.UpsLandedCostUriLive);
                    // Save writes only when a value actually changed. If appSettings was encrypted
                    // on load, it is encrypted again after writing, and the file is then reloaded.
                    webConfig.Save();

                    Console.WriteLine(string.Format("Updating carrier functions in the database"));
                    // On this path the database settings table is not touched, and the result
                    // reflects only the SQL update, not the config file changes.
                    bSuccessfulUpdate = ExecuteSQL(Constants.UpdateCarrierFunctionsSQL, _productInfo.ConnectionString);
                }
                else
                {
                    Console.WriteLine(string.Format("Updating settings in the database"));
                    Database db = new Database(_productInfo.ConnectionString);
                    bSuccessfulUpdate = SetUris(db);

                    foreach (Telrino.Models.Tenant tenant in db.GetTenants(_productInfo))
                    {
                        if (!tenant.IsMaster)
                        {
                            // Using & keeps updating the remaining tenants after one fails, while
                            // any single failure still leaves the overall result false.
                            bSuccessfulUpdate = bSuccessfulUpdate & SetUris(new Database(tenant.ConnectionString));
                        }
                    }
                }
            }catch(Exception ex)
            {
                // An exception means the update did not complete, so the result is a failure.
                bSuccessfulUpdate = false;
                Console.WriteLine(ex.Message);
            }
            finally
            {
                Console.WriteLine();
                if (bSuccessfulUpdate)
                {
                    Console.WriteLine(string.Format("Successfully update all settings"));
                }
                else
                { 
                    Console.WriteLine("Failed to update one or more settings, manual changes will be needed.");
                }

                Console.WriteLine("Press any key to quit");
                Console.ReadKey();
            }
        }

        static bool ExecuteSQL(string szPreparedSQL, string connectionString)
        {
            SqlConnection objSqlConnection = null;

            try
            {
                objSqlConnection = new SqlConnection(connectionString);
                SqlCommand objSqlCommand = new SqlCommand(szPreparedSQL, objSqlConnection);

                objSqlCommand.CommandType = CommandType.Text;
                objSqlConnection.Open();
                objSqlCommand.ExecuteNonQuery();
                objSqlConnection.Close();

                Console.WriteLine("Successfully updated carrier functions");
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            finally
            {
                // This close covers the failure case. Closing an already closed SqlConnection is
                // allowed, so the second call after success does no harm.
                if (objSqlConnection != null) objSqlConnection.Close();
            }
        }

        static bool SetUris(Database db)
        {
            bool bSuccessfulUpdate = false;

            // A null database yields false without attempting any update.
            if (db != null)
            {
                Console.WriteLine();
                Console.WriteLine(string.Format("{0}", db.ConnectionString));
                bSuccessfulUpdate = SetSetting(db, SettingType.UpsUriLive, Constants.UpsUriLive);
                bSuccessfulUpdate = bSuccessfulUpdate & SetSetting(db, SettingType.UpsLandedCostUriLive, Constants.UpsLandedCostUriLive);
                // All three updates run even if an earlier one fails, because & does not
                // short-circuit.
                bSuccessfulUpdate = bSuccessfulUpdate & ExecuteSQL(Constants.UpdateCarrierFunctionsSQL, db.ConnectionString);
            }

            return bSuccessfulUpdate;
        }

        static bool SetSetting(Database db, SettingType settingType, string uri)
        {
            int ret = db.UpdateSetting((int)settingType, uri);
            // Success is recognised only when UpdateSetting returns the setting's own numeric
            // value. Any other result, such as 0, counts as failure and prints nothing.
            if (ret == (int)settingType)
            {
                Console.WriteLine(string.Format("Successfully updated setting ({0})", settingType.ToString()));
                return true;
            }
            return false;
        }

        class Constants
        {
            public static string UpsUriLive = "https://onlinetools.ups.com/ups.app/xml";
            public static string UpsLandedCostUriLive = "https://onlinetools.ups.com/webservices/LandedCost";
            /// <summary>
            /// Substring replacement rewrites the host inside each Uri of the rows with CarrierID
            /// 3. The new host does not contain the old one, so a second run changes nothing
            /// further.
            /// </summary>
            public static string UpdateCarrierFunctionsSQL = @"UPDATE [Carrier Functions] SET Uri = Replace(Uri, 'www.ups.com', 'onlinetools.ups.com') where CarrierID = 3";
        }
    }
}
