/*
 * Wraps stored procedures and a few raw SQL statements for pictures, data views, projects,
 * reports, cache entries, styles, lists, pages, script sets, login audits, tenants, server
 * check-in, task allocations and log records. Each method builds its SqlParameters, hands them to
 * execute helpers inherited from DatabaseCore, and reads any output or input/output parameters
 * only after the call has run. Most methods catch exceptions, log them through
 * TelrinoLog.WriteException and return a sentinel such as false, 0, -1, null or an empty string.
 * Several methods have no try block, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Telrino.Classes.Logger;
using Telrino.Configuration;
using Telrino.Models;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        #region Picture CRUD

        /// <summary>
        /// Sets the picture URL for an object through the UpdatePicture procedure. Returns whatever
        /// ExecuteCmd reports, or false after logging an exception.
        /// </summary>
        public bool UpdatePicture(int nObjectID, string szSrc)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("UpdatePicture");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                cmd.Parameters.AddWithValue("@URL", szSrc);

                // The result of ExecuteCmd is returned directly, so a failed execution that does
                // not throw still reaches the caller as false.
                return ExecuteCmd(cmd, false);
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        #endregion

        #region DataView Methods
        /// <summary>
        /// Renames a data view by ID. It returns the ExecuteCmd result, or false once an exception
        /// has been logged.
        /// </summary>
        public bool RenameDataView(int nDataViewID, string szNewName)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("RenameDataView");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@DataViewID", nDataViewID);
                cmd.Parameters.AddWithValue("@Name", szNewName);

                return ExecuteCmd(cmd, false);
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }
        #endregion DataView methods

        #region Project Methods
        public int AddProject(int nPDEDatabaseID, int nDataViewID, string szLastModifiedBy, string szReportFolder)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("AddProject");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PDEDatabaseID", nPDEDatabaseID);
                cmd.Parameters.AddWithValue("@NewDataViewID", nDataViewID);
                cmd.Parameters.AddWithValue("@ReportsFolder", szReportFolder);
                cmd.Parameters.AddWithValue("@LastModifiedBy", szLastModifiedBy);
                // The new ID comes back only through this output parameter, so the parameter must
                // be registered before the command runs.
                cmd.Parameters.Add("@NewProjectID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // The success flag is ignored here. The method depends on the output parameter
                // alone.
                ExecuteCmd(cmd, false);

                // If the procedure leaves the output as DBNull, this cast throws. The catch below
                // logs that and turns it into a return of 0.
                int nProjectID = (int)cmd.Parameters["@NewProjectID"].Value;

                return nProjectID;
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        #endregion Project Methods

        #region Reports

        public int SetReport(int ReportID, int nProjectID, string name, int nType, string username, string password, int DataViewID)
        {
            try
            {
                // A type of 0 becomes 2 and any other value passes through unchanged. For example,
                // nType 0 is stored as 2, while nType 5 is stored as 5.
                nType = (nType == 0) ? 2 : nType;

                SqlCommand cmd = new SqlCommand("SetReport");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add(new SqlParameter("@ProjectID", nProjectID));
                cmd.Parameters.Add(new SqlParameter("@Type", nType));
                // Name, credentials and the data view ID go through NullableSqlParameter.Create,
                // while project ID and type are bound directly.
                cmd.Parameters.Add(NullableSqlParameter.Create("@Name", name));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Username", username));
                cmd.Parameters.Add(NullableSqlParameter.Create("@Password", password));
                cmd.Parameters.Add(NullableSqlParameter.Create("@DataViewID", DataViewID));
                // Input/output direction lets the procedure overwrite the ID, and the method
                // returns whatever value comes back.
                cmd.Parameters.Add(new SqlParameter("@ReportID", ReportID)).Direction = ParameterDirection.InputOutput;

                ExecuteCmd(cmd, false);

                int nReportID = (int)cmd.Parameters["@ReportID"].Value;

                return nReportID;
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        #endregion Reports

        #region Cache CRUD

        /// <summary>
        /// Reads cache rows filtered by ID, cache type, project name and user name through
        /// GetCacheData. Returns null after a logged exception.
        /// </summary>
        public DataSet GetCacheData(int cacheId, string cacheType, string projectName, string userName)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[4];
                param[0] = NullableSqlParameter.Create("@ID", cacheId);
                // Cache type is bound as a plain parameter, unlike the other three filters, which
                // go through NullableSqlParameter.Create.
                param[1] = new SqlParameter("@CacheType", cacheType);
                param[2] = NullableSqlParameter.Create("@ProjectName", projectName);
                param[3] = NullableSqlParameter.Create("@UserName", userName);

                return ExecuteCmdAndReturnDataSet("GetCacheData", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        public int SetCacheData(int cacheId, string cacheType, string projectName, DateTime expires, string userName, string cacheData, bool delete)
        {
            try
            {
                // A positive ID names an existing entry, so the method confirms it exists before
                // writing. For example, cacheId 7 with no matching row returns -1 without calling
                // SetCacheData. An ID of 0 or less skips this check.
                if (cacheId > 0)
                {
                    // The other filters are passed as empty strings so that the lookup is by ID
                    // alone.
                    DataSet data = GetCacheData(cacheId, string.Empty, string.Empty, string.Empty);
                    if (data == null || data.Tables[0].Rows.Count == 0)
                    {
                        return -1;
                    }                    
                }

                // The ID is sent as input/output so the procedure can return the ID of the row it
                // wrote.
                SqlParameter id = new SqlParameter("@ID", cacheId);
                id.Direction = ParameterDirection.InputOutput;

                SqlCommand cmd = new SqlCommand("SetCacheData");
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(id);
                cmd.Parameters.Add(new SqlParameter("@CacheType", cacheType));
                cmd.Parameters.Add(NullableSqlParameter.Create("@ProjectName", projectName));                
                // The expiry passes through DateInUserTimeZone before it is bound.
                cmd.Parameters.Add(NullableSqlParameter.Create("@Expires", DateInUserTimeZone(expires), false));
                cmd.Parameters.Add(NullableSqlParameter.Create("@UserName", userName));
                cmd.Parameters.Add(new SqlParameter("@Delete", delete));
                cmd.Parameters.Add(NullableSqlParameter.Create("@CacheData", cacheData));

                // Return codes are checked in order: a failed execution gives -1, a returned ID
                // gives that ID, and a DBNull ID gives 0.
                if (!ExecuteCmd(cmd, false))
                {
                    return -1;
                }
                else if (cmd.Parameters["@ID"].Value != DBNull.Value)
                {
                    return (int)(cmd.Parameters["@ID"].Value);
                }
                else
                {
                    return 0;
                }
            }
            catch(Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return -1;
        }

        #endregion  Cache CRUD

        #region Style Methods

        /// <summary>
        /// Returns true when ExecuteDeleteQuery reports a non-zero result for RemoveStyle with this
        /// style ID. There is no try block, so exceptions reach the caller.
        /// </summary>
        public bool RemoveStyle(int styleId)
        {
            return (0 != ExecuteDeleteQuery("RemoveStyle", "@StyleID", styleId, false));
        }

        #endregion Style Methods

        #region List Methods

        /// <summary>
        /// Renames a list through RenameList. Returns the ExecuteCmd result, or false after a
        /// logged exception.
        /// </summary>
        public bool RenameList(int listId, string newName)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@ListID", listId);
                param[1] = new SqlParameter("@Name", newName);

                return ExecuteCmd("RenameList", param, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Renames a style through RenameStyle. It follows the same pattern as RenameList.
        /// </summary>
        public bool RenameStyle(int styleId, string newName)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@StyleID", styleId);
                param[1] = new SqlParameter("@Name", newName);

                return ExecuteCmd("RenameStyle", param, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Adds one value/text option to a list, with a default flag and an optional identifier.
        /// Returns the ExecuteCmd result, or false after a logged exception.
        /// </summary>
        public bool AddListOption(int listId, string listValue, string listText, bool isDefault, string identifier)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[5];
                param[0] = new SqlParameter("@ListID", listId);
                param[1] = new SqlParameter("@Value", listValue);
                param[2] = new SqlParameter("@Text", listText);
                param[3] = new SqlParameter("@IsDefault", isDefault);
                // Only the identifier goes through NullableSqlParameter.Create. Value, text and
                // the default flag are bound as given.
                param[4] = NullableSqlParameter.Create("@Identifier", identifier);

                return ExecuteCmd("AddListOption", param, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Removes the options of one list through DeleteListOptions. Returns false after a logged
        /// exception.
        /// </summary>
        public bool DeleteListOptions(int listId)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[1];
                param[0] = new SqlParameter("@ListID", listId);

                return ExecuteCmd("DeleteListOptions", param, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public int AddList(int nProjectID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("AddList");
                cmd.CommandType = CommandType.StoredProcedure;

                // The project ID is bound through NullableSqlParameter.Create rather than
                // directly.
                cmd.Parameters.Add(NullableSqlParameter.Create("@ProjectID", nProjectID));
                cmd.Parameters.Add("@NewListID", SqlDbType.Int).Direction = ParameterDirection.Output;

                ExecuteCmd(cmd, false);

                int newListID = (int)cmd.Parameters["@NewListID"].Value;

                return newListID;
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        #endregion List Methods

        #region Page Methods

        /// <summary>
        /// Fetches the search page and search results page IDs linked to a page.
        /// </summary>
        public bool GetSearchPageIDs(int nPageID, out int searchPageID, out int searchResultsPageID)
        {
            // Both out values are set before the try block, so they are always assigned even when
            // an exception is caught and false is returned.
            searchPageID = 0;
            searchResultsPageID = 0;

            try
            {
                SqlCommand cmd = new SqlCommand("GetSearchPageIDs");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@PageID", nPageID);
                cmd.Parameters.Add("@SearchPageID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@SearchResultsPageID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // The ExecuteCmd result is not checked, so the method returns true whenever no
                // exception is thrown.
                ExecuteCmd(cmd, false);

                // A DBNull output leaves the value at 0. For example, a page with a search page of
                // 12 and no results page yields 12 and 0.
                if (cmd.Parameters["@SearchPageID"].Value != DBNull.Value)
                {
                    searchPageID = Convert.ToInt32(cmd.Parameters["@SearchPageID"].Value);
                }

                if (cmd.Parameters["@SearchResultsPageID"].Value != DBNull.Value)
                {
                    searchResultsPageID = Convert.ToInt32(cmd.Parameters["@SearchResultsPageID"].Value);
                }

                return true;
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns the rows from GetPageParams for a page, or null after a logged exception.
        /// </summary>
        public DataSet GetPageParams(int pageId)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[1];
                param[0] = new SqlParameter("@PageID", pageId);

                return ExecuteCmdAndReturnDataSet("GetPageParams", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the rows from GetPageParamObjects for a page, or null after a logged exception.
        /// </summary>
        public DataSet GetPageParamObjects(int pageId)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[1];
                param[0] = new SqlParameter("@PageID", pageId);

                return ExecuteCmdAndReturnDataSet("GetPageParamObjects", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }


        #endregion Page Methods

        #region Miscellaneous Retrieval Methods

        /// <summary>
        /// Returns the ReportsFolder column of the first row from GetReportsFolder for a project.
        /// </summary>
        public string GetReportsFolderName(int projectID)
        {
            try
            {
                // The integer ID is formatted straight into the EXEC text. For example, project 42
                // produces "EXEC GetReportsFolder @ProjectID=42".
                string sql = "EXEC GetReportsFolder @ProjectID=" + projectID.ToString();
                DataSet data = base.ExecuteSQLAndReturnDataSet(sql,false);
                // A null DataSet, or one with no rows, raises an exception here. The catch logs it
                // and the method returns an empty string.
                return data.Tables[0].Rows[0]["ReportsFolder"].ToString();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return "";
        }

        /// <summary>
        /// Returns every row from the GetStyles procedure, or null after a logged exception.
        /// </summary>
        public DataSet GetStyles()
        {
            try
            {
                string sql = "EXEC GetStyles";
                return base.ExecuteSQLAndReturnDataSet(sql, false);
            }
	        catch (System.Exception ex)
	        {
                TelrinoLog.WriteException(ex);
	        }

	        return null;
        }

        public short GetNumDataViews(int nProjectID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("GetNumDataViews");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                cmd.Parameters.Add("@DataViews", SqlDbType.SmallInt).Direction = ParameterDirection.Output;

                ExecuteCmd(cmd, false);

                // The output is declared as SmallInt, so it is cast to short. A DBNull value fails
                // this cast, and the catch then returns 0.
                short DataViewCount = (short)cmd.Parameters["@DataViews"].Value;

                return DataViewCount;
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        public int GetSecurityPermission(int nProjectID, string szUserGroupID)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("GetSecurityPermission");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                cmd.Parameters.AddWithValue("@UserGroupID", szUserGroupID);
                cmd.Parameters.Add("@Permissions", SqlDbType.Int).Direction = ParameterDirection.Output;

                ExecuteCmd(cmd, false);

                // A DBNull output falls through to the final return, so having no permission row
                // and hitting a logged exception both yield 0.
                if (cmd.Parameters["@Permissions"].Value != DBNull.Value)
                {
                    return (int)cmd.Parameters["@Permissions"].Value;
                }
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Returns the layout rows for a project and data view pair, or null after a logged
        /// exception.
        /// </summary>
        public DataSet GetLayout(int nProjectID, int nDataViewID)
        {
            try
            {
                // Both integer IDs are formatted into the EXEC text. For example, project 3 with
                // view 8 produces "EXEC GetLayout @ProjectID=3, @DataViewID=8".
                string sql = "EXEC GetLayout @ProjectID=" + nProjectID.ToString() + ", @DataViewID=" + nDataViewID.ToString();
                return base.ExecuteSQLAndReturnDataSet(sql, false);
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the tabs of a data view for a language, or null after a logged exception.
        /// </summary>
        public DataSet GetTabs(int nDataViewID, string language)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[2];
                param[0] = new SqlParameter("@DataViewID", nDataViewID);
                // A null language is sent as an empty string rather than as a database null.
                param[1] = new SqlParameter("@Language", language ?? string.Empty);
                return ExecuteCmdAndReturnDataSet("GetTabs", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns rows from the Objects table, either all of them or those of one type. There is
        /// no try block, so exceptions reach the caller.
        /// </summary>
        public DataSet GetObjects(int objectType)
        {
            string sql = "SELECT * FROM Objects ";

            // Only a positive type adds a filter. For example, type 3 gives "SELECT * FROM Objects
            // WHERE ObjectType=3", while 0 or a negative type returns every row.
            if (objectType > 0)
            {
                sql += " WHERE ObjectType=" + objectType.ToString();
            }

            return base.ExecuteSQLAndReturnDataSet(sql, false);
        }

        #endregion Miscellaneous Retrieval Methods

        #region ScriptSet Methods

        public int SetScriptSet(int scriptSetID, string identifier, string description, bool cloneScriptSet, int cloneID)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[5];

                SqlParameter id = new SqlParameter("@ID", scriptSetID);
                id.Direction = ParameterDirection.InputOutput;

                param[0] = id;
                param[1] = new SqlParameter("@Identifier", identifier);
                param[2] = new SqlParameter("@Description", description);
                param[3] = new SqlParameter("@Clone", cloneScriptSet);
                // The clone source ID goes through NullableSqlParameter.Create, while the clone
                // flag itself is bound directly.
                param[4] = NullableSqlParameter.Create("@CloneID", cloneID);

                if (ExecuteCmd("SetScriptSet", param, false))
                {
                    // The value is read from the same SqlParameter object after execution, so it
                    // holds whatever the procedure wrote back.
                    return (int)id.Value;
                }
            }
            catch (System.Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return 0;
        }

        /// <summary>
        /// Returns true when ExecuteDeleteQuery reports a non-zero result for DeleteScriptSet.
        /// There is no try block.
        /// </summary>
        public bool DeleteScriptSet(int scriptSetID)
        {
            return (0 != ExecuteDeleteQuery("DeleteScriptSet", "@ID", scriptSetID, false));
        }

        /// <summary>
        /// Returns every script set through the parameterless helper, with no sliding expiration.
        /// </summary>
        public DataSet GetScriptSets()
        {
            return base.ExecuteAndReturnDataSet("GetScriptSets", false, MethodCache.SlidingExpiration.None);
        }

        #endregion ScriptSet Methods

        #region Login CRUD

        /// <summary>
        /// Records a token request for a login audit and returns the DataSet that AddLoginAccess
        /// produces, or null after a logged exception.
        /// </summary>
        public DataSet AddLoginAccess(string tokenRequestIP, string tokenRequestUserRaw, string tokenRequestUserName, int tokenUserID, string clientKey, string userHash, string accessToken, string accessCode, bool encrypted, bool tokenRequestSuccess, string authenticationMode, int loginAuditLimit, string responseXml)
        {
            try
            {
                // The array holds exactly 13 entries, one per procedure parameter. Each is named,
                // so the position in the array does not have to match the procedure's parameter
                // order.
                SqlParameter[] param = new SqlParameter[13];
                param[0] = NullableSqlParameter.Create("@TokenRequestIP", tokenRequestIP);
                param[1] = NullableSqlParameter.Create("@TokenRequestUserRaw", tokenRequestUserRaw);
                param[2] = NullableSqlParameter.Create("@TokenRequestUserName", tokenRequestUserName);
                param[3] = NullableSqlParameter.Create("@TokenUserID", tokenUserID);
                param[4] = NullableSqlParameter.Create("@ClientKey", clientKey);
                param[5] = NullableSqlParameter.Create("@UserHash", userHash);
                param[6] = NullableSqlParameter.Create("@AccessToken", accessToken);
                param[7] = NullableSqlParameter.Create("@AccessCode", accessCode);
                param[8] = NullableSqlParameter.Create("@LoginAuditLimit", loginAuditLimit);
                // Encrypted and AuthenticationMode are bound as plain parameters. All other values
                // go through NullableSqlParameter.Create.
                param[9] = new SqlParameter("@Encrypted", encrypted);
                param[10] = NullableSqlParameter.Create("@TokenRequestSuccess", tokenRequestSuccess);
                param[11] = new SqlParameter("@AuthenticationMode", authenticationMode);
                param[12] = NullableSqlParameter.Create("@ResponseXml", responseXml);

                return ExecuteCmdAndReturnDataSet("AddLoginAccess", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        public bool SetLoginAccess(string accessToken, string accessCode, string accessRequestIP, string accessRequestUserRaw, string accessRequestUserName, string accessRequestRedirectURL, int loginAuditlimit)
        {
            try
            {
                SqlParameter[] param = new SqlParameter[7];
                param[0] = NullableSqlParameter.Create("@AccessToken", accessToken);
                param[1] = NullableSqlParameter.Create("@AccessCode", accessCode);
                param[2] = NullableSqlParameter.Create("@AccessRequestIP", accessRequestIP);
                param[3] = NullableSqlParameter.Create("@AccessRequestUserRaw", accessRequestUserRaw);
                param[4] = NullableSqlParameter.Create("@AccessRequestUserName", accessRequestUserName);
                param[5] = NullableSqlParameter.Create("@AccessRequestRedirectURL", accessRequestRedirectURL);
                param[6] = NullableSqlParameter.Create("@LoginAuditLimit", loginAuditlimit);

                // ExecuteCmdAndReturnParameter hands back the @Result parameter after execution. A
                // null result leads to the final false.
                SqlParameter preturn = ExecuteCmdAndReturnParameter("SetLoginAccess", param, "@Result", false, MethodCache.SlidingExpiration.None);

                if (preturn != null)
                {
                    // A value that Convert.ToBoolean cannot handle throws, and the catch then
                    // returns false.
                    return Convert.ToBoolean(preturn.Value);
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        #endregion Login CRUD


        #region Tenant/Server Instances
        
        /// <summary>
        /// Looks up a tenant by identifier after mapping local names and addresses to "localhost".
        /// Returns null when no row matches. There is no try block, so DNS and database errors
        /// reach the caller.
        /// </summary>
        public Tenant GetTenant(string tenantIdentifier)
        {
            // The comparison ignores case, so "myhost" and "MYHOST" both match a machine named
            // MyHost.
            if (string.Compare(tenantIdentifier, Environment.MachineName, true) == 0)
            {
                // If ENV:Computer is specified we want to turn that into localhost
                tenantIdentifier = "localhost";
            }

            // This test runs even when the machine name has already been mapped. In that case
            // "localhost" takes the else branch and matches none of the DNS addresses.
            if (string.Compare(tenantIdentifier, "127.0.0.1", true) == 0 || string.Compare(tenantIdentifier, "::1", true) == 0)
            {
                // IP4 or IP6 ensure that we turn that into "localhost"
                tenantIdentifier = "localhost";
            }
            else
            {
                // Also compare against any IP addresses assinged in the DNS.  This could come from a
                // variety of potential sources including proxies which send through the internal address
                // instead of the public facing address.
                var hostEntry = System.Net.Dns.GetHostEntry(Environment.MachineName);
                foreach (var ip in hostEntry.AddressList)
                {
                    string address = ip.ToString();
                    if (string.Compare(address, tenantIdentifier, true) == 0)
                    {
                        tenantIdentifier = "localhost";
                        break;
                    }
                }
            }

            var tenantIdParam = new SqlParameter("@Identifier", tenantIdentifier);

            var tenants = this.ExecuteAndReturnDataSet("GetTenant", tenantIdParam, false, MethodCache.SlidingExpiration.None);
            if (tenants != null && tenants.Tables[0].Rows.Count > 0)
            {
                // The Tenant is built from the whole DataSet rather than from a single row.
                return new Tenant(tenants);
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Loads every row of the Tenants table as a Tenant. Returns an empty list, never null,
        /// when the table is empty or the query yields no tables.
        /// </summary>
        public IEnumerable<Tenant> GetTenants(ProductInfo prodInfo)
        {
            var instances = new List<Tenant>();
            DataSet data = this.ExecuteSQLAndReturnDataSet("SELECT * FROM [Tenants]", false);

            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                foreach (DataRow insta in data.Tables[0].Rows)
                {
                    var tenant = new Tenant(insta);
                    instances.Add(tenant);

                    // A connection string containing the DBCONNECTIONSTRING marker is replaced
                    // with the one from prodInfo. Tenant is a reference type, so changing it after
                    // Add still updates the object held in the list.
                    if (tenant.ConnectionString.Contains("DBCONNECTIONSTRING"))
                    {
                        // Special access to allow for Security Connection String to get set
                        // only if the Master DB ConnectionString is referenced.
                        // This allows away out when the connection string format changes.
                        tenant.ConnectionString = prodInfo.ConnectionString;
                    }

                }
            }

            return instances;
        }

        /// <summary>
        /// Calls GetTenant with no identifier and builds a Tenant from the result, or returns null
        /// when no row comes back.
        /// </summary>
        public Tenant GetMaster()
        {
            // It uses the VeryLong sliding expiration, whereas the identifier lookup in GetTenant
            // uses None.
            var tenants = this.ExecuteAndReturnDataSet("GetTenant", false, MethodCache.SlidingExpiration.VeryLong);
            if (tenants != null && tenants.Tables.Count > 0 && tenants.Tables[0].Rows.Count > 0)
            {
                return new Tenant(tenants);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Registers this server's heartbeat through CheckIn, then fills in the ID and scheduler
        /// flag on the same serverStub instance and returns it.
        /// </summary>
        public Server CheckIn(int checkInFrequency, Server serverStub)
        {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@CheckInFrequency", checkInFrequency));
            param.Add(new SqlParameter("@HostName", serverStub.HostName));
            param.Add(new SqlParameter("@ProductVersion", serverStub.ProductVersion));
            // Both outputs are four-byte integers that the procedure writes. They are read from
            // these parameter objects once the call returns.
            var idParam = new SqlParameter("@ID", SqlDbType.Int, 4);
            idParam.Direction = ParameterDirection.Output;
            param.Add(idParam);
            var schedulerParam = new SqlParameter("@Scheduler", SqlDbType.Int, 4);
            schedulerParam.Direction = ParameterDirection.Output;
            param.Add(schedulerParam);

            var data = this.ExecuteAndReturnDataSet("CheckIn", param, false, MethodCache.SlidingExpiration.None);

            serverStub.ID = Convert.ToInt32(idParam.Value);
            // The scheduler flag is true only when the output equals 1. A value of 0 or 2 gives
            // false.
            serverStub.Scheduler = (1 == Convert.ToInt32(schedulerParam.Value));
            return serverStub;
        }

        /// <summary>
        /// Marks a server as checked out through the CheckOut procedure. There is no try block.
        /// </summary>
        public void CheckOut(int serverID)
        {
            var param = new List<System.Data.SqlClient.SqlParameter>();
            param.Add(new SqlParameter("@ServerID", serverID));

            var data = this.ExecuteAndReturnDataSet("CheckOut", param, false, MethodCache.SlidingExpiration.None);
        }

        #endregion


        #region Server/Tasking Instances

        /// <summary>
        /// Maps every row of the Servers table to Server objects through CastDataSet.
        /// </summary>
        public IEnumerable<Server> GetServers()
        {
            return this.CastDataSet<Server>(this.ExecuteSQLAndReturnDataSet("SELECT * FROM [Servers]", false));
        }

        /// <summary>
        /// Passes a literal null server ID to GetTaskAllocations and maps the rows to
        /// TaskAllocation objects. Returns null after a logged exception.
        /// </summary>
        public IEnumerable<Telrino.Models.TaskAllocation> GetTaskAllocations()
        {
            try
            {
                string sql = "EXEC GetTaskAllocations @ServerID=null";
                return this.CastDataSet<Telrino.Models.TaskAllocation>(base.ExecuteSQLAndReturnDataSet(sql, false));
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        public IEnumerable<Telrino.Models.TaskAllocation> GetTaskAllocations(int serverId)
        {
            try
            {
                string sql = "EXEC GetTaskAllocations @ServerID=" + serverId.ToString();
                return this.CastDataSet<Telrino.Models.TaskAllocation>(base.ExecuteSQLAndReturnDataSet(sql, false));
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Adds each allocation with its own call, in list order. If one call throws, the
        /// allocations before it have already been written and the rest are not attempted.
        /// </summary>
        public void AddTaskAllocations(List<TaskAllocation> taskAllocations)
        {
            foreach (var alloc in taskAllocations)
            {
                AddTaskAllocation(alloc);
            }
        }

        /// <summary>
        /// Inserts one task allocation. TaskID, ServerID and Parameters go through
        /// NullableSqlParameter.Create, while type, tenant, status and scheduled time are bound
        /// directly.
        /// </summary>
        public void AddTaskAllocation(TaskAllocation taskAllocation)
        {
            var param = new List<SqlParameter>();
            param.Add(NullableSqlParameter.Create("@TaskID", taskAllocation.TaskID));
            param.Add(new SqlParameter("@TaskTypeID", taskAllocation.TaskTypeID));
            param.Add(new SqlParameter("@TenantID", taskAllocation.TenantID));
            param.Add(NullableSqlParameter.Create("@ServerID", taskAllocation.ServerID));
            param.Add(NullableSqlParameter.Create("@Parameters", taskAllocation.Parameters));
            param.Add(new SqlParameter("@Status", taskAllocation.Status));
            param.Add(new SqlParameter("@ScheduledTime", taskAllocation.ScheduledTime));

            this.ExecuteCmd("AddTaskAllocation", param, false);
        }
        
        /// <summary>
        /// Updates an allocation's server, status, parameters and process ID through
        /// SetTaskAllocation. The nullable values go through NullableSqlParameter.Create.
        /// </summary>
        public void UpdateTaskAllocation(int id, int? serverId, TaskStatus status, string Parameters, int? processID)
        {
            var param = new List<SqlParameter>();
            param.Add(new SqlParameter("@ID", id));
            param.Add(NullableSqlParameter.Create("@ServerID", serverId));
            param.Add(new SqlParameter("@Status", status));
            param.Add(NullableSqlParameter.Create("@Parameters", Parameters));
            param.Add(NullableSqlParameter.Create("@ProcessID", processID));

            this.ExecuteCmd("SetTaskAllocation", param, false);
        }

        #endregion


        #region Logging Writing and Reading Methods

        /// <summary>
        /// Reads the LogLevel setting, with "Error" as the default text, and parses it
        /// case-insensitively. For example, "error" gives LogLevel.Error. An empty or unparsable
        /// value also gives LogLevel.Error.
        /// </summary>
        public LogLevel GetLogLevel()
        {
            var logLevel = GetSetting(SettingType.LogLevel, LogLevel.Error.ToString());
            if (!string.IsNullOrEmpty(logLevel))
            {
                try
                {
                    // A parse failure is swallowed, not logged, so that reading the log level
                    // never throws at this step.
                    return (LogLevel)Enum.Parse(typeof(LogLevel), logLevel, true);
                }
                catch { }
            }

            return LogLevel.Error;
        }
        
        /// <summary>
        /// Writes one log record through AddLogEvent and returns the ExecuteCmd result. It fills in
        /// the user name from the process when none is given.
        /// </summary>
        public bool AddLogEvent(string description, string type, string content, LogLevel logLevel, 
                                string userName, string applicationName, string hostName = null, int transactionID = 0)
        {
            var param = new List<SqlParameter>();
            if (string.IsNullOrEmpty(userName))
            {
                // Set if we weren't given one
                userName = System.Environment.UserName;
            }

            param.Add(new SqlParameter("@ApplicationName", applicationName));
            // The timestamp is taken here as a DateTimeOffset, so the record carries this
            // machine's clock and offset.
            param.Add(new SqlParameter("@Time", DateTimeOffset.Now));        // Record what our time is here
            param.Add(NullableSqlParameter.Create("@Description", description));
            param.Add(NullableSqlParameter.Create("@Type", type));
            param.Add(NullableSqlParameter.Create("@Content", content));
            // The level is stored as its enum name, for example "Error".
            param.Add(NullableSqlParameter.Create("@Level", logLevel.ToString()));
            param.Add(NullableSqlParameter.Create("@TransactionID", transactionID));
            param.Add(NullableSqlParameter.Create("@UserName", userName));
            // The hostName argument is stored in the @UserIP column.
            param.Add(NullableSqlParameter.Create("@UserIP", hostName));
            // Bit of juggling to get success recorded correctly...
            if (logLevel == LogLevel.Error)
                param.Add(NullableSqlParameter.Create("@Success", false));
            else
                param.Add(new SqlParameter("@Success", DBNull.Value));

            return this.ExecuteCmd("AddLogEvent", param, false);
        }

        public int SetLogTransaction(int transactionID, string description, int parentID, DateTime start, DateTime stop, 
                                        string userName, string applicationName, string hostName)
        {
            var param = new List<SqlParameter>();

            // The ID goes out and comes back in this one parameter, so it is read from this object
            // after execution.
            var paramParentName = new SqlParameter("@TransactionID", transactionID);
            paramParentName.Direction = ParameterDirection.InputOutput;
            
            if (string.IsNullOrEmpty(userName))
            {
                // Set if we weren't given one
                userName = System.Environment.UserName;
            }

            param.Add(paramParentName);
            param.Add(NullableSqlParameter.Create("@Description", description));
            param.Add(NullableSqlParameter.Create("@ParentID", parentID));
            param.Add(new SqlParameter("@ApplicationName", applicationName));
            // Start and stop pass through NullableSqlParameter.Create with the extra false
            // argument, just as @Expires does in SetCacheData.
            param.Add(NullableSqlParameter.Create("@Start", start, false));
            param.Add(NullableSqlParameter.Create("@Stop", stop, false));
            param.Add(new SqlParameter("@UserName", userName));
            // UserName and UserIP are bound as plain parameters here, unlike in AddLogEvent.
            param.Add(new SqlParameter("@UserIP", hostName));

            if (this.ExecuteCmd("SetLogTransaction", param, false))
            {
                if (paramParentName.Value == DBNull.Value)
                    return 0;
                else
                    return (int)paramParentName.Value;
            }

            return 0;
        }

        #endregion
    }
}
