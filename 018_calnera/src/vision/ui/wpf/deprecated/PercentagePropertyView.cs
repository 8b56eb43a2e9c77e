/*
 * Shows one percentage property as a row with a name label, an editable "N %" text box and a
 * slider underneath, and keeps both controls and the property in step. User input comes in through
 * the slider (ValueChanging while dragging, ValueChanged on release) or the text box
 * (TextSubmitted, Leave) and is written to the model. Model changes arrive through
 * HandlePropertyChanged and are pushed back to the controls. The m_updatingUI flag stops the
 * control updates this class makes from being handled again as user input, and m_updatingProperty
 * is raised around every write to the model.
 */
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelectionRange = calnera.analysis.ui.wpf.SelectionRange;
using calnera.analysis.ui.wpf;

namespace calnera.vision.ui.wpf.deprecated
{
    public class PercentagePropertyView : PropertyView
    {
        #region Fields

        IContainer components;

        #region Design Fields

        TableLayoutPanel m_layoutPanel;
        Label m_maximumLabel;
        Label m_propertyLabel;
        Label m_minimumLabel;
        calnera.analysisui.settings.AutoSubmitTextBox m_textBox;
        SliderControl m_slider;
        CheckBox m_activeStateCheckBox;
        Panel legendPanel;
        CheckBox m_toolCheckBoxButton;
        Button m_lockButton;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// The bound model cast to its percentage type; null if the base Property holds some other
        /// model type.
        /// </summary>
        PercentagePropertyModel PercentageProperty
        {
            get { return Property as PercentagePropertyModel; }
        }

