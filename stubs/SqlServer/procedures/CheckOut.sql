-- SQL Server stand-in: removes the server @ServerID.
DELETE FROM [Servers] WHERE ID = @ServerID;
