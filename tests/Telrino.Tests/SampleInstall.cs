using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>
    /// The sample install (stubs/install) copied to a temp folder, its placeholders filled in, and
    /// registered as the product's installer would: InstallLocation under the product's Uninstall
    /// key, in a Mono registry store of its own (pass RegistryPath as MONO_REGISTRY_PATH).
    /// As the fixture of the collection below it serves Install.Instance, a process-wide
    /// singleton: it points this process's registry at the copy, and leaves the connection string
    /// in the install's Configuration.xml, which Install imports on its first load. Install finds
    /// nothing when it is first reached before this fixture (also through TelrinoLog's logging),
    /// and keeps nothing of a later one: so every test class belongs to the collection.
    /// </summary>
    public sealed class SampleInstall : IDisposable
    {
        public const string Collection = "SampleInstall";

        public static readonly string Stubs = FindStubs(AppDomain.CurrentDomain.BaseDirectory);

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "telrino-" + Path.GetRandomFileName());
        public string InstallDir => Path.Combine(Root, "install");
        public string RegistryPath => Path.Combine(Root, "registry");
        public string ConnectionString { get; }

        private readonly bool forThisProcess;

        /// <summary>
        /// The collection's install; its database is catalog Main of the in-process stand-in,
        /// seeded with the master, two tenants (catalogs Tenant1 and Tenant2) and their settings.
        /// </summary>
        public SampleInstall() : this(StandIn.Server.Port, true)
        {
            foreach (var seed in new[] { "Main=main.sql", "Main=tenant.sql", "Tenant1=tenant.sql", "Tenant2=tenant.sql" })
                StandIn.Server.Seed(seed.Split('=')[0], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed", seed.Split('=')[1]));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        /// <summary>A copy for a child process (the tool's exe), its database on the given port.</summary>
        public static SampleInstall ForProcess(int sqlPort) => new SampleInstall(sqlPort, false);

        private SampleInstall(int sqlPort, bool forThisProcess)
        {
            this.forThisProcess = forThisProcess;
            Copy(Path.Combine(Stubs, "install"), InstallDir, sqlPort);
            string applications = Path.Combine(InstallDir, "Applications.xml");
            XDocument doc = XDocument.Load(applications);
            XElement cs = doc.Descendants("Application").Single(a => a.Element("ID").Value == "21")
                .Element("Configuration").Element("ConnectionString");
            ConnectionString = cs.Value;
            if (forThisProcess)
            {
                cs.Remove();
                doc.Save(applications);
                new XElement("Configuration", new XElement("ConnectionString", ConnectionString))
                    .Save(Path.Combine(InstallDir, "Configuration.xml"));
            }

            string key = Path.Combine(RegistryPath, "LocalMachine", "software", "microsoft", "windows",
                "currentversion", "uninstall", "{de24fa24-ac42-4bcc-91ce-5ee4e50ef4bd}");
            Directory.CreateDirectory(key);
            new XElement("values", new XElement("value", new XAttribute("name", "InstallLocation"),
                new XAttribute("type", "string"), InstallDir)).Save(Path.Combine(key, "values.xml"));
        }

        public void Dispose()
        {
            if (forThisProcess)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
            Directory.Delete(Root, true);
        }

        private void Copy(string from, string to, int sqlPort)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.WriteAllText(Path.Combine(to, Path.GetFileName(file)), File.ReadAllText(file)
                    .Replace("@INSTALL_DIR@", InstallDir).Replace("@SQL_PORT@", sqlPort.ToString()));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)), sqlPort);
        }

        private static string FindStubs(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(dir, "stubs");
        }
    }

    [CollectionDefinition(SampleInstall.Collection)]
    public class SampleInstallCollection : ICollectionFixture<SampleInstall> { }
}
