using System.Windows.Forms;

using BrowserControls;

using calnera.browser;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// The preference page class for the operations preferences.
    /// </summary>
    internal class OperationsPreferencePage : PreferencePage
    {
        /// <summary>
        /// The path under which this page is listed in the preferences.
        /// </summary>
        public const string Path = "Analysis/Operations";

        /// <summary>
        /// The control showed within this preference page.
        /// </summary>
        private Control m_control;
        /// <summary>
        /// The model shared between the views.
        /// </summary>
        private OperationsPreferenceModel m_model;

        /// <summary>
        /// Gets the path under which this page is listed in the preferences.
        /// </summary>
        /// <returns>The preference path.</returns>
        public string getPreferencePagePath()
        {
            return Path;
        }

        /// <summary>
        /// Gets the control showed within this preference page.
        /// </summary>
        /// <returns>The control of the preference page.</returns>
        public Control getPreferencePageControl()
        {
            // Builds the model and its control once and reuses them until the page closes.
            if ( m_control == null )
            {
                m_model = new OperationsPreferenceModel();
                // Settings load before the control is attached, so bindings read the stored values
                // on first display.
                m_model.LoadSettings();
                // ElementHost embeds the WPF control inside the Windows Forms preference dialog.
                m_control = new System.Windows.Forms.Integration.ElementHost() {
                    Child = new OperationPreferencesControl() { DataContext = m_model }
                };
                m_control.HelpRequested += ( object s, HelpEventArgs e ) =>
                {
                    ContextHelpProvider.ShowHelp( 4002 );
                    // Marks the help request handled so it does not pass on to parent controls.
                    e.Handled = true;
                };
            }
            return m_control;
        }

        /// <summary>
        /// Called when the preference page will be closed.
        /// </summary>
        public void onPreferencePageClose()
        {
            // Clearing both fields makes the next getPreferencePageControl call rebuild them and
            // reload the settings.
            m_control?.Dispose();
            m_control = null;
            m_model?.Dispose();
            m_model = null;
        }

        /// <summary>
        /// Called when the preference page will be closed and the user
        /// applied changes in this page.
        /// </summary>
        public void onPreferencePageApply()
        {
            // Does nothing if the control was never requested, because no model exists yet.
            m_model?.SaveSettings();
        }
    }
}
