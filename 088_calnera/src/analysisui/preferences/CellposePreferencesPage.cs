/*
 * A preference page for the Cellpose settings. It creates the model and the hosted WPF control on
 * the first request, saves on apply while logging any error instead of propagating it, and
 * disposes both on close so the next open reloads the stored values. The model loads its settings
 * in its own constructor, so no separate load call is made here.
 */
using calnera.browser;
using BrowserControls;
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace calnera.analysisui.preferences
{
    public class CellposePreferencesPage : PreferencePage
    {
        private const string PreferencePagePath = "Analysis/Operations/Cellpose";
        private Control m_control = null;
        private CellposePreferencesModel m_model = null;
        public Control getPreferencePageControl()
        {
            if (m_control == null)
            {
                m_model = new CellposePreferencesModel();
                m_control = new ElementHost()
                {
                    Child = new CellposePreferencesControl()
                    {
                        DataContext = m_model
                    }
                };

                // Pressing help opens a fixed context help topic and marks the event handled.
                m_control.HelpRequested += (s, e) =>
                {
                    ContextHelpProvider.ShowHelp(4017);
                    e.Handled = true;
                };
            }

            return m_control;
        }

        public string getPreferencePagePath()
        {
            return PreferencePagePath;
        }

        public void onPreferencePageApply()
        {
           // Apply before the control was ever requested, or after close, does nothing.
           if(m_model==null)
                return;

            // An exception from SaveSettings is logged, so apply still returns normally to the
            // caller.
            try
            {
                m_model.SaveSettings();
            }
            catch(Exception ex)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(CellposePreferencesPage)), "Error saving preferences", ex);          
            }
        }

        /// <summary>
        /// Disposes the control and the model and nulls both, so the next getPreferencePageControl
        /// builds fresh ones.
        /// </summary>
        public void onPreferencePageClose()
        {
            if (m_control != null)
            {
                m_control.Dispose();
                m_control = null;
            }

            if (m_model != null)
            {
                m_model.Dispose();
                m_model = null;
            }
        }
    }
}
