/*
 * Writes diagnostics to three places: the Windows event log, an optional text file named by the
 * Logger.LogFile app setting, and the database through Database methods. Static methods find a
 * database on each call, from the current tenant or else the install connection string, and filter
 * against the static LogLevel read from that database. An instance instead captures the user name,
 * the IP and one tenant database when it is built, and filters against the level read at that
 * moment. WriteTransaction stores a transaction ID on the instance, and every later request,
 * response and event row written by that instance carries it, so it should be called first. A
 * request write returns a row ID, and WriteTransactionResponse uses that ID to complete the same
 * row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Linq;

using Telrino.Classes;
using Telrino.Configuration;
using Telrino.Data;

using WebService = System.Web.Services;

namespace Telrino.Classes.Logger
{
    /// <summary>
    /// Telrino custom logging facility
    /// </summary>
    public class TelrinoLog
    {
        /// <summary>
        /// Queried from the database on every read, so a level changed in the database takes effect
        /// without a restart. LogEnabled relies on this.
        /// </summary>
        public static LogLevel LogLevel
        {
            get
            {
                try
                {
                    Database db = DatabaseInstance;
                    if (db != null)
                        return db.GetLogLevel();
                }
                catch (Exception ex)
                {
                    // A failed lookup is only reported to the event log, so reading the level
                    // never throws.
                    WriteEventLogOnly(ex);
                }

                // Used when no database can be resolved or the read failed. Debug has the highest
                // value, so every message passes LogEnabled.
                return LogLevel.Debug;
            }
        }

        /// <summary>
        /// Passed by callers of WriteException(Exception, ErrorCode) and SendTrap. The values run
        /// from 1 to 14 with no gaps.
        /// </summary>
        public enum ErrorCode
        {
            // able to distinguish the type of exception thrown within Telrino from other components such as the IIS server/database server
            pbBaseException = 1,
            dbBaseException = 2,
            iisBaseException = 3,
            pbBaseShipmentServerException = 4,
            pbBaseRemotePrinterException = 5,
            pbBaseShipmentBatchException =6,
            pbBaseCapitalLogisticsException = 7,
            pbBaseConnectShipException = 8,
            pbBaseRePrinterException = 9,
            pbBaseDataEngineException = 10,
            pbBaseProjectsServerSiteException = 11,
            pbBaseProjectsServerException = 12,
            pbBaseUPSException = 13,
            pbBaseFedExException = 14,
        }

        /// <summary>
        /// Stays null when no tenant is found. Every instance method that writes to the database
        /// tests it first, so such an instance writes nothing to the database.
        /// </summary>
        private Database _database = null;
        /// <summary>
        /// Read once in the constructor. It stays Error when there is no tenant.
        /// </summary>
        private LogLevel _logLevel = LogLevel.Error;

        /// <summary>
        /// The context and its User are dereferenced without checks, so they must not be null. The
        /// tenant is looked up from this context, and without one the database stays unset.
        /// </summary>
        public TelrinoLog(HttpContext context)
        {
            UserName = context.User.Identity.Name;
            UserIP = context.Request.UserHostName;
            ApplicationName = ConfigurationReader.LoggerAppName;

            TenantContext tenant = TenantContext.Get(context);
            if (tenant != null)
            {
                _database = tenant.Database;
                _logLevel = _database.GetLogLevel();
            }
        }

        /// <summary>
        /// With no HTTP context, as in work outside a request, the process user and the machine
        /// name stand in for the caller identity. A null tenant is accepted and leaves the database
        /// unset.
        /// </summary>
        public TelrinoLog(TenantContext tenant)
        {
            ApplicationName = ConfigurationReader.LoggerAppName;
            if (tenant != null && tenant.HttpContext != null)
            {
                HttpContext context = tenant.HttpContext;
                UserName = context.User.Identity.Name;
                UserIP = context.Request.UserHostName;

            }
            else
            {
                UserName = System.Environment.UserName;
                UserIP = System.Environment.MachineName;
            }

            if (tenant != null)
            {
                _database = tenant.Database;
                _logLevel = _database.GetLogLevel();
            }
        }

        /// <summary>
        /// Returns the level captured at construction, unlike the static LogLevel, which queries
        /// again on each read.
        /// </summary>
        public LogLevel Level
        {
            get { return _logLevel; }
        }

        /// <summary>
        /// Forwards to WriteExceptionMessage with no message text.
        /// </summary>
        public static void WriteException(Exception e, ErrorCode trapType)
        {
            WriteExceptionMessage(string.Empty, e);
        }

        /// <summary>
        /// Sends the exception to the event log, then the log file, then WriteEvent at Error level,
        /// which writes to the database when that level is enabled. The exception type name becomes
        /// the event name.
        /// </summary>
        public static void WriteExceptionMessage(string message, Exception e)
        {
            //First write whatever log events we should in Windows-land
            WriteEventLogOnly(e);
            string content = e.ToString();

            WriteLogFile(message, e);

            // With a message, the content becomes the message, an "Exception:-" line and then the
            // exception text, the same layout the log file uses.
            if (!string.IsNullOrEmpty(message))
                content = string.Format("{0}\r\nException:-\r\n{1}", message, e.ToString());

            WriteEvent(e.GetType().ToString(), content, LogLevel.Error);
        }

        public static void WriteLogFile(string text)
        {
            WriteLogFile(text, null);
        }

        /// <summary>
        /// Does nothing when the setting is empty. Any failure, including an I/O error, is
        /// swallowed so that logging never throws into the caller.
        /// </summary>
        public static void WriteLogFile(string message, Exception e)
        {
            try
            {
                string file = System.Configuration.ConfigurationManager.AppSettings["Logger.LogFile"];
                if (!string.IsNullOrEmpty(file))
                {
                    string log = string.Empty;

                    //Insert [INSTALLDIR] with the actual installstall to keep the log file those within Telrino install Directory
                    file = file.Replace("[INSTALLDIR]", Install.Instance.ProductInfo.InstallPath);

                    // When the message is empty and e is null, log stays empty and nothing is
                    // written.
                    if (!string.IsNullOrEmpty(message))
                        log = string.Format("{0}\r\n", message);

                    if (e != null)
                        log += string.Format("Exception:-\r\n{0}", e.ToString());

                    if (!string.IsNullOrEmpty(log))
                    {
                        //Writes to the shared log, so use lock to prevent clashes
                        lock (typeof(TelrinoLog))
                        {
                            // The directory is created on first use. The lock keeps threads of
                            // this process from appending at the same time, but it does not guard
                            // against other processes.
                            if (!Directory.Exists(Path.GetDirectoryName(file)))
                                Directory.CreateDirectory(Path.GetDirectoryName(file));

                            // AppendText creates the file when it is missing. Each entry is framed
                            // by dashed lines with the local time at its top.
                            StreamWriter sw = File.AppendText(file);
                            sw.WriteLine("\r\n--------------------------------------------------------------------------------\r\n"
                                + DateTime.Now + "\r\n\r\n"
                                + log + "\r\n--------------------------------------------------------------------------------\r\n");
                            sw.Close();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes at Debug level with the event name "Debug", taken from the level name.
        /// </summary>
        public static void WriteLine(string text)
        {
            WriteEvent(text, LogLevel.Debug);
        }

        /// <summary>
        /// Passes a null event name.
        /// </summary>
        public static void WriteBlock(string text)
        {
            WriteEvent(null, text, LogLevel.Debug);
        }

        public static void WriteWarning(string text)
        {
            WriteEvent(null, text, LogLevel.Warn);
        }

        /// <summary>
        /// Always writes to the event log first, then mirrors the message through WriteEvent. Error
        /// and unknown entry types map to Error, Warning maps to Warn, and Information and both
        /// audit types map to Info. Any exception is swallowed.
        /// </summary>
        public static void WriteEventLog(string message, EventLogEntryType eventType)
        {
            try
            {
                TelrinoLog.WriteEventLogOnly(message, eventType);
                switch (eventType)
                {
                    case EventLogEntryType.Error:
                        WriteEvent(message, LogLevel.Error);
                        break;

                    case EventLogEntryType.Warning:
                        WriteEvent(message, LogLevel.Warn);
                        break;

                    case EventLogEntryType.Information:
                    case EventLogEntryType.SuccessAudit:
                    case EventLogEntryType.FailureAudit:
                        WriteEvent(message, LogLevel.Info);
                        break;

                    default:
                        WriteEvent(message, LogLevel.Error);
                        break;
                 }
             }
             catch { }

             return;
        }

        public static void WriteException(Exception e)
        {
            WriteExceptionMessage(string.Empty, e);
        }

        #region "3rd party TrapLink server - dependancies should be removed"

        /// <summary>
        /// The body is empty, so a call has no effect.
        /// </summary>
        [Obsolete]
        public static void SendTrap(string description)
        {
        }

        /// <summary>
        /// The body is empty, so a call has no effect.
        /// </summary>
        [Obsolete]
        public static void SendTrap(ErrorCode trapType, string description)
        {
        }

        /// <summary>
        /// Keeps the first and the last 1500 characters with an ellipsis line between them. For
        /// example, text of 5000 characters yields 3000 characters plus the separator. The text
        /// must be at least 1500 characters long, or Substring throws ArgumentOutOfRangeException.
        /// Between 1500 and 3000 characters, the two parts overlap.
        /// </summary>
        private static string LimitCharacters(string text)
        {
            string firstPart = text.Substring(0, 1500);
            string lastPart = text.Substring(text.Length - 1500, 1500);

            return firstPart + "\r\n\r\n ...\r\n\r\n" + lastPart;
        }
        #endregion

        /// <summary>
        /// Used when no Project database is available or the SoapLogger is not enabled - to save high Soap usage which may
        /// impact the CapLink Logging as a whole.
        /// </summary>
        public static void WriteEventLogOnly(Exception e, string applicationName=null, bool applicationLogOnly=false)
        {
            // The text is prefixed with an "Exception:" line before it goes to the string
            // overload.
            WriteEventLogOnly(string.Format("Exception:\r\n{0}", e.ToString()),applicationName,applicationLogOnly);
        }

        public static void WriteEventLogOnly(string message, Exception e, string applicationName = null,bool applicationLogOnly = false)
        {
            // The message and the exception text are separated by a blank line.
            WriteEventLogOnly(string.Format("{0}\r\n\r\n{1}", message, e.ToString()),applicationName,applicationLogOnly);
        }

        public static void WriteEventLogOnly(string message, string applicationName = null, bool applicationLogOnly = false)
        {
            // Writes with entry type Error.
            WriteEventLogOnly(message, EventLogEntryType.Error,applicationName,applicationLogOnly);
        }

        /// <summary>
        /// Without an application name, the configured logger name is used as the source in the
        /// Application log on the local machine ".".
        /// </summary>
        public static void WriteEventLogOnly(string message, EventLogEntryType logType, string applicationName = null, bool applicationLogOnly = false)
        {
            // ensure there is a valid application name
            if (string.IsNullOrEmpty(applicationName))
                applicationName = ConfigurationReader.LoggerAppName;

            EventLog appLog = new EventLog("Application", ".", applicationName);

            if (!applicationLogOnly)
            {
                // check for an active tenant
                TenantContext tenant = TenantContext.Get();

                // The master tenant and the no-tenant case write to the Application log. Any other
                // tenant gets its own log. For example, tenant "Sales" with ID 7 gets the log
                // "Sales (ID=7)" and the source "<LoggerAppName> (TenantID 7)".
                if (tenant != null && !tenant.Tenant.IsMaster)
                {
                    // create an event source for the current tenant
                    string logName = string.Format("{0} (ID={1})", tenant.Tenant.Name, tenant.Tenant.ID);
                    string sourceName = string.Format("{0} (TenantID {1})", ConfigurationReader.LoggerAppName, tenant.Tenant.ID);

                    // prefix the tenant name and id to the message
                    message = logName + "\n\n" + message;

                    // write log entry to tenant-specific log
                    try
                    {
                        // Creates the tenant source and log before the first write, because
                        // writing needs a registered source.
                        Initialize(sourceName, logName);
                        EventLog eLog = new EventLog(logName, ".", sourceName);
                        eLog.WriteEntry(message, logType);
                    }
                    catch (ArgumentException ae)
                    {
                        // On an ArgumentException from creating or writing the tenant log, the
                        // failure is recorded first with the tenant prefix. The message, which
                        // already carries the prefix, then follows in the Application log.
                        appLog.WriteEntry(logName + "\n\n" + ae.ToString(), logType);
                        appLog.WriteEntry(message, logType);
                    }
                }
                else
                    // write to the application log only
                    appLog.WriteEntry(message, logType);
            }
            else // write to the application log only
                appLog.WriteEntry(message, logType);
        }

        #region "Database Logging"

        /// <summary>
        /// Returns an instance of a Database reference using the TenantContext - or if not available - the base
        /// install settings
        /// </summary>
        private static Database DatabaseInstance
        {
            get
            {
                // see if there is a TenantContext available
                TenantContext tenant = TenantContext.Get();
                // Uses the tenant database only when it has a non-empty connection string.
                if (tenant != null && tenant.Database != null && !string.IsNullOrEmpty(tenant.Database.ConnectionString))
                    return tenant.Database;

                // Builds a new Database from the install connection string on each read. A null
                // result makes the static methods skip database writes.
                string cs = Install.Instance.ProductInfo.ConnectionString;
                if (!string.IsNullOrEmpty(cs))
                    return new Database(cs, null, null);

                return null;
            }
        }

        /// <summary>
        /// Creates an event log source for the specified log if it does not exist yet
        /// </summary>
        private static void Initialize(string sourceName, string logName)
        {
            // Skips when either name is empty. SourceExists guards CreateEventSource, which fails
            // for a source that is already registered.
            if (!string.IsNullOrEmpty(sourceName) && !string.IsNullOrEmpty(logName)
                && !EventLog.SourceExists(sourceName))
            {
                EventLog.CreateEventSource(sourceName, logName);
                // applicationLogOnly:true sends this notice to the Application log, so it does not
                // re-enter the tenant branch that called Initialize.
                WriteEventLogOnly(string.Format("Created log '{0}' for event source '{1}'", logName, sourceName), 
                    EventLogEntryType.Information,applicationLogOnly:true);
            }
        }

        #endregion

        #region Logging
        private string _userIP = null;
        private string _userName = null;
        /// <summary>
        /// Used as the parent by WriteTransaction(string).
        /// </summary>
        private int _parentTransactionID = 0;
        /// <summary>
        /// Stays 0 until WriteTransaction succeeds. It is then passed with every request and event
        /// row written by this instance.
        /// </summary>
        private int _transactionID = 0;

        public string UserIP
        {
            get { return _userIP; }
            set { _userIP = value; }
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public int ParentTransactionID
        {
            get { return _parentTransactionID; }
            set { _parentTransactionID = value; }
        }

        public int TransactionID
        {
            get { return _transactionID; }
            set { _transactionID = value; }
        }

        public string ApplicationName
        { get; set; }

        #region "Transaction Methods"

        /// <summary>
        /// Uses the current ParentTransactionID as the parent.
        /// </summary>
        public int WriteTransaction(string description)
        {
            return WriteTransaction(description, _parentTransactionID);
        }

        public int WriteTransaction(string description, int parentID)
        {
            // Runs only when the captured level is Info or above and a database exists. For
            // example, at Warn (1) the check Info (2) <= 1 fails, so 0 is returned and
            // _transactionID keeps its old value.
            if ((int)LogLevel.Info <= (int)_logLevel && _database != null)
            {
                // ID 0 asks for a new row. The start time is now, and DateTime.MinValue is passed
                // as the end time. The returned ID becomes the current transaction for later
                // writes.
                _transactionID = _database.SetLogTransaction(0, description, parentID,
                    DateTime.Now, DateTime.MinValue,
                    UserName, ApplicationName, UserIP);

                return _transactionID;
            }

            return 0;
        }

        #region "XML Input/Output description generators"

        //Used to deduce user-friendly strings from stored procedures and append it to a Request and Response SOAP message
        private class XmlDescriptionGenerator
        {
            /// <summary>
            /// Maps the document name, once "Telrino", "Request" and "Response" are stripped, to
            /// the ordered bindings whose results make up its description.
            /// </summary>
            private Dictionary<String, List<XmlNodeBinding>> _bindings = new Dictionary<string, List<XmlNodeBinding>>();

            /// <summary>
            /// The database may be null. Each binding then falls back to the raw node text.
            /// </summary>
            public XmlDescriptionGenerator(Database db)
            {
                AddBinding("List", new XmlNodeBinding("/*/Type"));
                AddBinding("RateShop", new XmlNodeBinding("/*/RateGroup", db, XmlNodeBinding.LookupType.RateGroup));

                List<XmlNodeBinding> shipmentServerBinds = new List<XmlNodeBinding>();
                shipmentServerBinds.Add(new XmlNodeBinding("/*/Carrier", db, XmlNodeBinding.LookupType.Carrier));
                shipmentServerBinds.Add(new XmlNodeBinding("/*/ServiceType", db, XmlNodeBinding.LookupType.Service));
                _bindings.Add("Rate", shipmentServerBinds);
                // "Rate" and "Ship" share one list instance, so a binding added to one also
                // appears under the other.
                _bindings.Add("Ship", shipmentServerBinds);
            }

            /// <summary>
            /// Appends the binding to the list for docName, creating the list on first use.
            /// </summary>
            private void AddBinding(string docName, XmlNodeBinding binding)
            {
                List<XmlNodeBinding> binds;

                if (_bindings.ContainsKey(docName))
                    binds = _bindings[docName];
                else
                {
                    binds = new List<XmlNodeBinding>();
                    _bindings.Add(docName, binds);
                }

                binds.Add(binding);
            }

            /// <summary>
            /// The root name "TelrinoRateRequest" becomes "Rate". With carrier and service lookups
            /// it gives "Rate (carrierName serviceName)". Roots without "Telrino" return the
            /// stripped name, and any failure returns an empty string.
            /// </summary>
            public string Get(XmlDocument doc)
            {
                // check if this document can be parsed
                try
                {
                    // figure out what document type it is
                    string docName = doc.DocumentElement.Name.Replace("Request", "").Replace("Response", "");

                    // A root without "Telrino" skips the lookups and is returned with only
                    // "Request" and "Response" removed.
                    if (docName.Contains("Telrino"))
                    {
                        docName = docName.Replace("Telrino", "");

                        // get the binding settings for this type of document
                        if (_bindings.ContainsKey(docName))
                        {
                            List<XmlNodeBinding> binds = _bindings[docName];
                            if (binds != null)
                            {
                                // for each xpath listing, find the description from the lookups
                                string description = string.Empty;
                                // The results are joined by spaces in binding order. For example,
                                // a Rate document with carrier name "UPS" and service name
                                // "Ground" yields "Rate (UPS Ground)".
                                foreach (XmlNodeBinding bind in binds)
                                    description += bind.Apply(doc) + " ";

                                if (!string.IsNullOrEmpty(description))
                                {
                                    return string.Format("{0} ({1})", docName, description.TrimEnd());
                                }
                            }
                        }
                    }

                    // no description could be attached so return the document name on its own
                    return docName;
                }
                catch { return string.Empty; }
            }

            /// <summary>
            /// Pairs one XPath with an optional lookup that turns the node value into a friendly
            /// name.
            /// </summary>
            private class XmlNodeBinding
            {
                private Database _database;
                private LookupType _lookupType = LookupType.None;
                private string _xPath;

                public enum LookupType { None, Carrier, Service, RateGroup };

                public XmlNodeBinding(string xPath)
                {
                    _xPath = xPath;
                }

                public XmlNodeBinding(string xPath, Database database, LookupType lookupType)
                {
                    _xPath = xPath;
                    _database = database;
                    // Without a database the lookup is forced to None, so Apply never calls into a
                    // null _database.
                    _lookupType = (database != null) ? lookupType : LookupType.None;
                }

                /// <summary>
                /// Returns null when the node is missing or its text is empty. Carrier and Service
                /// lookups pass the node itself to the database.
                /// </summary>
                internal string Apply(XmlDocument doc)
                {
                    StringBuilder sb = new StringBuilder();

                    string description = null;

                    // apply the binding criteria to find the node
                    XmlNode detailNode = doc.SelectSingleNode(_xPath);
                    if (detailNode != null && !string.IsNullOrEmpty(detailNode.InnerText))
                    {
                        // lookup an appropriate description for the node's value
                        if (_lookupType == LookupType.Carrier)
                            // get carrier friendly name
                            description = _database.GetCarrierName(detailNode);
                        else if (_lookupType == LookupType.Service)
                            // get service friendly name
                            description = _database.GetServiceName(detailNode);
                        else if (_lookupType == LookupType.RateGroup)
                        {
                            // find descriptive rategroup name
                            XmlNode node = doc.SelectSingleNode("/*/RateGroupName");
                            // A RateGroupName element under the root takes precedence over the
                            // database lookup.
                            if (node != null && !string.IsNullOrEmpty(node.InnerText))
                                description = node.InnerText;
                            else
                                description = _database.GetRateGroupName(detailNode);
                        }
                        else
                            // no lookup criteria required - just use the values a node
                            description = string.Format("{0}", detailNode.InnerText);
                    }

                    return description;
                }
            }
        }
        /// <summary>
        /// Built on the first call to GetDocumentDescription and reused afterwards. It keeps the
        /// database captured at that time.
        /// </summary>
        private XmlDescriptionGenerator _descriptionGenerator = null;

        public string GetDocumentDescription(XmlDocument doc)
        {
            if (_descriptionGenerator == null)
                _descriptionGenerator = new XmlDescriptionGenerator(_database);
            return _descriptionGenerator.Get(doc);
        }

        #endregion

        private bool? GetSuccess(string response)
        {
            try
            {
                if (string.IsNullOrEmpty(response))
                    return false;

                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.LoadXml(response);

                // check if this document can be parsed
                if (!doc.DocumentElement.Name.StartsWith("Telrino"))
                    return null;

                // find a successful node and confirm the result
                XmlNode detailNode;
                detailNode = doc.SelectSingleNode("/*/Status/Code");
                if (detailNode != null)
                    return detailNode.InnerText == "1";

                // find a batchdetail node and check it's status
                XmlNodeList detailNodes = doc.SelectNodes("//Status/Code");
                foreach (XmlNode code in detailNodes)
                    if (string.IsNullOrEmpty(code.InnerText) || code.InnerText == "0")
                        return false;
            }
            catch { }

            // status cannot be determined
            return null;
        }

        /// <summary>
        /// Builds a readable block of URL, content details, every header and the indented XML. The
        /// Authorization header value is written as "***". Without an HttpRequest the raw request
        /// is stored unchanged. Returns the new row ID, or 0 when skipped.
        /// </summary>
        public int WriteTransactionRequest(object description, string request, HttpRequest httpRequest, LogLevel level = LogLevel.Debug, string type=null)
        {
            if ((int)level <= (int)_logLevel && _database != null)
            {
                StringBuilder fancyContent = new StringBuilder();

                if (httpRequest != null && level <= LogLevel.Debug)
                {
                    fancyContent.AppendLine(string.Format("URL: {0}", httpRequest.Url));
                    fancyContent.AppendLine(string.Format("ContentType: {0}", httpRequest.ContentType));
                    fancyContent.AppendLine(string.Format("ContentLength: {0}", httpRequest.ContentLength));
                    fancyContent.AppendLine(string.Format("ContentEncoding: {0}", httpRequest.ContentEncoding));
                    
                    if (httpRequest.Headers.Count>0)
                    {
                        foreach (string key in httpRequest.Headers.Keys)
                        {
                            string value = string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : httpRequest.Headers[key];
                            fancyContent.AppendFormat("{0}: {1}{2}", key, value, Environment.NewLine);
                        }
                        fancyContent.AppendLine();
                    }
                    fancyContent.AppendLine(PrettyXml(request));
                }
                else
                    fancyContent.Append(request);

                // The overload checks the level again before inserting.
                return WriteTransactionRequest(description, fancyContent.ToString(),level,type);
            }
            return 0;
        }

        /// <summary>
        /// Re-indents XML for display. Empty or unparsable content is returned unchanged, so
        /// non-XML bodies can still be logged.
        /// </summary>
        public static string PrettyXml(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    XElement node = XElement.Parse(content);

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(sb, settings))
                        node.Save(writer);

                    return sb.ToString();
                }
                catch { }
            }

            return content;
        }

        /// <summary>
        /// Inserts a new row (ID 0) under the current transaction with an empty response, the start
        /// time set to now and DateTime.MinValue as the end time. The returned ID is meant for
        /// WriteTransactionResponse.
        /// </summary>
        public int WriteTransactionRequest(object description, string request, LogLevel level = LogLevel.Debug, string type=null)
        {
            if ((int)level <= (int)_logLevel && _database != null)
            {
                return _database.SetLogRequest(0, _transactionID, description, type, request, string.Empty,
                    DateTime.Now, DateTime.MinValue, level, null);
            }

            return 0;
        }

        /// <summary>
        /// Gated only by logID &gt; 0, not by level, because a positive ID means the request row
        /// was already written. Sets the response, an end time of now and the success state from
        /// GetSuccess.
        /// </summary>
        public void WriteTransactionResponse(int logID, string response)
        {
            if (logID > 0 && _database != null)
            {
                bool? success = GetSuccess(response);

                _database.SetLogRequest(logID, _transactionID, string.Empty, string.Empty,string.Empty, response,
                    DateTime.MinValue, DateTime.Now, LogLevel.Debug, success);
            }
        }

        /// <summary>
        /// Writes the request and response together with timings supplied by the caller, so no
        /// second call is needed.
        /// </summary>
        public void WriteTransactionRequestAndResponse(object description, string request, string response,
            DateTime start, DateTime stop, LogLevel level = LogLevel.Debug, string type=null)
        {
            if ((int)level <= (int)_logLevel && _database != null)
            {
                bool? success = GetSuccess(response);

                _database.SetLogRequest(0, _transactionID, description, type, request, response,
                    start, stop, level, success);
            }
        }

        /// <summary>
        /// The event name joins the two IDs, so project 12 and page 3 give "12:3". It is written
        /// only at Info or above.
        /// </summary>
        public void WriteProjectLog(int projectId, int pageId, string content)
        {
            if ((int)LogLevel.Info <= (int)_logLevel && _database != null)
            {
                _database.AddLogEvent(string.Format("{0}:{1}", projectId, pageId), "Project Log", content, LogLevel.Info,
                    UserName, ApplicationName, UserIP, _transactionID);
            }
        }

        public void WriteTransactionWarning(string description)
        {
            if ((int)LogLevel.Warn <= (int)_logLevel && _database != null)
            {
                // Written only at Warn or above.
                _database.AddLogEvent("Transaction Warning", string.Empty, description, LogLevel.Warn,
                    UserName, ApplicationName, UserIP, _transactionID);
            }
        }

        /// <summary>
        /// Written when the level argument passes the captured level.
        /// </summary>
        public void WriteTransactionError(string content, LogLevel level=LogLevel.Error)
        {
            if ((int)level <= (int)_logLevel && _database != null)
            {
                _database.AddLogEvent("Error", string.Empty, content,level, UserName, ApplicationName, UserIP, _transactionID);
            }
        }

        /// <summary>
        /// Written when the level argument passes the captured level. The description becomes the
        /// event name and "Event" its category.
        /// </summary>
        public void WriteTransactionEvent(string content, string description, LogLevel level=LogLevel.Debug)
        {
            if ((int)level <= (int)_logLevel && _database != null)
            {
                _database.AddLogEvent(description, "Event", content, level, UserName, ApplicationName, UserIP, _transactionID);
            }
        }

        /// <summary>
        /// Always writes to the event log under this instance's ApplicationName, whatever the
        /// level. The level argument only gates the database row, which is stored as
        /// LogLevel.Error.
        /// </summary>
        public void WriteTransactionException(Exception e, string message = null, LogLevel level=LogLevel.Error)
        {
            WriteEventLogOnly(e, ApplicationName);
            if ((int)level <= (int)_logLevel && _database != null)
            {
                string content = e.ToString();
                if (!string.IsNullOrEmpty(message))
                    content = string.Format("{0}\r\n\r\n{1}", message, content);

                _database.AddLogEvent("Exception", e.GetType().ToString(), content,LogLevel.Error, UserName, ApplicationName, UserIP, _transactionID);
            }
        }
        #endregion

        /// <summary>
        /// Always appends to the log file when one is configured, whatever the level. The database
        /// row has no user or IP and transaction 0, so static events belong to no transaction.
        /// </summary>
        public static void WriteEvent(string name, string content, LogLevel level)
        {
            WriteLogFile(content);

            Database db = DatabaseInstance;
            // LogEnabled reads the level from the database again, separately from db.
            if (db != null && LogEnabled(level))
                db.AddLogEvent("Event", name, content, level, string.Empty, ConfigurationReader.LoggerAppName, null, 0);
        }

        public static void WriteEvent(string content, LogLevel level)
        {
            // The level name becomes the event name, for example "Warn".
            WriteEvent(level.ToString(), content, level);
            return;
        }

        #region "DataView-specific Logging Methods"

        /// <summary>
        /// Only at Debug. The table is serialized as XML and stored as a transaction event.
        /// Failures go to the event log only.
        /// </summary>
        public void WriteDataSourceSchema(string name, System.Data.DataTable schema)
        {
            if ((int)LogLevel.Debug <= (int)this._logLevel)
            {
                try
                {
                    StringWriter txtWriter = new StringWriter();
                    schema.WriteXml(txtWriter);
                    this.WriteTransactionEvent(txtWriter.ToString(), string.Format("{0} DataSource Schema Query", name));
                }
                catch (Exception e)
                { WriteEventLogOnly(e); }
            }
        }

        /// <summary>
        /// Only at Debug and with a database. Each missing optional part leaves its section empty.
        /// Connector XML is included only when it has child nodes. Failures are swallowed.
        /// </summary>
        public void WriteDataViewQuery(int id, string queryDebugString, string cmdLine = null,
            XmlDocument connectorDataXML = null, System.Data.DataSet ds = null)
        {
            if ((int)LogLevel.Debug <= (int)this._logLevel && this._database != null)
            {
                try
                {
                    // Used when the database has no name for the view. For example, id 42 gives
                    // "[ID=42] DataView Query".
                    string sViewName = string.Format("ID={0}", id);
                    string sDataViewName = this._database.GetDataViewName(id);
                    if (!string.IsNullOrEmpty(sDataViewName))
                        sViewName = sDataViewName;

                    string sSummaryQuery = string.Format
                        ("DataViewSelectQuery:\r\n\r\n{0}" +
                         "\r\n\r\nGeneratedCommandText:\r\n\r\n{1}" +
                         "\r\n\r\nConnector Dataset:\r\n\r\n{2}" +
                         "\r\n\r\nCompleted DataSet:\r\n\r\n{3}",
                         queryDebugString,
                         string.IsNullOrEmpty(cmdLine) ? string.Empty : cmdLine,
                         connectorDataXML != null && connectorDataXML.HasChildNodes ? connectorDataXML.OuterXml : string.Empty,
                         ds != null ? ds.GetXml() : string.Empty);

                    this.WriteTransactionEvent(sSummaryQuery, string.Format("[{0}] DataView Query", sViewName));
                }
                catch { }
            }
        }
        #endregion

        /// <summary>
        /// Only at Debug with a page. Stores the URL and any posted form fields as a "Client"
        /// request. Returns its row ID, or 0 when skipped.
        /// </summary>
        public int WritePageRequest(System.Web.UI.Page page)
        {
            if (page != null && (int)LogLevel.Debug <= (int)_logLevel)
            {
                string details = string.Format("Uri: {0}{1}", page.Request.Url, Environment.NewLine);
                if (page.Request.Form != null && page.Request.Form.Count > 0)
                    details += string.Format("Post Data: {0}{1}", page.Request.Form, Environment.NewLine);

                return WriteTransactionRequest("Client", details, LogLevel.Debug);
            }

            return 0;
        }

        /// <summary>
        /// Levels are ordered Error 0, Warn 1, Info 2 and Debug 3. A message passes when its value
        /// is at most the configured one. For example, with Info configured, Warn (1) passes and
        /// Debug (3) does not.
        /// </summary>
        public static bool LogEnabled(LogLevel level)
        {
            return (int)level <= (int)LogLevel;
        }
        #endregion
    }
}
