/*
 * Shows a checkable list of scope descriptors and returns the ones the user ticks. A caller
 * assigns Scopes, which rebuilds the list at once, then shows the dialog. Pressing Add copies the
 * ticked rows' descriptors into SelectedScopes and closes with OK; Cancel leaves SelectedScopes as
 * it was. Ctrl-A and the Select All box tick rows in bulk.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.ui.dialogs
{
    internal class AddScopesDialog : Form
    {
        #region Constructor
        // Constructor.
        public AddScopesDialog()
        {
            InitializeComponent();
        }
        #endregion Constructor

        #region Scopes Property and Scopes Changed

        private calnera.browser.labelprovider.ScopeDescriptor[]? m_scopes;
        public calnera.browser.labelprovider.ScopeDescriptor[]? Scopes
        {
            get
            {
                return m_scopes;
            }
            set
            {
                m_scopes = value;
                // The list is rebuilt on every assignment, so the rows always match the latest
                // array.
                UpdateListView();
            }
        }
        #endregion Scopes Property and Scopes Changed

        #region SelectedScopes Property
        /// <summary>
        /// Starts as an empty array, so a caller that cancels reads zero scopes rather than null.
        /// </summary>
        private calnera.browser.labelprovider.ScopeDescriptor[]? m_selectedScopes = new calnera.browser.labelprovider.ScopeDescriptor[] { };
        public calnera.browser.labelprovider.ScopeDescriptor[]? SelectedScopes
        {
            get
            {
                return m_selectedScopes;
            }
        }
        #endregion SelectedScopes Property
 
        #region Handlers
        // Override event context help requested.
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            hevent.Handled = true; BrowserControls.ContextHelpProvider.ShowHelp(1003);
        }

        // Auto resize column to fill complete list view.
        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            this.m_listview.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            // Takes the larger of the content width and the client width. For example, content 150
            // and client 385 gives 385, so the single column fills the view. Content 500 keeps 500
            // and scrolls.
            this.m_listview.Columns[0].Width = Math.Max(this.m_listview.Columns[0].Width, this.m_listview.ClientSize.Width);
        }

        // Control-A: Select all.
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Process Ctrl-A ...
            int keyId = (int)keyData;
            // Keys.Control (0x20000) combined with Keys.A (0x41). Returning true stops the key
            // from reaching the list. This only ticks rows and leaves the Select All box
            // unchanged.
            if (keyId == 0x20041)
            {
                this.m_listview.BeginUpdate();
                foreach (ListViewItem item in this.m_listview.Items)
                {
                    item.Checked = true;
                }
                this.m_listview.EndUpdate();
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion Handlers

        #region Helper Functions

        // Update list view.
        private void UpdateListView()
        {
            // Each row's Tag holds its descriptor, so the Add handler recovers it directly without
            // looking it up by name.
            var items = this.m_scopes.Select(scope => new ListViewItem
                {
                    Text = scope.ScopeName,
                    Tag = scope
                }).ToArray();
            this.m_listview.BeginUpdate();
            this.m_listview.Items.Clear();
            this.m_listview.Items.AddRange(items);
            this.m_listview.EndUpdate();
        }
        #endregion Helper Functions

        #region Handlers
        private void m_selectButton_Click(object sender, EventArgs e)
        {
            var checkedItems = this.m_listview.CheckedItems.Cast<ListViewItem>();
            // Rows are read in list view order. An item whose Tag is not a descriptor would yield
            // null.
            this.m_selectedScopes = checkedItems.Select(item => item.Tag as calnera.browser.labelprovider.ScopeDescriptor).ToArray();
        }
        /// <summary>
        /// Mirrors the box onto every row, so clearing the box also unticks every row.
        /// </summary>
        private void selectAllCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            var chk = sender as CheckBox;
            bool isChecked = chk.Checked;
            this.m_listview.BeginUpdate();
            foreach (ListViewItem item in this.m_listview.Items)
            {
                item.Checked = isChecked;
            }
            this.m_listview.EndUpdate();
        }


        #endregion Handlers

        #region Dispose and InitializeComponent

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it can stay null here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region private void InitializeComponent()
        /// <summary>
        /// Add is the AcceptButton with DialogResult OK, so Enter runs its click handler and then
        /// closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_selectButton = new System.Windows.Forms.Button();
            this.m_listview = new global::BrowserControls.SortableListView();
            this.selectAllCheckbox = new System.Windows.Forms.CheckBox();
            System.Windows.Forms.Button cancelButton;
            System.Windows.Forms.ColumnHeader columnHeader1;
            cancelButton = new System.Windows.Forms.Button();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            SuspendLayout();
            // 
            // cancelButton
            // 
            cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(326, 286);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // columnHeader1
            // 
            columnHeader1.Text = "Name";
            columnHeader1.Width = 120;
            // 
            // m_selectButton
            // 
            this.m_selectButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_selectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_selectButton.Location = new System.Drawing.Point(245, 286);
            this.m_selectButton.Name = "m_selectButton";
            this.m_selectButton.Size = new System.Drawing.Size(75, 23);
            this.m_selectButton.TabIndex = 5;
            this.m_selectButton.Text = "Add";
            this.m_selectButton.UseVisualStyleBackColor = true;
            this.m_selectButton.Click += new System.EventHandler(this.m_selectButton_Click);
            // 
            // m_listview
            // 
            this.m_listview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_listview.CheckBoxes = true;
            this.m_listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader1});
            this.m_listview.Location = new System.Drawing.Point(12, 12);
            this.m_listview.Name = "m_listview";
            this.m_listview.Size = new System.Drawing.Size(389, 260);
            this.m_listview.TabIndex = 3;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.UseDefaultSorting = true;
            this.m_listview.View = System.Windows.Forms.View.Details;
            // 
            // selectAllCheckbox
            // 
            this.selectAllCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.selectAllCheckbox.AutoSize = true;
            this.selectAllCheckbox.Location = new System.Drawing.Point(12, 290);
            this.selectAllCheckbox.Name = "selectAllCheckbox";
            this.selectAllCheckbox.Size = new System.Drawing.Size(70, 17);
            this.selectAllCheckbox.TabIndex = 6;
            this.selectAllCheckbox.Text = "Select All";
            this.selectAllCheckbox.UseVisualStyleBackColor = true;
            this.selectAllCheckbox.CheckedChanged += new System.EventHandler(this.selectAllCheckbox_CheckedChanged);
            // 
            // AddScopesDialog
            // 
            this.AcceptButton = this.m_selectButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(413, 321);
            this.Controls.Add(this.selectAllCheckbox);
            this.Controls.Add(this.m_selectButton);
            this.Controls.Add(cancelButton);
            this.Controls.Add(this.m_listview);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddScopesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Image Sets";
            ResumeLayout(false);
            PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button m_selectButton;
        private System.ComponentModel.IContainer components;
        private BrowserControls.SortableListView m_listview;
        private System.Windows.Forms.CheckBox selectAllCheckbox;
        #endregion Dispose and InitializeComponent
    }
}
