using System.ComponentModel;
using System.Windows.Forms;
using calnera.analysisui.settings;
using BrowserControls;

namespace calnera.vision.ui.wpf.deprecated
{
    partial class UnitRangeSettingPropertyView
    {
        private IContainer components = null;
        private TableLayoutPanel m_layoutPanel;
        private ComboBoxLight m_typeComboBox;
        protected ComboBoxLight m_unitComboBox;
        /// <summary>
        /// Protected so derived views can reach the value boxes and the unit combo.
        /// </summary>
        protected AutoSubmitTextBox m_minimumValueTextBox;
        private CheckBox m_activeStateCheckBox;
        private CheckBox m_toolCheckBoxButton;
        private Button m_lockButton;
        protected AutoSubmitTextBox m_maximumValueTextBox;
        private Label m_dividerLabel;
        private Label m_propertyLabel;

        /// <summary>
        /// Disposes designer components before the base control releases its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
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
            this.m_layoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_dividerLabel = new System.Windows.Forms.Label();
            this.m_lockButton = new System.Windows.Forms.Button();
            this.m_toolCheckBoxButton = new System.Windows.Forms.CheckBox();
            this.m_activeStateCheckBox = new System.Windows.Forms.CheckBox();
            this.m_typeComboBox = new BrowserControls.ComboBoxLight();
            this.m_minimumValueTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_maximumValueTextBox = new calnera.analysisui.settings.AutoSubmitTextBox();
            this.m_unitComboBox = new BrowserControls.ComboBoxLight();
            this.m_propertyLabel = new System.Windows.Forms.Label();
            this.m_layoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_layoutPanel
            // 
            this.m_layoutPanel.AutoSize = true;
            this.m_layoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_layoutPanel.ColumnCount = 9;
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize, 50F));
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_layoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 4F));
            this.m_layoutPanel.Controls.Add(this.m_dividerLabel, 4, 0);
            this.m_layoutPanel.Controls.Add(this.m_lockButton, 8, 0);
            this.m_layoutPanel.Controls.Add(this.m_toolCheckBoxButton, 7, 0);
            this.m_layoutPanel.Controls.Add(this.m_activeStateCheckBox, 0, 0);
            this.m_layoutPanel.Controls.Add(this.m_typeComboBox, 1, 0);
            this.m_layoutPanel.Controls.Add(this.m_propertyLabel, 2, 0);
            this.m_layoutPanel.Controls.Add(this.m_minimumValueTextBox, 3, 0);
            this.m_layoutPanel.Controls.Add(this.m_maximumValueTextBox, 5, 0);
            this.m_layoutPanel.Controls.Add(this.m_unitComboBox, 6, 0);
            this.m_layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.m_layoutPanel.Name = "m_layoutPanel";
            this.m_layoutPanel.RowCount = 1;
            this.m_layoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 27F));
            this.m_layoutPanel.Size = new System.Drawing.Size(233, 27);
            this.m_layoutPanel.TabIndex = 0;
            // 
            // m_dividerLabel
            // 
            this.m_dividerLabel.AutoSize = true;
            this.m_dividerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_dividerLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_dividerLabel.Location = new System.Drawing.Point(113, 0);
            this.m_dividerLabel.Margin = new System.Windows.Forms.Padding(0);
            this.m_dividerLabel.Name = "m_dividerLabel";
            this.m_dividerLabel.Size = new System.Drawing.Size(12, 27);
            this.m_dividerLabel.TabIndex = 3;
            this.m_dividerLabel.Text = "–";
            this.m_dividerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_lockButton
            // 
            this.m_lockButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_lockButton.Image = global::calnera.analysis.ui.Properties.Resources.Link;
            this.m_lockButton.Location = new System.Drawing.Point(205, 2);
            this.m_lockButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_lockButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_lockButton.Name = "m_lockButton";
            this.m_lockButton.Size = new System.Drawing.Size(22, 23);
            this.m_lockButton.TabIndex = 0;
            this.m_lockButton.UseVisualStyleBackColor = true;
            this.m_lockButton.Visible = false;
            // 
            // m_toolCheckBoxButton
            // 
            this.m_toolCheckBoxButton.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_toolCheckBoxButton.AutoSize = true;
            this.m_toolCheckBoxButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolCheckBoxButton.Image = global::calnera.analysis.ui.Properties.Resources.intensity_tool_icon_16;
            this.m_toolCheckBoxButton.Location = new System.Drawing.Point(181, 2);
            this.m_toolCheckBoxButton.Margin = new System.Windows.Forms.Padding(0, 2, 2, 3);
            this.m_toolCheckBoxButton.MaximumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.MinimumSize = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.Name = "m_toolCheckBoxButton";
            this.m_toolCheckBoxButton.Size = new System.Drawing.Size(22, 23);
            this.m_toolCheckBoxButton.TabIndex = 7;
            this.m_toolCheckBoxButton.UseVisualStyleBackColor = true;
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
            // m_typeComboBox
            // 
            this.m_typeComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_typeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_typeComboBox.FormattingEnabled = true;
            this.m_typeComboBox.Items.AddRange(new object[] {
            "Diameter",
            "Area",
            "Volume"});
            this.m_typeComboBox.Location = new System.Drawing.Point(25, 3);
            this.m_typeComboBox.Margin = new System.Windows.Forms.Padding(6, 3, 2, 3);
            this.m_typeComboBox.Name = "m_typeComboBox";
            this.m_typeComboBox.Size = new System.Drawing.Size(80, 21);
            this.m_typeComboBox.TabIndex = 1;
            this.m_typeComboBox.SelectedIndexChanged += new System.EventHandler(this.m_typeComboBox_SelectedIndexChanged);
            // 
            // m_minimumValueTextBox
            // 
            this.m_minimumValueTextBox.AcceptsReturn = true;
            this.m_minimumValueTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_minimumValueTextBox.Location = new System.Drawing.Point(109, 3);
            this.m_minimumValueTextBox.Margin = new System.Windows.Forms.Padding(2, 3, 0, 3);
            this.m_minimumValueTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_minimumValueTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_minimumValueTextBox.Name = "m_minimumValueTextBox";
            this.m_minimumValueTextBox.Size = new System.Drawing.Size(4, 20);
            this.m_minimumValueTextBox.TabIndex = 2;
            this.m_minimumValueTextBox.Text = "100";
            this.m_minimumValueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_minimumValueTextBox.TimeInMilliSecondsForEvent = PropertyView.TimeInMilliSecondsForToolTipUpdate;
            this.m_minimumValueTextBox.TextSubmitted += m_minimumValueTextBox_TextSubmitted;
            // 
            // m_maximumValueTextBox
            // 
            this.m_maximumValueTextBox.AcceptsReturn = true;
            this.m_maximumValueTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_maximumValueTextBox.Location = new System.Drawing.Point(125, 3);
            this.m_maximumValueTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 2, 3);
            this.m_maximumValueTextBox.MaximumSize = new System.Drawing.Size(0, 21);
            this.m_maximumValueTextBox.MinimumSize = new System.Drawing.Size(4, 21);
            this.m_maximumValueTextBox.Name = "m_maximumValueTextBox";
            this.m_maximumValueTextBox.Size = new System.Drawing.Size(4, 20);
            this.m_maximumValueTextBox.TabIndex = 4;
            this.m_maximumValueTextBox.Text = "1000";
            this.m_maximumValueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_maximumValueTextBox.TimeInMilliSecondsForEvent = PropertyView.TimeInMilliSecondsForToolTipUpdate;
            this.m_maximumValueTextBox.TextSubmitted += m_maximumValueTextBox_TextSubmitted;
            // 
            // m_unitComboBox
            // 
            this.m_unitComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_unitComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_unitComboBox.FormattingEnabled = true;
            this.m_unitComboBox.Items.AddRange(new object[] {
            "Diameter",
            "Area",
            "Volume"});
            this.m_unitComboBox.Location = new System.Drawing.Point(133, 3);
            this.m_unitComboBox.Margin = new System.Windows.Forms.Padding(2, 3, 3, 3);
            this.m_unitComboBox.MaximumSize = new System.Drawing.Size(45, 0);
            this.m_unitComboBox.MinimumSize = new System.Drawing.Size(45, 0);
            this.m_unitComboBox.Name = "m_unitComboBox";
            this.m_unitComboBox.Size = new System.Drawing.Size(45, 21);
            this.m_unitComboBox.TabIndex = 6;
            this.m_unitComboBox.SelectedIndexChanged += m_UnitComboBox_SelectedIndexChanged;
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
            // UnitRangeSettingPropertyView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoSize = true;
            this.Controls.Add(this.m_layoutPanel);
            this.Name = "UnitRangeSettingPropertyView";
            this.Size = new System.Drawing.Size(233, 27);
            this.m_layoutPanel.ResumeLayout(false);
            this.m_layoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
