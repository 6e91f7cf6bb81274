using System;
using System.Data;

namespace Telrino.Data
{
    /// <summary>
    /// defines a common interface for all Telrino.Data implementation - one for SQL Server, and one for SQL Compact Edition (tablet)
    /// </summary>
    public interface IDatabase
    {
        /// <summary>
        /// Call GetRelatedComponents Stored Procedure
        /// </summary>
        /// <param name="objectid">Pass objectid attribute value of the related object</param>
        /// <returns>DataSet</returns>
        DataSet GetRelatedComponents(Int32 objectid);

        /// <summary>
        /// Call GetRelatedRequestObjects Stored Procedure
        /// </summary>
        /// <param name="objectid">Pass objectid of the related object</param>
        /// <returns>DataSet</returns>
        DataSet GetRelatedRequestObjects(Int32 objectid);

        /// <summary>
        /// Delete all xml mappings by supplying a recordId
        /// </summary>
        /// <param name="objectid">Supply the objectId to use to delete all the associated xml mappings</param>
        bool DeleteXmlMappings(Int32 objectid);

        /// <summary>
        /// Delete a single xml mapping by supplying a recordId
        /// </summary>
        /// <param name="mappingid">Supply the mappingId to use to delete the corresponding xml mapping</param>
        bool DeleteXmlMapping(Int32 mappingid);

    /// <summary>
        /// Delete a note by supplying a NoteId
        /// </summary>
        /// <param name="noteid">noteid of the note to be deleted</param>
        /// <returns>true/false</returns>
        bool DeleteNote(Int32 noteid);

        /// <summary>
        /// Set a note assigned to an ObjectID and RelateObjectID
        /// </summary>
        /// <param name="NoteID">ID of the note being updated</param>
        /// <param name="ObjectID">ID of the object on which the "Note" has been applied</param>
        /// <param name="RelatedObjectID">ID of the related object that is referencing the "Note"</param>
        /// <returns>Returns True if the parameter was added successfully otherwise False</returns>
        bool SetNotes(Int32 noteid, Int32 objectid, Int32 relatedobjectid);

        /// <summary>
        /// Call GetReportParams Stored Procedure
        /// </summary>
        /// <param name="reportid">Pass ReportId to load the respective report parameters</param>
        /// <param name="controlname">Pass ControlName to load the respective report parameters</param>
        /// <param name="projectID">Pass the ID of the project being edited in the designer to load the matching data view mappings</param>
        /// <returns>DataSet objects containing report parameters</returns>        
        DataSet GetReportParams(Int32 reportid, string controlname, Int32 projectID);

        /// <summary>
        /// Calls GetDataViews Stored Procedure
        /// </summary>
        /// <param name="projectid">Pass ProjectID to load the respective dataviews</param>
        /// <returns>Dataset contaning dataviews belonging to the project</returns>
        DataSet GetDataViews(Int32 projectid);

        /// <summary>
        /// Calls GetPageIdentifiers Stored Procedure
        /// </summary>
        /// <param name="pageid">Pass PageId to load the respective page identifiers</param>
        /// <returns>Dataset containing page filters</returns>
        DataSet GetPageIdentifiers(Int32 pageid);

        /// <summary>
        /// Calls GetPages Stored Procedure
        /// </summary>
        /// <param name="dataviewid">Pass DataViewID to load the respective pages</param>
        /// <returns>Dataset containing pages belonging to the dataview</returns>
        DataSet GetPages(Int32 dataviewid);

        /// <summary>
        /// Calls SetReportParam Stored Procedure
        /// </summary>
        /// <param name="paramId">Pass paramId to save/edit the respective report parameters</param>        
        /// <param name="fieldname">Pass fieldname to save/edit the respective report parameters</param>
        /// <param name="fieldtype">Pass fieldtype to save/edit the respective report parameters</param>
        /// <param name="fieldvalue">Pass fieldvalue to save/edit the respective report parameters</param>
        /// <param name="reportid">Pass reportid to save/edit the respective report parameters</param>
        /// <returns>boolean</returns>
        bool SetReportParam(Int32 paramid, string fieldname, Int32 fieldtype, string fieldvalue, Int32 reportid);

        /// <summary>
        /// Calls AddPageFilter Stored Procedure
        /// </summary>
        /// <param name="dataviewid">Pass DataViewId</param>
        /// <param name="pageid">Pass PageId</param>
        /// <param name="paramname">Pass Parameter name of the page being assigned the filter</param>        
        /// <param name="pdefield">Pass PDE Control name</param>
        /// <param name="providertype">Pass 1 for PDE filters, else pass 0</param>
        /// <returns>boolean</returns>
        bool AddPageFilter(Int32 dataviewid, Int32 pageid, string paramname, string pdefield, Int32 providertype);

        /// <summary>
        /// Call RemovePageFilter Stored Procedure
        /// </summary>
        /// <param name="filterid">Pass FilterId</param>
        /// <returns>boolean</returns>
        bool RemovePageFilter(Int32 filterid);

        /// <summary>
        ///  Call RemovePageParam Stored Procedure
        /// </summary>
        /// <param name="paramid">Pass ParamID</param>
        /// <returns>boolean</returns>
        bool RemovePageParam(Int32 paramid);

        /// <summary>
        /// Call GetPageDataSources Stored Procedure
        /// </summary>
        /// <param name="projectid">Pass ProjectID</param>
        /// <returns>DataSet object containing page datasources for navigation export</returns>
        DataSet GetPageDataSources(Int32 projectid);

