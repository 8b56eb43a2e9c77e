using System.Drawing;
using calnera.browser.preferences;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// The track editor window's own settings, kept in the preferences between sessions: whether it
    /// floats on top of the main window and its last bounds (empty: none saved yet).
    /// </summary>
    internal static class DialogSettings
    {
        private const string Preferences_ID = "objecttrackeditor";
        private const string Key_IsPinned = "pinned";
        private const string Key_Bounds = "bounds";

        private static IPreferencesNode PreferencesNode => Browser.PreferencesService.getPreferencesRootNode(Preferences_ID);

        public static bool IsPinned
        {
            get => PreferencesNode.getBoolean(Key_IsPinned, true);
            set => PreferencesNode.setBoolean(Key_IsPinned, value);
        }

        public static Rectangle Bounds
        {
            get => PreferencesNode.getRectangle(Key_Bounds, Rectangle.Empty);
            set => PreferencesNode.setRectangle(Key_Bounds, value);
        }
    }
}
