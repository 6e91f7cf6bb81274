/*
 * Wraps stored procedures for user defaults, cartons and cartonization groups, cartonized
 * shipments, localizations and languages, script and JOC literal translations, organizations,
 * address aliases and rate types, as one part of the partial Database class built on DatabaseCore.
 * Most methods build SqlParameter objects and hand them to the inherited helpers ExecuteCmd,
 * ExecuteAndReturnDataSet or ExecuteDeleteQuery. The create-or-update methods send the record id
 * as an InputOutput parameter and return the value read back from it when the command reports
 * success, or 0 otherwise. This part keeps no fields of its own and its methods need no particular
 * call order. Only AddCartonizedShipment opens its own connection, and two readers reshape their
 * results in C#: one adds culture formats and one filters by type.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Web.Caching;
using Telrino.Classes.Logger;
#endregion

namespace Telrino.Data
{
    #region Database Class: Database.cs
    /// <summary>
    /// Telrino ODS Database File.
    /// The database acess objects should be created here to implement abstraction layer of the Database Object in the PBL DLL.
    /// </summary>
    public partial class Database : DatabaseCore
    {
        #region User Defaults

        /// <summary>
        /// Saves the user defaults
        /// </summary>
        /// <param name="defaultId"></param>
        /// <param name="userId"></param>
        /// <param name="carrierId"></param>
        /// <param name="securityCredentialId"></param>
        /// <param name="accountId"></param>
        /// <param name="shippingKeyId"></param>
        /// <param name="payerId"></param>
        /// <param name="billingAccountNumber"></param>
        /// <param name="carrierFunctionId"></param>
        /// <param name="internationalDefaultId"></param>
        /// <param name="consolidatedDefaultId"></param>
        /// <param name="isDefault"></param>
        /// <param name="profileID"></param>
        /// <returns></returns>
        public int SetUserDefault(int defaultId, int? userId, int? carrierId, int? securityCredentialId, int? accountId, int? shippingKeyId, int? payerId, string billingAccountNumber, int? carrierFunctionId, int? internationalDefaultId, int? consolidatedDefaultId, bool isDefault, int? profileID)
        {
            // The parameter names differ from the argument names in places: payerId is sent as
            // @BillingPayerTypeID, carrierFunctionId as @FunctionId and consolidatedDefaultId as
            // @ConsolidatedShippingDefaultsID.
            List<SqlParameter> parameters = new List<SqlParameter>();

            // The id is sent in and also read back out. Its Value is only read after ExecuteCmd
            // reports success, so by then it holds whatever the procedure wrote to it.
            SqlParameter pDefaultID = new SqlParameter("@DefaultID", defaultId);
            pDefaultID.Direction = ParameterDirection.InputOutput;
            parameters.Add(pDefaultID);

            // Each optional id and the account number goes through NullableSqlParameter.Create.
            // @IsDefault is a plain SqlParameter because a bool can never be null.
            parameters.Add(NullableSqlParameter.Create("@UserId", userId));
            parameters.Add(NullableSqlParameter.Create("@CarrierId", carrierId));
            parameters.Add(NullableSqlParameter.Create("@SecurityCredentialId", securityCredentialId));
            parameters.Add(NullableSqlParameter.Create("@AccountId", accountId));
            parameters.Add(NullableSqlParameter.Create("@ShippingKeyId", shippingKeyId));
            parameters.Add(NullableSqlParameter.Create("@BillingPayerTypeID", payerId));
            parameters.Add(NullableSqlParameter.Create("@BillingAccountNumber", billingAccountNumber));
            parameters.Add(NullableSqlParameter.Create("@FunctionId", carrierFunctionId));
            parameters.Add(NullableSqlParameter.Create("@InternationalDefaultID", internationalDefaultId));
            parameters.Add(NullableSqlParameter.Create("@ConsolidatedShippingDefaultsID", consolidatedDefaultId));
            parameters.Add(new SqlParameter("@IsDefault", isDefault));
            parameters.Add(NullableSqlParameter.Create("@ProfileID", profileID));

            // ExecuteCmd reports success as a bool. Only on true is the InputOutput parameter cast
            // back to int.
            if (ExecuteCmd("SetUserDefault", parameters, false) == true)
            {
                return (int)pDefaultID.Value;
            }
            else
            {
                // When ExecuteCmd reports failure, callers get 0 instead of an id.
                return 0;
            }
        }


        /// <summary>
        /// Deletes the default for the user
        /// </summary>
        /// <param name="defaultId"></param>
        /// <returns></returns>

        public int DeleteUserDefault(int defaultId)
        {
            // The int from ExecuteDeleteQuery is passed straight back to the caller unchanged.
            return ExecuteDeleteQuery("DeleteUserDefault", "@DefaultID", defaultId, false);
        }
        #endregion

        #region Cartonization
        /// <summary>
        /// Gets the carton configurations
        /// </summary>
        /// <param name="cartonConfigurationId"></param>
        /// <returns></returns>
        public DataSet GetCartonConfiguration(int cartonConfigurationId)
        {
            // Read methods in this group build their parameters inside try. Any exception is
            // written to TelrinoLog and the method returns null, so callers must handle a null
            // DataSet as well as an empty one.
            try
            {
                SqlParameter[] parameters = { new SqlParameter("@CartonConfigurationID", cartonConfigurationId) };
                return ExecuteAndReturnDataSet("GetCartonConfiguration", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            // Reached only after the catch block has logged an exception.
            return null;
        }


        /// <summary>
        /// Gets the cartonization group defs
        /// </summary>
        /// <param name="cartonizationGroupId"></param>
        /// <returns></returns>
        public DataSet GetCartonizationGroup(int cartonizationGroupId)
        {
            try
            {
                SqlParameter[] parameters = { new SqlParameter("@CartonizationGroupID", cartonizationGroupId) };
                return ExecuteAndReturnDataSet("GetCartonizationGroup", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }

        /// <summary>
        /// Gets the carton configurations by cartonizationGroupID
        /// </summary>
        /// <param name="cartonizationGroupId"></param>
        /// <returns></returns>
        public DataSet GetCartonConfigurationByCartonizationGroupID(int cartonizationGroupId)
        {
            try
            {
                SqlParameter[] parameters = { new SqlParameter("@CartonizationGroupID", cartonizationGroupId) };
                return ExecuteAndReturnDataSet("GetCartonConfigurationByCartonizationGroupID", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }

        /// <summary>
        /// Gets the carrier carton configurations
        /// </summary>
        /// <param name="carrierID"></param>
        /// <param name="cartonConfigurationId"></param>
        /// <returns></returns>
        public DataSet GetCarrierCartonPackageType(int carrierID, int cartonConfigurationId)
        {
            try
            {
                // The carrier id and the carton configuration id are sent together, so the lookup
                // is for that one carrier and carton pair.
                SqlParameter[] parameters = { new SqlParameter("@CarrierID", carrierID), new SqlParameter("@CartonConfigurationID", cartonConfigurationId) };
                return ExecuteAndReturnDataSet("GetCarrierCartonPackageType", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }


        /// <summary>
        /// Gets the carton configurations
        /// </summary>
        /// <returns></returns>
        public DataSet GetCartonConfigurations()
        {
            // Uses the ExecuteAndReturnDataSet overload that takes no parameters. There is no
            // try/catch here, so any exception from the call reaches the caller instead of
            // becoming null.
            return ExecuteAndReturnDataSet("GetCartonConfigurations", false, MethodCache.SlidingExpiration.None);
        }


        /// <summary>
        /// Gets the cartonization group defs
        /// </summary>
        /// <returns></returns>
        public DataSet GetCartonizationGroups()
        {
            return ExecuteAndReturnDataSet("GetCartonizationGroups", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the cartonization group defs associated with specified rate groupId
        /// </summary>
        /// <returns></returns>
        public DataSet GetCartonizationGroupsForRateShop(int rateGroupID)
        {
            try
            {
                // Sends the rate group id as the only filter for the cartonization groups
                // returned.
                SqlParameter[] parameters = { new SqlParameter("@RateGroupID", rateGroupID) };
                return ExecuteAndReturnDataSet("GetCartonizationGroupsForRateShop", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }

        /// <summary>
        /// Creates or Updates the Carton Configurations
        /// </summary>
        /// <returns></returns>
        public int SetCartonConfiguration(int cartonConfigurationId, string name, string description, string packageCode,
             string width, string length, string height, string weight)
        {

            // The carton id is InputOutput, and its value read back after success is returned.
            // Dimensions and weight arrive as strings and are turned into decimals below.
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter pCartonConfigurationId = new SqlParameter("@CartonConfigurationID", cartonConfigurationId);
            pCartonConfigurationId.Direction = ParameterDirection.InputOutput;
            parameters.Add(pCartonConfigurationId);

            // @Name is a plain SqlParameter, while description and package code go through
            // NullableSqlParameter.Create.
            parameters.Add(new SqlParameter("@Name", name));
            parameters.Add(NullableSqlParameter.Create("@Description", description));
            parameters.Add(NullableSqlParameter.Create("@PackageCode", packageCode));
            // An empty string leaves that parameter out of the call completely. Any other value
            // goes to decimal.Parse with the current culture, and there is no catch here. For
            // example, width "12.5" becomes @Width 12.5 under a culture that uses '.' as its
            // decimal separator, and "abc" throws FormatException back to the caller.
            if (width != "")
                parameters.Add(new SqlParameter("@Width", decimal.Parse(width)));
            if (length != "")
                parameters.Add(new SqlParameter("@Length", decimal.Parse(length)));
            if (height != "")
                parameters.Add(new SqlParameter("@Height", decimal.Parse(height)));
            if (weight != "")
                parameters.Add(new SqlParameter("@Weight", decimal.Parse(weight)));

            // Returns the id read back from @CartonConfigurationID on success, or 0 when
            // ExecuteCmd reports failure.
            if (ExecuteCmd("SetCartonConfiguration", parameters, false) == true)
            {
                return (int)pCartonConfigurationId.Value;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Removes a carton configuartion definition
        /// </summary>
        /// <returns></returns>
        public int DeleteCartonConfiguration(int cartonConfigurationId)
        {
            // Returns the int that ExecuteDeleteQuery produces for DeleteCartonConfiguration.
            return ExecuteDeleteQuery("DeleteCartonConfiguration", "@CartonConfigurationID", cartonConfigurationId, false);
        }

        /// <summary>
        /// Creates or Updates the Carton Group
        /// </summary>
        /// <returns></returns>
        public int SetCartonizationGroup(int cartonizationGroupID, string description, bool enabled)
        {

            // Same InputOutput id pattern as the other Set methods: it returns the id read back on
            // success, or 0 on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter pCartonizationGroupIDId = new SqlParameter("@CartonizationGroupID", cartonizationGroupID);
            pCartonizationGroupIDId.Direction = ParameterDirection.InputOutput;
            parameters.Add(pCartonizationGroupIDId);
            parameters.Add(NullableSqlParameter.Create("@Description", description));
            parameters.Add(new SqlParameter("@Enabled", enabled));
            if (ExecuteCmd("SetCartonizationGroup", parameters, false) == true)
            {
                return (int)pCartonizationGroupIDId.Value;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Removes a carton group definition
        /// </summary>
        /// <returns></returns>
        public int DeleteCartonizationGroup(int cartonizationGroupID)
        {
            return ExecuteDeleteQuery("DeleteCartonizationGroup", "@CartonizationGroupID", cartonizationGroupID, false);
        }

        /// <summary>
        /// Removes a carton group config mapping
        /// </summary>
        /// <returns></returns>
        public int DeleteCartonizationGroupConfigMapping(int cartonizationGroupID)
        {
            // The argument is sent as @CartonizationGroupConfigMappingID to
            // DeleteCartonizationGroupConfigMapping.
            return ExecuteDeleteQuery("DeleteCartonizationGroupConfigMapping", "@CartonizationGroupConfigMappingID", cartonizationGroupID, false);
        }

        /// <summary>
        /// Gets the carton group config mapping
        /// </summary>
        /// <param name="cartonizationGroupId"></param>
        /// <returns></returns>
        public DataSet GetCartonizationGroupConfigMappings(int cartonizationGroupId)
        {
            try
            {
                SqlParameter[] parameters = { new SqlParameter("@CartonizationGroupID", cartonizationGroupId) };
                // Exceptions are logged and turn into a null return, just like the other single-id
                // readers above.
                return ExecuteAndReturnDataSet("GetCartonizationGroupConfigMappings", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }

        /// <summary>
        /// Creates or Updates the Carton Group Config Mapping
        /// </summary>
        /// <returns></returns>
        public int SetCartonizationGroupConfigMapping(int cartonizationGroupConfigMappingID, int cartonConfigurationID, int cartonizationGroupID)
        {

            // @CartonConfigurationID goes through NullableSqlParameter.Create, while
            // @CartonizationGroupID is a plain SqlParameter. The mapping id is InputOutput and is
            // read back after success.
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter pCartonizationGroupConfigMappingIDId = new SqlParameter("@CartonizationGroupConfigMappingID", cartonizationGroupConfigMappingID);
            pCartonizationGroupConfigMappingIDId.Direction = ParameterDirection.InputOutput;
            parameters.Add(pCartonizationGroupConfigMappingIDId);
            parameters.Add(NullableSqlParameter.Create("@CartonConfigurationID", cartonConfigurationID));

            parameters.Add(new SqlParameter("@CartonizationGroupID", cartonizationGroupID));
            if (ExecuteCmd("SetCartonizationGroupConfigMapping", parameters, false) == true)
            {
                return (int)pCartonizationGroupConfigMappingIDId.Value;
            }
            else
            {
                return 0;
            }

        }
        #endregion
        #region CartonPackageMapping
        /// <summary>
        /// Removes a carton package mapping
        /// </summary>
        /// <returns></returns>
        public int DeleteCartonPackageMapping(int cartonPackageMappingID)
        {
            // Returns the ExecuteDeleteQuery result for the carton package mapping id.
            return ExecuteDeleteQuery("DeleteCartonPackageMapping", "@CartonPackageMappingID", cartonPackageMappingID, false);
        }

        /// <summary>
        /// Gets the carton package mapping
        /// </summary>
        /// <param name="cartonConfigurationID"></param>
        /// <returns></returns>
        public DataSet GetCartonPackageMappings(int cartonConfigurationID)
        {
            try
            {
                SqlParameter[] parameters = { new SqlParameter("@CartonConfigurationID", cartonConfigurationID) };
                // Filters package mappings by carton configuration id. On an exception it logs and
                // returns null.
                return ExecuteAndReturnDataSet("GetCartonPackageMappings", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exp)
            {
                TelrinoLog.WriteException(exp);
            }
            return null;
        }

        /// <summary>
        /// Creates or Updates the Carton Package Mapping
        /// </summary>
        /// <returns></returns>
        public int SetCartonPackageMapping(int cartonPackageMappingID, int carrierID, int cartonConfigurationID, int carrierPackageTypeID)
        {

            // All four values are non-nullable ints sent as plain SqlParameters. Only the mapping
            // id is read back, and 0 is returned on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter pCartonPackageMappingIDId = new SqlParameter("@CartonPackageMappingID", cartonPackageMappingID);
            pCartonPackageMappingIDId.Direction = ParameterDirection.InputOutput;
            parameters.Add(pCartonPackageMappingIDId);
            parameters.Add(new SqlParameter("@CarrierID", carrierID));
            parameters.Add(new SqlParameter("@CartonConfigurationID", cartonConfigurationID));
            parameters.Add(new SqlParameter("@CarrierPackageTypeID", carrierPackageTypeID));
            if (ExecuteCmd("SetCartonPackageMapping", parameters, false) == true)
            {
                return (int)pCartonPackageMappingIDId.Value;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Adds a cartonized shipment to save the svg data and the json cartonization generations for arbitrary cartons
        /// </summary>
        /// <returns></returns>
        public int AddCartonizedShipment(int shipmentID, string svgData, string jsonData)
        {
            // Unlike the rest of this file, this method opens its own SqlConnection and runs the
            // command itself. cartonizedShipmentID starts at 0 and stays 0 unless the output
            // parameter is read successfully.
            int cartonizedShipmentID = 0;
            SqlConnection conn = null;
            try
            {
                // ConnectionString comes from the inherited class. conn is assigned inside try so
                // the finally block can tell whether it was ever created.
                conn = new SqlConnection(ConnectionString);
                SqlCommand command = new SqlCommand("AddCartonizedShipment", conn);
                command.CommandType = CommandType.StoredProcedure;

                //Input parameters             
                command.Parameters.AddWithValue("@ShipmentID", shipmentID);
                command.Parameters.AddWithValue("@SVGData", svgData);
                command.Parameters.AddWithValue("@JsonData", jsonData);
                // The id is declared as an output-only Int parameter, so no input value is sent
                // for it.
                command.Parameters.Add("@CartonizedShipmentID", SqlDbType.Int).Direction = ParameterDirection.Output;
                // The connection is opened only after the command and all its parameters are set
                // up.
                conn.Open();

                //Execute Sproc
                command.ExecuteNonQuery();
                // The output parameter's value is only available after ExecuteNonQuery has run, so
                // it is read here and cast when it is not null.
                object oCartonizedShipmentID = command.Parameters["@CartonizedShipmentID"].Value;
                if (oCartonizedShipmentID != null)
                {
                    cartonizedShipmentID = (int)oCartonizedShipmentID;
                }

            }
            catch (Exception exp)
            {
                // Any failure, whether in creating, opening, executing or casting, is logged here
                // and the method returns 0.
                TelrinoLog.WriteException(exp);

            }
            finally
            {
                // Runs on both success and failure. The null check covers the case where the
                // SqlConnection constructor itself threw.
                if (conn != null) conn.Close();
            }

            return cartonizedShipmentID;

        }

        #endregion
        #region Languages

        /// <summary>
        /// Gets all the localization information set
        /// </summary>
        /// <returns></returns>
        public DataSet GetLocalizations()
        {
            // Uses the no-parameter overload with no try/catch, so exceptions reach the caller.
            return ExecuteAndReturnDataSet("GetLocalizations", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets all the localization information set plus info about the numeric formatting for the culture.
        /// </summary>
        /// <returns></returns>
        public DataSet GetLocalizationsWithCultureInfo()
        {
            // Calls the same GetLocalizations procedure, then adds three string columns to the
            // first table. The result is used without a null check.
            DataSet ds = ExecuteAndReturnDataSet("GetLocalizations", false, MethodCache.SlidingExpiration.None);
            ds.Tables[0].Columns.Add("NumberFormat");
            ds.Tables[0].Columns.Add("DateFormat");
            ds.Tables[0].Columns.Add("TimeFormat");

            // One fixed sample value is formatted with each row's culture so callers can show how
            // numbers look in that culture.
            double testNumber = 100000.5;

            // Look at each row, and get the CultureInfo object for that culture.
            // Take the CultureInfo object, and use it to work out how the test number is represented
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The as cast yields null for DBNull or for any non-string value. Such rows, like
                // empty strings, take the else branch.
                string culture = dr["Culture"] as string;
                if (!string.IsNullOrEmpty(culture))
                {
                    // GetCultureInfo throws CultureNotFoundException for a name .NET does not
                    // know. It is not caught here, so one bad Culture value fails the whole call.
                    System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
                    // The "n" format uses group separators and the culture's default decimal
                    // digits. For example, 100000.5 becomes "100,000.50" for en-US and
                    // "100.000,50" for de-DE.
                    dr["NumberFormat"] = testNumber.ToString("n", cultureInfo);
                    // These are pattern strings, not formatted values. For en-US they are
                    // "M/d/yyyy" for the date and "h:mm tt" for the time.
                    dr["DateFormat"] = cultureInfo.DateTimeFormat.ShortDatePattern;
                    dr["TimeFormat"] = cultureInfo.DateTimeFormat.ShortTimePattern;
                }
                else
                {
                    // Writing empty strings means every row gets a value in all three added
                    // columns, even when the culture is blank.
                    dr["NumberFormat"] = string.Empty;
                    dr["DateFormat"] = string.Empty;
                    dr["TimeFormat"] = string.Empty;
                }
            }

            return ds;
        }

        /// <summary>
        /// Creates or Updates a Localization Object using the Get/Set Localization
        /// </summary>
        /// <returns></returns>
        public int SetLocalization(
                int localizationId,
                string description,
                string weightUnits,
                string dimensionUnits,
                string culture,
                int currencyCodeId)
        {
            // Every value here is a plain SqlParameter. The localization id is InputOutput and is
            // returned after success, or 0 on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter localizationIDPara = new SqlParameter("@LocalizationID", localizationId);
            localizationIDPara.Direction = ParameterDirection.InputOutput;
            parameters.Add(localizationIDPara);
            parameters.Add(new SqlParameter("@Description", description));
            parameters.Add(new SqlParameter("@WeightUnits", weightUnits));
            parameters.Add(new SqlParameter("@DimensionUnits", dimensionUnits));
            parameters.Add(new SqlParameter("@Culture", culture));
            parameters.Add(new SqlParameter("@CurrencyCodeID", currencyCodeId));

            if (ExecuteCmd("SetLocalization", parameters, false) == true)
            {
                return (int)localizationIDPara.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes a localization
        /// </summary>
        /// <param name="localizationId"></param>
        /// <returns></returns>
        public int DeleteLocalization(int localizationId)
        {
            return ExecuteDeleteQuery("DeleteLocalization", "@LocalizationID", localizationId, false);
        }

        /// <summary>
        /// Checks to see if the Language Exists in PBL_Languages
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool CheckLanguageExists(string code)
        {
            // The code is wrapped with NullableSqlParameter.Create before the call.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@Code", code));
            // Reads the @Exists output parameter through ExecuteCmdAndReturnParameter. This is the
            // only call in this file that passes MethodCache.SlidingExpiration.VeryLong.
            SqlParameter returnResult = ExecuteCmdAndReturnParameter("CheckLanguageExists", parameters, "@Exists", false, MethodCache.SlidingExpiration.VeryLong);
            // A null parameter object gives false. Otherwise the value goes through
            // Convert.ToBoolean, so true comes back only when the procedure set @Exists to a true
            // value.
            if ((returnResult != null) && (Convert.ToBoolean(returnResult.Value) == true))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the Langage from PBL_Languages
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataSet GetLanguages(string code = null)
        {
            // The optional code defaults to null and is passed through NullableSqlParameter.Create
            // either way. There is no try/catch, so exceptions reach the caller.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@Code", code));
            return ExecuteAndReturnDataSet("GetLanguages", parameters, false, MethodCache.SlidingExpiration.None);
        }


        /// <summary>
        /// Gets the Langage code from PBL_Languages
        /// </summary>
        /// <param name="languageID"></param>
        /// <returns></returns>
        public string GetLanguageCode(int languageID)
        {
            try
            {
                // The command is built without a connection and handed to the ExecuteCmd overload
                // that takes a SqlCommand.
                SqlCommand command = new SqlCommand("GetLanguageCode");
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("@LanguageID", languageID);
                // @Name is an NVarChar output parameter of size 255 that receives the language
                // code.
                command.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Direction = ParameterDirection.Output;

                ExecuteCmd(command, false);

                // The value is read even if ExecuteCmd reported failure. DBNull.ToString gives an
                // empty string, so a missing name also comes back as "".
                return command.Parameters["@Name"].Value.ToString();
            }
            catch (Exception excep)
            {
                TelrinoLog.WriteException(excep);
            }
            // Reached only after an exception has been logged, so callers get "" for both a
            // missing code and an error.
            return "";
        }
        #endregion

        #region Localization – Script Literals and Language Overrides

        /// <summary>
        /// Creates or Updates a Script Literal usign the SetScriptLiteral
        /// </summary>
        /// <returns></returns>
        public int SetScriptLiteral(
                int literalID,
                int scriptID,
                string identifier,
                string defaultValue)
        {
            // The literal id is InputOutput and is returned after success. Script id, identifier
            // and default value are plain parameters, and 0 is returned on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter literalParam = new SqlParameter("@LiteralID", literalID);
            literalParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(literalParam);
            parameters.Add(new SqlParameter("@ScriptID", scriptID));
            parameters.Add(new SqlParameter("@Identifier", identifier));
            parameters.Add(new SqlParameter("@DefaultValue", defaultValue));

            if (ExecuteCmd("SetScriptLiteral", parameters, false) == true)
            {
                return (int)literalParam.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the Script Literals for the specific page / scriptSetID / languageCode
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="scriptSetId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public DataSet GetPageScriptLiterals(int pageId, int scriptSetId, string code)
        {
            // Uses a fixed array of three parameters and the ExecuteCmdAndReturnDataSet helper,
            // not ExecuteAndReturnDataSet as the other readers do.
            SqlParameter[] parameters = new SqlParameter[3];
            parameters[0] = NullableSqlParameter.Create("@PageID", pageId);
            parameters[1] = NullableSqlParameter.Create("@ScriptSetID", scriptSetId);
            parameters[2] = NullableSqlParameter.Create("@Code", code);

            return ExecuteCmdAndReturnDataSet("GetPageScriptLiterals", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the Script Literal
        /// </summary>
        /// <param name="scriptID"></param>
        /// <returns></returns>
        public DataSet GetScriptLiterals(int scriptID)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@ScriptID", scriptID));

            // Whatever the helper returns, null included, is handed back unchanged. The null check
            // below does not change the result.
            DataSet ds = ExecuteAndReturnDataSet("GetScriptLiterals", parameters, false, MethodCache.SlidingExpiration.None);

            if (ds != null)
            {
                return ds;
            }

            return null;
        }


        /// <summary>
        /// Deletes a Script Literal via DeleteScriptLiteral
        /// </summary>
        /// <param name="literalID"></param>
        /// <returns></returns>
        public bool DeleteScriptLiteral(int literalID)
        {
            // Turns the int from ExecuteDeleteQuery into a bool: any non-zero result gives true
            // and 0 gives false.
            return ExecuteDeleteQuery("DeleteScriptLiteral", "@LiteralID", literalID, false) != 0;
        }

        #endregion
        #region Localization - JOC Literals and Language Overrides

        /// <summary>
        /// Gets the Script Literals for the JOC from the database     
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetJOCLiteralTranslation(string jocName, string code)
        {
            // Created before the try block, so the caller always gets a dictionary, never null,
            // even after an error.
            Dictionary<string, string> jocLiteralsDictionary = new Dictionary<string, string>();
            DataSet ds = null;
            try
            {
                List<SqlParameter> parameters = new List<SqlParameter>();
                parameters.Add(NullableSqlParameter.Create("@Code", code));
                parameters.Add(new SqlParameter("@JOCName", jocName));
                // The language code goes through NullableSqlParameter.Create, while the JOC name
                // is a plain parameter.
                ds = ExecuteAndReturnDataSet("GetJOCLiteralTranslation", parameters, false, MethodCache.SlidingExpiration.None);

                if (ds != null)
                {
                    // Rows from every table in the result are merged into one dictionary, not just
                    // rows from the first table.
                    foreach (DataTable dt in ds.Tables)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            //Dictionary will not get the literals which are having same key.
                            //All the literal keys should be unique in database
                            string identifier = (string)dr["Identifier"].ToString();
                            string translatedText = (string)dr["TranslatedText"].ToString();
                            // The first row for a key wins. For example, rows ("Save","Speichern")
                            // and then ("Save","Sichern") keep "Speichern" and log one warning.
                            if (jocLiteralsDictionary.ContainsKey(identifier))
                            {
                                // The warning names both the repeated key and the JOC, so
                                // duplicates can be traced in the data.
                                TelrinoLog.WriteWarning(string.Format("Warning JOC translation key {0} already exists (JOC={1})", identifier, jocName));
                            }
                            else
                            {
                                jocLiteralsDictionary.Add(identifier, translatedText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before the exception stay in the dictionary, so after a failure
                // the caller may get a partial set of translations.
                TelrinoLog.WriteException(ex);
            }

            return jocLiteralsDictionary;
        }


        /// <summary>
        /// Creates or Updates a Literal Transaltion via Set Literal Transaltion
        /// </summary>
        /// <returns></returns>
        public int SetLiteralTranslation(
                int id,
                int literalID,
                int languageID,
                string translatedText)
        {
            // Sends @ID as InputOutput along with the literal, language and text to the procedure
            // SetLiteralTransaction. It returns the id read back on success, or 0 on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter idParam = new SqlParameter("@ID", id);
            idParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(idParam);
            parameters.Add(new SqlParameter("@LiteralID", literalID));
            parameters.Add(new SqlParameter("@LanguageID", languageID));
            parameters.Add(new SqlParameter("@TranslatedText", translatedText));

            if (ExecuteCmd("SetLiteralTransaction", parameters, false) == true)
            {
                return (int)idParam.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the Literal Tranlsations via TranslationTemplateExport for all sets
        /// </summary>
        /// <param name="ProjectID"></param>
        /// <param name="xmlLangData"></param>
        /// <returns></returns>
        public DataSet TranslationTemplateExport(int ProjectID, string xmlLangData)
        {
            // Passes the XML language data and the project id as plain parameters. There is no
            // try/catch, so exceptions reach the caller.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlLangData", xmlLangData));
            parameters.Add(new SqlParameter("@ProjectID", ProjectID));
            return ExecuteAndReturnDataSet("TranslationTemplateExport", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets the Literal Translations via TranslationJOCLiteralsExport for the JOC sets.
        /// </summary>
        /// <param name="xmlLangData"></param>
        /// <returns></returns>
        public DataSet TranslationJOCLiteralsExport(string xmlLangData)
        {
            // Passes only the XML language data for the JOC literal export.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlLangData", xmlLangData));

            return ExecuteAndReturnDataSet("TranslationJOCLiteralsExport", parameters, false, MethodCache.SlidingExpiration.None);
        }


        /// <summary>
        /// Gets the Lietal Transaltions via TranslationSystemExport for the System Sets
        /// </summary>
        /// <param name="xmlLangData"></param>
        /// <returns></returns>
        public DataSet TranslationSystemExport(string xmlLangData)
        {
            // Passes only the XML language data for the system set export.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlLangData", xmlLangData));

            return ExecuteAndReturnDataSet("TranslationSystemExport", parameters, false, MethodCache.SlidingExpiration.None);
        }


        /// <summary>
        /// Imports the translations for the JOC literals
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public void TranslationJOCLiteralsImport(string xmlData)
        {
            // Returns nothing, so the bool from ExecuteCmd is not passed back to the caller.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlData", xmlData));
            ExecuteCmd("TranslationJOCLiteralsImport", parameters, false);
        }

        /// <summary>
        /// Imports the translations for the system sets
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public void TranslationSystemImport(string xmlData)
        {
            // Like the JOC import, it sends the XML as @xmlData and does not return the ExecuteCmd
            // result.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlData", xmlData));
            ExecuteCmd("TranslationSystemImport", parameters, false);
        }

        /// <summary>
        /// Imports the translations for the templates
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public void TranslationTemplateImport(string xmlData)
        {
            // Same single @xmlData pattern as the other two imports, with no return value.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@xmlData", xmlData));
            ExecuteCmd("TranslationTemplateImport", parameters, false);
        }


        #endregion
        #region JOC

        /// <summary>
        /// Fetches the JOC Control Id from the Db
        /// </summary>
        /// <param name="jocName">JOC name</param>
        /// <returns>JOCID</returns>
        public int GetJOCID(string jocName)
        {
            // Uses the overload that takes a single SqlParameter. It returns 0 when there is no
            // DataSet, no table or no row.
            DataSet ds = ExecuteAndReturnDataSet("GetJOCID", new SqlParameter("@JOCName", jocName), false, MethodCache.SlidingExpiration.None);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Only the JOCID of the first row of the first table is used, and any further rows
                // are ignored.
                return Convert.ToInt32(ds.Tables[0].Rows[0]["JOCID"]);
            }
            
            return 0;
        }


        /// <summary>
        /// Creates/update JOC control
        /// </summary>
        /// <param name="jocID"></param>
        /// <param name="jocGUID"></param>
        /// <param name="name"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public int SetJOCControl(int jocID, string jocGUID, string name, string fileName)
        {
            // Sends the JOC id as InputOutput with its GUID string, name and file name, and
            // returns the id read back on success.
            List<SqlParameter> parameters = new List<SqlParameter>();
            SqlParameter oJOCID = new SqlParameter("@JOCID", jocID);
            oJOCID.Direction = ParameterDirection.InputOutput;
            parameters.Add(oJOCID);
            parameters.Add(new SqlParameter("@JOCGUID", jocGUID));
            parameters.Add(new SqlParameter("@Name", name));
            parameters.Add(new SqlParameter("@FileName", fileName));

            // This line tests the bool directly, unlike the == true comparisons elsewhere. The
            // behaviour is the same.
            if (ExecuteCmd("SetJOCControl", parameters, false))
            {
                return (int)oJOCID.Value;
            }
            else
            {
                return 0;
            }
        }


        /// <summary>
        /// Calls into DB to create / update specific JOC Literals
        /// </summary>
        /// <param name="literalID"></param>
        /// <param name="jocID"></param>
        /// <param name="identifier"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int SetJOCLiteral(
            int literalID,
            int jocID,
            string identifier,
            string defaultValue)
        {
            // Same InputOutput pattern as SetScriptLiteral, but the literal is tied to a JOC id
            // instead of a script id.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter oLiteralID = new SqlParameter("@LiteralID", literalID);
            oLiteralID.Direction = ParameterDirection.InputOutput;
            parameters.Add(oLiteralID);
            parameters.Add(new SqlParameter("@JOCID", jocID));
            parameters.Add(new SqlParameter("@Identifier", identifier));
            parameters.Add(new SqlParameter("@DefaultValue", defaultValue));

            if (ExecuteCmd("SetJOCLiteral", parameters, false) == true)
            {
                return (int)oLiteralID.Value;
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #region Organization
        /// <summary>
        /// Set the Password of an Organization into DB. Used by Admin to clear a password when requested
        /// </summary>
        /// <param name="organisationGuid"></param>
        /// <param name="password"></param>
        public void SetOrganizationPassword(string organisationGuid, string password)
        {
            // The organization is found by its unique identifier string. The ExecuteCmd result is
            // not returned.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@UniqueIdentifier", organisationGuid));
            parameters.Add(new SqlParameter("@Password", password));

            ExecuteCmd("SetOrganizationPassword", parameters, false);

        }

        /// <summary>
        /// Gets the organizations
        /// </summary>
        /// <returns></returns>
        public DataSet GetOrganizations()
        {
            // Uses the no-parameter overload, so exceptions reach the caller.
            return ExecuteAndReturnDataSet("GetOrganizations", false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Gets an individual organizations
        /// </summary>
        /// <param name="organizationID"></param>
        /// <returns></returns>
        public DataSet GetOrganization(int organizationID)
        {
            // The int id goes through NullableSqlParameter.Create and there is no try/catch.
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(NullableSqlParameter.Create("@OrganizationID", organizationID));
            return ExecuteAndReturnDataSet("GetOrganization", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Creates or Updates a Organization Object using the Set Organization
        /// </summary>
        /// <returns></returns>
        public int SetOrganization(
                int organizationID,
                string description,
                string UCCID)
        {
            // The description argument is sent as @Name. UCCID and name both go through
            // NullableSqlParameter.Create, and the id is read back after success.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter organizationIDParam = new SqlParameter("@OrganizationID", organizationID);
            organizationIDParam.Direction = ParameterDirection.InputOutput;
            parameters.Add(organizationIDParam);

            parameters.Add(NullableSqlParameter.Create("@UCCID", UCCID));
            parameters.Add(NullableSqlParameter.Create("@Name", description));

            if (ExecuteCmd("SetOrganization", parameters, false) == true)
            {
                return (int)organizationIDParam.Value;
            }
            else
            {
                return 0;
            }

        }

        /// <summary>
        /// Deletes an Organization
        /// </summary>
        /// <param name="organizationId"></param>
        /// <returns></returns>
        public int DeleteOrganization(int organizationId)
        {
            // Returns the ExecuteDeleteQuery result for @OrganizationID.
            return ExecuteDeleteQuery("DeleteOrganization", "@OrganizationID", organizationId, false);
        }

        #endregion

        #region Address Code Alias

        /// <summary>
        /// Gets the Address alaises for the specific typeId
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public DataSet GetAddressAliases(int typeId)
        {
            // Fetches every alias and filters by type in memory instead of in the procedure.
            DataSet ds = ExecuteAndReturnDataSet("GetAddressAliases",false, MethodCache.SlidingExpiration.None);
            // A typeId of 0 or less, or a null DataSet, returns the procedure's result unchanged.
            if (ds != null && typeId > 0)
            {
                //select all the row which contains passed typeId
                DataRow[] dr = ds.Tables[0].Select("TypeID=" + typeId, null, DataViewRowState.CurrentRows);
                // Clone copies only the first table's schema and name, not its rows, giving an
                // empty table to fill with the matching rows. For example, typeId 3 selects the
                // rows matching "TypeID=3".
                DataTable dataTable = ds.Tables[0].Clone();
                foreach (DataRow dataRow in dr)
                {
                    // ItemArray copies each matching row's values into a new row of the cloned
                    // table. Rows cannot be added directly because they still belong to the
                    // original table.
                    dataTable.Rows.Add(dataRow.ItemArray);
                }

                // The returned DataSet holds only the filtered table, so any other tables from the
                // procedure's result are dropped.
                ds = new DataSet();
                ds.Tables.Add(dataTable);
            }
            return ds;
        }

        /// <summary>
        /// Deletes a Address Alias
        /// </summary>
        /// <param name="addressAliasId"></param>
        /// <returns></returns>
        public int DeleteAddressAlias(int addressAliasId)
        {
            // The procedure and parameter names are spelled DeleteAddressAliase and
            // @AddressAliaseID, and calls must use those exact spellings.
            return ExecuteDeleteQuery("DeleteAddressAliase", "@AddressAliaseID", addressAliasId, false);
        }

        /// <summary>
        /// Creates or Updates an Address Code Alias 
        /// </summary>
        /// <param name="addressAliasId"></param>
        /// <param name="addressCodeId"></param>
        /// <param name="name"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public int SetAddressAliase(int addressAliasId, int addressCodeId, string name, int typeId)
        {
            // The alias id is InputOutput and is returned after success. Type id and address code
            // id are plain parameters and the name goes through NullableSqlParameter.Create.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter addressAliaseId = new SqlParameter("@AddressAliaseID", addressAliasId);
            addressAliaseId.Direction = ParameterDirection.InputOutput;
            parameters.Add(addressAliaseId);
            parameters.Add(new SqlParameter("@TypeID", typeId));
            parameters.Add(new SqlParameter("@AddressCodeID", addressCodeId));
            parameters.Add(NullableSqlParameter.Create("@Name", name));

            if (ExecuteCmd("SetAddressAliase", parameters, false) == true)
            {
                return (int)addressAliaseId.Value;
            }
            else
            {
                return 0;
            }

        }       
        #endregion

        #region Rate Types

        /// <summary>
        /// Gets the rate types
        /// </summary>
        /// <returns></returns>
        public DataSet GetRateTypes()
        {
            // Uses the no-parameter overload, so exceptions reach the caller.
            return ExecuteAndReturnDataSet("GetRateTypes", false, MethodCache.SlidingExpiration.None);

        }


        /// <summary>
        /// Sets the rate types
        /// </summary>
        /// <param name="id"></param>
        /// <param name="description"></param>
        /// <param name="definition"></param>
        /// <returns></returns>
        public int SetRateType(int id, string description, string definition)
        {
            // The description goes through NullableSqlParameter.Create but the definition does
            // not. The @ID value read back after success is returned, or 0 on failure.
            List<SqlParameter> parameters = new List<SqlParameter>();

            SqlParameter Id = new SqlParameter("@ID", id);
            Id.Direction = ParameterDirection.InputOutput;
            parameters.Add(Id);
            parameters.Add(NullableSqlParameter.Create("@Description", description));
            parameters.Add(new SqlParameter("@Definition", definition));

            if (ExecuteCmd("SetRateType", parameters, false) == true)
            {
                return (int)Id.Value;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes a rate type
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteRateType(int id)
        {
            // Returns the ExecuteDeleteQuery result for the rate type id sent as @ID.
            return ExecuteDeleteQuery("DeleteRateType", "@ID", id, false);
        }
        #endregion

    }
    #endregion
}
