namespace calnera.data.transformation.control.interaction
{
    partial class SliderTextBoxControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_sliderControl = new BrowserControls.SliderControl();
            this.m_textBox = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_resetButton = new System.Windows.Forms.Button();
            this.m_label = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_sliderControl
            // 
            this.m_sliderControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_sliderControl.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.m_sliderControl.IsEditEnabled = true;
            this.m_sliderControl.LeftValue = 0;
            this.m_sliderControl.Location = new System.Drawing.Point(48, 0);
            this.m_sliderControl.Name = "m_sliderControl";
            this.m_sliderControl.RightValue = 10;
            this.m_sliderControl.Size = new System.Drawing.Size(228, 37);
            this.m_sliderControl.TabIndex = 1;
            this.m_sliderControl.ValueToLabelConversion = null;
            this.m_sliderControl.ValueChanged += new System.EventHandler(this.onSliderControlValueChanged);
            this.m_sliderControl.ValueChanging += new System.EventHandler(this.onSliderControlValueChanging);
            // 
            // m_textBox
            // 
            this.m_textBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_textBox.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_textBox.Location = new System.Drawing.Point(48, 37);
            this.m_textBox.Name = "m_textBox";
            this.m_textBox.Size = new System.Drawing.Size(228, 13);
            this.m_textBox.TabIndex = 2;
            this.m_textBox.Text = "100";
            this.m_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.m_textBox.GotFocus += new System.EventHandler(this.onTextBoxMouseOver);
            this.m_textBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.onTextBoxKeyDown);
            this.m_textBox.Leave += new System.EventHandler(this.onTextBoxChanged);
            this.m_textBox.MouseEnter += new System.EventHandler(this.onTextBoxMouseOver);
            this.m_textBox.MouseLeave += new System.EventHandler(this.onTextBoxMouseLeave);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_resetButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(276, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(24, 50);
            this.panel1.TabIndex = 3;
            // 
            // m_resetButton
            // 
            this.m_resetButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_resetButton.Image = global::calnera.data.transformation.Properties.Resources.reset;
            this.m_resetButton.Location = new System.Drawing.Point(1, 15);
            this.m_resetButton.Name = "m_resetButton";
            this.m_resetButton.Size = new System.Drawing.Size(22, 22);
            this.m_resetButton.TabIndex = 0;
            this.m_resetButton.UseVisualStyleBackColor = true;
            this.m_resetButton.Click += new System.EventHandler(this.onResetButtonClicked);
            // 
            // m_label
            // 
            this.m_label.AutoSize = true;
            this.m_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_label.Location = new System.Drawing.Point(3, 0);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(42, 50);
            this.m_label.TabIndex = 0;
            this.m_label.Text = "Range:";
            this.m_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_label.UseMnemonic = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.m_label, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(48, 50);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // SliderTextBoxControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_sliderControl);
            this.Controls.Add(this.m_textBox);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(300, 50);
            this.Name = "SliderTextBoxControl";
            this.Size = new System.Drawing.Size(300, 50);
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private BrowserControls.SliderControl m_sliderControl;
        private System.Windows.Forms.TextBox m_textBox;
        private System.Drawing.Color m_textBgColor;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button m_resetButton;
        private System.Windows.Forms.Label m_label;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
