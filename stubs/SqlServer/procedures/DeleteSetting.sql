-- SQL Server stand-in: deletes setting @ID.
DELETE FROM [Settings] WHERE ID = @ID;
