-- SQL Server stand-in: the tables of a catalog (the main database and each tenant's), in SQLite,
-- with the SQL Server types that the project's readers expect (see TdsType.FromDeclared).
CREATE TABLE [Tenants] (
    ID integer PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    HostName nvarchar(255) NOT NULL,
    ConnectionString nvarchar(1000) NOT NULL,
    Enabled bit NOT NULL DEFAULT 1,
    Priority int,
    DateCreated datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
    DateAllocated datetime,
    TenantType int,
    SqlServerID int NOT NULL DEFAULT 1
);

CREATE TABLE [Settings] (
    ID integer PRIMARY KEY,
    SettingTypeID int,
    Description nvarchar(255),
    Value nvarchar(4000),
    IsSystem bit NOT NULL DEFAULT 0
);

CREATE TABLE [Carrier Functions] (
    ID integer PRIMARY KEY,
    CarrierID int NOT NULL,
    Name nvarchar(100),
    Uri nvarchar(1000)
);

CREATE TABLE [User Time Zones] (
    Username nvarchar(255) PRIMARY KEY,
    TimeZoneName nvarchar(100) NOT NULL
);

CREATE TABLE [Log Events] (
    ID integer PRIMARY KEY,
    ApplicationName nvarchar(255),
    Time datetimeoffset,
    Description nvarchar(255),
    Type nvarchar(255),
    Content ntext,
    Level nvarchar(20),
    TransactionID int,
    UserName nvarchar(255),
    UserIP nvarchar(100),
    Success bit
);

CREATE TABLE [Log Transactions] (
    ID integer PRIMARY KEY,
    Description nvarchar(255),
    ParentID int,
    ApplicationName nvarchar(255),
    Start datetimeoffset,
    Stop datetimeoffset,
    UserName nvarchar(255),
    UserIP nvarchar(100)
);

CREATE TABLE [Log Requests] (
    ID integer PRIMARY KEY,
    LogTransactionID int,
    Description nvarchar(255),
    Type nvarchar(255),
    Request ntext,
    Response ntext,
    Level nvarchar(20),
    Start datetimeoffset,
    Stop datetimeoffset,
    Success bit
);
