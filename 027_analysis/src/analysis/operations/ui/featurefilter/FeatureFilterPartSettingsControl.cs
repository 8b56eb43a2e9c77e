/*
 * Edits one FeatureFilterPart through a user control that shows one of three panels: a feature
 * comparison row (optionally a ratio of two features), a tag has/has-not row, or an object-type
 * row. The FilterPart setter copies the part's mode, operands, comparison and thresholds into the
 * controls while m_initializing is set. The event handlers then write user edits back into that
 * same part and raise FilterPartChanged. The owner supplies the comparison modes, object types and
 * tag list through write-only properties, and listens for RemoveClicked. Feature operands are
 * chosen in a modal dialog opened by clicking a feature combo box, not from a list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using calnera.analysis.ui;
// using analysis.operations.ui.surfacegeneration; (no such namespace; nothing of it is used here)
using calnera.analysisoperations;
using calnera.analysisoperations.filter;
// using calnera.analysisoperations.statistics; (no such namespace; nothing of it is used here)
using calnera.objectstore;
using calnera.objectstore.features;
// using calnera.ImageAbstraction.ImageMath; (no such namespace; nothing of it is used here)
using calnera.ImageAbstraction;
using calnera.shareui.controls;
using calnera.units;
using BrowserControls;
// using calnera.analysisoperations.filter.settings; (no such namespace; nothing of it is used here)
// using calnera.analysisoperations.filter.validation; (no such namespace; nothing of it is used here)
using PopupControl;
using System.Linq;
// using analysis.operations.ui.treenodes; (no such namespace; nothing of it is used here)
using calnera.objectstore.commands;

namespace analysis.operations.ui.featurefilter
{
    internal partial class FeatureFilterPartSettingsControl : UserControl
    {
        /// <summary>
        /// Raised by any of the three remove buttons; the control only reports the click and does
        /// not remove itself.
        /// </summary>
        public event EventHandler RemoveClicked;
        /// <summary>
        /// Raised after a user edit has been written into FilterPart, never while m_initializing is
        /// set.
        /// </summary>
        public event EventHandler FilterPartChanged;

        /// <summary>
        /// Set while the control pushes values into its child controls, so the change handlers
        /// ignore the events this causes instead of writing them back into the part.
        /// </summary>
        private bool m_initializing;
        private FeatureFilterPart m_filterPart;
        /// <summary>
        /// Kept so the ComparisonModes and FilterPart setters can map the part's comparison mode to
        /// a combo box index.
        /// </summary>
        private ComparisonItem[] m_comparisons;
        /// <summary>
        /// Kept so the ObjectTypes and FilterPart setters can map the part's stored type to a combo
        /// box index.
        /// </summary>
        private ObjectTypeItem[] m_objectTypes;
        /// <summary>
        /// Last tag list applied, compared against each new list to skip rebuilding unchanged
        /// items.
        /// </summary>
        private string[] m_availableTags;
        public Experiment Experiment;
        public byte SelectedObjectType;

        public FeatureFilterPartSettingsControl()
        {
            // Runs first because it assigns ImageNormal, from which the hover and pressed images
            // below are derived.
            InitializeComponent();
            ImageButton[] removeButtons = [m_removeButton1, m_removeButton2, m_removeButton3];
            foreach (ImageButton removeButton in removeButtons)
            {
                removeButton.ImageHot = ImageButton.CreateImageHot(removeButton.ImageNormal);
                removeButton.ImagePushed = ImageButton.CreateImagePushed(removeButton.ImageNormal);
            }
        }

        /// <summary>
        /// Enables the threshold boxes only when the first operand has a descriptor and a
        /// non-negative value index; in single-feature mode it also loads the part's unit values.
        /// Callers set m_initializing around it, so these assignments do not write back into the
        /// part.
        /// </summary>
        private void UpdateTextBoxesAfterFeatureChanged()
        {
            var feature = m_filterPart?.Feature1;
            if (feature is { Descriptor: not null, ValueIndex: >= 0 })
            {
                m_value1TextBox.Enabled = true;
                m_value2TextBox.Enabled = true;
                if (m_filterPart.Mode == FeatureFilterMode.SingleFeature)
                {
                    m_value1TextBox.UnitValue = m_filterPart.UnitValue1;
                    m_value2TextBox.UnitValue = m_filterPart.UnitValue2;
                }
            }
            else
            {
                m_value1TextBox.Enabled = false;
                m_value2TextBox.Enabled = false;
            }
            UpdatePopupComboBox(m_featureComboBox, FilterPart.Feature1);
            UpdatePopupComboBox(m_denominatorComboBox, FilterPart.Feature2);
        }

        /// <summary>
        /// Rebuilds the box as one display item describing the operand and selects it; the real
        /// choice is made in the dialog opened on click. For example, value 1 of a descriptor with
        /// three values shows that value's name followed by the descriptor name in parentheses,
        /// while a single-value descriptor shows only its name.
        /// </summary>
        private void UpdatePopupComboBox(PopupComboBox comboBox, FeatureFilterOperand feature)
        {
            comboBox.Items.Clear();
            if (feature == null)
            {
                comboBox.Items.Add("[None]");
            }
            else if (feature.Descriptor == null)
            {
                comboBox.Items.Add("[Missing feature]");
            }
            else
            {
                if (feature.Descriptor.ValueCount > 1)
                {
                    comboBox.Items.Add(feature.Descriptor.GetValueName(feature.ValueIndex) + " (" + feature.Descriptor.Name + ")");
                }
                else
                {
                    comboBox.Items.Add(feature.Descriptor.Name);
                }
            }
            // Selecting index 0 makes the single label appear in the closed drop-down list.
            comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// In the two range modes both thresholds are shown and the first box takes only column 2.
        /// Otherwise the second box is hidden and the first spans columns 2 and 3. For example,
        /// InRange gives span 1 and EqualTo gives span 2.
        /// </summary>
        private void UpdateTextBoxesAfterComparisonChanged()
        {
            if (m_filterPart == null) return;
            ComparisonMode comparison = m_filterPart.Comparison;
            bool rangeMode = comparison == ComparisonMode.InRange || comparison == ComparisonMode.NotInRange;
            m_value2TextBox.Visible = rangeMode;
            int expectedSpan = rangeMode ? 1 : 2;
            // Only changes the span when it differs, so a repeated call leaves the layout
            // untouched.
            if (m_featurePanel.GetColumnSpan(m_value1TextBox) != expectedSpan)
            {
                m_featurePanel.SetColumnSpan(m_value1TextBox, expectedSpan);
            }
        }

        /// <summary>
        /// Wraps a stored threshold in the measure of the first feature's selected value, so the
        /// box shows it with that unit. Ratio mode, an unresolved feature and a descriptor that
        /// returns no measure all fall back to Unitless.
        /// </summary>
        private UnitValue DetermineUnitValue(double value)
        {
            MeasureInfo measure = KnownMeasureInfos.Unitless;
            if (m_filterPart.Mode == FeatureFilterMode.SingleFeature)
            {
                var feature = m_filterPart.Feature1;
                if (feature is { Descriptor: not null, ValueIndex: >= 0 })
                {
                    measure = feature.Descriptor.GetValueMeasure(feature.ValueIndex) ?? KnownMeasureInfos.Unitless;
                }
            }
            return new UnitValue(value, measure);
        }

        #region Properties

        /// <summary>
        /// Refills the list under m_initializing, then clears the flag before selecting the part's
        /// current mode, or EqualTo when no part is set. If that selection changes the index, it
        /// goes through the change handler, which, for a non-Tag part, writes the comparison back
        /// and raises FilterPartChanged.
        /// </summary>
        public ComparisonItem[] ComparisonModes
        {
            set
            {
                m_comparisons = value;
                var mode = m_filterPart == null ? ComparisonMode.EqualTo : m_filterPart.Comparison;
                m_initializing = true;
                m_comparisonModeComboBox.Items.Clear();
                m_comparisonModeComboBox.Items.AddRange(m_comparisons);
                m_initializing = false;
                m_comparisonModeComboBox.SelectedIndex = ComparisonItem.IndexOf(m_comparisons, mode);
            }
        }

        /// <summary>
        /// Same pattern as ComparisonModes. Without a part, the selection is looked up for the byte
        /// value 60; otherwise it is looked up for CompareValue1 cast to a byte.
        /// </summary>
        public ObjectTypeItem[] ObjectTypes
        {
            set
            {
                m_objectTypes = value;
                var type = m_filterPart == null ? (byte)60 : (byte)m_filterPart.CompareValue1;
                m_initializing = true;
                m_typeComboBox.Items.Clear();
                m_typeComboBox.Items.AddRange(m_objectTypes);
                m_initializing = false;
                m_typeComboBox.SelectedIndex = ObjectTypeItem.IndexOf(m_objectTypes, type);
            }
        }

        /// <summary>
        /// Null clears the tag list, while a sequence equal to the current one returns early
        /// without clearing and refilling the items.
        /// </summary>
        public string[] AvailableTags
        {
            set
            {
                if (m_availableTags != null && value != null && m_availableTags.SequenceEqual(value))
                {
                    return;
                }
                m_availableTags = value;
                m_tagComboBox.Items.Clear();
                if (m_availableTags != null)
                {
                    m_tagComboBox.Items.AddRange(m_availableTags);
                }
            }
        }

        /// <summary>
        /// Loads the part into the controls under m_initializing and shows only the panel matching
        /// its mode. The value must not be null, since its Mode is read right away.
        /// </summary>
        public FeatureFilterPart FilterPart
        {
            get { return m_filterPart; }
            set
            {
                m_filterPart = value;
                m_initializing = true;
                switch (m_filterPart.Mode)
                {
                    case FeatureFilterMode.SingleFeature:
                    case FeatureFilterMode.Ratio:
                        {
                            bool ratioMode = m_filterPart.Mode == FeatureFilterMode.Ratio;
                            m_ratioPanel.Visible = ratioMode;
                            m_denominatorComboBox.Visible = ratioMode;
                            UpdateTextBoxesAfterFeatureChanged();
                            m_comparisonModeComboBox.SelectedIndex = ComparisonItem.IndexOf(m_comparisons, m_filterPart.Comparison);
                            UpdateTextBoxesAfterComparisonChanged();
                            // These assignments replace the thresholds set by
                            // UpdateTextBoxesAfterFeatureChanged with the raw compare values
                            // wrapped in the feature's measure.
                            m_value1TextBox.UnitValue = DetermineUnitValue(m_filterPart.CompareValue1);
                            m_value2TextBox.UnitValue = DetermineUnitValue(m_filterPart.CompareValue2);
                            m_featurePanel.Visible = true;
                            m_typePanel.Visible = false;
                            m_tagsPanel.Visible = false;
                            // Column 0 holds the A/B ratio labels. It is auto-sized in ratio mode
                            // and collapsed to zero width for a single feature, and each style is
                            // replaced only when it differs.
                            if (m_filterPart.Mode == FeatureFilterMode.Ratio)
                            {
                                if (m_featurePanel.ColumnStyles[0].SizeType != SizeType.AutoSize)
                                {
                                    m_featurePanel.ColumnStyles[0] = new ColumnStyle(SizeType.AutoSize);
                                }
                            }
                            else
                            {
                                if (m_featurePanel.ColumnStyles[0].SizeType != SizeType.Absolute || m_featurePanel.ColumnStyles[0].Width != 0)
                                {
                                    m_featurePanel.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, 0);
                                }
                            }
                            break;
                        }
                    case FeatureFilterMode.Tag:
                        // Tag mode reuses the comparison field: InRange selects the first item
                        // (has tag), and any other mode selects the second.
                        m_tagContainsModeComboBox.SelectedIndex = m_filterPart.Comparison == ComparisonMode.InRange ? 0 : 1;
                        m_tagComboBox.Text = m_filterPart.CompareString;
                        m_featurePanel.Visible = false;
                        m_typePanel.Visible = false;
                        m_tagsPanel.Visible = true;
                        break;
                    case FeatureFilterMode.Type:
                        // Type mode keeps the object type in CompareValue1, cast to a byte for the
                        // lookup.
                        m_typeComboBox.SelectedIndex = ObjectTypeItem.IndexOf(m_objectTypes, (byte)m_filterPart.CompareValue1);
                        m_featurePanel.Visible = false;
                        m_typePanel.Visible = true;
                        m_tagsPanel.Visible = false;
                        break;
                }
                m_initializing = false;
            }
        }

        /// <summary>
        /// Reads true if any of the three buttons is visible and sets all three together. Each
        /// panel has its own button, but only one panel is shown for a given mode.
        /// </summary>
        public bool RemoveButtonVisible
        {
            get { return m_removeButton1.Visible || m_removeButton2.Visible || m_removeButton3.Visible; }
            set
            {
                if (RemoveButtonVisible != value)
                {
                    m_removeButton1.Visible = value;
                    m_removeButton2.Visible = value;
                    m_removeButton3.Visible = value;
                }
            }
        }

        /// <summary>
        /// Toggles the bottom strip, whose Paint handler draws the separator line.
        /// </summary>
        public bool ShowBottomBorder
        {
            get { return m_border.Visible; }
            set { m_border.Visible = value; }
        }

        #endregion Properties

        /// <summary>
        /// Raises the event with empty arguments only when it has subscribers.
        /// </summary>
        private void InvokeEvent(EventHandler evnt)
        {
            evnt?.Invoke(this, EventArgs.Empty);
        }

        private void m_removeButton_Click(object sender, EventArgs e)
        {
            InvokeEvent(RemoveClicked);
        }

        /// <summary>
        /// Lets the user pick the numeric feature value of the first operand, or of the
        /// denominator in ratio mode.
        /// </summary>
        private void SelectFeature(bool firstOperand)
        {
            // Does nothing until a part has been assigned.
            if (m_filterPart == null) return;
            using var dialog = new calnera.objectstoreui.features.SingleFeatureSelectionDialog();
            dialog.StartPosition = FormStartPosition.CenterParent;
            // The predicate limits the tree to feature values whose type is numeric.
            dialog.FeatureTreeView.Initialize(null, (descr, index) => descr.GetValueType(index).IsNumeric());
            // Cancelling, or confirming with nothing selected, leaves the part unchanged.
            if (dialog.ShowDialog(this) != DialogResult.OK || !(dialog.FeatureTreeView.GetSelectedItem() is { } item)) return;

            var operand = new FeatureFilterOperand(item.Feature, item.ValueIndex);
            if (firstOperand) m_filterPart.Feature1 = operand; else m_filterPart.Feature2 = operand;
            // The flag keeps the threshold assignments inside the refresh from writing back to the
            // part; a single FilterPartChanged is raised afterwards instead.
            m_initializing = true;
            UpdateTextBoxesAfterFeatureChanged();
            m_initializing = false;
            InvokeEvent(FilterPartChanged);
        }

        private void m_featureComboBox_Clicked(object sender, EventArgs e)
        {
            SelectFeature(true);
        }

        private void m_denominatorComboBox_Clicked(object sender, EventArgs e)
        {
            SelectFeature(false);
        }

        #region Event handlers

        private void m_comparisonMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tag mode is skipped because its comparison is driven by the has/has-not box.
            if (m_initializing || m_filterPart == null || m_filterPart.Mode == FeatureFilterMode.Tag) return;
            m_filterPart.Comparison = (m_comparisonModeComboBox.SelectedItem as ComparisonItem).Mode;
            InvokeEvent(FilterPartChanged);

            // The layout update runs under the flag, so any control events it causes are ignored.
            m_initializing = true;
            UpdateTextBoxesAfterComparisonChanged();
            m_initializing = false;
        }

        private void m_valueTextBox_UnitValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Type mode is skipped because CompareValue1 then holds the object type written by the
            // type box. An empty box stores 0; otherwise the value converted to its base unit is
            // stored.
            if (m_initializing || m_filterPart == null || m_filterPart.Mode == FeatureFilterMode.Type) return;
            if (m_value1TextBox.UnitValue == null)
            {
                m_filterPart.CompareValue1 = 0;
            }
            else
            {
                m_filterPart.CompareValue1 = m_value1TextBox.UnitValue.NumericBaseValue;
            }
            InvokeEvent(FilterPartChanged);
        }

        private void m_value2TextBox_UnitValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Stores the second range threshold the same way: an empty box stores 0, otherwise the
            // base-unit value.
            if (m_initializing || m_filterPart == null) return;
            if (m_value2TextBox.UnitValue == null)
            {
                m_filterPart.CompareValue2 = 0;
            }
            else
            {
                m_filterPart.CompareValue2 = m_value2TextBox.UnitValue.NumericBaseValue;
            }
            InvokeEvent(FilterPartChanged);
        }

        private void m_tagContainsModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 (has tag) maps to InRange and index 1 to NotInRange, the mapping that the
            // FilterPart setter reverses.
            if (m_initializing || m_filterPart == null || m_filterPart.Mode != FeatureFilterMode.Tag) return;
            m_filterPart.Comparison = m_tagContainsModeComboBox.SelectedIndex == 0 ? ComparisonMode.InRange : ComparisonMode.NotInRange;
            InvokeEvent(FilterPartChanged);
        }

        /// <summary>
        /// Widens the drop-down to the widest tag text plus a vertical scroll bar, capped at 800
        /// pixels. For example, a widest item of 300 pixels with a 17-pixel scroll bar gives 317,
        /// and an empty list gives just the scroll bar width.
        /// </summary>
        private void m_tagComboBox_DropDown(object sender, EventArgs e)
        {
            ComboBoxLight cb = sender as ComboBoxLight;
            if (cb == null) return;
            int maxWidth = 0;
            foreach (object item in cb.Items)
            {
                int itemWidth = TextRenderer.MeasureText(cb.GetItemText(item), cb.Font).Width;
                maxWidth = Math.Max(maxWidth, itemWidth);
            }
            cb.DropDownWidth = Math.Min(maxWidth + SystemInformation.VerticalScrollBarWidth, 800);
        }

        private void m_tagComboBox_TextChanged(object sender, EventArgs e)
        {
            // Every text change, typed or picked from the list, becomes the part's tag string and
            // raises FilterPartChanged.
            if (m_initializing || m_filterPart == null) return;
            m_filterPart.CompareString = m_tagComboBox.Text;
            InvokeEvent(FilterPartChanged);
        }

        private void m_typeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Writes the selected item's object type into CompareValue1, only in Type mode.
            if (m_initializing || m_filterPart == null || m_filterPart.Mode != FeatureFilterMode.Type) return;
            m_filterPart.CompareValue1 = (m_typeComboBox.SelectedItem as ObjectTypeItem).ObjectType;
            InvokeEvent(FilterPartChanged);
        }

        private void m_border_Paint(object sender, PaintEventArgs e)
        {
            // Draws the separator across the full control width at the strip's vertical middle,
            // row 3 for the designed height of 7.
            int y = m_border.Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
        }

        #endregion Event handlers
    }
}
