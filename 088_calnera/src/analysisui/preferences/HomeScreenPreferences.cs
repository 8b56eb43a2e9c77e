/*
 * Stores the home-screen display flags in a "homescreen" child node of the analysis UI
 * preferences. The keys are the property names, both default to true, and setters raise no change
 * notification.
 */
using calnera.browser;
using calnera.browser.preferences;

namespace calnera.analysisui.preferences
{
    public static class HomeScreenPreferences
    {
        static IPreferencesNode m_preferenceNode = null;

        public static bool ShowGuides
        {
            // nameof makes the property name the stored key, so renaming the property stops
            // reading previously stored values.
            get => Node.getBoolean(nameof(ShowGuides), true);
            set => Node.setBoolean(nameof(ShowGuides), value);
        }

        public static bool ShowSamples
        {
            get => Node.getBoolean(nameof(ShowSamples), true);
            set => Node.setBoolean(nameof(ShowSamples), value);
        }

        static IPreferencesNode Node
        {
            get
            {
                if (m_preferenceNode == null)
                {
                    // Looked up on first access and then reused from the cached field.
                    m_preferenceNode = Browser.PreferencesService.getPreferences("com.calnera.browser.module.AnalysisUI").getPreferencesNode("homescreen");
                }

                return m_preferenceNode;
            }
        }
    }
}
