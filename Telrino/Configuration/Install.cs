/*
 * Gathers install-time settings for one fixed installer product code. MsiProductInfo looks up the
 * install folder, first through msi.dll and then through two Uninstall registry keys. Install
 * loads ProductInfo from Applications.xml in that folder and imports a connection string from
 * Configuration.xml when none is set. It then reads the appSettings of two Web.Config files to
 * fill the FTP proxy, web proxy and shipment server values. Any exception in that chain is logged,
 * and the later properties stay null or false. Install.Instance rebuilds the singleton while
 * ProductInfo has no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using Telrino.Classes.Logger;
using System.Diagnostics;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using Telrino.Classes;

namespace Telrino.Configuration {
    /// <summary>
    /// Holds the FTP proxy host as a Uri, so Host and Port come from Uri parsing.
    /// </summary>
    public class FtpProxy {

        private FtpProxy() { }

        /// <summary>
        /// A null or empty host leaves Uri null, so IsConfigured is false, Host is null and Port is
        /// 0.
        /// </summary>
        public FtpProxy(string hostName) {
            if (!string.IsNullOrEmpty(hostName)) Host = hostName;
        }

        private Uri Uri { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public FtpProxyType Type { get; set; }

        public bool IsConfigured {
            get { return Uri != null; }
        }

        public string Host {
            get { return Uri != null ? Uri.Host : null; }
            set {
                var hostOrUrl = value;
                if (hostOrUrl.IndexOf("://", StringComparison.Ordinal) < 0) {

                    hostOrUrl = "ftp://" + hostOrUrl;
                }

                Uri = new Uri(hostOrUrl);
            }
        }

        public int Port {
            get { return Uri != null ? Uri.Port : 0; }
        }

        /// <summary>
        /// Gives "host (Type)" only when a host exists and Type is not None. Otherwise it returns
        /// the text "None".
        /// </summary>
        public override string ToString() {

            if (!string.IsNullOrEmpty(this.Host) && this.Type != FtpProxyType.None) {
                return string.Format("{0} ({1})", this.Host, this.Type);
            }

            return FtpProxyType.None.ToString();
        }
    }

    // Singleton
    public sealed class Install {

        public ProductInfo ProductInfo { get; private set; }
        public FtpProxy FtpProxy { get; private set; }
        public WebProxy WebProxy { get; private set; }
        public string ShipmentServer { get; private set; }
        public bool UseSSLWithShipmentServer { get; private set; }

        /// <summary>
        /// Steps run in order. ProductInfo comes from the install location. The connection string
        /// import needs ProductInfo.InstallPath. The Web.Config reads happen only when ProductInfo
        /// reports an installation.
        /// </summary>
        private Install() {

            try {

                var guid = "{DE24FA24-AC42-4BCC-91CE-5EE4E50EF4BD}";

                MsiProductInfo product = new MsiProductInfo(guid);

                string installLocation = product.InstallLocation;
                string fileLocation = installLocation + @"\Applications.xml";

                ProductInfo = new ProductInfo(fileLocation);

                // A connection string found in Configuration.xml is moved into ProductInfo and
                // saved. The file is deleted only when Save could keep it (a Configuration block
                // exists), so this import happens once; otherwise it is read again on every load.
                if (String.IsNullOrEmpty(ProductInfo.ConnectionString)) {
                    try {
                        string configFile = ProductInfo.InstallPath + @"\Configuration.xml";
                        if (File.Exists(configFile)) {
                            XDocument xdoc = XDocument.Load(configFile);
                            // A missing Configuration or ConnectionString element throws here, and
                            // the inner catch logs it without stopping the rest of the
                            // constructor.
                            string connStr = xdoc.Element("Configuration").Element("ConnectionString").Value;

                            if (!String.IsNullOrEmpty(connStr)) {
                                ProductInfo.ConnectionString = connStr;
                                ProductInfo.Save();

                                if (ProductInfo.HasData)
                                    File.Delete(configFile);
                            }
                        }
                    }
                    catch (Exception ex) {
                        TelrinoLog.WriteEventLogOnly("Could not load connection string", ex, applicationLogOnly: true);
                    }
                }

                if (this.ProductInfo.IsInstalled) {

                    var sshel = this.ProductInfo.InstallPath + @"\Shipment Server\Web Site\Services\Web.Config";
                    var concierge = this.ProductInfo.InstallPath + @"\Projects Server\Web Site\Web.Config";


                    // A missing file makes GetAppSettings return null, which leaves FtpProxy and
                    // WebProxy null.
                    var appSettings = GetAppSettings(sshel);

                    if (appSettings != null) {

                        // Each setting falls back to null when its key is absent, so no
                        // KeyNotFoundException is raised.
                        var ftpProxy = appSettings.ContainsKey("FtpProxy") ? appSettings["FtpProxy"] : null;
                        FtpProxy = new FtpProxy(ftpProxy) {
                            Username = appSettings.ContainsKey("FtpProxyUserName") ? appSettings["FtpProxyUserName"] : null,
                            Password = appSettings.ContainsKey("FtpProxyPassword") ? appSettings["FtpProxyPassword"] : null,
                        };

                        var ftpProxyType = appSettings.ContainsKey("FtpProxyType") ? appSettings["FtpProxyType"] : null;

                        if (string.Equals(ftpProxyType, "Standard", StringComparison.CurrentCultureIgnoreCase)) {
                            // this is connect direct and is applicable to secure transport not FTP
                            FtpProxy.Type = FtpProxyType.None;

                        } else {
                            // try parse -- could be blank,"0" or "1"
                            FtpProxyType parsedFtpProxyType;
                            // Enum.TryParse accepts names case-insensitively and also numeric
                            // strings such as "0" or "1". A blank or null value fails and leaves
                            // Type at its default.
                            if (Enum.TryParse(ftpProxyType, true, out parsedFtpProxyType)) {
                                FtpProxy.Type = parsedFtpProxyType;
                            }
                        }


                        WebProxy = new WebProxy() {
                            Uri = appSettings.ContainsKey("Proxy") ? appSettings["Proxy"] : null,
                            Username = appSettings.ContainsKey("ProxyUserName") ? appSettings["ProxyUserName"] : null,
                            Password = appSettings.ContainsKey("ProxyPassword") ? appSettings["ProxyPassword"] : null,
                        };
                    }
                    // The shipment server settings come from a separate Web.Config and are read
                    // even when the first file is missing.
                    var appSettings2 = GetAppSettings(concierge);

                    if (appSettings2 != null) {

                        this.ShipmentServer = appSettings2.ContainsKey("ShipmentServer") ? appSettings2["ShipmentServer"] : null;

                        if (appSettings2.ContainsKey("UseSSLwithShipmentServer")) {

                            bool useSslShipmentServerBool = false;
                            // bool.TryParse accepts "true" or "false" in any letter case. Any
                            // other text gives false.
                            bool.TryParse(appSettings2["UseSSLwithShipmentServer"], out useSslShipmentServerBool);
                            this.UseSSLWithShipmentServer = useSslShipmentServerBool;
                        }
                    }
                }

            }
            catch (Exception ex) {

                TelrinoLog.WriteEventLogOnly(ex, applicationLogOnly: true);
            }
        }

        /// <summary>
        /// Maps the key and value attributes of every add element under configuration/appSettings.
        /// A repeated key makes ToDictionary throw ArgumentException, which the constructor's outer
        /// catch logs.
        /// </summary>
        private Dictionary<string, string> GetAppSettings(string configPath) {

            if (File.Exists(configPath)) {
                XDocument xdoc = XDocument.Load(configPath);

                var appSettings = from xe in xdoc.Element("configuration").Element("appSettings").Descendants("add")
                                  select xe;

                var result = appSettings.ToDictionary(n => n.Attribute("key").Value, n => n.Attribute("value").Value);

                return result;

            }
            else {
                TelrinoLog.WriteEventLogOnly(String.Format("Unable to load configuration file '{0}'", configPath), EventLogEntryType.Warning, applicationLogOnly: true);
            }

            return null;

        }


        /// <summary>
        /// The instance is replaced on every access while ProductInfo.HasData is false, so each of
        /// those accesses repeats the whole lookup.
        /// </summary>
        public static Install Instance {
            get {
                if (!instance.ProductInfo.HasData) {
                    instance = new Install();
                }
                return instance;
            }
        }

        /// <summary>
        /// Built by the static initializer the first time Install is used.
        /// </summary>
        static Install instance = new Install();
    }

    /// <summary>
    /// Looks up an installed product's install folder by its product code.
    /// </summary>
    class MsiProductInfo {

        private MsiProductInfo() { }

        public MsiProductInfo(string productGuid) {
            _productGuid = productGuid;
        }

        [System.Runtime.InteropServices.DllImport("msi.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern UInt32 MsiGetProductInfo(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string szProduct,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string szProperty,
            System.Text.StringBuilder lpValueBuf,
            ref int pcchValueBuf);

        const string INSTALLPROPERTY_INSTALLLOCATION = "InstallLocation";

        private string _productGuid = string.Empty;

        public string InstallLocation {
            get {
                try {
                    // The first call fills size with the value's length. The buffer is grown to
                    // that length plus the terminating null before the second call, so a longer
                    // path is read in full.
                    int size = 256;
                    System.Text.StringBuilder value = new System.Text.StringBuilder(size);

                    // The return code is not checked. An empty result is handled by the registry
                    // fallbacks below.
                    MsiGetProductInfo(
                        _productGuid,
                        INSTALLPROPERTY_INSTALLLOCATION,
                        value,
                        ref size);

                    size++;
                    value.EnsureCapacity(size);

                    MsiGetProductInfo(
                        _productGuid,
                        INSTALLPROPERTY_INSTALLLOCATION,
                        value,
                        ref size);

                    string installLocation = value.ToString();

                    // Falls back to the Uninstall key in the native registry view, then to the
                    // WOW6432Node view used for 32-bit entries on 64-bit Windows.
                    if (string.IsNullOrEmpty(installLocation)) {
                        var theKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + _productGuid;
                        installLocation = GetValue(Registry.LocalMachine, theKey, INSTALLPROPERTY_INSTALLLOCATION);
                    }

                    if (string.IsNullOrEmpty(installLocation)) {
                        var theKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + _productGuid;
                        installLocation = GetValue(Registry.LocalMachine, theKey, INSTALLPROPERTY_INSTALLLOCATION);
                    }

                    // Any exception is logged and turned into an empty string instead of being
                    // rethrown.
                    return installLocation;

                }
                catch (Exception ex) {
                    TelrinoLog.WriteException(ex);
                }

                return string.Empty;
            }
        }

        public static string GetValue(RegistryKey key, string keyPath, string valueName) {
            try {
                // The key is opened read-only. Any failure, including a missing key, returns
                // null.
                RegistryKey parameters = key.OpenSubKey(keyPath, false);
                return (string)parameters.GetValue(valueName);
            }
            catch {
                return null;
            }
        }


    }


}
