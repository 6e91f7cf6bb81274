/*
 * Runs a console tool end to end against a SQL server started by the test and a registered sample
 * install, then checks what it wrote. Each test calls Run, which seeds the Main, Tenant1 and
 * Tenant2 catalogs. Run then deletes the connector Web.Config unless asked to keep it, lets an
 * optional prepare callback alter the install, and starts the exe under mono. Once the exe exits
 * with code zero, Run passes its output to the test's check. Checks read values back through
 * Scalar and AssertCarrierFunctions. Each run uses its own data directory, deleted in a finally
 * block, so tests share no catalog state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SqlServerStandIn;
using Telrino.Classes.Configuration;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>
    /// The UPS URI tool as a user runs it: the built exe under mono, on a registered copy of the
    /// sample install whose databases are catalogs of a stand-in of the test's own.
    /// </summary>
    [Collection(SampleInstall.Collection)]
    public class ToolTests
    {
        /// <summary>
        /// Expected value of an updated setting; the connector and database tests both compare
        /// against it.
        /// </summary>
        const string Live = "https://onlinetools.ups.com/ups.app/xml";
        const string LandedCostLive = "https://onlinetools.ups.com/webservices/LandedCost";
        /// <summary>
        /// Relative to the install directory; Run deletes this file unless connector is true, and
        /// its presence decides which branch the tool takes.
        /// </summary>
        const string ConnectorConfig = @"Shipment Server/Web Site/Connectors/UPS/Web.Config";

        [Fact]
        public void ConnectorBranchWritesTheConnectorConfigAndTheMainCarrierFunctions()
        {
            // connector is true, so the Web.Config stays and gets the new URIs, while Main's
            // setting 82 is expected to hold a URI other than Live.
            Run(true, null, (output, server, sample) =>
            {
                var config = AppSettingsDocument.Get(Path.Combine(sample.InstallDir, ConnectorConfig));
                Assert.Equal(Live, config.GetAnyString("/configuration/appSettings/add[@key='Uri']/@value"));
                Assert.Equal(LandedCostLive, config.GetAnyString("/configuration/appSettings/add[@key='LandedCostUri']/@value"));
                AssertCarrierFunctions(server, "Main", true);
                Assert.Equal("https://www.ups.com/ups.app/xml", Scalar(server, "Main", "SELECT Value FROM [Settings] WHERE ID = 82"));
                Assert.EndsWith("Successfully update all settings" + Environment.NewLine + "Press any key to quit", output.TrimEnd());
            });
        }

        [Fact]
        public void DatabaseBranchUpdatesTheMainAndEveryTenantDatabase()
        {
            // connector is false, so the Web.Config is gone and every catalog's settings and
            // carrier functions are expected to change.
            Run(false, null, (output, server, sample) =>
            {
                foreach (string catalog in new[] { "Main", "Tenant1", "Tenant2" })
                {
                    Assert.Equal(Live, Scalar(server, catalog, "SELECT Value FROM [Settings] WHERE ID = 82"));
                    Assert.Equal(LandedCostLive, Scalar(server, catalog, "SELECT Value FROM [Settings] WHERE ID = 84"));
                    AssertCarrierFunctions(server, catalog, true);
                }
                Assert.Contains("Successfully update all settings", output);
            });
        }

        [Fact]
        public void AnUnreachableTenantFailsTheRunWhileTheOthersAreUpdated()
        {
            // Tenant2's row in Main points at loopback port 1 with a two-second connect timeout,
            // so that catalog can't be reached, yet Run still requires exit code 0.
            Run(false, "Data Source=127.0.0.1,1;Initial Catalog=Tenant2;User ID=sa;Password=standin;Connect Timeout=2", (output, server, sample) =>
            {
                Assert.Equal(Live, Scalar(server, "Main", "SELECT Value FROM [Settings] WHERE ID = 82"));
                Assert.Equal(Live, Scalar(server, "Tenant1", "SELECT Value FROM [Settings] WHERE ID = 82"));
                AssertCarrierFunctions(server, "Tenant1", true);
                // Tenant2 keeps its seeded non-live URI because the tool never connected to it.
                AssertCarrierFunctions(server, "Tenant2", false);
                Assert.Contains("Failed to update one or more settings, manual changes will be needed.", output);
            });
        }

        [Fact]
        public void AnInstallWithoutAConfigurationBlockIsUpdatedAndKeepsItsConfigurationXml()
        {
            Run(false, null, (output, server, sample) =>
            {
                foreach (string catalog in new[] { "Main", "Tenant1", "Tenant2" })
                    Assert.Equal(Live, Scalar(server, catalog, "SELECT Value FROM [Settings] WHERE ID = 82"));
                Assert.EndsWith("Successfully update all settings" + Environment.NewLine + "Press any key to quit", output.TrimEnd());
                Assert.True(File.Exists(Path.Combine(sample.InstallDir, "Configuration.xml")));
            }, sample =>
            {
                string applications = Path.Combine(sample.InstallDir, "Applications.xml");
                XDocument doc = XDocument.Load(applications);
                doc.Descendants("Configuration").Remove();
                doc.Save(applications);
                new XElement("Configuration", new XElement("ConnectionString", sample.ConnectionString))
                    .Save(Path.Combine(sample.InstallDir, "Configuration.xml"));
                File.Delete(Path.Combine(sample.InstallDir, @"Shipment Server/Web Site/Services/Web.Config"));
            });
        }

        /// <summary>
        /// Runs the tool on fresh catalogs; tenantTwo, when given, is Tenant Two's connection string,
        /// and prepare, when given, changes the install before the run.
        /// </summary>
        static void Run(bool connector, string tenantTwo, Action<string, TdsServer, SampleInstall> check, Action<SampleInstall> prepare = null)
        {
            // A random name keeps repeated or parallel runs from sharing a data directory.
            string data = Path.Combine(Path.GetTempPath(), "telrino-tool-" + Path.GetRandomFileName());
            var server = new TdsServer(data);
            server.Start();
            try
            {
                // tenant.sql goes into all three catalogs, then main.sql into Main only, and the
                // Tenants update must come after main.sql has run.
                string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed");
                foreach (var catalog in new[] { "Main", "Tenant1", "Tenant2" })
                    server.Seed(catalog, Path.Combine(seed, "tenant.sql"));
                server.Seed("Main", Path.Combine(seed, "main.sql"));
                if (tenantTwo != null)
                    Scalar(server, "Main", "UPDATE [Tenants] SET ConnectionString = @p0 WHERE ID = 3", tenantTwo);

                // The sample is disposed before the finally block stops the server.
                using (var sample = SampleInstall.ForProcess(server.Port))
                {
                    if (!connector)
                        File.Delete(Path.Combine(sample.InstallDir, ConnectorConfig));
                    prepare?.Invoke(sample);
                    // The exe path is quoted so a base directory containing spaces stays one
                    // argument.
                    var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UPS_API_URL_Change_July_2016.exe") + "\"")
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                    };
                    // MONO_IOMAP=all makes mono map path case and backslashes, and
                    // MONO_REGISTRY_PATH points its registry emulation at the sample's registry.
                    start.EnvironmentVariables["MONO_IOMAP"] = "all";
                    start.EnvironmentVariables["MONO_REGISTRY_PATH"] = sample.RegistryPath;
                    using (var tool = Process.Start(start))
                    {
                        // The empty line answers the tool's final "Press any key to quit" prompt;
                        // it is sent before ReadToEnd, which would otherwise wait on a tool that
                        // never exits.
                        tool.StandardInput.WriteLine();
                        string output = tool.StandardOutput.ReadToEnd();
                        // Waits up to 60000 ms, i.e. one minute.
                        Assert.True(tool.WaitForExit(60000), "the tool did not exit");
                        Assert.Equal(0, tool.ExitCode);
                        Assert.Contains("Detected Version: 7.4.2", output);
                        check(output, server, sample);
                    }
                }
            }
            finally
            {
                server.Stop();
                Directory.Delete(data, true);
            }
        }

        static void AssertCarrierFunctions(TdsServer server, string catalog, bool live)
        {
            // live selects which URI carrier function 1 must hold.
            Assert.Equal(live ? "https://onlinetools.ups.com/ups.app/xml/Rate" : "https://www.ups.com/ups.app/xml/Rate",
                Scalar(server, catalog, "SELECT Uri FROM [Carrier Functions] WHERE ID = 1"));
            // Rows of other carriers must stay unchanged; only the first such row is read.
            Assert.Equal("https://www.ups.com/other/Rate", Scalar(server, catalog, "SELECT Uri FROM [Carrier Functions] WHERE CarrierID <> 3"));
        }

        /// <summary>The first value that SQL reads from a catalog of the stand-in.</summary>
        static object Scalar(TdsServer server, string catalog, string sql, params object[] values)
        {
            // Pooling=false opens a fresh connection per call, so none outlives server.Stop;
            // FirstOrDefault yields null when the SQL returns no rows, as for the UPDATE in Run.
            return StandIn.Sql("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=" + catalog + ";User ID=sa;Password=standin;Pooling=false", sql, values)
                .Select(row => row[0]).FirstOrDefault();
        }
    }
}
