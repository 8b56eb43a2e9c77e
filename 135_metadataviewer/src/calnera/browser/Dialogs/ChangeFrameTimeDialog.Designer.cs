namespace calnera.browser.Dialogs
{
    partial class ChangeFrameTimeDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.DateTimePicker m_datePicker;
        private System.Windows.Forms.DateTimePicker m_timePicker;
        private System.Windows.Forms.CheckBox m_shiftAllCheckBox;
        private System.Windows.Forms.NumericUpDown m_millisecUpDown;
        private System.Windows.Forms.Label m_delta;
        private System.Windows.Forms.Label m_deltaLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_deltaLabel = new System.Windows.Forms.Label();
            this.m_datePicker = new System.Windows.Forms.DateTimePicker();
            this.m_timePicker = new System.Windows.Forms.DateTimePicker();
            this.m_shiftAllCheckBox = new System.Windows.Forms.CheckBox();
            this.m_millisecUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_delta = new System.Windows.Forms.Label();
            System.Windows.Forms.Label dateLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label timeLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label hoursLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label millisecLabel = new System.Windows.Forms.Label();
            BrowserControls.MainInstruction mainInstruction = new BrowserControls.MainInstruction();
            BrowserControls.DialogButtonPanel dialogButtonPanel = new BrowserControls.DialogButtonPanel();
            System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
            dialogButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_millisecUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // dateLabel
            // 
            dateLabel.AutoSize = true;
            dateLabel.Location = new System.Drawing.Point(9, 59);
            dateLabel.Name = "dateLabel";
            dateLabel.Size = new System.Drawing.Size(30, 13);
            dateLabel.TabIndex = 1;
            dateLabel.Text = "Date";
            // 
            // timeLabel
            // 
            timeLabel.AutoSize = true;
            timeLabel.Location = new System.Drawing.Point(9, 84);
            timeLabel.Name = "timeLabel";
            timeLabel.Size = new System.Drawing.Size(30, 13);
            timeLabel.TabIndex = 3;
            timeLabel.Text = "Time";
            // 
            // hoursLabel
            // 
            hoursLabel.AutoSize = true;
            hoursLabel.Location = new System.Drawing.Point(125, 84);
            hoursLabel.Name = "hoursLabel";
            hoursLabel.Size = new System.Drawing.Size(82, 13);
            hoursLabel.TabIndex = 5;
            hoursLabel.Text = "hour:minute:sec";
            // 
            // millisecLabel
            // 
            millisecLabel.AutoSize = true;
            millisecLabel.Location = new System.Drawing.Point(266, 83);
            millisecLabel.Name = "millisecLabel";
            millisecLabel.Size = new System.Drawing.Size(40, 13);
            millisecLabel.TabIndex = 7;
            millisecLabel.Text = "millisec";
            // 
            // m_mainInstruction
            // 
            mainInstruction.BackColor = System.Drawing.SystemColors.Window;
            mainInstruction.Dock = System.Windows.Forms.DockStyle.Top;
            mainInstruction.Location = new System.Drawing.Point(0, 0);
            mainInstruction.Name = "m_mainInstruction";
            mainInstruction.Padding = new System.Windows.Forms.Padding(10);
            mainInstruction.Size = new System.Drawing.Size(419, 41);
            mainInstruction.TabIndex = 0;
            mainInstruction.Text = "Adjust the timestamp for the selected time point.";
            // 
            // dialogButtonPanel
            // 
            dialogButtonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
            dialogButtonPanel.Controls.Add(cancelButton);
            dialogButtonPanel.Controls.Add(okButton);
            dialogButtonPanel.Location = new System.Drawing.Point(0, 174);
            dialogButtonPanel.Name = "dialogButtonPanel";
            dialogButtonPanel.Size = new System.Drawing.Size(419, 43);
            dialogButtonPanel.TabIndex = 11;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(321, 10);
            cancelButton.Margin = new System.Windows.Forms.Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(238, 10);
            okButton.Margin = new System.Windows.Forms.Padding(8);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 0;
            okButton.Text = "Adjust";
            // 
            // m_deltaLabel
            // 
            this.m_deltaLabel.AutoSize = true;
            this.m_deltaLabel.Location = new System.Drawing.Point(12, 115);
            this.m_deltaLabel.Name = "m_deltaLabel";
            this.m_deltaLabel.Size = new System.Drawing.Size(175, 13);
            this.m_deltaLabel.TabIndex = 8;
            this.m_deltaLabel.Text = "Resulting delta to the current value:";
            // 
            // m_datePicker
            // 
            this.m_datePicker.CustomFormat = "MMM'/'dd'/'yyyy";
            this.m_datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_datePicker.Location = new System.Drawing.Point(45, 55);
            this.m_datePicker.MaxDate = new System.DateTime(2099, 12, 31, 0, 0, 0, 0);
            this.m_datePicker.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.m_datePicker.Name = "m_datePicker";
            this.m_datePicker.Size = new System.Drawing.Size(118, 20);
            this.m_datePicker.TabIndex = 2;
            this.m_datePicker.ValueChanged += new System.EventHandler(this.DatePicker_ValueChanged);
            // 
            // m_timePicker
            // 
            this.m_timePicker.CustomFormat = "HH':'mm':'ss";
            this.m_timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_timePicker.Location = new System.Drawing.Point(45, 81);
            this.m_timePicker.MaxDate = new System.DateTime(2099, 12, 31, 0, 0, 0, 0);
            this.m_timePicker.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
            this.m_timePicker.Name = "m_timePicker";
            this.m_timePicker.ShowUpDown = true;
            this.m_timePicker.Size = new System.Drawing.Size(74, 20);
            this.m_timePicker.TabIndex = 4;
            this.m_timePicker.ValueChanged += new System.EventHandler(this.DatePicker_ValueChanged);
            // 
            // m_shiftAllCheckBox
            // 
            this.m_shiftAllCheckBox.AutoSize = true;
            this.m_shiftAllCheckBox.Location = new System.Drawing.Point(12, 148);
            this.m_shiftAllCheckBox.Name = "m_shiftAllCheckBox";
            this.m_shiftAllCheckBox.Size = new System.Drawing.Size(224, 17);
            this.m_shiftAllCheckBox.TabIndex = 10;
            this.m_shiftAllCheckBox.Text = "Time-shift all other time points accordingly.";
            this.m_shiftAllCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_millisecUpDown
            // 
            this.m_millisecUpDown.Location = new System.Drawing.Point(213, 81);
            this.m_millisecUpDown.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.m_millisecUpDown.Name = "m_millisecUpDown";
            this.m_millisecUpDown.Size = new System.Drawing.Size(47, 20);
            this.m_millisecUpDown.TabIndex = 6;
            this.m_millisecUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_millisecUpDown.ValueChanged += new System.EventHandler(this.DatePicker_ValueChanged);
            // 
            // m_delta
            // 
            this.m_delta.AutoSize = true;
            this.m_delta.Location = new System.Drawing.Point(185, 115);
            this.m_delta.Name = "m_delta";
            this.m_delta.Size = new System.Drawing.Size(47, 13);
            this.m_delta.TabIndex = 9;
            this.m_delta.Text = "+ 2 days";
            // 
            // ChangeFrameTimeDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(419, 217);
            this.Controls.Add(this.m_delta);
            this.Controls.Add(this.m_deltaLabel);
            this.Controls.Add(millisecLabel);
            this.Controls.Add(this.m_millisecUpDown);
            this.Controls.Add(hoursLabel);
            this.Controls.Add(timeLabel);
            this.Controls.Add(dateLabel);
            this.Controls.Add(this.m_shiftAllCheckBox);
            this.Controls.Add(this.m_timePicker);
            this.Controls.Add(mainInstruction);
            this.Controls.Add(dialogButtonPanel);
            this.Controls.Add(this.m_datePicker);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangeFrameTimeDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Set Time";
            dialogButtonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_millisecUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
