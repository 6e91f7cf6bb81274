-- SQL Server stand-in: adds a user (@IsNewUser 1) or updates user @UserId; returns 1 (Success), -1 when another user has @Username, -2 when another has @Email; @UserId comes back as the user's ID.
DROP TABLE IF EXISTS temp.[SetUser Status];
CREATE TEMP TABLE [SetUser Status] AS SELECT CASE
    WHEN EXISTS (SELECT 1 FROM [Users] WHERE lower(UserName) = lower(@Username) AND (@IsNewUser = 1 OR ID <> @UserId)) THEN -1
    WHEN EXISTS (SELECT 1 FROM [Users] WHERE lower(Email) = lower(@Email) AND (@IsNewUser = 1 OR ID <> @UserId)) THEN -2
    ELSE 1 END AS Status;
INSERT INTO [Users] (UserName, Email, Phone, JobTitle, Department, FullName, Enabled, IsGroup, HazardousEnabled, HazardousShowNotification,
    ProfileID, LocationID, ProfileToken, CostCenterID, Role, AccountCodeID, CompanyCodeID, TimezoneID, LocalizationID, IPAddress, LastActivity)
SELECT @Username, @Email, @PhoneNumber, @JobTitle, @Department, @FullName, @Enabled, @IsGroup, @HazardousEnabled, @HazardousShowNotification,
    @ProfileID, @LocationID, @ProfileToken, @CostCenterID, @Role, @AccountCodeID, @CompanyCodeID, @TimezoneID, @LocalizationID, @IPAddress, @LastActivity
FROM temp.[SetUser Status] WHERE Status = 1 AND @IsNewUser = 1;
UPDATE [Users] SET UserName = @Username, Email = @Email, Phone = @PhoneNumber, JobTitle = @JobTitle, Department = @Department, FullName = @FullName,
    Enabled = @Enabled, IsGroup = @IsGroup, HazardousEnabled = @HazardousEnabled, HazardousShowNotification = @HazardousShowNotification,
    ProfileID = @ProfileID, LocationID = @LocationID, ProfileToken = @ProfileToken, CostCenterID = @CostCenterID, Role = @Role,
    AccountCodeID = @AccountCodeID, CompanyCodeID = @CompanyCodeID, TimezoneID = @TimezoneID, LocalizationID = @LocalizationID,
    IPAddress = @IPAddress, LastActivity = @LastActivity
WHERE ID = @UserId AND @IsNewUser = 0 AND (SELECT Status FROM temp.[SetUser Status]) = 1;
SELECT Status AS [@RETURN_VALUE], CASE WHEN Status = 1 AND @IsNewUser = 1 THEN last_insert_rowid() ELSE @UserId END AS [@UserId]
FROM temp.[SetUser Status];
DROP TABLE temp.[SetUser Status];
