/*
 * A WinForms editor for the lower and upper values of an IntensityDifferenceRangePropertyModel,
 * using two auto-submitting text boxes and a colour-scale range slider that are kept in step with
 * each other and with the model. While a slider thumb is dragged, only the text boxes follow; the
 * model is written when the drag ends. A submitted text is written to the model first, and then
 * the slider is moved to match. The m_updatingUI flag keeps these programmatic updates from
 * re-entering the handlers. Model notifications reach HandlePropertyChanged, which refreshes only
 * the affected part. A drop-down button and a context menu list the model's range commands, and
 * double-clicking the maximum legend label opens a popup for entering a new range maximum.
 */
using calnera.browser.commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.ui.wpf;
// using calnera.typeconverter.intensity; (no such namespace; nothing of it is used here)
using calnera.vision.ui.wpf;
using calnera.vision.ui.wpf.deprecated;
// using calnera.vision.ui.wpf.unitconverter; (no such namespace; nothing of it is used here)
using SysControl = System.Windows.Forms.Control;

namespace calnera.vision.ui.wpf.deprecated
{
    public class IntensityDifferenceRangePropertyView : PropertyView
    {
        private System.ComponentModel.IContainer components;


        protected const string PIXELTYPETARGET = "pixeltype";
        /// <summary>
        /// Target keys passed to ShowEditPopup; AssignRange compares the target it gets back
        /// against these to decide which value was edited.
        /// </summary>
        protected const string MAXIMUMTARGET = "maximum";

        private TableLayoutPanel m_layoutPanel;
        private Label m_propertyLabel;
        protected ColorScaleSlider m_slider;
        private ContextMenuStrip m_contextMenuStrip;
        private CheckBox m_activeStateCheckBox;
        private Label m_dividerLabel;
        private calnera.analysisui.settings.AutoSubmitTextBox m_maximumTextBox;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        private calnera.analysisui.settings.AutoSubmitTextBox m_minimumTextBox;
        private Panel legendPanel;
        private Label m_minimumLabel;
        private Label m_maximumLabel;
        private BrowserControls.PlainColorToolStrip m_rangeToolStrip;
        private ToolStripDropDownButton m_rangeButton;

        /// <summary>
        /// The "as" cast yields null for any other model type, and the members below dereference it
        /// unchecked, so the view needs the model type its constructor takes.
        /// </summary>
        private IntensityDifferenceRangePropertyModel IntensityRangeProperty { get { return Property as IntensityDifferenceRangePropertyModel; } }

        /// <inheritdoc />
        public override int MinimumLabelWidth => m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;

        /// <inheritdoc />
        public override int LabelWidth
        {
            // The getter applies IncreaseMinimumLabelWidth to the stored width, and the setter
            // applies DecreaseMinimumLabelWidth before storing, so a set followed by a get returns
            // the same width; a height of 0 leaves the label height unconstrained.
            get => IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            set => m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
        }

        /// <summary>
        /// Hands the designer-created check boxes to the base class, which drives the active and
        /// tool states.
        /// </summary>
        protected override CheckBox ActiveStatusCheckBox { get { return m_activeStateCheckBox; } }

        protected override CheckBox ToolCheckBox { get { return m_toolCheckBoxButton; } }

        public IntensityDifferenceRangePropertyView(IntensityDifferenceRangePropertyModel property) : base(property)
        {
            InitializeComponent();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // The tool strip is given the view's background explicitly so the range button does
            // not show a different colour.
            m_rangeToolStrip.BackColor = BackColor;
        }

        /// <summary>
        /// Fires repeatedly during a drag and only reformats the text boxes; setting m_updatingUI
        /// makes the text boxes' submit handlers return early, so these text changes are not
        /// written back to the model.
        /// </summary>
        private void m_slider_RangeChanging(object sender, BrowserControls.RangeEventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            m_updatingUI = true;
            double minimumValue = ConvertFromSliderValue(m_slider.LeftValue);
            double maximumValue = ConvertFromSliderValue(m_slider.RightValue);
            m_minimumTextBox.Text = IntensityRangeProperty.ToString(minimumValue);
            m_maximumTextBox.Text = IntensityRangeProperty.ToString(maximumValue);
            m_updatingUI = false;
        }

