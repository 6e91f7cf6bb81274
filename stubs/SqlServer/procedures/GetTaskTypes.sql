-- SQL Server stand-in: every task type.
SELECT * FROM [Task Types] ORDER BY ID;
