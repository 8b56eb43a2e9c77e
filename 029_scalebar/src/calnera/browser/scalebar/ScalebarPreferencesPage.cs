using System;
using static calnera.Browser;
using System.Windows.Forms;

namespace calnera.browser.scalebar
{
    /// <summary>
    /// The plugged in preference page of the scalebar
    /// </summary>
    internal class ScalebarPreferencesPage : PreferencePage
    {
        /// <summary>
        /// Is raised when the scalebar preferences were adapted by the user.
        /// </summary>
        public static event EventHandler ScalebarSettingsUpdated;

        /// <summary>
        /// The path based on which this page will be added to the preference structure
        /// </summary>
        public const string PagePath = "Viewers/Scalebar";

        private ScalebarOptionsControl control = null;

        /// <summary>
        /// The Control representing this page in the preference structure
        /// </summary>
        /// <returns>the control</returns>
        public Control getPreferencePageControl()
        {
            // The control is reused while the page stays open and is only rebuilt after
            // onPreferencePageClose clears it.
            if(control == null)
            {
                control = new ScalebarOptionsControl();
            }

            // Stored settings are reloaded on every request, so unapplied edits in the control are
            // replaced.
            ScalebarDesign prefs = ScalebarPreferences.GetPreferences();
            control.LoadPreferences(prefs);
            
            return control;
        }

        /// <summary>
        /// Default implementation
        /// </summary>
        /// <returns>PagePath</returns>
        public string getPreferencePagePath()
        {
            return PagePath;
        }

        /// <summary>
        /// Saves and applies the options the user selected and raises the ScalebarSettingsUpdated event.
        /// </summary>
        public void onPreferencePageApply()
        {
            // Without a control the user never opened the page, so nothing is saved and no event
            // is raised.
            if (control == null) return;
            ScalebarPreferences.SetPreferences(control.OnApply());
            // The event is static, so subscribers hear about changes from any page instance; it is
            // raised only after saving.
            ScalebarSettingsUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// Deletes the control
        /// </summary>
        public void onPreferencePageClose()
        {
            // The next getPreferencePageControl call then builds a fresh control.
            control = null;
        }
    }
}
