/*
 * Windows Forms row that edits a unit-setting property. It has an active checkbox, either a type
 * combo (diameter/area/volume) or a plain label, a value text box, a unit combo and a tool toggle.
 * User edits flow into the model through the event handlers, which skip work while m_updatingUI is
 * set and raise m_updatingProperty during the write. Model changes flow back through
 * HandlePropertyChanged, which refreshes only the affected controls. PerformInitialization must
 * fill the combos before selecting in them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
// using calnera.analysis.ui.wpf.utils; (no such namespace; nothing of it is used here)
using calnera.analysis.utils;
using calnera.analysisui.settings;
using BrowserControls;
// using Vision.Workbench.ImageCore.Interop; (no such namespace; nothing of it is used here)

namespace calnera.vision.ui.wpf.deprecated
{
    public class UnitSettingPropertyView : PropertyView
    {
        private IContainer components;
        private TableLayoutPanel m_layoutPanel;
        private ComboBoxLight m_typeComboBox;
        protected ComboBoxLight m_unitComboBox;
        protected AutoSubmitTextBox m_valueTextBox;
        private CheckBox m_activeStateCheckBox;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        private Label m_propertyLabel;

        /// <summary>
        /// The as-cast yields null when Property is another model type, and every use below would
        /// then throw.
        /// </summary>
        private calnera.analysis.ui.wpf.UnitSettingPropertyModel UnitSettingProperty => Property as calnera.analysis.ui.wpf.UnitSettingPropertyModel;

        public override int MinimumLabelWidth
        {
            // With the type combo shown, the width fits its widest item. For example, a widest
            // text of 60 px plus the combo's horizontal margin of 8 (6 left, 2 right) plus 10
            // gives 78 before IncreaseMinimumLabelWidth. With only the label shown, its preferred
            // width is used. With neither shown, the result is 0.
            get
            {
                if (m_typeComboBox.Visible)
                {
                    int num = 0;
                    foreach (string item in m_typeComboBox.Items)
                    {
                        Size size = TextRenderer.MeasureText(item, SystemFonts.DefaultFont, base.Size, TextFormatFlags.Default);
                        num = Math.Max(num, size.Width);
                    }
                    return IncreaseMinimumLabelWidth(num + m_typeComboBox.Margin.Horizontal + 10);
                }
                if (m_propertyLabel.Visible)
                {
                    return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
                }
                return 0;
            }
        }

        public override int LabelWidth
        {
            get
            {
                if (m_typeComboBox.Visible)
                {
                    return IncreaseMinimumLabelWidth(m_typeComboBox.MaximumSize.Width);
                }
                return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            }
            // Setting a width pins the type combo by giving it equal minimum and maximum widths.
            // The getter reads that maximum back, or the label's minimum width when the combo is
            // hidden.
            set
            {
                m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
                m_typeComboBox.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
                m_typeComboBox.MaximumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }

        protected override CheckBox ActiveStatusCheckBox => m_activeStateCheckBox;

        protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

        public UnitSettingPropertyView(UnitSettingPropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Item positions map to the order UpdateTypeComboBox adds them: 1 is Area and 2 is Volume.
        /// Any other index, including -1 for no selection, falls back to Diameter.
        /// </summary>
        private void m_typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            switch (m_typeComboBox.SelectedIndex)
            {
                case 1:
                    UnitSettingProperty.SelectedDimensionality = UnitType.Area;
                    break;
                case 2:
                    UnitSettingProperty.SelectedDimensionality = UnitType.Volume;
                    break;
                default:
                    UnitSettingProperty.SelectedDimensionality = UnitType.Diameter;
                    break;
            }
        }

        /// <summary>
        /// The model parses the submitted text itself. The tooltip is refreshed because the write
        /// may change the description.
        /// </summary>
        private void m_valueTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            try
            {
                m_updatingProperty = true;
                UnitSettingProperty.ValueAsString = m_valueTextBox.Text;
                UpdateTooltip();
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        private void m_UnitComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!m_updatingUI)
            {
                try
                {
                    m_updatingProperty = true;
                    UnitSettingProperty.SelectedUnitIndex = m_unitComboBox.SelectedIndex;
                    UpdateTooltip();
                }
                finally
                {
                    m_updatingProperty = false;
                }
            }
        }

        /// <summary>
        /// Items are rebuilt before the selection is read back from the model, since Clear empties
        /// the list. The enum value is cast straight to an item position, so it must lie within the
        /// three entries.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateTypeComboBox();
            m_typeComboBox.SelectedIndex = (int)UnitSettingProperty.SelectedDimensionality;
            UpdateValueUI();
            UpdateTooltip();
            UpdateEnablement();
        }

        /// <summary>
        /// Names not listed still reach UpdateEnablement, so every change re-evaluates
        /// ContentEnabled.
        /// </summary>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);
            switch (e.PropertyName)
            {
                case "UnitTypeChangeable":
                case "DiameterString":
                case "AreaString":
                case "VolumeString":
                    // The entries are rebuilt and the selection is restored from the model.
                    UpdateTypeComboBox();
                    m_typeComboBox.SelectedIndex = (int)UnitSettingProperty.SelectedDimensionality;
                    break;
                case "SelectedDimensionality":
                    m_typeComboBox.SelectedIndex = (int)UnitSettingProperty.SelectedDimensionality;
                    break;
                case "Value":
                    UpdateValueUI();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }
            UpdateEnablement();
        }

        /// <summary>
        /// The combo and the label are never visible together. Both are hidden when the type is
        /// fixed and ShowLabel is false. The three texts are added in the order the selection
        /// handler's switch expects.
        /// </summary>
        private void UpdateTypeComboBox()
        {
            m_typeComboBox.Visible = UnitSettingProperty.UnitTypeChangeable;
            m_propertyLabel.Visible = (!UnitSettingProperty.UnitTypeChangeable && UnitSettingProperty.ShowLabel);
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            (m_typeComboBox.Items).Clear();
            (m_typeComboBox.Items).AddRange(new object[3]
            {
            PrepareTextForLabel(UnitSettingProperty.DiameterString),
            PrepareTextForLabel(UnitSettingProperty.AreaString),
            PrepareTextForLabel(UnitSettingProperty.VolumeString)
            });
        }

        /// <summary>
        /// The unit list is replaced before the model's index is selected, so the index refers to
        /// the new items.
        /// </summary>
        private void UpdateValueUI()
        {
            (m_unitComboBox.Items).Clear();
            (m_unitComboBox.Items).AddRange(UnitSettingProperty.UnitItems);
            m_unitComboBox.SelectedIndex = UnitSettingProperty.SelectedUnitIndex;
            m_valueTextBox.Text = UnitSettingProperty.ValueAsString;
        }

        /// <summary>
        /// All three editors share the property's description as their tooltip.
        /// </summary>
        private void UpdateTooltip()
        {
            SetToolTip(m_typeComboBox, Property.Description);
            SetToolTip(m_valueTextBox, Property.Description);
            SetToolTip(m_unitComboBox, Property.Description);
        }

        private void UpdateEnablement()
        {
            m_typeComboBox.Enabled = ContentEnabled;
            m_valueTextBox.Enabled = ContentEnabled;
            m_unitComboBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// The value box alone signals errors by taking the error colour, and ResetBackColor
        /// returns it to its default when errors clear.
        /// </summary>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            if (Property.HasErrors)
            {
                m_valueTextBox.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_valueTextBox.ResetBackColor();
            }
        }

        /// <summary>
        /// Nothing in this class assigns components, so the null check is what lets this run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer's items and the "100" text are placeholders. PerformInitialization replaces
        /// them from the model. Column 3 (the value box) takes the leftover width.
        /// </summary>
        private void InitializeComponent()
        {
            m_layoutPanel = new TableLayoutPanel();
            m_lockButton = new Button();
            m_toolCheckBoxButton = new CheckBox();
            m_activeStateCheckBox = new CheckBox();
            m_typeComboBox = new ComboBoxLight();
            m_valueTextBox = new AutoSubmitTextBox();
            m_unitComboBox = new ComboBoxLight();
            m_propertyLabel = new Label();
            m_layoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_layoutPanel
            // 
            m_layoutPanel.AutoSize = true;
            m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutPanel.ColumnCount = 7;
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 4F));
            m_layoutPanel.Controls.Add(m_lockButton, 6, 0);
            m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 5, 0);
            m_layoutPanel.Controls.Add(m_activeStateCheckBox, 0, 0);
            m_layoutPanel.Controls.Add(m_typeComboBox, 1, 0);
            m_layoutPanel.Controls.Add(m_propertyLabel, 2, 0);
            m_layoutPanel.Controls.Add(m_valueTextBox, 3, 0);
            m_layoutPanel.Controls.Add(m_unitComboBox, 4, 0);
            m_layoutPanel.Dock = DockStyle.Fill;
            m_layoutPanel.Location = new Point(0, 0);
            m_layoutPanel.Name = "m_layoutPanel";
            m_layoutPanel.RowCount = 1;
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            m_layoutPanel.Size = new Size(217, 27);
            m_layoutPanel.TabIndex = 0;
            // 
            // m_lockButton
            // 
            m_lockButton.Dock = DockStyle.Fill;
            m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
            m_lockButton.Location = new Point(189, 2);
            m_lockButton.Margin = new Padding(0, 2, 2, 3);
            m_lockButton.MaximumSize = new Size(22, 23);
            m_lockButton.MinimumSize = new Size(22, 23);
            m_lockButton.Name = "m_lockButton";
            m_lockButton.Size = new Size(22, 23);
            m_lockButton.TabIndex = 5;
            m_lockButton.UseVisualStyleBackColor = true;
            m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            m_toolCheckBoxButton.Appearance = Appearance.Button;
            m_toolCheckBoxButton.AutoSize = true;
            m_toolCheckBoxButton.Dock = DockStyle.Fill;
            m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            m_toolCheckBoxButton.Location = new Point(165, 2);
            m_toolCheckBoxButton.Margin = new Padding(0, 2, 2, 3);
            m_toolCheckBoxButton.MaximumSize = new Size(22, 23);
            m_toolCheckBoxButton.MinimumSize = new Size(22, 23);
            m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            m_toolCheckBoxButton.Size = new Size(22, 23);
            m_toolCheckBoxButton.TabIndex = 4;
            m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            // 
            // m_activeStateCheckBox
            // 
            m_activeStateCheckBox.AutoSize = true;
            m_activeStateCheckBox.Dock = DockStyle.Fill;
            m_activeStateCheckBox.Location = new Point(3, 5);
            m_activeStateCheckBox.Margin = new Padding(3, 5, 0, 3);
            m_activeStateCheckBox.MaximumSize = new Size(16, 0);
            m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            m_activeStateCheckBox.Padding = new Padding(3, 0, 0, 0);
            m_activeStateCheckBox.Size = new Size(16, 19);
            m_activeStateCheckBox.TabIndex = 0;
            m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_typeComboBox
            // 
            m_typeComboBox.Dock = DockStyle.Fill;
            m_typeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_typeComboBox.FormattingEnabled = true;
            m_typeComboBox.Items.AddRange(new object[] { "Diameter", "Area", "Volume" });
            m_typeComboBox.Location = new Point(25, 3);
            m_typeComboBox.Margin = new Padding(6, 3, 2, 3);
            m_typeComboBox.Name = "m_typeComboBox";
            m_typeComboBox.Size = new Size(80, 21);
            m_typeComboBox.TabIndex = 1;
            m_typeComboBox.SelectedIndexChanged += new EventHandler(m_typeComboBox_SelectedIndexChanged);
            // 
            // m_valueTextBox
            // 
            m_valueTextBox.AcceptsReturn = true;
            m_valueTextBox.Dock = DockStyle.Fill;
            m_valueTextBox.Location = new Point(109, 3);
            m_valueTextBox.Margin = new Padding(2, 3, 2, 3);
            m_valueTextBox.MaximumSize = new Size(0, 21);
            m_valueTextBox.MinimumSize = new Size(4, 21);
            m_valueTextBox.Name = "m_valueTextBox";
            m_valueTextBox.Size = new Size(4, 20);
            m_valueTextBox.TabIndex = 2;
            m_valueTextBox.Text = "100";
            m_valueTextBox.TextAlign = HorizontalAlignment.Right;
            m_valueTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_valueTextBox.TextSubmitted += new EventHandler(m_valueTextBox_TextSubmitted);
            // 
            // m_unitComboBox
            // 
            m_unitComboBox.Dock = DockStyle.Fill;
            m_unitComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_unitComboBox.FormattingEnabled = true;
            m_unitComboBox.Items.AddRange(new object[] { "Diameter", "Area", "Volume" });
            m_unitComboBox.Location = new Point(117, 3);
            m_unitComboBox.Margin = new Padding(2, 3, 3, 3);
            m_unitComboBox.MaximumSize = new Size(45, 0);
            m_unitComboBox.MinimumSize = new Size(45, 0);
            m_unitComboBox.Name = "m_unitComboBox";
            m_unitComboBox.Size = new Size(45, 21);
            m_unitComboBox.TabIndex = 3;
            m_unitComboBox.SelectedIndexChanged += new EventHandler(m_UnitComboBox_SelectedIndexChanged);
            // 
            // m_propertyLabel
            // 
            m_propertyLabel.AutoSize = true;
            m_propertyLabel.Dock = DockStyle.Fill;
            m_propertyLabel.Location = new Point(22, 0);
            m_propertyLabel.Name = "m_propertyLabel";
            m_propertyLabel.Size = new Size(75, 27);
            m_propertyLabel.TabIndex = 1;
            m_propertyLabel.Text = "Property Label";
            m_propertyLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // UnitSettingPropertyView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_layoutPanel);
            Name = "UnitSettingPropertyView";
            Size = new Size(217, 27);
            m_layoutPanel.ResumeLayout(false);
            m_layoutPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
