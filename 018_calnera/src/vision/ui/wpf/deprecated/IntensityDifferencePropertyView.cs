/*
 * A WinForms editor for one numeric intensity-difference setting, shown as a name label, a text
 * box and a color-scale slider, with a range drop-down and an editable maximum label. The slider
 * works in integer ticks, and ConvertToSliderValue and ConvertFromSliderValue map between those
 * ticks and the model's visible range. User edits from the slider or text box are written into the
 * model. Model change notifications come back through HandlePropertyChanged into the Update
 * methods. The inherited m_updatingUI and m_updatingProperty flags stop each direction from
 * echoing into the other.
 */
using calnera.browser.commands;
using calnera.analysis.ui.wpf;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.vision.ui.wpf.deprecated
{
    public class IntensityDifferencePropertyView : PropertyView
    {
        /// <summary>
        /// Target keys passed to the edit popup and handed back to AssignRange, which uses them to
        /// decide which bound the entered text sets.
        /// </summary>
        protected const string PIXELTYPETARGET = "pixeltype";
        protected const string MAXIMUMTARGET = "maximum";

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel m_layoutPanel;
        private System.Windows.Forms.Label m_propertyLabel;
        protected calnera.analysisui.settings.AutoSubmitTextBox m_textBox;
        protected ColorScaleSlider m_slider;
        private System.Windows.Forms.ContextMenuStrip m_contextMenuStrip;
        private System.Windows.Forms.CheckBox m_activeStateCheckBox;
        private System.Windows.Forms.CheckBox m_toolCheckBoxButton;
        private System.Windows.Forms.Button m_lockButton;
        private System.Windows.Forms.Panel legendPanel;
        private System.Windows.Forms.Label m_minimumLabel;
        private System.Windows.Forms.Label m_maximumLabel;
        private BrowserControls.PlainColorToolStrip m_rangeToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton m_rangeButton;

        /// <summary>
        /// Casts with as, so this yields null if Property holds a different model type.
        /// </summary>
        private IntensityDifferencePropertyModel IntensityDifferenceProperty => (this.Property as IntensityDifferencePropertyModel);

        public override int MinimumLabelWidth
        {
            get
            {
                // A hidden label reports zero width, so it reserves no label column space.
                if (!m_propertyLabel.Visible)
                {
                    return 0;
                }

                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        public override int LabelWidth
        {
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            // A minimum height of 0 leaves the label's height unconstrained; only the width is
            // fixed.
            set { m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0); }
        }

        protected override CheckBox ActiveStatusCheckBox => m_activeStateCheckBox;
        protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

        public IntensityDifferencePropertyView(IntensityDifferencePropertyModel property)
            : base(property)
        {
            // Must run first, because every control field used below is created inside
            // InitializeComponent.
            this.InitializeComponent();

            if (string.IsNullOrEmpty(property.Name))
            {
                m_propertyLabel.Visible = false;
            }
            else
            {
                m_propertyLabel.Text = PrepareTextForLabel(property.Name);
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // The tool strip was given its own BackColor in InitializeComponent, so it no longer
            // inherits the parent's color and must be synced by hand.
            this.m_rangeToolStrip.BackColor = this.BackColor;
        }

        /// <summary>
        /// Fires repeatedly while the thumb is dragged and only previews the converted number in
        /// the text box. The model is not touched until ValueChanged.
        /// </summary>
        private void m_slider_ValueChanging(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            m_updatingUI = true;

            double convertedValue = this.ConvertFromSliderValue(this.m_slider.Value);
            this.m_textBox.Text = this.IntensityDifferenceProperty.ToString(convertedValue);

            m_updatingUI = false;
        }

        private void m_slider_ValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            // Marks the write as coming from this view, so the model's resulting change
            // notification can be told apart from an outside change.
            m_updatingProperty = true;
            this.IntensityDifferenceProperty.Value = this.ConvertFromSliderValue(this.m_slider.Value);
            m_updatingProperty = false;

            m_updatingUI = true;
            // Reloads the text from the model's ValueAsString, so the box shows the model's own
            // formatting rather than the preview written during the drag.
            this.UpdateText();
            m_updatingUI = false;
        }

        private void m_textBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
            {
                return;
            }

            // If the ValueAsString setter throws, finally still clears the flag and the exception
            // propagates. In that case success stays false and the slider and tooltip are left as
            // they were.
            bool success = false;
            try
            {
                m_updatingProperty = true;
                this.IntensityDifferenceProperty.ValueAsString = this.m_textBox.Text;
                success = true;
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (success)
            {
                m_updatingUI = true;
                this.UpdateSliderValue();
                this.UpdateTooltip();
                m_updatingUI = false;
            }
        }

        protected double ConvertToSliderValue(double value)
        {
            // Without a full visible range the span falls back to 1.0. Example: visible 0..2 and
            // slider 0..100000, value 0.5 gives 0.25 and then tick 25000.
            double visibleRange = this.IntensityDifferenceProperty.HasFullVisibleRange ? this.IntensityDifferenceProperty.VisibleMaximum.Value - this.IntensityDifferenceProperty.VisibleMinimum : 1.0;
            double normalizedValue = (value - this.IntensityDifferenceProperty.VisibleMinimum) / visibleRange;
            // The result can lie outside the slider bounds for values outside the visible range.
            // UpdateSliderValue clamps it before assigning.
            return Math.Round(this.m_slider.Minimum + normalizedValue * (this.m_slider.Maximum - this.m_slider.Minimum));
        }

        protected double ConvertFromSliderValue(int sliderValue)
        {
            double visibleRange = this.IntensityDifferenceProperty.HasFullVisibleRange ? this.IntensityDifferenceProperty.VisibleMaximum.Value - this.IntensityDifferenceProperty.VisibleMinimum : 1.0;
            // Inverse of ConvertToSliderValue. Example: tick 25000 on 0..100000 gives 0.25, and
            // with visible 0..2 the result is 0.25 * 2 + 0 = 0.5.
            double normalizedValue = (double)(sliderValue - this.m_slider.Minimum) / (double)(this.m_slider.Maximum - this.m_slider.Minimum);
            return normalizedValue * visibleRange + this.IntensityDifferenceProperty.VisibleMinimum;
        }

        /// <summary>
        /// Rebuilds the menu on every opening, so the item set and each item's enabled state
        /// reflect the model's commands and their CanExecute at that moment. Old items are disposed
        /// before the list is cleared.
        /// </summary>
        private void m_contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            foreach (var tsi in this.m_contextMenuStrip.Items.Cast<ToolStripItem>().ToArray())
            {
                tsi.Dispose();
            }
            this.m_contextMenuStrip.Items.Clear();
            this.m_contextMenuStrip.ShowCheckMargin = false;
            this.m_contextMenuStrip.ShowImageMargin = false;
            if (this.IntensityDifferenceProperty.CTFRangeCommands != null)
            {
                foreach (INamedCommand command in this.IntensityDifferenceProperty.CTFRangeCommands)
                {
                    // Each item's click handler captures its own command, because a foreach
                    // variable is fresh on each iteration.
                    this.m_contextMenuStrip.Items.Add(command.Name, null, (s, a) => command.Execute(null)).Enabled = command.CanExecute(null);
                }
            }
        }

        private void m_maximumLabel_DoubleClick(object sender, EventArgs args)
        {
            // A fixed range cannot be edited, so the double-click does nothing.
            if (IntensityDifferenceProperty.FixedRange)
            { 
                return; 
            }
            // Opens the popup over the label's bounds, prefilled with the current visible maximum
            // formatted by the model. A missing maximum shows as 0.
            ShowEditPopup(MAXIMUMTARGET, this.IntensityDifferenceProperty.ToString(this.IntensityDifferenceProperty.VisibleMaximum.GetValueOrDefault()), this.m_maximumLabel.Bounds);
        }

        private void ShowEditPopup(string target, string text, System.Drawing.Rectangle showArea)
        {
            BrowserControls.EnterValueControl.ShowAsPopup(target, text, this, showArea, this.AssignRange);
        }

        private void AssignRange(string target, string text)
        {
            double value;
            // The popup callback rejects text the model's parser cannot read, before any target is
            // checked.
            if (!DoublePropertyModelBase.TryParse(text, out value))
            {
                MessageBox.Show("The value you entered is not a valid number.", "Error");
                return;
            }

            if (target == MAXIMUMTARGET)
            {
                // When Maximum is null the lifted comparison is false, so no upper bound is
                // enforced.
                if (value > this.IntensityDifferenceProperty.Maximum && this.IntensityDifferenceProperty.Maximum != null)
                {
                    MessageBox.Show(string.Format("The entered value must be smaller than or equals to {0}.", this.IntensityDifferenceProperty.Maximum), "Invalid Input");
                    return;
                }

                // The maximum must be strictly positive, because the range is always applied with
                // a lower bound of 0.
                if (value <= 0)
                {
                    MessageBox.Show(string.Format("The entered value must be larger than {0}.", 0), "Invalid Input");
                    return;
                }

                this.IntensityDifferenceProperty.UpdateCTFRange(this.IntensityDifferenceProperty, 0, value);
            }
        }

        /// <summary>
        /// Shared by the tool button and the lock button. A hidden button's column is collapsed to
        /// an absolute width of 0, and a shown button's column returns to AutoSize.
        /// </summary>
        private void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            Control ctrl = sender as Control;
            int columnIdx = m_layoutPanel.GetColumn(sender as Control);
            if (ctrl.Visible == true)
            {
                m_layoutPanel.ColumnStyles[columnIdx].SizeType = SizeType.AutoSize;
            }
            else
            {
                m_layoutPanel.ColumnStyles[columnIdx].SizeType = SizeType.Absolute;
                m_layoutPanel.ColumnStyles[columnIdx].Width = 0;
            }
        }

        #region Updating

        /// <summary>
        /// Fills every control from the model in one pass. Text comes before range and value, and
        /// range comes before value, because UpdateSliderValue converts using the slider bounds
        /// that UpdateSliderRange sets.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            this.UpdateName();
            this.UpdateCTFRangeButton();
            this.UpdateText();
            this.UpdateSliderRange();
            this.UpdateSliderValue();
            this.UpdateTooltip();

            this.m_textBox.Enabled = this.ContentEnabled;
            this.m_slider.Enabled = this.ContentEnabled;

            // Calls the opening handler with null arguments to prebuild the drop-down items. The
            // handler reads neither argument.
            this.m_contextMenuStrip_Opening(null, null);
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    this.UpdateName();
                    break;
                case "FixedRange":
                    this.UpdateCTFRangeButton();
                    break;
                case "SelectionRange":
                case "VisibleMinimum":
                case "VisibleMaximum":
                case "Gradient":
                case "UseG3Formatting":
                    // The range is reset before the value, so the value is converted and clamped
                    // against the new bounds.
                    this.UpdateSliderRange();
                    this.UpdateSliderValue();
                    break;
                case "ValueAsString":
                    this.UpdateText();
                    break;
                case "Value":
                    this.UpdateSliderValue();
                    break;
                case "Description":
                    this.UpdateTooltip();
                    break;
                default:
                    break;
            }

            // Enabled state is re-evaluated after every notification, whichever property changed.
            this.m_textBox.Enabled = this.ContentEnabled;
            this.m_slider.Enabled = this.ContentEnabled;
        }

        private void UpdateName()
        {
            if (string.IsNullOrEmpty(this.Property.Name))
            {
                m_propertyLabel.Visible = false;
            }
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(this.Property.Name);
            }
        }

        private void UpdateCTFRangeButton()
        {
            m_rangeToolStrip.Visible = !this.IntensityDifferenceProperty.FixedRange;
        }

        private void UpdateText()
        {
            this.m_textBox.Text = this.Property.ValueAsString;
        }

        private void UpdateSliderValue()
        {
            // Clamps the converted tick into [Minimum, Maximum] before truncating to int, so
            // out-of-range model values pin the thumb to an end.
            this.m_slider.Value = (int)Math.Max(this.m_slider.Minimum, Math.Min(this.m_slider.Maximum, this.ConvertToSliderValue(this.IntensityDifferenceProperty.Value)));
        }

        private void UpdateSliderRange()
        {
            var selectionRange = this.IntensityDifferenceProperty.SelectionRange;
            // The selection kind picks which side of the thumb is shaded in the track; any other
            // kind shades nothing.
            switch (selectionRange)
            {
                case calnera.analysis.ui.wpf.SelectionRange.Above:
                    this.m_slider.RangeVisualizationInTrack = ColorScaleSlider.RangeVisualizationType.BelowValue;
                    break;
                case calnera.analysis.ui.wpf.SelectionRange.Below:
                    this.m_slider.RangeVisualizationInTrack = ColorScaleSlider.RangeVisualizationType.AboveValue;
                    break;
                default:
                    this.m_slider.RangeVisualizationInTrack = ColorScaleSlider.RangeVisualizationType.None;
                    break;
            }

            // The legend always starts at 0, and the maximum label shows the visible maximum, or 0
            // when none is set.
            this.m_minimumLabel.Text = "0";
            this.m_maximumLabel.Text = this.IntensityDifferenceProperty.ToString(this.IntensityDifferenceProperty.VisibleMaximum.GetValueOrDefault());

            if (IntensityDifferenceProperty.UseG3Formatting)
            {
                m_slider.Minimum = 0;
                m_slider.Maximum = 100000;
            }
            else
            {
                m_slider.Minimum = 0;
                // Caps the tick count at 100000; a missing visible maximum gives 1. Example: a
                // visible maximum of 50 gives ticks 0..50, and 1e6 gives 0..100000.
                m_slider.Maximum = (int)(Math.Min(1000 * 100, IntensityDifferenceProperty.VisibleMaximum.GetValueOrDefault(1)));
            }

            // Integer division: a span of 50 gives ticks every 5, and a span under 10 gives 0.
            this.m_slider.TickFrequency = this.m_slider.TickLargeFrequency = (this.m_slider.Maximum - this.m_slider.Minimum) / 10;
            this.m_slider.ColorScaleProvider = this.IntensityDifferenceProperty.Gradient;
            this.m_slider.MinimumValue = 0;
            this.m_slider.MaximumValue = this.IntensityDifferenceProperty.VisibleMaximum.GetValueOrDefault();
        }

        private void UpdateTooltip()
        {
            SetToolTip(this.m_propertyLabel, this.Property.Description);
            SetToolTip(this.m_textBox, this.Property.Description);
            SetToolTip(this.m_slider, this.Property.Description);
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // Marks invalid input by tinting the text box and resets it to the default color once
            // the model reports no errors.
            if (this.Property.HasErrors)
            {
                this.m_textBox.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
            }
            else
            {
                this.m_textBox.ResetBackColor();
            }
        }

        #endregion Updating

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container owns the context menu strip created in InitializeComponent,
            // so disposing it releases that menu too.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_rangeToolStrip = new BrowserControls.PlainColorToolStrip();
            this.m_rangeButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_textBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.legendPanel = new System.Windows.Forms.Panel();
            this.m_minimumLabel = new System.Windows.Forms.Label();
            this.m_maximumLabel = new System.Windows.Forms.Label();
            this.m_slider = new ColorScaleSlider();
            this.m_layoutPanel.SuspendLayout();
            this.m_rangeToolStrip.SuspendLayout();
            this.legendPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 7;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layoutPanel.Controls.Add(this.m_rangeToolStrip, 1, 1);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_textBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 5, 0);
            this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 3;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_layoutPanel.Size = new System.Drawing.Size(195, 57);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_rangeToolStrip
            // 
            this.m_rangeToolStrip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_rangeToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_rangeToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_rangeToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_rangeToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_rangeButton});
            this.m_rangeToolStrip.Location = new System.Drawing.Point(25, 27);
            this.m_rangeToolStrip.Margin = new System.Windows.Forms.Padding(6, 0, 0, 0);
            this.m_rangeToolStrip.Name = "m_rangeToolStrip";
            this.m_rangeToolStrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_layoutPanel.SetRowSpan(this.m_rangeToolStrip, 2);
            this.m_rangeToolStrip.Size = new System.Drawing.Size(70, 25);
            this.m_rangeToolStrip.TabIndex = 5;
            this.m_rangeToolStrip.Text = "browserToolStrip1";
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
            // m_contextMenuStrip
            // 
            this.m_contextMenuStrip.Name = "m_contextMenuStrip";
            this.m_contextMenuStrip.OwnerItem = this.m_rangeButton;
            this.m_contextMenuStrip.Size = new System.Drawing.Size(61, 4);
            this.m_contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.m_contextMenuStrip_Opening);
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
            this.m_textBox.Size = new System.Drawing.Size(37, 21);
            this.m_textBox.TabIndex = 2;
            this.m_textBox.Text = "128";
            this.m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_textBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_textBox.TextSubmitted += new System.EventHandler(this.m_textBox_TextSubmitted);
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(143, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            this.m_toolCheckBoxButton.VisibleChanged += new System.EventHandler(this.m_ButtonVisibleChanged);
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
            // legendPanel
            // 
            this.m_layoutPanel.SetColumnSpan(this.legendPanel, 4);
            this.legendPanel.ContextMenuStrip = this.m_contextMenuStrip;
            this.legendPanel.Controls.Add(this.m_minimumLabel);
            this.legendPanel.Controls.Add(this.m_maximumLabel);
            this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.legendPanel.Location = new System.Drawing.Point(100, 43);
            this.legendPanel.Margin = new System.Windows.Forms.Padding(0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(95, 14);
            this.legendPanel.TabIndex = 7;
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
            this.m_maximumLabel.Text = "100";
            this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_maximumLabel.DoubleClick += new System.EventHandler(this.m_maximumLabel_DoubleClick);
            // 
            // m_slider
            // 
            this.m_slider.AutoSize = true;
            this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_slider.ColorScaleProvider = null;
            this.m_layoutPanel.SetColumnSpan(this.m_slider, 5);
            this.m_slider.ContextMenuStrip = this.m_contextMenuStrip;
            this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.m_slider.Histogram = new ulong[0];
            this.m_slider.IsEditEnabled = false;
            this.m_slider.LeftValue = 0;
            this.m_slider.Location = new System.Drawing.Point(95, 27);
            this.m_slider.Margin = new System.Windows.Forms.Padding(0);
            this.m_slider.Maximum = 255;
            this.m_slider.MaximumValue = 0D;
            this.m_slider.MinimumValue = 0D;
            this.m_slider.Name = "m_slider";
            this.m_slider.RangeColor = System.Drawing.SystemColors.ControlLight;
            this.m_slider.RangeStyle = ColorScaleSlider.RangeSliderStyle.SmallLine;
            this.m_slider.RangeVisualizationInTrack = ColorScaleSlider.RangeVisualizationType.None;
            this.m_slider.RightValue = 255;
            this.m_slider.Size = new System.Drawing.Size(100, 16);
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
            // IntensityDifferencePropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "IntensityDifferencePropertyView";
            this.Size = new System.Drawing.Size(195, 57);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.m_rangeToolStrip.ResumeLayout(false);
            this.m_rangeToolStrip.PerformLayout();
            this.legendPanel.ResumeLayout(false);
            this.legendPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
