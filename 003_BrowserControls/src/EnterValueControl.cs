/*
 * A popup editor panel with a label, a right-aligned text box, and Apply and Cancel buttons. Apply
 * or Enter sets DialogResult to OK and closes the owning popup. Cancel or Escape closes it and
 * leaves the Cancel default. The background is a vertical white-to-blue gradient with a one-pixel
 * grey frame. ParentPopup must be assigned before the user can act, because every closing path
 * calls Close on it.
 */
namespace BrowserControls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Popup = PopupControl.Popup;

internal class EnterValueControl : UserControl
    {
        private PopupControl.Popup m_parentPopup;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public TextBox TextBox;
        private TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button m_cancelButton;
        private DefaultButton m_applyButton;

        #region Constructor & Destructor

        /// <summary>
        /// Starts as Cancel and only Apply or Enter change it to OK, so any other way of closing
        /// leaves Cancel.
        /// </summary>
        public DialogResult DialogResult = DialogResult.Cancel;

        public EnterValueControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button and key handlers call Close on this without a null check, so it has to be set
        /// before the control is shown.
        /// </summary>
        public Popup ParentPopup
        {
            get { return m_parentPopup; }
            set { m_parentPopup = value; }
        }

        #endregion
        #region Layout and background paint

        public SliderControl.Tracker Target { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            using (Brush b = new LinearGradientBrush(this.ClientRectangle, Color.White, Color.FromArgb(210, 217, 239),
                       LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(b, this.ClientRectangle);
            }

            using (var frame = new Pen(Color.FromArgb(118, 118, 118)))
            {
                var rectFrame = this.ClientRectangle;
                // DrawRectangle with a one-pixel pen covers Width + 1 by Height + 1 pixels, so
                // without this shrink the right and bottom edges would fall outside the client
                // area.
                rectFrame.Width--;
                rectFrame.Height--;
                e.Graphics.DrawRectangle(frame, rectFrame);
            }
        }

        #endregion

        #region keyboard and mouse events
        private void OnApplyClicked(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            ParentPopup.Close();
        }

        private void OnCancelClicked(object sender, EventArgs e)
        {
            ParentPopup.Close();
        }

        /// <summary>
        /// The key preview sees key-down messages meant for child controls such as the text box.
        /// This lets Enter and Escape close the popup while typing, and returning true stops the
        /// child from handling them.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message msg)
        {
            // Win32 message and virtual-key codes compared against msg.Msg and WParam.
            const int WM_KEYDOWN = 256;
            const int VK_RETURN = 13;
            const int VK_ESCAPE = 27;
            if (msg.Msg == WM_KEYDOWN)
                switch (msg.WParam.ToInt32())
                {
                    case VK_RETURN:
                        this.DialogResult = DialogResult.OK;
                        ParentPopup.Close();
                        return true;
                    case VK_ESCAPE:
                        ParentPopup.Close();
                        return true;
                }

            return base.ProcessKeyPreview(ref msg);
        }

        private void HandleTextboxKeyPress(object sender, KeyPressEventArgs e)
        {
            // Marks the Enter character as handled so the single-line text box does not act on it;
            // closing on Enter is done in ProcessKeyPreview.
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TextBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_applyButton = new DefaultButton();
            var label1 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();

            label1.AutoSize = true;
            label1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.SetColumnSpan(label1, 3);
            label1.Location = new System.Drawing.Point(3, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(64, 13);
            label1.TabIndex = 0;
            label1.Text = "Enter value:";

            this.tableLayoutPanel1.SetColumnSpan(this.TextBox, 3);
            this.TextBox.Location = new System.Drawing.Point(3, 16);
            this.TextBox.Name = "TextBox";
            this.TextBox.Size = new System.Drawing.Size(128, 20);
            this.TextBox.TabIndex = 1;
            this.TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.TextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleTextboxKeyPress);

            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new
                System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.m_cancelButton, 2, 2);
            this.tableLayoutPanel1.Controls.Add(label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.TextBox, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_applyButton, 1, 2);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(134, 68);
            this.tableLayoutPanel1.TabIndex = 5;

            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(
                System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.m_cancelButton.AutoSize = true;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(81, 42);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(50, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.OnCancelClicked);

            this.m_applyButton.AutoSize = true;
            this.m_applyButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_applyButton.Location = new System.Drawing.Point(25, 42);
            this.m_applyButton.Name = "m_applyButton";
            this.m_applyButton.Size = new System.Drawing.Size(50, 23);
            this.m_applyButton.TabIndex = 2;
            this.m_applyButton.Text = "Apply";
            this.m_applyButton.UseVisualStyleBackColor = true;
            this.m_applyButton.Click += new System.EventHandler(this.OnApplyClicked);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(140, 74);
            this.Name = "EnterValueControl";
            this.Padding = new System.Windows.Forms.Padding(3, 3, 0, 2);
            this.Size = new System.Drawing.Size(146, 80);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

/// <summary>
/// Setting the protected IsDefault flag makes the button draw with the default-button look; it does
/// not wire it to any form's AcceptButton.
/// </summary>
internal class DefaultButton : System.Windows.Forms.Button
{
    public DefaultButton()
    {
        this.IsDefault = true;
    }
}
}
