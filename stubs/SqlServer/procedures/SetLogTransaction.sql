-- SQL Server stand-in: a new log transaction when @TransactionID is 0, else its stop time; @TransactionID comes back as the row's ID.
INSERT INTO [Log Transactions] (Description, ParentID, ApplicationName, Start, Stop, UserName, UserIP)
SELECT @Description, @ParentID, @ApplicationName, @Start, @Stop, @UserName, @UserIP WHERE COALESCE(@TransactionID, 0) = 0;
UPDATE [Log Transactions] SET Stop = COALESCE(@Stop, Stop) WHERE ID = @TransactionID;
SELECT CASE WHEN COALESCE(@TransactionID, 0) = 0 THEN last_insert_rowid() ELSE @TransactionID END AS [@TransactionID];
