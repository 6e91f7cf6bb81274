/*
 * Wraps the designer's stored procedures for projects, permissions, pages, styles, scripts and
 * page objects as typed calls on the partial Database class. Each method packs its arguments into
 * SqlParameters and hands them to one of the inherited executors: ExecuteCmd,
 * ExecuteCmdAndReturnDataSet, ExecuteSQLAndReturnDataSet or ExecuteDeleteQuery. It then returns
 * one of three things: the result set, the executor's Boolean, or an id read back from an output
 * parameter after the command has run. The methods shown keep no state of their own, so they can
 * be called in any order, and where one id feeds another call (for example a style id from
 * AddStyle or GetStyleID passed to UpdatePage) the caller carries it. Every executor call here
 * passes false as its flag argument, and every DataSet call also passes SlidingExpiration.None.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    /// <summary>
    /// Data access for the designer. Most public methods catch any exception, log it through
    /// TelrinoLog and return a fallback value (0, false, null, "" or a fixed colour). A caller
    /// cannot tell "nothing found" from "call failed" by the result alone. Methods without a try
    /// block let exceptions reach the caller.
    /// </summary>
    public partial class Database : DatabaseCore
    {

        #region Deployment
		/// <summary>
		/// Reads one integer from the procedure's result set through DataRowReader.GetInt on the
		/// "PDEDatabaseID" column. There is no try block, so any database or read failure reaches
		/// the caller instead of becoming a fallback value.
		/// </summary>
		public Int32 GetPDEDatabaseID(Int32 nProjectID)
		{
			SqlParameter[] oSqlParameterArray = new SqlParameter[1];
			oSqlParameterArray[0] = new SqlParameter("@ProjectID", nProjectID);
			var dataSet = this.ExecuteCmdAndReturnDataSet("GetPDEDatabaseID", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
            var dataReader = new DataRowReader(dataSet);
			return dataReader.GetInt("PDEDatabaseID");
		}

        #endregion

        #region Project
        public Int32 GetListBoxObject(Int32 nProjectID, Int32 nDataViewID, String szField)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("GetListBoxObject");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                oCmd.Parameters.AddWithValue("@DataViewID", nDataViewID);
                oCmd.Parameters.AddWithValue("@Field", szField);
                // The output parameter has to be declared on the command before execution so that
                // its value can be read back from the same command object once ExecuteCmd returns.
                oCmd.Parameters.Add("@ObjectID", SqlDbType.Int).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@ObjectID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns the procedure's DataSet as is. Unlike most methods in this region it has no try
        /// block, so a failure reaches the caller instead of returning null.
        /// </summary>
        public DataSet GetListDetails(Int32 nObjectID)
        {
            SqlParameter[] oSqlParameterArray = new SqlParameter[1];
            oSqlParameterArray[0] = new SqlParameter("@ObjectID", nObjectID);
			return this.ExecuteCmdAndReturnDataSet("GetListDetails", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
        }

        public DataSet GetProjectDetails(Int32 nProjectID)
        {
            try
            {
                String szSQL = "EXEC GetProjectDetails @ProjectID=" + nProjectID.ToString();
                return this.ExecuteSQLAndReturnDataSet(szSQL, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return null;
        }

        /// <summary>
        /// szPwd must not be null, because calling ToString on it throws NullReferenceException.
        /// With no try block, that exception, like any database error, reaches the caller.
        /// Otherwise the method returns whatever ExecuteCmd reports.
        /// </summary>
        public Boolean LockProject(Int32 nProjectID, String szPwd, Boolean bLock)
        {
            SqlParameter[] oSqlParameterArray = new SqlParameter[3];
            oSqlParameterArray[0] = new SqlParameter("@ProjectID", nProjectID);
            oSqlParameterArray[1] = new SqlParameter("@Pwd", szPwd.ToString());
            // Casting the conditional to object selects the SqlParameter(string, object)
            // constructor, the overload that treats its argument as the parameter's value; the
            // procedure receives 1 for true and 0 for false.
            oSqlParameterArray[2] = new SqlParameter("@Lock", (object)(bLock ? 1 : 0));
            return this.ExecuteCmd("LockProject", oSqlParameterArray, false);
        }

        public Boolean UpdateProject(Int32 nProjectID, String szName, String szDescription,
            Boolean bAvailable, String szLastModifiedBy, string currentReportsFolder)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateProject");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                oCmd.Parameters.AddWithValue("@Name", szName);
                oCmd.Parameters.AddWithValue("@Description", szDescription);
                // The Boolean is sent as the int 1 or 0, so AddWithValue infers an Int parameter
                // rather than Bit.
                oCmd.Parameters.AddWithValue("@Available", (bAvailable ? 1 : 0));
                oCmd.Parameters.AddWithValue("@ReportsFolder", currentReportsFolder);
                oCmd.Parameters.AddWithValue("@LastModifiedBy", szLastModifiedBy);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            // Reached only when an exception was caught and logged; a false reported by ExecuteCmd
            // itself is returned earlier from inside the try.
            return false;
        }

        public Boolean UpdateUserGroup(String szUserGroupID, Boolean bCanUseVDPE)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateUserGroup");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@UserGroupID", szUserGroupID);
                oCmd.Parameters.AddWithValue("@CanUseVDPE", (bCanUseVDPE ? 1 : 0));
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        public String GetTabColor(Int32 nProjectID, Int32 nType)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("GetTabColor");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                oCmd.Parameters.AddWithValue("@Type", nType);
                oCmd.Parameters.Add("@TabColor", SqlDbType.NVarChar, 7).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
                return oCmd.Parameters["@TabColor"].Value.ToString();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return "#000000";
        }

        /// <summary>
        /// Clears a user group's permissions in a single call, whereas AddSecurityPermission writes
        /// one group-and-project entry per call. Returns false after logging if the call throws.
        /// </summary>
        public Boolean RemoveUserPermissions(String userGroupId)
        {
            try
            {
                SqlParameter[] oSqlParameterArray = new SqlParameter[1];
                oSqlParameterArray[0] = new SqlParameter("@UserGroupID", userGroupId);
                return this.ExecuteCmd("RemoveUserPermissions", oSqlParameterArray, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Same shape as RemoveUserPermissions but keyed by project id instead of user group id;
        /// false after a logged exception.
        /// </summary>
        public Boolean RemoveProjectPermissions(Int32 projectId)
        {
            try
            {
                SqlParameter[] oSqlParameterArray = new SqlParameter[1];
                oSqlParameterArray[0] = new SqlParameter("@ProjectID", projectId);
                return this.ExecuteCmd("RemoveProjectPermissions", oSqlParameterArray, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes one permission entry for a user group on a project. nPermissions is passed
        /// through unchanged as an integer, and bIsDefault becomes 1 or 0.
        /// </summary>
        public Boolean AddSecurityPermission(String szUserGroupID, Int32 nProjectID, Int32 nPermissions, Boolean bIsDefault)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("AddSecurityPermission");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@UserGroupID", szUserGroupID);
                oCmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                oCmd.Parameters.AddWithValue("@Permissions", nPermissions);
                oCmd.Parameters.AddWithValue("@IsDefault", (bIsDefault ? 1 : 0));
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        public DataSet GetUserGroupDetails(String szUserGroupID, Boolean bIsUser)
        {
            try
            {
                SqlParameter[] oSqlParameterArray = new SqlParameter[2];
                oSqlParameterArray[0] = new SqlParameter("@UserGroupID", szUserGroupID);
                // The object cast here has the same purpose as in LockProject: it binds 1 or 0
                // through the value-taking SqlParameter constructor.
                oSqlParameterArray[1] = new SqlParameter("@IsUser", (object)(bIsUser ? 1 : 0));
                return this.ExecuteCmdAndReturnDataSet("GetUserGroupDetails", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return null;
        }



        /// <summary>
        /// Lists project permissions keyed by user group id; the lookup keyed by project is
        /// GetUserGroupPermissions below. Returns null after logging on failure.
        /// </summary>
        public DataSet GetProjectPermissions(String szUserGroupID)
        {
            try
            {
                SqlParameter[] oSqlParameterArray = new SqlParameter[1];
                oSqlParameterArray[0] = new SqlParameter("@UserGroupID", szUserGroupID);
                return this.ExecuteCmdAndReturnDataSet("GetProjectPermissions", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return null;
        }

        public DataSet GetUserGroupPermissions(Int32 nProjectID)
        {
            try
            {
                String szSQL = "EXEC GetUserGroupPermissions @ProjectID=" + nProjectID.ToString();
                return this.ExecuteSQLAndReturnDataSet(szSQL, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return null;
        }
        #endregion

        #region Page
        public Int32 GetStyleID(Int32 nPageID)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("GetStyleID");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.Add("@StyleID", SqlDbType.Int).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@StyleID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Reads the page name through a 150-character NVarChar output. A NULL output becomes ""
        /// through DBNull.Value.ToString(), the same value returned after a logged exception.
        /// </summary>
        public String GetPageName(Int32 nPageID)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("GetPageName");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.Add("@PageName", SqlDbType.NVarChar, 150).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
                return oCmd.Parameters["@PageName"].Value.ToString();
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return "";
        }

        public Int32 GetPageDataSourceID(Int32 nPageID)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("GetPageDataSourceID");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.Add("@PageDataSourceID", SqlDbType.Int).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);

                // Testing for DBNull before converting means a NULL output falls through to the
                // final return 0 without throwing or writing to the log, unlike GetStyleID.
                if (oCmd.Parameters["@PageDataSourceID"].Value != DBNull.Value)
                    return Convert.ToInt32(oCmd.Parameters["@PageDataSourceID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        public DataSet GetStyleDetails(Int32 nStyleID)
        {
            try
            {
                String szSQL = "EXEC GetStyleDetails @StyleID=" + nStyleID.ToString();
                return this.ExecuteSQLAndReturnDataSet(szSQL, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return null;
        }

        /// <summary>
        /// Runs AddStyle and reads the StyleID column of the first row of the first table it
        /// returns. The direct cast to Int32 needs that column to hold a boxed int. A NULL, another
        /// numeric type, an empty table or a null DataSet all throw, and each of these is logged
        /// and yields 0.
        /// </summary>
        public Int32 AddStyle()
        {
            try
            {
                String szSQL = "EXEC AddStyle";
                DataSet oDS = this.ExecuteSQLAndReturnDataSet(szSQL, false);
                return (Int32)oDS.Tables[0].Rows[0]["StyleID"];
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        public Int32 AddWebXPage(Int32 nProjectID, Int32 nDataViewID, String szTitle, String szURL)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("AddPage");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ProjectID", nProjectID);
                oCmd.Parameters.AddWithValue("@DataViewID", nDataViewID);
                oCmd.Parameters.AddWithValue("@Name", szTitle);
                oCmd.Parameters.AddWithValue("@PageType", 28);
                oCmd.Parameters.AddWithValue("@URL", szURL);
                // Sending DBNull.Value explicitly keeps @DataSourceID in the call as SQL NULL. A
                // parameter whose value is a plain null reference is not sent by SqlClient at all.
                oCmd.Parameters.AddWithValue("@DataSourceID", DBNull.Value);
                oCmd.Parameters.Add("@PageID", SqlDbType.Int).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
        
                return Convert.ToInt32(oCmd.Parameters["@PageID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        public Int32 AddPageParam(Int32 nPageID, String szSubType, Int16 nElementIDType, String szName)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("AddPageParam");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.AddWithValue("@SubType", szSubType);
                oCmd.Parameters.AddWithValue("@ElementIDType", nElementIDType);
                oCmd.Parameters.AddWithValue("@Name", szName);
                oCmd.Parameters.Add("@ParamID", SqlDbType.Int).Direction = ParameterDirection.Output;
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@ParamID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }


        public Boolean UpdateStyle(Int32 nStyleID, Int32 nObjectType, String szFontFamily,
            Int32 szFontSize, String szFontWeight, String szFontStyle,
            String szForeColor, String szBackColor, String szTextAlign,
            String szBorderColor, String szBorderStyle, Int32 nBorderWidth)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateStyle");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@StyleID", nStyleID);
                oCmd.Parameters.AddWithValue("@ObjectType", nObjectType);
                oCmd.Parameters.AddWithValue("@FontFamily", szFontFamily);
                oCmd.Parameters.AddWithValue("@FontSize", szFontSize);
                oCmd.Parameters.AddWithValue("@FontWeight", szFontWeight);
                oCmd.Parameters.AddWithValue("@FontStyle", szFontStyle);
                oCmd.Parameters.AddWithValue("@ForeColor", szForeColor);
                oCmd.Parameters.AddWithValue("@BackColor", szBackColor);
                oCmd.Parameters.AddWithValue("@TextAlign", szTextAlign);
                oCmd.Parameters.AddWithValue("@BorderColor", szBorderColor);
                oCmd.Parameters.AddWithValue("@BorderStyle", szBorderStyle);
                oCmd.Parameters.AddWithValue("@BorderWidth", nBorderWidth);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }
        #endregion

        #region Scripts

        /// <summary>
        /// Project-level scripts: the page id slot of GetScripts is filled with 0 and the project
        /// id is supplied.
        /// </summary>
        public DataSet GetProjectScripts(int projectId, int scriptSetId)
        {
            return GetScripts(0, projectId, scriptSetId);
        }

        /// <summary>
        /// Page-level scripts: the project id slot of GetScripts is filled with 0 and the page id
        /// is supplied.
        /// </summary>
        public DataSet GetPageScripts(int pageId, int scriptSetId)
        {
            return GetScripts(pageId, 0, scriptSetId);
        }

        /// <summary>
        /// Shared body for both script lookups. Each id goes through NullableSqlParameter.Create,
        /// so that helper decides how the 0 placeholder reaches the GetScripts procedure. There is
        /// no try block, so failures reach the caller.
        /// </summary>
        private DataSet GetScripts(int pageId, int projectId, int scriptSetId)
        {
            SqlParameter[] parameters = new SqlParameter[3];
            parameters[0] = NullableSqlParameter.Create("@PageID", pageId);
            parameters[1] = NullableSqlParameter.Create("@ProjectID", projectId);
            parameters[2] = NullableSqlParameter.Create("@ScriptSetID", scriptSetId);
			return this.ExecuteCmdAndReturnDataSet("GetScripts", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Finds scripts referring to one object id. The id is wrapped with
        /// NullableSqlParameter.Create like the other script lookups, and there is no try block.
        /// </summary>
        public DataSet GetScriptsWithReferencesTo(Int32 objectId)
        {
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = NullableSqlParameter.Create("@ObjectID", objectId);
			return this.ExecuteCmdAndReturnDataSet("GetScriptsWithReferencesTo", parameters, false, MethodCache.SlidingExpiration.None);
        }

        public DataSet GetScriptedObjects(int pageId, int scriptSetId)
        {
            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@PageID", pageId);
            parameters[1] = NullableSqlParameter.Create("@ScriptSetID", scriptSetId);
			return this.ExecuteCmdAndReturnDataSet("GetScriptedObjects", parameters, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Lists a project's panels from the GetProjectPanels procedure. There is no try block, so
        /// failures propagate.
        /// </summary>
        public DataSet GetProjectPanels(int projectId)
        {
            SqlParameter[] oSqlParameterArray = new SqlParameter[1];
            oSqlParameterArray[0] = new SqlParameter("@ProjectID", projectId);
			return this.ExecuteCmdAndReturnDataSet("GetProjectPanels", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
        }
        
        /// <summary>
        /// Maps ExecuteDeleteQuery's integer result to a Boolean: any non-zero value, for example
        /// 1, gives true, and 0 gives false.
        /// </summary>
        public Boolean DeleteScript(Int32 scriptId)
        {
            return this.ExecuteDeleteQuery("DeleteScript", "@ScriptID", scriptId, false) != 0;
        }

        /// <summary>
        /// Returns the GetDeploymentPages result set for a project; exceptions propagate to the
        /// caller.
        /// </summary>
        public DataSet GetDeploymentPages(Int32 nProjectID)
        {
            SqlParameter[] oSqlParameterArray = new SqlParameter[1];
            oSqlParameterArray[0] = new SqlParameter("@ProjectID", nProjectID);
			return this.ExecuteCmdAndReturnDataSet("GetDeploymentPages", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Returns the GetGlobalScripts result set for a page id; exceptions propagate to the
        /// caller.
        /// </summary>
        public DataSet GetGlobalScripts(int pageID)
        {
            SqlParameter[] oSqlParameterArray = new SqlParameter[1];
            oSqlParameterArray[0] = new SqlParameter("@PageID", pageID);	
			return this.ExecuteCmdAndReturnDataSet("GetGlobalScripts", oSqlParameterArray, false, MethodCache.SlidingExpiration.None);
        }

        public Int32 UpdateScript(Int32 nScriptID, Int32 nPageID, Int32 nObjectID,
            Int32 nObjectType, Int32 nScriptEvent, Int16 nScriptType,
            String szScript, int scriptSetId)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateScript");
                oCmd.CommandType = CommandType.StoredProcedure;
                // AddWithValue returns the new SqlParameter, so its direction can be set in the
                // same statement. Without InputOutput, the procedure's value would not be copied
                // back into the parameter.
                oCmd.Parameters.AddWithValue("@ScriptID", nScriptID).Direction = ParameterDirection.InputOutput;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.Add(NullableSqlParameter.Create("@ObjectID", nObjectID));
                oCmd.Parameters.AddWithValue("@ObjectType", nObjectType);
                oCmd.Parameters.AddWithValue("@ScriptEvent", nScriptEvent);
                oCmd.Parameters.AddWithValue("@ScriptType", nScriptType);
                oCmd.Parameters.AddWithValue("@Script", szScript);
                oCmd.Parameters.Add(NullableSqlParameter.Create("@ScriptSetID", scriptSetId));
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@ScriptID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        public Int32 UpdateRule(Int32 nRuleID, Int32 nPageID, Int32 nObjectID,
            Int32 nObjectType, Int32 nRuleTypeID,
            String szParam1, String szParam2, String szParam3,
            String szParam4, String szParam5, String szParam6)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateRule");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@RuleID", nRuleID).Direction = ParameterDirection.InputOutput;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@ObjectType", nObjectType);
                oCmd.Parameters.AddWithValue("@RuleTypeID", nRuleTypeID);
                oCmd.Parameters.AddWithValue("@Param1", szParam1);
                oCmd.Parameters.AddWithValue("@Param2", szParam2);
                oCmd.Parameters.AddWithValue("@Param3", szParam3);
                oCmd.Parameters.AddWithValue("@Param4", szParam4);
                oCmd.Parameters.AddWithValue("@Param5", szParam5);
                oCmd.Parameters.AddWithValue("@Param6", szParam6);
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@RuleID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Sets a page's style id, background colour and background image. nStyleID is the kind of
        /// id that AddStyle and GetStyleID return.
        /// </summary>
        public Boolean UpdatePage(Int32 nPageID, Int32 nStyleID, String szBackColor, String szBackgroundImage)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdatePage");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.AddWithValue("@StyleID", nStyleID);
                oCmd.Parameters.AddWithValue("@BackColor", szBackColor);
                oCmd.Parameters.AddWithValue("@BackgroundImage", szBackgroundImage);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        public Int32 UpdateObject(Int32 nPageID, Int32 nObjectID, Int32 nObjectType,
            Int32 nTop, Int32 nLeft, Int32 nWidth, Int32 nHeight,
            Int32 nZIndex, Boolean bZIndexLock, String szPosition,
            String szClassName, Int32 nTableIndex, Int32 nRow, Int32 nCell)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateObject");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@ObjectType", nObjectType);
                oCmd.Parameters.AddWithValue("@NewObjectID", SqlDbType.Int).Direction = ParameterDirection.Output;
                oCmd.Parameters.AddWithValue("@Top", nTop);
                oCmd.Parameters.AddWithValue("@Left", nLeft);
                oCmd.Parameters.AddWithValue("@Width", nWidth);
                oCmd.Parameters.AddWithValue("@Height", nHeight);
                oCmd.Parameters.AddWithValue("@ZIndex", nZIndex);
                oCmd.Parameters.AddWithValue("@ZIndexLock", bZIndexLock);
                oCmd.Parameters.AddWithValue("@Position", szPosition);
                oCmd.Parameters.AddWithValue("@ClassName", szClassName);
                oCmd.Parameters.AddWithValue("@TableIndex", nTableIndex);
                oCmd.Parameters.AddWithValue("@Row", nRow);
                oCmd.Parameters.AddWithValue("@Cell", nCell);
                this.ExecuteCmd(oCmd, false);
                // If @NewObjectID comes back NULL, Convert.ToInt32 throws on DBNull and the catch
                // turns that into a logged exception and a result of 0.
                return Convert.ToInt32(oCmd.Parameters["@NewObjectID"].Value);
            }
            catch (Exception ex) 
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        public Int32 UpdateParam(Int32 nPageID, Int32 nObjectID, Int32 nObjectType,
                                String szField, Int16 nFieldType, Int32 nFieldSize,
                                Int16 nProviderType, Int16 nElementIDType, String szSubType,
                                String szName)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateParam");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@PageID", nPageID);
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@ObjectType", nObjectType);
                oCmd.Parameters.Add("@NewObjectID", SqlDbType.Int).Direction = ParameterDirection.Output;
                oCmd.Parameters.AddWithValue("@Field", szField);
                oCmd.Parameters.AddWithValue("@FieldType", nFieldType);
                oCmd.Parameters.AddWithValue("@FieldSize", nFieldSize);
                oCmd.Parameters.AddWithValue("@ProviderType", nProviderType);
                oCmd.Parameters.AddWithValue("@ElementIDType", nElementIDType);
                oCmd.Parameters.AddWithValue("@SubType", szSubType);
                oCmd.Parameters.AddWithValue("@Name", szName);
                this.ExecuteCmd(oCmd, false);
                return Convert.ToInt32(oCmd.Parameters["@NewObjectID"].Value);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return 0;
        }

        /// <summary>
        /// Writes font settings for one object, sending the size as an integer and its unit as a
        /// separate string.
        /// </summary>
        public Boolean UpdateFontProperties(Int32 nObjectID, String szFontFamily, Int32 nFontSize,
            String szFontUnit, String szFontWeight, String szFontStyle,
            String szForeColor, String szBackColor)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateFontProperties");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@FontFamily", szFontFamily);
                oCmd.Parameters.AddWithValue("@FontSize", nFontSize);
                oCmd.Parameters.AddWithValue("@FontUnit", szFontUnit);
                oCmd.Parameters.AddWithValue("@FontWeight", szFontWeight);
                oCmd.Parameters.AddWithValue("@FontStyle", szFontStyle);
                oCmd.Parameters.AddWithValue("@ForeColor", szForeColor);
                oCmd.Parameters.AddWithValue("@BackColor", szBackColor);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes data-binding and input properties of one control. nFieldType and nProviderType
        /// are Int16, while nFieldSize and nTabIndex are Int32, which sets each parameter's
        /// inferred SQL type.
        /// </summary>
        public Boolean UpdateControlProperties(Int32 nObjectID, String szField, String szRequestField,
            String szResponseField, Int16 nFieldType, Int32 nFieldSize,
            Int16 nProviderType, String szToolTip, Int32 nTabIndex)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateControlProperties");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@Field", szField);
                oCmd.Parameters.AddWithValue("@RequestField", szRequestField);
                oCmd.Parameters.AddWithValue("@ResponseField", szResponseField);
                oCmd.Parameters.AddWithValue("@FieldType", nFieldType);
                oCmd.Parameters.AddWithValue("@FieldSize", nFieldSize);
                oCmd.Parameters.AddWithValue("@ProviderType", nProviderType);
                oCmd.Parameters.AddWithValue("@ToolTip", szToolTip);
                oCmd.Parameters.AddWithValue("@TabIndex", nTabIndex);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        public Boolean UpdateBorderProperties(Int32 nObjectID, String szBorderColor, String szBorderStyle, Int16 nBorderWidth)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateBorderProperties");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@BorderColor", szBorderColor);
                oCmd.Parameters.AddWithValue("@BorderStyle", szBorderStyle);
                oCmd.Parameters.AddWithValue("@BorderWidth", nBorderWidth);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }



        public Boolean UpdateComponentProperties(Int32 nObjectID, Int32 nRelatedKey, String szComponentID, String szName)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateComponentProperties");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.Add(NullableSqlParameter.Create("@RelatedObjectID", nRelatedKey));
                oCmd.Parameters.AddWithValue("@ComponentID", szComponentID);
                oCmd.Parameters.AddWithValue("@Name", szName);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes label text together with its alignment and direction strings; false after a
        /// logged exception.
        /// </summary>
        public Boolean UpdateLabel(Int32 nObjectID, String szText, String szTextAlign, String szTextDirection)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateLabel");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@Text", szText);
                oCmd.Parameters.AddWithValue("@TextAlign", szTextAlign);
                oCmd.Parameters.AddWithValue("@TextDirection", szTextDirection);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Both embedded ids go through NullableSqlParameter.Create, so that helper decides what a
        /// 0 id becomes.
        /// </summary>
        public Boolean UpdateDataView(Int32 nObjectID, Int32 nEmbeddedDataViewID, Int32 nEmbeddedPageID)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateDataView");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.Add(NullableSqlParameter.Create("@EmbeddedDataViewID", nEmbeddedDataViewID));
                oCmd.Parameters.Add(NullableSqlParameter.Create("@EmbeddedPageID", nEmbeddedPageID));
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        public Boolean UpdateReport(Int32 nObjectID, String szReportName)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateReport");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@Name", szReportName);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }

        /// <summary>
        /// Writes button text and tab order for one object; false after a logged exception.
        /// </summary>
        public Boolean UpdateButton(Int32 nObjectID, String szText, Int32 nTabIndex)
        {
            try
            {
                SqlCommand oCmd = new SqlCommand("UpdateButton");
                oCmd.CommandType = CommandType.StoredProcedure;
                oCmd.Parameters.AddWithValue("@ObjectID", nObjectID);
                oCmd.Parameters.AddWithValue("@Text", szText);
                oCmd.Parameters.AddWithValue("@TabIndex", nTabIndex);
                return this.ExecuteCmd(oCmd, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            return false;
        }
        #endregion
    }
}
