using DrameVo;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace DrameVo.Installer
{
  internal class AppConfigUtil
  {
    /// <summary>
    /// Adds appSettings entries from the update's config into the application config without
    /// overwriting keys already there. Non-"add" elements, such as remove or clear, are always
    /// appended.
    /// </summary>
    public static void MergeConfig(string updateAppConfigPath)
    {
      // Look for master configuration file
      var masterConfigPath = GetMasterConfig();

      // If either file is missing, nothing happens and no error is raised.
      if (File.Exists(masterConfigPath) && File.Exists(updateAppConfigPath))
      {
        // Load slave configuration file
        var slaveDoc = new XmlDocument();
        slaveDoc.Load(updateAppConfigPath);

        // Select appSettings from slave configuration file
        var slaveKeyNodes = slaveDoc.SelectNodes("/configuration/appSettings/*");

        // Load master configuration file
        var masterDoc = new XmlDocument();
        masterDoc.Load(masterConfigPath);

        // Select appSettings node from master configuration file
        var appSettingsNode = GetAppSettings(masterDoc);

        foreach (XmlNode slaveNode in slaveKeyNodes)
        {
          if (slaveNode.NodeType == XmlNodeType.Element)
          {
            XmlElement slaveElement = (XmlElement)slaveNode;

            if (slaveElement.Name == "add")
            {
              // Check if entry was defined in master configuration file
              if (FindEntry(appSettingsNode, slaveElement.GetAttribute("key")) != null)
              {
                // entry is already available keep it untouched
                continue;
              }
            }

            // Import node from slave configuration file
            var masterNode = masterDoc.ImportNode(slaveNode, true);
            appSettingsNode.AppendChild(masterNode);
          }
        }

        // Save merged configuration
        masterDoc.Save(masterConfigPath);
      }
    }

    /// <summary>
    /// Sets each key, overwriting an existing value or adding a new "add" entry. If the config file
    /// is missing, the call silently does nothing.
    /// </summary>
    public static void UpdateSettings(Dictionary<string, string> parameter)
    {
      // Look for master configuration file
      var masterConfigPath = GetMasterConfig();

      if (File.Exists(masterConfigPath))
      {
        // Load master configuration file
        var doc = new XmlDocument();
        doc.Load(masterConfigPath);

        // Select appSettings node from master configuration file
        var appSettingsNode = GetAppSettings(doc);

        foreach (var pair in parameter)
        {
          // Check if entry was defined in master configuration file
          var node = FindEntry(appSettingsNode, pair.Key);
          if (node == null)
          {
            node = doc.CreateElement("add");
            appSettingsNode.AppendChild(node);

            node.SetAttribute("key", pair.Key);
          }
          
          node.SetAttribute("value", pair.Value);
        }

        // Save updated configuration
        doc.Save(masterConfigPath);
      }
    }

    /// <summary>
    /// The program's built config has no appSettings section until a key is written: it is added then.
    /// </summary>
    private static XmlElement GetAppSettings(XmlDocument doc)
    {
      var appSettingsNode = doc.SelectSingleNode("/configuration/appSettings") as XmlElement;
      return appSettingsNode ?? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("appSettings"));
    }

    private static XmlElement FindEntry(XmlElement appSettingsNode, string key)
    {
      foreach (XmlNode child in appSettingsNode.ChildNodes)
      {
        var element = child as XmlElement;
        // The first matching "add" wins. Later duplicates with the same key are never seen or
        // updated.
        if (element != null && element.Name == "add" && element.HasAttribute("key") && element.GetAttribute("key") == key)
        {
          return element;
        }
      }

      return null;
    }

    private static string GetMasterConfig()
    {
      return Path.Combine(Application.StartupPath, Vision4dAppInfo.ExeName + ".config");
    }
  }
}
