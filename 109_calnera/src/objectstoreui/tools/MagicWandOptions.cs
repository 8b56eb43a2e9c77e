/*
 * Keeps a percentage text box and a slider in step for the magic wand tolerance, and exposes the
 * hole checkbox and the selected limit segment. Slider moves pass through the Tolerance setter,
 * which clamps the value, sets the slider and adds " %" to the text. The text box drops the suffix
 * on focus and parses the number back when focus leaves.
 */
using System;
using System.Windows.Forms;
using BrowserControls.SegmentedControl;

namespace calnera.objectstoreui.tools
{
    partial class MagicWandOptions : UserControl
    {
        #region Properties

        public int Tolerance
        {
            get
            { 
                return m_toleranceSlider.Value; 
            }
            set
            {
                // Clamps to 1..100: 150 becomes "100", 0 or -5 becomes "1", and 42 stays "42".
                if (value > 100)
                    m_tolerance.Text = "100";
                else if (value <= 0)
                    m_tolerance.Text = "1";
                else
                    m_tolerance.Text = value.ToString();

                m_toleranceSlider.Value = Int32.Parse(m_tolerance.Text);
                // The suffix is added only after the slider is set. If that assignment raises a
                // slider event, the handler sees bare digits equal to the slider value and does
                // not call this setter again.
                m_tolerance.Text += " %";
            }
        }

        #endregion

        #region Constructors

        public MagicWandOptions()
        {
            InitializeComponent();
            m_toolTip.ReshowDelay = 500;
            m_toolTip.ShowAlways = true;
            m_toolTip.SetToolTip(m_tolerance, Resources.magicwand_tolerance_tooltip);
            m_toolTip.SetToolTip(m_isUseHoles, Resources.magicwand_isUseHoles_tooltip);

            m_toleranceSlider.ValueChanging += OnToleranceSliderValueChanged;
            m_toleranceSlider.ValueChanged += OnToleranceSliderValueChanged;
        }

        #endregion

        #region Methods

        private void OnToleranceSliderValueChanged(object sender, EventArgs e)
        {
            String oldValue = m_tolerance.Text.Replace(" %", "");

            // A cleared box has nothing to compare against, so the slider value is not synced
            // back.
            if (string.IsNullOrEmpty(oldValue))
                return;

            if (m_toleranceSlider.Value != Int32.Parse(oldValue))
                Tolerance = m_toleranceSlider.Value;
        }

        protected override void OnHelpRequested( HelpEventArgs hevent )
        {
            BrowserControls.ContextHelpProvider.ShowHelp( 10002 );
            hevent.Handled = true;
        }
        #endregion

        /// <summary>
        /// With no segment selected, the control keeps its previous tooltip.
        /// </summary>
        private void m_toleranceLimitsSelectedValueChanged(object sender, EventArgs e)
        {
            Segment seg = m_toleranceLimits.SelectedSegment;

            if(seg != null)
            m_toolTip.SetToolTip(m_toleranceLimits, seg.ToolTip);
        }

        public CheckBox UseHoles
        {
            get { return this.m_isUseHoles; }
        }

        /// <summary>
        /// The index follows the designer's segment order: 0 is Bright, 1 is Dark and 2 is Range.
        /// </summary>
        public int GetSelectedToleranceLimit()
        {
            return m_toleranceLimits.SelectedIndex; 
        }

        private void OnToleranceEnter(object sender, EventArgs e)
        {
            m_tolerance.Text = m_tolerance.Text.Replace(" %", "");
        }

        private void OnToleranceLeave(object sender, EventArgs e)
        {
            float newValue;
            // Decimals are truncated, so "37.8" becomes 37. Text that fails to parse is replaced
            // by the slider's current value.
            if (Single.TryParse(m_tolerance.Text, out newValue))
            {
                Tolerance = (int)newValue;
                return;
            }

            Tolerance = m_toleranceSlider.Value;
        }
    }
}
