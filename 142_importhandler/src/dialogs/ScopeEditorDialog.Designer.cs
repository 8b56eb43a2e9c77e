using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using importexportcore.util;

namespace importhandler.dialogs
{
    /// <summary>
    /// This dialog box is used for editing image scopes.
    /// </summary>
    class ScopeEditorDialog : System.Windows.Forms.Form
    {
        ImportProblem m_importProblem;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ScopeEditorDialog class.
        /// </summary>
        public ScopeEditorDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties

        public ImportProblem ImportProblem
        {
            get
            {
                return m_importProblem;
            }
            set
            {
                m_importProblem = value;
                tableLayoutPanel1.SuspendLayout();
                for (int i = 0; i < m_importProblem.TargetFile.Scopes.Count; ++i)
                {
                    TargetScopeInfo item = m_importProblem.TargetFile.Scopes[i];
                    importhandler.controls.ScopeEditorControl alist = new importhandler.controls.ScopeEditorControl();
                    alist.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                    alist.ScopeInfo = item;
                    alist.Margin = new Padding(10);

                    tableLayoutPanel1.Controls.Add(alist, 0, i);
                }
                tableLayoutPanel1.ResumeLayout(false);
                tableLayoutPanel1.PerformLayout();
                tableLayoutPanel1.PerformLayout();


            }
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Displays Help Topic 'Editing Image Sets'.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(ApplicationDialogContextHelpTopic.EditToScopes);//3300
            hevent.Handled = true;
        }

        void HandleOkClick(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        void HandleCancelClick(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        #endregion

        #region Constructors, destructors, the Dispose pattern

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new BrowserControls.DialogButtonPanel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoScroll = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(467, 171);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Location = new System.Drawing.Point(0, 171);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(467, 43);
            this.panel1.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.Location = new System.Drawing.Point(369, 10);
            this.cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Visible = false;
            this.cancelButton.Click += new System.EventHandler(this.HandleCancelClick);
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(286, 10);
            this.okButton.Margin = new System.Windows.Forms.Padding(8);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.HandleOkClick);
            // 
            // ScopeEditorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(467, 214);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(400, 170);
            this.Name = "ScopeEditorDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Edit image sets";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;

        private TableLayoutPanel tableLayoutPanel1;

        private BrowserControls.DialogButtonPanel panel1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;

        #endregion
    }
}
