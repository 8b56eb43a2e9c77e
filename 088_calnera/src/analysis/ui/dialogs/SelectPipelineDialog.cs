/*
 * Lists pipelines of the open documents in a tree and returns the one the user picks, together
 * with its document. Each document with at least one pipeline gets a node tagged with the
 * document, with one child per pipeline tagged with its descriptor. Selecting a node sets Pipeline
 * and Document from the tags and enables Select only for pipeline nodes. Double-clicking a
 * pipeline node clicks Select, whose DialogResult of OK closes the dialog.
 */
using System;
using System.Windows.Forms;

using static calnera.Browser;
using calnera.analysisui.documents;

namespace calnera.analysis.ui.dialogs
{
    internal class SelectPipelineDialog : Form
    {
        public SelectPipelineDialog()
        {
            InitializeComponent();
            // The theme call is tied to HandleCreated so it runs whenever the tree's native handle
            // is created, including if the handle is recreated.
            m_treeView.HandleCreated += m_treeView_HandleCreated;
        }

        public calnera.browser.Document Document { get; private set; }
        public PipelineDescriptor Pipeline { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // The tree is filled in OnShown, with redraw suspended between BeginUpdate and
            // EndUpdate while the nodes are added.
            m_treeView.BeginUpdate();
            foreach (var doc in DocumentHandler.getOpenDocuments())
            {
                var pipes = DocumentPipelines.GetDocumentPipelines(doc);

                // Documents without pipelines are skipped, so every document node has at least one
                // child.
                if(pipes.Count > 0)
                {
                    var node = new TreeNode(doc.getFileName());
                    node.Tag = doc;
                    m_treeView.Nodes.Add(node);

                    foreach (var pipe in pipes)
                    {
                        var childNode = new TreeNode(pipe.Name);
                        childNode.Tag = pipe;
                        node.Nodes.Add(childNode);
                    }
                }
            }
            m_treeView.ExpandAll();
            m_treeView.EndUpdate();
        }

        private void m_treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Both values are reset first, so selecting a document node leaves them null: its Tag
            // is a Document, not a PipelineDescriptor, and it has no parent.
            Pipeline = null;
            Document = null;

            if (e.Node != null)
            {
                Pipeline = e.Node.Tag as PipelineDescriptor;
                if (e.Node.Parent != null)
                {
                    Document = e.Node.Parent.Tag as calnera.browser.Document;
                }
            }

            m_selectButton.Enabled = Pipeline != null;
        }

        private void m_treeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node != null && e.Node.Tag is PipelineDescriptor)
            {
                // PerformClick reuses the Select button's OK DialogResult, so a double-click
                // closes the dialog just as pressing Select does.
                m_selectButton.PerformClick();
            }
        }

        private void m_treeView_HandleCreated(object sender, EventArgs e)
        {
            NativeMethods.SetExplorerWindowTheme(m_treeView);
        }

        private System.ComponentModel.IContainer components = null;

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
            m_selectButton = new System.Windows.Forms.Button();
            m_treeView = new System.Windows.Forms.TreeView();
            System.Windows.Forms.Button cancelButton;
            System.Windows.Forms.Label topLabel;
            cancelButton = new System.Windows.Forms.Button();
            topLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(197, 286);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // m_selectButton
            // 
            m_selectButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            m_selectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            m_selectButton.Enabled = false;
            m_selectButton.Location = new System.Drawing.Point(116, 286);
            m_selectButton.Name = "m_selectButton";
            m_selectButton.Size = new System.Drawing.Size(75, 23);
            m_selectButton.TabIndex = 5;
            m_selectButton.Text = "Select";
            m_selectButton.UseVisualStyleBackColor = true;
            // 
            // m_treeView
            // 
            m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            m_treeView.Location = new System.Drawing.Point(12, 25);
            m_treeView.Name = "m_treeView";
            m_treeView.Size = new System.Drawing.Size(260, 247);
            m_treeView.TabIndex = 3;
            m_treeView.AfterSelect += m_treeView_AfterSelect;
            m_treeView.NodeMouseDoubleClick += m_treeView_NodeMouseDoubleClick;
            // 
            // topLabel
            // 
            topLabel.AutoSize = true;
            topLabel.Location = new System.Drawing.Point(12, 9);
            topLabel.Name = "topLabel";
            topLabel.Size = new System.Drawing.Size(219, 13);
            topLabel.TabIndex = 6;
            topLabel.Text = "Select a pipline from your opened documents";
            // 
            // SelectPipelineDialog
            // 
            AcceptButton = m_selectButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(284, 321);
            Controls.Add(topLabel);
            Controls.Add(m_selectButton);
            Controls.Add(cancelButton);
            Controls.Add(m_treeView);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SelectPipelineDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Select Pipeline";
            ResumeLayout(false);
            PerformLayout();

        }

        private System.Windows.Forms.TreeView m_treeView;
        private System.Windows.Forms.Button m_selectButton;
    }
}
