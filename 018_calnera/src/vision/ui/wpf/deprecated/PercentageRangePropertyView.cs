/*
 * Edits a two-value percentage range of a PercentageRangePropertyModel through a two-handle slider
 * and a pair of text boxes, all kept in step with the model. Slider handles are written to the
 * model as fractions of the slider Maximum (PercentageLowerValue/PercentageUpperValue). The text
 * boxes are parsed into LowerValue/UpperValue. Model changes come back through
 * HandlePropertyChanged and redraw every control via UpdateValue. The m_updatingUI flag mutes
 * control events raised while the view itself is writing to its controls, so a refresh does not
 * feed back into the model.
 */
namespace calnera.vision.ui.wpf.deprecated
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Property view for a percentage range.
    /// </summary>
    public class PercentageRangePropertyView : PropertyView
    {
        /// <summary>
        /// Gets the property
        /// </summary>
        private calnera.analysis.ui.wpf.PercentageRangePropertyModel PercentageProperty { get { return Property as calnera.analysis.ui.wpf.PercentageRangePropertyModel; } }

        /// <summary>
        /// Gets the minimum label width
        /// </summary>
        public override int MinimumLabelWidth
        {
            // Feeds the shared label-width calculation for the property rows.
            get
            {
                //Do not include the property label into the size calculation when the property label is
                //not visible.
                if (!m_propertyLabel.Visible)
                {
                    // A hidden name label (set by UpdateName when the name is empty) must not
                    // force the label column wider, so it contributes zero width.
                    return 0;
                }

                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        /// <summary>
        /// Gets or sets the label width
        /// </summary>
        public override int LabelWidth
        {
            get
            {
                // Reads back the width stored by the setter, passed through
                // IncreaseMinimumLabelWidth, so getter and setter go through the matching pair of
                // base helpers.
                return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            }

            set
            {
                // A MinimumSize height of 0 puts no lower bound on the height, so only the width
                // is constrained.
                m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }

        /// <summary>
        /// Gets the active status check box
        /// </summary>
        protected override CheckBox ActiveStatusCheckBox { get { return m_activeStateCheckBox; } }

        /// <summary>
        /// Gets the tool checkbox
        /// </summary>
        protected override CheckBox ToolCheckBox { get { return m_toolCheckBoxButton; } }

        /// <summary>
        /// Initializes a new instance of the PercentageRangePropertyView class
        /// </summary>
        /// <param name="property">Property</param>
        public PercentageRangePropertyView(calnera.analysis.ui.wpf.PercentageRangePropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the positions of the range have changed.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Range event</param>
        void m_slider_RangeChanged(object sender, BrowserControls.RangeEventArgs e)
        {
            // Set while the view moves the slider itself, as in UpdateSliderValue; without this
            // check a refresh would write the rounded slider positions back into the model.
            if (m_updatingUI)
            {
                return;
            }

            //Update the property with new values.
            m_updatingProperty = true;

            // Converts handle positions to fractions of the track, e.g. with the designer Maximum
            // of 10000 a LeftValue of 3000 gives 0.3.
            PercentageProperty.PercentageLowerValue = (double)m_slider.LeftValue / (double)m_slider.Maximum;
            PercentageProperty.PercentageUpperValue = (double)m_slider.RightValue / (double)m_slider.Maximum;

            m_updatingProperty = false;

            // The text boxes are refreshed from the model, and the slider is snapped back to its
            // rounded model position, while events are muted.
            m_updatingUI = true;
            UpdateValue();
            m_updatingUI = false;
        }

        /// <summary>
        /// Called when the positions of the range are changing.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Range event</param>
        void m_slider_RangeChanging(object sender, BrowserControls.RangeEventArgs e)
        {
            // Only previews the drag in the text boxes; the model is written once in
            // m_slider_RangeChanged when the drag ends.
            if (m_updatingUI)
            {
                return;
            }

            m_updatingUI = true;

            //Get the new values.
            double lowerValue = (double)m_slider.LeftValue / (double)m_slider.Maximum * 100;
            // Same fraction as in RangeChanged scaled by 100, e.g. RightValue 6000 of 10000 shows
            // "60 %"; the format keeps at most two decimals, so 3333 shows "33.33".
            double upperValue = (double)m_slider.RightValue / (double)m_slider.Maximum * 100;

            //Update the still displayed text boxes
            m_minimumTextBox.Text = string.Format("{0:0.##}", lowerValue);
            // Only the upper box carries the " %" suffix; the lower box stays a bare number,
            // matching UpdateMinimumTextBox and UpdateMaximumTextBox.
            m_maximumTextBox.Text = string.Format("{0:0.##} %", upperValue);

            m_updatingUI = false;
        }

        /// <summary>
        /// Called when the minimum text box was entered with a new value.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void m_minimumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            // Ignores text written programmatically by UpdateValue or RangeChanging.
            if (m_updatingUI)
            {
                return;
            }

            //Update the property.
            bool validValue = false;
            // The finally clears m_updatingProperty even if the model setter throws; the exception
            // still propagates and the UI refresh below is skipped.
            try
            {
                m_updatingProperty = true;

                double value;
                // A stray "%" is stripped before parsing; text that fails to parse leaves the
                // model and all controls untouched.
                if (calnera.analysis.ui.wpf.DoublePropertyModelBase.TryParse(m_minimumTextBox.Text.Replace("%", ""), out value))
                {
                    PercentageProperty.LowerValue = value;
                    validValue = true;
                }
            }
            finally
            {
                m_updatingProperty = false;
            }

            //Update the UI with the new value.
            if (validValue)
            {
                // The lower box is not rewritten here, so it keeps the text exactly as the user
                // typed it.
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateMaximumTextBox();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Called when the maximum text box was entered with a new value.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void m_maximumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            //Update the property.
            bool validValue = false;
            try
            {
                m_updatingProperty = true;

                double value;
                // Removes the " %" suffix that UpdateMaximumTextBox appends, e.g. "75 %" becomes
                // "75 " before parsing.
                if (calnera.analysis.ui.wpf.DoublePropertyModelBase.TryParse(m_maximumTextBox.Text.Replace("%", ""), out value))
                {
                    PercentageProperty.UpperValue = value;
                    validValue = true;
                }
            }
            finally
            {
                m_updatingProperty = false;
            }

            //Update the UI with the new value.
            if (validValue)
            {
                // Mirrors the minimum handler: the slider, the other box and the tooltips are
                // refreshed, while this box keeps the typed text.
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateMinimumTextBox();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Called when the maximum text box gets focus.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void m_maximumTextBox_Enter(object sender, EventArgs e)
        {
            //Display only the numeric value for editing this value.
            m_maximumTextBox.Text = m_maximumTextBox.Text.Replace("%", "").Trim();
        }

        /// <summary>
        /// Called when the maximum text box loses focus.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void m_maximumTextBox_Leave(object sender, EventArgs e)
        {
            //Validate the input,
            m_maximumTextBox_TextSubmitted(sender, e);

            //Display the value with '%'.
            UpdateValue();
        }

        /// <summary>
        /// Called when the visibility of an optional button changed.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            // Shared by the tool check box (column 6) and the lock button (column 7); the column
            // is looked up from the sender rather than hard-coded.
            Control control = sender as Control;

            int columnIndex = m_layoutPanel.GetColumn(sender as Control);
            if (control.Visible)
            {
                //Size the column automatically to fit contents.
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.AutoSize;
            }
            else
            {
                //Reduce the width of the column to zero.
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.Absolute;
                // A hidden control still owns its column, so the column is forced to zero width to
                // stop it from leaving an empty gap.
                m_layoutPanel.ColumnStyles[columnIndex].Width = 0;
            }
        }

        #region overrides

        /// <summary>
        /// Performs initialization of the controls
        /// </summary>
        protected override void PerformInitialization()
        {
            //This method needs to be called in the beginning
            base.PerformInitialization();

            //Update name
            UpdateName();

            //Update value
            UpdateValue();

            //Update tooltip
            UpdateTooltip();

            //Update enabled state of UI properties.
            m_slider.Enabled = ContentEnabled;
            // Editing controls follow ContentEnabled; the check boxes and the name label are left
            // to the base class.
            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// Handles the propertyChanged event of the property
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            // The base class handles its part of the change first, then this view redraws only the
            // parts tied to the changed property.
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;
                // Both bounds redraw both boxes and the slider, since the slider reflects the pair
                // together.
                case "LowerValue":
                case "UpperValue":
                    UpdateValue();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }

            // Reapplied for every property name, including names the switch does not match.
            m_slider.Enabled = ContentEnabled;
            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
        }

        /// <summary>
        /// Updates the name of the view
        /// </summary>
        private void UpdateName()
        {
            // An empty or null name hides the label, which also makes MinimumLabelWidth report
            // zero.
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


        /// <summary>
        /// Updates the property value
        /// </summary>
        private void UpdateValue()
        {
            //Update the value of the text boxes.
            UpdateMinimumTextBox();
            // The boxes are filled before the slider is moved; callers that must not write back
            // set m_updatingUI first, as RangeChanged and the submit handlers do.
            UpdateMaximumTextBox();

            //Update the position of the slider.
            UpdateSliderValue();
        }

        /// <summary>
        /// Updates the minimum text box with the current minimum value.
        /// </summary>
        private void UpdateMinimumTextBox()
        {
            //Update the value text box
            m_minimumTextBox.Text = string.Format("{0:0.##}", PercentageProperty.LowerValue);
        }

        /// <summary>
        /// Updates the maximum text box with the current maximum value.
        /// </summary>
        private void UpdateMaximumTextBox()
        {
            //Update the value text box
            m_maximumTextBox.Text = string.Format("{0:0.##} %", PercentageProperty.UpperValue);
        }

        /// <summary>
        /// Updates the handles of the slider.
        /// </summary>
        private void UpdateSliderValue()
        {
            //Update the range of the slider.
            m_slider.LeftValue = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, (int)Math.Round(PercentageProperty.PercentageLowerValue * m_slider.Maximum)));
            // Maps the stored fraction back to a handle position, rounds it and clamps it into the
            // slider range, e.g. 0.12345 × 10000 = 1234.5 rounds to 1234 (Math.Round uses
            // round-half-to-even), and 1.2 gives 12000, clamped to 10000.
            m_slider.RightValue = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, (int)Math.Round(PercentageProperty.PercentageUpperValue * m_slider.Maximum)));
        }

        /// <summary>
        /// Updates the the tooltip of the view and the sub views
        /// </summary>
        private void UpdateTooltip()
        {
            // The same description text is used on every sub-control, so hovering anywhere in the
            // row shows it.
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_slider, Property.Description);
            SetToolTip(m_minimumTextBox, Property.Description);
            SetToolTip(m_maximumTextBox, Property.Description);

        }

        /// <summary>
        /// Handles the ErrorsChanged event of the property
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event arguments</param>
        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            //Let the base class do first something with this event.
            base.HandleErrorsChangedCore(sender, e);

            // Both boxes turn the error colour together, because an error on the property cannot
            // be attributed to one bound here.
            if (Property.HasErrors)
            {
                m_minimumTextBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
                m_maximumTextBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
            }
            else
            {
                // ResetBackColor returns to the ambient default rather than to a stored colour.
                m_minimumTextBox.ResetBackColor();
                m_maximumTextBox.ResetBackColor();
            }
        }

        /// <summary>
        /// Releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the child controls go through
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Designer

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
            this.m_minimumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_dividerLabel = new System.Windows.Forms.Label();
            this.m_maximumTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_slider = new BrowserControls.SliderControl();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.m_minimumLabel = new System.Windows.Forms.Label();
            this.m_maximumLabel = new System.Windows.Forms.Label();
            this.m_layoutPanel.SuspendLayout();
            this.legendPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 9;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 3F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_minimumTextBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_dividerLabel, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_maximumTextBox, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 6, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 7, 0);
            this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 3;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.m_layoutPanel.Size = new System.Drawing.Size(262, 56);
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
            // m_minimumTextBox
            // 
            this.m_minimumTextBox.AcceptsReturn = true;
            this.m_minimumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_minimumTextBox.Location = new System.Drawing.Point(103, 3);
            this.m_minimumTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.m_minimumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_minimumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_minimumTextBox.Name = "m_minimumTextBox";
            this.m_minimumTextBox.Size = new System.Drawing.Size(46, 21);
            this.m_minimumTextBox.TabIndex = 2;
            this.m_minimumTextBox.Text = "50";
            this.m_minimumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_minimumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_minimumTextBox.TextSubmitted += new System.EventHandler(this.m_minimumTextBox_TextSubmitted);
            // 
            // m_dividerLabel
            // 
            this.m_dividerLabel.AutoSize = true;
            this.m_dividerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_dividerLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_dividerLabel.Location = new System.Drawing.Point(149, 0);
            this.m_dividerLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_dividerLabel.Name = "m_dividerLabel";
            this.m_dividerLabel.Size = new System.Drawing.Size(12, 27);
            this.m_dividerLabel.TabIndex = 3;
            this.m_dividerLabel.Text = "–";
            this.m_dividerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_maximumTextBox
            // 
            this.m_maximumTextBox.AcceptsReturn = true;
            this.m_maximumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_maximumTextBox.Location = new System.Drawing.Point(161, 3);
            this.m_maximumTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.m_maximumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_maximumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_maximumTextBox.Name = "m_maximumTextBox";
            this.m_maximumTextBox.Size = new System.Drawing.Size(46, 21);
            this.m_maximumTextBox.TabIndex = 4;
            this.m_maximumTextBox.Text = "75 %";
            this.m_maximumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_maximumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_maximumTextBox.TextSubmitted += new System.EventHandler(this.m_maximumTextBox_TextSubmitted);
            this.m_maximumTextBox.Enter += new System.EventHandler(this.m_maximumTextBox_Enter);
            this.m_maximumTextBox.Leave += new System.EventHandler(this.m_maximumTextBox_Leave);
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(210, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 5;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            this.m_toolCheckBoxButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(234, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 6;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
            this.m_lockButton.Visible = false;
            // 
            // m_slider
            // 
            this.m_slider.AutoSize = true;
            this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.SetColumnSpan(this.m_slider, 7);
            this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.m_slider.IsEditEnabled = false;
            this.m_slider.LeftValue = 3000;
            this.m_slider.Location = new System.Drawing.Point(97, 27);
            this.m_slider.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_slider.Maximum = 10000;
            this.m_slider.MaximumSize = new System.Drawing.Size(0, 17);
            this.m_slider.Name = "m_slider";
            this.m_slider.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.m_slider.RangeColor = System.Drawing.Color.DeepSkyBlue;
            this.m_slider.RangeGradientEnabled = false;
            this.m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.Arrows;
            this.m_slider.RightValue = 6000;
            this.m_slider.Size = new System.Drawing.Size(163, 15);
            this.m_slider.TabIndex = 7;
            this.m_slider.TickFrequency = TimeInMilliSecondsForToolTipUpdate;
            this.m_slider.TickLargeFrequency = 26;
            this.m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_slider.TrackGradientStartColor = System.Drawing.Color.White;
            this.m_slider.TrackGradientStopColor = System.Drawing.Color.White;
            this.m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.Type = BrowserControls.SliderControl.SliderType.Range;
            this.m_slider.Value = 3000;
            this.m_slider.ValueLockedInRange = false;
            this.m_slider.ValueToLabelConversion = null;
            this.m_slider.RangeChanged += new System.EventHandler<BrowserControls.RangeEventArgs>(this.m_slider_RangeChanged);
            this.m_slider.RangeChanging += new System.EventHandler<BrowserControls.RangeEventArgs>(this.m_slider_RangeChanging);
            // 
            // legendPanel
            // 
            this.m_layoutPanel.SetColumnSpan(this.legendPanel, 6);
            this.legendPanel.Controls.Add(this.m_minimumLabel);
            this.legendPanel.Controls.Add(this.m_maximumLabel);
            this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.legendPanel.Location = new System.Drawing.Point(100, 42);
            this.legendPanel.Margin = new System.Windows.Forms.Padding(0, 0, 1, 0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(161, 14);
            this.legendPanel.TabIndex = 8;
            // 
            // m_minimumLabel
            // 
            this.m_minimumLabel.AutoSize = true;
            this.m_minimumLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_minimumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_minimumLabel.Location = new System.Drawing.Point(0, 0);
            this.m_minimumLabel.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.m_minimumLabel.Name = "m_minimumLabel";
            this.m_minimumLabel.Size = new System.Drawing.Size(13, 13);
            this.m_minimumLabel.TabIndex = 0;
            this.m_minimumLabel.Text = "0";
            this.m_minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_maximumLabel
            // 
            this.m_maximumLabel.AutoSize = true;
            this.m_maximumLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_maximumLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_maximumLabel.Location = new System.Drawing.Point(134, 0);
            this.m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_maximumLabel.Name = "m_maximumLabel";
            this.m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_maximumLabel.Size = new System.Drawing.Size(27, 13);
            this.m_maximumLabel.TabIndex = 1;
            this.m_maximumLabel.Text = "100";
            this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PercentageRangePropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "PercentageRangePropertyView";
            this.Size = new System.Drawing.Size(262, 56);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.legendPanel.ResumeLayout(false);
            this.legendPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Row 0 holds check box, name label, both text boxes, divider and buttons; row 1 the
        /// slider from column 2; row 2 the 0–100 legend; columns 3 and 5 share the free width at 50
        /// % each.
        /// </summary>
        private TableLayoutPanel m_layoutPanel;
        private CheckBox m_activeStateCheckBox;
        private Label m_propertyLabel;
        private calnera.analysisui.settings.AutoSubmitTextBox m_minimumTextBox;
        /// <summary>
        /// Designer Maximum is 10000, so one handle step is 0.01 percent, matching the two decimals
        /// the text boxes show.
        /// </summary>
        private BrowserControls.SliderControl m_slider;
        private Label m_dividerLabel;
        private calnera.analysisui.settings.AutoSubmitTextBox m_maximumTextBox;
        private CheckBox m_toolCheckBoxButton;
        /// <summary>
        /// Starts hidden; its VisibleChanged handler is attached before Visible is set, so that
        /// assignment goes through m_ButtonVisibleChanged.
        /// </summary>
        private Button m_lockButton;
        private Panel legendPanel;
        private Label m_minimumLabel;
        private Label m_maximumLabel;
        /// <summary>
        /// Holds designer-created components and is disposed in Dispose.
        /// </summary>
        private IContainer components;

        #endregion Designer

        #endregion
    }
}
