using System;
using System.Xml;
using System.IO;
using System.Configuration;
using Telrino.Classes.Logger;

namespace Telrino.Classes.Configuration
{
    /// <summary>
    /// Wrapper class for updating an appSettings section
    /// in an arbitrary configuration file.
    /// </summary>
    public class AppSettingsDocument 
    {
        XmlDocument _doc;
        private bool _isProtected;
        private bool _isModified;
        private string _filePath = string.Empty;

        /// <summary>
        /// Constructor that accepts a full path to an existing .config file
        /// </summary>
        public AppSettingsDocument(string filePath)
        {
            Load(filePath);
        }

        /// <summary>
        /// Retrieves the current configuration, physically creating a file if it doesn't exist.
        /// If the file exists and has been protected (for example, by IIS), the method opens the file with the current user credentials
        /// and decrypts the appSettings section if required, before returning a reference to the configuration.
        /// </summary>
        /// <param name="path">The full physical path to the configuration file.</param>
        /// <returns>An initialized and ready-to-go AppSettingsDocument instance.</returns>
        /// <remarks>
        /// This is probably the best and the most secure (beacuse of the internal file creation) way for working with any out-of-the-box protected configuration types,
        /// including ASP.NET web.configs protected by IIS during the deployment.
        /// You will not be able to save the file afterwards as it will be protected by the machine key of the web server.
        /// </remarks>
        public static AppSettingsDocument Get(string path)
        {
            // Creates a bare "configuration" root only when the file is missing, so the
            // constructor below always finds a file to load.
            if (!File.Exists(path))
            {
                // Cannot use 'OpenMappedExeConfiguration' on a non-existing file, as
                // it uses the current process context, rather than the target file to 
                // construct the configuration instance, and therefore will silently
                // create any missing files, including the target config, and return
                // a fresh instance, should it not exists.
                // so we create it
                XmlDocument doc = new XmlDocument();
                XmlNode docElement = doc.CreateElement("configuration");
                doc.AppendChild(docElement);
                doc.Save(path);
            }

            return new AppSettingsDocument(path);
        }

