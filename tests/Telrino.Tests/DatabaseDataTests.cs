/*
 * Drives Database members against a new catalog per test from StandIn.NewCatalog, seeding rows
 * with StandIn.Sql and checking the DataSets, output-parameter results and status codes that come
 * back. Other tests check how dates are converted for a user's time zone and culture. Some cover
 * per-request caching through an HttpContext and rollback when a command throws DatabaseException.
 * The last checks the logged fallback values given when procedures fail. Because each test builds
 * its own catalog, rows from one test never reach another.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using Telrino.Classes.Logger;
using Telrino.Data;
using Telrino.Models;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>The DatabaseCore paths, each through public Database members on the stand-in.</summary>
    [Collection(SampleInstall.Collection)]
    public class DatabaseDataTests
    {
        /// <summary>
        /// 1 July 2016 falls in daylight saving time, so New York is four hours behind UTC on this
        /// day.
        /// </summary>
        static readonly DateTime Day = new DateTime(2016, 7, 1);

        /// <summary>A shipment of the account with special service 65, closed at the given time.</summary>
        static void AddShipment(string cs, int id, int account, DateTimeOffset closed)
        {
            // One batch inserts the shipment and its special service row, with @p0 serving as both
            // the shipment ID and the link between them.
            StandIn.Sql(cs, "INSERT INTO [Shipments] (ID, AccountID, PackageReference, ClosedDate) VALUES (@p0, @p1, @p2, @p3); " +
                "INSERT INTO [Shipment Special Services] (ShipmentID, SpecialServiceID) VALUES (@p0, 65)", id, account, "PKG" + id, closed);
        }

        /// <summary>
        /// Package references from the first table, in the order the rows come back.
        /// </summary>
        static string[] References(DataSet ds) => ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["PackageReference"]).ToArray();

        [Fact]
        public void ShipmentsToManifestAndTheVersionComeBackAsDataSets()
        {
            string cs = StandIn.NewCatalog();
            var db = new Database(cs);
            StandIn.Sql(cs, "INSERT INTO [Server] (DatabaseVersion) VALUES ('7.4.1')");
            // Shipments 1 to 3 belong to account 1 and close at 9:00, 15:00 and 20:00, shipment 4
            // belongs to account 2, and shipment 5 below closes the next day.
            foreach (var s in new[] { Tuple.Create(1, 1, 9), Tuple.Create(2, 1, 15), Tuple.Create(3, 1, 20), Tuple.Create(4, 2, 9) })
                AddShipment(cs, s.Item1, s.Item2, new DateTimeOffset(Day.AddHours(s.Item3), TimeSpan.Zero));
            AddShipment(cs, 5, 1, new DateTimeOffset(Day.AddDays(1), TimeSpan.Zero));

            // With 23:00 on the day, account 1 yields PKG1 to PKG3, leaving out account 2's PKG4
            // and the next day's PKG5.
            Assert.Equal(new[] { "PKG1", "PKG2", "PKG3" }, References(db.GetShipmentsToManifest(1, Day.AddHours(23))));
            db.SetShipmentsAsManifested(1, 70, Day.AddHours(16));
            // Marking up to 16:00 manifested PKG1 and PKG2, so only PKG3 at 20:00 remains, even
            // though midnight of the day is passed here.
            Assert.Equal(new[] { "PKG3" }, References(db.GetShipmentsToManifest(1, Day)));
            Assert.Equal("7.4.1", db.Version);
        }

        [Fact]
        public void SettingsAreAddedUpdatedReadAndDeletedThroughOutputParameters()
        {
            var db = new Database(StandIn.NewCatalog("tenant.sql"));
            // The new settings' IDs come back through output parameters as 85 and 86.
            int first = db.SetSetting(0, 90, "First", "one"), second = db.SetSetting(0, 91, "Second", "two");
            Assert.Equal(new[] { 85, 86 }, new[] { first, second });
            Assert.Equal(second, db.UpdateSetting(second, "deux"));
            Assert.Equal("deux", db.GetSetting((SettingType)second, "none"));
            Assert.Equal(new[] { 82, 84, 85, 86 }, db.GetSettings(false).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["ID"])));
            // Five rows means three came with the catalog itself, the count the rollback test
            // relies on.
            Assert.Equal(5, db.GetSettings(true).Tables[0].Rows.Count);
            Assert.Equal(first, db.DeleteSetting(first));
            // Once the setting is deleted, the lookup falls back to the supplied default.
            Assert.Equal("none", db.GetSetting((SettingType)first, "none"));
        }

        [Fact]
        public void SetUserGivesTheStatusTheProcedureReturns()
        {
            var db = new Database(StandIn.NewCatalog());
            // Only the ID, the new-user flag, the name and the email vary, and the name also fills
            // a second argument.
            Func<int, bool, string, string, CreateUserStatus> set = (id, isNew, name, email) => db.SetUser(id, name, "555 0100", "Clerk",
                "Dispatch", null, null, true, false, false, name, null, email, null, 1, isNew, null, null, null, null, "127.0.0.1", Day);

            Assert.Equal(CreateUserStatus.Success, set(0, true, "alice", "alice@example.com"));
            // The name check ignores case, so ALICE clashes with alice.
            Assert.Equal(CreateUserStatus.DuplicateUserName, set(0, true, "ALICE", "other@example.com"));
            Assert.Equal(CreateUserStatus.DuplicateEmail, set(0, true, "bob", "alice@example.com"));
            // Updating user 1 with the new-user flag off succeeds under the taken name alice, now
            // with another email.
            Assert.Equal(CreateUserStatus.Success, set(1, false, "alice", "alice@example.org"));
        }

        [Fact]
        public void IsPackageVoidedReadsABitScalar()
        {
            string cs = StandIn.NewCatalog();
            StandIn.Sql(cs, "INSERT INTO [Packages] (ID, Voided) VALUES (1, 1), (2, 0)");
            var db = new Database(cs);
            // Package 3 has no row and reads as false, just like the unvoided package 2.
            Assert.Equal(new[] { true, false, false }, new[] { 1, 2, 3 }.Select(db.IsPackageVoided));
        }

        [Fact]
        public void DatesComeBackInTheUsersTimeZone()
        {
            string cs = StandIn.NewCatalog();
            // New York is the zone of the user set in Username below.
            StandIn.Sql(cs, "INSERT INTO [User Time Zones] (Username, TimeZoneName) VALUES ('zoned', 'America/New_York')");
            AddShipment(cs, 1, 1, new DateTimeOffset(Day.AddHours(14), TimeSpan.Zero));
            AddShipment(cs, 2, 1, new DateTimeOffset(Day.AddHours(23.5), TimeSpan.FromHours(2)));
            var db = new Database(cs) { Username = "zoned" };

            DataTable shipments = db.GetShipmentsToManifest(1, Day).Tables[0];
            // The offset column comes back as a plain DateTime, already shifted into the user's
            // zone.
            Assert.Equal(typeof(DateTime), shipments.Columns["ClosedDate"].DataType);
            // 14:00 UTC is 10:00 in New York at UTC−4, and 23:30 at UTC+2 is 21:30 UTC, which is
            // 17:30 in New York.
            Assert.Equal(new[] { Day.AddHours(10), Day.AddHours(17.5) }, shipments.Rows.Cast<DataRow>().Select(r => (DateTime)r["ClosedDate"]));
            // The reverse direction adds the zone's offset: 10:00 in January at UTC−5 gives 15:00,
            // and 10:00 in July at UTC−4 gives 14:00.
            Assert.Equal(new DateTime(2016, 1, 15, 15, 0, 0), db.DateInUserTimeZone(new DateTime(2016, 1, 15, 10, 0, 0)));
            Assert.Equal(Day.AddHours(14), db.DateInUserTimeZone(Day.AddHours(10)));
        }

        [Fact]
        public void InAWebRequestCachedMembersCallTheServerOnce()
        {
            string cs = StandIn.NewCatalog("main.sql");
            // An HttpContext built in memory serves as the request the cached instance is bound
            // to.
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            string key = Guid.NewGuid().ToString();
            var cached = new Database(cs, context, key);
            var plain = new Database(cs);
            // Counting from this baseline keeps any earlier GetTenant calls out of the check.
            int calls = StandIn.Server.Calls("GetTenant");

            Assert.Equal("Master", cached.GetMaster().Name);
            Assert.Equal("Master", cached.GetMaster().Name);
            // Two reads through the cached instance cost one server call.
            Assert.Equal(calls + 1, StandIn.Server.Calls("GetTenant"));
            plain.GetMaster();
            plain.GetMaster();
            // Without a context, each call reaches the server, adding two.
            Assert.Equal(calls + 3, StandIn.Server.Calls("GetTenant"));
            // Another user's dates are in another time zone: not the first user's cached set.
            new Database(cs, context, key) { Username = "zoned" }.GetMaster();
            Assert.Equal(calls + 4, StandIn.Server.Calls("GetTenant"));
        }

        [Fact]
        public void PageFormsAreAddedAndReadBack()
        {
            var db = new Database(StandIn.NewCatalog());
            Assert.True(db.AddPageForm(4, 1, "Search", true, "text", "Reference", "PKG1"));
            db.AddPageForm(4, 1, "Search", true, "check", "Voided", "1");
            db.AddPageForm(5, 2, "Other", false, "text", "Name", "x");
            // Only the two forms added with first argument 4 come back, in insert order; the one
            // added under 5 stays out.
            Assert.Equal(new[] { "Search Reference=PKG1", "Search Voided=1" },
                db.GetPageForms(4).Tables[0].Rows.Cast<DataRow>().Select(r => r["FormName"] + " " + r["Name"] + "=" + r["Value"]));
        }

        [Fact]
        public void AUsersDateIsReadAgainInTheTargetCultureWithItsTimeOfDay()
        {
            string cs = StandIn.NewCatalog();
            StandIn.Sql(cs, "INSERT INTO [Localizations] (ID, Culture) VALUES (1, 'en-GB'); INSERT INTO [Users] (UserName, LocalizationID) VALUES ('gb', 1)");
            var db = new Database(cs) { Username = "gb" };
            // Day and month swap between the cultures, so 4 March comes back as 3 April, with
            // 14:30 kept.
            Assert.Equal(new DateTime(2016, 4, 3, 14, 30, 0), db.ConvertFromUserDateTime(new DateTime(2016, 3, 4, 14, 30, 0)));
        }

        [Fact]
        public void AFailingCommandAskedToThrowRollsBackAndNamesItsParameters()
        {
            var db = new Database(StandIn.NewCatalog("tenant.sql"));
            db.BeginTransaction();
            Assert.Equal(85, db.SetSetting(0, 90, "Pending", "x"));
            int id;
            // This call is asked to throw, so the failure surfaces as a DatabaseException whose
            // message names the procedure and each parameter with its direction, type and value.
            var ex = Assert.Throws<DatabaseException>(() => db.AddContentMaterialExemption(7, "Battery", "Lithium", out id));
            Assert.Contains("StoredProcedure 'AddContentMaterialExemption'", ex.Message);
            Assert.Contains("@Name [Input String] 'Lithium'", ex.Message);
            // Three rows, as in a new catalog, show that the pending setting 85 was rolled back
            // when the command threw.
            Assert.Equal(3, db.GetSettings(true).Tables[0].Rows.Count);
        }

        [Fact]
        public void AFailingProcedureIsLoggedAndGivesNullFalseOrZero()
        {
            string cs = StandIn.NewCatalog("tenant.sql");
            Database db = TenantContext.Get(new Tenant { ID = 9, Name = "Broken", ConnectionString = cs }).Database;
            // Dropping these three tables makes the procedures that use them fail, while [Log
            // Events] remains to receive the log rows.
            StandIn.Sql(cs, "DROP TABLE [Settings]; DROP TABLE [Users]; DROP TABLE [Packages]");

            // Each failure yields a default: null for the DataSet, 0 for IDs and the status, and
            // false for the bit.
            Assert.Null(db.GetSettings(true));
            Assert.Equal(0, db.SetSetting(0, 90, "Lost", "x"));
            Assert.Equal(0, db.DeleteSetting(82));
            Assert.Equal(0, (int)db.SetUser(0, "carol", null, null, null, null, null, true, false, false, null, null, null, null, 1, true,
                null, null, null, null, null, Day));
            Assert.False(db.IsPackageVoided(1));
            string[] logged = StandIn.Sql(cs, "SELECT Content FROM [Log Events] ORDER BY ID").Select(r => (string)r[0]).ToArray();
            // Five calls fail but only four rows are logged, in call order, so the IsPackageVoided
            // failure adds none here.
            Assert.Equal(4, logged.Length);
            foreach (var logs in logged.Zip(new[] { "'GetSettingsTenant'", "'SetSetting'", "'DeleteSetting'", "'SetUser'" }, Tuple.Create))
                Assert.Contains(logs.Item2, logs.Item1);
        }
    }
}
