/*
 * Lists a document's restore points in a WinForms control and lets the user create, restore and
 * delete them, showing the selected point's description. Creating runs directly on the click and
 * is followed by a save command. Restoring and deleting are scheduled as jobs whose state changes
 * and completion call back into the control. Two sources feed the shared blocked state: lock
 * events from the document handler and the control's own job state. That state enables or disables
 * the buttons and shows a warning panel. The constructor fills the list and reads the current
 * locks once, and lock events arrive only while the control has a window handle.
 */
namespace calnera.browser {
    using calnera.browser.jobs;
    using BrowserControls;
    using imagecore.interop;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    
    
    public class SnapshotManagerControl : UserControl {
        
        private InfoPanel m_infoPanel;
        
        private Button m_deleteButton;
        
        /// <summary>
        /// Holds the value last applied by SetUIBlocked; the UiBlocked setter never writes it
        /// itself.
        /// </summary>
        private bool m_uiBlocked;
        
        /// <summary>
        /// True from the time a restore or delete job started here reports Queued or Running; it
        /// keeps the warning panel hidden for this control's own jobs.
        /// </summary>
        private bool m_snapshotJobRunning;
        
        private Document m_document;
        
        private SortableListView m_snapshotList;
        
        private Button m_createButton;
        
        private Button m_restoreButton;
        
        private TextBox m_descriptionText;
        
        private TableLayoutPanel tableLayoutPanel1;
        
        private Label descriptionLabel;
        
        private Panel panel1;
        
        private Panel buttonPanel;
        
        private Panel descriptionPanel;
        
        private Label listLabel;
        
        private ColumnHeader m_nameHeader;
        
        private ColumnHeader m_createdHeader;
        
        private System.ComponentModel.Container components;

        // Summary:
        //     Creates a new control object and assigns it to the specified Document.
        public SnapshotManagerControl(Document document) {
            this.m_uiBlocked = false;
            this.m_document = document;
            // Becomes true only after every setup step succeeds, so a throw during setup disposes
            // the half-built control in the finally block.
            bool allocSuccess = false;
            try {
                // This call is required by the Windows Forms Designer.
                this.InitializeComponent();
                
                // Add any initialization after the InitializeComponent() call.
                this.updateSnapshotList();
                // Runs after InitializeComponent because both calls touch the buttons, list and
                // info panel created there.
                this.checkForDocumentJobs();
                this.SnapshotJobRunning = false;
                allocSuccess = true;
            }
            finally {
                if (!allocSuccess) {
                    base.Dispose(true);
                }
            }
        }
        
        // Summary:
        //     Cleans up any resources being used.
        private void cleanUp() {
            if ((this.components != null)) {
                this.components.Dispose();
            }
            GC.KeepAlive(this);
        }
        
        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    this.cleanUp();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }
        
        protected override void OnHandleDestroyed(System.EventArgs args) {
            // Removes the handlers added in OnHandleCreated so the document handler's events stop
            // calling into a control whose handle is gone.
            calnera.Browser.DocumentHandler.DocumentLockAdded -= this.onLockAddedEvent;
            calnera.Browser.DocumentHandler.DocumentLockRemoved -= this.onLockRemovedEvent;
            GC.KeepAlive(this);
        }
        
        protected override void OnHandleCreated(System.EventArgs args) {
            calnera.Browser.DocumentHandler.DocumentLockAdded += this.onLockAddedEvent;
            calnera.Browser.DocumentHandler.DocumentLockRemoved += this.onLockRemovedEvent;
            GC.KeepAlive(this);
        }
        
        private void onLockAddedEvent(object sender, DocumentLockEventArgs e) => this.onLockAdded(e.DocumentLock);

        private void onLockRemovedEvent(object sender, DocumentLockEventArgs e) => this.onLockRemoved(e.DocumentLock);

        protected void onLockAdded(DocumentLock lock_) {
            Document type = this.m_document;
            System.Type type_ = typeof(JobDocumentLock);
            // Reacts only to locks on this control's own document whose runtime type is
            // JobDocumentLock or derives from it; other lock kinds and other documents are
            // ignored.
            if (((object)(lock_.Document) == type) && (object.ReferenceEquals(lock_.GetType(), type_) || lock_.GetType().IsSubclassOf(type_))) {
                this.UiBlocked = true;
            }
        }
        
