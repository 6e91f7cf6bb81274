/*
 * Resolves which tenant a call runs for and bundles that tenant with a Database and a TelrinoLog
 * bound to it. The static Get overloads look the tenant up in the master database by numeric id or
 * by another identifier. For web requests the identifier comes from the forms ticket's user data,
 * then a TenantID header, then the Host header; tenants resolved this way are cached for twelve
 * hours. Instance members read per-tenant settings through Database to build service URIs and to
 * resolve the user's time zone.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Xml;

using Telrino.Configuration;
using Telrino.Data;
using Telrino.Models;

namespace Telrino.Classes.Logger
{
    public class TenantContext
    {
        public enum TimezoneType { Server, User };

        private TelrinoLog _logger;

        private TenantContext()
        {
        }
        
        /// <summary>
        /// The logger needs this context, so it is created after Database and then attached to it.
        /// HttpContext stays null for contexts built outside a web request.
        /// </summary>
        internal TenantContext(Tenant tenant, HttpContext httpContext=null)
        {
            Tenant = tenant;
            Database = new Database(tenant.ConnectionString, httpContext, tenant.ID.ToString());
            this._logger = new TelrinoLog(this);
            Database.Logger = _logger;
            HttpContext = httpContext;
        }

        public TelrinoLog Logger
        {
            get { return _logger; }
        }

        #region static methods

        /// <summary>
        /// Outside a web request the machine name is used as the tenant identifier; inside one, the
        /// request's ticket or headers decide.
        /// </summary>
        public static TenantContext Get()
        {
            var context = HttpContext.Current;
            return context == null ? Get(Environment.MachineName) : Get(context);
        }

        /// <summary>
        /// Wraps the given tenant directly, with no lookup, no enabled check and no HttpContext.
        /// </summary>
        public static TenantContext Get(Tenant tenant)
        {
            return new TenantContext(tenant);
        }

        /// <summary>
        /// A positive integer such as "42" is looked up by id. Anything else, including "0",
        /// negative numbers and host names, goes through the string lookup. A tenant is returned
        /// only when it is enabled and has a connection string; otherwise the failure goes to the
        /// event log and null is returned.
        /// </summary>
        private static Tenant GetTenant(string identifier)
        {
            var database = new Database(Database.MasterConnectionString, null, null);
            Tenant tenant = null;
            int tenantId = 0;
            int.TryParse(identifier, out tenantId);

            if (tenantId > 0)
            {
                var result = database.GetTenant(tenantId);
                if (result != null && result.Tables.Count > 0 && result.Tables[0].Rows.Count > 0)
                {
                    tenant = new Tenant(result);
                }
            }
            else
            {
                tenant = database.GetTenant(identifier);
            }

            if (tenant != null && tenant.Enabled && !string.IsNullOrEmpty(tenant.ConnectionString))
                return tenant;

            TelrinoLog.WriteEventLogOnly(String.Format("Unable to create tenant context (identifier='{0}')\n{1}", identifier, Environment.StackTrace), applicationLogOnly: true);
            return null;
        }

        /// <summary>
        /// Returns null without logging when no master connection string is configured. A failed
        /// lookup is logged again here, after GetTenant's own entry, and any exception is
        /// swallowed, which also gives null.
        /// </summary>
        public static TenantContext Get(string identifier)
        {
            try
            {
                if (!string.IsNullOrEmpty(Database.MasterConnectionString))
                {
                    var tenant = GetTenant(identifier);

                    if (tenant != null)
                    {
                        var tenantContext = new TenantContext(tenant);
                        return tenantContext;
                    }

                    TelrinoLog.WriteEventLogOnly(String.Format("Unable to create tenant context (identifier='{0}')\n{1}", identifier, Environment.StackTrace), applicationLogOnly: true);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <exception cref="Exception">Exception</exception>
        public static TenantContext Get(HttpContext context)
        {
            // A null context falls back to HttpContext.Current; with neither available, null is
            // returned.
            TenantContext tenantContext = null;

            try
            {
                if (context == null)
                {
                    context = HttpContext.Current;
                }

                if (context != null)
                {
                    try
                    {
                        // The forms ticket takes priority, the TenantID header is used only when
                        // it is empty, and Host only when both are empty. For example, with no
                        // ticket and no TenantID header, a Host of "shop1" becomes the identifier.
                        string shipItHost = GetTenantIDFromContext(context);

                        // if no authentication ticket, then header variables
                        if (String.IsNullOrEmpty(shipItHost) && 
                            context.Request.Headers.AllKeys.Contains("TenantID"))
                        {
                            shipItHost = context.Request.Headers["TenantID"];
                        }

                        // if no tenant id header, then go with the host name
                        if (String.IsNullOrEmpty(shipItHost) && context.Request.Headers.AllKeys.Contains("Host"))
                        {
                            shipItHost = context.Request.Headers["Host"];
                        }

                        if (!String.IsNullOrEmpty(shipItHost))
                        {
                            // checking cache for shipit host
                            string cachedTenant = String.Format("TenantContext_{0}", shipItHost);
                            // The cache key uses the raw identifier, so the same tenant reached by
                            // id and by host name is cached under two keys.
                            var result = (Tenant)context.Cache.Get(cachedTenant);
                            if (result == null)
                            {
                                result = GetTenant(shipItHost);

                                if (result != null)
                                {
                                    // Absolute expiry twelve hours ahead with no sliding expiry.
                                    // Failed lookups are not cached, so every request for an
                                    // unknown identifier queries the master database again.
                                    context.Cache.Insert(cachedTenant, result, null
                                      , DateTime.Now.AddHours(12), TimeSpan.Zero);
                                }
                            }

                            if (result != null)
                            {
                                tenantContext = new TenantContext(result, context);
                            }
                        }
                    }
                    catch
                    {
                    }

                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteEventLogOnly(ex.ToString());
            }

            return tenantContext;
        }

        /// <summary>
        /// Returns the forms ticket's user data, or an empty string when the user is not
        /// forms-authenticated or has no ticket.
        /// </summary>
        private static string GetTenantIDFromContext(HttpContext context)
        {
            if (context != null && context.User != null)
            {
                IIdentity identity = context.User.Identity;
                if (identity != null && identity is FormsIdentity)
                {
                    var ticket = ((FormsIdentity)identity).Ticket;
                    if (ticket != null)
                        return ticket.UserData;
                }
            }

            return String.Empty;
        }

        #endregion

        private string ConnectShipHostName
        {
            get { return Database.GetSetting(SettingType.ConnectShipHostName); }
        }

        /// <summary>
        /// Returns null when no host name is set. Otherwise the scheme follows
        /// UseSSLWithConnectShip and the path is fixed. Each access reads the host setting twice.
        /// </summary>
        public Uri ConnectShipUri
        {
            get
            {
                if (!string.IsNullOrEmpty(ConnectShipHostName))
                {
                    string scheme = UseSSLWithConnectShip ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;
                    return new Uri(string.Format("{0}://{1}/Progistics/XML_Processor/Server/XMLProcDLL.asp",
                            scheme,
                            ConnectShipHostName));
                }
                else
                {
                    return null;
                }
            }
        }

        public bool UseSSLWithConnectShip
        {
            get
            {
                // The setting defaults to "False". Convert.ToBoolean accepts only "True" or
                // "False", ignoring case and surrounding whitespace, so a value such as "1" or
                // "yes" also yields false.
                bool useSSLWithConnectShip = false;

                //throws an exception if a invalid setting [TryParse]
                string connectShip = Database.GetSetting(SettingType.ConnectShipUseSSL, "False");
                try
                {
                    useSSLWithConnectShip = Convert.ToBoolean(connectShip);
                }
                catch
                {
                }

                return useSSLWithConnectShip;
            }
        }

        public Uri GetXmlServiceUri(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // Malformed XML makes LoadXml throw, and the exception is not caught here.
            doc.LoadXml(xml);
            return GetXmlServiceUri(doc);
        }

        public Uri GetXmlServiceUri(XmlDocument doc=null)
        {
            // The base address uses the tenant host and the configured virtual directory over
            // plain http on the default port.
            UriBuilder builder = new UriBuilder(
                string.Format("http://{0}/{1}/Services/XmlService.aspx",
                Tenant.HostName, Install.Instance.ProductInfo.ShippingVirtualDirectory));

            // Add the transaction ID if it is nonzero.
            if (this.Logger.TransactionID > 0)
            {
                // Setting Query replaces the whole query string; a zero or negative TransactionID
                // leaves it empty.
                builder.Query = string.Format("TransactionID={0}", Logger.TransactionID);
            }

            // Requests whose root element starts with the product prefix go to the shipment server,
            // over SSL when that is configured.
            if (doc != null && doc.DocumentElement != null &&
                    doc.DocumentElement.Name.StartsWith("Telrino", StringComparison.CurrentCultureIgnoreCase))
            {
                // The host change and the SSL switch are independent, so SSL can apply to the
                // tenant host when no shipment server is configured.
                var install = Install.Instance;
                if(!string.IsNullOrEmpty(install.ShipmentServer))
                {
                    builder.Host = install.ShipmentServer;
                }
                if (install.UseSSLWithShipmentServer)
                {
                    builder.Scheme = Uri.UriSchemeHttps;
                    // The port is set explicitly because changing Scheme on a UriBuilder keeps the
                    // existing port, which would leave https on port 80.
                    builder.Port = 443;
                }
            }

            return builder.Uri;
        }

        /// <exception cref="Exception">Exception</exception>
        public static TenantContext Master
        {
            get
            {
                // Goes through Get(Tenant), so the master tenant skips the enabled and
                // connection-string checks that GetTenant applies.
                var database = new Database(Database.MasterConnectionString, null, null);
                return Get(database.GetMaster());
            }
        }

        /// <exception cref="Exception">Exception</exception>
        public TimeZoneInfo GetUserTimezone()
        {
            try
            {
                // On any failure the error is logged against the current transaction and the
                // server's local time zone is returned instead.
                return Database.GetEffectiveTimeZone(Database.RawUsername);
            }
            catch (Exception ex)
            {
                this.Logger.WriteTransactionException(ex, null, LogLevel.Error);
                return TimeZoneInfo.Local;
            }
        }

        public string SchemaName
        {
            get { return Database.GetSchemaName(); }
        }

        public HttpContext HttpContext { get; private set; }

        public Tenant Tenant { get; private set; }

        public string UserName
        {
            get { return Database.Username; }
        }

        public Database Database { get; private set; }
    }
}
