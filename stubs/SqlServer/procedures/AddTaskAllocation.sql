-- SQL Server stand-in: one task allocation.
INSERT INTO [Task Allocations] (TaskID, TaskTypeID, TenantID, ServerID, Parameters, Status, ScheduledTime)
VALUES (@TaskID, @TaskTypeID, @TenantID, @ServerID, @Parameters, @Status, @ScheduledTime);
