-- SQL Server stand-in: saves setting @ID, or adds a new one when there is none; @ID comes back as its ID.
UPDATE [Settings] SET SettingTypeID = @SettingTypeID, Description = @Description, Value = @Value WHERE ID = @ID;
INSERT INTO [Settings] (SettingTypeID, Description, Value) SELECT @SettingTypeID, @Description, @Value WHERE changes() = 0;
SELECT CASE WHEN changes() > 0 THEN last_insert_rowid() ELSE @ID END AS [@ID];
