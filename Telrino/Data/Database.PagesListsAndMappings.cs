/*
 * Wraps stored procedures for pages, lists, report parameters, notes, XML and list mappings, data
 * views and projects. Each method builds a SqlParameter array and passes it with the procedure
 * name to one of four inherited helpers: ExecuteCmdAndReturnDataSet for reads, ExecuteCmd for
 * writes, ExecuteDeleteQuery for deletes, and ExecuteCmdAndReturnParameter for AddPage. Most
 * methods catch any exception, write it to TelrinoLog and return null, false or 0. The eight
 * Delete methods, GetProjects and GetProjectPDEDatabaseIDs have no catch, so their exceptions
 * reach the caller. None of these methods calls another one here, so callers can invoke them in
 * any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Call GetRelatedComponents Stored Procedure
        /// </summary>
        /// <param name="objectId">Pass objectid attribute value of the related object</param>
        /// <returns>DataSet</returns>
        public DataSet GetRelatedComponents(Int32 objectId)
        {
            // Starts as null and is only replaced when the helper call returns, so a thrown
            // exception leaves the method returning null; callers must check for null before
            // reading tables from the result.
            DataSet ds = null;

            try
            {
                // The object id goes in as a plain SqlParameter. The procedure name and the
                // @ObjectId spelling must match the stored procedure exactly, because the helper
                // receives them as strings.
                ds = ExecuteCmdAndReturnDataSet("GetRelatedComponents",
                new SqlParameter[] { new SqlParameter("@ObjectId", objectId) }, false);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here rather than rethrown, so the caller
                // sees the same null it would see from any other failure.
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Call GetRelatedRequestObjects Stored Procedure
        /// </summary>
        /// <param name="objectId">Pass objectid attribute value of the related object</param>
        /// <returns>DataSet</returns>
        public DataSet GetRelatedRequestObjects(Int32 objectId)
        {
            DataSet ds = null;

            try
            {
                // Same shape as GetRelatedComponents: only the procedure name differs, and the
                // @ObjectId parameter keeps that exact spelling.
                ds = ExecuteCmdAndReturnDataSet("GetRelatedRequestObjects",
                new SqlParameter[] { new SqlParameter("@ObjectId", objectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Delete XmlMapping records supplying the objectid
        /// </summary>
        /// <param name="objectId">Supply the objectId to use to delete all the associated xml mappings</param>
        /// <returns>True if records were affected, else False</returns>        
        public bool DeleteXmlMappings(Int32 objectId)
        {
            // No try/catch here, so an exception from ExecuteDeleteQuery reaches the caller,
            // unlike the read and write methods. A result of 0 becomes false and any other value,
            // negative included, becomes true.
            return ExecuteDeleteQuery("DeleteXmlMappings", "@ObjectID", objectId, false) != 0;
        }

        /// <summary>
        /// Delete XmlMapping record supplying the mapping id
        /// </summary>
        /// <param name="mappingId">Supply the mapping Id to use to delete the associated xml mapping</param>
        /// <returns>True if records were affected, else False</returns>
        public bool DeleteXmlMapping(Int32 mappingId)
        {
            // Targets one mapping through @XmlMappingID, whereas DeleteXmlMappings passes
            // @ObjectID to remove every mapping of an object. Exceptions propagate, as in the
            // other delete methods.
            return ExecuteDeleteQuery("DeleteXmlMapping", "@XmlMappingID", mappingId, false) != 0;
        }
        /// <summary>
        /// Delete a note by supplying a NoteId
        /// </summary>
        /// <param name="noteId">noteid of the note to be deleted</param>
        /// <returns>true/false</returns>
        public bool DeleteNote(Int32 noteId)
        {
            // Same pattern as the other deletes: the numeric result is compared with 0, and
            // nothing catches an exception.
            return ExecuteDeleteQuery("DeleteNote", "@NoteID", noteId, false) != 0;
        }

        /// <summary>
        /// Set a note assigned to an ObjectID and RelateObjectID
        /// </summary>
        /// <param name="noteId">ID of the note being updated</param>
        /// <param name="objectId">ID of the object on which the "Note" has been applied</param>
        /// <param name="relatedObjectId">ID of the related object that is referencing the "Note"</param>
        /// <returns>Returns True if the parameter was added successfully otherwise False</returns>        
        public bool SetNotes(Int32 noteId, Int32 objectId, Int32 relatedObjectId)
        {
            try
            {
                // The bool from ExecuteCmd is returned unchanged. All three ids are plain
                // SqlParameters, so none of them goes through NullableSqlParameter.Create.
                return ExecuteCmd("SetNotes", new SqlParameter[] { new SqlParameter("@NoteID", noteId),
                    new SqlParameter("@ObjectID", objectId),
                new SqlParameter("@RelatedObjectID", relatedObjectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            // Reached only after an exception has been logged, so from the caller's side a thrown
            // error and a false from ExecuteCmd look the same.
            return false;
        }

        /// <summary>
        /// Call GetReportParams Stored Procedure
        /// </summary>
        /// <param name="reportId">Pass ReportId to load the respective report parameters</param>
        /// <param name="controlName">Pass ControlName to load the respective report parameters</param>
        /// <param name="projectId">Pass the ID of the project being edited in the designer to load the matching data view mappings</param>
        /// <returns>DataSet objects containing report parameters</returns>        
        public DataSet GetReportParams(Int32 reportId, string controlName, Int32 projectId)
        {
            DataSet ds = null;

            try
            {
                // @ReportId is a plain parameter, while @ControlName and @ProjectID are built with
                // NullableSqlParameter.Create. A null controlName or a projectId of 0 is therefore
                // handed to that helper rather than put into a SqlParameter directly.
                ds = ExecuteCmdAndReturnDataSet("GetReportParams",
                new SqlParameter[] {
                new SqlParameter("@ReportId", reportId),
                NullableSqlParameter.Create("@ControlName", controlName),
                NullableSqlParameter.Create("@ProjectID", projectId) }, 
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Calls GetDataViews Stored Procedure
        /// </summary>
        /// <param name="projectId">Pass ProjectID to load the respective dataviews</param>
        /// <returns>Dataset contaning dataviews belonging to the project</returns>
        public DataSet GetDataViews(Int32 projectId)
        {
            DataSet ds = null;

            try
            {
                // The project id goes through NullableSqlParameter.Create, like the other project,
                // page and data view filters in this class that pass a single id.
                ds = ExecuteCmdAndReturnDataSet("GetDataViews",
                new SqlParameter[] { NullableSqlParameter.Create("@ProjectID", projectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Calls GetPageIdentifiers Stored Procedure
        /// </summary>
        /// <param name="pageId">Pass PageId to load the respective page identifiers</param>
        /// <returns>Dataset containing page filters</returns>
        public DataSet GetPageIdentifiers(Int32 pageId)
        {
            DataSet ds = null;

            try
            {
                // Same single-parameter read pattern, with @PageID built through
                // NullableSqlParameter.Create.
                ds = ExecuteCmdAndReturnDataSet("GetPageIdentifiers",
                new SqlParameter[] { NullableSqlParameter.Create("@PageID", pageId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Calls GetPages Stored Procedure
        /// </summary>
        /// <param name="dataViewId">Pass DataViewID to load the respective pages</param>
        /// <returns>Dataset containing pages belonging to the dataview</returns>
        public DataSet GetPages(Int32 dataViewId)
        {
            DataSet ds = null;

            try
            {
                // Same single-parameter read pattern, with @DataViewID built through
                // NullableSqlParameter.Create.
                ds = ExecuteCmdAndReturnDataSet("GetPages",
                new SqlParameter[] { NullableSqlParameter.Create("@DataViewID", dataViewId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Calls SetReportParam Stored Procedure
        /// </summary>
        /// <param name="paramId">Pass paramId to save/edit the respective report parameters</param>        
        /// <param name="fieldName">Pass fieldname to save/edit the respective report parameters</param>
        /// <param name="fieldType">Pass fieldtype to save/edit the respective report parameters</param>
        /// <param name="fieldValue">Pass fieldvalue to save/edit the respective report parameters</param>
        /// <param name="reportId">Pass reportid to save/edit the respective report parameters</param>
        /// <returns>boolean</returns>
        public bool SetReportParam(Int32 paramId, string fieldName, Int32 fieldType, string fieldValue, 
            Int32 reportId)
        {
            try
            {
                // Only @FieldValue goes through NullableSqlParameter.Create; @ParamID, @FieldName,
                // @FieldType and @ReportID are plain parameters that take the argument values as
                // given.
                return ExecuteCmd("SetReportParam",
                new SqlParameter[] {
                new SqlParameter("@ParamID", paramId),
                new SqlParameter("@FieldName", fieldName),
                new SqlParameter("@FieldType", fieldType),
                NullableSqlParameter.Create("@FieldValue", fieldValue),                
                new SqlParameter("@ReportID", reportId) },
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Calls AddPageFilter Stored Procedure
        /// </summary>
        /// <param name="dataViewId">Pass DataViewId</param>
        /// <param name="pageId">Pass PageId</param>
        /// <param name="paramName">Pass Parameter name of the page being assigned the filter</param>        
        /// <param name="pdeField">Pass PDE Control name</param>
        /// <param name="providerType">Pass 1 for PDE filters, else pass 0</param>
        /// <returns>boolean</returns>
        public bool AddPageFilter(Int32 dataViewId, Int32 pageId, string paramName, string pdeField, Int32 providerType)
        {
            try
            {
                // @PageID is the only parameter built with NullableSqlParameter.Create. paramName
                // is sent as @PageParam and pdeField as @PDEField, so the C# names and the
                // procedure names differ.
                return ExecuteCmd("AddPageFilter",
                new SqlParameter[] {
                new SqlParameter("@DataViewID", dataViewId),
                NullableSqlParameter.Create("@PageID", pageId),
                new SqlParameter("@PageParam", paramName),
                new SqlParameter("@PDEField", pdeField),
                new SqlParameter("@ProviderType", providerType) },
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Call RemovePageFilter Stored Procedure
        /// </summary>
        /// <param name="filterId">Pass FilterId</param>
        /// <returns>boolean</returns>
        public bool RemovePageFilter(Int32 filterId)
        {
            try
            {
                // The filter id goes through NullableSqlParameter.Create, and the ExecuteCmd
                // result is returned unchanged.
                return ExecuteCmd("RemovePageFilter",
                new SqlParameter[] { NullableSqlParameter.Create("@FilterID", filterId) },
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Call RemovePageParam Stored Procedure
        /// </summary>
        /// <param name="paramId">Pass ParamID</param>
        /// <returns>boolean</returns>
        public bool RemovePageParam(Int32 paramId)
        {
            try
            {
                // Same shape as RemovePageFilter, with @ParamID instead of @FilterID.
                return ExecuteCmd("RemovePageParam",
                new SqlParameter[] { NullableSqlParameter.Create("@ParamID", paramId) },
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Call GetPageDataSources Stored Procedure
        /// </summary>
        /// <param name="projectId">Pass ProjectID</param>
        /// <returns>DataSet object containing page datasources for navigation export</returns>
        public DataSet GetPageDataSources(Int32 projectId)
        {
            DataSet ds = null;
            
            try
            {
                // A thrown exception is logged and leaves ds null, which is then returned.
                ds = ExecuteCmdAndReturnDataSet("GetPageDataSources",
                new SqlParameter[] { NullableSqlParameter.Create("@ProjectID", projectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Call GetListDataSources Stored Procedure
        /// </summary>
        /// <param name="projectId">Pass ProjectID</param>
        /// <returns>DataSet object containing page datasources for navigation export</returns>
        public DataSet GetListDataSources(Int32 projectId)
        {
            DataSet ds = null;

            try
            {
                // Identical to GetPageDataSources except for the procedure name.
                ds = ExecuteCmdAndReturnDataSet("GetListDataSources",
                new SqlParameter[] { NullableSqlParameter.Create("@ProjectID", projectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// call GetDataView Stored Procedure
        /// </summary>
        /// <param name="databaseId">Pass DatabaseID</param>
        /// <returns>DataSet object containing dataviews of a database</returns>
        public DataSet GetDataView(Int32 databaseId)
        {
            DataSet ds = null;

            try
            {
                // The database id goes through NullableSqlParameter.Create. Note the singular
                // procedure name: GetDataViews is the one that takes a project id.
                ds = ExecuteCmdAndReturnDataSet("GetDataView",
                new SqlParameter[] { NullableSqlParameter.Create("@DatabaseID", databaseId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// call GetDataViewFilters Stored Procedure
        /// </summary>
        /// <param name="dataViewId">Pass DataViewId</param>
        /// <returns>DataSet object containing filters of a dataview</returns>
        public DataSet GetDataViewFilters(Int32 dataViewId)
        {
            DataSet ds = null;

            try
            {
                // Same single-parameter read pattern, with @DataViewID.
                ds = ExecuteCmdAndReturnDataSet("GetDataViewFilters",
                new SqlParameter[] { NullableSqlParameter.Create("@DataViewID", dataViewId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return ds;
        }

        /// <summary>
        /// Update the sequence/order of an item in the project navigator
        /// </summary>
        /// <param name="objectId">Object id of the item to be updated</param>
        /// <param name="orderBy">New order position</param>
        /// <returns>True if update was successful, else False</returns>
        public bool UpdateOrderBy(Int32 objectId, Int32 orderBy)
        {
            try
            {
                // orderBy is passed as given with no range check here, so any validation or
                // renumbering of siblings is left to the stored procedure.
                return ExecuteCmd("UpdateOrderBy",
                new SqlParameter[] {
                new SqlParameter("@ObjectID", objectId),
                new SqlParameter("@OrderBy", orderBy) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Update the resulting order for a Data Property
        /// </summary>
        /// <param name="objectId">Object ID of the item to be updated</param>
        /// <param name="resultsOrder">New resulting column position</param>
        /// <returns>True if update was successful, else False</returns>
        public bool UpdateResultOrder(Int32 objectId, Int32 resultsOrder, string text)
        {
            try
            {
                // The third argument, text, is sent as @Text. The existing summary does not
                // describe it, but the procedure receives it alongside the new result order.
                return ExecuteCmd("UpdateResultOrder",
                new SqlParameter[] {
                new SqlParameter("@ObjectID", objectId),
                new SqlParameter("@ResultOrder", resultsOrder),
                new SqlParameter("@Text", text) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public int AddPage(int projectId, int dataViewId, string newName, int dataSourceID, int pageType)
        {
            try
            {
                // @ProjectID, @DataViewID and @DataSourceID go through
                // NullableSqlParameter.Create; @Name and @PageType are plain parameters. "@PageID"
                // names the parameter whose value ExecuteCmdAndReturnParameter hands back.
                var param = ExecuteCmdAndReturnParameter("AddPage",
                new SqlParameter[] {                    
                    NullableSqlParameter.Create("@ProjectID", projectId),
                    NullableSqlParameter.Create("@DataViewID", dataViewId),
                    new SqlParameter("@Name", newName),
                    NullableSqlParameter.Create("@DataSourceID", dataSourceID),
                    new SqlParameter("@PageType", pageType),
                },
                "@PageID",
                false);

                // A null parameter gives 0. The value is unboxed straight to int, so if it holds
                // DBNull or a boxed type other than int, the cast throws InvalidCastException, the
                // catch below logs it and the method returns 0.
                return param != null ? (int)(param.Value) : 0;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            // Reached only after an exception has been logged, so 0 covers a failed call, a
            // missing output value and an output value that could not be cast.
            return 0;
        }        

        /// <summary>
        /// Returns the helper's result directly from inside the try, so null comes back only when
        /// an exception was logged. The same holds for whatever null the helper itself might
        /// return.
        /// </summary>
        public DataSet GetDataProperties(int objectId)
        {
            try
            {
                return ExecuteCmdAndReturnDataSet("GetDataProperties",
                new SqlParameter[] { new SqlParameter("@ObjectID", objectId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// The caller supplies only the object and report ids. The object subtype and the action
        /// are fixed to the PonReport and DisplayReport enum members, converted to int with
        /// Convert.ToInt32.
        /// </summary>
        public bool UpdateReportProperties(int objectId, int reportId)
        {
            try
            {
                // Only @ReportID goes through NullableSqlParameter.Create; @ObjectID and the two
                // enum-derived values are plain parameters.
                return ExecuteCmd("UpdateReportProperties",
                new SqlParameter[] {
                new SqlParameter("@ObjectID", objectId),
                new SqlParameter("@ObjectSubType", Convert.ToInt32(ServiceReferencePierServe.TelrinoObjectSubTypesEnum.PonReport)),
                new SqlParameter("@Action", Convert.ToInt32(ServiceReferencePierServe.TelrinoObjectActionsEnum.DisplayReport)),
                NullableSqlParameter.Create("@ReportID", reportId) },
                false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Both string arguments go through NullableSqlParameter.Create, so a null header or help
        /// file is handed to that helper rather than set directly as a parameter value.
        /// </summary>
        public bool SetPageDetails(int pageId, string customHeaderTags, string helpFile)
        {
            try
            {
                return ExecuteCmd("SetPageDetails",
                    new SqlParameter[] {
                    new SqlParameter("@PageID", pageId),
                    NullableSqlParameter.Create("@CustomHeaderTags", customHeaderTags),
                    NullableSqlParameter.Create("@HelpFile", helpFile) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }        

        /// <summary>
        /// All three values are plain parameters, so a 0 page type or id is sent as 0 rather than
        /// being routed through NullableSqlParameter.Create.
        /// </summary>
        public bool SetPageType(int dataViewId, int pageId, int pageType)
        {
            try
            {
                return ExecuteCmd("SetPageType",
                    new SqlParameter[] {
                    new SqlParameter("@DataViewID", dataViewId),
                    new SqlParameter("@PageID", pageId),
                    new SqlParameter("@PageType", pageType) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same direct-return read pattern as GetDataProperties: null comes back only after a
        /// logged exception.
        /// </summary>
        public DataSet GetHazmatFields(int dataViewId)
        {
            try
            {
                return ExecuteCmdAndReturnDataSet("GetHazmatFields",
                new SqlParameter[] { new SqlParameter("@DataViewID", dataViewId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// hazmatFlags goes through NullableSqlParameter.Create. Its bits are not interpreted here
        /// and are passed to the procedure as one int.
        /// </summary>
        public bool SetObjectHazmatProperties(int objectId, int hazmatFlags)
        {
            try
            {
                return ExecuteCmd("SetObjectHazmatProperties",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectID", objectId),
                    NullableSqlParameter.Create("@HazmatFlags", hazmatFlags) },                    
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// The data source id goes through NullableSqlParameter.Create, while the object id is a
        /// plain parameter.
        /// </summary>
        public bool SetObjectDataSource(int objectId, int dataSourceId)
        {
            try
            {
                return ExecuteCmd("SetObjectDataSource",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectID", objectId),
                    NullableSqlParameter.Create("@DataSourceID", dataSourceId) },                    
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Takes the same two arguments and builds the same parameters as SetObjectEditDataView;
        /// only the procedure name differs.
        /// </summary>
        public bool SetObjectSearchDataView(int objectId, int dataViewId)
        {
            try
            {
                return ExecuteCmd("SetObjectSearchDataView",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectID", objectId),
                    NullableSqlParameter.Create("@DataViewID", dataViewId) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Differs from SetObjectSearchDataView only in the procedure it calls.
        /// </summary>
        public bool SetObjectEditDataView(int objectId, int dataViewId)
        {
            try
            {
                return ExecuteCmd("SetObjectEditDataView",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectID", objectId),
                    NullableSqlParameter.Create("@DataViewID", dataViewId) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Every value, the object id included, goes through NullableSqlParameter.Create. The bool
        /// is wrapped as bool? before the call. The parameters are listed Width, Height, Left, Top,
        /// which is not the signature order, so each argument must be matched to its parameter by
        /// name.
        /// </summary>
        public bool SetObjectPageMoveToUrlProperties(int objectId, bool moveToPageMaximized, int moveToPageTop, int moveToPageLeft, int moveToPageWidth, int moveToPageHeight)
        {
            try
            {
                return ExecuteCmd("SetObjectPageMoveToUrlProperties",
                    new SqlParameter[] {
                    NullableSqlParameter.Create("@ObjectID", objectId), 
                    NullableSqlParameter.Create("@MoveToPageMaximized", new bool?(moveToPageMaximized)),                    
                    NullableSqlParameter.Create("@MoveToPageWidth", moveToPageWidth),
                    NullableSqlParameter.Create("@MoveToPageHeight", moveToPageHeight),
                    NullableSqlParameter.Create("@MoveToPageLeft", moveToPageLeft),
                    NullableSqlParameter.Create("@MoveToPageTop", moveToPageTop) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }
            
            return false;
        }

        /// <summary>
        /// Sets or clears where an object moves to. A positive target page id stores the target and
        /// its window settings; zero or a negative id sends NULL for all seven move settings.
        /// </summary>
        public bool SetObjectPageMoveProperties(int objectId, int moveTopageId, int moveTopageType, bool moveToPageMaximized, int moveToPageTop, int moveToPageLeft, int moveToPageWidth, int moveToPageHeight)
        {
            try
            {
                // The array has exactly eight slots, and both branches fill slots 1 to 7, so no
                // entry is left null when it is handed to ExecuteCmd.
                SqlParameter[] parameters = new SqlParameter[8];

                parameters[0] = new SqlParameter("@ObjectID", objectId);                               

                // For example, moveTopageId 15 takes this branch and sends 15 with its type and
                // sizes. A value of 0 or -1 takes the else branch instead.
                if (moveTopageId > 0)
                {
                    // select target page
                    parameters[1] = new SqlParameter("@MoveToPageID", moveTopageId); 
                    parameters[2] = new SqlParameter("@MoveToPageType", moveTopageType);
                    // Here the maximized flag is a plain bool parameter, while the four dimensions
                    // go through NullableSqlParameter.Create; SetObjectPageMoveToUrlProperties
                    // wraps the flag in bool? instead.
                    parameters[3] = new SqlParameter("@MoveToPageMaximized", moveToPageMaximized);
                    parameters[4] = NullableSqlParameter.Create("@MoveToPageWidth", moveToPageWidth);
                    parameters[5] = NullableSqlParameter.Create("@MoveToPageHeight", moveToPageHeight);
                    parameters[6] = NullableSqlParameter.Create("@MoveToPageLeft", moveToPageLeft);
                    parameters[7] = NullableSqlParameter.Create("@MoveToPageTop", moveToPageTop);
                }
                else
                {                    
                    // remove existing properties
                    parameters[1] = new SqlParameter("@MoveToPageID", DBNull.Value);
                    // In this branch the remaining arguments are ignored. For example,
                    // moveTopageId 0 with moveToPageWidth 800 still sends NULL for the width.
                    parameters[2] = new SqlParameter("@MoveToPageType", DBNull.Value);
                    parameters[3] = new SqlParameter("@MoveToPageMaximized", DBNull.Value);
                    parameters[4] = new SqlParameter("@MoveToPageWidth", DBNull.Value);
                    parameters[5] = new SqlParameter("@MoveToPageHeight", DBNull.Value);
                    parameters[6] = new SqlParameter("@MoveToPageLeft", DBNull.Value);
                    parameters[7] = new SqlParameter("@MoveToPageTop", DBNull.Value);                    
                }
                
                // The one ExecuteCmd call serves both branches, so setting and clearing the move
                // settings use the same procedure and parameter names.
                return ExecuteCmd("SetObjectPageMoveProperties", parameters, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public bool DeleteReportParam(int paramId)
        {
            return ExecuteDeleteQuery("DeleteReportParam", "@ParamID", paramId, false) != 0;
        }

        /// <summary>
        /// No catch here. A result of 0 from ExecuteDeleteQuery, for example when the report has no
        /// parameters left, yields false.
        /// </summary>
        public bool DeleteReportParams(int reportId)
        {
            return ExecuteDeleteQuery("DeleteReportParams", "@ReportID", reportId, false) != 0;
        }

        /// <summary>
        /// Same delete pattern: nonzero becomes true, and exceptions are not caught.
        /// </summary>
        public bool DeleteList(int listId)
        {
            return ExecuteDeleteQuery("DeleteList", "@ListID", listId, false) != 0;
        }

        public bool DeleteListMapping(int listMappingId)
        {
            return ExecuteDeleteQuery("DeleteListMapping", "@ListMappingID", listMappingId, false) != 0;
        }

        /// <summary>
        /// Saves a list's name, scope and data bindings. For a global list the project id sent to
        /// the procedure is replaced regardless of what the caller passes.
        /// </summary>
        public bool UpdateList(int listId, int projectId, string name, bool isGlobal, bool sameValues, int databaseId, int dataViewId)
        {
            try
            {                
                // For example, isGlobal true with projectId 42 sends 0 for @ProjectID, while
                // isGlobal false with 42 sends 42. @DatabaseID and @DataViewID also go through
                // NullableSqlParameter.Create.
                return ExecuteCmd("UpdateList",
                    new SqlParameter[] {
                    new SqlParameter("@ListID", listId),
                    NullableSqlParameter.Create("@ProjectID", isGlobal ? 0 : projectId),//pass 0 instead of null to force it to be global
                    new SqlParameter("@Name", name),
                    new SqlParameter("@IsGlobal", isGlobal),
                    new SqlParameter("@SameValues", sameValues),
                    NullableSqlParameter.Create("@DatabaseID", databaseId),
                    NullableSqlParameter.Create("@DataViewID", dataViewId) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public bool UpdateButtonProperties(int objectId, string url, int action, bool isVisible)
        {
            try
            {
                return ExecuteCmd("UpdateButtonProperties",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectID", objectId),                    
                    new SqlParameter("@URL", url),
                    new SqlParameter("@Action", action),
                    new SqlParameter("@Visible", isVisible) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Passes only the page id; what a template copies is decided by the CreateTemplate
        /// procedure.
        /// </summary>
        public bool CreateTemplate(int pageId)
        {
            try
            {
                return ExecuteCmd("CreateTemplate", new SqlParameter[] { new SqlParameter("@PageID", pageId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same delete pattern: no catch, and a nonzero result from ExecuteDeleteQuery becomes
        /// true.
        /// </summary>
        public bool DeletePage(int pageId)
        {
            return ExecuteDeleteQuery("DeletePage", "@PageID", pageId, false) != 0;
        }

        public bool UpdateShowResults(int pageId, int showResults)
        {
            try
            {
                return ExecuteCmd("UpdateShowResults",
                    new SqlParameter[] {
                    new SqlParameter("@PageID", pageId),
                    new SqlParameter("@ShowResults", showResults) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public bool UpdateCachePage(int pageId, int pageCache)
        {
            try
            {
                return ExecuteCmd("UpdateCachePage",
                    new SqlParameter[] {
                    new SqlParameter("@PageID", pageId),
                    new SqlParameter("@Cache", pageCache) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Both ids are plain parameters; the logic of restoring the page from the template is in
        /// the RevertToTemplate procedure.
        /// </summary>
        public bool RevertToTemplate(int pageId, int templateId)
        {
            try
            {
                return ExecuteCmd("RevertToTemplate",
                    new SqlParameter[] {
                    new SqlParameter("@PageID", pageId),
                    new SqlParameter("@TemplateID", templateId) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public bool SetDataViewMapping(int dataViewId, int mapDataViewId)
        {
            try
            {
                return ExecuteCmd("SetDataViewMapping", new SqlParameter[] { new SqlParameter("@DataViewID", dataViewId),
                new SqlParameter("@MapDataViewID", mapDataViewId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// The new name is a plain parameter, so the string is passed as given, with no trimming or
        /// validation here.
        /// </summary>
        public bool RenamePage(int pageId, string newName)
        {
            try
            {
                return ExecuteCmd("RenamePage",
                    new SqlParameter[] {
                    new SqlParameter("@PageID", pageId), 
                    new SqlParameter("@Name", newName) }, 
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public DataSet GetList(int listId)
        {
            try
            {
                return ExecuteCmdAndReturnDataSet("GetList", new SqlParameter[] { new SqlParameter("@ListId", listId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        public bool SetListMapping(int listMappingId, int listId, int mappingType, string fieldName, int fieldType, string fieldValue)
        {
            try
            {
                return ExecuteCmd("SetListMapping",
                    new SqlParameter[] {
                    new SqlParameter("@ListMappingID", listMappingId),  
                    new SqlParameter("@ListID", listId),                   
                    new SqlParameter("@MappingType", mappingType),
                    new SqlParameter("@FieldName", fieldName),
                    new SqlParameter("@FieldType", fieldType),
                    NullableSqlParameter.Create("@FieldValue", fieldValue) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        /// <summary>
        /// Same direct-return read pattern: null comes back only when an exception was logged.
        /// </summary>
        public DataSet GetListMappings(int listId)
        {
            try
            {
                return ExecuteCmdAndReturnDataSet("GetListMappings", new SqlParameter[] { new SqlParameter("@ListID", listId) }, false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Every value is a plain parameter, fieldValue included. SetListMapping and SetReportParam
        /// route their field value through NullableSqlParameter.Create instead.
        /// </summary>
        public bool SetXmlMapping(int mappingId, int objectId, string xPath, string fieldValue, int fieldType)
        {
            try
            {
                return ExecuteCmd("SetXmlMapping",
                    new SqlParameter[] {
                    new SqlParameter("@XmlMappingID", mappingId),
                    new SqlParameter("@ObjectId", objectId),
                    new SqlParameter("@XPath", xPath),
                    new SqlParameter("@FieldValue", fieldValue),
                    new SqlParameter("@FieldType", fieldType) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return false;
        }

        public DataSet GetXmlMappings(int objectId, string xPath, string controlReference, int projectId)
        {
            try
            {
                return ExecuteCmdAndReturnDataSet("GetXmlMappings",
                    new SqlParameter[] {
                    new SqlParameter("@ObjectId", objectId),
                    NullableSqlParameter.Create("@XPath", xPath),
                    NullableSqlParameter.Create("@ControlReference", controlReference),
                    NullableSqlParameter.Create("@ProjectId", projectId) },
                    false);
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Retrieves a dataset for all available projects
        /// </summary>
        /// <returns>Dataset of all the projects in the database</returns>
        public DataSet GetProjects()
        {
            // This sproc does work for the navigator but the Project Navigator might be wrapped in a security module
            var param = new SqlParameter[] {
                NullableSqlParameter.Create("@UserID", 0),
                NullableSqlParameter.Create("@ProfileID", 0)
            };
            
            // No try/catch, so a database error reaches the caller rather than being logged here.
            // Both ids are sent as 0 through NullableSqlParameter.Create.
            return ExecuteCmdAndReturnDataSet("GetProjects", param, false);
        }

        /// <summary>
        /// Call GetProjectPDEDatabaseIDs Sproc
        /// </summary>
        /// <param name="nProjectID">ProjectID. Pass 0 for a GetAll scenario</param>
        /// <returns>DataSet containing all PDE Databases IDs linked to passed ProjectID</returns>
        public DataSet GetProjectPDEDatabaseIDs(Int32 nProjectID)
        {          
            // No try/catch here either, and the project id is a plain parameter, so 0 is sent as 0
            // rather than through NullableSqlParameter.Create.
            return ExecuteCmdAndReturnDataSet("GetProjectPDEDatabaseIDs",
                new SqlParameter[] { new SqlParameter("@ProjectID", nProjectID) }, false);
        }

    }
}
