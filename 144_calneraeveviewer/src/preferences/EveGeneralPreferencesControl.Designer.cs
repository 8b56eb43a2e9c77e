namespace calnera.eveviewer.preferences
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using BrowserControls;

    /// <summary>
    /// 4D Viewer general preferences window.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    internal partial class EveGeneralPreferencesControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private ToolTip m_tooltips;
        
		private System.Windows.Forms.Label brandingLabel;
        private System.Windows.Forms.CheckBox m_showBranding;
        private System.Windows.Forms.CheckBox m_FancyCameraIndicator;
        private BrowserControls.SafeComboBox m_inputMapping;
        
		private MainInstruction generalHeader;
        private MainInstruction objectSettingsHeader;
        private System.Windows.Forms.CheckBox m_CorRotation;
        private System.Windows.Forms.Button m_backgroundColor;
        private System.Windows.Forms.CheckBox m_backgroundGradient;
        private NumericUpDown m_Translucency;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.generalHeader = new BrowserControls.MainInstruction();
            this.brandingLabel = new System.Windows.Forms.Label();
            this.m_showBranding = new System.Windows.Forms.CheckBox();
            this.m_FancyCameraIndicator = new System.Windows.Forms.CheckBox();
            this.m_CorRotation = new System.Windows.Forms.CheckBox();
            this.m_inputMapping = new BrowserControls.SafeComboBox();
            this.m_backgroundColor = new System.Windows.Forms.Button();
            this.m_backgroundGradient = new System.Windows.Forms.CheckBox();
            this.objectSettingsHeader = new BrowserControls.MainInstruction();
            this.m_Translucency = new System.Windows.Forms.NumericUpDown();
            this.m_tooltips = new System.Windows.Forms.ToolTip(this.components);
            System.Windows.Forms.TableLayoutPanel table = new System.Windows.Forms.TableLayoutPanel();
            System.Windows.Forms.FlowLayoutPanel brandingButtons = new System.Windows.Forms.FlowLayoutPanel();
            System.Windows.Forms.Label cameraLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label corLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Panel corPanel = new System.Windows.Forms.Panel();
            System.Windows.Forms.Label inputLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label backgroundLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label transparencyLabel = new System.Windows.Forms.Label();
            table.SuspendLayout();
            corPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_Translucency)).BeginInit();
            this.SuspendLayout();
            // 
            // table
            // 
            table.AutoSize = true;
            table.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            table.Controls.Add(this.generalHeader, 0, 0);
            table.Controls.Add(this.brandingLabel, 0, 1);
            table.Controls.Add(this.m_showBranding, 1, 1);
            table.Controls.Add(brandingButtons, 1, 3);
            table.Controls.Add(cameraLabel, 0, 4);
            table.Controls.Add(this.m_FancyCameraIndicator, 1, 4);
            table.Controls.Add(corLabel, 0, 5);
            table.Controls.Add(corPanel, 1, 5);
            table.Controls.Add(inputLabel, 0, 6);
            table.Controls.Add(this.m_inputMapping, 1, 6);
            table.Controls.Add(backgroundLabel, 0, 7);
            table.Controls.Add(this.m_backgroundColor, 1, 7);
            table.Controls.Add(this.m_backgroundGradient, 1, 8);
            table.Controls.Add(this.objectSettingsHeader, 0, 10);
            table.Controls.Add(transparencyLabel, 0, 11);
            table.Controls.Add(this.m_Translucency, 1, 11);
            table.Dock = System.Windows.Forms.DockStyle.Fill;
            table.Location = new System.Drawing.Point(0, 0);
            table.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            table.Name = "table";
            table.Padding = new System.Windows.Forms.Padding(9, 9, 9, 9);
            table.RowCount = 15;
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 6F));
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            table.Size = new System.Drawing.Size(700, 462);
            table.TabIndex = 0;
            // 
            // generalHeader
            // 
            this.generalHeader.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.generalHeader.AutoSize = true;
            table.SetColumnSpan(this.generalHeader, 2);
            this.generalHeader.Location = new System.Drawing.Point(9, 16);
            this.generalHeader.Margin = new System.Windows.Forms.Padding(0, 7, 0, 3);
            this.generalHeader.Name = "generalHeader";
            this.generalHeader.Size = new System.Drawing.Size(124, 21);
            this.generalHeader.TabIndex = 0;
            this.generalHeader.Text = "General Settings";
            // 
            // brandingLabel
            // 
            this.brandingLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.brandingLabel.AutoSize = true;
            this.brandingLabel.Location = new System.Drawing.Point(13, 45);
            this.brandingLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.brandingLabel.Name = "brandingLabel";
            this.brandingLabel.Size = new System.Drawing.Size(94, 15);
            this.brandingLabel.TabIndex = 0;
            this.brandingLabel.Text = "Branding Image:";
            // 
            // m_showBranding
            // 
            this.m_showBranding.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_showBranding.AutoSize = true;
            this.m_showBranding.Location = new System.Drawing.Point(177, 43);
            this.m_showBranding.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_showBranding.Name = "m_showBranding";
            this.m_showBranding.Size = new System.Drawing.Size(142, 19);
            this.m_showBranding.TabIndex = 2;
            this.m_showBranding.Text = "Show branding image";
            this.m_showBranding.UseVisualStyleBackColor = true;
            // 
            // brandingButtons
            // 
            brandingButtons.Anchor = System.Windows.Forms.AnchorStyles.Right;
            brandingButtons.AutoSize = true;
            brandingButtons.Location = new System.Drawing.Point(691, 65);
            brandingButtons.Margin = new System.Windows.Forms.Padding(0);
            brandingButtons.Name = "brandingButtons";
            brandingButtons.Size = new System.Drawing.Size(0, 0);
            brandingButtons.TabIndex = 8;
            // 
            // cameraLabel
            // 
            cameraLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            cameraLabel.AutoSize = true;
            cameraLabel.Location = new System.Drawing.Point(13, 70);
            cameraLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            cameraLabel.Name = "cameraLabel";
            cameraLabel.Size = new System.Drawing.Size(96, 15);
            cameraLabel.TabIndex = 35;
            cameraLabel.Text = "Camera Options:";
            // 
            // m_FancyCameraIndicator
            // 
            this.m_FancyCameraIndicator.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_FancyCameraIndicator.AutoSize = true;
            this.m_FancyCameraIndicator.Location = new System.Drawing.Point(177, 68);
            this.m_FancyCameraIndicator.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_FancyCameraIndicator.Name = "m_FancyCameraIndicator";
            this.m_FancyCameraIndicator.Size = new System.Drawing.Size(224, 19);
            this.m_FancyCameraIndicator.TabIndex = 3;
            this.m_FancyCameraIndicator.Text = "Show indicator for off-center rotation";
            this.m_FancyCameraIndicator.UseVisualStyleBackColor = true;
            // 
            // corLabel
            // 
            corLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            corLabel.AutoSize = true;
            corLabel.Location = new System.Drawing.Point(13, 96);
            corLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            corLabel.Name = "corLabel";
            corLabel.Size = new System.Drawing.Size(142, 15);
            corLabel.TabIndex = 41;
            corLabel.Text = "Set Center of Rotation by:";
            // 
            // corPanel
            // 
            corPanel.AutoSize = true;
            corPanel.Controls.Add(this.m_CorRotation);
            corPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            corPanel.Location = new System.Drawing.Point(173, 90);
            corPanel.Margin = new System.Windows.Forms.Padding(0);
            corPanel.Name = "corPanel";
            corPanel.Size = new System.Drawing.Size(518, 27);
            corPanel.TabIndex = 42;
            // 
            // m_CorRotation
            // 
            this.m_CorRotation.AutoSize = true;
            this.m_CorRotation.Location = new System.Drawing.Point(5, 5);
            this.m_CorRotation.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_CorRotation.Name = "m_CorRotation";
            this.m_CorRotation.Size = new System.Drawing.Size(71, 19);
            this.m_CorRotation.TabIndex = 0;
            this.m_CorRotation.Text = "Rotation";
            this.m_CorRotation.UseVisualStyleBackColor = true;
            // 
            // inputLabel
            // 
            inputLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            inputLabel.AutoSize = true;
            inputLabel.Location = new System.Drawing.Point(13, 124);
            inputLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            inputLabel.Name = "inputLabel";
            inputLabel.Size = new System.Drawing.Size(89, 15);
            inputLabel.TabIndex = 1;
            inputLabel.Text = "Input Mapping:";
            // 
            // m_inputMapping
            // 
            this.m_inputMapping.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_inputMapping.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_inputMapping.FormattingEnabled = true;
            this.m_inputMapping.Items.AddRange(new object[] {
            "QWERTZ",
            "QWERTY",
            "AZERTY"});
            this.m_inputMapping.Location = new System.Drawing.Point(177, 120);
            this.m_inputMapping.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_inputMapping.Name = "m_inputMapping";
            this.m_inputMapping.Size = new System.Drawing.Size(163, 23);
            this.m_inputMapping.TabIndex = 14;
            // 
            // backgroundLabel
            // 
            backgroundLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            backgroundLabel.AutoSize = true;
            backgroundLabel.Location = new System.Drawing.Point(13, 155);
            backgroundLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            backgroundLabel.Name = "backgroundLabel";
            backgroundLabel.Size = new System.Drawing.Size(74, 15);
            backgroundLabel.TabIndex = 1;
            backgroundLabel.Text = "Background:";
            // 
            // m_backgroundColor
            // 
            this.m_backgroundColor.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_backgroundColor.Location = new System.Drawing.Point(177, 149);
            this.m_backgroundColor.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_backgroundColor.Name = "m_backgroundColor";
            this.m_backgroundColor.Size = new System.Drawing.Size(88, 27);
            this.m_backgroundColor.TabIndex = 43;
            this.m_backgroundColor.UseVisualStyleBackColor = true;
            this.m_backgroundColor.Click += new System.EventHandler(this.m_backgroundColor_Click);
            // 
            // m_backgroundGradient
            // 
            this.m_backgroundGradient.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_backgroundGradient.AutoSize = true;
            this.m_backgroundGradient.Location = new System.Drawing.Point(177, 182);
            this.m_backgroundGradient.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_backgroundGradient.Name = "m_backgroundGradient";
            this.m_backgroundGradient.Size = new System.Drawing.Size(93, 19);
            this.m_backgroundGradient.TabIndex = 44;
            this.m_backgroundGradient.Text = "Use Gradient";
            this.m_backgroundGradient.UseVisualStyleBackColor = true;
            // 
            // objectSettingsHeader
            // 
            this.objectSettingsHeader.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.objectSettingsHeader.AutoSize = true;
            table.SetColumnSpan(this.objectSettingsHeader, 2);
            this.objectSettingsHeader.Location = new System.Drawing.Point(9, 217);
            this.objectSettingsHeader.Margin = new System.Windows.Forms.Padding(0, 7, 0, 3);
            this.objectSettingsHeader.Name = "objectSettingsHeader";
            this.objectSettingsHeader.Size = new System.Drawing.Size(115, 21);
            this.objectSettingsHeader.TabIndex = 36;
            this.objectSettingsHeader.Text = "Object Settings";
            // 
            // transparencyLabel
            // 
            transparencyLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            transparencyLabel.AutoSize = true;
            transparencyLabel.Location = new System.Drawing.Point(13, 248);
            transparencyLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            transparencyLabel.Name = "transparencyLabel";
            transparencyLabel.Size = new System.Drawing.Size(156, 15);
            transparencyLabel.TabIndex = 37;
            transparencyLabel.Text = "Max. Levels of Translucency:";
            // 
            // m_Translucency
            // 
            this.m_Translucency.Location = new System.Drawing.Point(177, 244);
            this.m_Translucency.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.m_Translucency.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.m_Translucency.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.m_Translucency.Name = "m_Translucency";
            this.m_Translucency.Size = new System.Drawing.Size(59, 23);
            this.m_Translucency.TabIndex = 40;
            this.m_Translucency.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // EveGeneralPreferencesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(500, 350);
            this.Controls.Add(table);
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "EveGeneralPreferencesControl";
            this.Size = new System.Drawing.Size(700, 462);
            table.ResumeLayout(false);
            table.PerformLayout();
            corPanel.ResumeLayout(false);
            corPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_Translucency)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
