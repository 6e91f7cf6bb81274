-- SQL Server stand-in: the account's shipments closed on the day of @ClosedDate, with special service @SpecialServiceID, not yet on an end of day manifest.
SELECT s.* FROM [Shipments] s
JOIN [Shipment Special Services] ss ON ss.ShipmentID = s.ID AND ss.SpecialServiceID = @SpecialServiceID
WHERE s.AccountID = @AccountID AND s.EndOfDayID IS NULL AND substr(s.ClosedDate, 1, 10) = substr(@ClosedDate, 1, 10)
ORDER BY s.ID;
