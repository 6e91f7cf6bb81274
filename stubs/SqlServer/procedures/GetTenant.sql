-- SQL Server stand-in: a tenant by @ID, by @Identifier (its host name), or with neither the master.
SELECT * FROM [Tenants]
WHERE (@ID IS NOT NULL AND ID = @ID)
   OR (@ID IS NULL AND @Identifier IS NOT NULL AND lower(HostName) = lower(@Identifier))
   OR (@ID IS NULL AND @Identifier IS NULL AND TenantType IS NULL);