        /// <summary>
        /// Convenience method to delete a config file.
        /// </summary>
        /// <param name="path">The full physical path to the configuration file.</param>
        public static void Delete(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Loads a completely arbitrary config file and reads appSettings
        /// </summary>
        /// <param name="filePath">The full physical path to the configuration file.</param>
        private void Load(string filePath)
        {
            if (File.Exists(filePath))
            {
                _filePath = filePath;
                // Protection is read through the configuration API before the raw XML is loaded,
                // because the raw document only holds the encrypted form of the section.
                _isProtected = IsSectionProtected("appSettings");
        
                _doc = new XmlDocument();
                _doc.Load(_filePath);
                // When the section is protected, the encrypted appSettings node in _doc is
                // replaced by its decrypted XML, so later XPath reads and writes see plain keys.
                if (_isProtected)
                {
                    System.Configuration.Configuration config = OpenConfigurationFile(_filePath);
                    XmlNode configNode = _doc.SelectSingleNode("configuration");
                    UnProtectSection(config, configNode, "appSettings");
                }
            }
            else
            {
                // A missing file leaves _doc null. Every setter then does nothing and GetAnyString
                // returns an empty string, with only a warning in the event log.
                TelrinoLog.WriteEventLogOnly(
                    string.Format("Unable to load configuration file '{0}'\n{1}", filePath, Environment.StackTrace), System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Allows assigning of a value to keyName. By
        /// default, it's expected that the binding element
        /// exists. OYU can specify createIfMissing = true
        /// to force the element to be created in which
        /// case SetKey acts like AddKey().
        /// </summary>
        /// <param name="keyName">Name of the key to set</param>
        /// <param name="value">Value to set the key to</param>
        /// <param name="createIfMissing">If it doesn't exist create it</param> 
        internal void SetKey(string keyName, string value, bool createIfMissing)
        {
            if (_doc == null)
                return;

            // keyName is placed inside the XPath string literal as is, so a name that contains an
            // apostrophe makes the expression invalid.
            string xPath = string.Format("/configuration/appSettings/add[@key='{0}']/@value", keyName);
            XmlNode node = _doc.SelectSingleNode(xPath);

            // When the key is missing and createIfMissing is false, the call below finds no node
            // and changes nothing.
            if (node == null)
            {
                if (createIfMissing)
                {
                    this.AddKey(keyName, value);
                    return;
                }
            }

            this.SetKey(keyName, value);
        }

        #region Convenience methods

        /// <summary>
        /// Allows assigning of a double value to a keyName. 
        /// Element must exist.
        /// </summary>
        /// <param name="keyName">Name of the key to set</param>
        /// <param name="value">Value to set the key to</param>
        internal void SetKey(string keyName, double value)
        {
            string xPath = string.Format("/configuration/appSettings/add[@key='{0}']/@value", keyName);

            // value.ToString() uses the current culture, so 1.5 may be written as "1,5" on some
            // machines.
            this.SetAnyString(xPath, value.ToString());
        }

        /// <summary>
        /// Allows assigning of a string value to a keyName. 
        /// Element must exist.
        /// </summary>
        /// <param name="keyName">Name of the key to set</param>
        /// <param name="value">Value to set the key to</param>
        public void SetKey(string keyName, string value)
        {
            string xPath = string.Format("/configuration/appSettings/add[@key='{0}']/@value", keyName);
            this.SetAnyString(xPath, value);
        }

        public void SetAnyString(string xPath, string value)
        {
            this.SetAnyString(xPath, value, false);
        }

        public string GetAnyString(string xPath)
        {
            if (this.IsLoaded)
            {
                XmlNode node = _doc.SelectSingleNode(xPath);
                if (node != null)
                    return node.InnerText;
            }
            return string.Empty;
        }

        public void SetAnyString(string xPath, string value, bool createIfMissing)
        {
            if (this.IsLoaded)
            {
                XmlNode node = _doc.SelectSingleNode(xPath);
                // The comparison is case-sensitive. An identical value leaves IsModified
                // untouched, so Save skips the write.
                if (node != null && string.Compare(node.InnerText, value, false) != 0)
                {
                    // *** Make sure it's not set to the same value as is existing                
                    node.InnerText = value;
                    this._isModified = true;
                }
                else if (createIfMissing)
                {
                    // The builder creates any missing elements along the path.
                    XmlDocumentBuilder doc = new XmlDocumentBuilder(_doc);
                    // An '@' after the last '/' means the path ends in an attribute. For example,
                    // "/a/b/@c" gives 5 > 4.
                    if (xPath.LastIndexOf('@') > xPath.LastIndexOf('/'))
                        doc.AddAttribute(xPath, value);
                    else
                        doc.AddElement(xPath, value);
                    doc.Build();
                    this._isModified = true;
                }
            }
        }

        /// <summary>
        /// Allows assigning of an integer value to a keyName. 
        /// Element must exist.
        /// </summary>
        /// <param name="keyName">Name of the key to set</param>
        /// <param name="value">Value to set the key to</param>
        public void SetKey(string keyName, int value)
        {
            this.SetKey(keyName, value.ToString());
        }

        /// <summary>
        /// Allows assigning of a Boolean value to a keyName. 
        /// Element must exist.
        /// </summary>
        /// <param name="keyName">Name of the key to set</param>
        /// <param name="value">Value to set the key to</param>
        public void SetKey(string keyName, bool value)
        {
            // Booleans are written in lowercase as "true" or "false".
            this.SetKey(keyName, value.ToString().ToLower());
        }

        /// <summary>
        /// Creates a new key in the AppSettings section
        /// </summary>
        /// <param name="keyName">Name of the key to create</param>
        /// <param name="value">Value to assign to the key.</param>
        public void AddKey(string keyName, string value)
        {
            try
            {
                // *** Get the AppSettings Element
                XmlNode node = _doc.SelectSingleNode("//*/appSettings");

                // A file without appSettings gets an empty section appended under the
                // configuration root.
                if(node == null)
                {
                    XmlNode configSectionNode = _doc.SelectSingleNode("//configuration");
                    if (configSectionNode != null)
                    {
                        XmlNode newAppSettingsNode = _doc.CreateElement("appSettings");

                        configSectionNode.AppendChild(newAppSettingsNode);
                        node = newAppSettingsNode;
                    }
                }
                
                // If neither appSettings nor a configuration root exists, node is still null here
                // and this line throws. The catch below only logs, and nothing is added.
                XmlNode keyNode = node.SelectSingleNode("add[@key='" + keyName + "']");
                // An existing key keeps its old value. Only a missing key receives the supplied
                // value, yet the document is still marked modified.
                if (keyNode == null)
                {
                    // *** Key doesn't exist - create a new one                
                    keyNode = _doc.CreateElement("add");

                    XmlAttribute attKey = _doc.CreateAttribute("key");
                    attKey.Value = keyName;

                    XmlAttribute attValue = _doc.CreateAttribute("value");
                    attValue.Value = value;

                    keyNode.Attributes.Append(attKey);
                    keyNode.Attributes.Append(attValue);
                    node.AppendChild(keyNode);
                }

                _isModified = true;
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteEventLogOnly(ex);
            }
        }

        /// <summary>
        /// Removes an existing key with the specified name from the AppSettings section
        /// </summary>
        /// <param name="keyName"></param>
        public void RemoveKey(string keyName)
        {
            try
            {
                // *** Get the AppSettings Element
                XmlNode node = _doc.SelectSingleNode("//*/appSettings");

                // A file without appSettings makes node null. The exception is logged and nothing
                // is removed.
                XmlNode keyNode = node.SelectSingleNode("add[@key='" + keyName + "']");
                if (keyNode != null)
                {
                    node.RemoveChild(keyNode);
                    _isModified = true;
                }
            }
            catch (Exception ex)
            {
                TelrinoLog.WriteEventLogOnly(ex);
            }
        }
        #endregion

        #region Methods
        #region Data Access

        /// <summary>
        /// Saves the configuration file based on the IsProtected flag.
        /// </summary>
        public void Save()
        {
            this.Save(this._isProtected);
        }

        /// <summary>
        /// Saves changes and applies encryption based on the provided flag.
        /// </summary>
        /// <param name="encrypt">True to apply Windows DPAPI protection.</param>
        public void Save(bool encrypt)
        {
            if (this.IsLoaded)
            {
                // Writes when content changed, or when the requested protection differs from the
                // current one. Save(false) on a protected file therefore writes it decrypted.
                if (this.IsModified || this.IsProtected != encrypt)
                {
                    // _doc holds decrypted appSettings, so this writes plain text first.
                    // Encryption is then applied to the file on disk through the configuration
                    // API.
                    _doc.Save(this._filePath);
                    
                    if (encrypt)
                        this.ProtectSection("appSettings");

                    // Reloading refreshes _isProtected and _doc from what is now on disk.
                    this.Load(this._filePath);
                }
            }
        }
        #endregion

        #region Encryption
        /// <summary>
        /// Determines whether or not a configuration section is encrypted
        /// </summary>
        /// <param name="sectionName">Name of the section to access.</param>
        /// <returns>True if the section is encrypted, false otherwise.</returns>
        private bool IsSectionProtected(string sectionName)
        {
            System.Configuration.Configuration config = OpenConfigurationFile(this._filePath);
        
            ConfigurationSection section = config.GetSection(sectionName);

            return section.SectionInformation.IsProtected;
        }

        /// <summary>
        /// Encrypts a named configuration section with Windows DPAPI.
        /// </summary>
        /// <param name="sectionName">Name of the section in the configuration file.</param>
        private void ProtectSection(string sectionName)
        {
            ProtectSection(OpenConfigurationFile(this._filePath), sectionName);
        }

        /// <summary>
        /// Opens a configuration file using standard user level.
        /// </summary>
        private static System.Configuration.Configuration OpenConfigurationFile(string configFilePath)
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = configFilePath;
            // ConfigurationUserLevel.None opens only the mapped file and merges no per-user
            // configuration files.
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap,ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Encrypts a specified section within an opened configuration file.
        /// </summary>
        private static void ProtectSection(System.Configuration.Configuration config, string sectionName)
        {
            ConfigurationSection section = config.GetSection(sectionName);

            if (section != null && !section.SectionInformation.IsProtected)
            {
                // The DPAPI provider ties the ciphertext to this machine, so the encrypted file
                // can only be read where it was protected.
                section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                config.Save();
            }
        }

        /// <summary>
        /// Decrypts a specified section within the supplied configuration.
        /// </summary>
        private void UnProtectSection(System.Configuration.Configuration config, XmlNode configurationNode, string sectionName)
        {
            ConfigurationSection appSettingSection = config.GetSection("appSettings");
            appSettingSection.SectionInformation.GetRawXml();
            XmlNode appSettingsNode = configurationNode.SelectSingleNode(sectionName);

            XmlDocument tempDoc = new XmlDocument();
            // GetRawXml returns the section as plain XML once the provider has decrypted it.
            tempDoc.LoadXml(appSettingSection.SectionInformation.GetRawXml());
            // Nodes created by tempDoc must be imported before they can be inserted into _doc.
            XmlNode importNode = _doc.ImportNode(tempDoc.FirstChild, true);
            configurationNode.ReplaceChild(importNode, appSettingsNode);
        }
        #endregion
        #endregion

        #region Instance Properties
        public bool IsLoaded
        {
            get 
            { 
                return this._doc != null; 
            }
        }

        /// <summary>
        /// Gets and sets a value for the Modified flag, which tells whether the file
        /// changed in memory and needs to be saved to disk.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return this._isModified;
            }
            set
            {
                this._isModified = value;
            }
        }

        /// <summary>
        /// Gets a value specifying whether the currently loaded configuration file is encrypted or not.
        /// </summary>
        public bool IsProtected
        {
            get { return _isProtected; }
        }

        /// <summary>
        /// Exposes the raw XML document that is loaded in memory.
        /// </summary>
        public XmlDocument XmlDocument
        {
            get
            {
                return this._doc;
            }
        }
        #endregion
    }

}
