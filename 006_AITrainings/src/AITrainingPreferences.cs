/*
 * Reads the cloud base address from the plugin's preference node and falls back to a built-in
 * default when the key is unset.
 */
using calnera.browser.preferences;


namespace AITrainings {
  internal class AITrainingPreferences {
    private static readonly IPreferencesNode m_preferenceNode;
    public const string ARIVISCLOUD_BASEURL = "calnera_cloud_base_url";
    private const string DEFAULT_ARIVISCLOUD_BASEURL = "https://www.cloud.example";
    
    public static string CalneraCloudUrl => m_preferenceNode.getString(ARIVISCLOUD_BASEURL, DEFAULT_ARIVISCLOUD_BASEURL);


    /// <summary>
    /// Writes the current or default value back on first use, so the key is present in the stored
    /// preferences afterwards even if it was missing.
    /// </summary>
    static AITrainingPreferences(){
      m_preferenceNode = calnera.Browser.PreferencesService.getPreferencesRootNode ("AITrainings");
      m_preferenceNode.setString(ARIVISCLOUD_BASEURL, m_preferenceNode.getString(ARIVISCLOUD_BASEURL, DEFAULT_ARIVISCLOUD_BASEURL));
    }
  }
}