        /// <summary>
        /// Returns 0 when the name label is hidden, so a hidden label adds no width when label
        /// widths are lined up.
        /// </summary>
        public override int MinimumLabelWidth
        {
            get
            {
                if (m_propertyLabel.Visible == false)
                {
                    return 0;
                }
                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        /// <summary>
        /// The setter stores the reduced width as the label's MinimumSize, and the getter reverses
        /// that with IncreaseMinimumLabelWidth, so the two directions match.
        /// </summary>
        public override int LabelWidth
        {
            get
            {
                return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
            }
            set
            {
                m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0);
            }
        }

        protected override CheckBox ActiveStatusCheckBox
        {
            get { return m_activeStateCheckBox; }
        }

        protected override CheckBox ToolCheckBox
        {
            get { return m_toolCheckBoxButton; }
        }

        #endregion

        #region Construction

        public PercentagePropertyView(PercentagePropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Runs when a drag ends and writes the slider position as a fraction of Maximum. With
        /// Maximum at 10000, a position of 2500 gives PercentageValue 0.25. UpdateValue then
        /// reformats the text box from the stored value, inside m_updatingUI so the slider write it
        /// makes is not handled here again.
        /// </summary>
        void m_slider_ValueChanged(object sender, EventArgs e)
        {
            if (m_updatingUI) { return; }

            m_updatingProperty = true;
            PercentageProperty.PercentageValue = (double)m_slider.Value / m_slider.Maximum;
            m_updatingProperty = false;

            m_updatingUI = true;
            UpdateValue();
            m_updatingUI = false;
        }

        /// <summary>
        /// Shows the value while the thumb moves, without writing the model. For example 2500 /
        /// 10000 * 100 gives "25 %".
        /// </summary>
        void m_slider_ValueChanging(object sender, EventArgs e)
        {
            if (m_updatingUI) { return; }

            m_updatingUI = true;
            double value = (double)m_slider.Value / (double)m_slider.Maximum * 100;
            m_textBox.Text = String.Format("{0:0.##} %", value);
            m_updatingUI = false;
        }

        /// <summary>
        /// The "%" is removed before parsing so that both "25" and "25 %" are accepted. If parsing
        /// fails, the model and the slider stay as they were. The try/finally clears
        /// m_updatingProperty even when the setter throws.
        /// </summary>
        void m_textBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI) { return; }

            bool changedProperty = false;
            try
            {
                m_updatingProperty = true;
                double value;
                if (DoublePropertyModelBase.TryParse(m_textBox.Text.Replace("%", ""), out value))
                {
                    PercentageProperty.Value = value;
                    changedProperty = true;
                }
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (changedProperty)
            {
                m_updatingUI = true;
                UpdateSliderValue();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Removes the unit on focus so the user edits only the number.
        /// </summary>
        void m_textBox_Enter(object sender, EventArgs e)
        {
            m_textBox.Text = m_textBox.Text.Replace("%", "").Trim();
        }

        /// <summary>
        /// Submits whatever was typed, then reformats from the model. This puts the "%" back and
        /// replaces any text that failed to parse with the last stored value.
        /// </summary>
        void m_textBox_Leave(object sender, EventArgs e)
        {
            m_textBox_TextSubmitted(sender, e);
            UpdateTextBox();
        }

        /// <summary>
        /// Shared by both header buttons. A hidden button's column is set to an absolute width of 0
        /// so it leaves no gap, and a visible one goes back to AutoSize.
        /// </summary>
        void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            var button = sender as Control;
            int column = m_layoutPanel.GetColumn(sender as Control);
            if (button.Visible == true)
            {
                m_layoutPanel.ColumnStyles[column].SizeType = SizeType.AutoSize;
            }
            else
            {
                m_layoutPanel.ColumnStyles[column].SizeType = SizeType.Absolute;
                m_layoutPanel.ColumnStyles[column].Width = 0;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Fills every control from the model once and then sets the enabled state. Later changes
        /// come in only through HandlePropertyChanged.
        /// </summary>
        protected override void PerformInitialization()
        {
            base.PerformInitialization();

            UpdateName();
            UpdateSliderRange();
            UpdateValue();
            UpdateTooltip();
            m_slider.Enabled = ContentEnabled;
            m_textBox.Enabled = ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name": UpdateName(); break;
                case "SelectionRange": UpdateSliderRange(); break;
                case "Value": UpdateValue(); break;
                case "Description": UpdateTooltip(); break;
            }

            // Runs after every property change, whatever its name, because ContentEnabled may
            // depend on properties this switch does not handle.
            m_slider.Enabled = ContentEnabled;
            m_textBox.Enabled = ContentEnabled;
        }

        void UpdateName()
        {
            // A null or empty name hides the label instead of showing an empty one.
            if (String.IsNullOrEmpty(Property.Name))
            {
                m_propertyLabel.Visible = false;
            }
            else
            {
                m_propertyLabel.Visible = true;
                m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
            }
        }

        void UpdateSliderRange()
        {
            // SelectionRange values not listed here leave the track visualization as it was.
            switch (PercentageProperty.SelectionRange)
            {
                case SelectionRange.None: m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.None; break;
                case SelectionRange.Below: m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.AboveValue; break;
                case SelectionRange.Above: m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.BelowValue; break;
            }
        }

        void UpdateValue()
        {
            UpdateTextBox();
            UpdateSliderValue();
        }

        void UpdateTextBox()
        {
            m_textBox.Text = String.Format("{0:0.##} %", PercentageProperty.Value);
        }

        /// <summary>
        /// The fraction is scaled and rounded, then clamped to the slider bounds. A PercentageValue
        /// of 1.5 gives 15000, which is clamped to 10000.
        /// </summary>
        void UpdateSliderValue()
        {
            double percentage = PercentageProperty.PercentageValue;
            m_slider.Value = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, (int)Math.Round(percentage * m_slider.Maximum)));
        }

        void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_slider, Property.Description);
            SetToolTip(m_textBox, Property.Description);
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // The text box background shows the model's error state and returns to the default
            // color once the errors are cleared.
            if (Property.HasErrors)
            {
                m_textBox.BackColor = InfoPanel.ErrorBorderColor;
            }
            else
            {
                m_textBox.ResetBackColor();
            }
        }

