-- SQL Server stand-in: the localization (its Culture) of user @UserName.
SELECT l.* FROM [Localizations] l JOIN [Users] u ON u.LocalizationID = l.ID WHERE u.UserName = @UserName;
