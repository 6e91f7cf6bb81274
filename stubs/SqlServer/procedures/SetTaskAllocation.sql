-- SQL Server stand-in: sets a task allocation's server, status, parameters and process.
UPDATE [Task Allocations] SET ServerID = @ServerID, Status = @Status, Parameters = @Parameters, ProcessID = @ProcessID
WHERE ID = @ID;
