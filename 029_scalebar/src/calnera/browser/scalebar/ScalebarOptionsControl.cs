using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.units;

namespace calnera.browser.scalebar
{
    /// <summary>
    /// The options of the scalebar preference page: shows a ScalebarDesign and returns the edited
    /// one.
    /// </summary>
    internal class ScalebarOptionsControl : UserControl
    {
        private readonly ComboBox m_position = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly NumericUpDown m_height = new NumericUpDown { Minimum = 1, Maximum = 50 };
        private readonly Button m_color = new Button { Text = "Color..." };
        private readonly CheckBox m_showBorder = new CheckBox { Text = "Show border", AutoSize = true };
        private readonly CheckBox m_showEndpoints = new CheckBox { Text = "Show endpoints", AutoSize = true };
        private readonly CheckBox m_showCaption = new CheckBox { Text = "Show caption", AutoSize = true };
        private readonly ComboBox m_captionPosition = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button m_font = new Button { Text = "Font...", AutoSize = true };
        private readonly RadioButton m_dynamic = new RadioButton { Text = "Dynamic length", AutoSize = true };
        private readonly RadioButton m_fixed = new RadioButton { Text = "Fixed length", AutoSize = true };
        private readonly NumericUpDown m_fixedValue = new NumericUpDown { DecimalPlaces = 3, Minimum = 0.001m, Maximum = 1000000m };
        private readonly ComboBox m_fixedSymbol = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

        private string m_name = "Custom";
        private Color m_selectedColor = Color.White;
        private Font m_selectedFont;

        public ScalebarOptionsControl()
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            foreach (ScalebarPosition position in Enum.GetValues(typeof(ScalebarPosition)))
                m_position.Items.Add(new EnumItem(position));
            foreach (CaptionPosition position in Enum.GetValues(typeof(CaptionPosition)))
                m_captionPosition.Items.Add(new EnumItem(position));
            m_fixedSymbol.Items.AddRange(KnownMeasureInfos.Length.Items.Select(i => (object)i.Symbol).ToArray());

            m_color.Click += (s, e) =>
            {
                using (ColorDialog dialog = new ColorDialog { Color = m_selectedColor })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        SetColor(dialog.Color);
                }
            };
            m_font.Click += (s, e) =>
            {
                using (FontDialog dialog = new FontDialog { Font = m_selectedFont })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        SetFont(dialog.Font);
                }
            };
            m_fixed.CheckedChanged += (s, e) => m_fixedValue.Enabled = m_fixedSymbol.Enabled = m_fixed.Checked;

            AddRow(table, "Position", m_position);
            AddRow(table, "Height", m_height);
            AddRow(table, "Color", m_color);
            AddRow(table, "", m_showBorder);
            AddRow(table, "", m_showEndpoints);
            AddRow(table, "", m_showCaption);
            AddRow(table, "Caption position", m_captionPosition);
            AddRow(table, "Caption font", m_font);
            AddRow(table, "Zoom behaviour", m_dynamic);
            AddRow(table, "", m_fixed);
            AddRow(table, "Fixed length", m_fixedValue);
            AddRow(table, "Unit", m_fixedSymbol);

            Controls.Add(table);
        }

        private static void AddRow(TableLayoutPanel table, string label, Control control)
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        private void SetColor(Color color)
        {
            m_selectedColor = color;
            m_color.BackColor = color;
        }

        private void SetFont(Font font)
        {
            m_selectedFont = font;
            m_font.Text = font.Name + ", " + font.Size + "pt";
        }

        /// <summary>Shows the given design.</summary>
        public void LoadPreferences(ScalebarDesign design)
        {
            m_name = design.Name;
            Select(m_position, design.Position);
            m_height.Value = Math.Max(m_height.Minimum, Math.Min(m_height.Maximum, design.Height));
            SetColor(design.Color);
            m_showBorder.Checked = design.ShowBorder;
            m_showEndpoints.Checked = design.ShowEndpoints;
            m_showCaption.Checked = design.ShowCaption;
            Select(m_captionPosition, design.CaptionPosition);
            SetFont(design.Font);
            m_fixed.Checked = design.ZoomBehaviour == ZoomBehaviour.FIXED;
            m_dynamic.Checked = !m_fixed.Checked;
            m_fixedValue.Value = (decimal)Math.Max((double)m_fixedValue.Minimum, Math.Min((double)m_fixedValue.Maximum, design.FixedUnitValue.NumericValue));
            m_fixedSymbol.SelectedItem = design.FixedUnitValue.Symbol;
            m_fixedValue.Enabled = m_fixedSymbol.Enabled = m_fixed.Checked;
        }

        /// <summary>The design as the user edited it.</summary>
        public ScalebarDesign OnApply()
        {
            return new ScalebarDesign
            {
                Name = m_name,
                Position = (ScalebarPosition)((EnumItem)m_position.SelectedItem).Value,
                Height = (int)m_height.Value,
                Color = m_selectedColor,
                ShowBorder = m_showBorder.Checked,
                ShowEndpoints = m_showEndpoints.Checked,
                ShowCaption = m_showCaption.Checked,
                CaptionPosition = (CaptionPosition)((EnumItem)m_captionPosition.SelectedItem).Value,
                Font = m_selectedFont,
                ZoomBehaviour = m_fixed.Checked ? ZoomBehaviour.FIXED : ZoomBehaviour.DYNAMIC,
                FixedUnitValue = new UnitValue((double)m_fixedValue.Value, (string)m_fixedSymbol.SelectedItem ?? "mm", KnownMeasureInfos.Length, null),
            };
        }

        private static void Select(ComboBox combo, Enum value)
        {
            combo.SelectedItem = combo.Items.Cast<EnumItem>().FirstOrDefault(i => i.Value.Equals(value));
        }

        private class EnumItem
        {
            public EnumItem(Enum value)
            {
                Value = value;
            }

            public Enum Value { get; }

            public override string ToString() => Value.GetDescription();
        }
    }
}
