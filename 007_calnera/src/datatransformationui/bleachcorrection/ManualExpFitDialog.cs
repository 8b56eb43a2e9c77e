using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.datatransformationui.bleachcorrection
{
    /// <summary>
    /// Edits the exponential fit mean(t) = p0 * exp(p1 * t) + p2 of the preview channel: automatic
    /// or manual parameters. Every change shows in the preview at once; the caller restores the
    /// channel when the dialog is cancelled.
    /// </summary>
    internal class ManualExpFitDialog : Form
    {
        private readonly CheckBox m_manualFitting = new CheckBox { Text = "Manual fitting", AutoSize = true };
        private readonly NumericUpDown[] m_values = Enumerable.Range(0, 3)
            .Select(i => new NumericUpDown { DecimalPlaces = 6, Increment = 0.01m, Minimum = -1000000m, Maximum = 1000000m, Width = 120 })
            .ToArray();

        private BleachCorrectionModel m_model;
        private BleachCorrectionChannel m_channel;
        private bool m_updating;

        public ManualExpFitDialog()
        {
            Text = "Exponential Fitting";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
            layout.Controls.Add(m_manualFitting);
            layout.SetColumnSpan(m_manualFitting, 2);
            string[] names = { "Amplitude (p0):", "Rate (p1):", "Offset (p2):" };
            for (int i = 0; i < m_values.Length; i++)
            {
                layout.Controls.Add(new Label { Text = names[i], AutoSize = true, Anchor = AnchorStyles.Left });
                layout.Controls.Add(m_values[i]);
                m_values[i].ValueChanged += (sender, e) => ApplyToChannel();
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons);
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;

            m_manualFitting.CheckedChanged += (sender, e) =>
            {
                foreach (NumericUpDown value in m_values) value.Enabled = m_manualFitting.Checked;
                ApplyToChannel();
            };
        }

        public bool ManualFitting => m_manualFitting.Checked;

        public double[] Values => m_values.Select(v => (double)v.Value).ToArray();

        /// <summary>Shows the channel's manual parameters, else its automatic fit, else the defaults.</summary>
        public void SetParameter(BleachCorrectionModel model, BleachCorrectionChannel channel)
        {
            m_model = model;
            m_channel = channel;
            m_updating = true;
            double[] values = channel.ManualParameter ?? channel.AutoFittingParameter ?? BleachCorrectionChannel.GetDefaultParameter();
            for (int i = 0; i < m_values.Length && i < values.Length; i++)
            {
                m_values[i].Value = (decimal)Math.Max((double)m_values[i].Minimum, Math.Min((double)m_values[i].Maximum, values[i]));
            }
            m_manualFitting.Checked = channel.ManualFitting;
            foreach (NumericUpDown value in m_values) value.Enabled = channel.ManualFitting;
            m_updating = false;
        }

        private void ApplyToChannel()
        {
            if (m_updating || m_channel == null)
            {
                return;
            }
            m_channel.ManualFitting = ManualFitting;
            m_channel.ManualParameter = Values;
            m_model.NotifyFittingParameterChanged();
        }
    }
}
