/*
 * Exposes the default optimizer and algorithm identifiers as two string preferences. They are kept
 * under the root node of a preferences store fetched from the browser's preferences service. The
 * node is fetched on first use and cached in a static field for all later reads and writes.
 */
using System;
using preferences = calnera.browser.preferences;

namespace calnera.alignment.core
{
    public static class AlignmentCoreSettings
    {
        #region Properties
        #region Properties / PreferencesNode (static)

        private static preferences.IPreferencesNode Node
        {
            get
            {
                // The node is fetched on the first access of either property and reused after
                // that.
                if (m_node == null)
                {
                    m_node = Browser.PreferencesService.getPreferences(s_PreferencesId).getRootNode();
                }
                return m_node;
            }
        }
        #endregion

        public static string DefaultOptimizerId
        {
            get { return Node.getString(s_DefaultOptimizerId, String.Empty); }
            set
            {
                // Assigning null deletes the key instead of storing a value. After that, the
                // getter returns String.Empty again.
                if (value == null)
                {
                    Node.removeValue(s_DefaultOptimizerId);
                }
                else 
                {
                    Node.setString(s_DefaultOptimizerId, value);
                }
            }
        }

        public static string DefaultAlgorithmId
        {
            get { return Node.getString(s_DefaultAlgorithmId, String.Empty); }
            set
            {
                // Same null handling as DefaultOptimizerId.
                if (value == null)
                {
                    Node.removeValue(s_DefaultAlgorithmId);
                }
                else
                {
                    Node.setString(s_DefaultAlgorithmId, value);
                }
            }
        }
        #endregion

        private static string s_DefaultOptimizerId = "defaultoptimizerid";
        private static string s_DefaultAlgorithmId = "defaultalgorithmid";
        private static string s_PreferencesId = "calnera.browser.alignment.core";
        private static preferences.IPreferencesNode m_node = null;
    }
}
