-- SQL Server stand-in: the form fields of page @PageID, in the order they were added.
SELECT * FROM [Page Forms] WHERE PageID = @PageID ORDER BY ID;
