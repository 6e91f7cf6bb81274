-- SQL Server stand-in: a new logged request when @LogRequestID is 0, else its response, stop time and success; @LogRequestID comes back as the row's ID.
INSERT INTO [Log Requests] (LogTransactionID, Description, Type, Request, Response, Level, Start, Stop, Success)
SELECT @LogTransactionID, @Description, @Type, @Request, @Response, @Level, @Start, @Stop, @Success WHERE COALESCE(@LogRequestID, 0) = 0;
UPDATE [Log Requests] SET Response = COALESCE(@Response, Response), Stop = COALESCE(@Stop, Stop), Success = COALESCE(@Success, Success)
WHERE ID = @LogRequestID;
SELECT CASE WHEN COALESCE(@LogRequestID, 0) = 0 THEN last_insert_rowid() ELSE @LogRequestID END AS [@LogRequestID];
