-- SQL Server stand-in: seed rows of the main database (catalog Main). $(Port) is the stand-in's port.
INSERT INTO [Tenants] (ID, Name, HostName, ConnectionString, Enabled, Priority, DateCreated, TenantType, SqlServerID) VALUES
    (1, 'Master', 'localhost', 'Data Source=127.0.0.1,$(Port);Initial Catalog=Main;User ID=sa;Password=standin', 1, NULL, '2016-07-01 00:00:00', NULL, 1),
    (2, 'Tenant One', 'tenant1.localhost', 'Data Source=127.0.0.1,$(Port);Initial Catalog=Tenant1;User ID=sa;Password=standin', 1, 1, '2016-07-01 00:00:00', 1, 1),
    (3, 'Tenant Two', 'tenant2.localhost', 'Data Source=127.0.0.1,$(Port);Initial Catalog=Tenant2;User ID=sa;Password=standin', 1, 2, '2016-07-01 00:00:00', 1, 1);
