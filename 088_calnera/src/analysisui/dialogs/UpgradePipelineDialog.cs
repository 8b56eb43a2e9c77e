/*
 * Fixed-size dialog that shows an explanatory text and the names of operations a pipeline upgrade
 * will change. "Upgrade Pipeline" closes it with OK and Cancel closes it with Cancel. The list
 * starts with designer sample names until SetOperationsToUpgrade replaces them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using BrowserControls;

namespace calnera.analysisui.dialogs
{
    public class UpgradePipelineDialog : Form
    {
        private IContainer components;
        private System.Windows.Forms.Button m_upgradeButton;
        private Button m_cancelButton;
        private TextBox textBox1;
        private Label label1;
        private ListView m_operationsListView;
        private ColumnHeader columnHeader1;

        public UpgradePipelineDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clear removes the designer's sample items (and its column) before one item per operation
        /// name is added in array order; in List view the missing column does not affect display.
        /// </summary>
        public void SetOperationsToUpgrade(Operation[] operations)
        {
            m_operationsListView.Clear();
            m_operationsListView.Items.AddRange((from op in operations
                                                 select new ListViewItem(op.Name)).ToArray());
            m_operationsListView.Invalidate();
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
            DialogButtonPanel dialogButtonPanel = new BrowserControls.DialogButtonPanel();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpgradePipelineDialog));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Denoising (3D)");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Edge Detection");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Restoration Filter (3D)");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Intensity Filter");
            System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("Blob Finder");
            System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Auto Thresholder");
            m_cancelButton = new System.Windows.Forms.Button();
            m_upgradeButton = new System.Windows.Forms.Button();
            textBox1 = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            m_operationsListView = new System.Windows.Forms.ListView();
            columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            dialogButtonPanel.SuspendLayout();
            SuspendLayout();
            // 
            // buttonPanel
            // 
            dialogButtonPanel.Controls.Add(m_cancelButton);
            dialogButtonPanel.Controls.Add(m_upgradeButton);
            dialogButtonPanel.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Double;
            dialogButtonPanel.Location = new System.Drawing.Point(0, 199);
            dialogButtonPanel.Name = "buttonPanel";
            dialogButtonPanel.Padding = new System.Windows.Forms.Padding(11, 10, 11, 10);
            dialogButtonPanel.Size = new System.Drawing.Size(467, 43);
            dialogButtonPanel.TabIndex = 9;
            // 
            // m_cancelButton
            // 
            m_cancelButton.Anchor = AnchorStyles.Right;
            m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            m_cancelButton.Location = new System.Drawing.Point(381, 10);
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.Size = new System.Drawing.Size(75, 23);
            m_cancelButton.TabIndex = 0;
            m_cancelButton.Text = "Cancel";
            m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_upgradeButton
            // 
            m_upgradeButton.Anchor = AnchorStyles.Right;
            m_upgradeButton.AutoSize = true;
            m_upgradeButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_upgradeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_upgradeButton.Location = new System.Drawing.Point(275, 10);
            m_upgradeButton.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            m_upgradeButton.Name = "m_upgradeButton";
            m_upgradeButton.Size = new System.Drawing.Size(98, 23);
            m_upgradeButton.TabIndex = 1;
            m_upgradeButton.Text = "Upgrade Pipeline";
            m_upgradeButton.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            textBox1.Location = new System.Drawing.Point(12, 12);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new System.Drawing.Size(443, 106);
            textBox1.TabIndex = 10;
            textBox1.Text = resources.GetString("textBox1.Text");
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 97);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(115, 13);
            label1.TabIndex = 11;
            label1.Text = "Operations to upgrade:";
            // 
            // m_operationsListView
            // 
            m_operationsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1});
            m_operationsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            m_operationsListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6});
            m_operationsListView.Location = new System.Drawing.Point(130, 97);
            m_operationsListView.MultiSelect = false;
            m_operationsListView.Name = "m_operationsListView";
            m_operationsListView.Size = new System.Drawing.Size(325, 90);
            m_operationsListView.TabIndex = 12;
            m_operationsListView.UseCompatibleStateImageBehavior = false;
            m_operationsListView.View = System.Windows.Forms.View.List;
            // 
            // columnHeader1
            // 
            columnHeader1.Width = 300;
            // 
            // UpgradePipelineDialog
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = m_cancelButton;
            ClientSize = new System.Drawing.Size(467, 242);
            Controls.Add(m_operationsListView);
            Controls.Add(label1);
            Controls.Add(textBox1);
            Controls.Add(dialogButtonPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UpgradePipelineDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Upgrade Pipeline";
            dialogButtonPanel.ResumeLayout(false);
            dialogButtonPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
