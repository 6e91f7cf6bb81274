-- SQL Server stand-in: puts the account's shipments closed by @ClosedDate, not yet manifested, on end of day @EndOfDayID.
UPDATE [Shipments] SET EndOfDayID = @EndOfDayID
WHERE AccountID = @AccountID AND EndOfDayID IS NULL AND datetime(ClosedDate) <= datetime(@ClosedDate);
