using calnera.browser.preferences;

namespace calnera.browser.cloud
{
    /// <summary>
    /// The user's sign-in settings, kept in the browser preferences (node "cloud/authentication").
    /// </summary>
    public static class UserAuthenticationPreferences
    {
        public const string NodePath = "cloud/authentication";
        public const string RedirectPortKey = "redirectPort";

        /// <summary>
        /// The sign-in redirect URI: the format filled with the port the user set, else with the
        /// given default port.
        /// </summary>
        public static string GetRedirectUri(string format, int port)
        {
            IPreferencesService preferences = Browser.PreferencesService;
            if (preferences != null)
                port = preferences.getBrowserPreferences().getPreferencesNode(NodePath).getInt32(RedirectPortKey, port);
            return string.Format(format, port);
        }
    }
}
