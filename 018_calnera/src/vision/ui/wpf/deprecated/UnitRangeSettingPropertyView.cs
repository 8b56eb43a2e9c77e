/*
 * Shows and edits a numeric range with a unit as one Windows Forms row: an active checkbox, a
 * dimension dropdown or a plain label, minimum and maximum text boxes, a unit dropdown and a tool
 * toggle. Control events push user edits into the UnitRangeSettingPropertyModel. They return early
 * while m_updatingUI is set and raise m_updatingProperty while they write. Model change
 * notifications come back through HandlePropertyChanged, which rebuilds or refreshes the affected
 * controls. PerformInitialization does the first full fill in the same order.
 */
using BrowserControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
using calnera.analysis.utils;
using calnera.analysisui.settings;

namespace calnera.vision.ui.wpf.deprecated
{
    public partial class UnitRangeSettingPropertyView : PropertyView
    {
        /// <summary>
        /// Uses an "as" cast, so it yields null when Property is not a
        /// UnitRangeSettingPropertyModel; the members below use the result directly.
        /// </summary>
        private calnera.analysis.ui.wpf.UnitRangeSettingPropertyModel UnitSettingProperty
        {
            get
            {
                return this.Property as calnera.analysis.ui.wpf.UnitRangeSettingPropertyModel;
            }
        }

        /// <summary>
        /// When the dropdown shows, measures its widest item in the default system font and adds
        /// the margins plus 10. With the designer margin of 6+2 and a widest item of 50 px, that is
        /// 50+8+10 = 68 before IncreaseMinimumLabelWidth. Returns 0 when neither the dropdown nor
        /// the label is visible.
        /// </summary>
        public override int MinimumLabelWidth
        {
            get
            {
                if (m_typeComboBox.Visible)
                {
                    int num = 0;
                    foreach (string item in m_typeComboBox.Items)
                    {
                        Size size = TextRenderer.MeasureText(item, SystemFonts.DefaultFont, this.Size, TextFormatFlags.Default);
                        num = Math.Max(num, size.Width);
                    }
                    return IncreaseMinimumLabelWidth(num + m_typeComboBox.Margin.Horizontal + 10);
                }
                else
                {
                    if (m_propertyLabel.Visible)
                    {
                        return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// The getter reads back the sizes the setter stores, choosing the dropdown or the label by
        /// the same visibility test as MinimumLabelWidth.
        /// </summary>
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
            // The dropdown gets equal minimum and maximum widths, so its width is fixed. A height
            // of 0 leaves the height unconstrained.
            set
            {
                this.m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
                this.m_typeComboBox.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
                this.m_typeComboBox.MaximumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }
        protected override CheckBox ActiveStatusCheckBox
        {
            get
            {
                return m_activeStateCheckBox;
            }
        }

        protected override CheckBox ToolCheckBox
        {
            get
            {
                return m_toolCheckBoxButton;
            }
        }

        public UnitRangeSettingPropertyView(calnera.analysis.ui.wpf.UnitRangeSettingPropertyModel property) : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The index is positional over the three items built in UpdateTypeComboBox: 1 is Area, 2
        /// is Volume, and 0, -1 or anything else falls back to Diameter.
        /// </summary>
        private void m_typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                // Do not submit changes, if we are updating.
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
        /// Passes the raw text on; parsing and validation belong to the model, and any errors
        /// return through HandleErrorsChangedCore. The finally clears the flag even if the setter
        /// throws.
        /// </summary>
        private void m_minimumValueTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                // Do not submit changes, if we are updating.
                return;
            }

            try
            {
                m_updatingProperty = true;
                UnitSettingProperty.LowerValueAsString = m_minimumValueTextBox.Text;
                UpdateTooltip();
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        private void m_maximumValueTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                // Do not submit changes, if we are updating.
                return;
            }

            try
            {
                m_updatingProperty = true;
                UnitSettingProperty.UpperValueAsString = m_maximumValueTextBox.Text;
                UpdateTooltip();
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        /// <summary>
        /// Writes the index unchanged, including -1 when nothing is selected.
        /// </summary>
        private void m_UnitComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                // Do not submit changes, if we are updating.
                return;
            }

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

        /// <summary>
        /// The items must exist before SelectedIndex is set, because an index beyond the item count
        /// throws. The int cast relies on the enum's numeric values matching the item order used in
        /// m_typeComboBox_SelectedIndexChanged.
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
        /// Rebuilding the items clears the dropdown's selection, so the index is applied again
        /// afterwards. UpdateEnablement runs after every notification, including names not listed
        /// here.
        /// </summary>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                case "ShowLabel":
                case "UnitTypeChangeable":
                case "DiameterString":
                case "AreaString":
                case "VolumeString":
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
        /// The label shows only when the type is fixed and ShowLabel is true, so the dropdown and
        /// the label are never both visible.
        /// </summary>
        private void UpdateTypeComboBox()
        {
            m_typeComboBox.Visible = UnitSettingProperty.UnitTypeChangeable;
            m_propertyLabel.Visible = !UnitSettingProperty.UnitTypeChangeable && UnitSettingProperty.ShowLabel;
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);

            // Items are replaced rather than edited in place, so the three entries always follow
            // the Diameter, Area, Volume order that the index mapping depends on.
            m_typeComboBox.Items.Clear();
            m_typeComboBox.Items.AddRange(new object[] { PrepareTextForLabel(UnitSettingProperty.DiameterString), PrepareTextForLabel(UnitSettingProperty.AreaString),  PrepareTextForLabel(UnitSettingProperty.VolumeString)});
        }

        /// <summary>
        /// The unit list is rebuilt from the model on each call. SelectedUnitIndex must lie between
        /// -1 and the item count minus one, or the assignment throws.
        /// </summary>
        private void UpdateValueUI()
        {
            m_unitComboBox.Items.Clear();
            m_unitComboBox.Items.AddRange(UnitSettingProperty.UnitItems);
            m_unitComboBox.SelectedIndex = UnitSettingProperty.SelectedUnitIndex;

            m_minimumValueTextBox.Text = UnitSettingProperty.LowerValueAsString;
            m_maximumValueTextBox.Text = UnitSettingProperty.UpperValueAsString;
        }

        /// <summary>
        /// Every editable control shows the same property description. The two checkboxes are not
        /// given a tooltip here.
        /// </summary>
        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_typeComboBox, this.Property.Description);
            SetToolTip(m_minimumValueTextBox, this.Property.Description);
            SetToolTip(m_maximumValueTextBox, this.Property.Description);
            SetToolTip(m_unitComboBox, this.Property.Description);
        }

        /// <summary>
        /// Only the four value controls follow ContentEnabled; the active checkbox and the tool
        /// toggle are not changed here.
        /// </summary>
        private void UpdateEnablement()
        {
            m_typeComboBox.Enabled = ContentEnabled;
            m_minimumValueTextBox.Enabled = ContentEnabled;
            m_maximumValueTextBox.Enabled = ContentEnabled;
            m_unitComboBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// HasErrors covers the whole property, so both text boxes are marked or cleared together.
        /// ResetBackColor returns them to their default colour.
        /// </summary>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            if(Property.HasErrors)
            {
                this.m_minimumValueTextBox.BackColor = InfoPanel.ErrorBorderColor;
                this.m_maximumValueTextBox.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                this.m_minimumValueTextBox.ResetBackColor();
                this.m_maximumValueTextBox.ResetBackColor();
            }
        }
    }
}
