namespace calnera.eveviewer.preferences
{
    using System.Windows.Forms;
    using calnera.browser;


    /// <summary>
    /// Defines a page in the Preferences dialog.
    /// </summary>
    /// <seealso cref="PreferencePage" />
    internal class EveDataSettingsPreferencesPage
    : PreferencePage
    {
        #region Fields

        /// <summary>
        /// Created lazily by getPreferencePageControl and released by onPreferencePageClose, so it
        /// is null whenever the page has not been shown since the last close.
        /// </summary>
        private EveDataSettingsPreferencesControl m_control;

        #endregion

        #region Methods


        #region PreferencePage Members

        /// <summary>
        /// Gets the control of the preference page, creating it on first use.
        /// </summary>
        /// <returns></returns>
        public Control getPreferencePageControl()
        {
            if (m_control == null)
            {
                m_control = new EveDataSettingsPreferencesControl();
            }

            return m_control;
        }

        /// <summary>
        /// Gets the preference page path.
        /// </summary>
        /// <returns></returns>
        public string getPreferencePagePath()
        {
            // This slash-separated path places the page in the dialog tree next to the general
            // settings page.
            return ("Viewers/4D Viewer/Data Settings");
        }

        /// <summary>
        /// Called when preference page applied.
        /// </summary>
        public void onPreferencePageApply()
        {
            // Does nothing if the page was never opened, since no control exists to read values
            // from.
            m_control?.OnApply();
        }


        /// <summary>
        /// Called when the preference page is closing.
        /// </summary>
        public void onPreferencePageClose()
        {
            if (m_control != null)
            {
                // Disposing and clearing the field means the next request builds a fresh control
                // from the stored preferences.
                m_control.Dispose();
                m_control = null;
            }
        }

        #endregion

        #endregion
    }
}
