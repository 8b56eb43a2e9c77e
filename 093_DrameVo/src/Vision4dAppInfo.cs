/*
 * Supplies fixed identity values for the executable this updater serves, plus lookups in that
 * executable's own config file beside it. GetAppData and GetBrandingInfo open the configuration
 * through ConfigurationManager. They fall back to built-in values when the executable is missing
 * or reading fails. The app-data flags read here are the ones Program writes through
 * AppConfigUtil.
 */
using System;
using System.IO;
using System.Configuration;
using System.Reflection;

internal class Vision4dBrandingInfo
{
  /// <summary>
  /// Built-in values, returned as-is when no config can be read and used for each key
  /// GetBrandingInfo does not find.
  /// </summary>
  public Vision4dBrandingInfo()
  {
    Branding = "CALNERA";
    ProductURL = "https://www.imaging-vendor.example/pro";
    SupportMail = "support@imaging-vendor.example";
    SupportTel = "+49 000 0000 0000";
  }

  public string SupportMail { get; set; }

  public string SupportTel { get; set; }
  public string ProductURL { get; set; }

  public string Branding { get; set; }
}

internal class Vision4dAppInfo {

  #region Implementation

  private static object m_internalSyncObject = new object();
  private static string m_assemblyProductName = null;

  private const string const_ExeName = "calneraPro.exe";
  private const string const_ProductName = "calnera Pro";
  private const string const_DataFolder = "Vision4D";

  #endregion Implementation

  #region Public Properties (Statics)

  public static string ExeName
  {
    get
    {
      return const_ExeName;
    }
  }

  /// <summary>
  /// NoAppData equal to "1" selects an AppData folder inside startupDirectory. Otherwise
  /// SingleUserMode "1" selects the per-user roaming folder and anything else the all-users folder,
  /// each with two fixed subfolders appended. Any other value, including "true", counts as off.
  /// </summary>
  public static string GetAppData(string startupDirectory)
  {
    string exeName = Path.Combine(startupDirectory, ExeName);

    if (File.Exists(exeName))
    {
      try
      {
        var config = ConfigurationManager.OpenExeConfiguration(exeName);
        bool singleUser = getSetting(config, "SingleUserMode");
        bool AppDataDirectory = getSetting(config, "NoAppData");

        if (AppDataDirectory)
        {
          return Path.Combine(startupDirectory, "AppData");
        }
        else
        {
          Environment.SpecialFolder packageDir = singleUser ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData;
          string productName = "Vision4D x64";
          return Path.Combine(Environment.GetFolderPath(packageDir), "calnera", productName);
        }
      }
      catch (System.Exception)
      {
        // do nothing
      }
    }
    // Also reached when the config cannot be opened or read, so failures give the local AppData
    // folder.
    return /* default path */ Path.Combine(startupDirectory, "AppData");
  }

  public static Vision4dBrandingInfo GetBrandingInfo(string startupDirectory)
  {
    string exeName = Path.Combine(startupDirectory, ExeName);
    if (File.Exists(exeName))
    {
      try
      {
        var config = ConfigurationManager.OpenExeConfiguration(exeName);

        var appInfo = new Vision4dBrandingInfo();
        // Each key falls back independently; a key present with an empty value yields an empty
        // string.
        appInfo.Branding = getSetting(config, "Branding", appInfo.Branding);
        appInfo.ProductURL = getSetting(config, "ProductURL", appInfo.ProductURL);
        appInfo.SupportMail = getSetting(config, "SupportMail", appInfo.SupportMail);
        appInfo.SupportTel = getSetting(config, "SupportTel", appInfo.SupportTel);

        return appInfo;
      }
      catch (System.Exception)
      {
        // Do Nothing
      }
    }
    return new Vision4dBrandingInfo();
  }

  public static string BasicProductName
  {
    get
    {
      return const_ProductName;
    }
  }

  public static string ViewerPreferencesFileName
  {
    get
    {
      return "calnera.vision4d.plugin.eveviewer.preferences2";
    }
  }

  public static string AssemblyProductName
  {
    get
    {
      // The lock makes concurrent first reads compute the name once; later reads return the cached
      // value.
      lock (m_internalSyncObject)
      {
        if (m_assemblyProductName == null)
        {
          // Reads the attribute from the assembly holding this class, which is the updater itself;
          // CalneraUpdateManifest compares the manifest's Application entry with this value.
          object[] attributes = typeof(Vision4dAppInfo).Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);

          if (attributes.Length > 0)
          {
            m_assemblyProductName = ((AssemblyProductAttribute)attributes[0]).Product;
          }
          else
          {
            // fallback switch to default
            m_assemblyProductName = const_ProductName;
          }
        }

        return m_assemblyProductName;
      }
    }
  }

  public static string ProductVersion
  {
    get
    {
      return "4.6.0";
    }
  }

  private static bool getSetting(System.Configuration.Configuration config, string name)
  {
    var setting = config.AppSettings.Settings[name];

    // A missing key reads as false; only the exact string "1" is true.
    return (setting != null) && (setting.Value == "1");
  }

  private static string getSetting(System.Configuration.Configuration config, string name, string defaultValue)
  {
    var setting = config.AppSettings.Settings[name];

    if (setting != null)
    {
      return setting.Value;
    }

    return defaultValue;
  }

  #endregion Public Properties (Statics)
}
