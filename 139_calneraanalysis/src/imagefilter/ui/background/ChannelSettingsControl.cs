/*
 * Wraps the designer-built action selector, threshold spinner and diameter box for an outside
 * adapter, exposing them directly and showing or hiding each input together with its label.
 */
using BrowserControls.SegmentedControl;
using System.Windows.Forms;

namespace calnera.analysis.imagefilter.ui.background
{
	public partial class ChannelSettingsControl : UserControl
	{
		public ChannelSettingsControl() {
			InitializeComponent();
		}
		public SegmentedControl Actions => m_actions;
		public Label ThresholdLabel => m_thresholdLabel;
		public Label SigmaLabel => m_sigmaLabel;
		public NumericUpDown Threshold => m_threshold;
		public shareui.controls.UnitTextBox Sigma => m_sigma;

		public void SetThresholdVisible(bool visible) {
			m_thresholdLabel.Visible = visible;
			m_threshold.Visible = visible;
		}
		public void SetSigmaVisible(bool visible) {
			m_sigmaLabel.Visible = visible;
			m_sigma.Visible = visible;
		}
	}
}
