-- SQL Server stand-in: the settings; the system ones only when @IncludeSystem is 1.
SELECT * FROM [Settings] WHERE @IncludeSystem = 1 OR IsSystem = 0 ORDER BY ID;