        protected void onLockRemoved(DocumentLock lock_) {
            Document type = this.m_document;
            System.Type type_ = typeof(JobDocumentLock);
            // A removed job lock does not unblock directly: another job lock may still be held, so
            // all locks for the document are checked again.
            if (((object)(lock_.Document) == type) && (object.ReferenceEquals(lock_.GetType(), type_) || lock_.GetType().IsSubclassOf(type_))) {
                this.checkForDocumentJobs();
            }
        }
        
        private void checkForDocumentJobs() {
            Document doc = this.m_document;
            // Uses a type test, which also matches subclasses of JobDocumentLock, to decide
            // whether any job lock is still held on the document.
            if (calnera.Browser.DocumentHandler.getDocumentLocks(doc).Any(documentLock => documentLock is JobDocumentLock) == true) {
                this.UiBlocked = true;
                GC.KeepAlive(this);
            }
            else {
                this.UiBlocked = false;
            }
        }
        
        // Summary:
        //     Indicates whether this control is blocked by a running, document-related background
        //     job. If this value is true, restore point operations are not allowed.
        //
        // Returns:
        //     Current modality state.
        private bool UiBlocked {
            get {
                return this.m_uiBlocked;
            }
            set {
                // Hands the new value to BrowserUI.RunAsync instead of storing it; if that call
                // defers SetUIBlocked, the getter keeps returning the old value until it runs.
                BrowserUI.RunAsync<bool>(new Action<bool>(this.SetUIBlocked), value);
                GC.KeepAlive(this);
            }
        }
        
        private void SetUIBlocked(bool value) {
            this.m_uiBlocked = value;
            // Creating needs only an unblocked UI; restore and delete also need at least one
            // selected item.
            this.m_createButton.Enabled = (!(value) == true);
            this.m_restoreButton.Enabled = ((this.m_snapshotList.SelectedItems.Count > 0) && (!(value) == true));
            this.m_deleteButton.Enabled = ((this.m_snapshotList.SelectedItems.Count > 0) && (!(value) == true));
            // While this control's own job runs, the warning about a background task stays hidden
            // even though the UI is blocked; for any other job lock, the panel follows the blocked
            // state.
            if (this.SnapshotJobRunning) {
                this.m_infoPanel.Visible = false;
            }
            else {
                this.m_infoPanel.Visible = value;
            }
            GC.KeepAlive(this);
        }
        
        private bool SnapshotJobRunning {
            get {
                return this.m_snapshotJobRunning;
            }
            set {
                this.m_snapshotJobRunning = value;
            }
        }
        
        private void updateSnapshotList() {
            // Rebuilding goes through BrowserUI.RunUI so the list view is touched only from the UI
            // path.
            calnera.BrowserUI.RunUI(new Action(this.updateSnapshotListOnUI));
            GC.KeepAlive(this);
        }
        
        private void updateSnapshotListOnUI() {
            // Clearing first means the selection is lost on every refresh; with a null document
            // the list simply stays empty.
            this.m_snapshotList.Items.Clear();
            Document m_document = this.m_document;
            if ((m_document != null)) {
                // Wraps each restore point of the document's image stack in a SnapshotItem, in the
                // order GetRestorePoints returns them.
                SnapshotItem[] items = m_document.TryGetImageStack().GetRestorePoints().Select(point => new SnapshotItem(point)).ToArray();
                this.m_snapshotList.SuspendLayout();
                this.m_snapshotList.Items.AddRange(items);
                this.updateColumnsWidth();
                this.m_snapshotList.ResumeLayout();
                GC.KeepAlive(this);
            }
        }
        
        // Summary:
        //     The method changes the width of the columns of the list view depending on the
        //     width.
        private void updateColumnsWidth() {
            // With no items, the designer widths of 40 and 277 are left untouched.
            if ((this.m_snapshotList.Items.Count == 0)) {
                return;
            }
            // A width of -1 makes the WinForms list view size the creation-time column to its
            // longest entry.
            this.m_snapshotList.Columns[1].Width = -1;
            int width1 = this.m_snapshotList.Columns[1].Width;
            // The name column takes the remaining client width less one pixel; for example, a
            // client width of 311 and an auto-sized column of 120 give the name column 190.
            int width0 = (this.m_snapshotList.ClientSize.Width - width1) - 1;
            this.m_snapshotList.Columns[0].Width = width0;
        }
        
