using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
    /// <summary>
    /// One channel's row of the channel shift editor: a check box with the channel's name (the
    /// checked row is the one the tool moves) and its X, Y and plane shift in pixels.
    /// </summary>
    public class ChannelShiftUIPart : UserControl
    {
        private readonly CheckBox m_checkBox = new CheckBox();
        private readonly NumericUpDown m_xAxis = new NumericUpDown();
        private readonly NumericUpDown m_yAxis = new NumericUpDown();
        private readonly NumericUpDown m_planes = new NumericUpDown();
        private bool m_isUpdating;

        public event EventHandler ChannelCheckChanged;
        public event EventHandler ShiftXAxisChanged;
        public event EventHandler ShiftYAxisChanged;
        public event EventHandler ShiftPlanesChanged;

        public ChannelShiftUIPart()
        {
            SuspendLayout();
            Height = 26;
            m_checkBox.AutoSize = false;
            m_checkBox.SetBounds(3, 3, 110, 20);
            m_xAxis.SetBounds(116, 3, 70, 20);
            m_yAxis.SetBounds(190, 3, 70, 20);
            m_planes.SetBounds(264, 3, 70, 20);
            m_checkBox.CheckedChanged += (sender, e) => raise(ChannelCheckChanged);
            m_xAxis.ValueChanged += (sender, e) => raise(ShiftXAxisChanged);
            m_yAxis.ValueChanged += (sender, e) => raise(ShiftYAxisChanged);
            m_planes.ValueChanged += (sender, e) => raise(ShiftPlanesChanged);
            Controls.AddRange(new Control[] { m_checkBox, m_xAxis, m_yAxis, m_planes });
            ResumeLayout(false);
        }

        public bool Checked
        {
            get { return m_checkBox.Checked; }
            set { m_checkBox.Checked = value; }
        }

        public int XAxisShift => (int)m_xAxis.Value;

        public int YAxisShift => (int)m_yAxis.Value;

        public int PlanesShift => (int)m_planes.Value;

        public void setLabel(string label)
        {
            m_checkBox.Text = label;
        }

        /// <summary>Sets the allowed shifts and the shift (clamped into them) without raising a change.</summary>
        public void setXAxisRange(int minimum, int maximum, int value)
        {
            setRange(m_xAxis, minimum, maximum, value);
        }

        public void setYAxisRange(int minimum, int maximum, int value)
        {
            setRange(m_yAxis, minimum, maximum, value);
        }

        public void setPlaneRange(int minimum, int maximum, int value)
        {
            setRange(m_planes, minimum, maximum, value);
        }

        private void setRange(NumericUpDown box, int minimum, int maximum, int value)
        {
            m_isUpdating = true;
            box.Minimum = minimum;
            box.Maximum = Math.Max(minimum, maximum);
            box.Value = Math.Max(box.Minimum, Math.Min(box.Maximum, value));
            m_isUpdating = false;
        }

        private void raise(EventHandler handler)
        {
            if (!m_isUpdating)
                handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
