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

CREATE TABLE [Server] (
    DatabaseVersion nvarchar(50),
    BatchTrackTime1 int,
    BatchTrackTime2 int,
    BatchTrackTime3 int
);

CREATE TABLE [Shipments] (
    ID integer PRIMARY KEY,
    AccountID int NOT NULL,
    PackageReference nvarchar(100),
    ClosedDate datetimeoffset,
    EndOfDayID int
);

CREATE TABLE [Shipment Special Services] (
    ShipmentID int NOT NULL,
    SpecialServiceID int NOT NULL
);

CREATE TABLE [Packages] (
    ID integer PRIMARY KEY,
    Voided bit NOT NULL DEFAULT 0
);

CREATE TABLE [Servers] (
    ID integer PRIMARY KEY,
    HostName nvarchar(255) NOT NULL,
    LastCheckIn datetime,
    Scheduler bit NOT NULL DEFAULT 0,
    ProductVersion nvarchar(50)
);

CREATE TABLE [Task Types] (
    ID integer PRIMARY KEY,
    Name nvarchar(100),
    Description nvarchar(255),
    Category nvarchar(100),
    Priority int,
    Visible bit NOT NULL DEFAULT 1,
    TaskAssemblyBinding nvarchar(255)
);

CREATE TABLE [Tasks] (
    ID integer PRIMARY KEY,
    TaskTypeID int NOT NULL,
    AccountID int,
    UserID int,
    Enabled bit NOT NULL DEFAULT 1,
    RepeatInterval int,
    RunAt nvarchar(50),
    LastRun datetime,
    RepeatBy int,
    RepeatEvery int,
    StartsOn datetime,
    EndsOn datetime,
    RepeatOn nvarchar(50),
    RepeatFrequency int
);

CREATE TABLE [Task History] (
    ID integer PRIMARY KEY,
    TaskID int,
    ServerName nvarchar(255),
    Started datetimeoffset,
    Finished datetimeoffset,
    Duration int
);

CREATE TABLE [Task Allocations] (
    ID integer PRIMARY KEY,
    TenantID int NOT NULL,
    TaskID int,
    TaskTypeID int NOT NULL,
    ServerID int,
    Parameters nvarchar(4000),
    Status int NOT NULL,
    ScheduledTime datetime,
    ProcessID int
);

CREATE TABLE [Users] (
    ID integer PRIMARY KEY,
    UserName nvarchar(255) NOT NULL UNIQUE,
    Email nvarchar(255),
    Phone nvarchar(50),
    JobTitle nvarchar(100),
    Department nvarchar(100),
    FullName nvarchar(255),
    Enabled bit,
    IsGroup bit,
    HazardousEnabled bit,
    HazardousShowNotification bit,
    ProfileID int,
    LocationID int,
    ProfileToken nvarchar(255),
    CostCenterID int,
    Role int,
    AccountCodeID int,
    CompanyCodeID int,
    TimezoneID int,
    LocalizationID int,
    IPAddress nvarchar(100),
    LastActivity datetimeoffset,
    MemorableQuestion nvarchar(255),
    MemorableAnswer nvarchar(255),
    Password nvarchar(255)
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

CREATE TABLE [Page Forms] (
    ID integer PRIMARY KEY,
    PageID int NOT NULL,
    Form int,
    FormName nvarchar(255),
    Submit bit,
    SubType nvarchar(100),
    Name nvarchar(255),
    Value nvarchar(4000)
);

CREATE TABLE [Localizations] (
    ID integer PRIMARY KEY,
    Culture nvarchar(20)
);
