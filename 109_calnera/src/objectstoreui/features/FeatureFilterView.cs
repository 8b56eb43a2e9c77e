/*
 * A user control that combines a filter text box, a checkbox tree of features and a status label.
 * Typing in the box refilters the tree. Both text changes and tree selection changes refresh the
 * label from the counts the tree reports. The tree is exposed so hosting code can initialize it
 * and read from it, while this control only wires these events together.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.objectstoreui.features
{
    public class FeatureFilterView : UserControl
    {
        public FeatureFilterView()
        {
            this.InitializeComponent();
        }

        public MultiFeatureTreeView FeatureTreeView
        {
            get
            {
                return this.m_treeView;
            }
        }

        private void m_filterText_TextChanged(object sender,
                                              EventArgs e)
        {
            // Counts are read only after filtering, because filtering rebuilds the tree's nodes
            // and the label must reflect the rebuilt tree.
            this.m_treeView.FilterItems(this.m_filterText.Text);
            this.UpdateSelectionInfo();
        }

        private void m_treeView_FeatureSelectionChanged(object sender,
                                                        EventArgs e)
        {
            this.UpdateSelectionInfo();
        }

        private void UpdateSelectionInfo()
        {
            this.m_treeView.CountSelection(out int selected,
                                           out int hidden);
            // The hidden count is shown only when it is nonzero. Example: 5 selected and 2 hidden
            // gives "5 features selected (2 hidden)", while 5 and 0 gives "5 features selected".
            if (hidden > 0)
            {
                this.m_status.Text = string.Format("{0} features selected ({1} hidden)",
                                                   selected,
                                                   hidden);
            }
            else
            {
                this.m_status.Text = string.Format("{0} features selected",
                                                   selected);
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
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
            this.m_filterText = new TextBox();
            this.m_treeView = new MultiFeatureTreeView();
            this.m_status = new Label();
            this.SuspendLayout();
            // 
            // m_filterText
            // 
            this.m_filterText.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.m_filterText.Location = new Point(3,
                                                   3);
            this.m_filterText.Name = "m_filterText";
            this.m_filterText.Size = new Size(194,
                                              20);
            this.m_filterText.TabIndex = 0;
            this.m_filterText.TextChanged += new EventHandler(m_filterText_TextChanged);
            // 
            // m_treeView
            // 
            this.m_treeView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.m_treeView.CheckBoxes = true;
            this.m_treeView.Location = new Point(3,
                                                 26);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new Size(194,
                                            255);
            this.m_treeView.TabIndex = 1;
            this.m_treeView.FeatureSelectionChanged += new EventHandler(this.m_treeView_FeatureSelectionChanged);
            // 
            // m_status
            // 
            this.m_status.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.m_status.AutoSize = true;
            this.m_status.Location = new Point(3,
                                               284);
            this.m_status.Name = "m_status";
            this.m_status.Size = new Size(97,
                                          13);
            this.m_status.TabIndex = 2;
            this.m_status.Text = "0 selected features";
            // 
            // FeatureFilterView
            // 
            this.AutoScaleDimensions = new SizeF(6F,
                                                 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_status);
            this.Controls.Add(this.m_treeView);
            this.Controls.Add(this.m_filterText);
            this.Name = "FeatureFilterView";
            this.Size = new Size(200,
                                 300);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// These fields are created and laid out in InitializeComponent, which the constructor
        /// calls before any handler can run.
        /// </summary>
        private TextBox m_filterText;
        private MultiFeatureTreeView m_treeView;

        private Label m_status;
    }
}
