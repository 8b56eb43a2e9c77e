/*
 * Gives access to this plugin's root preferences node, which is looked up by a fixed id through
 * the browser preferences service.
 */
using calnera.browser.preferences;
using static calnera.Browser;

namespace metadataviewer.preferences
{
    internal static class Preferences
    {
        private const string PREF_ID = "MetadataViewer";

        private static IPreferencesNode GetNode()
        {
            return PreferencesService.getPreferencesRootNode(PREF_ID);
        }
    }
}
