using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// The preference pages the plug-ins registered, by path; shows them in the preferences
    /// dialog.
    /// </summary>
    public class PreferencePageRegistry
    {
        private readonly List<PreferencePage> m_pages = new List<PreferencePage>();

        public void registerPreferencePage(PreferencePage page)
        {
            m_pages.Add(page);
        }

        /// <summary>The registered pages, ordered by path.</summary>
        public IList<PreferencePage> getPreferencePages()
        {
            return m_pages.OrderBy(p => p.getPreferencePagePath(), StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The page registered under the path, or the first page below it; null if none.
        /// </summary>
        public PreferencePage findPreferencePage(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string trimmed = path.Trim('/');
            IList<PreferencePage> pages = getPreferencePages();
            return pages.FirstOrDefault(p => string.Equals(p.getPreferencePagePath().Trim('/'), trimmed, StringComparison.OrdinalIgnoreCase))
                ?? pages.FirstOrDefault(p => p.getPreferencePagePath().Trim('/').StartsWith(trimmed + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Shows the preferences dialog.</summary>
        public DialogResult ShowPreferencesDialog()
        {
            return ShowPreferencesDialog(null);
        }

        /// <summary>Shows the preferences dialog with the page of the given path selected.</summary>
        public DialogResult ShowPreferencesDialog(string path)
        {
            using (PreferencesDialog dialog = new PreferencesDialog(getPreferencePages(), findPreferencePage(path)))
            {
                return dialog.ShowDialog(BrowserUI.MainWindow);
            }
        }
    }
}
