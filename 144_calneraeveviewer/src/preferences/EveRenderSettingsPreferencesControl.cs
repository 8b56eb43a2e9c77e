namespace calnera.eveviewer.preferences
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// 4D Viewer render settings preferences page: sample rate, interleaved sampling, noise
    /// reduction and accumulation. Values are stored on Apply only.
    /// </summary>
    internal class EveRenderSettingsPreferencesControl : UserControl
    {
        private readonly NumericUpDown m_sampleRate = new NumericUpDown { Minimum = 1, Maximum = 100, Dock = DockStyle.Fill };
        private readonly NumericUpDown m_accumulation = new NumericUpDown { Minimum = 0, Maximum = 25, Dock = DockStyle.Fill };
        private readonly CheckBox m_interleavedSampling = new CheckBox { Text = "Interleaved sampling", AutoSize = true };
        private readonly CheckBox m_noiseReduction = new CheckBox { Text = "Noise reduction", AutoSize = true };

        public EveRenderSettingsPreferencesControl()
        {
            var layout = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
            layout.Controls.Add(new Label { Text = "Sample rate (%):", AutoSize = true }, 0, 0);
            layout.Controls.Add(m_sampleRate, 1, 0);
            layout.Controls.Add(new Label { Text = "Max. accumulation count:", AutoSize = true }, 0, 1);
            layout.Controls.Add(m_accumulation, 1, 1);
            layout.Controls.Add(m_interleavedSampling, 1, 2);
            layout.Controls.Add(m_noiseReduction, 1, 3);
            Controls.Add(layout);

            m_sampleRate.Value = EvePreferences.SampleRate;
            m_accumulation.Value = EvePreferences.MaxAccumulationCount;
            m_interleavedSampling.Checked = EvePreferences.UseInterleavedSampling;
            m_noiseReduction.Checked = EvePreferences.EnableNoiseReduction;
        }

        /// <summary>
        /// Stores the page's values and tells listeners such as an open 4D Viewer.
        /// </summary>
        internal void OnApply()
        {
            EvePreferences.SampleRate = (Int32)m_sampleRate.Value;
            EvePreferences.MaxAccumulationCount = (Int32)m_accumulation.Value;
            EvePreferences.UseInterleavedSampling = m_interleavedSampling.Checked;
            EvePreferences.EnableNoiseReduction = m_noiseReduction.Checked;
            EvePreferences.RaisePreferencesChanged();
        }
    }
}
