-- SQL Server stand-in: the task allocations of server @ServerID, or of all servers when it is NULL.
SELECT * FROM [Task Allocations] WHERE @ServerID IS NULL OR ServerID = @ServerID ORDER BY ID;