        #endregion

        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a layout of 7 columns and 3 rows: the header row, the slider spanning columns 2
        /// to 6, and the legend with its "0" and "100" labels. A slider Maximum of 10000 gives
        /// steps of 0.01 %, which matches the two decimals of the "0.##" format.
        /// </summary>
        void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_textBox = new calnera.analysisui.settings.AutoSubmitTextBox();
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
            this.m_layoutPanel.ColumnCount = 7;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_textBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_slider, 2, 1);
            this.m_layoutPanel.Controls.Add(this.legendPanel, 3, 2);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 3;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 15F));
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.m_layoutPanel.Size = new System.Drawing.Size(195, 56);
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
            this.m_textBox.Text = "128 %";
            this.m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_textBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_textBox.TextSubmitted += new System.EventHandler(this.m_textBox_TextSubmitted);
            this.m_textBox.Enter += new System.EventHandler(this.m_textBox_Enter);
            this.m_textBox.Leave += new System.EventHandler(this.m_textBox_Leave);
            // 
            // m_slider
            // 
            this.m_slider.AutoSize = true;
            this.m_slider.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.SetColumnSpan(this.m_slider, 5);
            this.m_slider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_slider.Font = new System.Drawing.Font("Segoe UI", 7F);
            this.m_slider.IsEditEnabled = false;
            this.m_slider.LeftValue = 0;
            this.m_slider.Location = new System.Drawing.Point(95, 27);
            this.m_slider.Margin = new System.Windows.Forms.Padding(0);
            this.m_slider.Maximum = 10000;
            this.m_slider.MaximumSize = new System.Drawing.Size(0, 17);
            this.m_slider.Name = "m_slider";
            this.m_slider.Padding = new System.Windows.Forms.Padding(0, 0, 0, 3);
            this.m_slider.RangeColor = System.Drawing.Color.DeepSkyBlue;
            this.m_slider.RangeGradientEnabled = false;
            this.m_slider.RangeStyle = BrowserControls.SliderControl.RangeSliderStyle.RangeBeginEnd;
            this.m_slider.RightValue = 10000;
            this.m_slider.Size = new System.Drawing.Size(100, 15);
            this.m_slider.TabIndex = 5;
            this.m_slider.TickFrequency = TimeInMilliSecondsForToolTipUpdate;
            this.m_slider.TickLargeFrequency = 26;
            this.m_slider.TickStyle = System.Windows.Forms.TickStyle.None;
            this.m_slider.TrackGradientStartColor = System.Drawing.Color.White;
            this.m_slider.TrackGradientStopColor = System.Drawing.Color.White;
            this.m_slider.TrackHighlightColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.TrackShadowColor = System.Drawing.SystemColors.ButtonShadow;
            this.m_slider.Value = 5000;
            this.m_slider.ValueLockedInRange = false;
            this.m_slider.ValueToLabelConversion = null;
            this.m_slider.ValueChanged += new System.EventHandler(this.m_slider_ValueChanged);
            this.m_slider.ValueChanging += new System.EventHandler(this.m_slider_ValueChanging);
            // 
            // legendPanel
            // 
            this.m_layoutPanel.SetColumnSpan(this.legendPanel, 4);
            this.legendPanel.Controls.Add(this.m_minimumLabel);
            this.legendPanel.Controls.Add(this.m_maximumLabel);
            this.legendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.legendPanel.Location = new System.Drawing.Point(100, 42);
            this.legendPanel.Margin = new System.Windows.Forms.Padding(0);
            this.legendPanel.Name = "legendPanel";
            this.legendPanel.Size = new System.Drawing.Size(95, 14);
            this.legendPanel.TabIndex = 6;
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
            this.m_maximumLabel.Location = new System.Drawing.Point(68, 0);
            this.m_maximumLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_maximumLabel.Name = "m_maximumLabel";
            this.m_maximumLabel.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_maximumLabel.Size = new System.Drawing.Size(27, 13);
            this.m_maximumLabel.TabIndex = 1;
            this.m_maximumLabel.Text = "100";
            this.m_maximumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PercentagePropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "PercentagePropertyView";
            this.Size = new System.Drawing.Size(195, 56);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.legendPanel.ResumeLayout(false);
            this.legendPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
