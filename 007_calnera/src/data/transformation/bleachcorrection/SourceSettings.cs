using System.Windows.Forms;
using BrowserControls;

namespace calnera.data.transformation.bleachcorrection
{
    /// <summary>
    /// The source row of the bleach correction dialog: the time point the correction starts at
    /// and the correction method.
    /// </summary>
    public class SourceSettings : UserControl
    {
        private readonly NumericUpDown m_startFrame = new NumericUpDown { Width = 80 };
        private readonly SafeComboBox m_methods = new SafeComboBox { Width = 180 };

        public SourceSettings()
        {
            var layout = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill, WrapContents = false };
            layout.Controls.Add(new Label { Text = "Start time point:", AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(m_startFrame);
            layout.Controls.Add(new Label { Text = "Method:", AutoSize = true, Anchor = AnchorStyles.Left });
            layout.Controls.Add(m_methods);
            Controls.Add(layout);
        }

        public NumericUpDown StartFrame => m_startFrame;

        public SafeComboBox Methods => m_methods;
    }
}