        /// <summary>
        /// Call GetListDataSources Stored Procedure
        /// </summary>
        /// <param name="projectid">Pass ProjectID</param>
        /// <returns>DataSet object containing page datasources for navigation export</returns>
        DataSet GetListDataSources(Int32 projectid);

        /// <summary>
        /// call GetDataView Stored Procedure
        /// </summary>
        /// <param name="databaseid">Pass DatabaseID</param>
        /// <returns>DataSet object containing dataviews of a database</returns>
        DataSet GetDataView(Int32 databaseid);

        /// <summary>
        /// call GetDataViewFilters Stored Procedure
        /// </summary>
        /// <param name="dataviewid">Pass DataViewId</param>
        /// <returns>DataSet object containing filters of a dataview</returns>
        DataSet GetDataViewFilters(Int32 dataviewid); 
        
        /// <summary>
        /// Moves one item to a new position in the sequence. Returns true only when the command
        /// reports success.
        /// </summary>
        bool UpdateOrderBy(Int32 objectid, Int32 orderby);

        /// <summary>
        /// Sets the result column position and the text for one data property object. The text goes
        /// with the position in the same call, so both change together.
        /// </summary>
        bool UpdateResultOrder(Int32 objectid, Int32 resultsorder, string text);

        /// <summary>
        /// Returns null when the call fails, so callers must check for null before reading tables.
        /// </summary>
        DataSet GetDataProperties(int objectId);

        /// <summary>
        /// Takes only the object and the report. The object subtype and action are fixed by the
        /// implementation, not chosen by the caller.
        /// </summary>
        bool UpdateReportProperties(int objectId, int reportId);
        bool SetPageDetails(int pageId, string customHeaderTags, string helpFile);        
        /// <summary>
        /// Takes the data view as well as the page, so the page type is set in the context of that
        /// data view.
        /// </summary>
        bool SetPageType(int dataViewId, int pageId, int pageType);

        DataSet GetHazmatFields(int dataViewId);
        bool SetObjectHazmatProperties(int objectId, int hazmatFlags);
        bool SetObjectDataSource(int objectId, int dataSourceId);
        bool SetObjectSearchDataView(int objectId, int dataViewId);
        bool SetObjectEditDataView(int objectId, int dataViewId);
        /// <summary>
        /// Works like SetObjectPageMoveProperties but has no target page id or page type. Only the
        /// window placement and maximized flag are stored.
        /// </summary>
        bool SetObjectPageMoveToUrlProperties(int objectId, bool moveToPageMaximized, int moveToPageTop, int moveToPageLeft, int moveToPageWidth, int moveToPageHeight);
        /// <summary>
        /// A moveToPageId of zero or less clears every move setting for the object, and the other
        /// arguments are ignored.
        /// </summary>
        bool SetObjectPageMoveProperties(int objectId, int moveToPageId, int moveToPageType, bool moveToPageMaximized, int moveToPageTop, int moveToPageLeft, int moveToPageWidth, int moveToPageHeight);
        bool DeleteReportParams(int reportId);
        bool DeleteReportParam(int paramId);
        bool DeleteList(int listId);
        bool DeleteListMapping(int listMappingId);
        /// <summary>
        /// When isGlobal is true, projectId is not sent. A zero project id goes in its place.
        /// </summary>
        bool UpdateList(int listId, int projectId, string name, bool isGlobal, bool sameValues, int databaseId, int dataViewId);
        bool UpdateButtonProperties(int objectId, string url, int action, bool isVisible);
        bool CreateTemplate(int pageId);
        bool DeletePage(int pageId);
        bool UpdateShowResults(int pageId, int showResults);
        bool UpdateCachePage(int pageId, int pageCache);
        bool RevertToTemplate(int pageId, int templateId);
        bool SetDataViewMapping(int dataViewId, int mapDataViewId);
        bool RenamePage(int pageId, string newName);
        /// <summary>
        /// Returns the new page id, or 0 when the page could not be added. Callers should treat 0
        /// as failure.
        /// </summary>
        int AddPage(int projectId, int dataViewId, string newName, int dataSourceID, int pageType);
        DataSet GetList(int listId);
        bool SetListMapping(int listMappingId, int listId, int mappingType, string fieldName, int fieldType, string fieldValue);
        DataSet GetListMappings(int listId);
        bool SetXmlMapping(int mappingId, int objectId, string xPath, string fieldValue, int fieldType);
        /// <summary>
        /// The xPath, controlReference and projectId arguments narrow the lookup. objectId is
        /// always sent as given.
        /// </summary>
        DataSet GetXmlMappings(int objectId, string xPath, string controlReference, int projectId);

        /// <summary>
        /// Call GetProject Stored Procedure, The Project Navigator uses the same stored procedure.
        /// </summary>
        /// <returns>Dataset of all the projects in the database</returns>
        DataSet GetProjects();

        /// <summary>
        /// Call GetProjectPDEDatabaseIDs Stored Procedure
        /// </summary>
        /// <param name="sProjectIDs">ProjectID. Pass 0 for a GetAll call</param>
        /// <returns>DataSet containing all PDEDatabaseIDs linked to passed ProjectID(s)</returns>
        DataSet GetProjectPDEDatabaseIDs(Int32 nProjectID);
    }
}