        /// <summary>
        /// Fires when a drag ends: only the thumbs reported as moved (e.Left, e.Right) are written
        /// to the model, and the boxes are then refilled from the model's own string forms, which
        /// may differ from the text shown during the drag.
        /// </summary>
        private void m_slider_RangeChanged(object sender, BrowserControls.RangeEventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            m_updatingProperty = true;
            if (e.Left) IntensityRangeProperty.LowerValue = ConvertFromSliderValue(m_slider.LeftValue);
            if (e.Right) IntensityRangeProperty.UpperValue = ConvertFromSliderValue(m_slider.RightValue);
            m_updatingProperty = false;
            m_updatingUI = true;
            UpdateText();
            UpdateTooltip();
            m_updatingUI = false;
        }

        /// <summary>
        /// If the LowerValueAsString setter throws, the finally block still clears
        /// m_updatingProperty, haschanged stays false so the slider is not moved, and the exception
        /// propagates to the caller.
        /// </summary>
        private void m_minimumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            bool haschanged = false;
            try
            {
                m_updatingProperty = true;
                IntensityRangeProperty.LowerValueAsString = m_minimumTextBox.Text;
                haschanged = true;
            }
            finally
            {
                m_updatingProperty = false;
            }
            if (haschanged)
            {
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        private void m_maximumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }
            bool haschanged = false;
            try
            {
                m_updatingProperty = true;
                IntensityRangeProperty.UpperValueAsString = m_maximumTextBox.Text;
                haschanged = true;
            }
            finally
            {
                m_updatingProperty = false;
            }
            if (haschanged)
            {
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Maps a model value to a slider position in proportion to the visible range. Example:
        /// visible range 0–200 on a 0–100000 slider maps 50 to ratio 0.25, giving position 25000.
        /// Without a full visible range the scale is 1.0, so value minus VisibleMinimum is used as
        /// the ratio directly.
        /// </summary>
        protected double ConvertToSliderValue(double value)
        {
            double scale = IntensityRangeProperty.HasFullVisibleRange ? IntensityRangeProperty.VisibleMaximum.Value - IntensityRangeProperty.VisibleMinimum : 1.0;
            double valueRatio = (value - IntensityRangeProperty.VisibleMinimum) / scale;
            return Math.Round(m_slider.Minimum + (valueRatio * (m_slider.Maximum - m_slider.Minimum)));
        }

        /// <summary>
        /// Inverse of ConvertToSliderValue, without rounding. Example: position 25000 on a 0–100000
        /// slider gives 0.25 × 200 + 0 = 50 for a visible range of 0–200.
        /// </summary>
        protected double ConvertFromSliderValue(int sliderValue)
        {
            double scale = IntensityRangeProperty.HasFullVisibleRange ? IntensityRangeProperty.VisibleMaximum.Value - IntensityRangeProperty.VisibleMinimum : 1.0;
            double sliderRatio = ((double)(sliderValue - m_slider.Minimum)) / (m_slider.Maximum - m_slider.Minimum);
            return sliderRatio * scale + IntensityRangeProperty.VisibleMinimum;
        }

        /// <summary>
        /// Rebuilds the menu on every opening so item names and enabled states match the current
        /// commands; old items are disposed before the list is cleared. PerformInitialization also
        /// calls this with null arguments, so e must not be used here. Each command runs with a
        /// null parameter.
        /// </summary>
        private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            foreach (var item in m_contextMenuStrip.Items.Cast<ToolStripItem>().ToArray())
            {
                item.Dispose();
            }
            m_contextMenuStrip.Items.Clear();

            m_contextMenuStrip.ShowCheckMargin = false;
            m_contextMenuStrip.ShowImageMargin = false;
            if (IntensityRangeProperty.CTFRangeCommands != null)
                foreach (INamedCommand command in IntensityRangeProperty.CTFRangeCommands)
                {
                    m_contextMenuStrip.Items.Add(command.Name, null, (s, a) => command.Execute(null)).Enabled = command.CanExecute(null);
                }
        }

