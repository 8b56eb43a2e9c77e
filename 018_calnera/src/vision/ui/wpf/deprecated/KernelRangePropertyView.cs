/*
 * Edits a lower and upper kernel size held by a KernelRangePropertyModel, using a logarithmic
 * range slider, two text boxes and a unit combo box. Slider positions are offsets from the model's
 * MinimumKernelSize. Dragging previews values in the text boxes without touching the model, and
 * releasing the slider writes both kernel sizes into the model. Typed text is handed to the
 * model's string setters. Model notifications arrive through HandlePropertyChanged and refresh
 * only the parts they affect. m_updatingUI is raised around programmatic control updates so the
 * handlers ignore the events those updates cause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using calnera.vision.ui.wpf.deprecated;
using calnera.units;

using BrowserControls;

using calnera.analysisui.settings;
using calnera.analysis.ui.wpf;
using System.Drawing;
using calnera.analysis.ui.Properties;

namespace calnera.vision.ui.wpf.deprecated
{
    public class KernelRangePropertyView : PropertyView
    {
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel m_layoutPanel;
        private Label m_propertyLabel;
        private AutoSubmitTextBox m_minimumTextBox;
        private ComplexityRangeSlider m_slider;
        private CheckBox m_activeStateCheckBox;
        private Panel legendPanel;
        private Label m_minimumLabel;
        private Label m_maximumLabel;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        protected ComboBoxLight m_unitComboBox;
        private AutoSubmitTextBox m_maximumTextBox;
        private Label m_dividerLabel;

        /// <summary>
        /// Typed view of the base Property. The constructor only accepts a
        /// KernelRangePropertyModel.
        /// </summary>
        private KernelRangePropertyModel KernelProperty => Property as KernelRangePropertyModel;

        public override int MinimumLabelWidth
        {
            get
            {
                // A hidden label, which UpdateName produces for an empty name, claims no width, so
                // the width aligned with other rows ignores it.
                if (!m_propertyLabel.Visible)
                    return 0;
                return IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth);
            }
        }

        public override int LabelWidth
        {
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            // A height of 0 leaves the label's height unconstrained. The getter reads the stored
            // width back through IncreaseMinimumLabelWidth.
            set { m_propertyLabel.MinimumSize = new Size(DecreaseMinimumLabelWidth(value), 0); }
        }

        protected override CheckBox ActiveStatusCheckBox => m_activeStateCheckBox;

        protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

        /// <summary>
        /// Converts pixel count times PixelSize into the display unit during drag previews.
        /// UpdateSliderRange sets it to 1e-06 / Factor, so a Factor of 1e-3 gives 1e-3.
        /// </summary>
        private double m_valueScale = 1.0;

        public KernelRangePropertyView(KernelRangePropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Commits a finished drag. Slider value 0 stands for MinimumKernelSize, so with a minimum
        /// of 3 a LeftValue of 2 stores LowerKernelSize 5. The text boxes are then refilled from
        /// the model's own formatted strings rather than from the drag preview.
        /// </summary>
        private void m_slider_RangeChanged(object sender, RangeEventArgs e)
        {
            if (m_updatingUI) return;

            int minimumKernelSize = KernelProperty.MinimumKernelSize ?? 0;

            m_updatingProperty = true;
            KernelProperty.LowerKernelSize = m_slider.LeftValue + minimumKernelSize;
            KernelProperty.UpperKernelSize = m_slider.RightValue + minimumKernelSize;
            m_updatingProperty = false;

            m_updatingUI = true;
            UpdateText();
            UpdateTooltip();
            m_updatingUI = false;
        }

        /// <summary>
        /// Live preview only: the model is not written until RangeChanged. Values use invariant
        /// culture with three significant digits, so 0.05 shows as "0.05" and 1234.5 as "1.23E+03".
        /// </summary>
        private void m_slider_RangeChanging(object sender, RangeEventArgs e)
        {
            if (m_updatingUI) return;

            m_updatingUI = true;
            
            int minimumKernelSize = KernelProperty.MinimumKernelSize ?? 0;
            int left = m_slider.LeftValue + minimumKernelSize;
            int right = m_slider.RightValue + minimumKernelSize;

            // Combo index 1 is always "px", because UpdateSliderRange fills index 0 with the
            // model's Unit and index 1 with "px". Any other index is scaled as a physical length:
            // 10 px × PixelSize 5 × scale 1e-3 gives 0.05.
            bool usesPixelUnit = m_unitComboBox.SelectedIndex == 1;      // index = 1 = "px"  ==> Is used if "mm" is not available in KernelProperty

            double minAsString = usesPixelUnit ? left : left * KernelProperty.PixelSize * m_valueScale;
            double maxAsString = usesPixelUnit ? right : right * KernelProperty.PixelSize * m_valueScale;

            m_minimumTextBox.Text = string.Format(CultureInfo.InvariantCulture, "{0:G3}", minAsString);
            m_maximumTextBox.Text = string.Format(CultureInfo.InvariantCulture, "{0:G3}", maxAsString);

            m_updatingUI = false;
        }

        private void m_minimumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI) return;

            bool isSuccessful = false;

            string searchTerm = (m_unitComboBox.SelectedIndex == 0) ? "mm" : "px";      // index = 0 = "mm"  ==> Should be used if possible

            // If the model's setter throws, finally still clears m_updatingProperty and the
            // exception propagates. In that case the slider and tooltip are left unchanged.
            try
            {      
                m_updatingProperty = true;

                KernelProperty.LowerValueAsString = m_minimumTextBox.Text;

                isSuccessful = true;

            }
            finally
            {
                m_updatingProperty = false;
            }

            if (isSuccessful)
            {
                m_updatingUI = true;
                UpdateSlider();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        /// <summary>
        /// Same flow as the minimum box, applied to UpperValueAsString.
        /// </summary>
        private void m_maximumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI) return;

            bool isSuccessful = false;

            try
            {
                m_updatingProperty = true;

                KernelProperty.UpperValueAsString = m_maximumTextBox.Text;

                isSuccessful = true;
            }
            finally
            {
                m_updatingProperty = false;
            }

            if (isSuccessful)
            {
                m_updatingUI = true;
                UpdateSlider();
                UpdateTooltip();
                m_updatingUI = false;
            }
        }

        private void m_unitComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_updatingUI) return;

            // Only the index is stored. The legend labels and text boxes are then re-read from the
            // model's string properties, which are expected to follow SelectedUnit.
            KernelProperty.SelectedUnit = m_unitComboBox.SelectedIndex;

            m_updatingUI = true;
            UpdateSliderDescription();
            UpdateText();
            m_updatingUI = false;
        }

        /// <summary>
        /// Collapses the column of a hidden button to zero absolute width so it leaves no gap, and
        /// restores AutoSize when the button becomes visible again.
        /// </summary>
        private void m_ButtonVisibleChanged(object sender, EventArgs e)
        {
            Control control = sender as Control;
            int columnIndex = m_layoutPanel.GetColumn(sender as Control);
            if (control.Visible)
            {
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.AutoSize;
            }
            else
            {
                m_layoutPanel.ColumnStyles[columnIndex].SizeType = SizeType.Absolute;
                m_layoutPanel.ColumnStyles[columnIndex].Width = 0;
            }
        }

        protected override void PerformInitialization()
        {
            // Order matters. UpdateSliderRange sets Minimum and Maximum before UpdateSlider clamps
            // the knobs to them. It also refills the combo items before SelectedIndex is assigned.
            base.PerformInitialization();
            UpdateName();
            UpdateSliderRange();
            UpdateSliderDescription();
            UpdateSlider();
            UpdateText();
            UpdateTooltip();

            m_slider.Enabled = ContentEnabled;
            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
        }

        protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);

            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;
                case "Unit":
                case "MinimumKernelSize":
                case "MaximumKernelSize":
                    // Range changes repopulate the combo and legend, but the knob positions are
                    // not re-clamped here.
                    UpdateSliderRange();
                    UpdateSliderDescription();
                    break;
                case "SelectedUnit":
                    UpdateSliderDescription();
                    break;
                case "ValueAsString":
                    UpdateText();
                    UpdateSlider();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }

            // Enablement is refreshed after every notification, including names this switch
            // ignores.
            m_slider.Enabled = ContentEnabled;
            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
        }

        private void UpdateName()
        {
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

        private void UpdateText()
        {
            UpdateMinimumTextBox();
            UpdateMaximumTextBox();
        }

        private void UpdateMinimumTextBox()
        {
            m_minimumTextBox.Text = KernelProperty.LowerValueAsString; 
        }

        private void UpdateMaximumTextBox()
        {
            m_maximumTextBox.Text = KernelProperty.UpperValueAsString;
        }

        private void UpdateSliderRange()
        {
            // The best unit item only affects m_valueScale. The combo's first entry is the model's
            // Unit string.
            UnitItem item = KernelProperty.GetBestUnitItemForRange();
            m_valueScale = 1e-06 / item.Factor;

            m_slider.Minimum = 0;
            // The slider spans the accessible range shifted to start at 0. For example, an
            // accessible maximum of 31 and a minimum of 3 give 0..28. Missing values default to
            // 512 and 0.
            m_slider.Maximum = (KernelProperty.AccessibleMaximumKernelSize ?? 512) - (KernelProperty.MinimumKernelSize ?? 0);

            // Clearing the items drops the current selection, so UpdateSliderDescription below
            // reselects the model's SelectedUnit.
            m_unitComboBox.Items.Clear();
            m_unitComboBox.Items.Add(KernelProperty.Unit);
            m_unitComboBox.Items.Add("px");

            UpdateSliderDescription();
        }

        private void UpdateSliderDescription()
        {
            m_minimumLabel.Text = string.Format("{0}", KernelProperty.MinimumAsString);
            m_maximumLabel.Text = string.Format("{0}", KernelProperty.AccessibleMaximumAsString);

            m_unitComboBox.SelectedIndex = KernelProperty.SelectedUnit;
        }

        private void UpdateSlider()
        {
            int minimumKernelSize = KernelProperty.MinimumKernelSize ?? 0;
            // Out-of-range model sizes are pinned to the slider ends. With a minimum of 3, a
            // LowerKernelSize of 2 gives -1, which becomes 0.
            m_slider.LeftValue = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, KernelProperty.LowerKernelSize - minimumKernelSize));
            m_slider.RightValue = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, KernelProperty.UpperKernelSize - minimumKernelSize));
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_slider, Property.Description);
            SetToolTip(m_minimumTextBox, Property.Description);
            SetToolTip(m_maximumTextBox, Property.Description);
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);

            // Each bound's box is coloured independently from the model's validation errors for
            // its own property name.
            if (Property.GetErrors("LowerKernelSize").OfType<string>().Any())
                m_minimumTextBox.BackColor = InfoPanel.ErrorBorderColor;
            else
                m_minimumTextBox.ResetBackColor();

            if (Property.GetErrors("UpperKernelSize").OfType<string>().Any())
                m_maximumTextBox.BackColor = InfoPanel.ErrorBorderColor;
            else
                m_maximumTextBox.ResetBackColor();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds designer-created non-control components. The child controls are
            // released by base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            m_layoutPanel = new TableLayoutPanel();
            m_maximumTextBox = new AutoSubmitTextBox();
            m_dividerLabel = new Label();
            m_unitComboBox = new ComboBoxLight();
            m_activeStateCheckBox = new CheckBox();
            m_propertyLabel = new Label();
            m_minimumTextBox = new AutoSubmitTextBox();
            m_toolCheckBoxButton = new CheckBox();
            m_lockButton = new Button();
            legendPanel = new Panel();
            m_minimumLabel = new Label();
            m_maximumLabel = new Label();
            m_slider = new ComplexityRangeSlider();
            m_layoutPanel.SuspendLayout();
            legendPanel.SuspendLayout();
            SuspendLayout();
            // 
            // m_layoutPanel
            // 
            m_layoutPanel.AutoSize = true;
            m_layoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutPanel.ColumnCount = 10;
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 3F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle());
            m_layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 4F));
            m_layoutPanel.Controls.Add(m_maximumTextBox, 5, 0);
            m_layoutPanel.Controls.Add(m_dividerLabel, 4, 0);
            m_layoutPanel.Controls.Add(m_unitComboBox, 6, 0);
            m_layoutPanel.Controls.Add(m_activeStateCheckBox, 0, 0);
            m_layoutPanel.Controls.Add(m_propertyLabel, 1, 0);
            m_layoutPanel.Controls.Add(m_minimumTextBox, 3, 0);
            m_layoutPanel.Controls.Add(m_toolCheckBoxButton, 7, 0);
            m_layoutPanel.Controls.Add(m_lockButton, 8, 0);
            m_layoutPanel.Controls.Add(legendPanel, 3, 2);
            m_layoutPanel.Controls.Add(m_slider, 2, 1);
            m_layoutPanel.Dock = DockStyle.Fill;
            m_layoutPanel.Location = new Point(0, 0);
            m_layoutPanel.Name = "m_layoutPanel";
            m_layoutPanel.RowCount = 3;
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 27F));
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 17F));
            m_layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 14F));
            m_layoutPanel.Size = new Size(232, 58);
            m_layoutPanel.TabIndex = 0;
            // 
            // m_maximumTextBox
            // 
            m_maximumTextBox.AcceptsReturn = true;
            m_maximumTextBox.Dock = DockStyle.Fill;
            m_maximumTextBox.Location = new Point(124, 3);
            m_maximumTextBox.Margin = new Padding(3, 3, 2, 3);
            m_maximumTextBox.MaximumSize = new Size(0, 21);
            m_maximumTextBox.MinimumSize = new Size(4, 21);
            m_maximumTextBox.Name = "m_maximumTextBox";
            m_maximumTextBox.Size = new Size(4, 20);
            m_maximumTextBox.TabIndex = 4;
            m_maximumTextBox.Text = "128";
            m_maximumTextBox.TextAlign = HorizontalAlignment.Right;
            m_maximumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_maximumTextBox.TextSubmitted += m_maximumTextBox_TextSubmitted;
            // 
            // m_dividerLabel
            // 
            m_dividerLabel.AutoSize = true;
            m_dividerLabel.Dock = DockStyle.Fill;
            m_dividerLabel.ForeColor = SystemColors.ControlDarkDark;
            m_dividerLabel.Location = new Point(109, 0);
            m_dividerLabel.Margin = new Padding(0);
            m_dividerLabel.Name = "m_dividerLabel";
            m_dividerLabel.Size = new Size(12, 27);
            m_dividerLabel.TabIndex = 3;
            m_dividerLabel.Text = "–";
            m_dividerLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_unitComboBox
            // 
            m_unitComboBox.Dock = DockStyle.Fill;
            m_unitComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_unitComboBox.FormattingEnabled = true;
            m_unitComboBox.Items.AddRange(new object[] { "mm", "px" });
            m_unitComboBox.Location = new Point(132, 3);
            m_unitComboBox.Margin = new Padding(2, 3, 3, 3);
            m_unitComboBox.MaximumSize = new Size(45, 0);
            m_unitComboBox.MinimumSize = new Size(45, 0);
            m_unitComboBox.Name = "m_unitComboBox";
            m_unitComboBox.Size = new Size(45, 21);
            m_unitComboBox.TabIndex = 5;
            m_unitComboBox.SelectedIndexChanged += m_unitComboBox_SelectedIndexChanged;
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
            m_minimumTextBox.Margin = new Padding(3, 3, 2, 3);
            m_minimumTextBox.MaximumSize = new Size(0, 21);
            m_minimumTextBox.MinimumSize = new Size(4, 21);
            m_minimumTextBox.Name = "m_minimumTextBox";
            m_minimumTextBox.Size = new Size(4, 20);
            m_minimumTextBox.TabIndex = 2;
            m_minimumTextBox.Text = "128";
            m_minimumTextBox.TextAlign = HorizontalAlignment.Right;
            m_minimumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            m_minimumTextBox.TextSubmitted += m_minimumTextBox_TextSubmitted;
            // 
            // m_toolCheckBoxButton
            // 
            m_toolCheckBoxButton.Appearance = Appearance.Button;
            m_toolCheckBoxButton.AutoSize = true;
            m_toolCheckBoxButton.Dock = DockStyle.Fill;
            m_toolCheckBoxButton.Image = Resources.intensity_tool_icon_16;
            m_toolCheckBoxButton.Location = new Point(180, 2);
            m_toolCheckBoxButton.Margin = new Padding(0, 2, 2, 3);
            m_toolCheckBoxButton.MaximumSize = new Size(22, 23);
            m_toolCheckBoxButton.MinimumSize = new Size(22, 23);
            m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            m_toolCheckBoxButton.Size = new Size(22, 23);
            m_toolCheckBoxButton.TabIndex = 6;
            m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            m_toolCheckBoxButton.VisibleChanged += m_ButtonVisibleChanged;
            // 
            // m_lockButton
            // 
            m_lockButton.Dock = DockStyle.Fill;
            m_lockButton.Image = Resources.Link;
            m_lockButton.Location = new Point(204, 2);
            m_lockButton.Margin = new Padding(0, 2, 2, 3);
            m_lockButton.MaximumSize = new Size(22, 23);
            m_lockButton.MinimumSize = new Size(22, 23);
            m_lockButton.Name = "m_lockButton";
            m_lockButton.Size = new Size(22, 23);
            m_lockButton.TabIndex = 7;
            m_lockButton.UseVisualStyleBackColor = true;
            m_lockButton.VisibleChanged += m_ButtonVisibleChanged;
            m_lockButton.Visible = false; // Currently there is no function for this button. If this changes, this property needs to be adapted.
            // 
            // legendPanel
            // 
            m_layoutPanel.SetColumnSpan(legendPanel, 7);
            legendPanel.Controls.Add(m_minimumLabel);
            legendPanel.Controls.Add(m_maximumLabel);
            legendPanel.Dock = DockStyle.Fill;
            legendPanel.Location = new Point(100, 44);
            legendPanel.Margin = new Padding(0);
            legendPanel.Name = "legendPanel";
            legendPanel.Size = new Size(132, 14);
            legendPanel.TabIndex = 9;
            // 
            // m_minimumLabel
            // 
            m_minimumLabel.AutoSize = true;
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
            m_maximumLabel.Dock = DockStyle.Right;
            m_maximumLabel.ForeColor = SystemColors.ControlDarkDark;
            m_maximumLabel.Location = new Point(105, 0);
            m_maximumLabel.Margin = new Padding(0);
            m_maximumLabel.Name = "m_maximumLabel";
            m_maximumLabel.Padding = new Padding(0, 0, 2, 0);
            m_maximumLabel.Size = new Size(27, 13);
            m_maximumLabel.TabIndex = 1;
            m_maximumLabel.Text = "255";
            m_maximumLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // m_slider
            // 
            m_slider.AutoSize = true;
            m_slider.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_layoutPanel.SetColumnSpan(m_slider, 8);
            m_slider.Dock = DockStyle.Fill;
            m_slider.Font = new Font("Segoe UI", 7F);
            m_slider.IsEditEnabled = false;
            m_slider.LeftValue = 80;
            m_slider.Location = new Point(97, 27);
            m_slider.Margin = new Padding(0, 0, 2, 0);
            m_slider.Maximum = 255;
            m_slider.MaximumSize = new Size(0, 20);
            m_slider.Name = "m_slider";
            m_slider.Padding = new Padding(0, 0, 0, 3);
            m_slider.RangeColor = SystemColors.ControlLight;
            m_slider.RangeGradientEnabled = false;
            m_slider.RangeStyle = SliderControl.RangeSliderStyle.DockedStart;
            m_slider.RangeVisualizationInTrack = SliderControl.RangeVisualizationType.None;
            m_slider.RightValue = 160;
            m_slider.ScaleType = SliderControl.SliderScale.Logarithmic;
            m_slider.Size = new Size(133, 17);
            m_slider.TabIndex = 8;
            m_slider.TickFrequency = 5;
            m_slider.TrackGradientStartColor = Color.White;
            m_slider.TrackGradientStopColor = Color.White;
            m_slider.TrackHighlightColor = SystemColors.ButtonShadow;
            m_slider.TrackShadowColor = SystemColors.ButtonShadow;
            m_slider.Type = SliderControl.SliderType.Range;
            m_slider.Value = 128;
            m_slider.ValueLockedInRange = false;
            m_slider.ValueToLabelConversion = null;
            m_slider.RangeChanged += m_slider_RangeChanged;
            m_slider.RangeChanging += m_slider_RangeChanging;
            // 
            // KernelRangePropertyView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_layoutPanel);
            Name = "KernelRangePropertyView";
            Size = new Size(232, 58);
            m_layoutPanel.ResumeLayout(false);
            m_layoutPanel.PerformLayout();
            legendPanel.ResumeLayout(false);
            legendPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
