/*
 * Loads an appSettings configuration file, rewrites two keys, saves it, and checks that a fresh
 * load sees the new values while other settings and connection strings are kept. The test writes
 * its own temporary file and deletes it in the finally block, even when an assertion fails.
 */
using System.IO;
using Telrino.Classes.Configuration;
using Xunit;

namespace Telrino.Tests
{
    /// <summary>
    /// Joining the SampleInstall collection makes xunit run this class one test at a time with the
    /// other classes in that collection, not in parallel with them.
    /// </summary>
    [Collection(SampleInstall.Collection)]
    public class ConnectorConfigTests
    {
        [Fact]
        public void ConnectorStepSetsBothUrisAndKeepsTheRestOfTheFile()
        {
            // A random name in the temp folder keeps repeated or concurrent runs from overwriting
            // each other's file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(path,
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""Uri"" value=""https://www.ups.com/ups.app/xml"" />
    <add key=""LandedCostUri"" value=""https://www.ups.com/webservices/LandedCost"" />
    <add key=""Other"" value=""kept"" />
  </appSettings>
  <connectionStrings>
    <add name=""mainConnectionString"" connectionString=""Data Source=127.0.0.1,1;Initial Catalog=Main"" />
  </connectionStrings>
</configuration>");
            try
            {
                AppSettingsDocument config = AppSettingsDocument.Get(path);
                // Reading a connection string before any edit shows that GetAnyString takes any
                // XPath, not only appSettings keys.
                Assert.Equal("Data Source=127.0.0.1,1;Initial Catalog=Main",
                    config.GetAnyString("/configuration/connectionStrings/add[@name='mainConnectionString']/@connectionString"));
                config.SetKey("Uri", "https://onlinetools.ups.com/ups.app/xml");
                config.SetKey("LandedCostUri", "https://onlinetools.ups.com/webservices/LandedCost");
                config.Save();

                // A second document loaded from disk, rather than the edited instance, checks what
                // Save really wrote.
                AppSettingsDocument reread = AppSettingsDocument.Get(path);
                Assert.Equal("https://onlinetools.ups.com/ups.app/xml", reread.GetAnyString("/configuration/appSettings/add[@key='Uri']/@value"));
                Assert.Equal("https://onlinetools.ups.com/webservices/LandedCost", reread.GetAnyString("/configuration/appSettings/add[@key='LandedCostUri']/@value"));
                Assert.Equal("kept", reread.GetAnyString("/configuration/appSettings/add[@key='Other']/@value"));
                Assert.Equal("Data Source=127.0.0.1,1;Initial Catalog=Main",
                    reread.GetAnyString("/configuration/connectionStrings/add[@name='mainConnectionString']/@connectionString"));
                // A document just read from disk must not report itself as modified.
                Assert.False(reread.IsModified);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