        private void m_maximumLabel_DoubleClick(object sender, EventArgs args)
        {
            // Editing is ignored for a fixed range, which is also when the range button is hidden.
            // The popup is prefilled with the visible maximum, or 0 if it has none.
            if (IntensityRangeProperty.FixedRange) { return; }
            ShowEditPopup(MAXIMUMTARGET, IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMaximum.GetValueOrDefault()), m_maximumLabel.Bounds);
            return;
        }

        private void ShowEditPopup(string target, string text, Rectangle showArea)
        {
            BrowserControls.EnterValueControl.ShowAsPopup(target, text, this, showArea, AssignRange);
        }

        /// <summary>
        /// Popup callback. Text that does not parse is rejected with a message. For the maximum
        /// target the value must lie in (0, Maximum]: with Maximum 255, 300 and 0 are rejected and
        /// 128 calls UpdateCTFRange with 0 and 128. Other targets are not handled here.
        /// </summary>
        protected virtual void AssignRange(string target, string text)
        {
            double value;
            if (!DoublePropertyModelBase.TryParse(text, out value))
            {
                MessageBox.Show("The value you entered is not a valid number.", "Error");
                return;
            }
            if (target == MAXIMUMTARGET)
            {
                if (value > IntensityRangeProperty.Maximum)
                {
                    MessageBox.Show(string.Format("The entered value must be smaller than or equals to {0}.", IntensityRangeProperty.Maximum), "Invalid Input");
                    return;
                }
                if (value <= 0)
                {
                    MessageBox.Show(string.Format("The entered value must be larger than {0}.", 0), "Invalid Input");
                    return;
                }
                IntensityRangeProperty.UpdateCTFRange(IntensityRangeProperty, 0, value);
            }
        }

        /// <summary>
        /// Collapses a hidden button's column to zero width so it leaves no gap, and switches the
        /// column back to auto size when the button is shown; it is attached to both the tool
        /// button and the lock button.
        /// </summary>
        private void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            var c = sender as SysControl;
            var j = m_layoutPanel.GetColumn(sender as SysControl);

