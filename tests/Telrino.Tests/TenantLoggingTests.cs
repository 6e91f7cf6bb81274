/*
 * Covers how TenantContext finds a tenant, and the logging that TenantContext and TelrinoLog write
 * to tenant and main databases, the log file and the event log. NewTenant and FreePort are shared
 * with the SOAP and WCF tests: NewTenant seeds a fresh catalog and sets its log level, and
 * FreePort finds a free loopback port. Web builds an HttpContext from a worker request that
 * answers a Host header, an optional TenantID header and an optional forms ticket whose user data
 * names a tenant host. Tests that change the shared Main catalog, the HTTP cache or environment
 * variables restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Telrino.Classes.Logger;
using Telrino.Configuration;
using Telrino.Data;
using Telrino.Models;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class TenantLoggingTests
    {
        internal static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port, and the listener is stopped so
            // that the caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A tenant context on a fresh tenant catalog whose log level (setting 1) is the given one.</summary>
        internal static TenantContext NewTenant(LogLevel level)
        {
            string cs = StandIn.NewCatalog("tenant.sql");
            // The level is stored as the enum's name, such as "Debug".
            StandIn.Sql(cs, "UPDATE [Settings] SET Value = @p0 WHERE ID = 1", level.ToString());
            // ID 9 and host tenant9.localhost are what the URI and logging assertions expect.
            return TenantContext.Get(new Tenant { ID = 9, Name = "Tenant Nine", HostName = "tenant9.localhost", ConnectionString = cs, Enabled = true });
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly string host, tenantId;
            public Request(string host, string tenantId) : base("/", Path.GetTempPath(), "default.aspx", "", TextWriter.Null)
            {
                this.host = host;
                this.tenantId = tenantId;
            }
            /// <summary>
            /// Only the Host header is answered; every other known header reads as absent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) => index == HeaderHost ? host : null;
            /// <summary>
            /// TenantID, when given, is the only unknown header the request reports.
            /// </summary>
            public override string[][] GetUnknownRequestHeaders() => tenantId == null ? new string[0][] : new[] { new[] { "TenantID", tenantId } };
        }

        private static HttpContext Web(string host, string tenantId = null, string ticketTenant = null)
        {
            var context = new HttpContext(new Request(host, tenantId));
            if (ticketTenant != null)
                context.User = new GenericPrincipal(new FormsIdentity(new FormsAuthenticationTicket(1, "ann", DateTime.Now, DateTime.Now.AddHours(1), false, ticketTenant)), new string[0]);
            return context;
        }

        [Fact]
        public void TenantContextIsFoundForTheMachineTheTicketTheHeadersAndTheHost()
        {
            // With no argument, Get resolves the master tenant on the Main catalog.
            TenantContext local = TenantContext.Get();
            Assert.True(local.Tenant.IsMaster);
            Assert.Contains("Initial Catalog=Main;", local.Database.ConnectionString);
            Assert.Equal("dbo", local.SchemaName);
            Assert.True(TenantContext.Master.Tenant.IsMaster);
            Assert.Equal("Tenant Two", TenantContext.Get("tenant2.localhost").Tenant.Name);
            // The string "2" resolves to Tenant One, while the host tenant2.localhost resolves to
            // Tenant Two.
            Assert.Equal("Tenant One", TenantContext.Get("2").Tenant.Name);

            string main = StandIn.ConnectionString("Main");
            // A disabled tenant (Enabled 0) is added so that lookups by name and by request must
            // return null for it; the finally block deletes it.
            StandIn.Sql(main, "INSERT INTO [Tenants] (ID, Name, HostName, ConnectionString, Enabled, TenantType) VALUES (50, 'Off', 'off.localhost', @p0, 0, 1)", main);
            try
            {
                // The ticket wins over both header and host: with host tenant1, header tenant1 and
                // ticket tenant2, the result is Tenant Two.
                Assert.Equal("Tenant Two", TenantContext.Get(Web("tenant1.localhost", "tenant1.localhost", "tenant2.localhost")).Tenant.Name);
                Assert.Equal("ann", TenantContext.Get(Web("localhost", null, "tenant2.localhost")).UserName);
                // With no ticket, the TenantID header wins over the host.
                Assert.Equal("Tenant One", TenantContext.Get(Web("tenant2.localhost", "tenant1.localhost")).Tenant.Name);
                TenantContext byHost = TenantContext.Get(Web("tenant2.localhost"));
                Assert.Equal("Tenant Two", byHost.Tenant.Name);
                // A host lookup leaves the Tenant in HttpRuntime.Cache under TenantContext_ plus
                // the host; the finally block clears those keys so that other tests start
                // uncached.
                Assert.Equal(byHost.Tenant.ID, ((Tenant)HttpRuntime.Cache.Get("TenantContext_tenant2.localhost")).ID);
                Assert.Null(TenantContext.Get("off.localhost"));
                Assert.Null(TenantContext.Get("nowhere.localhost"));
                Assert.Null(TenantContext.Get(Web("off.localhost")));
            }
            finally
            {
                StandIn.Sql(main, "DELETE FROM [Tenants] WHERE ID = 50");
                foreach (string host in new[] { "tenant1.localhost", "tenant2.localhost" })
                    HttpRuntime.Cache.Remove("TenantContext_" + host);
            }
        }

        [Fact]
        public void ATenantContextReadsItsSettingsAndLogsWhatFailsOnItsDatabase()
        {
            TenantContext tenant = NewTenant(LogLevel.Error);
            string cs = tenant.Database.ConnectionString;
            // Both settings use their SettingType value as ID; UseSSL True makes the ConnectShip
            // URI https.
            StandIn.Sql(cs, "INSERT INTO [Settings] (ID, SettingTypeID, Value) VALUES (@p0, @p0, 'ship.localhost'), (@p1, @p1, 'True')",
                (int)SettingType.ConnectShipHostName, (int)SettingType.ConnectShipUseSSL);
            Assert.Equal("https://ship.localhost/Progistics/XML_Processor/Server/XMLProcDLL.asp", tenant.ConnectShipUri.ToString());
            // Without a request body, the XML service URI is on the tenant's own host over http;
            // with a body and a TransactionID set, it is on the install's shipment server over
            // https with TransactionID in the query.
            Assert.Equal("http://tenant9.localhost/ShipmentServer/Services/XmlService.aspx", tenant.GetXmlServiceUri().ToString());
            tenant.Logger.TransactionID = 5;
            Assert.Equal("https://shipping.localhost/ShipmentServer/Services/XmlService.aspx?TransactionID=5",
                tenant.GetXmlServiceUri("<TelrinoRateRequest/>").ToString());

            // With no row for the user the zone is UTC; an unknown zone ID falls back to the local
            // zone and logs a TimeZoneNotFoundException at Error.
            Assert.Equal("UTC", tenant.GetUserTimezone().Id);
            StandIn.Sql(cs, "INSERT INTO [User Time Zones] VALUES (@p0, 'Nowhere/Zone')", Environment.UserName);
            Assert.Equal(TimeZoneInfo.Local, tenant.GetUserTimezone());
            Assert.Equal("System.TimeZoneNotFoundException", StandIn.Sql(cs, "SELECT Type FROM [Log Events] WHERE Level = 'Error'").Single()[0]);

            // A tenant whose database is down: its own logging of the failures ends in the event log.
            TenantContext down = TenantContext.Get(new Tenant { ID = 8, Enabled = true,
                ConnectionString = "Data Source=127.0.0.1," + FreePort() + ";Initial Catalog=Down;User ID=sa;Password=standin;Connect Timeout=1" });
            // The port has nothing listening and Connect Timeout=1 keeps each failure short; the
            // calls still return fallbacks: the local zone and no ConnectShip URI.
            Assert.Equal(TimeZoneInfo.Local, down.GetUserTimezone());
            Assert.Null(down.ConnectShipUri);
        }

        [Fact]
        public void StaticLoggingWritesTheLogFileAndTheEventsThatPassTheMainDatabasesLevel()
        {
            string main = StandIn.ConnectionString("Main"), mark = Guid.NewGuid().ToString("N");
            string install = Install.Instance.ProductInfo.InstallPath, events = Path.Combine(install, "EventLog");
            // Main's level is raised to Warn here and set to Error again in finally, and the next
            // assertion shows TelrinoLog.LogLevel reads it.
            StandIn.Sql(main, "UPDATE [Settings] SET Value = 'Warn' WHERE ID = 1");
            // A local: path makes Mono's EventLog write files under the install's EventLog folder,
            // which the last assertion searches.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + events);
            try
            {
                Assert.Equal(LogLevel.Warn, TelrinoLog.LogLevel);
                TelrinoLog.WriteLine("line " + mark);
                TelrinoLog.WriteEvent("Named", "info " + mark, LogLevel.Info);
                TelrinoLog.WriteWarning("warning " + mark);
                TelrinoLog.WriteException(new InvalidOperationException("failure " + mark));
                TelrinoLog.WriteEventLogOnly("event log " + mark);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                StandIn.Sql(main, "UPDATE [Settings] SET Value = 'Error' WHERE ID = 1");
            }

            // Only the warning and the exception pass Main's Warn level into Log Events, both
            // described "Event"; the mark is removed so the rows compare as fixed text.
            var rows = StandIn.Sql(main, "SELECT Level, Description, Type, Content FROM [Log Events] WHERE Content LIKE @p0 ORDER BY ID", "%" + mark + "%");
            Assert.Equal(new[] { "Warn Event  warning ", "Error Event System.InvalidOperationException System.InvalidOperationException: failure " },
                rows.Select(r => string.Join(" ", r).Replace(mark, "")));

            // The log file takes every write except the event-log-only one, which appears only in
            // the event log files.
            string file = File.ReadAllText(Path.Combine(install, "Logs", "Telrino.log"));
            foreach (string line in new[] { "line ", "info ", "warning ", "Exception:-\r\nSystem.InvalidOperationException: failure " })
                Assert.Contains(line + mark, file);
            Assert.DoesNotContain("event log " + mark, file);
            Assert.Contains("event log " + mark, string.Concat(Directory.GetFiles(events, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText)));
        }

        [Fact]
        public void ATenantsLoggerWritesTransactionsRequestsAndEventsThatPassItsLevel()
        {
            TenantContext tenant = NewTenant(LogLevel.Info);
            string cs = tenant.Database.ConnectionString;
            TelrinoLog log = tenant.Logger;

            // WriteTransaction returns the new ID and also sets TransactionID, which every later
            // event row is expected to carry.
            int transaction = log.WriteTransaction("Rate shop");
            Assert.Equal(transaction, log.TransactionID);
            int request = log.WriteTransactionRequest("Rate", "<TelrinoRateRequest/>", LogLevel.Info, "XML");
            log.WriteTransactionResponse(request, "<TelrinoRateResponse><Status><Code>1</Code></Status></TelrinoRateResponse>");
            log.WriteTransactionRequestAndResponse("Ship", "<a/>", "<b/>", DateTime.Now, DateTime.Now, LogLevel.Info);
            // A request written at its default level is below this tenant's Info, so it is not
            // stored and returns 0; the Debug pair and event below are dropped the same way.
            Assert.Equal(0, log.WriteTransactionRequest("Debug request", "<c/>"));
            log.WriteTransactionRequestAndResponse("Debug pair", "<c/>", "<d/>", DateTime.Now, DateTime.Now);
            log.WriteTransactionEvent("info content", "Info event", LogLevel.Info);
            log.WriteTransactionEvent("debug content", "Debug event");
            // Logged at Warn, the exception is still stored with Level "Error", as asserted below.
            log.WriteTransactionException(new ArgumentException("bad"), "while rating", LogLevel.Warn);

            // The builder collects lines and stores them once: the second WriteTransactionEvent
            // adds no row, and a builder at Debug level stays inactive on this Info tenant and
            // writes nothing.
            var builder = new LogBuilder(tenant, LogLevel.Info);
            builder.AppendLine("first");
            builder.AppendFormatAndLine("second {0}", 2);
            builder.WriteTransactionEvent("Built");
            builder.WriteTransactionEvent("Built again");
            var quiet = new LogBuilder(tenant, LogLevel.Debug);
            quiet.AppendLine("not kept");
            quiet.WriteTransactionEvent("Quiet");
            Assert.False(quiet.IsActive);

            Assert.Equal(new object[] { "Rate shop", log.ApplicationName, Environment.UserName, Environment.MachineName },
                StandIn.Sql(cs, "SELECT Description, ApplicationName, UserName, UserIP FROM [Log Transactions] WHERE ID = @p0", transaction).Single());
            // Success is True after the response was written to the request, and empty for the
            // pair written in one call.
            Assert.Equal(new[] { "Rate XML Info True 1", "Ship  Info  1" },
                StandIn.Sql(cs, "SELECT Description, Type, Level, Success, LogTransactionID = @p0 FROM [Log Requests] ORDER BY ID", transaction)
                    .Select(r => string.Join(" ", r)));
            var logged = StandIn.Sql(cs, "SELECT Description, Type, Level, Content, TransactionID FROM [Log Events] ORDER BY ID");
            Assert.Equal(new[] { "Info event", "Exception", "Built" }, logged.Select(r => r[0]));
            Assert.Equal(new object[] { "Event", "System.ArgumentException", "Event" }, logged.Select(r => r[1]));
            Assert.All(logged, r => Assert.Equal(transaction, r[4]));
            // Exception content is the given text, a blank line, then the exception's own text.
            Assert.StartsWith("while rating\r\n\r\nSystem.ArgumentException: bad", (string)logged[1][3]);
            Assert.Equal("Error", logged[1][2]);
            // The built content is each line followed by a newline, then one more newline, which
            // joining with two trailing empty parts reproduces.
            Assert.Equal(string.Join(Environment.NewLine, "first", "second 2", "", ""), logged[2][3]);
        }
    }
}
