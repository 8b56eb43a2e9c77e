/*
 * A WinForms prompt asks whether to upgrade outdated Machine Learning trainings found in a SIS
 * file. Upgrade closes it with DialogResult.OK, and Cancel closes it with DialogResult.Cancel.
 * Enter triggers Upgrade. The constructor builds the layout first, then sets the icon and the
 * question image, and then beeps.
 */
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using static calnera.Browser;
using calnera.browser.runtime;

namespace calnera.browser.MachineLearningPalette
{
    public class UpgradeTrainingsDialog : Form
    {
        private IContainer components;
        private Button m_cancelButton;
        private Button m_upgradeButton;
        private Label m_image;
        private Panel contentPanel;
        private Label m_details;
        private BrowserControls.MainInstruction m_message;
        
        public UpgradeTrainingsDialog()
        {
            InitializeComponent();
            Icon = Product.GetIcon(ProductConstants.ApplicationIcon, Icon);
            // The image is set at runtime, after InitializeComponent has created m_image.
            m_image.Image = SystemIcons.Question.ToBitmap();
            SystemSounds.Beep.Play();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_upgradeButton = new System.Windows.Forms.Button();
            this.m_image = new System.Windows.Forms.Label();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.m_details = new System.Windows.Forms.Label();
            this.m_message = new BrowserControls.MainInstruction();
            BrowserControls.DialogButtonPanel buttonPanel = new BrowserControls.DialogButtonPanel();
            buttonPanel.SuspendLayout();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // buttonPanel
            buttonPanel.Controls.Add(this.m_cancelButton);
            buttonPanel.Controls.Add(this.m_upgradeButton);
            buttonPanel.Location = new System.Drawing.Point(0, 109);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Size = new System.Drawing.Size(590, 43);
            buttonPanel.TabIndex = 1;
            // m_cancelButton
            this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cancelButton.AutoSize = true;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(492, 10);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 1;
            this.m_cancelButton.Text = "Cancel";
            // m_upgradeButton
            this.m_upgradeButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_upgradeButton.AutoSize = true;
            this.m_upgradeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_upgradeButton.Location = new System.Drawing.Point(409, 10);
            this.m_upgradeButton.Margin = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.m_upgradeButton.Name = "m_upgradeButton";
            this.m_upgradeButton.Size = new System.Drawing.Size(75, 23);
            this.m_upgradeButton.TabIndex = 0;
            this.m_upgradeButton.Text = "Upgrade";
            // m_image
            this.m_image.BackColor = System.Drawing.SystemColors.Window;
            this.m_image.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_image.ImageAlign = System.Drawing.ContentAlignment.TopRight;
            this.m_image.Location = new System.Drawing.Point(0, 0);
            this.m_image.Name = "m_image";
            this.m_image.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.m_image.Size = new System.Drawing.Size(50, 109);
            this.m_image.TabIndex = 3;
            // contentPanel
            this.contentPanel.AutoSize = true;
            this.contentPanel.BackColor = System.Drawing.SystemColors.Window;
            this.contentPanel.Controls.Add(this.m_details);
            this.contentPanel.Controls.Add(this.m_message);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(50, 0);
            this.contentPanel.Name = "contentPanel";
            this.contentPanel.Padding = new System.Windows.Forms.Padding(5, 20, 40, 20);
            this.contentPanel.Size = new System.Drawing.Size(540, 109);
            this.contentPanel.TabIndex = 4;
            // m_details
            this.m_details.AutoSize = true;
            this.m_details.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_details.Location = new System.Drawing.Point(6, 54);
            this.m_details.Margin = new System.Windows.Forms.Padding(3);
            this.m_details.Name = "m_details";
            this.m_details.Size = new System.Drawing.Size(799, 53);
            this.m_details.TabIndex = 1;
            this.m_details.Text = "This SIS file contains Machine Learning Trainings from an older version of calnera" +
    " Pro or Vision4D.\r\n If you upgrade them to this version, you cannot use them in" +
    " older versions anymore.";
            // m_message
            this.m_message.AutoSize = true;
            this.m_message.Location = new System.Drawing.Point(8, 12);
            this.m_message.Margin = new System.Windows.Forms.Padding(3);
            this.m_message.Name = "m_message";
            this.m_message.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.m_message.Size = new System.Drawing.Size(445, 52);
            this.m_message.TabIndex = 0;
            this.m_message.Text = "This SIS file contains one or more outdated trainings.";
            // UpgradeTrainingsDialog
            this.AcceptButton = this.m_upgradeButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(590, 152);
            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.m_image);
            this.Controls.Add(buttonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpgradeTrainingsDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "calnera Pro";
            buttonPanel.ResumeLayout(false);
            buttonPanel.PerformLayout();
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