            if (c.Visible)
            {
                m_layoutPanel.ColumnStyles[j].SizeType = SizeType.AutoSize;
            }
            else
            {
                m_layoutPanel.ColumnStyles[j].SizeType = SizeType.Absolute;
                m_layoutPanel.ColumnStyles[j].Width = 0.0f;
            }
        }

        /// <summary>
        /// The slider range must be set before the slider value, because ConvertToSliderValue reads
        /// the slider's Minimum and Maximum. The final call fills the menu before its first
        /// opening.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            UpdateName();
            UpdateCTFRangeButton();
            UpdateSliderRange();
            UpdateSliderValue();
            UpdateText();
            UpdateTooltip();

            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
            m_slider.Enabled = ContentEnabled;

            m_contextMenuStrip_Opening(null, null);
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;

                case "FixedRange":
                    UpdateCTFRangeButton();
                    break;

                // These settings change the slider's scale, so the range is rebuilt first and the
                // thumbs are then repositioned on the new scale.
                case "Gradient":
                case "VisibleMinimum":
                case "VisibleMaximum":
                case "UseG3Formatting":
                    UpdateSliderRange();
                    UpdateSliderValue();
                    break;

                // String-form changes refresh only the text boxes, while numeric changes only move
                // the thumbs.
                case "LowerValueAsString":
                case "UpperValueAsString":
                    UpdateText();
                    break;

                case "LowerValue":
                case "UpperValue":
                    UpdateSliderValue();
                    break;

                case "Description":
                    UpdateTooltip();
                    break;
            }
            // Enabled states are refreshed after every notification, whatever property changed.
            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
            m_slider.Enabled = ContentEnabled;
        }

        private void UpdateName()
        {
            // A hidden label also makes MinimumLabelWidth report 0.
            if (string.IsNullOrEmpty(Property.Name))
            {
                m_propertyLabel.Visible = false;
            }
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        private void UpdateCTFRangeButton()
        {
            m_rangeToolStrip.Visible = !IntensityRangeProperty.FixedRange;
        }

        private void UpdateText()
        {
            m_minimumTextBox.Text = IntensityRangeProperty.LowerValueAsString;
            m_maximumTextBox.Text = IntensityRangeProperty.UpperValueAsString;
        }

        /// <summary>
        /// Since the maximum of values can differ on change maximum, it is nessesarry to transform the slider value.
        /// </summary>
        protected virtual void UpdateSliderValue()
        {
            // Clamps each converted position to the slider's limits, so values outside the visible
            // range pin the thumb to an end. Example: on a 0–255 slider, 300 gives 255 and -5
            // gives 0.
            m_slider.LeftValue = (int)Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, ConvertToSliderValue(IntensityRangeProperty.LowerValue)));
            m_slider.RightValue = (int)Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, ConvertToSliderValue(IntensityRangeProperty.UpperValue)));
        }

        /// <summary>
        /// The left legend always reads "0". With G3 formatting the slider has a fixed 100000
        /// positions; otherwise it has one position per unit of the visible maximum, up to 100000,
        /// using 1 if there is no maximum.
        /// </summary>
        private void UpdateSliderRange()
        {
            m_minimumLabel.Text = "0";
            m_maximumLabel.Text = IntensityRangeProperty.ToString(IntensityRangeProperty.VisibleMaximum.GetValueOrDefault());
            if (IntensityRangeProperty.UseG3Formatting)
            {
                m_slider.Minimum = 0;
                m_slider.Maximum = 100000;
            }
            else
            {
                m_slider.Minimum = 0;
                // The cast truncates, so a visible maximum of 255.7 gives 255 positions.
                m_slider.Maximum = (int)Math.Min(100000, IntensityRangeProperty.VisibleMaximum.GetValueOrDefault(1));
            }
            // This uses integer division, so 0–255 gives ticks every 25 and a maximum below 10
            // gives 0.
            m_slider.TickFrequency = m_slider.TickLargeFrequency = (m_slider.Maximum - m_slider.Minimum) / 10;
            m_slider.ColorScaleProvider = IntensityRangeProperty.Gradient;
            m_slider.MinimumValue = 0;
            m_slider.MaximumValue = IntensityRangeProperty.VisibleMaximum.GetValueOrDefault();
        }

        private void UpdateTooltip()
        {
            // The same description is shown on the label, both text boxes and the slider.
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_minimumTextBox, Property.Description);
            SetToolTip(m_maximumTextBox, Property.Description);
            SetToolTip(m_slider, Property.Description);
        }

        /// <inheritdoc />
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            // Any error on the property colours both boxes, since the error is not tied to one
            // bound.
            if (Property.HasErrors)
            {
                m_minimumTextBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
                m_maximumTextBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_minimumTextBox.ResetBackColor();
                m_maximumTextBox.ResetBackColor();
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the context menu strip, which was created with it as its
                // container, so the menu is disposed here.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 9-column, 3-row grid: the first row holds the check box, label, minimum and
        /// maximum boxes, and buttons; the second row holds the slider, spanning 7 columns beside
        /// the range button; the third holds the legend labels. The two text-box columns share the
        /// width equally at 50% each.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_layoutPanel = new TableLayoutPanel();
            m_rangeToolStrip = new BrowserControls.PlainColorToolStrip();
            m_rangeButton = new ToolStripDropDownButton();
            m_contextMenuStrip = new ContextMenuStrip(components);
            m_activeStateCheckBox = new CheckBox();
            m_propertyLabel = new Label();
            m_minimumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            m_dividerLabel = new Label();
            m_maximumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            m_toolCheckBoxButton = new CheckBox();
            m_lockButton = new Button();
            m_slider = new ColorScaleSlider();
            legendPanel = new Panel();
            m_minimumLabel = new Label();
            m_maximumLabel = new Label();
            m_layoutPanel.SuspendLayout();
            m_rangeToolStrip.SuspendLayout();
            legendPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            m_layoutPanel.AutoSize = true;
            m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutPanel.ColumnCount = 9;
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 3F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 3F));
            m_layoutPanel.Controls.Add(m_rangeToolStrip, 1, 1);
            m_layoutPanel.Controls.Add(m_activeStateCheckBox, 0, 0);
            m_layoutPanel.Controls.Add(m_propertyLabel, 1, 0);
            m_layoutPanel.Controls.Add(m_minimumTextBox, 3, 0);
            m_layoutPanel.Controls.Add(m_dividerLabel, 4, 0);
            m_layoutPanel.Controls.Add(m_maximumTextBox, 5, 0);
            m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 6, 0);
            m_layoutPanel.Controls.Add(m_lockButton, 7, 0);
            m_layoutPanel.Controls.Add(m_slider, 2, 1);
            m_layoutPanel.Controls.Add(legendPanel, 3, 2);
            m_layoutPanel.Dock = DockStyle.Fill;
            m_layoutPanel.Location = new Point(0, 0);
            m_layoutPanel.Name = "m_layoutPanel";
            m_layoutPanel.RowCount = 3;
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 17F));
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 14F));
            m_layoutPanel.Size = new Size(221, 58);
            m_layoutPanel.TabIndex = 0;
            // 
            // m_rangeToolStrip
            // 
            m_rangeToolStrip.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_rangeToolStrip.BackColor = SystemColors.Control;
            m_rangeToolStrip.Dock = DockStyle.None;
            m_rangeToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            m_rangeToolStrip.Items.AddRange(new ToolStripItem[] { m_rangeButton });
            m_rangeToolStrip.Location = new Point(25, 27);
            m_rangeToolStrip.Margin = new Padding(6, 0, 0, 0);
            m_rangeToolStrip.Name = "m_rangeToolStrip";
            m_rangeToolStrip.Padding = new Padding(1, 0, 1, 0);
            m_layoutPanel.SetRowSpan(m_rangeToolStrip, 2);
            m_rangeToolStrip.Size = new Size(72, 25);
            m_rangeToolStrip.TabIndex = 7;
            m_rangeToolStrip.Text = "browserToolStrip1";
            // 
            // m_rangeButton
            // 
            m_rangeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_rangeButton.DropDown = m_contextMenuStrip;
            m_rangeButton.Image = calnera.analysis.ui.Properties.Resources.CTFRangeButton;
            m_rangeButton.ImageTransparentColor = Color.Magenta;
            m_rangeButton.Name = "m_rangeButton";
            m_rangeButton.Size = new Size(29, 22);
            m_rangeButton.Text = "Range";
            m_rangeButton.ToolTipText = "Select the visible range for the slider.";
            // 
            // m_contextMenuStrip
            // 
            m_contextMenuStrip.Name = "m_contextMenuStrip";
            m_contextMenuStrip.OwnerItem = m_rangeButton;
            m_contextMenuStrip.Size = new Size(61, 4);
            m_contextMenuStrip.Opening += m_contextMenuStrip_Opening;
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
            // m_propertyLabel
            // 
            m_propertyLabel.AutoSize = true;
            m_layoutPanel.SetColumnSpan(m_propertyLabel, 2);
            m_propertyLabel.Dock = DockStyle.Fill;
            m_propertyLabel.Location = new Point(22, 0);
            m_propertyLabel.Name = "m_propertyLabel";
            m_propertyLabel.Size = new Size(75, 27);
            m_propertyLabel.TabIndex = 1;
            m_propertyLabel.Text = "Property Label";
            m_propertyLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_minimumTextBox
            // 
            m_minimumTextBox.AcceptsReturn = true;
            m_minimumTextBox.Dock = DockStyle.Fill;
            m_minimumTextBox.Location = new Point(103, 3);
            m_minimumTextBox.Margin = new Padding(3, 3, 0, 3);
            m_minimumTextBox.MaximumSize = new Size(0, 21);
            m_minimumTextBox.MinimumSize = new Size(4, 21);
            m_minimumTextBox.Name = "m_minimumTextBox";
            m_minimumTextBox.Size = new Size(26, 21);
            m_minimumTextBox.TabIndex = 2;
            m_minimumTextBox.Text = "50";
            m_minimumTextBox.TextAlign = HorizontalAlignment.Right;
            m_minimumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_minimumTextBox.TextSubmitted += m_minimumTextBox_TextSubmitted;
            // 
            // m_dividerLabel
            // 
            m_dividerLabel.AutoSize = true;
            m_dividerLabel.Dock = DockStyle.Fill;
            m_dividerLabel.ForeColor = SystemColors.ControlDarkDark;
            m_dividerLabel.Location = new Point(129, 0);
            m_dividerLabel.Margin = new Padding(0);
            m_dividerLabel.Name = "m_dividerLabel";
            m_dividerLabel.Size = new Size(12, 27);
            m_dividerLabel.TabIndex = 3;
            m_dividerLabel.Text = "–";
            m_dividerLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_maximumTextBox
            // 
            m_maximumTextBox.AcceptsReturn = true;
            m_maximumTextBox.Dock = DockStyle.Fill;
            m_maximumTextBox.Location = new Point(141, 3);
            m_maximumTextBox.Margin = new Padding(0, 3, 3, 3);
            m_maximumTextBox.MaximumSize = new Size(0, 21);
            m_maximumTextBox.MinimumSize = new Size(4, 21);
            m_maximumTextBox.Name = "m_maximumTextBox";
            m_maximumTextBox.Size = new Size(26, 21);
            m_maximumTextBox.TabIndex = 4;
            m_maximumTextBox.Text = "75 ";
            m_maximumTextBox.TextAlign = HorizontalAlignment.Right;
            m_maximumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_maximumTextBox.TextSubmitted += m_maximumTextBox_TextSubmitted;
            // 
            // m_toolCheckBoxButton
            // 
            m_toolCheckBoxButton.Appearance = Appearance.Button;
            m_toolCheckBoxButton.AutoSize = true;
            m_toolCheckBoxButton.Dock = DockStyle.Fill;
            m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            m_toolCheckBoxButton.Location = new Point(170, 2);
            m_toolCheckBoxButton.Margin = new Padding(0, 2, 2, 3);
            m_toolCheckBoxButton.MaximumSize = new Size(22, 23);
            m_toolCheckBoxButton.MinimumSize = new Size(22, 23);
            m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            m_toolCheckBoxButton.Size = new Size(22, 23);
            m_toolCheckBoxButton.TabIndex = 5;
            m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            m_toolCheckBoxButton.VisibleChanged += m_ButtonVisibleChanged;
            // 
            // m_lockButton
            // 
            m_lockButton.Dock = DockStyle.Fill;
            m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
            m_lockButton.Location = new Point(194, 2);
            m_lockButton.Margin = new Padding(0, 2, 2, 3);
            m_lockButton.MaximumSize = new Size(22, 23);
            m_lockButton.MinimumSize = new Size(22, 23);
            m_lockButton.Name = "m_lockButton";
            m_lockButton.Size = new Size(22, 23);
            m_lockButton.TabIndex = 6;
            m_lockButton.UseVisualStyleBackColor = true;
            m_lockButton.VisibleChanged += m_ButtonVisibleChanged;
            m_lockButton.Visible = false;
            // 
            // m_slider
            // 
            m_slider.AutoSize = true;
            m_slider.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_slider.ColorScaleProvider = null;
            m_layoutPanel.SetColumnSpan(m_slider, 7);
            m_slider.ContextMenuStrip = m_contextMenuStrip;
            m_slider.Dock = DockStyle.Fill;
            m_slider.Font = new Font("Segoe UI", 7F);
            m_slider.Histogram = new ulong[0];
            m_slider.IsEditEnabled = false;
            m_slider.LeftValue = 100;
            m_slider.Location = new Point(97, 29);
            m_slider.Margin = new Padding(0, 2, 2, 0);
            m_slider.Maximum = 255;
            m_slider.MaximumSize = new Size(0, 17);
            m_slider.MaximumValue = 0D;
            m_slider.MinimumValue = 0D;
            m_slider.Name = "m_slider";
            m_slider.Padding = new Padding(0, 0, 0, 3);
            m_slider.RangeColor = SystemColors.ControlLight;
            m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.Flat;
            m_slider.RightValue = 155;
            m_slider.Size = new Size(122, 15);
            m_slider.TabIndex = 8;
            m_slider.TickFrequency = 26;
            m_slider.TickLargeFrequency = 26;
            m_slider.TickStyle = TickStyle.None;
            m_slider.TrackGradientStartColor = SystemColors.ButtonHighlight;
            m_slider.TrackGradientStopColor = Color.Black;
            m_slider.TrackHighlightColor = SystemColors.ButtonShadow;
            m_slider.TrackShadowColor = SystemColors.ButtonShadow;
            m_slider.Type = BrowserControls.SliderControl.SliderType.Range;
            m_slider.Value = 128;
            m_slider.ValueLockedInRange = false;
            m_slider.ValueToLabelConversion = null;
            m_slider.RangeChanged += m_slider_RangeChanged;
            m_slider.RangeChanging += m_slider_RangeChanging;
            // 
            // legendPanel
            // 
            m_layoutPanel.SetColumnSpan(legendPanel, 6);
            legendPanel.ContextMenuStrip = m_contextMenuStrip;
            legendPanel.Controls.Add(m_minimumLabel);
            legendPanel.Controls.Add(m_maximumLabel);
            legendPanel.Dock = DockStyle.Fill;
            legendPanel.Location = new Point(100, 44);
            legendPanel.Margin = new Padding(0);
            legendPanel.Name = "legendPanel";
            legendPanel.Size = new Size(121, 14);
            legendPanel.TabIndex = 9;
            // 
            // m_minimumLabel
            // 
            m_minimumLabel.AutoSize = true;
            m_minimumLabel.ContextMenuStrip = m_contextMenuStrip;
            m_minimumLabel.Dock = DockStyle.Left;
            m_minimumLabel.ForeColor = SystemColors.ControlDarkDark;
            m_minimumLabel.Location = new Point(0, 0);
            m_minimumLabel.Margin = new Padding(5, 0, 0, 0);
            m_minimumLabel.Name = "m_minimumLabel";
            m_minimumLabel.Size = new Size(13, 13);
            m_minimumLabel.TabIndex = 0;
            m_minimumLabel.Text = "0";
            m_minimumLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_maximumLabel
            // 
            m_maximumLabel.AutoSize = true;
            m_maximumLabel.ContextMenuStrip = m_contextMenuStrip;
            m_maximumLabel.Dock = DockStyle.Right;
            m_maximumLabel.ForeColor = SystemColors.ControlDarkDark;
            m_maximumLabel.Location = new Point(94, 0);
            m_maximumLabel.Margin = new Padding(0);
            m_maximumLabel.Name = "m_maximumLabel";
            m_maximumLabel.Padding = new Padding(0, 0, 2, 0);
            m_maximumLabel.Size = new Size(27, 13);
            m_maximumLabel.TabIndex = 1;
            m_maximumLabel.Text = "255";
            m_maximumLabel.TextAlign = ContentAlignment.MiddleRight;
            m_maximumLabel.DoubleClick += m_maximumLabel_DoubleClick;
            // 
            // IntensityDifferenceRangePropertyView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_layoutPanel);
            Name = "IntensityDifferenceRangePropertyView";
            Size = new Size(221, 58);
            m_layoutPanel.ResumeLayout(false);
            m_layoutPanel.PerformLayout();
            m_rangeToolStrip.ResumeLayout(false);
            m_rangeToolStrip.PerformLayout();
            legendPanel.ResumeLayout(false);
            legendPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
