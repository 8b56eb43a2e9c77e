using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.analysis.ui;
using calnera.analysis.ui.Properties;
using calnera.analysis.ui.wpf;
using calnera.analysisui.settings;

using BrowserControls;
using PopupControl;

namespace calnera.vision.ui.wpf.deprecated
{
    /// <summary>
    /// control to set a property value of a <see cref="DoubleRangePropertyModel" />
    /// </summary>
    public class DoubleRangePropertyView : PropertyView
    {
        #region members
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel m_layoutPanel;
        private Label m_propertyLabel;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        private CheckBox m_activeStateCheckBox;
        private Label m_dividerLabel;
        private AutoSubmitTextBox m_minimumTextBox;
        private AutoSubmitTextBox m_maximumTextBox;
        #endregion members

        #region properties
        /// <summary>
        /// get the property model
        /// </summary>
        public DoubleRangePropertyModel DoubleRangeProperty
        {
            get { return Property as DoubleRangePropertyModel; }
        }

        /// <summary>
        /// get the minimum width the label can have
        /// </summary>
        override public int MinimumLabelWidth
        {
            get
            {
                if (!m_propertyLabel.Visible)
                    return 0;
                return (IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth));
            }
        }

        /// <summary>
        /// get the width the label should get
        /// </summary>
        override public int LabelWidth
        {
            get { return IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width); }
            set
            {
                m_propertyLabel.MinimumSize = new Size(
                    DecreaseMinimumLabelWidth(value),
                    0);
            }
        }

        override protected CheckBox ActiveStatusCheckBox
        {
            get { return m_activeStateCheckBox; }
        }

        override protected CheckBox ToolCheckBox
        {
            get { return m_toolCheckBoxButton; }
        }
        #endregion properties

        #region constructor
        public DoubleRangePropertyView(DoubleRangePropertyModel property)
            : base(property)
        {
            InitializeComponent();
        }
        #endregion constructor

        #region event handling
        private void m_minimumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;
            try
            {
                m_updatingProperty = true;
                double minimum;
                if (DoublePropertyModelBase.TryParse(m_minimumTextBox.Text, out minimum))
                {
                    DoubleRangeProperty.LowerValue = minimum;
                    UpdateTooltip();
                }
            }
            finally
            {
                m_updatingProperty = false;
            }
        }

        private void m_maximumTextBox_TextSubmitted(object sender, EventArgs e)
        {
            if (m_updatingUI)
                return;
            try
            {
                m_updatingProperty = true;
                double maximum;
                if (DoublePropertyModelBase.TryParse(m_maximumTextBox.Text, out maximum))
                {
                    DoubleRangeProperty.UpperValue = maximum;
                    UpdateTooltip();
                }
            }
            finally
            {
                m_updatingProperty = false;
            }
        }
        #endregion event handling

        #region PropertyView
        override protected void PerformInitialization()
        {
            base.PerformInitialization();
            UpdateName();
            UpdateMinimumTextBox();
            UpdateMaximumTextBox();
            UpdateTooltip();

            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
        }

        override protected void HandlePropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.HandlePropertyChanged(e);
            switch (e.PropertyName)
            {
                case "Name":
                    UpdateName();
                    break;
                case "LowerValue":
                    UpdateMinimumTextBox();
                    break;
                case "UpperValue":
                    UpdateMaximumTextBox();
                    break;
                case "Description":
                    UpdateTooltip();
                    break;
            }

            m_minimumTextBox.Enabled = ContentEnabled;
            m_maximumTextBox.Enabled = ContentEnabled;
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

        private void UpdateMinimumTextBox()
        {
            m_minimumTextBox.Text = string.Format("{0:0.##}", DoubleRangeProperty.LowerValue);
        }

        private void UpdateMaximumTextBox()
        {
            m_maximumTextBox.Text = string.Format("{0:0.##}", DoubleRangeProperty.UpperValue);
        }

        private void UpdateTooltip()
        {
            SetToolTip(m_propertyLabel, Property.Description);
            SetToolTip(m_minimumTextBox, Property.Description);
            SetToolTip(m_maximumTextBox, Property.Description);
        }

        protected override void HandleErrorsChangedCore(object sender, DataErrorsChangedEventArgs e)
        {
            base.HandleErrorsChangedCore(sender, e);
            if (HasErrors("LowerValue"))
                m_minimumTextBox.BackColor = InfoPanel.ErrorBorderColor;
            else 
                m_minimumTextBox.ResetBackColor();

            if (HasErrors("UpperValue"))
                m_maximumTextBox.BackColor = InfoPanel.ErrorBorderColor;
            else 
                m_maximumTextBox.ResetBackColor();
        }

        private bool HasErrors(string propertyName)
        {
            var errors = Property.GetErrors(propertyName);
            if (errors == null)
                return false;
            if (errors.OfType<string>().Any())
                return true;

            return false;
        }
        #endregion PropertyView

        #region Dispose

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        override protected void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion // Dispose

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_minimumTextBox = new AutoSubmitTextBox();
            this.m_maximumTextBox = new AutoSubmitTextBox();
            this.m_dividerLabel = new System.Windows.Forms.Label();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_layoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 8;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 4F));
            this.m_layoutPanel.Controls.Add(this.m_minimumTextBox, 2, 0);
            this.m_layoutPanel.Controls.Add(this.m_maximumTextBox, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_dividerLabel, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 6, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 5, 0);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 1;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_layoutPanel.Size = new System.Drawing.Size(178, 27);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_minimumTextBox
            // 
            this.m_minimumTextBox.AcceptsReturn = true;
            this.m_minimumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_minimumTextBox.Location = new System.Drawing.Point(100, 3);
            this.m_minimumTextBox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.m_minimumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_minimumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_minimumTextBox.Name = "m_minimumTextBox";
            this.m_minimumTextBox.Size = new System.Drawing.Size(4, 20);
            this.m_minimumTextBox.TabIndex = 7;
            this.m_minimumTextBox.Text = "50";
            this.m_minimumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_minimumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_minimumTextBox.TextSubmitted += new System.EventHandler(this.m_minimumTextBox_TextSubmitted);
            // 
            // m_maximumTextBox
            // 
            this.m_maximumTextBox.AcceptsReturn = true;
            this.m_maximumTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_maximumTextBox.Location = new System.Drawing.Point(119, 3);
            this.m_maximumTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.m_maximumTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_maximumTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_maximumTextBox.Name = "m_maximumTextBox";
            this.m_maximumTextBox.Size = new System.Drawing.Size(4, 20);
            this.m_maximumTextBox.TabIndex = 6;
            this.m_maximumTextBox.Text = "200";
            this.m_maximumTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_maximumTextBox.TimeInMilliSecondsForEvent = TimeInMilliSecondsForToolTipUpdate;
            this.m_maximumTextBox.TextSubmitted += new System.EventHandler(this.m_maximumTextBox_TextSubmitted);
            // 
            // m_dividerLabel
            // 
            this.m_dividerLabel.AutoSize = true;
            this.m_dividerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_dividerLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_dividerLabel.Location = new System.Drawing.Point(107, 0);
            this.m_dividerLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_dividerLabel.Name = "m_dividerLabel";
            this.m_dividerLabel.Size = new System.Drawing.Size(12, 27);
            this.m_dividerLabel.TabIndex = 5;
            this.m_dividerLabel.Text = "–";
            this.m_dividerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_propertyLabel
            // 
            this.m_propertyLabel.AutoSize = true;
            this.m_propertyLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_propertyLabel.Location = new System.Drawing.Point(22, 0);
            this.m_propertyLabel.Name = "m_propertyLabel";
            this.m_propertyLabel.Size = new System.Drawing.Size(75, 27);
            this.m_propertyLabel.TabIndex = 1;
            this.m_propertyLabel.Text = "Property Label";
            this.m_propertyLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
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
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(150, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 4;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(126, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 3;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
            // 
            // DoubleRangePropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "DoubleRangePropertyView";
            this.Size = new System.Drawing.Size(178, 27);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
