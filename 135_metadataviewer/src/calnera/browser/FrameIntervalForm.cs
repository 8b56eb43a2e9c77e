/*
 * Dialog for entering a time span through separate day, hour, minute, second and millisecond
 * spinners, with a caller-supplied message shown below them. A caller sets Interval and UserInfo,
 * shows the form, and reads Interval back after an OK result. The OK and Cancel buttons close the
 * form through their DialogResult values.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.browser
{
    public class FrameIntervalForm : Form
    {
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flowLayoutPanel1;
        private NumericUpDown _daysUpDown;
        private NumericUpDown _hoursUpDown;
        private NumericUpDown _minutesUpDown;
        private NumericUpDown _secondsUpDown;
        private NumericUpDown _millisecondsUpDown;
        private Label _affectedLabel;

        public FrameIntervalForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text of the bottom-docked label, which by default says that no time point will be
        /// affected.
        /// </summary>
        public string UserInfo
        {
            get { return _affectedLabel.Text; }
            set { _affectedLabel.Text = value; }
        }

        public TimeSpan Interval
        {
            // Rebuilds the span from the spinners; for example, 1 day and 30 ms gives
            // TimeSpan(1,0,0,0,30), and each spinner's maximum keeps its Int32 conversion in
            // range.
            get { return new TimeSpan(Convert.ToInt32(_daysUpDown.Value),
                Convert.ToInt32(_hoursUpDown.Value),
                Convert.ToInt32(_minutesUpDown.Value),
                Convert.ToInt32(_secondsUpDown.Value),
                Convert.ToInt32(_millisecondsUpDown.Value)); }
            set
            {
                // A spinner rejects any component outside its range, such as 400 days (above the
                // maximum of 365) or a negative part (below zero); all spinners then fall back to
                // exactly one second.
                try
                {
                    _daysUpDown.Value = value.Days;
                    _hoursUpDown.Value = value.Hours;
                    _minutesUpDown.Value = value.Minutes;
                    _secondsUpDown.Value = value.Seconds;
                    _millisecondsUpDown.Value = value.Milliseconds;
                }
                catch (ArgumentOutOfRangeException)
                {
                    _daysUpDown.Value = 0;
                    _hoursUpDown.Value = 0;
                    _minutesUpDown.Value = 0;
                    _secondsUpDown.Value = 1;
                    _millisecondsUpDown.Value = 0;
                }
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            flowLayoutPanel1 = new FlowLayoutPanel();
            _daysUpDown = new NumericUpDown();
            _hoursUpDown = new NumericUpDown();
            _minutesUpDown = new NumericUpDown();
            _secondsUpDown = new NumericUpDown();
            _millisecondsUpDown = new NumericUpDown();
            _affectedLabel = new Label();
            Label label1 = new Label();
            Label label2 = new Label();
            Label label3 = new Label();
            Label label4 = new Label();
            Label label5 = new Label();
            BrowserControls.MainInstruction mainInstruction = new BrowserControls.MainInstruction();
            BrowserControls.DialogButtonPanel dialogButtonPanel = new BrowserControls.DialogButtonPanel();
            Button cancelButton = new Button();
            Button okButton = new Button();
            flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(_daysUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_hoursUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_minutesUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_secondsUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_millisecondsUpDown)).BeginInit();
            dialogButtonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Dock = System.Windows.Forms.DockStyle.Left;
            label1.Location = new System.Drawing.Point(73, 10);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(13, 26);
            label1.TabIndex = 1;
            label1.Text = "d";
            label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Dock = System.Windows.Forms.DockStyle.Left;
            label2.Location = new System.Drawing.Point(142, 10);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(13, 26);
            label2.TabIndex = 3;
            label2.Text = "h";
            label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Dock = System.Windows.Forms.DockStyle.Left;
            label3.Location = new System.Drawing.Point(211, 10);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(23, 26);
            label3.TabIndex = 5;
            label3.Text = "min";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Dock = System.Windows.Forms.DockStyle.Left;
            label4.Location = new System.Drawing.Point(290, 10);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(12, 26);
            label4.TabIndex = 7;
            label4.Text = "s";
            label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Dock = System.Windows.Forms.DockStyle.Left;
            label5.Location = new System.Drawing.Point(368, 10);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(20, 26);
            label5.TabIndex = 9;
            label5.Text = "ms";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mainInstruction
            // 
            mainInstruction.BackColor = System.Drawing.SystemColors.Window;
            mainInstruction.Dock = System.Windows.Forms.DockStyle.Top;
            mainInstruction.Location = new System.Drawing.Point(0, 0);
            mainInstruction.Name = "m_mainInstruction";
            mainInstruction.Padding = new System.Windows.Forms.Padding(10);
            mainInstruction.Size = new System.Drawing.Size(441, 41);
            mainInstruction.TabIndex = 4;
            mainInstruction.Text = "Specify the time span between each two time points.";
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.Controls.Add(_daysUpDown);
            flowLayoutPanel1.Controls.Add(label1);
            flowLayoutPanel1.Controls.Add(_hoursUpDown);
            flowLayoutPanel1.Controls.Add(label2);
            flowLayoutPanel1.Controls.Add(_minutesUpDown);
            flowLayoutPanel1.Controls.Add(label3);
            flowLayoutPanel1.Controls.Add(_secondsUpDown);
            flowLayoutPanel1.Controls.Add(label4);
            flowLayoutPanel1.Controls.Add(_millisecondsUpDown);
            flowLayoutPanel1.Controls.Add(label5);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 41);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(10);
            flowLayoutPanel1.Size = new System.Drawing.Size(441, 46);
            flowLayoutPanel1.TabIndex = 1;
            // 
            // _daysUpDown
            // 
            _daysUpDown.Location = new System.Drawing.Point(20, 13);
            _daysUpDown.Margin = new System.Windows.Forms.Padding(10, 3, 0, 3);
            _daysUpDown.Maximum = new decimal(new int[] {365,
            0,
            0,
            0});
            _daysUpDown.Name = "_daysUpDown";
            _daysUpDown.Size = new System.Drawing.Size(50, 20);
            _daysUpDown.TabIndex = 0;
            // 
            // _hoursUpDown
            // 
            _hoursUpDown.Location = new System.Drawing.Point(99, 13);
            _hoursUpDown.Margin = new System.Windows.Forms.Padding(10, 3, 0, 3);
            _hoursUpDown.Maximum = new decimal(new int[] {23,
            0,
            0,
            0});
            _hoursUpDown.Name = "_hoursUpDown";
            _hoursUpDown.Size = new System.Drawing.Size(40, 20);
            _hoursUpDown.TabIndex = 2;
            // 
            // _minutesUpDown
            // 
            _minutesUpDown.Location = new System.Drawing.Point(168, 13);
            _minutesUpDown.Margin = new System.Windows.Forms.Padding(10, 3, 0, 3);
            _minutesUpDown.Maximum = new decimal(new int[] {59,
            0,
            0,
            0});
            _minutesUpDown.Name = "_minutesUpDown";
            _minutesUpDown.Size = new System.Drawing.Size(40, 20);
            _minutesUpDown.TabIndex = 4;
            // 
            // _secondsUpDown
            // 
            _secondsUpDown.Location = new System.Drawing.Point(247, 13);
            _secondsUpDown.Margin = new System.Windows.Forms.Padding(10, 3, 0, 3);
            _secondsUpDown.Maximum = new decimal(new int[] {59,
            0,
            0,
            0});
            _secondsUpDown.Name = "_secondsUpDown";
            _secondsUpDown.Size = new System.Drawing.Size(40, 20);
            _secondsUpDown.TabIndex = 6;
            // 
            // _millisecondsUpDown
            // 
            _millisecondsUpDown.Location = new System.Drawing.Point(315, 13);
            _millisecondsUpDown.Margin = new System.Windows.Forms.Padding(10, 3, 0, 3);
            _millisecondsUpDown.Maximum = new decimal(new int[] {999,
            0,
            0,
            0});
            _millisecondsUpDown.Name = "_millisecondsUpDown";
            _millisecondsUpDown.Size = new System.Drawing.Size(50, 20);
            _millisecondsUpDown.TabIndex = 8;
            // 
            // _affectedLabel
            // 
            _affectedLabel.AutoSize = true;
            _affectedLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            _affectedLabel.Location = new System.Drawing.Point(0, 115);
            _affectedLabel.Name = "_affectedLabel";
            _affectedLabel.Padding = new System.Windows.Forms.Padding(15, 0, 10, 10);
            _affectedLabel.Size = new System.Drawing.Size(171, 23);
            _affectedLabel.TabIndex = 2;
            _affectedLabel.Text = "No time point will be affected.";
            // 
            // dialogButtonPanel
            // 
            dialogButtonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
            dialogButtonPanel.Controls.Add(cancelButton);
            dialogButtonPanel.Controls.Add(okButton);
            dialogButtonPanel.Location = new System.Drawing.Point(0, 138);
            dialogButtonPanel.Name = "dialogButtonPanel";
            dialogButtonPanel.Size = new System.Drawing.Size(441, 43);
            dialogButtonPanel.TabIndex = 12;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(343, 10);
            cancelButton.Margin = new System.Windows.Forms.Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(260, 10);
            okButton.Margin = new System.Windows.Forms.Padding(8);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 0;
            okButton.Text = "OK";
            // 
            // FrameIntervalForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(441, 181);
            Controls.Add(_affectedLabel);
            Controls.Add(dialogButtonPanel);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(mainInstruction);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Name = "FrameIntervalForm";
            ShowIcon = false;
            Text = "Set Time Interval";
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(_daysUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_hoursUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_minutesUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_secondsUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_millisecondsUpDown)).EndInit();
            dialogButtonPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
