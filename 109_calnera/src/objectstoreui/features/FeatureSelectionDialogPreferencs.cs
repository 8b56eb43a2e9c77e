/*
 * Stores the ShowExcludeFeatures string array under the feature selection dialog's preferences
 * node; an empty array is passed as the default when reading.
 */
using calnera.browser;
using calnera.browser.preferences;

namespace calnera.objectstoreui.features
{
    static class FeatureSelectionDialogPreferencs
    {
        /// <summary>
        /// The node is looked up again on every get and every set, so nothing is cached here.
        /// </summary>
        private static IPreferencesNode GetPreferencesNode()
        {
            return Browser.PreferencesService.getPreferences("calnera.objectstoreui.features").getPreferencesNode("FeatureSelectionDialog");
        }

        public static string[] ShowExcludeFeatures
        {
            get
            {
                return GetPreferencesNode().getStringArray("ShowExcludeFeatures", new string[] { });
            }
            set
            {
                GetPreferencesNode().setStringArray("ShowExcludeFeatures", value);
            }
        }
    }
}
