/*
 * Adapts AnalysisPreferencesModel to the preference-page interface. The hosted WPF control and its
 * model are built on the first request, saved on apply, and disposed on close, so the next request
 * builds fresh ones from stored settings.
 */
using calnera.browser;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace calnera.analysisui.preferences
{
    internal class AnalysisPreferencesPage : PreferencePage
    {
        public const string Path = "Analysis";
        private Control m_control = null;
        private AnalysisPreferencesModel m_model = null;

        public virtual string getPreferencePagePath()
        {
            return Path;
        }

        public virtual Control getPreferencePageControl()
        {
            // Settings are loaded before the model becomes DataContext, because most of its
            // properties raise no change notification.
            if(m_control==null)
            {
                m_model = new AnalysisPreferencesModel();
                m_model.LoadSettings();
                
                m_control = new ElementHost()
                {
                    Child = new AnalysisPreferencesControl()
                    {
                        DataContext = m_model
                    }
                };

                // Pressing help opens a fixed context help topic. Marking the event handled stops
                // it from going on to the parent controls.
                m_control.HelpRequested += (s, e) =>
                {
                    BrowserControls.ContextHelpProvider.ShowHelp(4001);
                    e.Handled = true;
                };
            }

            return m_control;
        }

        public virtual void onPreferencePageClose()
        {
            if (m_control!=null)
            {
                m_control.Dispose();
                m_control = null;
            }

            if (m_model!=null)
            {
                m_model.Dispose();
                m_model = null;
            }
        }

        public virtual void onPreferencePageApply()
        {
            // The null-conditional call makes apply a no-op when the control was never requested
            // or has already been closed.
            m_model?.SaveSettings();
        }
    }
}
