/*
 * Shows the 4D Viewer general settings and writes them back to EvePreferences. The constructor
 * copies each stored preference into its widget, and the user edits only the widgets. OnApply,
 * which the preference page calls on apply, stores the widget values and raises the change
 * notification twice. The background color button's BackColor holds the chosen color until apply.
 */
namespace calnera.eveviewer.preferences
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using BrowserControls;

    /// <summary>
    /// 4D Viewer general preferences window.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    internal partial class EveGeneralPreferencesControl
        : UserControl
    {
        #region Constants

        private static readonly int[] AccumulationMapping = { 0, 5, 10, 25 };

        private static readonly int[] SampleQualityMapping = { 300, 200, 150, 100, 50 };
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EveGeneralPreferencesControl" /> class.
        /// </summary>
        public EveGeneralPreferencesControl()
        {
            this.InitializeComponent();

            this.m_showBranding.Checked = EvePreferences.BrandingImageShow;
            // The stored enum value is one more than the combo index, so value 2 selects index 1,
            // "QWERTY". A stored value outside 1..3 makes the SelectedIndex setter throw.
            this.m_inputMapping.SelectedIndex = (int)EvePreferences.InputMapping - 1;

            this.m_FancyCameraIndicator.Checked = EvePreferences.ShowCorIndicator;
            this.m_CorRotation.Checked = EvePreferences.RotationUpdatesCor;

            // The spin box limits set in InitializeComponent are 3 to 50, and setting Value
            // outside that range throws.
            this.m_Translucency.Value = EvePreferences.MaxLevelsOfTranslucency;

            this.m_backgroundColor.BackColor = EvePreferences.BackgroundColor;
            this.m_backgroundGradient.Checked = EvePreferences.BackgroundGradient;
        }

        #endregion

        #region Methods

        #region Overrides

        /// <inheritdoc/>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(2015);
            // Marking the event handled keeps the help request from also reaching the parent
            // controls.
            hevent.Handled = true;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Applies this instance.
        /// </summary>
        internal void OnApply()
        {
            EvePreferences.BrandingImageShow = this.m_showBranding.Checked;

            // plus 1 here because of the fact that the index is zero-based.
            EvePreferences.InputMapping = (calnera.eveviewer.preferences.InputMapping)this.m_inputMapping.SelectedIndex + 1;

            //// do not remove, somehow this ensures to set the values correctly
            var x = EvePreferences.OfflineSupersamplingFactor;
            EvePreferences.OfflineSupersamplingFactor = x;

            var y = EvePreferences.OfflineSupersamplingBicubic;
            EvePreferences.OfflineSupersamplingBicubic = y;

            EvePreferences.ShowCorIndicator = this.m_FancyCameraIndicator.Checked;
            EvePreferences.RotationUpdatesCor = this.m_CorRotation.Checked;

            EvePreferences.InitGlobalVoxelCache();

            // Tell listeners, such as an open 4D Viewer, to refresh their settings.
            EvePreferences.RaisePreferencesChanged();

            // These three values are stored after the first change notification, so the second
            // RaisePreferencesChanged call is what lets listeners see them.
            EvePreferences.MaxLevelsOfTranslucency = (Int32)m_Translucency.Value;

            EvePreferences.BackgroundColor = m_backgroundColor.BackColor;
            EvePreferences.BackgroundGradient = m_backgroundGradient.Checked;
            EvePreferences.RaisePreferencesChanged();
        }

        #endregion

        #endregion

        private void m_backgroundColor_Click(object sender, EventArgs e)
        {
            // The dialog starts at the button's current color. The button changes only when the
            // user confirms with OK, and Cancel keeps the old color.
            using (var dlg = new ColorDialog())
            {
                dlg.Color = m_backgroundColor.BackColor;
                dlg.SolidColorOnly = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    m_backgroundColor.BackColor = dlg.Color;
                }
            }
        }
    }
}
