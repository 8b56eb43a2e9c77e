/*
 * Builds the deep learning trainer preference page on first request: a WPF DLPreferencesPage
 * hosted in a Windows Forms ElementHost, with a DLPreferencesModel as its data context. The model
 * is loaded from stored settings when it is created, saved on apply, and dropped with the control
 * on close, so the next request starts again from the stored settings.
 */
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using calnera.browser;
using BrowserControls;

namespace DeepLearningTrainer.preferences
{
    /// <summary>
    /// Connects between calnera pipline and this MVVM
    /// </summary>
    public class DLPreferencePage : calnera.browser.PreferencePage
    {
        public const string PagePath = "Deep Learning Trainer";

        /// <summary>
        /// Stays null until the page is first requested and again after close;
        /// getPreferencePageControl treats null as "build a new page".
        /// </summary>
        private System.Windows.Forms.Integration.ElementHost control = null;

        private DLPreferencesModel model = null;

        public System.Windows.Forms.Control getPreferencePageControl()
        {
            // Control and model are created together and only once per open page, so repeated
            // requests return the same host and the same unsaved edits.
            if (control == null)
            {
                model = new DLPreferencesModel();
                // LoadSettings has to run before the page binds to the model, because it fills the
                // CUDA device list that CudaDeviceItems and SaveSettings read.
                model.LoadSettings();

                control = new ElementHost { Child = new DLPreferencesPage { DataContext = model } };
                control.HelpRequested += delegate(object s, HelpEventArgs e)
                {
                    // Show manual page for this preference page
                    ContextHelpProvider.ShowHelp(4008);
                    e.Handled = true;
                };
            }

            return control;
        }

        public string getPreferencePagePath()
        {
            return PagePath;
        }

        public void onPreferencePageApply()
        {
            // The model is null if the page was never shown or has already been closed, and in
            // that case apply does nothing.
            model?.SaveSettings();
        }

        public void onPreferencePageClose()
        {
            // Disposing and clearing both fields means a reopened page gets a new control and a
            // model reloaded from stored settings, so unapplied edits are lost.
            control?.Dispose();
            control = null;

            model = null;
        }
    }
}
