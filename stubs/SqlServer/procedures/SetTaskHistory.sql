-- SQL Server stand-in: adds a task history row when @ID is 0 or NULL, else updates row @ID; @ID comes back as the row's ID.
INSERT INTO [Task History] (TaskID, ServerName, Started, Finished, Duration)
SELECT @TaskID, @ServerName, @Started, @Finished, @Duration WHERE COALESCE(@ID, 0) = 0;
UPDATE [Task History] SET TaskID = @TaskID, ServerName = @ServerName, Started = @Started, Finished = @Finished, Duration = @Duration
WHERE ID = @ID;
SELECT CASE WHEN COALESCE(@ID, 0) = 0 THEN last_insert_rowid() ELSE @ID END AS [@ID];
