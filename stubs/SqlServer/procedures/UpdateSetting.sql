-- SQL Server stand-in: sets a setting's value; @ID comes back as the ID updated, 0 when none is.
UPDATE [Settings] SET Value = @Value WHERE ID = @ID;
SELECT CASE WHEN changes() > 0 THEN @ID ELSE 0 END AS [@ID];
