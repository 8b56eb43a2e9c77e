/*
 * A Windows Forms control that edits a UnitValue as text, showing a combo box of unit choices when
 * the value has a real measure and a plain text box otherwise. Whichever control is active is kept
 * in m_currentBox. The other control is removed and disposed, so only one is ever hosted. User
 * typing flows from TextChanged into UnitValue.StringValue. Programmatic updates set a flag so
 * they are not written back. Changes reported by the UnitValue are forwarded to the control's own
 * UnitValuePropertyChanged event, and the background turns light coral while the value reports
 * itself invalid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using calnera.units;

namespace calnera.shareui.controls
{
    public class UnitTextBox : UserControl
    {
        private UnitValue m_unitValue;
        private ComboBox  m_comboBox;
        private TextBox   m_textBox;

        private Control m_currentBox;

        private bool m_updatingText;

        public string NumberFormat { get; set; } = string.Empty;

        public UnitTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: InitializeContent must run first because UpdateStatus and UpdateText
        /// write to m_currentBox, which it may replace. The handler is moved from the old value to
        /// the new one, so a detached value no longer drives this control.
        /// </summary>
        public UnitValue UnitValue
        {
            get { return m_unitValue; }
            set
            {
                if (m_unitValue == value)
                    return;

                if (m_unitValue != null)
                {
                    m_unitValue.PropertyChanged -= new PropertyChangedEventHandler(handleUnitValuePropertyChanged);
                }

                m_unitValue = value;

                if (m_unitValue != null)
                {
                    m_unitValue.PropertyChanged += new PropertyChangedEventHandler(handleUnitValuePropertyChanged);
                }

                InitializeContent();
                UpdateStatus();
                UpdateText();
            }
        }

        public event PropertyChangedEventHandler UnitValuePropertyChanged;

        /// <summary>
        /// Only IsValid triggers a visual update here; every property change, IsValid included, is
        /// re-raised with this control as the sender.
        /// </summary>
        private void handleUnitValuePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsValid")
            {
                UpdateStatus();
            }

            if (UnitValuePropertyChanged != null)
            {
                UnitValuePropertyChanged(this, new PropertyChangedEventArgs(args.PropertyName));
            }
        }

        /// <summary>
        /// Ignored while UpdateText is writing, so formatted text set by the control does not
        /// round-trip into StringValue as if the user had typed it.
        /// </summary>
        protected void OnTextChanged(object sender, EventArgs e)
        {
            if (m_unitValue != null && !m_updatingText)
            {
                m_unitValue.StringValue = m_currentBox.Text;
            }
        }

        /// <summary>
        /// The flag is cleared in finally so that an exception during formatting cannot leave user
        /// edits permanently ignored.
        /// </summary>
        private void UpdateText()
        {
            m_updatingText = true;
            try
            {
                if (m_unitValue != null)
                {
                    m_currentBox.Text = m_unitValue.GetFormatedStringValue(NumberFormat);
                }
                else
                {
                    m_currentBox.Text = string.Empty;
                }
            }
            finally
            {
                m_updatingText = false;
            }
        }

        private void UpdateStatus()
        {
            if (m_unitValue == null || m_unitValue.IsValid)
            {
                m_currentBox.BackColor = SystemColors.Window;
            }
            else
            {
                m_currentBox.BackColor = Color.LightCoral;
            }
        }

        /// <summary>
        /// A combo box is used for any value whose measure is not Unitless. A null value or a
        /// Unitless one gets a text box. The controls are created once and reused while the kind
        /// stays the same. The active box is disabled when there is no value.
        /// </summary>
        private void InitializeContent()
        {
            if (m_unitValue != null && m_unitValue.MeasureInfo != KnownMeasureInfos.Unitless)
            {
                if (m_textBox != null)
                {
                    m_textBox.TextChanged -= new EventHandler(OnTextChanged);
                    Controls.Remove(m_textBox);
                    m_textBox.Dispose();
                    m_textBox = null;
                }

                if (m_comboBox == null)
                {
                    m_comboBox = new ComboBox();
                    m_comboBox.AutoSize = true;
                    m_comboBox.Name = "m_comboBox";
                    m_comboBox.Dock = DockStyle.Fill;
                    m_comboBox.DropDown += new EventHandler(handleComboBoxDropDown);
                    m_comboBox.TextChanged += new EventHandler(OnTextChanged);
                    Controls.Add(m_comboBox);
                }

                m_currentBox = m_comboBox;
            }
            else
            {
                if (m_comboBox != null)
                {
                    m_comboBox.DropDown -= new EventHandler(handleComboBoxDropDown);
                    m_comboBox.TextChanged -= new EventHandler(OnTextChanged);
                    Controls.Remove(m_comboBox);
                    m_comboBox.Dispose();
                    m_comboBox = null;
                }

                if (m_textBox == null)
                {
                    m_textBox = new TextBox();
                    m_textBox.AutoSize = true;
                    m_textBox.Dock = DockStyle.Fill;
                    m_textBox.TextChanged += new EventHandler(OnTextChanged);
                    Controls.Add(m_textBox);
                }

                m_currentBox = m_textBox;
            }

            m_currentBox.Enabled = m_unitValue != null;
        }

        /// <summary>
        /// Runs from the constructor while no value is set, so the control starts with a disabled
        /// text box.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            InitializeContent();

            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            MinimumSize = new Size(20, 21);
            Size = new Size(100, 21);
            Name = "UnitTextBox";
            ResumeLayout(false);
        }

        /// <summary>
        /// Items are rebuilt on every drop-down so they reflect the current number. A value of 12.5
        /// with units mm and cm lists "12.5 mm" and "12.5 cm". Units without a symbol are skipped.
        /// Picking an item changes the combo text, which flows through OnTextChanged into
        /// StringValue.
        /// </summary>
        private void handleComboBoxDropDown(object sender, EventArgs e)
        {
            if (m_unitValue == null)
            {
                m_comboBox.Items.Clear();
                return;
            }

            m_comboBox.Items.Clear();

            foreach (UnitItem item in m_unitValue.MeasureInfo.Items)
            {
                string text = item.Symbol;

                if (!string.IsNullOrEmpty(text))
                {
                    m_comboBox.Items.Add(m_unitValue.GetFormatedNumericValue(NumberFormat) + " " + text);
                }
            }
        }
    }
}
