/*
 * Checks what Install.Instance reads from the install that the SampleInstall fixture prepares: the
 * install path found through the registry copy, the connection string, and the FTP proxy, web
 * proxy and shipment server settings. It also checks that the connection string left in
 * Configuration.xml was moved into Applications.xml.
 */
using System.IO;
using Telrino.Configuration;
using Xunit;

namespace Telrino.Tests
{
    [Collection(SampleInstall.Collection)]
    public class InstallTests
    {
        private readonly SampleInstall sample;

        public InstallTests(SampleInstall sample)
        {
            this.sample = sample;
        }

        [Fact]
        public void InstallImportsTheConnectionStringAndReadsTheProxySettings()
        {
            Install install = Install.Instance;

            Assert.Equal(sample.InstallDir, install.ProductInfo.InstallPath);
            Assert.Equal(sample.ConnectionString, install.ProductInfo.ConnectionString);
            // Loading Applications.xml again shows the import was written to disk, not only held
            // in memory; the next assertion shows Configuration.xml was then removed.
            Assert.Equal(sample.ConnectionString, new ProductInfo(Path.Combine(sample.InstallDir, "Applications.xml")).ConnectionString);
            Assert.False(File.Exists(Path.Combine(sample.InstallDir, "Configuration.xml")));

            Assert.Equal("127.0.0.1 (Socks5)", install.FtpProxy.ToString());
            Assert.Equal(1080, install.FtpProxy.Port);
            Assert.Equal(("ftpuser", "ftppass"), (install.FtpProxy.Username, install.FtpProxy.Password));
            Assert.Equal(("http://127.0.0.1:3128", "webuser", "webpass"), (install.WebProxy.Uri, install.WebProxy.Username, install.WebProxy.Password));
            Assert.Equal("shipping.localhost", install.ShipmentServer);
            Assert.True(install.UseSSLWithShipmentServer);
        }
    }
}
