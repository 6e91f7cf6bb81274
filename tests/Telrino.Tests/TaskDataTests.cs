/*
 * Runs the Database class against catalogs from StandIn.NewCatalog, using StandIn.Sql to seed rows
 * and to read back what was written. The four tests cover server check-in and scheduler handover,
 * reading tasks and writing task history and allocations, transactions with savepoints and a lost
 * connection, and batched bulk import of users. Each test builds its own Database, so no state
 * passes between tests. Within a test, each assertion depends on the calls before it, because the
 * expected IDs follow insertion order. Allocation and Users build the input rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Telrino.Data;
using Telrino.Models;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>
    /// Puts the class in the xUnit collection named by SampleInstall.Collection, so xUnit runs its
    /// tests one after another rather than in parallel with other tests in that collection.
    /// </summary>
    [Collection(SampleInstall.Collection)]
    public class TaskDataTests
    {
        [Fact]
        public void ServersCheckInAndOutAndTheFirstOneInSchedules()
        {
            // A catalog of its own keeps the IDs and server list asserted below from depending on
            // rows left by other tests.
            var db = new Database(StandIn.NewCatalog());
            Server first = db.CheckIn(60, new Server { HostName = "app1", ProductVersion = "5.1" });
            Server second = db.CheckIn(60, new Server { HostName = "app2", ProductVersion = "5.2" });
            // The first server to check in is expected to hold the scheduler role, and the later
            // one is not.
            Assert.True(first.Scheduler);
            Assert.False(second.Scheduler);
            // Checking in again under the same host name must return the existing row's ID rather
            // than add a row.
            Assert.Equal(first.ID, db.CheckIn(60, new Server { HostName = "app1", ProductVersion = "5.1" }).ID);

            var servers = db.GetServers().ToList();
            Assert.Equal(new[] { first.ID + " app1 5.1 True", second.ID + " app2 5.2 False" },
                servers.Select(s => $"{s.ID} {s.HostName} {s.ProductVersion} {s.Scheduler}"));
            // LastCheckIn is compared with the current UTC time, with one minute of leeway either
            // side.
            Assert.All(servers, s => Assert.InRange(s.LastCheckIn, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)));

            db.CheckOut(first.ID);
            // Once app1 has checked out, app2's next check-in takes over the scheduler role.
            Assert.True(db.CheckIn(60, new Server { HostName = "app2", ProductVersion = "5.2" }).Scheduler);
            Assert.Equal(new[] { "app2" }, db.GetServers().Select(s => s.HostName));

            // A check-in time kept with its offset is the same instant.
            StandIn.Sql(db.ConnectionString, "DROP TABLE [Servers]; CREATE TABLE [Servers] (ID integer PRIMARY KEY, HostName nvarchar(255), LastCheckIn datetimeoffset); " +
                "INSERT INTO [Servers] (HostName, LastCheckIn) VALUES ('app3', @p0)", new DateTimeOffset(2016, 7, 1, 10, 0, 0, TimeSpan.FromHours(2)));
            // The row is stored as 10:00 at +02:00, and GetServers must give back the same
            // instant: 10:00 minus 2 hours is 08:00 UTC.
            Assert.Equal(new DateTime(2016, 7, 1, 8, 0, 0), db.GetServers().Single().LastCheckIn.ToUniversalTime());
        }

        [Fact]
        public void TasksTheirHistoryAndAllocationsAreWrittenAndReadBack()
        {
            string cs = StandIn.NewCatalog();
            var lastRun = new DateTime(2016, 7, 1, 2, 0, 0);
            foreach (object[] row in new[] { new object[] { 1, "Purge", 5, "Tasks.Purge" }, new object[] { 2, "Import", 1, "Tasks.Import" } })
                StandIn.Sql(cs, "INSERT INTO [Task Types] (ID, Name, Priority, TaskAssemblyBinding) VALUES (@p0, @p1, @p2, @p3)", row);
            foreach (object[] row in new[] { new object[] { 1, 1, true, "02:00", DBNull.Value, DBNull.Value }, new object[] { 2, 2, false, "03:30", lastRun, 7 } })
                StandIn.Sql(cs, "INSERT INTO [Tasks] (ID, TaskTypeID, Enabled, RunAt, LastRun, UserID) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", row);
            var db = new Database(cs);

            // Task 1's LastRun is null, so the format yields nothing and its string ends in a bare
            // space.
            Assert.Equal(new[] { "1 Purge True ", "2 Import False 2016-07-01" },
                db.GetTasks().Select(t => $"{t.ID} {t.Type.Name} {t.Enabled} {t.LastRun:yyyy-MM-dd}"));
            Task task = db.GetTask(2);
            Assert.Equal(new object[] { 2, "03:30", 7, 2, "Tasks.Import", 1 },
                new object[] { task.ID, task.RunAt, task.UserID, task.Type.ID, task.Type.TaskAssemblyBinding, task.Type.Priority });
            Assert.Null(db.GetTask(3));
            Assert.Equal(new object[] { 2, "Import" }, new object[] { db.GetTaskType(2).ID, db.GetTaskType(2).Name });

            // An ID of 0 inserts a new history row and returns its new ID, here 1 and then 2.
            Assert.Equal(1, db.SetTaskHistory(0, 1, "app1", lastRun, null, null));
            Assert.Equal(2, db.SetTaskHistory(0, 2, "app1", lastRun, null, null));
            // A non-zero ID updates that row and returns the same ID; the next two checks show the
            // duration was stored and no third row was added.
            Assert.Equal(1, db.SetTaskHistory(1, 1, "app1", lastRun, lastRun.AddMinutes(2), 120));
            Assert.Equal(120, StandIn.Sql(cs, "SELECT Duration FROM [Task History] WHERE ID = @p0 AND Finished IS NOT NULL", 1)[0][0]);
            Assert.Equal(2, StandIn.Sql(cs, "SELECT COUNT(*) FROM [Task History]")[0][0]);

            db.AddTaskAllocations(new List<TaskAllocation> { Allocation(2, 1), Allocation(3, null) });
            db.AddTaskAllocation(Allocation(2, 2));
            // Allocation 2 (tenant 3) goes from no server to server 1, with status Running and its
            // parameters replaced by "full".
            db.UpdateTaskAllocation(2, 1, TaskStatus.Running, "full", 4321);
            Assert.Equal(new[] { "1 2 1 Idle nightly 2016-07-01", "2 3 1 Running full 2016-07-01", "3 2 2 Idle nightly 2016-07-01" },
                db.GetTaskAllocations().Select(a => $"{a.ID} {a.TenantID} {a.ServerID} {a.Status} {a.Parameters} {a.ScheduledTime:yyyy-MM-dd}"));
            // Filtering by server ID 1 gives allocation 1, set at creation, and allocation 2, set
            // by the update above.
            Assert.Equal(new[] { 1, 2 }, db.GetTaskAllocations(1).Select(a => a.ID));
            Assert.Empty(db.GetTaskAllocations(9));
        }

        [Fact]
        public void ATransactionCommitsItsWritesAndRollsThemBack()
        {
            // With one pooled connection, the calls after Commit and Rollback need the transaction's back.
            var db = new Database(StandIn.NewCatalog() + ";Max Pool Size=1");
            db.BeginTransaction();
            db.AddTaskAllocation(Allocation(1, null));
            // A second BeginTransaction while one is open must throw rather than nest.
            Assert.Throws<InvalidOperationException>(() => db.BeginTransaction());
            db.CreateSavepoint("second");
            db.AddTaskAllocation(Allocation(2, null));
            // Rolling back to the savepoint drops only tenant 2's row; tenant 1, written before
            // the savepoint, stays in the open transaction.
            db.Rollback("second");
            db.AddTaskAllocation(Allocation(3, null));
            db.Commit();
            // After the commit, tenants 1 and 3 remain.
            Assert.Equal(new[] { 1, 3 }, db.GetTaskAllocations().Select(a => a.TenantID));

            db.BeginTransaction();
            db.UpdateTaskAllocation(1, 5, TaskStatus.Completed, null, null);
            db.AddTaskAllocation(Allocation(4, null));
            db.Rollback();
            Assert.Equal(new[] { 1, 3 }, db.GetTaskAllocations().Select(a => a.TenantID));
            // The full rollback undoes both the insert of tenant 4 and the update of allocation 1,
            // so its ServerID stays null.
            Assert.Equal(new int?[] { null, null }, db.GetTaskAllocations().Select(a => a.ServerID));

            // A commit on a lost connection fails once, as a DatabaseException.
            using (var server = new SqlServerStandIn.TdsServer(StandIn.DataDir))
            {
                server.Start();
                // With pooling off, the transaction holds the only link to this server, so
                // stopping the server breaks it.
                var lost = new Database("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=Lost;User ID=sa;Password=standin;Pooling=false");
                lost.BeginTransaction();
                // Stopping the server between BeginTransaction and Commit means the commit meets a
                // dead connection.
                server.Stop();
                Assert.Throws<DatabaseException>(() => lost.Commit());
            }
        }

        [Fact]
        public void BulkImportAddsUsersInOneTransactionAndReportsProgress()
        {
            string cs = StandIn.NewCatalog();
            var db = new Database(cs);
            var copied = new List<long>();
            db.BulkCopyRowsAdded += (sender, e) => copied.Add(e.RowsCopied);
            db.BulkImportData(Users(0, 250), 100);
            // With batches of 100 and 250 rows, the progress event fires at 100 and 200 and not
            // for the last partial 50.
            Assert.Equal(new long[] { 100, 200 }, copied);
            Assert.Equal(250, StandIn.Sql(cs, "SELECT COUNT(*) FROM [Users]")[0][0]);
            // For user7, ProfileID is 7, LocationID is 1, Enabled is true, and HazardousEnabled is
            // true because 7 % 2 == 1; the bit columns come back as 1.
            Assert.Equal("user7@example.com|7|1|1|1", StandIn.Sql(cs, "SELECT Email || '|' || ProfileID || '|' || LocationID || '|' || Enabled || '|' || HazardousEnabled FROM [Users] WHERE UserName = @p0", "user7")[0][0]);

            // The last row's name is taken: the first two batches are sent, then all is undone
            // and the caller sees the failure.
            DataTable clash = Users(250, 250);
            // Column 0 is UserName, and "user0" already exists from the first import.
            clash.Rows[249][0] = "user0";
            Assert.Throws<SqlException>(() => db.BulkImportData(clash, 100));
            // The progress event fires for the first two batches of the failed import as well,
            // appending 100 and 200 again.
            Assert.Equal(new long[] { 100, 200, 100, 200 }, copied);
            Assert.Equal(250, StandIn.Sql(cs, "SELECT COUNT(*) FROM [Users]")[0][0]);
            // user250 is the first row of the failed import; its absence shows the sent batches
            // were undone too.
            Assert.Equal(0, StandIn.Sql(cs, "SELECT COUNT(*) FROM [Users] WHERE UserName = @p0", "user250")[0][0]);
        }

        /// <summary>
        /// Builds an allocation for task type 1, with "nightly" parameters and a fixed date, which
        /// the tests' expected strings rely on.
        /// </summary>
        static TaskAllocation Allocation(int tenantId, int? serverId)
        {
            return new TaskAllocation { TenantID = tenantId, TaskTypeID = 1, ServerID = serverId, Parameters = "nightly", ScheduledTime = new DateTime(2016, 7, 1) };
        }

        static DataTable Users(int first, int count)
        {
            var table = new DataTable();
            // Column types follow the names: IsGroup, Enabled and HazardousEnabled are bool,
            // ProfileID and LocationID are int, and the rest are string.
            foreach (string column in "UserName FullName Phone IsGroup Enabled Email JobTitle Department MemorableQuestion MemorableAnswer Password ProfileID LocationID HazardousEnabled".Split(' '))
                table.Columns.Add(column, column.StartsWith("Is") || column.EndsWith("Enabled") ? typeof(bool) : column.EndsWith("ID") ? typeof(int) : typeof(string));
            // Each row's values follow the column order above; ProfileID equals the row number and
            // HazardousEnabled is true for odd rows.
            for (int i = first; i < first + count; i++)
                table.Rows.Add("user" + i, "User " + i, "555-0" + i, false, true, "user" + i + "@example.com", "Clerk", "Shipping", "Pet?", "Rex", "hash" + i, i, 1, i % 2 == 1);
            return table;
        }
    }
}
