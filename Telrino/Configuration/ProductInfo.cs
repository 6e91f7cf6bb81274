/*
 * Reads one product's settings from an XML application-info file, picking the Application element
 * whose ID equals the fixed product ID, and writes only the connection string back. The
 * constructor stores the path and calls Load at once, so each instance reflects the file as it was
 * when read. ReplaceVariables fills bracketed placeholders from the loaded properties and the
 * machine name, and the two config-service URIs are built through it.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Telrino.Configuration
{
  public class ProductInfo
  {
    /// <summary>
    /// Key matched against each Application element's ID child in both Load and Save.
    /// </summary>
    private const int PRODUCT_APP_ID = 21;

    private string appInfoPath;

    public int ID { get { return PRODUCT_APP_ID; } }

    public string Name { get; set; }

    public string Version { get; set; }

    public int Build { get; set; }

    public string InstallPath { get; set; }

    public string UpdateDatabase { get; set; }

    public string  IISWebSiteName { get; set;}

    public string ShippingVirtualDirectory { get; set; }

    public string ProjectsVirtualDirectory { get; set;}
    
    public string ApplicationPoolName { get; set; }

    public string ConnectionString
    {
      get;
      set;
    }

    /// <summary>
    /// Set once a matching Application element is found; stays false if none matches.
    /// </summary>
    public bool IsInstalled { get; private set; }

    /// <summary>
    /// Set only when the matching element also has a Configuration child.
    /// </summary>
    public bool HasData { get; private set; }

    public Uri ProjectsServerConfigWebServiceUri
    {
      get
      {
        return new Uri(ReplaceVariables("http://[MACHINENAME]/[PROJECTSVIRTUALDIRECTORY]/services/config.asmx"));
      }
    }

    public Uri ShipmentServerConfigWebServiceUri
    {
      get
      {
        return new Uri(ReplaceVariables("http://[MACHINENAME]/[SHIPPINGVIRTUALDIRECTORY]/services/config.asmx"));
      }
    }

    public ProductInfo(string appInfoPath)
    {
      this.appInfoPath = appInfoPath;
      Load();
    }

    public string ReplaceVariables(string str)
    {
      // Null or empty input is returned unchanged; a null property removes its placeholder, since
      // string.Replace treats a null replacement as empty.
      if (!string.IsNullOrEmpty(str))
      {
        str = str.Replace("[INSTALLDIR]", InstallPath);
        str = str.Replace("[SHIPPINGVIRTUALDIRECTORY]", ShippingVirtualDirectory);
        str = str.Replace("[PROJECTSVIRTUALDIRECTORY]", ProjectsVirtualDirectory);
        str = str.Replace("[MACHINENAME]", Environment.MachineName);
      }

      return str;
    }

    public void Load()
    {
      XDocument xDoc = XDocument.Load(appInfoPath);

      foreach (XElement app in xDoc.Descendants("Application"))
      {
        // int.Parse throws if any Application lacks a numeric ID, even one that would not match.
        int appId = int.Parse(app.Element("ID").Value);

        // The loop continues after a match, so with duplicate IDs the last element's values win.
        if (appId == PRODUCT_APP_ID)
        {
          this.Name = app.Element("Name").Value;
          this.Version = app.Element("Version").Value;
          this.Build = int.Parse(app.Element("Build").Value);
          this.InstallPath = app.Element("InstallPath").Value;
          this.IsInstalled = true;

          var config = app.Element("Configuration");

          if (config != null)
          {
            this.UpdateDatabase = NodeValueOrNull(config.Element("UpdateDatabase"));

            this.IISWebSiteName = NodeValueOrNull(config.Element("IISWebSiteName"));
            this.ShippingVirtualDirectory = NodeValueOrNull(config.Element("ShippingVirtualDirectory"));
            this.ProjectsVirtualDirectory = NodeValueOrNull(config.Element("ProjectsVirtualDirectory"));
            this.ApplicationPoolName = NodeValueOrNull(config.Element("ApplicationPoolName"));
            this.ConnectionString = NodeValueOrNull(config.Element("ConnectionString"));

            this.HasData = true;
          }
        }
      }
    }
    
    private string NodeValueOrNull(XElement node)
    {
      // Missing elements and whitespace-only text both become null.
      if (node != null && !string.IsNullOrWhiteSpace(node.Value))
      {
        return node.Value;
      }

      return null;
    }

    public void Save()
    {
      var xDoc = XDocument.Load(appInfoPath);

      // SingleOrDefault throws when more than one element carries the product ID.
      var app = xDoc.Descendants("Application").Where(a => { return int.Parse(a.Element("ID").Value) == PRODUCT_APP_ID; }).SingleOrDefault();

      if (app != null)
      {
        var config = app.Element("Configuration");

        // A blank connection string is never written, so the file keeps its existing value.
        if (config != null && !string.IsNullOrWhiteSpace(this.ConnectionString))
        {
          var data = config.Element("ConnectionString");
          if (data == null)
          {
            config.Add(new XElement("ConnectionString", this.ConnectionString));
          }
          else
          {
            config.Element("ConnectionString").Value = this.ConnectionString;
          }
        }
      }

      // The file is rewritten even when no matching Application was found.
      xDoc.Save(appInfoPath);
    }
  }
}
