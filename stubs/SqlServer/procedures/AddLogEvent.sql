-- SQL Server stand-in: one row of the event log.
INSERT INTO [Log Events] (ApplicationName, Time, Description, Type, Content, Level, TransactionID, UserName, UserIP, Success)
VALUES (@ApplicationName, @Time, @Description, @Type, @Content, @Level, @TransactionID, @UserName, @UserIP, @Success);
