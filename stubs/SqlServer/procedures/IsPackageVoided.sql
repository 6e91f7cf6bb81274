-- SQL Server stand-in: whether package @PackageID is voided (no row when there is no such package).
SELECT Voided FROM [Packages] WHERE ID = @PackageID;
