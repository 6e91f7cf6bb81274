/*
 * Wraps stored procedures for output (print) setups, their extensions and extension mappings,
 * international shipping defaults, profiles, user defaults, login-attempt counters and several
 * lookup lists. Each method builds SqlParameter objects, names a procedure and hands both to the
 * shared helpers ExecuteAndReturnDataSet, ExecuteCmd or ExecuteDeleteQuery. Most Set methods send
 * the record ID as an InputOutput parameter and return the ID read back after ExecuteCmd reports
 * success, or 0 when it does not. The OutputType and OutputBaseType helpers work in memory on the
 * one result set from GetOutputTypes, filtering its first table with DataTable.Select. Only
 * GetOutputBaseTypes and GetOutputTypes(int) pass a MethodCache sliding-expiration setting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Telrino.Core.Enums;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Copies the output identified by outputId under the given owner by running CloneOutput,
        /// and returns whatever DataSet that procedure produces.
        /// </summary>
        public DataSet CloneOutput(int outputId, int ownerID, int ownerType)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // @TargetID has no input value and is typed BigInt rather than Int; its Output
            // direction lets the procedure assign it during the call.
            SqlParameter clonedId = new SqlParameter("@TargetID", SqlDbType.BigInt);
            clonedId.Direction = ParameterDirection.Output;
            parms.Add(clonedId);
            parms.Add(new SqlParameter("@SourceID", outputId));
            parms.Add(new SqlParameter("@OwnerID", ownerID));
            parms.Add(new SqlParameter("@OwnerType", ownerType));

            // The method returns only the DataSet, so a caller that needs the new ID has to find
            // it in the result tables.
            return ExecuteAndReturnDataSet("CloneOutput", parms, false);
        }

        public DataSet GetOutputReports()
        {
            return ExecuteAndReturnDataSet("GetOutputReports", false);
        }

        /// <summary>
        /// Both arguments go through NullableSqlParameter.Create, so any special handling of
        /// particular values belongs to that helper and not to this method.
        /// </summary>
        public DataSet GetOutputsByProfile(int profileId, int filterBy)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            parms.Add(NullableSqlParameter.Create("@FilterBy", filterBy));

            return ExecuteAndReturnDataSet("GetOutputsByProfile", parms, false);
        }

        public int DeleteOutput(int outputId)
        {
            return ExecuteDeleteQuery("DeleteOutput", "@OutputID", outputId, false);
        }

        public DataSet GetDocutabLocationTypes()
        {
            return ExecuteAndReturnDataSet("GetDocutabLocationTypes", false);
        }
        
        public DataSet GetDocutabOrientationTypes()
        {
            return ExecuteAndReturnDataSet("GetDocutabOrientationTypes", false);
        }

        public DataSet GetOutputBaseTypes()
        {
            // Unlike its neighbours, this lookup passes MethodCache.SlidingExpiration.VeryLong to
            // the helper.
            return ExecuteAndReturnDataSet("GetOutputBaseTypes", false, MethodCache.SlidingExpiration.VeryLong);
        }

        public DataSet GetOutputExtensionAddToTypes()
        {
            return ExecuteAndReturnDataSet("GetOutputExtensionAddToTypes", false);
        }

        public DataSet GetOutputExtensionApplyTypes()
        {
            return ExecuteAndReturnDataSet("GetOutputExtensionApplyTypes", false);
        }

        /// <summary>
        /// Inserts or updates an output extension and returns its ID, or 0 if ExecuteCmd returns
        /// false; nullable IDs and strings go through NullableSqlParameter.Create, while the two
        /// bools are sent as plain SqlParameters.
        /// </summary>
        public int SetOutputExtension(
            int id,
            string description,
            string extension,
            int? heightDots,
            int? widthDots,
            int? docutabLocationId,
            int? docutabOrientationId,
            string catalogue,
            bool useContinuousMedia,
            int? applyTypeID,
            int? addToTypeID,
            bool createAsNewLabel,
            int? outputFormatID,
            string searchValueMatch,
            int? customLabelID)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            
            // The caller's id goes in and the procedure's value comes back through this same
            // parameter object, so the reference is kept for the read on the return line.
            SqlParameter extensionId = new SqlParameter("@ExtensionID", id);
            extensionId.Direction = ParameterDirection.InputOutput;

            parms.Add(extensionId);
            parms.Add(NullableSqlParameter.Create("@Description", description));
            parms.Add(NullableSqlParameter.Create("@Extension", extension));
            parms.Add(NullableSqlParameter.Create("@HeightDots", heightDots));
            parms.Add(NullableSqlParameter.Create("@WidthDots", widthDots));
            parms.Add(NullableSqlParameter.Create("@DocutabLocationID", docutabLocationId));
            parms.Add(NullableSqlParameter.Create("@DocutabOrientationID", docutabOrientationId));
            parms.Add(NullableSqlParameter.Create("@CataloguePath", catalogue));
            // Plain SqlParameter is used for the non-nullable bools; @CreateAsNewLabel is added
            // before @AddToTypeID, an order that differs from the method signature.
            parms.Add(new SqlParameter("@UseContinuousMedia", useContinuousMedia));
            parms.Add(NullableSqlParameter.Create("@ApplyTypeID", applyTypeID));
            parms.Add(new SqlParameter("@CreateAsNewLabel", createAsNewLabel));
            parms.Add(NullableSqlParameter.Create("@AddToTypeID", addToTypeID));
            parms.Add(NullableSqlParameter.Create("@OutputFormatID", outputFormatID));
            parms.Add(NullableSqlParameter.Create("@SearchValueMatch",searchValueMatch));
            parms.Add(NullableSqlParameter.Create("@CustomLabelID",customLabelID));
            // The (int) cast unboxes extensionId.Value after the call, so it needs the procedure
            // to leave a non-null integer there; a DBNull there would throw InvalidCastException.
            return ExecuteCmd("SetOutputExtension", parms, false) ? (int)extensionId.Value : 0;

        }

        /// <summary>
        /// Loads a single extension by ID through GetOutputExtension.
        /// </summary>
        public DataSet GetOutputExtension(int extensionId)
        {
            SqlParameter parm = NullableSqlParameter.Create("@ExtensionID", extensionId);
            return ExecuteAndReturnDataSet("GetOutputExtension", parm, false);
        }

        public int DeleteOutputExtension(int extensionId)
        {
            return ExecuteDeleteQuery("DeleteOutputExtension", "@ExtensionID", extensionId, false);
        }

        /// <summary>
        /// Runs GetOutput without the MethodCache argument that GetOutputBaseTypes and
        /// GetOutputTypes(int) pass.
        /// </summary>
        public DataSet GetOutputNoCache(int outputId)
        {
            SqlParameter parm = NullableSqlParameter.Create("@ID", outputId);
            return ExecuteAndReturnDataSet("GetOutput", parm, false);
        }


        public int SetOutput(
            int outputId,
            int? userId,
            int? carrierId,
            int? outputTypeId,
            int outputProducerId,
            int outputPrinterId,
            int outputFormatId,
            int? customLabelId,
            int? outputStockId,
            int? printerId,
            int? printMarginLeft,
            int? printMarginTop,
            bool printLandscape,
            int? printRotateTypeId,
            int? printResizePercentage,
            int? viewRotateTypeId,
            int? viewResizePercentage,
            string itemPath,
            int copies,
            string userName,
            string password,
            string sqlCommand,
            bool printLater,
            int? profileID,
            int? customPrintEngineID,
            bool autoCrop,
            int? autoCropRotateTypeID,
            int? autoCropResizeTypeID,
            int? autoCropResizePercentage,
            int? topPosition,
            int? leftPosition,
            int? printStockID,
            bool paginate,
            bool letBrowserResize)
        {
            int outputBaseTypeId = 0;
            int? _outputTypeId = outputTypeId;
            // A negative outputTypeId is read as a base-type ID with its sign flipped; a null
            // value compares false here and is sent unchanged, and a non-negative one leaves
            // outputBaseTypeId at 0.
            if (_outputTypeId < 0)
            {
                // Example: outputTypeId -3 gives outputBaseTypeId 3 and sends @OutputTypeId 0;
                // int.MinValue would make Math.Abs throw OverflowException.
                outputBaseTypeId = System.Math.Abs(outputTypeId.Value);
                outputTypeId = 0;
            }

            // make sure the copies are at least 1
            if (copies <= 0)
            {
                // Example: copies of 0 or -2 are sent as 1, while 3 is sent unchanged.
                copies = 1;
            }

            // Created before the list so its Value can be read back once ExecuteCmd finishes.
            SqlParameter outputIdParm = new SqlParameter("@OutputID", outputId);
            outputIdParm.Direction = ParameterDirection.InputOutput;
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(outputIdParm);
            parms.Add(NullableSqlParameter.Create("@UserId", userId));
            parms.Add(NullableSqlParameter.Create("@CarrierId", carrierId));
            parms.Add(NullableSqlParameter.Create("@OutputTypeId", outputTypeId));
            // Always sent: it holds 0 unless the negative-type branch above set it.
            parms.Add(NullableSqlParameter.Create("@OutputBaseTypeId", outputBaseTypeId));
            parms.Add(NullableSqlParameter.Create("@OutputProducerId", outputProducerId));
            parms.Add(NullableSqlParameter.Create("@OutputPrinterId", outputPrinterId));
            parms.Add(NullableSqlParameter.Create("@OutputFormatId", outputFormatId));
            parms.Add(NullableSqlParameter.Create("@CustomLabelId", customLabelId));
            parms.Add(NullableSqlParameter.Create("@OutputStockId", outputStockId));
            parms.Add(NullableSqlParameter.Create("@PrinterId", printerId));
            parms.Add(NullableSqlParameter.Create("@PrintMarginLeft", printMarginLeft));
            parms.Add(NullableSqlParameter.Create("@PrintMarginTop", printMarginTop));
            parms.Add(NullableSqlParameter.Create("@PrintRotateTypeId", printRotateTypeId));
            parms.Add(NullableSqlParameter.Create("@PrintResizePercentage", printResizePercentage));
            parms.Add(NullableSqlParameter.Create("@ViewRotateTypeId", viewRotateTypeId));
            parms.Add(NullableSqlParameter.Create("@ViewResizePercentage", viewResizePercentage));
            parms.Add(NullableSqlParameter.Create("@ItemPath", itemPath));
            parms.Add(NullableSqlParameter.Create("@UserName", userName));
            parms.Add(NullableSqlParameter.Create("@Password", password));
            parms.Add(NullableSqlParameter.Create("@SqlCommand", sqlCommand));
            // These three values are non-nullable, so they are wrapped directly instead of going
            // through NullableSqlParameter.Create.
            parms.Add(new SqlParameter("@PrintLater", printLater));
            parms.Add(new SqlParameter("@Copies", copies));
            parms.Add(new SqlParameter("@PrintLandscape", printLandscape));
            parms.Add(NullableSqlParameter.Create("@ProfileID", profileID));
            parms.Add(NullableSqlParameter.Create("@CustomPrintEngineID", customPrintEngineID));
            parms.Add(NullableSqlParameter.Create("@AutoCrop", autoCrop));
            parms.Add(NullableSqlParameter.Create("@PrintStockID", printStockID));
            parms.Add(NullableSqlParameter.Create("@AutoCropRotateTypeID", autoCropRotateTypeID));
            parms.Add(NullableSqlParameter.Create("@AutoCropResizeTypeID", autoCropResizeTypeID));
            parms.Add(NullableSqlParameter.Create("@AutoCropResizePercentage", autoCropResizePercentage));
            parms.Add(NullableSqlParameter.Create("@LeftPosition", leftPosition));
            parms.Add(NullableSqlParameter.Create("@TopPosition", topPosition));
            parms.Add(new SqlParameter("@Paginate", paginate));
            // @AutoCrop and @LetBrowserResize are bools but still go through
            // NullableSqlParameter.Create, unlike @Paginate and @PrintLater.
            parms.Add(NullableSqlParameter.Create("@LetBrowserResize", letBrowserResize));

            // As in SetOutputExtension, the cast needs a non-null integer left in @OutputID by the
            // procedure.
            return ExecuteCmd("SetOutput", parms, false) ? (int)outputIdParm.Value : 0;
        }

        /// <summary>
        /// Passes the search text, filter and the start/limit paging values to SearchOutputs
        /// without checking them, so any paging rules are up to the procedure.
        /// </summary>
        public DataSet SearchOutputs(string searchExpression, int start, int limit, int filterBy)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@FilterBy", filterBy));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchOutputs", parms, false);
        }

        /// <summary>
        /// Returns a list of OutputTypes for a particular list OutputBaseTypes
        /// </summary>
        public List<OutputType> GetOutputTypes(List<OutputBaseType> outputBaseTypes)
        {
            // Results are appended in the order of outputBaseTypes, so a base type that appears
            // twice adds its types twice; a null list throws at the foreach.
            List<OutputType> outputTypes = new List<OutputType>();
            foreach (OutputBaseType outputBaseType in outputBaseTypes)
            {
                // Each iteration calls the single-type overload, which fetches GetOutputTypes()
                // again, so n base types mean n fetches.
                outputTypes.AddRange(GetOutputTypes(outputBaseType));
            }
            return outputTypes;
        }

        /// <summary>
        /// Filters the full output-type table to the rows of one base type and turns each row's ID
        /// into an OutputType; returns an empty list if there is no data or no match.
        /// </summary>
        public List<OutputType> GetOutputTypes(OutputBaseType outputBaseType)
        {
            List<OutputType> outputTypes = new List<OutputType>();
            // Uses the filterBy 0 overload, which passes the MethodCache setting.
            DataSet ds = GetOutputTypes();
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Example: a base type whose integer value is 3 builds the filter
                // "OutputBaseTypeID=3" for DataTable.Select.
                DataRow[] rows = ds.Tables[0].Select(string.Format("OutputBaseTypeID={0}", (int) outputBaseType));
                foreach (DataRow row in rows)
                {
                    DataRowReader reader = new DataRowReader(row);
                    // The ID column is cast straight to OutputType, so a database ID with no
                    // matching enum member still produces an enum value.
                    outputTypes.Add((OutputType) reader.GetInt("ID"));
                }
            }
            return outputTypes;
        }

        /// <summary>
        /// Reverse lookup: finds the row whose ID equals the output type and returns its
        /// OutputBaseTypeID as an OutputBaseType.
        /// </summary>
        public OutputBaseType GetOutputBaseType(OutputType outputType)
        {
            // OutputType.NotSpecified skips the query and falls through to the NotSpecified
            // result.
            if (outputType != OutputType.NotSpecified)
            {
                DataSet ds = GetOutputTypes();
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // If several rows shared an ID, only the first one returned by Select would be
                    // used.
                    DataRow[] rows = ds.Tables[0].Select(string.Format("ID={0}", (int) outputType));
                    if (rows.Length > 0)
                    {
                        DataRowReader row = new DataRowReader(rows[0]);
                        return (OutputBaseType) row.GetInt("OutputBaseTypeID");
                    }
                }
            }
            // Also returned when there are no tables or rows, or when no row matches the ID.
            return OutputBaseType.NotSpecified;
        }

        /// <summary>
        /// Shorthand for filterBy 0, which the enum helpers above rely on.
        /// </summary>
        public DataSet GetOutputTypes()
        {
            return GetOutputTypes(0);
        }

        public DataSet GetOutputTypes(int filterBy)
        {
            SqlParameter parm = NullableSqlParameter.Create("@FilterBy", filterBy);
            // The MethodCache argument goes with the @FilterBy parameter.
            return ExecuteAndReturnDataSet("GetOutputTypes", parm, false, MethodCache.SlidingExpiration.VeryLong);
        }

        public DataSet GetOutputDevices()
        {
            return ExecuteAndReturnDataSet("GetOutputDevices", false);
        }

        public DataSet GetOutputStocks()
        {
            return ExecuteAndReturnDataSet("GetOutputStocks", false);
        }

        /// <summary>
        /// Returns the stock row whose ID equals stockID, or null; stockID of 0 or less returns
        /// null without running any query.
        /// </summary>
        public DataRow GetOutputStock(int stockID)
        {
          if (stockID > 0)
          {
              // Calls the GetOutputStocks procedure directly and loads the whole list, then picks
              // the row out in memory.
              DataSet stocks = ExecuteAndReturnDataSet("GetOutputStocks", false);
              if (stocks!=null && stocks.Tables.Count>0)
              {
                  // Example: stockID 12 builds the filter "ID=12"; only the first matching row is
                  // returned.
                  DataRow[] stockRows = stocks.Tables[0].Select(string.Format("ID={0}",stockID));
                  if (stockRows!=null && stockRows.Length>0)
                  {
                      return stockRows[0];
                  }
              }
          }
           
            // Also reached when the DataSet is null, has no tables or has no matching row.
            return null;
        }

        public DataSet GetOutputFormats()
        {
            return ExecuteAndReturnDataSet("GetOutputFormats", false);
        }

        public DataSet GetOutputRotateTypes()
        {
            return ExecuteAndReturnDataSet("GetOutputRotateTypes", false);
        }

        public DataSet GetOutputResizeTypes()
        {
            return ExecuteAndReturnDataSet("GetOutputResizeTypes", false);
        }

        public DataSet GetPrintEngines()
        {
            return ExecuteAndReturnDataSet("GetPrintEngines", false);
        }

        /// <summary>
        /// The procedure run here is GetOutputExtensions, even though the method speaks of
        /// mappings.
        /// </summary>
        public DataSet GetOutputExtensionMappings(int outputId)
        {
            SqlParameter parm = new SqlParameter("@OutputID", outputId);
            return ExecuteAndReturnDataSet("GetOutputExtensions", parm, false);
        }

        public int SetOutputExtensionMapping(int mappingId, int outputId, int outputExtensionId, int outputExtensionOrder)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter output = new SqlParameter("@ID", mappingId);
            output.Direction = ParameterDirection.InputOutput;
            parms.Add(output);
            parms.Add(new SqlParameter("@OutputID", outputId));
            parms.Add(new SqlParameter("@OutputExtensionID", outputExtensionId));
            parms.Add(new SqlParameter("@OutputExtensionOrder", outputExtensionOrder));
            return ExecuteCmd("SetOutputExtensionMapping", parms, false) ? (int)output.Value : 0;
        }

        public int DeleteOutputExtensionMappings(int outputId)
        {
            return ExecuteDeleteQuery("DeleteOutputExtensionMappings", "@OutputID", outputId, false);
        }

        public DataSet GetMeasurementUnits()
        {
            return ExecuteAndReturnDataSet("GetMeasurementUnits", false);
        }

        public DataSet GetSedMethods()
        {
            return ExecuteAndReturnDataSet("GetSEDMethods", false);
        }

        public DataSet GetExportReasons()
        {
            return ExecuteAndReturnDataSet("GetExportReasons", false);
        }

        public DataSet GetExportCodes()
        {
            return ExecuteAndReturnDataSet("GetExportCodes", false);
        }

        public DataSet GetIdentificationTypes()
        {
            return ExecuteAndReturnDataSet("GetIdentificationTypes", false);
        }

        public DataSet GetTermsOfSaleTypes()
        {
            return ExecuteAndReturnDataSet("GetTermsOfSaleTypes", false);
        }

        public DataSet GetInternationalDefault(int internationalDefaultId)
        {
            SqlParameter idParm = NullableSqlParameter.Create("@InternationalID", internationalDefaultId);
            return ExecuteAndReturnDataSet("GetInternationalDefault", idParm, false);
        }

        public int SetInternationalDefault(
            int internationalDefaultId, 
            string description, 
            int? sedMethodId, 
            string sedExemptNumber, 
            int? exportReasonId, 
            int? exportCodeId, 
            int? identificationTypeId, 
            string identifier, 
            int? termsOfSaleTypeId, 
            int? dutyPayerTypeId, 
            string dutyPayerAccountNumber,
            int? B13AMethodId,
            string B13AStatementData,
            string canadaExportPermitNumber,
            string exportLicense,
            DateTime? exportLicenseExpires,
            string importLicense,
            DateTime? importLicenseExpires,
            DateTime? exportLicenseStarts,
            string exportDeclaration,
            int? exportIdentificationTypeId,
            string exportIdentifier)
        {

            // InputOutput, so the same parameter sends the given ID and carries back the value the
            // procedure assigns.
            SqlParameter idParm = new SqlParameter("@InternationalID", internationalDefaultId);            
            idParm.Direction = ParameterDirection.InputOutput;

            List<SqlParameter> list = new List<SqlParameter>();
            list.Add(idParm);
            list.Add(NullableSqlParameter.Create("@Description", description));
            // @SEDMethodId is built with an extra true argument to Create, unlike the other
            // nullable IDs in this list.
            list.Add(NullableSqlParameter.Create("@SEDMethodId", sedMethodId, true));
            list.Add(NullableSqlParameter.Create("@SEDExemptNumber", sedExemptNumber));
            list.Add(NullableSqlParameter.Create("@ExportReasonId", exportReasonId));
            list.Add(NullableSqlParameter.Create("@ExportCodeId", exportCodeId));
            list.Add(NullableSqlParameter.Create("@IdentificationTypeId", identificationTypeId));
            list.Add(NullableSqlParameter.Create("@Identifier", identifier));
            list.Add(NullableSqlParameter.Create("@TermsOfSaleTypeId", termsOfSaleTypeId));
            list.Add(NullableSqlParameter.Create("@DutyPayerTypeId", dutyPayerTypeId));
            list.Add(NullableSqlParameter.Create("@DutyPayerAccountNumber", dutyPayerAccountNumber));
            list.Add(NullableSqlParameter.Create("@B13AMethodId", B13AMethodId));
            list.Add(NullableSqlParameter.Create("@B13AStatementData", B13AStatementData));
            list.Add(NullableSqlParameter.Create("@CanadaExportPermitNumber", canadaExportPermitNumber));
            list.Add(NullableSqlParameter.Create("@ExportLicense", exportLicense));
            // All three licence dates go through DateInUserTimeZone before Create, and they use
            // the extra true, false arguments.
            list.Add(NullableSqlParameter.Create("@ExportLicenseExpires", DateInUserTimeZone(exportLicenseExpires), true, false));
            list.Add(NullableSqlParameter.Create("@ImportLicense", importLicense));
            list.Add(NullableSqlParameter.Create("@ImportLicenseExpires", DateInUserTimeZone(importLicenseExpires), true, false));
            list.Add(NullableSqlParameter.Create("@exportLicenseStarts", DateInUserTimeZone(exportLicenseStarts), true, false));
            list.Add(NullableSqlParameter.Create("@exportDeclaration", exportDeclaration));
            list.Add(NullableSqlParameter.Create("@ExportIdentificationTypeId", exportIdentificationTypeId));
            list.Add(NullableSqlParameter.Create("@ExportIdentifier", exportIdentifier));


            // The (int) cast on idParm.Value expects a non-null integer from the procedure.
            return ExecuteCmd("SetInternationalDefault", list, false) ? (int)idParm.Value : 0;
        }

        public int DeleteInternationalDefault(int internationalDefaultId)
        {
            return ExecuteDeleteQuery("DeleteInternationalDefault", "@InternationalID", internationalDefaultId, false);
        }

        /// <summary>
        /// Runs GetDaysOfTheWeek with the language string; the method name adds "Translated" but
        /// the procedure name does not.
        /// </summary>
        public DataSet GetTranslatedDaysOfTheWeek(string language)
        {
            SqlParameter langParm = NullableSqlParameter.Create("@Language", language);
            return ExecuteAndReturnDataSet("GetDaysOfTheWeek", langParm, false);
        }

        /// <summary>
        /// Same pattern as the days lookup, running GetMonthsOfTheYear.
        /// </summary>
        public DataSet GetTranslatedMonthsOfTheYear(string language)
        {
            SqlParameter langParm = NullableSqlParameter.Create("@Language", language);
            return ExecuteAndReturnDataSet("GetMonthsOfTheYear", langParm, false);
        }

        /// <summary>
        /// groupsOnly goes through NullableSqlParameter.Create, while start and limit are plain
        /// SqlParameters.
        /// </summary>
        public DataSet SearchUsers(string searchTerm, bool groupsOnly, int start, int limit)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchTerm", searchTerm));
            parms.Add(NullableSqlParameter.Create("@GroupsOnly", groupsOnly));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchUsers", parms, false);
        }

        /// <summary>
        /// Runs the IncrementUserLoginAttempts procedure for the username and returns nothing to
        /// the caller.
        /// </summary>
        public void IncrementUserFailedLoginAttempts(string username)
        {
            SqlParameter usernameParm = NullableSqlParameter.Create("@UserName", username);
            // ExecuteAndReturnDataSet runs the command, and the result set is held only in a local
            // variable.
            DataSet ds = ExecuteAndReturnDataSet("IncrementUserLoginAttempts", usernameParm, false);
        }

        /// <summary>
        /// Sets the counter to a given value through SetUserLoginAttempts, where the method above
        /// increments it.
        /// </summary>
        public void SetUserFailedLoginAttempts(string username, int failedAttemptsCount)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@UserName", username));
            parms.Add(NullableSqlParameter.Create("@FailedAttemptsCount", failedAttemptsCount));

            DataSet ds = ExecuteAndReturnDataSet("SetUserLoginAttempts", parms, false);
        }

        public int SetProfile(int profileId, 
            string description, 
            bool enabled, 
            string token,
            int? defaultLocationId,
            int? timezoneId,
            int? localizationId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            SqlParameter profileIdParm = new SqlParameter("@ProfileID", profileId);
            profileIdParm.Direction = ParameterDirection.InputOutput;
            parms.Add(profileIdParm);
            parms.Add(NullableSqlParameter.Create("@Description", description));
            parms.Add(new SqlParameter("@Enabled", enabled));
            parms.Add(NullableSqlParameter.Create("@Token",token));
            parms.Add(NullableSqlParameter.Create("@DefaultLocationID",defaultLocationId));
            parms.Add(NullableSqlParameter.Create("@TimezoneID",timezoneId));
            parms.Add(NullableSqlParameter.Create("@LocalizationID",localizationId));
            // Reading profileIdParm.Value needs the procedure to have set a non-null integer.
            return ExecuteCmd("SetProfile", parms, false) ? (int)profileIdParm.Value : 0;
        }

        /// <summary>
        /// Same search and paging shape as SearchOutputs, but with no filter parameter.
        /// </summary>
        public DataSet SearchProfiles(string searchExpression, int start, int limit)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchProfiles", parms, false);
        }

        /// <summary>
        /// Sends both the ID and the activation token, so the procedure can select a profile by
        /// either value.
        /// </summary>
        public DataSet GetProfile(int profileId, string activationToken)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            parms.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            parms.Add(NullableSqlParameter.Create("@ActivationToken", activationToken));

            return ExecuteAndReturnDataSet("GetProfile", parms, false);
        }

        /// <summary>
        /// Wraps its single parameter in a list, although the single-parameter helper overload is
        /// also available.
        /// </summary>
        public DataSet GetUserDefaultsByProfile(int profileId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@ProfileID", profileId));
            return ExecuteAndReturnDataSet("GetUserDefaultsByProfile", parms, false);
        }

        public DataSet CloneUserDefault(int userId, int ownerId, int ownerType)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter clonedId = new SqlParameter("@TargetID", SqlDbType.BigInt);
            clonedId.Direction = ParameterDirection.Output;
            parms.Add(clonedId);
            parms.Add(new SqlParameter("@SourceID", userId));
            parms.Add(new SqlParameter("@OwnerID", ownerId));
            parms.Add(new SqlParameter("@OwnerType", ownerType));

            return ExecuteAndReturnDataSet("CloneUserDefault", parms, false);
        }

        /// <summary>
        /// Same search and paging shape as SearchProfiles, but run against SearchUserDefaults.
        /// </summary>
        public DataSet SearchUserDefaults(string searchExpression, int start, int limit)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));

            return ExecuteAndReturnDataSet("SearchUserDefaults", parms, false);
        }
    }
}
