/*
 * Edits a UnitValue with a number text box and a unit drop-down side by side, placed by
 * UnitFieldLayout. The UnitValue setter subscribes to the value's PropertyChanged and rebuilds the
 * unit list from its measure info. After that, property changes flow back into the text, the
 * background color and the selected unit, and are forwarded through UnitValuePropertyChanged.
 * Typing writes the text plus the current symbol to StringValue, and picking a unit sets Symbol.
 * The control's height always follows the combo box height plus vertical padding.
 */
namespace calnera.shareui.controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.Layout;
    using BrowserControls;
    using WinFormsControl = System.Windows.Forms.Control;
    using calnera.units;
    using calnera.units.text;

    public class SplitUnitField : UserControl
    {
        /// <summary>
        /// Replaces the default engine so the text box fills the space left of the combo box.
        /// </summary>
        public override LayoutEngine LayoutEngine { get; } = new UnitFieldLayout();

        private TextBox m_textBox = new TextBox();
        private SafeComboBox m_comboBox = new SafeComboBox();
        private UnitValue m_unitValue;

        public SplitUnitField()
        {
            Controls.AddRange(new WinFormsControl[] { m_textBox, m_comboBox });
            m_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_comboBox.SelectedIndexChanged += HandleUnitComboBoxChanged;
            // A placeholder width until a value with units sets one from its items.
            m_comboBox.Width = 20;
            m_textBox.TextChanged += HandleUnitTextBoxChanged;
            m_textBox.TextAlign = HorizontalAlignment.Right;
            Height = m_comboBox.Height;
        }

        public event PropertyChangedEventHandler UnitValuePropertyChanged;

        public string NumberFormat { get; set; }

        public UnitValue UnitValue
        {
            get { return m_unitValue; }
            set
            {
                // Assigning the same instance again does nothing, so the handler is never
                // subscribed twice.
                if (m_unitValue == value)
                {
                    return;
                }

                if (m_unitValue != null)
                {
                    m_unitValue.PropertyChanged -= HandleUnitValuePropertyChanged;
                }

                m_unitValue = value;

                if (m_unitValue != null)
                {
                    m_unitValue.PropertyChanged += HandleUnitValuePropertyChanged;
                }

                m_textBox.Enabled = m_unitValue != null;

                // The combo box is hidden when there is no value, no measure info, or a unitless
                // measure; the layout then gives its width to the text box.
                if (m_unitValue?.MeasureInfo == null || m_unitValue.MeasureInfo.Name == KnownMeasureInfos.Unitless.Name)
                {
                    m_comboBox.Visible = false;
                }
                else
                {
                    m_comboBox.Visible = true;

                    m_comboBox.Items.Clear();
                    m_comboBox.Items.AddRange(m_unitValue.MeasureInfo.Items);

                    // Width is the widest item text plus the scroll bar width, with 10 used for an
                    // empty list; example: widest text 30 px and scroll bar 17 px give 47.
                    var max = 10;

                    if (m_comboBox.Items.Count > 0)
                    {
                        max = m_comboBox.Items.Cast<object>().Max(o => TextRenderer.MeasureText(m_comboBox.GetItemText(o), m_comboBox.Font).Width);
                    }

                    m_comboBox.Width = max + SystemInformation.VerticalScrollBarWidth;
                }

                // An empty property name makes the handler refresh the text, the color and the
                // selection together.
                HandleUnitValuePropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
            }
        }

        private void HandleUnitValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Without a value there is nothing to sync, so the event is only forwarded.
            if (m_unitValue == null)
            {
                UnitValuePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
                return;
            }

            if (e.PropertyName == nameof(UnitValue.NumericValue) || string.IsNullOrEmpty(e.PropertyName))
            {
                double value;
                int numberOfSignificantDigits;

                // The text is rewritten only when text plus unit fails to parse or parses to a
                // different number, so text that already matches the value stays as the user typed
                // it.
                if (!UnitConverter.TryParseValue(m_textBox.Text + m_comboBox.Text, m_unitValue.MeasureInfo, out value, out numberOfSignificantDigits) ||
                    value != m_unitValue.NumericValue)
                {
                    m_textBox.Text = m_unitValue.GetFormatedNumericValue(string.Empty);
                }
            }
            if (e.PropertyName == nameof(UnitValue.IsValid) || string.IsNullOrEmpty(e.PropertyName))
            {
                // A NaN value counts as invalid as well, and marks the text box light coral.
                var valid = m_unitValue.IsValid && !double.IsNaN(m_unitValue.NumericValue);
                m_textBox.BackColor = valid ? SystemColors.Window : Color.LightCoral;
            }
            if (e.PropertyName == nameof(UnitValue.Symbol) || string.IsNullOrEmpty(e.PropertyName))
            {
                // Selects the item whose symbol matches, or clears the selection when none does.
                m_comboBox.SelectedItem = m_comboBox.Items.Cast<UnitItem>().FirstOrDefault(item => item.Symbol == m_unitValue.Symbol);
            }

            UnitValuePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        private void HandleUnitTextBoxChanged(object sender, EventArgs e)
        {
            // Appends the value's current symbol, not the combo box text.
            m_unitValue.StringValue = m_textBox.Text + m_unitValue.Symbol;
        }

        private void HandleUnitComboBoxChanged(object sender, EventArgs e)
        {
            if (m_comboBox.SelectedItem != null)
            {
                m_unitValue.Symbol = ((UnitItem)m_comboBox.SelectedItem).Symbol;
            }
        }

        /// <summary>
        /// The requested height is ignored; the combo box height plus vertical padding is used
        /// instead.
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            base.SetBoundsCore(x, y, width, m_comboBox.Height + Padding.Vertical, specified);
        }
    }

    /// <summary>
    /// Example: width 200, padding 3 on each side, combo box 47 wide: the text box spans x 3 to
    /// 146, a 4-pixel gap follows, and the combo box starts at 150.
    /// </summary>
    internal class UnitFieldLayout : LayoutEngine
    {
        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            var field = container as SplitUnitField;

            if (field == null)
            {
                // Any other container falls back to the default engine.
                return base.Layout(container, layoutEventArgs);
            }

            var textBox = field.Controls.OfType<TextBox>().FirstOrDefault();
            var comboBox = field.Controls.OfType<ComboBox>().FirstOrDefault();
            var space = 4;
            var comboBoxWidth = comboBox.Visible ? comboBox.Width : 0;

            var rect = new Rectangle(0, 0, field.Width - field.Padding.Horizontal - comboBoxWidth - space, textBox.Height);
            rect.Offset(field.Padding.Left, field.Padding.Top);

            textBox.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
            comboBox.Left = field.Width - field.Padding.Right - comboBoxWidth;

            // False tells the parent that it need not lay out again.
            return false;
        }
    }
}
