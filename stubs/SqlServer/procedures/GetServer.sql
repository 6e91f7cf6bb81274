-- SQL Server stand-in: the server's row (database version and batch track times).
SELECT * FROM [Server];
