/*
 * Wraps a caller-supplied settings control in a dialog with a single Close button, and lets the
 * caller set the control's horizontal and vertical correction limits through reflection. The
 * constructor must run first, because SetMaxCorrectionRange reads the control back from the
 * content panel. A help request opens the Importer topic.
 */
#nullable disable

namespace importhandler.dialogs
{
    internal class AlignmentPropertiesDialog : System.Windows.Forms.Form
    {
        public
        AlignmentPropertiesDialog(System.Windows.Forms.Control settingsControl)
        {
            InitializeComponent();

            // Docking it to fill makes the control resize along with the dialog.
            settingsControl.Dock = System.Windows.Forms.DockStyle.Fill;

            m_content.Controls.Add(settingsControl);
        }

        public
        void
        SetMaxCorrectionRange(int x, int y)
        {
            // The constructor added this control as the panel's only child, so index 0 refers to
            // it.
            System.Windows.Forms.Control settingsControl = m_content.Controls[0];

            System.Reflection.PropertyInfo hMaxProp = settingsControl.GetType().GetProperty("MaxHCorrectionRange");
            System.Reflection.PropertyInfo vMaxProp = settingsControl.GetType().GetProperty("MaxVCorrectionRange");

            // A control without one of these properties is skipped for that axis; SetValue boxes
            // the int, so the property has to accept an int.
            if (hMaxProp != null)
            {
                hMaxProp.SetValue(settingsControl, x, null);
            }

            if (vMaxProp != null)
            {
                vMaxProp.SetValue(settingsControl, y, null);
            }

            // This runs after both limits are set, so the control refreshes once with the new
            // values; Invoke passes no arguments, so the method must take none.
            var updateAdjustControl = settingsControl.GetType().GetMethod("updateAdjustControls");

            if (updateAdjustControl != null)
            {
                updateAdjustControl.Invoke(settingsControl, null);
            }
        }

        protected override
            void
        OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(HelpIds.Importer);
            // Marking the event handled keeps the help request from reaching parent controls.
            hevent.Handled = true;
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.buttonPanel = new BrowserControls.DialogButtonPanel();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_content = new System.Windows.Forms.Panel();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.m_okButton);
            this.buttonPanel.Location = new System.Drawing.Point(0, 328);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(606, 43);
            this.buttonPanel.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(508, 10);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "Close";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_content
            // 
            this.m_content.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_content.Location = new System.Drawing.Point(0, 0);
            this.m_content.Name = "m_content";
            this.m_content.Size = new System.Drawing.Size(606, 328);
            this.m_content.TabIndex = 2;
            // 
            // AlignmentPropertiesDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.ClientSize = new System.Drawing.Size(606, 371);
            this.Controls.Add(this.m_content);
            this.Controls.Add(this.buttonPanel);
            this.Name = "AlignmentPropertiesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Alignment Properties";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Member Variables

        private System.ComponentModel.IContainer components;

        private BrowserControls.DialogButtonPanel buttonPanel;

        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Panel m_content;

        #endregion
    }
}
