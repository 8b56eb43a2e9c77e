/*
 * Edits an intensity value two ways, as text in an auto-submitting text box and as a position on a
 * color-scale slider, with labels for the visible bounds below the slider and a drop-down of range
 * commands. Dragging the slider updates only the text; releasing it writes the model's Value.
 * Submitting text writes the model's ValueAsString and then moves the slider. Changes reported by
 * the model come back through HandlePropertyChanged into the Update methods. The shared flags
 * m_updatingUI and m_updatingProperty stop these paths from feeding back into each other, and the
 * second entry of Property.Tools drives the calc button.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelectionRange = calnera.analysis.ui.wpf.SelectionRange;
using MessageBox = System.Windows.Forms.MessageBox;
using calnera.analysis.ui.Resources;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisui.Resources;
using calnera.analysisui.settings;
using BrowserControls;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// This is the view used for the Intensity Property.
    /// </summary>
    public class IntensityPropertyWithExButtonView : PropertyView
    {
        /// <summary>
        /// Keys passed through EnterValueControl and back into AssignRange, which uses
        /// MINIMUMTARGET and MAXIMUMTARGET to tell which visible bound the user edited.
        /// </summary>
        protected const string PIXELTYPETARGET = "pixeltype";
        protected const string MINIMUMTARGET = "minimum";
        protected const string MAXIMUMTARGET = "maximum";

        #region Event Args

        public class IntensityPropertyEventArgs : EventArgs
        {
            public IntensityPropertyModel Property;
        }

        #endregion Event Args

        #region Design

        private IContainer components;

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

        private Button m_calcButton;

        #endregion Design

        #region Properties

        /// <summary>
        /// Evaluates to null when Property is not an IntensityPropertyModel; the handlers below use
        /// it without a null check.
        /// </summary>
        private IntensityPropertyModel IntensityProperty => Property as IntensityPropertyModel;

        /// <summary>
        /// A hidden label (empty property name) reports width 0; otherwise the label's preferred
        /// width is adjusted by IncreaseMinimumLabelWidth.
        /// </summary>
        public override int MinimumLabelWidth
        {
            get
            {
                if (!this.m_propertyLabel.Visible)
                {
                    return 0;
                }

                return IncreaseMinimumLabelWidth(this.m_propertyLabel.PreferredWidth);
            }
        }

        /// <summary>
        /// The setter stores DecreaseMinimumLabelWidth(value) as the label's minimum width, and the
        /// getter reverses that with IncreaseMinimumLabelWidth; a minimum height of 0 leaves the
        /// height unconstrained.
        /// </summary>
        public override int LabelWidth
        {
            get => IncreaseMinimumLabelWidth(this.m_propertyLabel.MinimumSize.Width);
            set => this.m_propertyLabel.MinimumSize = new System.Drawing.Size(DecreaseMinimumLabelWidth(value), 0);
        }

        protected override CheckBox ActiveStatusCheckBox => this.m_activeStateCheckBox;

        protected override CheckBox ToolCheckBox => this.m_toolCheckBoxButton;

        #endregion Properties

        #region Constructors

        public IntensityPropertyWithExButtonView(IntensityPropertyModel property) : base(property)
        {
            InitializeComponent();

            // With no name the label is hidden and the tooltip setup is skipped by the early
            // return.
            if (string.IsNullOrEmpty(property.Name))
            {
                this.m_propertyLabel.Visible = false;
                return;
            }

            this.m_propertyLabel.Text = PrepareTextForLabel(property.Name);
            SetToolTip(this.m_propertyLabel, property.Description);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Detaches the handler that UpdateSecondTool attached to the second tool before the base
        /// teardown runs.
        /// </summary>
        public override void DisposePropertyView()
        {
            if (Property.Tools != null && Property.Tools.Length >= 2)
            {
                if (Property.Tools[1] != null)
                {
                    Property.Tools[1].PropertyChanged -= HandleSecondToolStatusChanged;
                }
            }

            base.DisposePropertyView();
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            this.m_rangeToolStrip.BackColor = this.BackColor;
        }

        #region Event Handling

        /// <summary>
        /// Fires while the slider is being dragged: only the text box follows, and the model is not
        /// written until ValueChanged.
        /// </summary>
        private void m_slider_ValueChanging(object sender, System.EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            m_updatingUI = true;
            var intensity = ConvertFromSliderValue(this.m_slider.Value);
            this.m_textBox.Text = IntensityProperty.ToString(intensity);
            m_updatingUI = false;
        }

        /// <summary>
        /// Skipped when the slider moved because of UpdateSliderValue. Otherwise the model is
        /// written under m_updatingProperty, and the text is then refilled from the model's own
        /// ValueAsString so it shows the model's formatting.
        /// </summary>
        private void m_slider_ValueChanged(object sender, System.EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            m_updatingProperty = true;
            IntensityProperty.Value = ConvertFromSliderValue(this.m_slider.Value);
            m_updatingProperty = false;
            m_updatingUI = true;
            UpdateText();
            m_updatingUI = false;
        }

        private void m_textBox_TextSubmitted(object sender, System.EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            // If the ValueAsString setter throws, success stays false, the finally still clears
            // m_updatingProperty, the exception propagates, and the slider and tooltip are left
            // unchanged.
            bool success = false;
            try
            {
                m_updatingProperty = true;
                IntensityProperty.ValueAsString = this.m_textBox.Text;
                success = true;
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (success)
            {
                this.m_updatingUI = true;
                UpdateSliderValue();
                UpdateTooltip();
                this.m_updatingUI = false;
            }
        }

        /// <summary>
        /// Linear map from the visible range to slider steps, with missing bounds taken as 0 and 1.
        /// Example: visible range 0..100 and slider 0..100000, so value 10 gives 0.1 of the span
        /// and returns 10000. The result is rounded but not clamped; UpdateSliderValue does the
        /// clamping.
        /// </summary>
        protected double ConvertToSliderValue(double value)
        {
            var minimum = IntensityProperty.VisibleMinimum ?? default(double);
            var maximum = IntensityProperty.VisibleMaximum ?? 1;

            // Convert value to [0, 1]
            var vRange = (value - minimum) / (maximum - minimum);

            // Convert [0, 1] to [slider.Min, slider.Max]
            return System.Math.Round(m_slider.Minimum + vRange * (m_slider.Maximum - m_slider.Minimum));
        }

        /// <summary>
        /// Inverse of ConvertToSliderValue without rounding. Example: slider position 50000 of
        /// 0..100000 with visible range 0..100 gives 0.5, which returns 50.0.
        /// </summary>
        protected double ConvertFromSliderValue(int sliderValue)
        {
            var minimum = IntensityProperty.VisibleMinimum ?? default(double);
            var maximum = IntensityProperty.VisibleMaximum ?? 1;

            // Calculate percentage in slider
            var sRange = (double)(sliderValue - m_slider.Minimum) / (m_slider.Maximum - m_slider.Minimum);

            // Calculate the percentage corresponding to the value in the slider range
            return minimum + sRange * (maximum - minimum);
        }

        /// <summary>
        /// Rebuilds the menu each time it opens: the old items are disposed and removed, then one
        /// item is added per CTF range command, enabled by that command's CanExecute at open time.
        /// Each lambda captures its own loop variable, so every item runs its own command.
        /// PerformInitialization also calls this with null arguments to fill the menu up front.
        /// </summary>
        private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            foreach (var item in this.m_contextMenuStrip.Items.Cast<ToolStripItem>().ToArray())
            {
                item.Dispose();
            }

            this.m_contextMenuStrip.Items.Clear();
            this.m_contextMenuStrip.ShowCheckMargin = false;
            this.m_contextMenuStrip.ShowImageMargin = false;

            // Add all supported CTF_Ranges of PixelType
            if (IntensityProperty.CTFRangeCommands != null)
            {
                foreach (var command in IntensityProperty.CTFRangeCommands)
                {
                    this.m_contextMenuStrip.Items.Add(command.Name, null, (s, a) => command.Execute(null)).Enabled = command.CanExecute(null);
                }
            }

        }

        /// <summary>
        /// Opens the value popup over the label, prefilled with the current visible minimum; the
        /// result is routed to AssignRange with MINIMUMTARGET.
        /// </summary>
        private void m_minimumLabel_DoubleClick(object sender, System.EventArgs args)
        {
            ShowEditPopup(MINIMUMTARGET, IntensityProperty.ToString(IntensityProperty.VisibleMinimum ?? default(double)), this.m_minimumLabel.Bounds);
        }

        private void m_maximumLabel_DoubleClick(object sender, System.EventArgs args)
        {
            ShowEditPopup(MAXIMUMTARGET, IntensityProperty.ToString(IntensityProperty.VisibleMaximum ?? 1), this.m_maximumLabel.Bounds);
        }

        private void ShowEditPopup(string target, string text, System.Drawing.Rectangle showArea)
        {
            EnterValueControl.ShowAsPopup(target, text, this, showArea, AssignRange);
        }

        /// <summary>
        /// Validates an edited bound against the absolute limits and the opposite visible bound,
        /// then passes both bounds to UpdateCTFRange. Example: Minimum 0 with visible range
        /// 10..200: a new minimum of -5 or 250 is rejected, while 50 becomes the range 50..200. A
        /// target other than the two keys does nothing.
        /// </summary>
        protected virtual void AssignRange(string target, string text)
        {
            if (!DoublePropertyModelBase.TryParse(text, out var val))
            {
                MessageBox.Show("The value you entered is not a valid number.", "Error");
                return;
            }

            var min = IntensityProperty.VisibleMinimum ?? default(double);
            var max = IntensityProperty.VisibleMaximum ?? 1;

            if (target == MINIMUMTARGET)
            {
                if (val < IntensityProperty.Minimum)
                {
                    MessageBox.Show($"The entered value must be larger than or equals to {IntensityProperty.Minimum}.", "Invalid Input");
                    return;
                }
                if (val >= max)
                {
                    MessageBox.Show($"The entered value must be smaller than {max}.", "Invalid Input");
                    return;
                }

                IntensityProperty.UpdateCTFRange(IntensityProperty, val, max);
            }
            else if (target == MAXIMUMTARGET)
            {
                if (val > IntensityProperty.Maximum)
                {
                    MessageBox.Show($"The entered value must be smaller than or equals to {IntensityProperty.Maximum}.", "Invalid Input");
                    return;
                }
                if (val <= min)
                {
                    MessageBox.Show($"The entered value must be larger than {min}.", "Invalid Input");
                    return;
                }

                IntensityProperty.UpdateCTFRange(IntensityProperty, min, val);
            }

        }

        /// <summary>
        /// Shared by the lock and tool buttons. A visible button's column auto-sizes, while a
        /// hidden button's column collapses to an absolute width of 0, so no empty gap remains in
        /// the row.
        /// </summary>
        private void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            var btn = sender as Control;
            var col = this.m_layoutPanel.GetColumn(sender as Control);

            if (btn.Visible)
            {
                this.m_layoutPanel.ColumnStyles[col].SizeType = SizeType.AutoSize;
            }
            else
            {
                this.m_layoutPanel.ColumnStyles[col].SizeType = SizeType.Absolute;
                this.m_layoutPanel.ColumnStyles[col].Width = 0;
            }
        }

        #endregion Event Handling

        #region UI Update

        /// <summary>
        /// UpdateSliderRange must run before UpdateSliderValue, because the value mapping reads the
        /// slider's Minimum and Maximum, which UpdateSliderRange sets. UpdateSecondTool decides
        /// whether the calc button is shown.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateName();
            UpdateText();
            UpdateSliderRange();
            UpdateSliderValue();
            UpdateTooltip();
            UpdateSecondTool();

            this.m_textBox.Enabled = ContentEnabled;
            this.m_slider.Enabled = ContentEnabled;
            m_contextMenuStrip_Opening(null, null);
        }

        /// <summary>
        /// Any property that changes the visible range, scale or histogram rebuilds the slider
        /// range and then repositions the value, since the mapping depends on them. Enabled states
        /// are resynced after every notification, whatever its name.
        /// </summary>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case nameof(IntensityPropertyModel.Name):
                    UpdateName();
                    break;
                case nameof(IntensityPropertyModel.SelectionRange):
                case nameof(IntensityPropertyModel.VisibleMinimum):
                case nameof(IntensityPropertyModel.VisibleMaximum):
                case nameof(IntensityPropertyModel.Gradient):
                case nameof(IntensityPropertyModel.Histogram):
                case nameof(IntensityPropertyModel.UseG3Formatting):
                    UpdateSliderRange();
                    UpdateSliderValue();
                    break;
                case nameof(IntensityPropertyModel.ValueAsString):
                    UpdateText();
                    break;
                case nameof(IntensityPropertyModel.Value):
                    UpdateSliderValue();
                    break;
                case nameof(IntensityPropertyModel.Description):
                    UpdateTooltip();
                    break;
            }

            this.m_textBox.Enabled = ContentEnabled;
            this.m_slider.Enabled = ContentEnabled;

            // Skip(1).FirstOrDefault yields the second tool, or null when there are fewer than two
            // tools or Tools is null.
            var tool = Property?.Tools?.Skip(1)?.FirstOrDefault();

            if (tool != null && this.m_calcButton != null)
            {
                this.m_calcButton.Enabled = ContentEnabled && tool.IsEnabled;
            }
        }

        private void UpdateName()
        {
            if (string.IsNullOrEmpty(Property.Name))
            {
                this.m_propertyLabel.Visible = false;
            }
            else
            {
                this.m_propertyLabel.Visible = true;
                this.m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        private void UpdateText()
        {
            this.m_textBox.Text = Property.ValueAsString;
        }

        private void UpdateSliderValue()
        {
            // Clamps the rounded position into the slider's bounds before truncating to int.
            // Example: value 300 with visible range and slider both 0..255 maps to 300, which is
            // clamped to 255.
            this.m_slider.Value = (int)System.Math.Max(this.m_slider.Minimum, System.Math.Min(this.m_slider.Maximum, ConvertToSliderValue(IntensityProperty.Value)));
        }

        private void UpdateSliderRange()
        {
            var selectionRange = IntensityProperty.SelectionRange;
            switch (selectionRange)
            {
                case SelectionRange.Above:
                    this.m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.AboveValue;
                    break;
                case SelectionRange.Below:
                    this.m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.BelowValue;
                    break;
                default:
                    this.m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.None;
                    break;
            }

            this.m_minimumLabel.Text = IntensityProperty.ToString(IntensityProperty.VisibleMinimum ?? default(double));
            this.m_maximumLabel.Text = IntensityProperty.ToString(IntensityProperty.VisibleMaximum ?? 1);

            // G3 formatting uses a fixed 100000 steps. Otherwise there is one step per unit of
            // visible span, capped at 100000; for example, a visible range of 0..255 gives Maximum
            // 255.
            if (IntensityProperty.UseG3Formatting)
            {
                this.m_slider.Minimum = 0;
                this.m_slider.Maximum = 100000;
            }
            else
            {
                this.m_slider.Minimum = 0;
                this.m_slider.Maximum = (int)System.Math.Min(100000, (IntensityProperty.VisibleMaximum ?? 1) - (IntensityProperty.VisibleMinimum ?? default(double)));
            }

            // Ticks are set at one tenth of the span using integer division: 255 gives 25, and
            // 100000 gives 10000.
            this.m_slider.TickFrequency = this.m_slider.TickLargeFrequency = (this.m_slider.Maximum - this.m_slider.Minimum) / 10;

            // Besides the step range, the slider receives the gradient, histogram and real-valued
            // visible bounds it draws with.
            this.m_slider.ColorScaleProvider = IntensityProperty.Gradient;
            this.m_slider.MinimumValue = IntensityProperty.VisibleMinimum ?? default(double);
            this.m_slider.MaximumValue = IntensityProperty.VisibleMaximum ?? 1;
            this.m_slider.Histogram = IntensityProperty.Histogram;
        }

        private void UpdateTooltip()
        {
            SetToolTip(this.m_propertyLabel, Property.Description);
            SetToolTip(this.m_textBox, Property.Description);
            SetToolTip(this.m_slider, Property.Description);
        }

        /// <summary>
        /// The text box turns the error color while the property reports errors and returns to its
        /// default color once they clear.
        /// </summary>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            if (Property.HasErrors)
            {
                this.m_textBox.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                this.m_textBox.ResetBackColor();
            }
        }

        /// <summary>
        /// Only the tool at index 1 drives the calc button, which is hidden when that tool is
        /// absent. The handler is removed before it is added, so repeated initialization never
        /// subscribes it twice.
        /// </summary>
        private void UpdateSecondTool()
        {
            if (Property.Tools == null || Property.Tools.Length < 2 || Property.Tools[1] == null)
            {
                this.m_calcButton.Visible = false;
                return;
            }

            var tool = Property.Tools[1];
            tool.PropertyChanged -= HandleSecondToolStatusChanged;
            tool.PropertyChanged += HandleSecondToolStatusChanged;

            // Splits the image path on ';', '/' and '.' and drops empty parts. The first part
            // selects the resource set and the second-to-last part names the bitmap; for example,
            // "AnalysisUICS;/Icons/calc.png" gives "AnalysisUICS" and "calc". Any other first part
            // keeps the designer's default image.
            var imageName = tool.Image.Split(new[] { ";", "/", "." }, StringSplitOptions.None).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();

            switch (imageName[0])
            {
                case "AnalysisGenericUI":
                    this.m_calcButton.Image = (System.Drawing.Bitmap)PropertyUIResources.ResourceManager.GetObject(imageName[imageName.Length - 2]);
                    break;
                case "AnalysisUICS":
                    this.m_calcButton.Image = (System.Drawing.Bitmap)OperationPartResources.ResourceManager.GetObject(imageName[imageName.Length - 2]);
                    break;
            }

            this.m_calcButton.Visible = true;
            SetToolTip(this.m_calcButton, tool.Description);
        }

        /// <summary>
        /// Reacts to any property change on the second tool by re-reading its enabled state and
        /// description.
        /// </summary>
        protected virtual void HandleSecondToolStatusChanged(object sender, System.EventArgs args)
        {
            if (this.m_calcButton == null)
            {
                return;
            }

            if (Property.Tools == null || Property.Tools.Length < 2 || Property.Tools[1] == null)
            {
                return;
            }

            var tool = Property.Tools[1];

            if (tool != null)
            {
                // The calc button's enabled state is mirrored from the second tool, which the
                // calc button shows.
                this.m_calcButton.Enabled = ContentEnabled && tool.IsEnabled;
            }

            SetToolTip(this.m_calcButton, tool.Description);
        }

        /// <summary>
        /// Clicking the button only marks the second tool active; what activation does is up to the
        /// tool.
        /// </summary>
        private void m_calcButton_Click(object sender, System.EventArgs e)
        {
            if (Property.Tools == null || Property.Tools.Length < 2 || Property.Tools[1] == null)
            {
                return;
            }

            Property.Tools[1].IsActive = true;
        }

        #endregion UI Update

        #endregion Methods

        #region Dispose

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the context menu strip, which was created with this container, so
            // disposing the container releases it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_textBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_minimumLabel = new System.Windows.Forms.Label();
            this.m_maximumLabel = new System.Windows.Forms.Label();
            this.m_slider = new calnera.vision.ui.wpf.deprecated.ColorScaleSlider();
            this.m_rangeToolStrip = new BrowserControls.PlainColorToolStrip();
            this.m_calcButton = new System.Windows.Forms.Button();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_rangeButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_layoutPanel.SuspendLayout();
            this.legendPanel.SuspendLayout();
            this.m_rangeToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 8;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_calcButton, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 6, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_textBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            this.m_layoutPanel.Controls.Add(this.m_rangeToolStrip, 1, 1);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 3;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layoutPanel.Size = new System.Drawing.Size(195, 74);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_activeStateCheckBox
            // 
            this.m_activeStateCheckBox.AutoSize = true;
            this.m_activeStateCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_activeStateCheckBox.Location = new System.Drawing.Point(3, 5);
            this.m_activeStateCheckBox.Margin = new System.Windows.Forms.Padding(3, 5, 0, 3);
            this.m_activeStateCheckBox.MaximumSize = new System.Drawing.Size(16, 0);
            this.m_activeStateCheckBox.Name = "m_activeStateCheckBox";
            this.m_activeStateCheckBox.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.m_activeStateCheckBox.Size = new System.Drawing.Size(16, 19);
            this.m_activeStateCheckBox.TabIndex = 0;
            this.m_activeStateCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_layoutPanel.SetColumnSpan(this.m_propertyLabel, 2);
            this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Label";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_textBox
            // 
            this.m_textBox.AcceptsReturn = true;
            this.m_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_textBox.Location = new System.Drawing.Point(103, 3);
            this.m_textBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_textBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(13, 21);
            this.m_textBox.TabIndex = 2;
            this.m_textBox.Text = "128";
            this.m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_textBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_textBox.TextSubmitted += new System.EventHandler(this.m_textBox_TextSubmitted);
            // 
            // legendPanel
            // 
            this.m_layoutPanel.SetColumnSpan(this.legendPanel, 5);
            this.legendPanel.ContextMenuStrip = this.m_contextMenuStrip;
            this.legendPanel.Controls.Add(this.m_minimumLabel);
            this.legendPanel.Controls.Add(this.m_maximumLabel);
            this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.legendPanel.Location = new System.Drawing.Point(100, 60);
            this.legendPanel.Margin = new System.Windows.Forms.Padding(0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(95, 14);
            this.legendPanel.TabIndex = 7;
            // 
            // m_contextMenuStrip
            // 
            this.m_contextMenuStrip.Name = "m_contextMenuStrip";
            this.m_contextMenuStrip.OwnerItem = this.m_rangeButton;
            this.m_contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenuStrip_Opening);
            // 
            // m_minimumLabel
            // 
            this.m_minimumLabel.AutoSize = true;
            this.m_minimumLabel.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_minimumLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_minimumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_minimumLabel.Location = new System.Drawing.Point(0, 0);
            this.m_minimumLabel.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.m_minimumLabel.Name = "m_minimumLabel";
            this.m_minimumLabel.Size = new System.Drawing.Size(13, 13);
            this.m_minimumLabel.TabIndex = 0;
            this.m_minimumLabel.Text = "0";
            this.m_minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_minimumLabel.DoubleClick += new System.EventHandler(this.m_minimumLabel_DoubleClick);
            // 
            // m_maximumLabel
            // 
            this.m_maximumLabel.AutoSize = true;
            this.m_maximumLabel.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_maximumLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_maximumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_maximumLabel.Location = new System.Drawing.Point(68, 0);
            this.m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_maximumLabel.Name = "m_maximumLabel";
            this.m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_maximumLabel.Size = new System.Drawing.Size(27, 13);
            this.m_maximumLabel.TabIndex = 1;
            this.m_maximumLabel.Text = "255";
            this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_maximumLabel.DoubleClick += new System.EventHandler(this.m_maximumLabel_DoubleClick);
            // 
            // m_slider
            // 
            this.m_slider.AutoSize = true;
            this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_slider.ColorScaleProvider = null;
            this.m_layoutPanel.SetColumnSpan(this.m_slider, 6);
            this.m_slider.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.m_slider.Histogram = new ulong[]
    {
        ((ulong)(1ul)),
        ((ulong)(2ul)),
        ((ulong)(4ul)),
        ((ulong)(7ul)),
        ((ulong)(10ul)),
        ((ulong)(7ul)),
        ((ulong)(4ul)),
        ((ulong)(2ul)),
        ((ulong)(1ul))
    };
            this.m_slider.IsEditEnabled = false;
            this.m_slider.LeftValue = 0;
            this.m_slider.Location = new System.Drawing.Point(95, 27);
            this.m_slider.Margin = new System.Windows.Forms.Padding(0);
            this.m_slider.Maximum = 255;
            this.m_slider.MaximumValue = 0F;
            this.m_slider.MinimumSize = new System.Drawing.Size(0, 50);
            this.m_slider.MinimumValue = 0F;
            this.m_slider.Name = "m_slider";
            this.m_slider.RangeColor = System.Drawing.SystemColors.ControlLight;
            this.m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.FullTrack;
            this.m_slider.RangeVisualizationInTrack = BrowserControls.SliderControl.RangeVisualizationType.None;
            this.m_slider.RightValue = 255;
            this.m_slider.Size = new System.Drawing.Size(100, 50);
            this.m_slider.TabIndex = 6;
            this.m_slider.TickFrequency = 26;
            this.m_slider.TickLargeFrequency = 26;
            this.m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.Value = 128;
            this.m_slider.ValueLockedInRange = false;
            this.m_slider.ValueToLabelConversion = null;
            this.m_slider.ValueChanged += new System.EventHandler(this.m_slider_ValueChanged);
            this.m_slider.ValueChanging += new System.EventHandler(this.m_slider_ValueChanging);
            // 
            // m_rangeToolStrip
            // 
            this.m_rangeToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_rangeToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_rangeToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_rangeToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_rangeToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_rangeButton});
            this.m_rangeToolStrip.Location = new System.Drawing.Point(25, 42);
            this.m_rangeToolStrip.Margin = new System.Windows.Forms.Padding(6, 8, 0, 0);
            this.m_rangeToolStrip.Name = "m_rangeToolStrip";
            this.m_rangeToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_layoutPanel.SetRowSpan(this.m_rangeToolStrip, 2);
            this.m_rangeToolStrip.Size = new System.Drawing.Size(70, 25);
            this.m_rangeToolStrip.TabIndex = 5;
            this.m_rangeToolStrip.Text = "browserToolStrip1";
            // 
            // m_calcButton
            // 
            this.m_calcButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_calcButton.Image = global::calnera.analysis.ui.Properties.Resources.auto_calc;
            this.m_calcButton.Location = new System.Drawing.Point(143, 2);
            this.m_calcButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_calcButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_calcButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_calcButton.Name = "m_calcButton";
            this.m_calcButton.Size = new System.Drawing.Size(22, 23);
            this.m_calcButton.TabIndex = 8;
            this.m_calcButton.UseVisualStyleBackColor = true;
            this.m_calcButton.Click += new System.EventHandler(this.m_calcButton_Click);
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(167, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(119, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            this.m_toolCheckBoxButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            // 
            // m_rangeButton
            // 
            this.m_rangeButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_rangeButton.DropDown = this.m_contextMenuStrip;
            this.m_rangeButton.Image = global::calnera.analysis.ui.Properties.Resources.CTFRangeButton;
            this.m_rangeButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.m_rangeButton.Name = "m_rangeButton";
            this.m_rangeButton.Size = new System.Drawing.Size(29, 22);
            this.m_rangeButton.Text = "Range";
            this.m_rangeButton.ToolTipText = "Select the visible range for the slider.";
            // 
            // IntensityPropertyWithExButtonView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "IntensityPropertyWithExButtonView";
            this.Size = new System.Drawing.Size(195, 74);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.legendPanel.ResumeLayout(false);
            this.legendPanel.PerformLayout();
            this.m_rangeToolStrip.ResumeLayout(false);
            this.m_rangeToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Component Designer generated code
    }
}
