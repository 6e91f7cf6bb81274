/*
 * Wraps stored procedures and a few literal SQL statements that read and save groups, meters, cost
 * centers, codes, keys, settings, SQL servers, log entries and scheduled tasks. Most methods fill
 * a list of SqlParameter objects and hand it to ExecuteCmd, ExecuteDeleteQuery,
 * ExecuteAndReturnDataSet or ExecuteSQLAndReturnDataSet from the DatabaseCore base. Most save
 * methods share one shape. The record id goes into an InputOutput @ID parameter, and the value the
 * procedure writes back is returned. When the command reports failure, 0 is returned. Reads come
 * back as DataSets, and GetCostCenter also adds totals to its rows with a second query per row.
 * Settings and the server time zone are read through MethodCache using the shared Cache and
 * CacheKey, so repeated reads skip the database until the entry expires.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Net.NetworkInformation;
using System.IO;

namespace Telrino.Data
{
    /// <summary>
    /// Data access methods
    /// </summary>
    public partial class Database : DatabaseCore
    {
        #region Group Security
        /// <summary>
        /// Set group security attributes
        /// </summary>
        /// <param name="id"></param>
        /// <param name="profileID"></param>
        /// <param name="userID"></param>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public int SetGroupSecurity(int id, int? profileID, int? userID, int? groupID)
        {

            // The @ID parameter is kept in a local as well as in the list because its Value is
            // read back after the call. InputOutput lets the procedure overwrite the id the caller
            // sent. Profile, user and group ids are all nullable and go through
            // NullableSqlParameter.Create.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(NullableSqlParameter.Create("@ProfileID", profileID));
            parms.Add(NullableSqlParameter.Create("@UserID", userID));
            parms.Add(NullableSqlParameter.Create("@GroupID", groupID));
            // ExecuteCmd reports success as a bool, and the output value is read only on true. The
            // (int) cast expects the procedure to leave a boxed int in @ID. On false the method
            // returns 0, which a caller cannot tell apart from a returned id of 0.
            if (ExecuteCmd("SetGroupSecurity", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Delete group security
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteGroupSecurity(int id)
        {
            // Delegates to the shared delete helper with one named parameter and passes its
            // integer result straight back to the caller.
            return ExecuteDeleteQuery("DeleteGroupSecurity", "@id", id);
        }
        #endregion

        #region Groups
        /// <summary>
        /// Set group
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public int SetGroup(int id, string name, bool? enabled)
        {
            // Uses the same save shape as SetGroupSecurity: @id is InputOutput and is read back
            // after a successful call. Name goes in a plain SqlParameter, while the bool? Enabled
            // goes through NullableSqlParameter.Create.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@id", id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@Name", name));
            parms.Add(NullableSqlParameter.Create("@Enabled", enabled));
            if (ExecuteCmd("SetGroup", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Delete group
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteGroup(int id)
        {
            return ExecuteDeleteQuery("DeleteGroup", "@Id", id);
        }

        public DataSet GetGroups()
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // UserGroupList is a local that is always null. Every call therefore sends the same
            // @UserGroupList value, and no caller input reaches the procedure.
            string UserGroupList = null;
            parms.Add(NullableSqlParameter.Create("@UserGroupList", UserGroupList));
            return ExecuteAndReturnDataSet("GetGroups", parms);
        }

        public DataSet GetGroupsById(int id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // The single id is sent as @GroupId to the GetGroup procedure, the singular one, not
            // the GetGroups procedure used above.
            parms.Add(NullableSqlParameter.Create("@GroupId", id));

            return ExecuteAndReturnDataSet("GetGroup", parms);
        }

        #endregion

        #region Groupings

        /// <summary>
        /// Set grouping
        /// </summary>
        /// <param name="groupingId"></param>
        /// <param name="groupId"></param>
        /// <param name="projectId"></param>
        /// <param name="tabOrder"></param>
        /// <returns></returns>
        public int SetGrouping(int groupingId, int groupId, int projectId, int tabOrder)
        {
            // Links a group to a project at a tab order. groupingId travels in the InputOutput @Id
            // parameter and is returned after a successful save. All four values are non-nullable
            // ints, so plain SqlParameter objects are used.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@Id", groupingId);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@GroupId", groupId));
            parms.Add(new SqlParameter("@ProjectId", projectId));
            parms.Add(new SqlParameter("@TabOrder", tabOrder));
            if (ExecuteCmd("SetGrouping", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Delete grouping
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public int DeleteGrouping(int groupId)
        {
            // The parameter is sent as @GroupId, so the value passed here is treated as a group id
            // rather than the grouping id that SetGrouping returns.
            return ExecuteDeleteQuery("DeleteGrouping", "@GroupId", groupId);
        }

        /// <summary>
        /// Get groupings for specified group
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataSet GetGroupings(int id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@GroupID", id));
            return ExecuteAndReturnDataSet("GetGroupings", parms);
        }
        #endregion

        #region Meters
        /// <summary>
        /// Get meter
        /// </summary>
        /// <param name="meterId"></param>
        /// <returns></returns>
        public DataSet GetMeter(int meterId)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // The meter id goes through NullableSqlParameter.Create even though an int cannot be
            // null.
            parms.Add(NullableSqlParameter.Create("@MeterID", meterId));
            return ExecuteAndReturnDataSet("GetMeter", parms);
        }

        /// <summary>
        /// Delete meter
        /// </summary>
        /// <param name="meterID"></param>
        /// <returns></returns>
        public int DeleteMeter(int meterID)
        {
            return ExecuteDeleteQuery("DeleteMeter", "ID", meterID);
        }

        /// <summary>
        /// Update meter
        /// </summary>
        /// <param name="meterID"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="lowFundsLimit"></param>
        /// <param name="lowFundsAlertTypeID"></param>
        /// <param name="userID"></param>
        /// <returns></returns>
        public int UpdateMeter(int meterID, string name, string description, float lowFundsLimit, int lowFundsAlertTypeID, int? userID)
        {
            // The name says Update, but this uses the same InputOutput @ID round trip as the Set
            // methods and returns the id left in @ID on success. name is sent as @MeterName.
            // lowFundsLimit is a float, so that parameter is typed from a single-precision value.
            // name, description and the nullable userID go through NullableSqlParameter.Create,
            // and the limit and alert type are always sent as given.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", meterID);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(NullableSqlParameter.Create("@MeterName", name));
            parms.Add(NullableSqlParameter.Create("@Description", description));
            parms.Add(new SqlParameter("@LowFundsLimit", lowFundsLimit));
            parms.Add(new SqlParameter("@LowFundsAlertTypeID", lowFundsAlertTypeID));
            parms.Add(NullableSqlParameter.Create("@UserID", userID));
            if (ExecuteCmd("UpdateMeter", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Get meters
        /// </summary>
        /// <returns></returns>
        public DataSet GetMeters()
        {
            return ExecuteAndReturnDataSet("GetMeters");
        }

        /// <summary>
        /// Paged search: start and limit are passed unchanged to SearchMeters, and searchExpression
        /// may be null.
        /// </summary>
        public DataSet SearchMeters(string searchExpression, int start, int limit)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));
            return ExecuteAndReturnDataSet("SearchMeters", parms);
        }

        /// <summary>
        /// Clone meter settings
        /// </summary>
        /// <param name="meterSourceID"></param>
        /// <param name="meterTargetID"></param>
        /// <returns></returns>
        public bool CloneMeter(int meterSourceID, int meterTargetID)
        {
            // Returns ExecuteCmd's success flag directly instead of an id. Both ids are required
            // ints even though they go through NullableSqlParameter.Create.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@MeterSourceID", meterSourceID));
            parms.Add(NullableSqlParameter.Create("@MeterTargetID", meterTargetID));
            return ExecuteCmd("CloneMeter", parms);
        }

        #endregion Meters

        #region Cost Centers

        /// <summary>
        /// Delete Cost Center
        /// </summary>
        /// <param name="ID"></param>
        /// <returns>number of deleted rows</returns>
        public int DeleteCostCenter(Int32 ID)
        {
            return ExecuteDeleteQuery("DeleteCostCenter", "ID", ID);
        }

        /// <summary>
        /// Set Cost Center
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="parentCostCenterID"></param>
        /// <param name="costCenterCode"></param>
        /// <param name="accountID"></param>
        /// <param name="active"></param>
        /// <returns></returns>
        public Int32 SetCostCenter(Int32 ID, String name, string description, int? parentCostCenterID, String costCenterCode, int accountID, bool active)
        {
            // parentCostCenterID is the only nullable id here. Name goes in a plain parameter,
            // while description, code, accountID and active go through
            // NullableSqlParameter.Create. On success the id left in @ID is returned, otherwise 0.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", ID);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@Name", name));
            parms.Add(NullableSqlParameter.Create("@Description", description));
            parms.Add(NullableSqlParameter.Create("@ParentCostCenterID", parentCostCenterID));
            parms.Add(NullableSqlParameter.Create("@CostCenterCode", costCenterCode));
            parms.Add(NullableSqlParameter.Create("@AccountID", accountID));
            parms.Add(NullableSqlParameter.Create("@Active", active));
            if (ExecuteCmd("SetCostCenter", parms))
            {
                return (Int32)parm.Value;
            }
            return 0;
        }

        public DataSet GetCostCenterTotals(int costCenterId, bool recursive)
        {
            // Builds the EXEC text from two numbers only: costCenterId 42 with recursive true
            // becomes "EXEC GetCostCenterTotals 42, 1", and with recursive false the second
            // argument is 0.
            return ExecuteSQLAndReturnDataSet(
                String.Format("EXEC GetCostCenterTotals {0}, {1}", costCenterId, recursive ? 1 : 0));
        }

        

        /// <summary>
        /// Get Cost Center
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataSet GetCostCenter(Int32 id)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // @Code is sent as an empty string alongside the id. The result then passes through
            // AddCostCenterTotals, so callers get four more columns than the procedure itself
            // returns.
            parms.Add(NullableSqlParameter.Create("@ID", id));
            parms.Add(NullableSqlParameter.Create("@Code", String.Empty));
            var ds = ExecuteAndReturnDataSet("GetCostCenter", parms);
            AddCostCenterTotals(ds);
            return ds;
        }

        /// <summary>
        /// Adds TotalCarrierSpend, TotalPostageSpend and their Calculated counterparts as Double
        /// columns, then fills them row by row from GetCostCenterTotals with recursive set to true.
        /// Each row costs one extra database call, so a result of 50 cost centers makes 50 further
        /// queries.
        /// </summary>
        private void AddCostCenterTotals(DataSet ds)
        {
            // A null DataSet or one with no tables is left untouched. Only Tables[0] is enriched,
            // and any other tables keep their original columns.
            if (ds != null && ds.Tables.Count > 0)
            {
                var dt = ds.Tables[0];

                // Columns.Add throws if a column of that name already exists. This pass must
                // therefore run once per DataSet, and the GetCostCenter result must not already
                // carry these column names.
                dt.Columns.Add(new DataColumn("TotalCarrierSpend", typeof(Double)));
                dt.Columns.Add(new DataColumn("TotalPostageSpend", typeof(Double)));
                dt.Columns.Add(new DataColumn("CalculatedTotalCarrierSpend", typeof(Double)));
                dt.Columns.Add(new DataColumn("CalculatedTotalPostageSpend", typeof(Double)));

                foreach (DataRow row in dt.Rows)
                {
                    var reader = new DataRowReader(row);
                    // The row's ID feeds the totals query, and recursive is fixed to true, so the
                    // EXEC text always ends in 1.
                    var totalds = GetCostCenterTotals(reader.GetInt("ID"), true);
                    var totalreader = new DataRowReader(totalds);

                    // The four values are copied by column name from the totals result, so
                    // GetCostCenterTotals must return columns with exactly these names.
                    row["TotalCarrierSpend"] = totalreader.GetDouble("TotalCarrierSpend");
                    row["TotalPostageSpend"] = totalreader.GetDouble("TotalPostageSpend");
                    row["CalculatedTotalCarrierSpend"] = totalreader.GetDouble("CalculatedTotalCarrierSpend");
                    row["CalculatedTotalPostageSpend"] = totalreader.GetDouble("CalculatedTotalPostageSpend");

                    // AcceptChanges marks the row Unchanged after the totals are written. The
                    // computed values then do not show up as pending edits in GetChanges or to a
                    // DataAdapter update.
                    row.AcceptChanges();
                }
                // Commits the table as a whole, so the DataSet reports no changes even though four
                // columns and their values were added in memory.
                dt.AcceptChanges();
            }
        }

        /// <summary>
        /// Search Cost Centers
        /// </summary>
        public DataSet SearchCostCenter(String searchExpression, Int32 start, Int32 limit)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));
            // Unlike GetCostCenter, search results come back without the total columns, because no
            // AddCostCenterTotals pass runs here.
            var ds = ExecuteAndReturnDataSet("SearchCostCenters", parms);
            return ds;
        }

        #endregion

        #region SmartPostHubs

        /// <summary>
        /// Get SmartPost Hubs
        /// </summary>
        /// <returns></returns>
        public DataSet GetSmartPostHubs()
        {
            return ExecuteAndReturnDataSet("GetSmartPostHubs");
        }

        /// <summary>
        /// Get SmartPost Hub
        /// </summary>
        /// <returns></returns>
        public DataSet GetSmartPostHub()
        {
            // No parameters are sent, so which hub comes back is decided entirely by the
            // GetSmartPostHub procedure.
            return ExecuteAndReturnDataSet("GetSmartPostHub");
        }

        /// <summary>
        /// Set SmartPost Hub
        /// </summary>
        /// <param name="id"></param>
        /// <param name="identifier"></param>
        /// <param name="description"></param>
        public void SetSmartPostHub(int id, int? identifier, string description)
        {
            // @ID is a plain input here, not InputOutput, and the ExecuteCmd result is discarded.
            // The caller learns neither the saved id nor whether the save succeeded.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@ID", id));
            parms.Add(NullableSqlParameter.Create("@Identifier", identifier));
            parms.Add(new SqlParameter("@Description", description));
            ExecuteCmd("SetSmartPostHub", parms);
        }

        public void DeleteSmartPostHub(int id)
        {
            // Uses the SqlParameter overload of ExecuteDeleteQuery with the name "ID", and the
            // returned count is ignored.
            SqlParameter param = new SqlParameter("ID", id);
            ExecuteDeleteQuery("DeleteSmartPostHub", param);
        }
        
        #endregion

        #region Importer of Record Facilities

        /// <summary>
        /// Get Importer of Record Facilities
        /// </summary>
        /// <returns></returns>
        public DataSet GetImporterOfRecordFacilities()
        {
            return ExecuteAndReturnDataSet("GetImporterOfRecordFacilities");
        }

        /// <summary>
        /// Set Importer of Record Facility
        /// </summary>
        /// <param name="id"></param>
        /// <param name="IORCode"></param>
        /// <param name="description"></param>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public int SetImporterOfRecordFacility(int id, string IORCode, string description, string countryCode)
        {
            // Follows the same InputOutput @ID round trip as the other Set methods. All three text
            // values go in plain SqlParameter objects rather than through
            // NullableSqlParameter.Create.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@IORCode", IORCode));
            parms.Add(new SqlParameter("@Description", description));
            parms.Add(new SqlParameter("@CountryCode", countryCode));
            if (ExecuteCmd("SetImporterOfRecordFacility", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Delete Importer of Record Facility
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteImporterOfRecordFacility(int id)
        {
            return ExecuteDeleteQuery("DeleteImporterOfRecordFacility", "@ID", id);
        }

        #endregion

        #region Custom Print Engines

        /// <summary>
        /// Get Custom Print Engines
        /// </summary>
        /// <returns></returns>
        public DataSet GetCustomPrintEngines()
        {
            return ExecuteAndReturnDataSet("GetCustomPrintEngines");
        }

        /// <summary>
        /// Delete Custom Print Engine
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int DeleteCustomPrintEngine(Int32 Id)
        {
            return ExecuteDeleteQuery("DeleteCustomPrintEngine", "@ID", Id);
        }

        /// <summary>
        /// Set Custom Print Engine
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="description"></param>
        /// <param name="uri"></param>
        /// <param name="perTransaction"></param>
        /// <param name="useServiceCredentials"></param>
        /// <param name="useProxyIfConfigured"></param>
        /// <returns></returns>
        public int SetCustomPrintEngine(Int32 Id, String description, String uri, bool perTransaction, bool useServiceCredentials, bool useProxyIfConfigured)
        {
            // The three flags are bool values, which SqlParameter types as bit. uri is sent
            // unchanged as @URI, and the id left in @ID is returned on success.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", Id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@Description", description));
            parms.Add(new SqlParameter("@URI", uri));
            parms.Add(new SqlParameter("@PerTransaction", perTransaction));
            parms.Add(new SqlParameter("@UseServiceCredentials", useServiceCredentials));
            parms.Add(new SqlParameter("@UseProxyIfConfigured", useProxyIfConfigured));

            if (ExecuteCmd("SetCustomPrintEngine", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        #endregion

        #region Account Codes

        /// <summary>
        /// Get Account Codes
        /// </summary>
        /// <returns></returns>
        public DataSet GetAccountCodes()
        {
            return ExecuteAndReturnDataSet("GetAccountCodes");
        }

        /// <summary>
        /// Delete Account Code
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int DeleteAccountCode(Int32 Id)
        {
            return ExecuteDeleteQuery("DeleteAccountCode", "@ID", Id);
        }

        /// <summary>
        /// Set Account Code
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="description"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public int SetAccountCode(Int32 Id, String description, String code)
        {
            // Same shape as SetCompanyCode: the id round trips through @ID, and description and
            // code are sent as plain parameters.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", Id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@Description", description));
            parms.Add(new SqlParameter("@Code", code));

            if (ExecuteCmd("SetAccountCode", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        #endregion

        #region Company Codes

        /// <summary>
        /// Get Company Codes
        /// </summary>
        /// <returns></returns>
        public DataSet GetCompanyCodes()
        {
            return ExecuteAndReturnDataSet("GetCompanyCodes");
        }

        /// <summary>
        /// Delete Company Code
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public int DeleteCompanyCode(Int32 Id)
        {
            return ExecuteDeleteQuery("DeleteCompanyCode", "@ID", Id);
        }

        /// <summary>
        /// Set Company Code
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="description"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public int SetCompanyCode(Int32 Id, String description, String code)
        {
            // The id round trips through the InputOutput @ID parameter. A failed command returns 0
            // rather than the id that was passed in.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", Id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@Description", description));
            parms.Add(new SqlParameter("@Code", code));

            if (ExecuteCmd("SetCompanyCode", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }



        #endregion

        #region Security & Authentication

        public bool SetSecurityKeys(int accountId, byte[] publicKey, byte[] privateKey)
        {

            // Both keys are byte arrays, which SqlParameter types as varbinary. The if/else only
            // passes ExecuteCmd's bool through.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@AccountId", accountId));
            parms.Add(new SqlParameter("@PublicKey", publicKey));
            parms.Add(new SqlParameter("@PrivateKey", privateKey));

            if (ExecuteCmd("SetSecurityKeys", parms))
            {
                return true;
            }
            return false;
        }

        public bool SetCarrierSecurityKey(int accountId, byte[] carrierKey)
        {

            // Stores one carrier key for the account and, like SetSecurityKeys, returns the
            // command's success flag rather than an id.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@AccountId", accountId));
            parms.Add(new SqlParameter("@CarrierKey", carrierKey));

            if (ExecuteCmd("SetCarrierSecurityKey", parms))
            {
                return true;
            }
            return false;
        }

        public DataSet GetPublicSecurityKey(int accountId)
        {
            // Reads by account id through the single-parameter overload of
            // ExecuteAndReturnDataSet.
            SqlParameter param = new SqlParameter("@AccountID", accountId);
            return ExecuteAndReturnDataSet("GetPublicSecurityKey", param);
        }
        #endregion

        #region Settings

        /// <summary>
        /// Get specified setting value
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="defaultValue"></param>
        /// <returns>The first row setting column value</returns>
        public string GetSetting(SettingType setting, string defaultValue = null)
        {
            // The cache entry is keyed by the method name and the enum name of the setting. Each
            // SettingType therefore gets its own slot in the shared Cache under CacheKey.
            var cache = new MethodCache(Cache, CacheKey, "GetSetting", setting.ToString());
            var result = string.Empty;

            // Get Cached Value
            var cachedSetting = cache.Get();

            // Return Cached Value
            if (cachedSetting != null)
            {
                // A cached entry is returned as is, including any default an earlier call stored
                // there. A later call with a different defaultValue gets the earlier result until
                // the entry expires.
                result = (string)cachedSetting;
            }
            
            // Get Database Value
            else
            {
                // Example: EXEC GetSetting @ID = 3
                var parms = new SqlParameter[] 
                {
                    new SqlParameter("@ID", (int)setting)
                };

                var dataSet = ExecuteAndReturnDataSet("GetSetting", parms);
                var reader = new DataRowReader(dataSet);
                // Reads the Value column through DataRowReader, so the GetSetting procedure must
                // return a column with that name.
                result = reader.GetString("Value");

                // Use Default Value
                if (string.IsNullOrEmpty(result))
                {
                    // Null and empty strings both count as missing, so a setting stored as an
                    // empty string also yields defaultValue, which may itself be null. The value
                    // after this substitution is what gets cached with the default sliding
                    // expiration.
                    result = defaultValue;
                }

                // Update Cache
                cache.Insert(result, MethodCache.SlidingExpiration.Default);
            }

            return result;
        }

        /// <summary>
        /// Get settings
        /// </summary>
        /// <param name="includeSystem"></param>
        /// <returns></returns>
        public DataSet GetSettings(bool includeSystem)
        {
            // Sends includeSystem as a bit to the GetSettingsTenant procedure. There is no caching
            // here, unlike GetSetting.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(new SqlParameter("@IncludeSystem", includeSystem));
            return ExecuteAndReturnDataSet("GetSettingsTenant", parms);
        }

        /// <summary>
        /// Set setting
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="settingTypeID"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int SetSetting(int ID, int settingTypeID, string description, string value)
        {
            // Writes straight to the database without touching the GetSetting cache. A value read
            // through GetSetting can therefore stay at its old value until its cache entry
            // expires.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", ID);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(new SqlParameter("@SettingTypeID", settingTypeID));
            parms.Add(NullableSqlParameter.Create("@Description", description));
            parms.Add(NullableSqlParameter.Create("@Value", value));
            if (ExecuteCmd("SetSetting", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Update specified setting
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public int UpdateSetting(int ID, string value)
        {
            // Changes only the value of the setting with this ID. @ID is InputOutput, so the id
            // the procedure leaves there is returned. The GetSetting cache is not updated here
            // either.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", ID);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(NullableSqlParameter.Create("@Value", value));
            if (ExecuteCmd("UpdateSetting", parms))
            {
                return (int)parm.Value;
            }
            return 0;
        }

        /// <summary>
        /// Delete setting
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public int DeleteSetting(int ID)
        {
            return ExecuteDeleteQuery("DeleteSetting", "ID", ID);
        }

        /// <summary>
        /// Returns the value of the default server time zone setting.
        /// </summary>
        public TimeZoneInfo ServerTimezone
        {
            get
            {
                // Uses its own cache key without the "GetSetting" segment. The converted
                // TimeZoneInfo is cached apart from the raw string that GetSetting caches, and it
                // is kept with the long sliding expiration.
                var cache = new MethodCache(Cache, CacheKey, SettingType.ServerDefaultTimezone.ToString());
                TimeZoneInfo result = null;

                // Get Cached Value
                var cachedSetting = cache.Get();

                // Return Cached Value
                if (cachedSetting != null)
                {
                    result = (TimeZoneInfo)cachedSetting;
                }

                // Get Database Value
                else
                {
                    // On a miss, GetSetting is called without a default, so the string may come
                    // from GetSetting's own cache. An empty setting arrives here as null.
                    var serverTimeZone = GetSetting(SettingType.ServerDefaultTimezone);

                    // FindSystemTimeZoneById throws ArgumentNullException for a null id and
                    // TimeZoneNotFoundException for an id the system does not know. A missing or
                    // unknown setting therefore surfaces as an exception from this getter, and
                    // nothing is cached.
                    result = TimeZoneInfo.FindSystemTimeZoneById(serverTimeZone);

                    // Update Cache
                    cache.Insert(result, MethodCache.SlidingExpiration.Long);
                }

                return result;
            }
        }

        #endregion

        #region History States

        /// <summary>
        /// Get history states
        /// </summary>
        /// <returns></returns>
        public DataSet GetHistoryStates()
        {
            return ExecuteAndReturnDataSet("GetHistoryStates");
        }

        /// <summary>
        /// Get history state
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public DataSet GetHistoryState(int ID)
        {
            // The id is sent as @historyStateId rather than the @ID name that most methods in this
            // class use.
            SqlParameter param = new SqlParameter("@historyStateId", ID);
            return ExecuteAndReturnDataSet("GetHistoryState", param);
        }
        #endregion

        #region Setting Types

        /// <summary>
        /// Get setting types
        /// </summary>
        /// <returns></returns>
        public DataSet GetSettingTypes()
        {
            return ExecuteAndReturnDataSet("GetSettingTypes");
        }

        #endregion

        #region SQL Servers
        /// <summary>
        /// Delete SqlServer
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int DeleteSqlServer(int id)
        {
            return ExecuteDeleteQuery("DeleteSqlServer", "@ID", id);
        }

        /// <summary>
        /// Set SqlServer
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="connectionString"></param>
        /// <param name="maxIsolatedTenants"></param>
        /// <param name="maxSharedTenants"></param>
        /// <param name="maxSharesPerDatabase"></param>
        /// <returns></returns>
        public int SetSqlServer(int id, string name, string connectionString, int maxIsolatedTenants, int maxSharedTenants, int maxSharesPerDatabase)
        {
            // connectionString is the only value passed in a plain SqlParameter. Name and the
            // three capacity ints go through NullableSqlParameter.Create even though the ints
            // cannot be null.
            List<SqlParameter> parms = new List<SqlParameter>();
            SqlParameter parm = new SqlParameter("@ID", id);
            parm.Direction = ParameterDirection.InputOutput;
            parms.Add(parm);
            parms.Add(NullableSqlParameter.Create("@Name", name));
            parms.Add(new SqlParameter("@ConnectionString", connectionString));
            parms.Add(NullableSqlParameter.Create("@MaxIsolatedTenants", maxIsolatedTenants));
            parms.Add(NullableSqlParameter.Create("@MaxSharedTenants", maxSharedTenants));
            parms.Add(NullableSqlParameter.Create("@MaxSharesPerDatabase", maxSharesPerDatabase));

            if (ExecuteCmd("SetSqlServer", parms))
            {
                // Convert.ToInt32 accepts any numeric type the procedure leaves in @ID. The (int)
                // casts in the other Set methods require a boxed int exactly.
                return Convert.ToInt32(parm.Value);
            }
            return 0;
        }

        /// <summary>
        /// Get SqlServer
        /// </summary>
        /// <param name="serverID"></param>
        /// <returns></returns>
        public DataSet GetSqlServer(int serverID)
        {
            SqlParameter param = new SqlParameter("@ID", serverID);
            return ExecuteAndReturnDataSet("GetSqlServer", param);
        }

        /// <summary>
        /// Get SqlServers
        /// </summary>
        /// <returns></returns>
        public DataSet GetSqlServers()
        {
            return ExecuteAndReturnDataSet("GetSqlServers");
        }

        #endregion

        #region Transfer
        public DataSet GetContactLists(int userID)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Sends only the user id and returns the procedure's result unchanged.
            parms.Add(new SqlParameter("@UserID", userID));
            return ExecuteAndReturnDataSet("GetContactLists", parms);
        }

        public DataSet GetRecentRecipients(int topAmount, int previousDaysLimit = 0)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Parameter names here carry no @ prefix, and previousDaysLimit is sent as
            // previousDayLimit. A topAmount of 0 or less becomes 10, so 0 and -5 both send 10
            // while 25 is sent as 25. previousDaysLimit defaults to 0 and is passed unchanged.
            parms.Add(new SqlParameter("previousDayLimit", previousDaysLimit));
            parms.Add(new SqlParameter("topAmount", topAmount > 0 ? topAmount : 10));

            return ExecuteAndReturnDataSet("GetRecentRecipients", parms);
        }
        #endregion

        #region Log Entry
        public DataSet GetLogApplications()
        {
            // Reads the whole [Log Applications] table with literal SQL, sorted by Description,
            // with no parameters.
            return ExecuteSQLAndReturnDataSet("SELECT * FROM [Log Applications] ORDER BY Description");
        }

        public DataSet SearchLogEntries(int id, string logType, string searchExpression, int parentId, int applicationId, DateTime startTime, DateTime endTime, bool? success)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Every filter value goes through NullableSqlParameter.Create, including the
            // non-nullable ints. applicationId is sent under the name @LogApplicationID.
            parms.Add(NullableSqlParameter.Create("@ID", id));
            parms.Add(NullableSqlParameter.Create("@LogType", logType));
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(NullableSqlParameter.Create("@ParentID", parentId));
            parms.Add(NullableSqlParameter.Create("@LogApplicationID", applicationId));
            // Start and end times are passed through DateInUserTimeZone before being sent. Both
            // date parameters pass the extra false argument to Create.
            parms.Add(NullableSqlParameter.Create("@StartDate", DateInUserTimeZone(startTime), false));
            parms.Add(NullableSqlParameter.Create("@EndDate", DateInUserTimeZone(endTime), false));
            parms.Add(NullableSqlParameter.Create("@Success", success));
            return ExecuteAndReturnDataSet("SearchLogEntries", parms);
        }
        #endregion

        #region Tasks (Scheduled)
        public DataSet SearchTasks(String searchExpression, Int32 start, Int32 limit)
        {
            // Paged search like SearchMeters: start and limit are passed unchanged, and
            // searchExpression may be null.
            List<SqlParameter> parms = new List<SqlParameter>();
            parms.Add(NullableSqlParameter.Create("@SearchExpression", searchExpression));
            parms.Add(new SqlParameter("@Start", start));
            parms.Add(new SqlParameter("@Limit", limit));
            return ExecuteAndReturnDataSet("SearchTasks", parms);
        }

        public DataSet GetTaskTypes()
        {
            return ExecuteAndReturnDataSet("GetTaskTypes");
        }

        public DataSet GetTaskAsDataSet()
        {
            return ExecuteAndReturnDataSet("GetTasks");
        }

        public DataSet GetTaskAsDataSet(int Id)
        {
            SqlParameter param = new SqlParameter("@ID", Id);
            return ExecuteAndReturnDataSet("GetTasks", param);
        }

        public int DeleteTask(int Id)
        {
            // Sends the task id as @ID to the shared delete helper and returns its result.
            return ExecuteDeleteQuery("DeleteTask", "@ID", Id);
        }

        public int SetTask(int Id, int taskTypeId, int? accountId, int? userId, bool enabled, int repeatInterval, int repeatBy, int repeatEvery, DateTime? startsOn, DateTime? endsOn, string repeatOn, string runAt, int? repeatFrequency)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            
            SqlParameter parm = new SqlParameter("@ID", Id);
            parm.Direction = ParameterDirection.InputOutput;

            // A missing start becomes DateTime.Now, the local time with its time of day kept, so
            // it is not moved to midnight. A supplied start keeps only its date: a value at
            // 14:35:20 becomes 00:00:00 on the same day.
            if (!startsOn.HasValue)
            {
                startsOn = DateTime.Now;
            }
            else
            {
                // no seconds/ms guaranteed
                startsOn = new DateTime(startsOn.Value.Year, startsOn.Value.Month, startsOn.Value.Day, 0, 0, 0);
            }


            parms.Add(parm);
            parms.Add(new SqlParameter("@TaskTypeID", taskTypeId));
            parms.Add(NullableSqlParameter.Create("@AccountID", accountId));
            parms.Add(NullableSqlParameter.Create("@UserID", userId));
            parms.Add(new SqlParameter("@Enabled", enabled));
            parms.Add(new SqlParameter("@RepeatInterval", repeatInterval));
            parms.Add(new SqlParameter("@RepeatBy", repeatBy));
            parms.Add(new SqlParameter("@RepeatEvery", repeatEvery));
            parms.Add(new SqlParameter("@StartsOn", startsOn));
            parms.Add(NullableSqlParameter.Create("@RepeatFrequency", repeatFrequency));

            // A supplied end is moved to 23:59:59 on its own day, so a task that ends on a given
            // day still covers nearly all of it. A start and end on the same day span 00:00:00 to
            // 23:59:59.
            if (endsOn.HasValue)
                endsOn = new DateTime(endsOn.Value.Year, endsOn.Value.Month, endsOn.Value.Day, 23, 59, 59);

            // EndsOn is added after it is normalised, so the adjusted value is the one sent. The
            // two extra flags to Create are used only for this parameter.
            parms.Add(NullableSqlParameter.Create("@EndsOn", endsOn, true, false));

            parms.Add(NullableSqlParameter.Create("@RepeatOn", repeatOn));
            parms.Add(NullableSqlParameter.Create("@RunAt", runAt));
            if (ExecuteCmd("SetTask", parms))
            {
                // The (int) cast expects the procedure to leave a boxed int in @ID, and a failed
                // command returns 0.
                return (int)parm.Value;
            }
            return 0;
        }

        public DataSet GetTaskHistory(int taskScheduleId)
        {
            // EXEC GetTaskHistory @TaskID = 3
            SqlParameter param = new SqlParameter("@TaskID", taskScheduleId);

            // The schedule id passed in is sent under the name @TaskID.
            return ExecuteAndReturnDataSet("GetTaskHistory", param);
        }

        #endregion

        #region Email Templates
        public DataSet GetEmailTemplates()
        {
            // Returns the procedure's result set unchanged, with no parameters and no caching.
            return ExecuteAndReturnDataSet("GetEmailTemplates");
        }

        #endregion
    }
}
