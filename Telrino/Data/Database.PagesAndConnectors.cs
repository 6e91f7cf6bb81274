/*
 * Wraps stored procedures for project settings, data views, pages, page objects, forms,
 * connectors, connector mappings and rules as methods of the partial Database class. Most methods
 * build a SqlParameter array from their arguments and pass it, with a procedure name, either to
 * ExecuteCmd for writes that return bool or to ExecuteCmdAndReturnDataSet for reads that return a
 * DataSet. Methods with a try block catch any exception, log it through TelrinoLog.WriteException
 * and report failure as false or null, so callers must test for those values. The delete methods,
 * GetAvailableConnectors and GetDataViewsByPage have no try block, so anything their helper throws
 * reaches the caller. GetPDEIDs builds its own SqlCommand so that it can read output parameters
 * back.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Telrino.Classes;
using Telrino.Classes.Logger;

namespace Telrino.Data
{
    public partial class Database : DatabaseCore
    {
        /// <summary>
        /// Sends the project id and six flags to the SetProjectDetails procedure and returns
        /// whatever ExecuteCmd returns; each bool argument becomes a bit parameter.
        /// </summary>
        public bool SetProjectDetails(int projectId, bool allowActiveXControls, bool allowBlankSearches, bool trapKeypadHotKeys, bool use2008Styling, bool enableLogging, bool showBanner)
        {
            try
            {
                // The parameter names must match the names the procedure declares, because stored
                // procedure parameters are bound by name rather than by their position in this
                // array.
                SqlParameter[] param = {	new SqlParameter("@ProjectId", projectId),
							new SqlParameter("@AllowActiveXControls", allowActiveXControls),
							new SqlParameter("@AllowBlankSearches", allowBlankSearches),
							new SqlParameter("@TrapKeypadHotKeys", trapKeypadHotKeys),
							new SqlParameter("@Use2008Styling", use2008Styling),
							new SqlParameter("@EnableLogging",enableLogging),
							new SqlParameter("@ShowBanner",showBanner)};
                return ExecuteCmd("SetProjectDetails", param, false);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the caller only sees the false
                // returned below.
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads the property rows of one data view through GetDataViewProperties.
        /// </summary>
        public DataSet GetDataViewProperties(int dataViewID)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@DataViewID",dataViewID)};
                // SlidingExpiration.None is passed to the helper's caching argument, as in most
                // reads in this file.
                return ExecuteCmdAndReturnDataSet("GetDataViewProperties", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);

            }

            // A null result here signals a caught exception, so callers must check for null before
            // touching Tables.
            return null;
        }
        /// <summary>
        /// Stores the refresh-all-panels flag for a project; the result is false when an exception
        /// was caught and logged.
        /// </summary>
        public bool SetRefreshAllPanels(int projectId, bool refreshAllPanels)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ProjectId", projectId),
							new SqlParameter("@RefreshAllPanels", refreshAllPanels)};
                return ExecuteCmd("SetRefreshAllPanels", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads two ids for a page from the output parameters of the GetPDEIDs procedure; true
        /// means both values were read back.
        /// </summary>
        public bool GetPDEIDs(int nPageID, out int PDEDatabaseID, out int PDEDataViewID)
        {
            // Out parameters must be assigned before any return, so callers get 0 for both when
            // the method fails before the reads.
            PDEDatabaseID = 0;
            PDEDataViewID = 0;

            try
            {
                // A SqlCommand is built here, instead of a parameter array, so that the output
                // parameters can be read back from myCommand.Parameters after the call.
                SqlCommand myCommand = new SqlCommand("GetPDEIDs");

                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.AddWithValue("@PageID", nPageID);
                // Output parameters are typed as Int and carry no value until the command has
                // executed.
                myCommand.Parameters.Add("@PDEDatabaseID", SqlDbType.Int).Direction = ParameterDirection.Output;
                myCommand.Parameters.Add("@PDEDataViewID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // Run the query.
                ExecuteCmd(myCommand, false);

                // Value is an object; if the procedure leaves an output NULL it holds
                // DBNull.Value, the cast throws, and the catch returns false. If only the second
                // cast fails, PDEDatabaseID already holds its value even though false is returned.
                PDEDatabaseID = (int)myCommand.Parameters["@PDEDatabaseID"].Value;
                PDEDataViewID = (int)myCommand.Parameters["@PDEDataViewID"].Value;

                // Success is decided by reaching this point, not by the value ExecuteCmd returns.
                return true;

            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads one page's detail rows by page id; the result is null when an exception was
        /// caught.
        /// </summary>
        public DataSet GetPageDetails(int pageId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageId", pageId)};
                return ExecuteCmdAndReturnDataSet("GetPageDetails", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads the data source rows of one page object through GetObjectDataSource.
        /// </summary>
        public DataSet GetObjectDataSource(int objectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId)};
                return ExecuteCmdAndReturnDataSet("GetObjectDataSource", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Runs the procedure GetDataProperties, not a procedure named after this method, so search
        /// by that name when changing the database side.
        /// </summary>
        public DataSet GetObjectProperties(int objectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId)};
                return ExecuteCmdAndReturnDataSet("GetDataProperties", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        public DataSet GetLists(int projectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ProjectID", projectId)};
                return ExecuteCmdAndReturnDataSet("GetLists", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        public DataSet GetListOptions(int listId, int listOrder)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ListID", listId),
							new SqlParameter("@ListOrder", listOrder)};
                return ExecuteCmdAndReturnDataSet("GetListOptions", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads one report by id; the result is null when an exception was caught.
        /// </summary>
        public DataSet GetReport(int reportId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ReportId", reportId)};
                return ExecuteCmdAndReturnDataSet("GetReport", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Applies a style to a whole project through ApplyStyleToProject and passes the helper's
        /// bool through.
        /// </summary>
        public bool ApplyStyleToProject(int projectId, int styleId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ProjectId", projectId),
							new SqlParameter("@StyleId", styleId)};
                return ExecuteCmd("ApplyStyleToProject", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Applies a style to a single page; it is the page-level counterpart of
        /// ApplyStyleToProject.
        /// </summary>
        public bool ApplyStyleToPage(int pageId, int styleId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageId", pageId),
							new SqlParameter("@StyleId", styleId)};
                return ExecuteCmd("ApplyStyleToPage", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// The delete call is not wrapped in try; true means the helper returned any nonzero value,
        /// and 0 gives false.
        /// </summary>
        public bool DeleteDataView(int dataViewId)
        {
            return (ExecuteDeleteQuery("DeleteDataView", "@DataViewID", dataViewId, false) != 0);
        }
        /// <summary>
        /// Creates a data view whose id is chosen by the caller, under the given parent and
        /// project.
        /// </summary>
        public bool AddDataView(int dataViewId, int projectId, int parentDataViewId, string name)
        {
            try
            {
                // The array order differs from the method's argument order, which is harmless
                // because binding is by name. A null name leaves the parameter without a value,
                // which SqlClient treats as not supplied.
                SqlParameter[] param = {new SqlParameter("@ProjectID", projectId),
							new SqlParameter("@DataViewID", dataViewId),
							new SqlParameter("@ParentDataViewID", parentDataViewId),
							new SqlParameter("@Name", name)};
                return ExecuteCmd("AddDataView", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads the data views whose parent is the given one.
        /// </summary>
        public DataSet GetChildDataViews(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId)};
                return ExecuteCmdAndReturnDataSet("GetChildDataViews", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Stores the search multi-select flag for a project.
        /// </summary>
        public bool SetSearchMultiSelect(int projectId, bool multiSelect)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ProjectID", projectId),
							new SqlParameter("@MultiSelect", multiSelect)};
                return ExecuteCmd("SetSearchMultiSelect", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Stores the panel layout of a project's data view; the call goes to the procedure
        /// SetLayout, not SetProjectLayout.
        /// </summary>
        public bool SetProjectLayout(int projectId, int dataViewId, int layoutType, bool showTabs, bool showResults, int rightPanelWidth, int searchPanelHeight, int leftPanelWidth, int itemsPanelHeight, int dataPanelHeight)
        {
            try
            {
                // Ten values go in, one per method argument. Widths and heights are passed as
                // plain ints with no range check here.
                SqlParameter[] param = {new SqlParameter("@ProjectID", projectId),
							new SqlParameter("@DataViewID", dataViewId),
							new SqlParameter("@LayoutType", layoutType),
							new SqlParameter("@ShowTabs",showTabs),
							new SqlParameter("@ShowResults",showResults),
							new SqlParameter("@RightPanelWidth",rightPanelWidth),
							new SqlParameter("@SearchPanelHeight",searchPanelHeight),
							new SqlParameter("@LeftPanelWidth",leftPanelWidth),
							new SqlParameter("@ItemsPanelHeight", itemsPanelHeight),
							new SqlParameter("@DataPanelHeight", dataPanelHeight)};
                return ExecuteCmd("SetLayout", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        public bool UpdateTabPanel(int pageId, int panelType, int height, int width)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@PageID", pageId),
							new SqlParameter("@PanelType", panelType),
							new SqlParameter("@PanelHeight", height),
							new SqlParameter("@PanelWidth", width)};
                return ExecuteCmd("UpdateTabPanel", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);

            }

            return false;
        }
        public bool UpdateTabOrder(int dataViewId, int pageId, int order)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@DataViewID", dataViewId),
							new SqlParameter("@PageID", pageId),
							new SqlParameter("@TabOrder", order)};
                return ExecuteCmd("UpdateTabOrder", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);

            }

            return false;
        }
        public bool UpdateTabColor(int projectId, int tabType, string color)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@ProjectID", projectId),
							new SqlParameter("@Type", tabType),
							new SqlParameter("@TabColor", color)};
                return ExecuteCmd("UpdateTabColor", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads the fields of a data view.
        /// </summary>
        public DataSet GetDataViewFields(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId)};
                return ExecuteCmdAndReturnDataSet("GetDataViewFields", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads only the fields of a data view that are marked for the results, through a separate
        /// procedure.
        /// </summary>
        public DataSet GetDataViewInResultsFields(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId)};
                return ExecuteCmdAndReturnDataSet("GetDataViewInResultsFields", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads the scan fields of a data view.
        /// </summary>
        public DataSet GetScanFields(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId)};
                return ExecuteCmdAndReturnDataSet("GetScanFields", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Stores the URL of a window object; a null url leaves the parameter without a value.
        /// </summary>
        public bool UpdateWindowProperties(int objectId, string url)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@ObjectID", objectId),
							new SqlParameter("@URL", url)};
                return ExecuteCmd("UpdateWindowProperties", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Stores the resultScan value for one object through UpdateScanField.
        /// </summary>
        public bool UpdateScanField(int objectId, int resultScan)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@ObjectID", objectId),
							new SqlParameter("@ResultScan", resultScan)};
                return ExecuteCmd("UpdateScanField", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads the pages that can be targeted by buttons in a data view.
        /// </summary>
        public DataSet GetPagesForButtons(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId)};
                return ExecuteCmdAndReturnDataSet("GetPagesForButtons", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        public DataSet GetPageObjects(int pageId, string language)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageId", pageId),
							new SqlParameter("@Language", language)};
                return ExecuteCmdAndReturnDataSet("GetPageObjects", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        public DataSet GetIntellisense(int objectType, int pageType, string objectText)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectType", objectType),
							NullableSqlParameter.Create("@ObjectReference", objectText),
							NullableSqlParameter.Create("@PageType", pageType)
										};
                return ExecuteCmdAndReturnDataSet("GetIntellisense", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads the fields linked to one page object.
        /// </summary>
        public DataSet GetPageFields(int objectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId)};
                return ExecuteCmdAndReturnDataSet("GetPageFields", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads the notes attached to one object.
        /// </summary>
        public DataSet GetNotes(int objectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId)};
                return ExecuteCmdAndReturnDataSet("GetNotes", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Reads the data-view properties of one object; UpdateDataViewProperties below writes
        /// these settings.
        /// </summary>
        public DataSet GetDataViewObjectProperties(int objectId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId)};
                return ExecuteCmdAndReturnDataSet("GetDataViewObjectProperties", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Writes the data-view settings of one object. hazmatType alone is built through
        /// NullableSqlParameter.Create; the other six values use plain SqlParameter constructors.
        /// </summary>
        public bool UpdateDataViewProperties(int objectId, int objectSubType, bool resultEdit, bool multiSelect, int resultScan, int hazmatType, bool allowColumnSort)
        {
            try
            {
                SqlParameter[] param = {	new SqlParameter("@ObjectId", objectId),
							new SqlParameter("@ObjectSubType", objectSubType),
							new SqlParameter("@ResultEdit", resultEdit),
							new SqlParameter("@MultiSelect", multiSelect),
							new SqlParameter("@ResultScan", resultScan),
							NullableSqlParameter.Create("@HazmatType", hazmatType),
							new SqlParameter("@AllowColumnSort", allowColumnSort)};
                return ExecuteCmd("UpdateDataViewProperties", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Reads the forms of a page; this call uses the ExecuteCmdAndReturnDataSet overload
        /// without the expiration argument.
        /// </summary>
        public DataSet GetPageForms(int pageId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageID", pageId)};
                return ExecuteCmdAndReturnDataSet("GetPageForms", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        public bool AddPageForm(int pageId, int form, string formName, bool submit, string subType, string name, string val)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageID", pageId),
							new SqlParameter("@Form", form),
							new SqlParameter("@FormName", formName),
							new SqlParameter("@Submit", submit),
							new SqlParameter("@SubType", subType),
							new SqlParameter("@Name", name),
							new SqlParameter("@Value", val)};
                return ExecuteCmd("AddPageForm", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Removes the mappings of one connector; it is unwrapped and gives true for any nonzero
        /// helper result.
        /// </summary>
        public bool DeleteConnectorMappings(int connectorId)
        {
            return (ExecuteDeleteQuery("DeleteConnectorMappings", "@ConnectorID", connectorId, false) != 0);
        }
        /// <summary>
        /// Reads the mappings of one connector; the result is null when an exception was caught.
        /// </summary>
        public DataSet GetConnectorMappings(int connectorId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ConnectorID", connectorId)};
                return ExecuteCmdAndReturnDataSet("GetConnectorMappings", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }

        /// <summary>
        /// Adds one mapping to a connector; elementIDType and subType are passed unchanged.
        /// </summary>
        public bool AddConnectorMapping(int connectorId, int mapping, string subType, int elementIDType, string name)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ConnectorID", connectorId),
							new SqlParameter("@Mapping", mapping),
							new SqlParameter("@SubType", subType),
							new SqlParameter("@ElementIDType", elementIDType),
							new SqlParameter("@Name", name)};
                return ExecuteCmd("AddConnectorMapping", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }

        /// <summary>
        /// Reads the tasks of a data view.
        /// </summary>
        public DataSet GetDataViewTasks(int dataViewId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@DataViewID", dataViewId),
							new SqlParameter("@CampaignID", SqlDbType.BigInt)
										};
                return ExecuteCmdAndReturnDataSet("GetDataViewTasks", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Finds the data views of the project that owns a page by running a small T-SQL batch
        /// instead of a stored procedure call.
        /// </summary>
        public DataSet GetDataViewsByPage(int pageId)
        {
            // The batch first selects the page's ProjectID into a variable, then executes
            // GetDataViews with it. For pageId 42 the text reads WHERE PageID=42. If no Pages row
            // matches, the variable stays NULL and GetDataViews receives NULL.
            string sql = String.Format("DECLARE @ProjectID int SELECT @ProjectID = ProjectID FROM Pages WHERE PageID={0} EXEC GetDataViews @ProjectID = @ProjectID", pageId);
            // Not wrapped in try, so any exception the helper lets through reaches the caller.
            return ExecuteSQLAndReturnDataSet(sql, false);
        }
        /// <summary>
        /// Reads the rules of a page; the result is null when an exception was caught.
        /// </summary>
        public DataSet GetRules(int pageId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageID", pageId)};
                return ExecuteCmdAndReturnDataSet("GetRules", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Deletes one rule; true for any nonzero helper result.
        /// </summary>
        public bool DeleteRule(int ruleId)
        {
            return (ExecuteDeleteQuery("DeleteRule", "@RuleID", ruleId, false) != 0);
        }
        /// <summary>
        /// Takes no parameters and lists the connector types that can be added, unwrapped like the
        /// delete methods.
        /// </summary>
        public DataSet GetAvailableConnectors()
        {
            return ExecuteAndReturnDataSet("GetAvailableConnectors", false, MethodCache.SlidingExpiration.None);
        }
        public bool DeletePageConnector(int pageConnectorId)
        {
            return (ExecuteDeleteQuery("DeletePageConnector", "@ConnectorID", pageConnectorId, false) != 0);
        }
        /// <summary>
        /// Adds a connector of the given type to a page.
        /// </summary>
        public bool AddPageConnector(int pageId, int ConnectorTypeId)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@PageID", pageId),
							                new SqlParameter("@ConnectorTypeID", ConnectorTypeId)};
                return ExecuteCmd("AddPageConnector", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// The page id goes through NullableSqlParameter.Create here, unlike the plain constructor
        /// used for page ids in the other reads.
        /// </summary>
        public DataSet GetPageConnectors(int pageId)
        {
            try
            {
                SqlParameter[] param = {NullableSqlParameter.Create("@PageID", pageId)};

                return ExecuteCmdAndReturnDataSet("GetPageConnectors", param, false, MethodCache.SlidingExpiration.None);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return null;
        }
        /// <summary>
        /// Writes all display and behaviour settings of one data object in a single
        /// UpdateDataProperties call; all twenty-two arguments are sent every time.
        /// </summary>
        public bool UpdateDataProperties(int objectId, int objectSubType, string objectText, string objectUrl, int decimalPlaces, int dateFormat, bool isRequired, bool isReadOnly, bool isVisible, int action, int objectCase, bool blankValue, int listId, int listOrder, int lookupField, bool resultVisible, bool resultEdit, int compareType, string caption, bool showTime, bool passwordMask, int resultNoWrap)
        {
            try
            {
                // objectText and objectCase go out as @Text and @Case, and resultNoWrap alone uses
                // NullableSqlParameter.Create. Any null string among text, url and caption leaves
                // that parameter without a value.
                SqlParameter[] param = {	new SqlParameter("@ObjectID", objectId),
							new SqlParameter("@ObjectSubType", objectSubType),
							new SqlParameter("@Text", objectText),
							new SqlParameter("@URL", objectUrl),
							new SqlParameter("@DecimalPlaces", decimalPlaces),
							new SqlParameter("@DateFormat", dateFormat),
							new SqlParameter("@IsRequired", isRequired),
							new SqlParameter("@IsReadOnly", isReadOnly),
							new SqlParameter("@IsVisible", isVisible),
							new SqlParameter("@Action", action),
							new SqlParameter("@Case", objectCase),
							new SqlParameter("@BlankValue", blankValue),
							new SqlParameter("@ListID", listId),
							new SqlParameter("@ListOrder", listOrder),
							new SqlParameter("@LookupField", lookupField),
							new SqlParameter("@ResultVisible", resultVisible),
							new SqlParameter("@ResultEdit", resultEdit),
							new SqlParameter("@CompareType", compareType),
							new SqlParameter("@Caption", caption),
							new SqlParameter("@ShowTime", showTime),
							new SqlParameter("@PasswordMask", passwordMask),
							NullableSqlParameter.Create("@ResultNoWrap", resultNoWrap)};
                return ExecuteCmd("UpdateDataProperties", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        public bool AppearInSearch(int objectId, bool appears, bool isPrimarySearch)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId),
							new SqlParameter("@Appear", appears),
							new SqlParameter("@PrimaryField", isPrimarySearch)};
                return ExecuteCmd("AppearInSearch", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
        /// <summary>
        /// Sets whether an object appears in the results; it is the results counterpart of
        /// AppearInSearch without the primary-field flag.
        /// </summary>
        public bool AppearInResults(int objectId, bool appears)
        {
            try
            {
                SqlParameter[] param = {new SqlParameter("@ObjectId", objectId),
							new SqlParameter("@Appear", appears)};
                return ExecuteCmd("AppearInResults", param, false);
            }
            catch (Exception e)
            {
                TelrinoLog.WriteException(e);
            }

            return false;
        }
    }
}
