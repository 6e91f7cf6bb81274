/*
 * Wraps stored procedures for data view filters, join criteria, data sources, project pages,
 * object property values and project groups as methods on the partial Database class. Each method
 * packs its arguments into SqlParameters named after the procedure's parameters. It then hands
 * them to one of the inherited helpers: ExecuteCmd, ExecuteCmdAndReturnDataSet,
 * ExecuteCmdAndReturnParameter, ExecuteAndReturnDataSet or ExecuteDeleteQuery. Methods that need a
 * server-created value build a SqlCommand themselves, add an output parameter, and read that
 * parameter by name after the call. Most methods catch any exception, log it through
 * TelrinoLog.WriteException and return a fallback of false, 0, null or an empty string, so callers
 * must treat those values as failure. SetDataViewTableFilter, GetProjectGroups and the
 * ExecuteDeleteQuery wrappers have no catch of their own.
 */
namespace Telrino.Data
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Telrino.Classes.Logger;

    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Sends the filters string for one data view to SetDataViewFilters. It returns
        /// ExecuteCmd's result, or false if building or running the command throws, after the
        /// exception is logged.
        /// </summary>
        public bool SetDataViewFilters(int PDEDataView, string filters)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("SetDataViewFilters");
                // CommandType.StoredProcedure makes the command text the name of the procedure to
                // run rather than SQL text; every SqlCommand built in this class relies on it.
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", PDEDataView);
                // Both branches add the same parameter name. The else branch passes DBNull
                // rather than a filters string, which clears the filters.
                if (filters != null)
                {
                    insertCommand.Parameters.AddWithValue("@DataViewFilters", filters);
                }
                else
                {
                    insertCommand.Parameters.AddWithValue("@DataViewFilters", DBNull.Value);
                }
                // The boolean from ExecuteCmd is passed straight back, so false can come from the
                // helper itself as well as from the catch below.
                return base.ExecuteCmd(insertCommand, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Removes one table-sync field row by sending DataViewTableSyncFieldsID to
        /// DeleteDataViewTableSyncFields. It returns ExecuteCmd's result, or false after logging an
        /// exception.
        /// </summary>
        public bool DeleteDataViewTableSyncFields(int PDEDataView, int DataViewTableSyncFieldsID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("DeleteDataViewTableSyncFields");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewTableSyncFieldsID", DataViewTableSyncFieldsID);
                return base.ExecuteCmd(insertCommand, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Calls DeleteDataViewTableJoinCriteria with the database, data view and criteria IDs and
        /// returns whatever DataSet the procedure produces, unlike the other delete methods here,
        /// which return a bool. On an exception it logs and returns null, so callers must check for
        /// null before reading tables.
        /// </summary>
        public DataSet DeleteDataViewTableJoinCriteria(int nPDEDatabase, int nPDEDataView, int DataViewTableJoinCriteriaID)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@DatabaseID", nPDEDatabase);
                parameters[1] = new SqlParameter("@DataViewID", nPDEDataView);
                parameters[2] = new SqlParameter("@DataViewTableJoinCriteriaID", DataViewTableJoinCriteriaID);
                return this.ExecuteCmdAndReturnDataSet("DeleteDataViewTableJoinCriteria", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        public int AddDataViewJoinCriteria(int nPDEDataView, int PDEDataViewTable, string FieldName, int FieldProviderType, int JoinPDEDataViewTable, string JoinFieldName, int JoinFieldProviderType)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("AddDataViewJoinCriteria");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                insertCommand.Parameters.AddWithValue("@DataViewTableID", PDEDataViewTable);
                insertCommand.Parameters.AddWithValue("@FieldName", FieldName);
                insertCommand.Parameters.AddWithValue("@FieldProviderType", FieldProviderType);
                insertCommand.Parameters.AddWithValue("@JoinDataViewTableID", JoinPDEDataViewTable);
                insertCommand.Parameters.AddWithValue("@JoinFieldName", JoinFieldName);
                insertCommand.Parameters.AddWithValue("@JoinFieldProviderType", JoinFieldProviderType);
                // The output parameter has to be added before execution so the procedure can fill
                // it; it is read back by name after ExecuteCmd returns.
                insertCommand.Parameters.Add("@DataViewJoinCriteriaID", SqlDbType.Int).Direction = ParameterDirection.Output;
                // The boolean from ExecuteCmd is not used here; the result depends only on whether
                // the output can be read as an int.
                base.ExecuteCmd(insertCommand, false);
                // If the procedure leaves the output as DBNull, this cast throws
                // InvalidCastException, which the catch logs and turns into a return of 0.
                return (int)insertCommand.Parameters["@DataViewJoinCriteriaID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return 0;
        }

        /// <summary>
        /// Joins two data views by passing both IDs to JoinDataViews.
        /// </summary>
        public bool JoinDataViews(int nPDEDataView, int nJoinPDEDataView)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("JoinDataViews");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nPDEDataView);
                insertCommand.Parameters.AddWithValue("@JoinDataViewID", nJoinPDEDataView);
                // ExecuteCmd's result is not used, so true only means no exception was thrown
                // while the command was built and run.
                base.ExecuteCmd(insertCommand, false);
                return true;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        public void SetDVTReadOnly(int DataViewID, int DataViewTableID, bool ReadOnly)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("SetDataViewTableReadOnly");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewTableID", DataViewTableID);
                insertCommand.Parameters.AddWithValue("@ReadOnly", ReadOnly);
                base.ExecuteCmd(insertCommand, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
        }

        public void SetDVTQueryMethod(int DataViewID, int DataViewTableID, bool UseAlternateQueryMethod)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("SetDataViewTableDBUsesOpenQuery");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewTableID", DataViewTableID);
                insertCommand.Parameters.AddWithValue("@DBUsesOpenQuery", UseAlternateQueryMethod);
                base.ExecuteCmd(insertCommand, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
        }

        public int AddDataViewTableJoinCriteria(int nPDEDataView, int PDEDataViewTable, string FieldName, int FieldProviderType, string JoinFieldName, int JoinFieldProviderType)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("AddDataViewTableJoinCriteria");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewTableID", PDEDataViewTable);
                insertCommand.Parameters.AddWithValue("@FieldName", FieldName);
                insertCommand.Parameters.AddWithValue("@FieldProviderType", FieldProviderType);
                insertCommand.Parameters.AddWithValue("@JoinFieldName", JoinFieldName);
                insertCommand.Parameters.AddWithValue("@JoinFieldProviderType", JoinFieldProviderType);
                insertCommand.Parameters.Add("@DataViewTableJoinCriteriaID", SqlDbType.Int).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                return (int)insertCommand.Parameters["@DataViewTableJoinCriteriaID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return 0;
        }

        public int CreateDataSourceDB(int nPDEDatabase, string szDatasourceName, int nDataSourceType, string szLinkedServerName, string szDatabaseInstance, string szDatabase, string szSchema, string szUID, string szPwd, bool dbUsesOpenQuery, bool bSyncDataSource)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("CreateDataSourceDB");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DatabaseID", nPDEDatabase);
                insertCommand.Parameters.AddWithValue("@DataSourceName", szDatasourceName);
                insertCommand.Parameters.AddWithValue("@DataSourceTypeID", nDataSourceType);
                insertCommand.Parameters.AddWithValue("@DBLinkedServerName", szLinkedServerName);
                insertCommand.Parameters.AddWithValue("@DBServerName", szDatabaseInstance);
                insertCommand.Parameters.AddWithValue("@DBName", szDatabase);
                insertCommand.Parameters.AddWithValue("@DBSchema", szSchema);
                insertCommand.Parameters.AddWithValue("@DBUID", szUID);
                insertCommand.Parameters.AddWithValue("@DBPWD", szPwd);
                insertCommand.Parameters.AddWithValue("@DBUsesOpenQuery", dbUsesOpenQuery);
                // @Synchronize is sent with the value bSyncDataSource carries.
                insertCommand.Parameters.AddWithValue("@Synchronize", bSyncDataSource);
                insertCommand.Parameters.Add("@DataSourceID", SqlDbType.Int).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                return (int)insertCommand.Parameters["@DataSourceID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return 0;
        }

        public int CreatePDEDatabase(string szDatabaseName)
        {
            // id starts at 0 and is overwritten only after the procedure has run and the cast of
            // @DatabaseID succeeds, so any exception leaves 0 as the result.
            int id = 0;
            try
            {
                SqlCommand insertCommand = new SqlCommand("CreateDatabase");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DatabaseName", szDatabaseName);
                insertCommand.Parameters.Add("@DatabaseID", SqlDbType.Int).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                id = (int)insertCommand.Parameters["@DatabaseID"].Value;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return id;
        }

        /// <summary>
        /// Inserts or updates one filter row on a data view table and returns its ID. There is no
        /// try/catch here, so any exception that ExecuteCmdAndReturnParameter lets through reaches
        /// the caller without being logged by this method.
        /// </summary>
        public int SetDataViewTableFilter(int filterID, int dataViewTableID, int condition, int providerType, int filterOperator, string filterFieldName, string filterFieldValue, bool applyJoinsOnly)
        {
            SqlParameter[] parameters = new SqlParameter[8];
            parameters[0] = new SqlParameter("@ID", filterID);
            parameters[1] = new SqlParameter("@DataViewTableID", dataViewTableID);
            parameters[2] = new SqlParameter("@Condition", condition);
            parameters[3] = new SqlParameter("@ProviderType", providerType);
            parameters[4] = new SqlParameter("@Operator", filterOperator);
            parameters[5] = new SqlParameter("@FilterFieldName", filterFieldName);
            // Only @FilterFieldValue is built through NullableSqlParameter.Create; the other seven
            // parameters use the SqlParameter constructor directly.
            parameters[6] = NullableSqlParameter.Create("@FilterFieldValue", filterFieldValue);
            parameters[7] = new SqlParameter("@ApplyJoinsOnly", applyJoinsOnly);

            // ExecuteCmdAndReturnParameter runs the procedure and hands back the SqlParameter
            // named @FilterID, whose Value is read below.
            SqlParameter outputParameter = ExecuteCmdAndReturnParameter("SetDataViewTableFilter", parameters, "@FilterID", false, MethodCache.SlidingExpiration.None);
            // When the procedure returns no ID, the caller's filterID is kept. For example,
            // filterID 12 with a DBNull output returns 12, while an output of 31 returns 31
            // whatever filterID was.
            if (outputParameter.Value == DBNull.Value)
                return filterID;
            else
                return (int)outputParameter.Value;
        }

        /// <summary>
        /// Returns the filters defined for one field of a data view table, or null after logging an
        /// exception.
        /// </summary>
        public DataSet GetDataViewTableFieldFilters(int dataViewTableId, string fieldName)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@FieldName", fieldName);
                parameters[1] = new SqlParameter("@DataViewTableId", dataViewTableId);

                return ExecuteCmdAndReturnDataSet("GetDataViewTableFieldFilters", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Deletes one filter by ID. ExecuteDeleteQuery's numeric result becomes a bool: any
        /// nonzero value gives true and 0 gives false. There is no catch here, so exceptions are
        /// not turned into false.
        /// </summary>
        public bool DeleteDataViewTableFilter(int filterId)
        {
            return this.ExecuteDeleteQuery("DeleteDataViewTableFilter", "@ID", filterId, false) != 0;
        }

        public DataSet GetDataViewTableFilters(int dataViewTableId)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@DataViewTableId", dataViewTableId);

                return ExecuteCmdAndReturnDataSet("GetDataViewTableFilters", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Fetches the rows of GetScanObjects for one data view, or null after a logged exception.
        /// </summary>
        public DataSet GetScanObjects(int nDataViewID)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@DataViewID", nDataViewID);

                return ExecuteCmdAndReturnDataSet("GetScanObjects", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Adds one identifier row to a page, made of a type, subtype, element ID type and a
        /// name/value pair. It returns ExecuteCmd's result, or false after a logged exception.
        /// </summary>
        public bool AddPageIdentifier(int pageId, int type, string subType, int elementIdType, string identifierName, string identifierValue)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[6];
                parameters[0] = new SqlParameter("@PageID", pageId);
                parameters[1] = new SqlParameter("@Type", type);
                parameters[2] = new SqlParameter("@SubType", subType);
                parameters[3] = new SqlParameter("@ElementIDType", elementIdType);
                parameters[4] = new SqlParameter("@Name", identifierName);
                parameters[5] = new SqlParameter("@Value", identifierValue);

                return ExecuteCmd("AddPageIdentifier", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Deletes the identifiers of a page through ExecuteDeleteQuery and returns true when its
        /// result is nonzero. Without a catch, exceptions reach the caller.
        /// </summary>
        public bool DeletePageIdentifiers(int pageId)
        {
            return this.ExecuteDeleteQuery("DeletePageIdentifiers", "@PageID", pageId, false) != 0;
        }

        /// <summary>
        /// Stores the field type and size of an object. It returns false when ExecuteCmd does or
        /// after a logged exception.
        /// </summary>
        public bool SetObjectFieldProperties(int objectId, int fieldType, int fieldSize)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@ObjectId", objectId);
                parameters[1] = new SqlParameter("@FieldType", fieldType);
                parameters[2] = new SqlParameter("@FieldSize", fieldSize);

                return ExecuteCmd("SetObjectFieldProperties", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// This overload takes a string of project IDs and a page type and calls GetProjectPages.
        /// The int overload below calls a different procedure, GetLayouts, for a single project.
        /// </summary>
        public DataSet GetProjectLayouts(string szXML, int pageType)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                // A null szXML is replaced with an empty string, so @ProjectIDs never carries a
                // null value.
                parameters[0] = new SqlParameter("@ProjectIDs", szXML ?? string.Empty);
                parameters[1] = new SqlParameter("@PageType", pageType);

                return ExecuteCmdAndReturnDataSet("GetProjectPages", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Returns the layouts of one project from GetLayouts, or null after a logged exception.
        /// </summary>
        public DataSet GetProjectLayouts(int projectID)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@ProjectID", projectID);

                return ExecuteCmdAndReturnDataSet("GetLayouts", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        public string GetProjectName(int nProjectID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetProjectName");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@ProjectID", nProjectID);
                insertCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 0xff).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                // A DBNull output becomes an empty string here, since DBNull.ToString returns
                // String.Empty. The same empty string is returned after an exception, so callers
                // cannot tell a missing name from a failure.
                return insertCommand.Parameters["@Name"].Value.ToString();
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return "";
        }

        /// <summary>
        /// Looks up a project by name and returns its ID and browser compatibility value through
        /// out parameters.
        /// </summary>
        public void GetProjectID(string szProjectName, out int ProjectID, out int BrowserCompatibility)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetProjectID");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@Name", szProjectName);
                insertCommand.Parameters.Add("@ProjectID", SqlDbType.Int).Direction = ParameterDirection.Output;
                insertCommand.Parameters.Add("@BrowserCompatibility", SqlDbType.Int).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                // Both outputs go through ToString and int.Parse. A DBNull output becomes an empty
                // string, which int.Parse rejects with a FormatException.
                ProjectID = int.Parse(insertCommand.Parameters["@ProjectID"].Value.ToString());
                BrowserCompatibility = int.Parse(insertCommand.Parameters["@BrowserCompatibility"].Value.ToString());
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
                // Out parameters must be assigned on every path, and an exception can occur before
                // either is set. The catch therefore sets both to 0, so an exception while parsing
                // BrowserCompatibility also resets a ProjectID that was already parsed.
                ProjectID = 0;
                BrowserCompatibility = 0;
            }
        }

        /// <summary>
        /// Reads a data view's name through an output sized to 150 characters. A DBNull output
        /// gives an empty string, which is also the fallback after an exception.
        /// </summary>
        public string GetDataViewName(int nDataViewID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetDataViewName");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nDataViewID);
                insertCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 150).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                return insertCommand.Parameters["@Name"].Value.ToString();
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return "";
        }

        /// <summary>
        /// Returns the data view that nDataViewID maps to, or nDataViewID itself when there is no
        /// mapping.
        /// </summary>
        public int GetDataViewMapping(int nDataViewID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetDataViewMapping");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nDataViewID);
                insertCommand.Parameters.Add("@MapDataViewID", SqlDbType.Int).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                int num = Convert.ToInt32(insertCommand.Parameters["@MapDataViewID"].Value);
                // An output of 0 maps the view to itself: for view 42 an output of 0 returns 42,
                // while an output of 17 returns 17. Only an exception returns 0, and that includes
                // Convert.ToInt32 rejecting a DBNull output.
                if (num == 0)
                {
                    num = nDataViewID;
                }
                return num;
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return 0;
        }

        /// <summary>
        /// Reads the data view's multi-select bit. Convert.ToBoolean throws on a DBNull output, so
        /// an unset value ends in the catch and reads as false, the same as a logged failure.
        /// </summary>
        public bool GetDataViewMultiSelect(int nDataViewID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetDataViewMultiSelect");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nDataViewID);
                insertCommand.Parameters.Add("@MultiSelect", SqlDbType.Bit).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                return Convert.ToBoolean(insertCommand.Parameters["@MultiSelect"].Value);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Reads the results page settings of a data view: page ID, order-by text, order and page
        /// name.
        /// </summary>
        public bool GetResultsInfo(int nDataViewID, out int pageID, out string orderBy, out short order, out string pageName)
        {
            // Out parameters must be assigned before any return, including the catch path and a
            // false ExecuteCmd result. Each one therefore starts at 0 or null and keeps that value
            // unless the procedure supplies one.
            pageID = 0;
            order = 0;
            orderBy = null;
            pageName = null;
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetResultsInfo");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@DataViewID", nDataViewID);
                insertCommand.Parameters.Add("@PageID", SqlDbType.Int).Direction = ParameterDirection.Output;
                insertCommand.Parameters.Add("@OrderBy", SqlDbType.NVarChar, 0xff).Direction = ParameterDirection.Output;
                insertCommand.Parameters.Add("@Order", SqlDbType.SmallInt).Direction = ParameterDirection.Output;
                insertCommand.Parameters.Add("@PageName", SqlDbType.NVarChar, 0xff).Direction = ParameterDirection.Output;
                // The outputs are read only when ExecuteCmd reports success; otherwise control
                // falls through to return false with the defaults set above.
                if (base.ExecuteCmd(insertCommand, false))
                {
                    // Each output is checked for DBNull on its own, so a partial result leaves the
                    // missing ones at their defaults. For example, a page ID of 5 with a DBNull
                    // @OrderBy gives pageID 5 and orderBy null.
                    if (insertCommand.Parameters["@PageID"].Value != DBNull.Value)
                    {
                        pageID = (int)insertCommand.Parameters["@PageID"].Value;
                    }
                    if (insertCommand.Parameters["@Order"].Value != DBNull.Value)
                    {
                        // The cast to short matches the SmallInt type declared for @Order.
                        order = (short)insertCommand.Parameters["@Order"].Value;
                    }
                    if (insertCommand.Parameters["@OrderBy"].Value != DBNull.Value)
                    {
                        orderBy = insertCommand.Parameters["@OrderBy"].Value.ToString();
                    }
                    if (insertCommand.Parameters["@PageName"].Value != DBNull.Value)
                    {
                        pageName = insertCommand.Parameters["@PageName"].Value.ToString();
                    }
                    // True means the command ran, not that any output was filled; all four can
                    // still hold their defaults.
                    return true;
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Reads a project description through an output sized to 0x400, that is 1024 characters. A
        /// DBNull output and an exception both give an empty string.
        /// </summary>
        public string GetProjectDescription(int nProjectID)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("GetProjectDescription");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@ProjectID", nProjectID);
                insertCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 0x400).Direction = ParameterDirection.Output;
                base.ExecuteCmd(insertCommand, false);
                return insertCommand.Parameters["@Description"].Value.ToString();
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return "";
        }

        /// <summary>
        /// Fetches the value of one named property of an object. It calls the same GetPropertyValue
        /// procedure as GetPropertyValues below; this variant sends the name together with an empty
        /// language.
        /// </summary>
        public DataSet GetPropertyValue(int objectId, string propertyName)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@ObjectId", objectId);
                parameters[1] = new SqlParameter("@PropertyName", propertyName);
                // The empty language goes through NullableSqlParameter.Create rather than a plain
                // SqlParameter.
                parameters[2] = NullableSqlParameter.Create("@Language", string.Empty);

                return ExecuteCmdAndReturnDataSet("GetPropertyValue", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        public DataSet GetPropertyValues(int objectId, string language)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@ObjectId", objectId);
                parameters[1] = new SqlParameter("@PropertyName", DBNull.Value);
                parameters[2] = NullableSqlParameter.Create("@Language", language);

                return ExecuteCmdAndReturnDataSet("GetPropertyValue", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Writes a property value for an object together with an existing property value ID.
        /// SetPropertyValueWithoutPropertyValueID below takes the same arguments without the ID and
        /// calls a separate procedure.
        /// </summary>
        public bool SetPropertyValue(int propertyValueId, int objectId, string propertyName, string propertyValue, string identifier)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[5];
                parameters[0] = new SqlParameter("@PropertyValueID", propertyValueId);
                parameters[1] = new SqlParameter("@ObjectId", objectId);
                parameters[2] = new SqlParameter("@PropertyName", propertyName);
                parameters[3] = new SqlParameter("@PropertyValue", propertyValue);
                parameters[4] = new SqlParameter("@Identifier", identifier);

                return ExecuteCmd("SetPropertyValue", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Returns ExecuteCmd's result, or false after a logged exception, like SetPropertyValue.
        /// </summary>
        public bool SetPropertyValueWithoutPropertyValueID(int objectId, string propertyName, string propertyValue, string identifier)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[4];
                parameters[0] = new SqlParameter("@ObjectId", objectId);
                parameters[1] = new SqlParameter("@PropertyName", propertyName);
                parameters[2] = new SqlParameter("@PropertyValue", propertyValue);
                parameters[3] = new SqlParameter("@Identifier", identifier);

                return ExecuteCmd("SetPropertyValueWithoutPropertyValueID", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Deletes one property value row by ID and returns true when ExecuteDeleteQuery returns
        /// nonzero. Exceptions are not caught here.
        /// </summary>
        public bool DeletePropertyValue(int propertyValueId)
        {
            return this.ExecuteDeleteQuery("DeletePropertyValue", "@PropertyValueID", propertyValueId, false) != 0;
        }

        public int AddProjectGroup(string groupName)
        {
            try
            {
                SqlCommand insertCommand = new SqlCommand("AddProjectGroup");
                insertCommand.CommandType = CommandType.StoredProcedure;
                insertCommand.Parameters.AddWithValue("@GroupName", groupName);
                insertCommand.Parameters.Add("@GroupID", SqlDbType.Int).Direction = ParameterDirection.Output;
                // The output is read only when ExecuteCmd returns true. A false result, a DBNull
                // output that Convert.ToInt32 rejects, or any other exception all give 0.
                if (base.ExecuteCmd(insertCommand, false))
                {
                    return Convert.ToInt32(insertCommand.Parameters["@GroupID"].Value);
                }
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return 0;
        }

        /// <summary>
        /// Deletes an object by ID through ExecuteDeleteQuery. A nonzero result means true, and
        /// exceptions reach the caller.
        /// </summary>
        public bool DeleteObject(int objectId)
        {
            return this.ExecuteDeleteQuery("DeleteObject", "@ObjectID", objectId, false) != 0;
        }

        /// <summary>
        /// Removes a group's project groupings, keyed only on the group ID; AddProjectGrouping
        /// below adds one project to a group with its tab order.
        /// </summary>
        public bool RemoveProjectGroupings(int groupId)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@GroupID", groupId);

                return ExecuteCmd("RemoveProjectGroupings", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Adds one project to a group at the given tab order. It returns false when ExecuteCmd
        /// does or after a logged exception.
        /// </summary>
        public bool AddProjectGrouping(int groupId, int projectId, int tabOrder)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[3];
                parameters[0] = new SqlParameter("@GroupID", groupId);
                parameters[1] = new SqlParameter("@ProjectID", projectId);
                parameters[2] = new SqlParameter("@TabOrder", tabOrder);

                return ExecuteCmd("AddProjectGrouping", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }

            return false;
        }

        /// <summary>
        /// Renames a project group. It returns false when ExecuteCmd does or after a logged
        /// exception.
        /// </summary>
        public bool UpdateProjectGroup(int groupId, string groupName)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@GroupId", groupId);
                parameters[1] = new SqlParameter("@GroupName", groupName);

                return ExecuteCmd("UpdateProjectGroup", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }

            return false;
        }

        /// <summary>
        /// Builds one comma-separated list from the user name and the given groups and passes it to
        /// GetGroups. Unlike most methods here, it has no catch, so exceptions reach the caller.
        /// </summary>
        public DataSet GetProjectGroups(string userName, System.Collections.Specialized.StringCollection groups)
        {
            string userGroupList = string.Empty;

            // Groups are added only when a user name is present; with a null or empty userName the
            // list stays empty even if groups has entries.
            if (!string.IsNullOrEmpty(userName))
            {
                userGroupList = userName;

                if (groups != null)
                {
                    for (int i = 0; i < groups.Count; i++)
                    {
                        // Names are joined with ", " after the user name, in collection order:
                        // userName "user1" with groups "Admins" and "Editors" gives "user1,
                        // Admins, Editors". A null or empty groups collection leaves just the user
                        // name.
                        userGroupList += ", " + groups[i];
                    }
                }
            }

            // The list, which may be empty, is wrapped by NullableSqlParameter.Create and sent
            // through the single-parameter ExecuteAndReturnDataSet helper.
            SqlParameter parameter = NullableSqlParameter.Create("@UserGroupList", userGroupList);
            return ExecuteAndReturnDataSet("GetGroups", parameter, false, MethodCache.SlidingExpiration.None);
        }

        /// <summary>
        /// Sends the copied and pasted object IDs to CopyObjectProperties. It returns false when
        /// ExecuteCmd does or after a logged exception.
        /// </summary>
        public bool CopyObjectProperties(int copiedObjectId, int pastedObjectId)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@CopiedObjectID", copiedObjectId);
                parameters[1] = new SqlParameter("@PastedObjectID", pastedObjectId);

                return ExecuteCmd("CopyObjectProperties", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Returns a group's groupings for a language from GetGroupings, or null after a logged
        /// exception.
        /// </summary>
        public DataSet GetProjectGroupings(int groupId, string language)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@GroupId", groupId);
                parameters[1] = new SqlParameter("@Language", language);

                return ExecuteCmdAndReturnDataSet("GetGroupings", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return null;
        }

        /// <summary>
        /// Returns the details of one group from GetGroup, or null after a logged exception.
        /// </summary>
        public DataSet GetProjectGroupDetails(int groupId)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[1];
                parameters[0] = new SqlParameter("@GroupId", groupId);
                
                return ExecuteCmdAndReturnDataSet("GetGroup", parameters, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }

            return null;
        }

        /// <summary>
        /// Sets a project's static-results flag. It returns false when ExecuteCmd does or after a
        /// logged exception.
        /// </summary>
        public bool SetStaticResults(int projectId, bool staticResults)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@ProjectId", projectId);
                parameters[1] = new SqlParameter("@StaticResults", staticResults);

                return ExecuteCmd("SetStaticResults", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }

        /// <summary>
        /// Sets a project's pop-on-one flag, built and handled the same way as SetStaticResults.
        /// </summary>
        public bool SetPopOnOne(int projectId, bool popOnOne)
        {
            try
            {
                SqlParameter[] parameters = new SqlParameter[2];
                parameters[0] = new SqlParameter("@ProjectId", projectId);
                parameters[1] = new SqlParameter("@PopOnOne", popOnOne);

                return ExecuteCmd("SetPopOnOne", parameters, false);
            }
            catch (Exception exception)
            {
                TelrinoLog.WriteException(exception);
            }
            return false;
        }
    }
}
