-- SQL Server stand-in: seed rows that every product database holds (Main, Tenant1, Tenant2).
INSERT INTO [Settings] (ID, SettingTypeID, Description, Value, IsSystem) VALUES
    (1, 1, 'LogLevel', 'Error', 1),
    (82, 82, 'UpsUriLive', 'https://www.ups.com/ups.app/xml', 0),
    (84, 84, 'UpsLandedCostUriLive', 'https://www.ups.com/webservices/LandedCost', 0);
INSERT INTO [Carrier Functions] (ID, CarrierID, Name, Uri) VALUES
    (1, 3, 'Rate', 'https://www.ups.com/ups.app/xml/Rate'),
    (2, 3, 'Ship', 'https://www.ups.com/ups.app/xml/ShipConfirm'),
    (3, 1, 'Rate', 'https://www.ups.com/other/Rate');
