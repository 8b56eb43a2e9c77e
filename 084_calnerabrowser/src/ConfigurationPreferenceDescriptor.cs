/*
 * Registers the hub settings page with the host preference dialog. It reports a fixed path and
 * builds the page control on first request. Apply is forwarded to that control, and closing drops
 * it so the next open builds a fresh one.
 */
using calnera.browser.galratra;
using System.Windows.Forms;


namespace calnera.browser
{


    internal class ConfigurationPreferenceDescriptor : PreferencePage
    {
        public const string Path = "calnera Hub";
        private GalraTraPreferencePage m_control;


        public string getPreferencePagePath()
        {
            return Path;
        }

        public Control getPreferencePageControl()
        {
            if (m_control == null)
            {
                m_control = new GalraTraPreferencePage();
            }
            return m_control;
        }

        public void onPreferencePageClose()
        {
            m_control = null;
        }

        public void onPreferencePageApply()
        {
            // An apply that comes before any control was requested, or after the page closed, does
            // nothing.
            if (m_control == null)
            {
                return;
            }
            m_control.ApplyChanges();
        }
    }
}
