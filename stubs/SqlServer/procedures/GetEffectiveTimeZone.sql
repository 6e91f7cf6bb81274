-- SQL Server stand-in: the user's time zone (an IANA id on this machine), UTC when none is set.
SELECT COALESCE((SELECT TimeZoneName FROM [User Time Zones] WHERE Username = @Username), 'UTC') AS TimeZoneName;
