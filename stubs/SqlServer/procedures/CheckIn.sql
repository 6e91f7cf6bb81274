-- SQL Server stand-in: adds or refreshes server @HostName; @ID is its row, @Scheduler 1 if it schedules (the first one in, until it checks out or goes 2 x @CheckInFrequency seconds without a check-in).
INSERT INTO [Servers] (HostName) SELECT @HostName WHERE NOT EXISTS (SELECT 1 FROM [Servers] WHERE HostName = @HostName);
UPDATE [Servers] SET ProductVersion = @ProductVersion, LastCheckIn = datetime('now') WHERE HostName = @HostName;
UPDATE [Servers] SET Scheduler = (HostName = @HostName)
WHERE NOT EXISTS (SELECT 1 FROM [Servers] WHERE Scheduler = 1 AND HostName <> @HostName
                  AND LastCheckIn >= datetime('now', '-' || (2 * @CheckInFrequency) || ' seconds'));
SELECT ID AS [@ID], Scheduler AS [@Scheduler] FROM [Servers] WHERE HostName = @HostName;