        private void InitializeComponent() {
            this.m_snapshotList = new SortableListView();
            this.m_nameHeader = new ColumnHeader();
            this.m_createdHeader = new ColumnHeader();
            this.m_createButton = new Button();
            this.m_restoreButton = new Button();
            this.m_descriptionText = new TextBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.listLabel = new Label();
            this.buttonPanel = new Panel();
            this.m_deleteButton = new Button();
            this.descriptionPanel = new Panel();
            this.descriptionLabel = new Label();
            this.m_infoPanel = new InfoPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.descriptionPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_snapshotList
            // 
            this.m_snapshotList.Columns.AddRange(new ColumnHeader[] {
                        this.m_nameHeader,
                        this.m_createdHeader});
            this.m_snapshotList.Dock = DockStyle.Fill;
            this.m_snapshotList.FullRowSelect = true;
            this.m_snapshotList.Location = new Point(0, 13);
            this.m_snapshotList.Name = "m_snapshotList";
            this.m_snapshotList.Size = new Size(311, 172);
            this.m_snapshotList.TabIndex = 0;
            this.m_snapshotList.UseCompatibleStateImageBehavior = false;
            this.m_snapshotList.UseDefaultSorting = false;
            this.m_snapshotList.View = View.Details;
            this.m_snapshotList.SelectedIndexChanged += new System.EventHandler(this.onSnapshotSelectionChanged);
            this.m_snapshotList.SizeChanged += new System.EventHandler(this.onListViewSizeChanged);
            // 
            // m_nameHeader
            // 
            this.m_nameHeader.Text = "Name";
            this.m_nameHeader.Width = 40;
            // 
            // m_createdHeader
            // 
            this.m_createdHeader.Text = "Creation time";
            this.m_createdHeader.Width = 277;
            // 
            // m_createButton
            // 
            this.m_createButton.AutoSize = true;
            this.m_createButton.Dock = DockStyle.Top;
            this.m_createButton.Location = new Point(0, 0);
            this.m_createButton.Margin = new Padding(5);
            this.m_createButton.Name = "m_createButton";
            this.m_createButton.Size = new Size(114, 23);
            this.m_createButton.TabIndex = 1;
            this.m_createButton.Text = "Create new...";
            this.m_createButton.UseVisualStyleBackColor = true;
            this.m_createButton.Click += new System.EventHandler(this.onCreateSnapshotButton);
            // 
            // m_restoreButton
            // 
            this.m_restoreButton.AutoSize = true;
            this.m_restoreButton.Dock = DockStyle.Top;
            this.m_restoreButton.Enabled = false;
            this.m_restoreButton.Location = new Point(0, 23);
            this.m_restoreButton.Margin = new Padding(5);
            this.m_restoreButton.Name = "m_restoreButton";
            this.m_restoreButton.Size = new Size(114, 23);
            this.m_restoreButton.TabIndex = 2;
            this.m_restoreButton.Text = "Restore selected";
            this.m_restoreButton.UseVisualStyleBackColor = true;
            this.m_restoreButton.Click += new System.EventHandler(this.onRestoreSnapshotButton);
            // 
            // m_descriptionText
            // 
            this.m_descriptionText.Dock = DockStyle.Fill;
            this.m_descriptionText.Location = new Point(0, 13);
            this.m_descriptionText.Multiline = true;
            this.m_descriptionText.Name = "m_descriptionText";
            this.m_descriptionText.ReadOnly = true;
            this.m_descriptionText.ScrollBars = ScrollBars.Vertical;
            this.m_descriptionText.Size = new Size(431, 131);
            this.m_descriptionText.TabIndex = 3;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonPanel, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.descriptionPanel, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Top;
            this.tableLayoutPanel1.Location = new Point(0, 46);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Padding = new Padding(5);
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 150F));
            this.tableLayoutPanel1.Size = new Size(447, 351);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_snapshotList);
            this.panel1.Controls.Add(this.listLabel);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(8, 8);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(311, 185);
            this.panel1.TabIndex = 0;
            // 
            // listLabel
            // 
            this.listLabel.AutoSize = true;
            this.listLabel.Dock = DockStyle.Top;
            this.listLabel.Location = new Point(0, 0);
            this.listLabel.Name = "listLabel";
            this.listLabel.Size = new Size(78, 13);
            this.listLabel.TabIndex = 0;
            this.listLabel.Text = "Restore points:";
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.m_deleteButton);
            this.buttonPanel.Controls.Add(this.m_restoreButton);
            this.buttonPanel.Controls.Add(this.m_createButton);
            this.buttonPanel.Dock = DockStyle.Fill;
            this.buttonPanel.Location = new Point(325, 8);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.RightToLeft = RightToLeft.No;
            this.buttonPanel.Size = new Size(114, 185);
            this.buttonPanel.TabIndex = 1;
            // 
            // m_deleteButton
            // 
            this.m_deleteButton.AutoSize = true;
            this.m_deleteButton.Dock = DockStyle.Top;
            this.m_deleteButton.Enabled = false;
            this.m_deleteButton.Location = new Point(0, 46);
            this.m_deleteButton.Margin = new Padding(5);
            this.m_deleteButton.Name = "m_deleteButton";
            this.m_deleteButton.Size = new Size(114, 23);
            this.m_deleteButton.TabIndex = 3;
            this.m_deleteButton.Text = "Delete selected";
            this.m_deleteButton.UseVisualStyleBackColor = true;
            this.m_deleteButton.Click += new System.EventHandler(this.onDeleteSnapshotButton);
            // 
            // descriptionPanel
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.descriptionPanel, 2);
            this.descriptionPanel.Controls.Add(this.m_descriptionText);
            this.descriptionPanel.Controls.Add(this.descriptionLabel);
            this.descriptionPanel.Dock = DockStyle.Fill;
            this.descriptionPanel.Location = new Point(8, 199);
            this.descriptionPanel.Name = "descriptionPanel";
            this.descriptionPanel.Size = new Size(431, 144);
            this.descriptionPanel.TabIndex = 2;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.AutoSize = true;
            this.descriptionLabel.Dock = DockStyle.Top;
            this.descriptionLabel.Location = new Point(0, 0);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new Size(174, 13);
            this.descriptionLabel.TabIndex = 0;
            this.descriptionLabel.Text = "Selected restore point's description:";
            // 
            // m_infoPanel
            // 
            this.m_infoPanel.BackColor = SystemColors.Window;
            this.m_infoPanel.BorderSide = Border3DSide.Bottom;
            this.m_infoPanel.BorderStyle = Border3DStyle.Etched;
            this.m_infoPanel.Dock = DockStyle.Top;
            this.m_infoPanel.HeaderText = "";
            this.m_infoPanel.Location = new Point(0, 0);
            this.m_infoPanel.MessageStyle = InfoPanelMessageStyle.Warning;
            this.m_infoPanel.MessageText = "Cannot restore or create restore points, because a background task is running.";
            this.m_infoPanel.Name = "m_infoPanel";
            this.m_infoPanel.Padding = new Padding(0, 0, 0, 5);
            this.m_infoPanel.Size = new Size(447, 46);
            this.m_infoPanel.TabIndex = 1;
            this.m_infoPanel.Text = "Cannot restore or create restore points, because a background task is running.";
            this.m_infoPanel.Visible = false;
            // 
            // SnapshotManagerControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.m_infoPanel);
            this.Name = "SnapshotManagerControl";
            this.Size = new Size(447, 351);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            this.descriptionPanel.ResumeLayout(false);
            this.descriptionPanel.PerformLayout();
            this.ResumeLayout(false);
        }
        
        private void onCreateSnapshotButton(object sender, System.EventArgs e) {
            CreateSnapshotForm form = new CreateSnapshotForm();
            // Nothing is created when the dialog returns anything other than OK.
            if ((calnera.BrowserUI.WindowManager.showDialog(form, this.ParentForm) == DialogResult.OK)) {
                string label = form.Label;
                string description = form.Description;
                long id = -1;
                try {
                    this.ParentForm.UseWaitCursor = true;
                    // Keeps the Id of the new restore point so the matching row can be selected
                    // after the list is rebuilt; it stays -1 if Create throws.
                    id = this.m_document.RestorePointManager.Create(label, description).Id;
                    Document doc = this.m_document;
                    // The new restore point is followed by a save of the document through the
                    // browser's save command.
                    calnera.Browser.ExecuteCommand(calnera.Browser.CommandFactory.getSaveFileCommand(doc));
                }
                finally {
                    // Restores the normal cursor even when Create or the save command throws.
                    this.ParentForm.UseWaitCursor = false;
                }
                this.updateSnapshotList();
                // Selects only the row whose SnapshotId equals the new Id, and only if the rebuilt
                // rows already exist when this loop runs.
                this.m_snapshotList.SelectedItems.Clear();
                foreach (SnapshotItem item in this.m_snapshotList.Items) {
                    if ((item.SnapshotId == id)) {
                        item.Selected = true;
                        break;
                    }
                }
            }
            if ((form != null)) {
                form.Dispose();
            }
            GC.KeepAlive(this);
        }
        
        // Summary:
        //     Sets the enabled state of the restore button, depending on the comparison between
        //     this.m_snapshotList.SelectedItems.Count and 1.
        private void onSnapshotSelectionChanged(object sender, System.EventArgs e) {
            // Delete accepts any number of selected rows, while restore needs exactly one.
            bool isOneItemSelected = (this.m_snapshotList.SelectedItems.Count > 0);
            // For example, with two rows selected delete is enabled, restore is disabled and the
            // description box is cleared.
            bool isRestoreAllowed = ((this.m_snapshotList.SelectedItems.Count == 1) && !(this.UiBlocked) == true);
            this.m_restoreButton.Enabled = (isRestoreAllowed && !(this.UiBlocked));
            this.m_deleteButton.Enabled = (isOneItemSelected && !(this.UiBlocked));
            if ((this.m_snapshotList.SelectedItems.Count == 1)) {
                SnapshotItem item = this.m_snapshotList.SelectedItems[0] as SnapshotItem;
                this.m_descriptionText.Text = item.Description;
                // A single selected row must also report IsRestorable before restore is enabled.
                isRestoreAllowed = ((isRestoreAllowed == true) 
                            && (item.IsRestorable == true));
            }
            else {
                this.m_descriptionText.Text = string.Empty;
            }
            // This final assignment decides the restore button's state, including the IsRestorable
            // check.
            this.m_restoreButton.Enabled = isRestoreAllowed;
            GC.KeepAlive(this);
        }

        // Summary:
        //     When the user clicks on the restore button, after having selected a snapshot.
        private void onRestoreSnapshotButton(object sender, System.EventArgs e) {
            // Reads the first selected row; the button is enabled only when exactly one row is
            // selected and the UI is not blocked.
            SnapshotItem item = (this.m_snapshotList.SelectedItems[0] as SnapshotItem);
            // The SnapshotId is converted from long to ulong for the job.
            RestoreSnapshotJob job = new RestoreSnapshotJob(this.m_document, ((ulong)(item.SnapshotId)));
            job.JobFinished += new JobFinishedEventHandler(this.onRestoreFinished);
            job.JobChanged += new JobChangedEventHandler(this.onSnapshotJobChanged);
            // onSnapshotJobChanged receives the job's state changes and blocks the UI while the
            // job is queued or running.
            calnera.Browser.JobManager.schedule(job, JobSchedulingFlags.ShowProgress);
            GC.KeepAlive(this);
        }
        
        private void onListViewSizeChanged(object sender, System.EventArgs e) {
            this.updateColumnsWidth();
        }
        
        private void onRestoreFinished(Job job) {
            RestoreSnapshotJob typedJob = (job as RestoreSnapshotJob);
            // Only a failed restore shows feedback, a details dialog carrying the job's error
            // message; success shows nothing and does not refresh the list here.
            if ((job.Result == JobResult.Error)) {
                DetailsDialog typedDialog = new DetailsDialog();
                typedDialog.Text = calnera.Browser.Product.GetApplicationName();
                typedDialog.MessageHeader = "Restore point operation failed.";
                typedDialog.MessageDescription = "An error occurred during restoring the restore point. It is recommended, to re-open the stack without saving it.";
                typedDialog.MessageIcon = SystemIcons.Error;
                typedDialog.DetailsText = typedJob.ErrorMessage;
                typedDialog.AddCloseButton();
                calnera.BrowserUI.WindowManager.showDialog(typedDialog, this.ParentForm);
                typedDialog.Dispose();
            }
            GC.KeepAlive(this);
        }
        
        private void onDeleteFinished(Job job) {
            DeleteSnapshotJob typedJob = (job as DeleteSnapshotJob);
            BrowserControls.MessageBox msgBox = null;
            if ((job.Result == JobResult.Error)) {
                msgBox = new BrowserControls.MessageBox();
                msgBox.Text = calnera.Browser.Product.GetApplicationName();
                msgBox.MainInstruction = "Error while deleting restore point(s)";
                msgBox.Message = typedJob.ErrorMessage;
                msgBox.MessageIcon = MessageBoxIcon.Error;
                msgBox.MessageBoxButtons = MessageBoxButtons.OK;
                calnera.BrowserUI.WindowManager.showDialog(msgBox, this.ParentForm);
                msgBox.Dispose();
            }
            else {
                // A successful delete is followed by a save, which the confirmation in
                // onDeleteSnapshotButton warns about.
                Document doc = this.m_document;
                calnera.Browser.ExecuteCommand(calnera.Browser.CommandFactory.getSaveFileCommand(doc));
            }
            // Refreshes the list after both success and failure.
            this.updateSnapshotList();
        }
        
        private void onSnapshotJobChanged(calnera.browser.jobs.JobChangedEventArgs e) {
            // Marks the job as this control's own before blocking, so SetUIBlocked hides the
            // warning panel.
            if (((e.State == JobState.Running) 
                        || (e.State == JobState.Queued))) {
                this.SnapshotJobRunning = true;
                this.UiBlocked = true;
            }
            else {
                // Any state except Aborted clears the flag. The UI stays blocked until the job's
                // document lock is removed and checkForDocumentJobs runs.
                if (((e.State != JobState.Aborted) 
                            || (e.State == JobState.Completed))) {
                    this.SnapshotJobRunning = false;
                }
            }
        }
        
        private void onDeleteSnapshotButton(object sender, System.EventArgs e) {
            List<long> itemsToDelete = new List<long>();
            // Collects the SnapshotId of every selected row; the enumerator is disposed in the
            // finally block.
            System.Collections.Generic.IEnumerator<SnapshotItem> enumerator = this.m_snapshotList.SelectedItems.Cast<SnapshotItem>().GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    SnapshotItem item = enumerator.Current;
                    itemsToDelete.Add(item.SnapshotId);
                }
            }
            finally {
                ((System.IDisposable)(enumerator)).Dispose();
            }
            // Nothing is scheduled when no row is selected.
            if ((itemsToDelete.Count == 0)) {
                GC.KeepAlive(this);
                return;
            }
            BrowserControls.MessageBox messageBox = null;
            // Asks for confirmation only when the document has unsaved changes, because a
            // successful delete saves it.
            if (this.m_document.NeedsSaving) {
                string message = "Your dataset needs to be saved when removing restore points. Do you want to continue?";
                messageBox = new BrowserControls.MessageBox("Save document?", message, calnera.Browser.Product.GetApplicationName(), null, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                try {
                    messageBox.ButtonTextOK = "Save";
                    // Cancel ends the handler without a job; the dialog is disposed on both paths.
                    if ((calnera.BrowserUI.WindowManager.showDialog(messageBox, this.ParentForm) == DialogResult.Cancel)) {
                        GC.KeepAlive(this);
                        return;
                    }
                }
                finally {
                    messageBox.Dispose();
                }
            }
            // All collected Ids go into one job, and it shares the state handler with restore
            // jobs.
            DeleteSnapshotJob job = new DeleteSnapshotJob(this.m_document, itemsToDelete);
            job.JobFinished += new JobFinishedEventHandler(this.onDeleteFinished);
            job.JobChanged += new JobChangedEventHandler(this.onSnapshotJobChanged);
            calnera.Browser.JobManager.schedule(job, JobSchedulingFlags.ShowProgress);
            GC.KeepAlive(this);
        }
    }
}
