-- SQL Server stand-in: adds one field of a form to page @PageID.
INSERT INTO [Page Forms] (PageID, Form, FormName, Submit, SubType, Name, Value)
VALUES (@PageID, @Form, @FormName, @Submit, @SubType, @Name, @Value);
