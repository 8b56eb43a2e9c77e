/*
 * A WinForms control that edits one numeric intensity property through a text box and an integer
 * color-scale slider, with labels for the visible minimum and maximum and a drop-down of range
 * commands. Moving the slider shows the converted number in the text box, and releasing it writes
 * the model's Value. Submitting text writes ValueAsString and then moves the slider. Model changes
 * arrive through HandlePropertyChanged and refresh only the affected parts. m_updatingUI stops
 * these paths from feeding back into each other, and m_updatingProperty is set while this view
 * writes to the model.
 */
using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelectionRange = calnera.analysis.ui.wpf.SelectionRange;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.vision.ui.wpf.deprecated
{
    public class IntensityPropertyView : PropertyView
    {
        #region Fields

        /// <summary>
        /// Passed to the edit popup and compared in AssignRange to tell which visible bound the
        /// entered text replaces.
        /// </summary>
        protected const string PIXELTYPETARGET = "pixeltype";
        protected const string MINIMUMTARGET = "minimum";
        protected const string MAXIMUMTARGET = "maximum";

        private System.ComponentModel.IContainer components;

        #endregion Fields

        #region Controls

        protected TableLayoutPanel m_layoutPanel;
        protected Label m_propertyLabel;
        protected AutoSubmitTextBox m_textBox;
        private ContextMenuStrip m_contextMenuStrip;
        protected ColorScaleSlider m_slider;
        protected CheckBox m_activeStateCheckBox;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        private Panel legendPanel;
        private Label m_minimumLabel;
        private Label m_maximumLabel;
        private PlainColorToolStrip m_rangeToolStrip;
        private ToolStripDropDownButton m_rangeButton;

        #endregion Controls

        #region Properties

        /// <summary>
        /// The constructor hands an IntensityPropertyModel to the base, and the members below use
        /// this cast result without null checks.
        /// </summary>
        private IntensityPropertyModel IntensityProperty
        {
            get { return Property as IntensityPropertyModel; }
        }

        /// <summary>
        /// A hidden name label reports zero. Otherwise its preferred width is passed through
        /// IncreaseMinimumLabelWidth.
        /// </summary>
        public override int MinimumLabelWidth
        {
            get
            {
                if (!m_propertyLabel.Visible)
                    return 0;
                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        /// <summary>
        /// The setter stores the width, reduced by DecreaseMinimumLabelWidth, as the label's
        /// minimum width. The getter reads that minimum back through IncreaseMinimumLabelWidth.
        /// </summary>
        public override int LabelWidth
        {
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            set { m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0); }
        }

        #endregion Properties

        #region PropertyView members

        protected override CheckBox ActiveStatusCheckBox
        {
            get { return m_activeStateCheckBox; }
        }

        protected override CheckBox ToolCheckBox
        {
            get { return m_toolCheckBoxButton; }
        }

        #endregion PropertyView members

        public IntensityPropertyView(IntensityPropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent gives the tool strip its own BackColor, so it would not follow this
        /// control's color without being copied here.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            m_rangeToolStrip.BackColor = BackColor;
        }

        /// <summary>
        /// While dragging, only the text box follows the slider and the model is left alone. The
        /// flag keeps this text change from re-entering the other handlers.
        /// </summary>
        private void m_slider_ValueChanging(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            m_updatingUI = true;
            double actualValue = ConvertFromSliderValue(m_slider.Value);
            m_textBox.Text = IntensityProperty.ToString(actualValue);
            m_updatingUI = false;
        }

        /// <summary>
        /// On commit, the model gets the converted value first. The text is then reloaded from
        /// ValueAsString, so it shows the model's formatting instead of the raw conversion.
        /// </summary>
        private void m_slider_ValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            m_updatingProperty = true;
            IntensityProperty.Value = ConvertFromSliderValue(m_slider.Value);
            m_updatingProperty = false;

            m_updatingUI = true;
            UpdateText();
            m_updatingUI = false;
        }

        /// <summary>
        /// If the ValueAsString setter throws, the finally block still clears m_updatingProperty,
        /// and the exception leaves before the slider or tooltip is touched.
        /// </summary>
        private void m_textBox_TextSubmitted(object? sender, EventArgs e)
        {
            if (m_updatingUI)
                return;

            bool success = false;
            try
            {
                m_updatingProperty = true;
                IntensityProperty.ValueAsString = m_textBox.Text;
                success = true;
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (success)
            {
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Linear map from the visible range, which defaults to 0..1 when null, onto the slider's
        /// integer range. For example, visible 0..1 with a 0..100000 slider turns 0.25 into 25000.
        /// The result is not clamped here; UpdateSliderValue clamps it.
        /// </summary>
        protected double ConvertToSliderValue(double value)
        {
            double fromMinimum = IntensityProperty.VisibleMinimum ?? 0;
            double fromMaximum = IntensityProperty.VisibleMaximum ?? 1;

            double rel = (value - fromMinimum) / (fromMaximum - fromMinimum);
            return Math.Round(m_slider.Minimum + rel * (m_slider.Maximum - m_slider.Minimum));
        }

        /// <summary>
        /// Inverse of ConvertToSliderValue. For example, a 0..100000 slider with visible range
        /// 10..20 maps 50000 to 10 + 0.5 * 10 = 15.
        /// </summary>
        protected double ConvertFromSliderValue(int sliderValue)
        {
            double fromMinimum = IntensityProperty.VisibleMinimum ?? 0;
            double fromMaximum = IntensityProperty.VisibleMaximum ?? 1;

            double rel = (double)(sliderValue - m_slider.Minimum) / (double)(m_slider.Maximum - m_slider.Minimum);
            return fromMinimum + rel * (fromMaximum - fromMinimum);
        }

        /// <summary>
        /// Rebuilds the menu on every opening from CTFRangeCommands and disposes the old items
        /// first. Each item runs its command with a null parameter, and the enabled state is
        /// sampled only at opening time. The sender and event arguments are not read, so
        /// PerformInitialization can call this with nulls.
        /// </summary>
        private void m_contextMenuStrip_Opening(object? sender, CancelEventArgs e)
        {
            foreach (var item in m_contextMenuStrip.Items.Cast<ToolStripItem>().ToArray())
                item.Dispose();

            m_contextMenuStrip.Items.Clear();
            m_contextMenuStrip.ShowCheckMargin = false;
            m_contextMenuStrip.ShowImageMargin = false;

            if (IntensityProperty.CTFRangeCommands is not null)
            {
                foreach (var command in IntensityProperty.CTFRangeCommands)
                {
                    var item = m_contextMenuStrip.Items.Add(command.Name, null, (s, a) => command.Execute(null));
                    item.Enabled = command.CanExecute(null);
                }
            }
        }

        /// <summary>
        /// The popup opens over the label's bounds, prefilled with the current bound in the model's
        /// formatting. Its result goes back through AssignRange with MINIMUMTARGET.
        /// </summary>
        private void m_minimumLabel_DoubleClick(object sender, EventArgs args)
        {
            ShowEditPopup(MINIMUMTARGET, IntensityProperty.ToString(IntensityProperty.VisibleMinimum ?? 0), m_minimumLabel.Bounds);
        }

        private void m_maximumLabel_DoubleClick(object sender, EventArgs args)
        {
            ShowEditPopup(MAXIMUMTARGET, IntensityProperty.ToString(IntensityProperty.VisibleMaximum ?? 1), m_maximumLabel.Bounds);
        }

        private void ShowEditPopup(string target, string text, System.Drawing.Rectangle showArea)
        {
            BrowserControls.EnterValueControl.ShowAsPopup(target, text, this, showArea, AssignRange);
        }

        /// <summary>
        /// A new minimum must be at least the model's Minimum and below the current visible
        /// maximum. A new maximum must be at most Maximum and above the visible minimum. The other
        /// bound is kept as it is. For example, with visible range 0..255, a minimum of 300 is
        /// rejected and 100 becomes UpdateCTFRange(100, 255). Any other target string does nothing.
        /// </summary>
        protected virtual void AssignRange(string target, string text)
        {
            if (!DoublePropertyModelBase.TryParse(text, out var value))
            {
                MessageBox.Show("The value you entered is not a valid number.", "Error");
                return;
            }

            double min = IntensityProperty.VisibleMinimum ?? 0;
            double max = IntensityProperty.VisibleMaximum ?? 1;

            if (target == MINIMUMTARGET)
            {
                if(value < IntensityProperty.Minimum)
                {
                    MessageBox.Show($"The entered value must be larger than or equals to {IntensityProperty.Minimum}.", "Invalid Input");
                }
                else if (value >= max)
                {
                    MessageBox.Show($"The entered value must be smaller than {max}.", "Invalid Input");
                }
                else
                {
                    IntensityProperty.UpdateCTFRange(IntensityProperty, value, max);
                }
            }
            else if (target == MAXIMUMTARGET)
            {
                if (value > IntensityProperty.Maximum)
                {
                    MessageBox.Show($"The entered value must be smaller than or equals to {IntensityProperty.Maximum}.", "Invalid Input");
                }
                else if (value <= min)
                {
                    MessageBox.Show($"The entered value must be larger than {min}.", "Invalid Input");
                }
                else
                {
                    IntensityProperty.UpdateCTFRange(IntensityProperty, min, value);
                }
            }
        }

        /// <summary>
        /// Shared by the lock and tool buttons. A hidden button's column is forced to zero absolute
        /// width so it leaves no gap, and it goes back to AutoSize when the button is shown.
        /// </summary>
        private void m_ButtonVisibleChanged(object? sender, EventArgs e)
        {
            Control? button = sender as Control;
            var column = m_layoutPanel.GetColumn(sender as Control);
            if (button!.Visible == true)
            {
                m_layoutPanel.ColumnStyles[column].SizeType = System.Windows.Forms.SizeType.AutoSize;
            }
            else
            {
                m_layoutPanel.ColumnStyles[column].SizeType = System.Windows.Forms.SizeType.Absolute;
                m_layoutPanel.ColumnStyles[column].Width = 0;
            }
        }

        /// <summary>
        /// UpdateSliderRange must run before UpdateSliderValue, because the value conversion reads
        /// the slider Minimum and Maximum that the range step sets. These calls also replace the
        /// designer's placeholder text, range, value and histogram.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateName();
            UpdateText();
            UpdateSliderRange();
            UpdateSliderValue();
            UpdateTooltip();
            UpdateRangeButton();

            m_textBox.Enabled = ContentEnabled;
            m_slider.Enabled = ContentEnabled;

            m_contextMenuStrip_Opening(null, null);
        }

        /// <summary>
        /// Any change that affects the range recomputes the slider bounds and then re-places the
        /// thumb in them. Enabled state is reapplied after every notification, including names this
        /// switch ignores.
        /// </summary>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case nameof(IntensityProperty.Name):
                    UpdateName();
                    break;
                case nameof(IntensityProperty.SelectionRange):
                case nameof(IntensityProperty.VisibleMinimum):
                case nameof(IntensityProperty.VisibleMaximum):
                case nameof(IntensityProperty.Gradient):
                case nameof(IntensityProperty.Histogram):
                case nameof(IntensityProperty.UseG3Formatting):
                    UpdateSliderRange();
                    UpdateSliderValue();
                    break;
                case nameof(IntensityProperty.ValueAsString):
                    UpdateText();
                    break;
                case nameof(IntensityProperty.Value):
                    UpdateSliderValue();
                    break;
                case nameof(IntensityProperty.Description):
                    UpdateTooltip();
                    break;
                case nameof(IntensityProperty.CTFRangeCommands):
                    UpdateRangeButton();
                    break;
            }

            m_textBox.Enabled = ContentEnabled;
            m_slider.Enabled = ContentEnabled;
        }

        /// <summary>
        /// Marks the text box with the error border color while the model reports errors, and
        /// restores the default otherwise.
        /// </summary>
        protected override void HandleErrorsChangedCore(object? sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            if (Property.HasErrors)
                m_textBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
            else
                m_textBox.ResetBackColor();
        }

        private void UpdateName()
        {
            if (string.IsNullOrEmpty(Property.Name))
                m_propertyLabel.Visible = false;
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        private void UpdateText()
        {
            m_textBox.Text = Property.ValueAsString;
        }

        /// <summary>
        /// Clamps the converted position into the slider bounds. For example, with a 0..1000
        /// slider, a converted 1200 becomes 1000 and -5 becomes 0.
        /// </summary>
        private void UpdateSliderValue()
        {
            m_slider.Value = (int) Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, ConvertToSliderValue(IntensityProperty.Value)));
        }

        /// <summary>
        /// Sets how the track shades the range around the value, based on SelectionRange.
        /// </summary>
        private void UpdateSliderRange()
        {
            switch (IntensityProperty.SelectionRange)
            {
                case SelectionRange.Above:
                    m_slider.RangeVisualizationInTrack = BrowserControls.SliderControl.RangeVisualizationType.AboveValue;
                    break;
                case SelectionRange.Below:
                    m_slider.RangeVisualizationInTrack = BrowserControls.SliderControl.RangeVisualizationType.BelowValue;
                    break;
                default:
                    m_slider.RangeVisualizationInTrack = BrowserControls.SliderControl.RangeVisualizationType.None;
                    break;
            }

            m_minimumLabel.Text = IntensityProperty.ToString(IntensityProperty.VisibleMinimum ?? 0);
            m_maximumLabel.Text = IntensityProperty.ToString(IntensityProperty.VisibleMaximum ?? 1);

            // With G3 formatting the slider always has 100000 steps. Otherwise it gets one step
            // per unit of visible span, capped at 100000 and truncated by the cast, so a span of
            // 255.7 gives Maximum 255 and a span of 0.5 gives 0.
            if (IntensityProperty.UseG3Formatting)
            {
                m_slider.Minimum = 0;
                m_slider.Maximum = 100000;
            }
            else
            {
                m_slider.Minimum = 0;
                m_slider.Maximum = (int)(Math.Min(100000, (IntensityProperty.VisibleMaximum ?? 1) - (IntensityProperty.VisibleMinimum ?? 0)));
            }

            // One tick per tenth of the range, using integer division: 100000 gives 10000 and 255
            // gives 25.
            m_slider.TickFrequency = m_slider.TickLargeFrequency = (m_slider.Maximum - m_slider.Minimum) / 10;
            m_slider.ColorScaleProvider = IntensityProperty.Gradient;
            m_slider.MinimumValue = IntensityProperty.VisibleMinimum ?? 0;
            m_slider.MaximumValue = IntensityProperty.VisibleMaximum ?? 1;
            m_slider.Histogram = IntensityProperty.Histogram;    
        }

        /// <summary>
        /// The range button is shown only when at least one range command exists; null and empty
        /// arrays both hide it.
        /// </summary>
        private void UpdateRangeButton()
        {
            m_rangeButton.Visible = IntensityProperty.CTFRangeCommands != null && IntensityProperty.CTFRangeCommands.Length > 0;
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_textBox, Property.Description);
            SetToolTip(m_slider, Property.Description);
        }

        /// <summary>
        /// components owns the context menu strip, which was created with it as its container.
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
        /// Lays the controls out in a three-row table. The slider, both bound labels and the legend
        /// panel share one context menu, which is also the range button's drop-down, so every way
        /// of opening it goes through m_contextMenuStrip_Opening. The lock button starts hidden,
        /// and its VisibleChanged handler collapses its column.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            m_lockButton = new Button();
            m_toolCheckBoxButton = new CheckBox();
            m_activeStateCheckBox = new CheckBox();
            m_propertyLabel = new Label();
            m_textBox = new AutoSubmitTextBox();
            legendPanel = new Panel();
            m_contextMenuStrip = new ContextMenuStrip(components);
            m_minimumLabel = new Label();
            m_maximumLabel = new Label();
            m_slider = new ColorScaleSlider();
            m_rangeToolStrip = new PlainColorToolStrip();
            m_rangeButton = new ToolStripDropDownButton();
            m_layoutPanel.SuspendLayout();
            legendPanel.SuspendLayout();
            m_rangeToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            m_layoutPanel.AutoSize = true;
            m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_layoutPanel.ColumnCount = 7;
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            m_layoutPanel.Controls.Add(this.m_lockButton, 5, 0);
            m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 4, 0);
            m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            m_layoutPanel.Controls.Add(this.m_textBox, 3, 0);
            m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            m_layoutPanel.Controls.Add(this.m_rangeToolStrip, 1, 1);
            m_layoutPanel.Dock = DockStyle.Fill;
            m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            m_layoutPanel.Name = "m_layoutPanel";
            m_layoutPanel.RowCount = 3;
            m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            m_layoutPanel.Size = new System.Drawing.Size(195, 74);
            m_layoutPanel.TabIndex = 0;
            // 
            // m_lockButton
            // 
            m_lockButton.Dock = DockStyle.Fill;
            m_lockButton.Image = calnera.analysis.ui.Properties.Resources.Link;
            m_lockButton.Location = new System.Drawing.Point(167, 2);
            m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            m_lockButton.Name = "m_lockButton";
            m_lockButton.Size = new System.Drawing.Size(22, 23);
            m_lockButton.TabIndex = 4;
            m_lockButton.UseVisualStyleBackColor = true;
            m_lockButton.VisibleChanged += m_ButtonVisibleChanged;
            m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            m_toolCheckBoxButton.Appearance = Appearance.Button;
            m_toolCheckBoxButton.AutoSize = true;
            m_toolCheckBoxButton.Dock = DockStyle.Fill;
            m_toolCheckBoxButton.Image = calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            m_toolCheckBoxButton.Location = new System.Drawing.Point(143, 2);
            m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            m_toolCheckBoxButton.TabIndex = 3;
            m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            m_toolCheckBoxButton.VisibleChanged += m_ButtonVisibleChanged;
            // 
            // m_activeStateCheckBox
            // 
            m_activeStateCheckBox.AutoSize = true;
            m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
            m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
            m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
            m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
            m_activeStateCheckBox.TabIndex = 0;
            m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            m_propertyLabel.AutoSize = true;
            m_layoutPanel.SetColumnSpan(m_propertyLabel, 2);
            m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            m_propertyLabel.Name = "m_propertyLabel";
            m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            m_propertyLabel.TabIndex = 1;
            m_propertyLabel.Text = "Property Label";
            m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_textBox
            // 
            m_textBox.AcceptsReturn = true;
            m_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            m_textBox.Location = new System.Drawing.Point(103, 3);
            m_textBox.MaximumSize = new System.Drawing.Size(0, 21);
            m_textBox.MinimumSize = new System.Drawing.Size(4, 21);
            m_textBox.Name = "m_textBox";
            m_textBox.Size = new System.Drawing.Size(37, 21);
            m_textBox.TabIndex = 2;
            m_textBox.Text = "128";
            m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            m_textBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_textBox.TextSubmitted += m_textBox_TextSubmitted;
            // 
            // legendPanel
            // 
            m_layoutPanel.SetColumnSpan(legendPanel, 4);
            legendPanel.ContextMenuStrip = m_contextMenuStrip;
            legendPanel.Controls.Add(m_minimumLabel);
            legendPanel.Controls.Add(m_maximumLabel);
            legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            legendPanel.Location = new System.Drawing.Point(100, 60);
            legendPanel.Margin = new System.Windows.Forms.Padding(0);
            legendPanel.Name = "legendPanel";
            legendPanel.Size = new System.Drawing.Size(95, 14);
            legendPanel.TabIndex = 7;
            // 
            // m_contextMenuStrip
            // 
            m_contextMenuStrip.Name = "m_contextMenuStrip";
            m_contextMenuStrip.OwnerItem = m_rangeButton;
            m_contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            m_contextMenuStrip.Opening += m_contextMenuStrip_Opening;
            // 
            // m_minimumLabel
            // 
            m_minimumLabel.AutoSize = true;
            m_minimumLabel.ContextMenuStrip = m_contextMenuStrip;
            m_minimumLabel.Dock = DockStyle.Left;
            m_minimumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            m_minimumLabel.Location = new System.Drawing.Point(0, 0);
            m_minimumLabel.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            m_minimumLabel.Name = "m_minimumLabel";
            m_minimumLabel.Size = new System.Drawing.Size(13, 13);
            m_minimumLabel.TabIndex = 0;
            m_minimumLabel.Text = "0";
            m_minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            m_minimumLabel.DoubleClick += m_minimumLabel_DoubleClick;
            // 
            // m_maximumLabel
            // 
            m_maximumLabel.AutoSize = true;
            m_maximumLabel.ContextMenuStrip = m_contextMenuStrip;
            m_maximumLabel.Dock = DockStyle.Right;
            m_maximumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            m_maximumLabel.Location = new System.Drawing.Point(68, 0);
            m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
            m_maximumLabel.Name = "m_maximumLabel";
            m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            m_maximumLabel.Size = new System.Drawing.Size(27, 13);
            m_maximumLabel.TabIndex = 1;
            m_maximumLabel.Text = "255";
            m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            m_maximumLabel.DoubleClick += m_maximumLabel_DoubleClick;
            // 
            // m_slider
            // 
            m_slider.AutoSize = true;
            m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_slider.ColorScaleProvider = null;
            m_layoutPanel.SetColumnSpan(m_slider, 5);
            m_slider.ContextMenuStrip = m_contextMenuStrip;
            m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            m_slider.Histogram = new ulong[] {
        ((ulong)(1UL)),
        ((ulong)(2UL)),
        ((ulong)(4UL)),
        ((ulong)(7UL)),
        ((ulong)(10UL)),
        ((ulong)(7UL)),
        ((ulong)(4UL)),
        ((ulong)(2UL)),
        ((ulong)(1UL))};
            m_slider.IsEditEnabled = false;
            m_slider.LeftValue = 0;
            m_slider.Location = new System.Drawing.Point(95, 27);
            m_slider.Margin = new System.Windows.Forms.Padding(0);
            m_slider.Maximum = 255;
            m_slider.MaximumValue = 0D;
            m_slider.MinimumSize = new System.Drawing.Size(0, 50);
            m_slider.MinimumValue = 0D;
            m_slider.Name = "m_slider";
            m_slider.RangeColor = System.Drawing.SystemColors.ControlLight;
            m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.Invisible;
            m_slider.RangeVisualizationInTrack = BrowserControls.SliderControl.RangeVisualizationType.None;
            m_slider.RightValue = 255;
            m_slider.Size = new System.Drawing.Size(100, 50);
            m_slider.TabIndex = 6;
            m_slider.TickFrequency = 26;
            m_slider.TickLargeFrequency = 26;
            m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
            m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
            m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
            m_slider.Value = 128;
            m_slider.ValueLockedInRange = false;
            m_slider.ValueToLabelConversion = null;
            m_slider.ValueChanged += m_slider_ValueChanged;
            m_slider.ValueChanging += m_slider_ValueChanging;
            // 
            // m_rangeToolStrip
            // 
            m_rangeToolStrip.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            m_rangeToolStrip.BackColor = System.Drawing.SystemColors.Control;
            m_rangeToolStrip.Dock = DockStyle.None;
            m_rangeToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            m_rangeToolStrip.Items.AddRange(new ToolStripItem[] { m_rangeButton });
            m_rangeToolStrip.Location = new System.Drawing.Point(25, 42);
            m_rangeToolStrip.Margin = new System.Windows.Forms.Padding(6, 8, 0, 0);
            m_rangeToolStrip.Name = "m_rangeToolStrip";
            m_rangeToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            m_layoutPanel.SetRowSpan(m_rangeToolStrip, 2);
            m_rangeToolStrip.Size = new System.Drawing.Size(70, 25);
            m_rangeToolStrip.TabIndex = 5;
            m_rangeToolStrip.Text = "browserToolStrip1";
            // 
            // m_rangeButton
            // 
            m_rangeButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            m_rangeButton.DropDown = m_contextMenuStrip;
            m_rangeButton.Image = calnera.analysis.ui.Properties.Resources.CTFRangeButton;
            m_rangeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            m_rangeButton.Name = "m_rangeButton";
            m_rangeButton.Size = new System.Drawing.Size(29, 22);
            m_rangeButton.Text = "Range";
            m_rangeButton.ToolTipText = "Select the visible range for the slider.";
            // 
            // IntensityPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(m_layoutPanel);
            this.Name = "IntensityPropertyView";
            this.Size = new System.Drawing.Size(195, 74);
            m_layoutPanel.ResumeLayout(false);
            m_layoutPanel.PerformLayout();
            legendPanel.ResumeLayout(false);
            legendPanel.PerformLayout();
            m_rangeToolStrip.ResumeLayout(false);
            m_rangeToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
