-- SQL Server stand-in: one setting by @ID.
SELECT * FROM [Settings] WHERE ID = @ID;
