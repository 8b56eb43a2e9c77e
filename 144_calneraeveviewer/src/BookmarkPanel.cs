/*
 * Shows the bookmarks of the current document and scope as a list with a toolbar for creating,
 * replacing, deleting, restoring, importing and exporting them, and forwards each action to the
 * shared BookmarkHandler. The handler's BookmarksChanged event rebuilds the list, while document
 * changes, scope changes and document metadata changes run OnDocumentOrScopeChanged, which clears
 * or reloads the handler's bookmarks. The panel counts its own bookmark edits in
 * m_ignoreMetadataUpdates so that metadata notifications handled during an edit do not start a
 * second full reload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using BrowserControls;
using calnera.browser;
using calnera.eveviewer.bookmarks;

using calnera.eveviewer.palettes;

using calnera.eveviewer.viewer;
using calnera.eveviewer.Properties;

using IO = System.IO;
using calnera.ImageAbstraction;
using System.Drawing;

namespace calnera.eveviewer
{
	class BookmarkPanel : UserControl
	{
        /// <summary>
        /// Owns the bookmark collection; the panel only calls into it and redraws the list when it
        /// reports a change.
        /// </summary>
        readonly private BookmarkHandler m_bookmarkHandler;
        readonly private EveViewer m_parent;

        /// <summary>
        /// Document whose MetadataChanged event is currently hooked; swapped only through
        /// SetDocument so exactly one document stays subscribed.
        /// </summary>
        private Document m_document;

        /// <summary>
        /// Number of metadata updates to ignore while greater than 0.
        /// </summary>
        private int m_ignoreMetadataUpdates;


        #region Public methods

        /// <summary>
        /// SetDocument comes after InitializeComponent because it reaches m_toolstrip and the list
        /// box through OnDocumentOrScopeChanged; it also performs the first load for whatever
        /// document is already open.
        /// </summary>
        public BookmarkPanel(EveViewer parent, BookmarkHandler bookmarkHandler)
        {			
            m_parent = parent;
            m_bookmarkHandler = bookmarkHandler;

            m_bookmarkHandler.BookmarksChanged += m_bookmarkHandler_BookmarkCollectionChanged;

            InitializeComponent();

            ViewerContext ctx = m_parent.ViewModel.ViewModelEventHandler as ViewerContext;
            ctx.DocumentChanged += handleDocumentChanged;
            ctx.ScopeChanged += handleScopeChanged;

            SetDocument(ctx.getDocument());
        }

		/// <summary>
		/// SetDocument(null) detaches the MetadataChanged handler from the current document before
		/// the context events are unhooked.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			SetDocument(null);

            ViewerContext ctx = m_parent.ViewModel.ViewModelEventHandler as ViewerContext;
            ctx.DocumentChanged -= handleDocumentChanged;
            ctx.ScopeChanged -= handleScopeChanged;

			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled keeps it from passing on to parent controls after the
            // panel's own help topic is shown.
            ContextHelpProvider.ShowHelp(2001);
            hevent.Handled = true;
        }

        /// <summary>
        /// Suspending around the call means any metadata notification handled meanwhile is dropped;
        /// the list still updates through BookmarksChanged.
        /// </summary>
        public void AddNewBookmark()
        {
            SuspendMetadataUpdates();

            m_bookmarkHandler.CreateBookmark();

            ResumeMetadataUpdates();
        }
        #endregion // Public methods

        #region Private methods

        private void handleDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            this.SetDocument(args.NewDocument);
        }

        /// <summary>
        /// Unsubscribe from the old document before replacing it, then subscribe to the new one; a
        /// null document leaves nothing hooked and disables the toolbar.
        /// </summary>
        private void SetDocument(Document document)
        {
            if( m_document != null )
            {
                m_document.MetadataChanged -= handleMetadataChanged;
            }

            m_document = document;

            if (m_document != null)
            {
                m_document.MetadataChanged += handleMetadataChanged;
            }

            OnDocumentOrScopeChanged();
        }

        private void handleMetadataChanged(object sender, MetadataEventArgs args)
        {
            // The event is handed to OnMetadataChanged through BrowserUI.RunAsync instead of being
            // handled on the raising call.
            BrowserUI.RunAsync<MetadataEventArgs>(OnMetadataChanged, args);
        }

        void handleScopeChanged(object sender, ScopeEventArgs e)
        {
            OnDocumentOrScopeChanged();
        }

        /// <summary>
        /// Does nothing when no bookmark is selected, so the Delete key is harmless on an empty
        /// list.
        /// </summary>
        private void DeleteBookmark()
        {
            BookmarkMetadata bookmark = this.m_bookmarkListBox.SelectedBookmark;
            if (bookmark != null)
            {
                SuspendMetadataUpdates();

                m_bookmarkHandler.Remove(bookmark);

                ResumeMetadataUpdates();
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            AddNewBookmark();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            DeleteBookmark();
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            BookmarkMetadata bookmark = this.m_bookmarkListBox.SelectedBookmark;
            if (bookmark != null)
            {
                SuspendMetadataUpdates();

                m_bookmarkHandler.RefreshBookmark(bookmark);

                ResumeMetadataUpdates();
            }
        }

        private void restoreButton_Click(object sender, EventArgs e)
        {
            // The button is enabled only while a bookmark is selected, see UpdateToolbarButtons.
            m_bookmarkHandler.ApplyBookmark(this.m_bookmarkListBox.SelectedBookmark);
        }

        private void m_bookmarkListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateToolbarButtons();
        }

        private void header_Closed(object sender, EventArgs e)
        {
            this.m_parent.BookmarksVisible = false;
        }

        private void m_bookmarkListBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 when the click lands below the last item, so
            // double-clicking empty space restores nothing.
            int pos = m_bookmarkListBox.IndexFromPoint(e.Location);

            if (pos >= 0)
            {
                m_bookmarkHandler.ApplyBookmark(m_bookmarkListBox.Items[pos] as BookmarkMetadata);
            }
        }

        private void bookmarkListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteBookmark();
            }
            else if (e.KeyCode == Keys.Return)
            {
                m_bookmarkHandler.ApplyBookmark(this.m_bookmarkListBox.SelectedBookmark);
            }
        }

        private void importButton_Click(object sender, EventArgs e)
        {
            string fileName;
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.Filter = "Bookmark files (*.bookmarks)|*.bookmarks|All files (*.*)|*.*";
                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                fileName = fileDialog.FileName;
            }

            // Metadata updates are suppressed during the import, so the explicit reload below is
            // what brings the imported bookmarks into view.
            SuspendMetadataUpdates();
            m_bookmarkHandler.ImportBookmarks(fileName);
            ResumeMetadataUpdates();

            // Refresh UI
            OnDocumentOrScopeChanged();
        }

        private void exportButton_Click(object sender, EventArgs e)
        {
            string fileName;
            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = "Bookmark files (*.bookmarks)|*.bookmarks|All files (*.*)|*.*";

                Document document = m_parent.ViewModel.getDocument();
                if (document != null)
                {
                    // Suggests a name next to the document, e.g. a document file "scan.tif" gives
                    // "scan.bookmarks".
                    fileDialog.FileName = IO.Path.ChangeExtension(document.getFileName(), ".bookmarks");
                }

                if (fileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                fileName = fileDialog.FileName;
            }

            m_bookmarkHandler.ExportBookmarks(fileName);
        }


        /// <summary>
        /// Delete, replace and restore need a selection; export needs at least one listed bookmark.
        /// </summary>
        private void UpdateToolbarButtons()
        {
            // Determine whether the selected bookmark is valid
            bool isSelected = this.m_bookmarkListBox.SelectedBookmark != null;
            this.deleteButton.Enabled = isSelected;
            this.refreshButton.Enabled = isSelected;
            this.restoreButton.Enabled = isSelected;

            // Determine whether the export should be enabled
            int bookmarkCount = this.m_bookmarkListBox.Items.Count;
            this.exportButton.Enabled = bookmarkCount > 0;
        }

        /// <summary>
        /// Cached thumbnails are released before the collection is cleared or reloaded; without a
        /// document or a scope image the bookmarks are cleared and the whole toolbar disabled.
        /// </summary>
        private void OnDocumentOrScopeChanged()
        {
            BrowserUI.RunUI(() =>
            {
                ReleaseCachedThumbnails();

                IImage5D scopeImage = m_parent.ViewModel.getScope();
                if ((m_document == null) || (scopeImage == null))
                {
                    m_bookmarkHandler.ClearBookmarks();
                    m_toolstrip.Enabled = false;
                }
                else
                {
                    m_bookmarkHandler.LoadBookmarksForScope();
                    m_toolstrip.Enabled = true;
                    UpdateToolbarButtons();
                }
            });
        }


        /// <summary>
        /// Rebuilds the list from the handler's current array and tries to keep the selected
        /// position.
        /// </summary>
        void m_bookmarkHandler_BookmarkCollectionChanged(object sender, EventArgs e)
        {
            int index = this.m_bookmarkListBox.SelectedIndex;
            BookmarkMetadata[] bookmarks = m_bookmarkHandler.GetBookmarks();

            ReleaseCachedThumbnails();

            m_bookmarkListBox.Items.Clear();
            m_bookmarkListBox.Items.AddRange(bookmarks);
            // Clamps the old index to the new length: index 3 with 3 bookmarks left selects 2, the
            // last one; an empty list gives -1, meaning no selection, and a previous -1 stays -1.
            this.m_bookmarkListBox.SelectedIndex = Math.Min(index, bookmarks.Length - 1);

            UpdateToolbarButtons();

            // Trigger repaint
            m_parent.ViewModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.Stack, null);
        }

        /// <summary>
        /// Items that are not BookmarkMetadata are skipped by the as cast and the null-conditional
        /// call.
        /// </summary>
        private void ReleaseCachedThumbnails()
        {
            foreach (object obj in m_bookmarkListBox.Items)
            {
                BookmarkMetadata bookmark = obj as BookmarkMetadata;
                bookmark?.SetCachedThumbnail(null);
            }
        }

        /// <summary>
        /// A counter rather than a flag lets suspensions nest: two suspends and one resume leave 1,
        /// so updates are still ignored.
        /// </summary>
        private void SuspendMetadataUpdates()
        {
            ++m_ignoreMetadataUpdates;
        }

        private void ResumeMetadataUpdates()
        {
            --m_ignoreMetadataUpdates;
        }

        private bool IgnoreMetadataUpdates
        {
            get { return m_ignoreMetadataUpdates > 0; }
        }

        /// <summary>
        /// Modified or Removed notices for ids the handler does not hold are ignored; any other
        /// change type, or a change to a known bookmark, triggers a full reload.
        /// </summary>
        private void OnMetadataChanged(MetadataEventArgs args)
        {
            if (IgnoreMetadataUpdates)
                return;

            MetadataEventArgs.ChangeType changeType = args.Change;
            if ((changeType == MetadataEventArgs.ChangeType.Modified || changeType == MetadataEventArgs.ChangeType.Removed)
                && !m_bookmarkHandler.HasBookmark(args.MetadataId))
            {
                return;
            }

            OnDocumentOrScopeChanged();
        }

        #endregion // Private methods

        #region Code generated by windows forms designer

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_toolstrip = new BrowserControls.BrowserToolStrip();
            this.restoreButton = new ToolStripButton();
            this.separator = new ToolStripSeparator();
            this.addButton = new ToolStripButton();
            this.refreshButton = new ToolStripButton();
            this.deleteButton = new ToolStripButton();
            this.importButton = new ToolStripButton();
            this.exportButton = new ToolStripButton();
            BrowserViewPartHeader m_header = new BrowserViewPartHeader();
            m_bookmarkListBox = new BookmarkListBox();

            this.m_toolstrip.SuspendLayout();
            this.SuspendLayout();

            // 
            // header
            // 
            m_header.BorderSides = BorderPanelSides.None;
            m_header.CollapseButton = false;
            m_header.Dock = DockStyle.Top;
            m_header.Location = new System.Drawing.Point( 0, 0);
            m_header.Name = "header";
            m_header.Size = new System.Drawing.Size( 164, 20);
            m_header.TabIndex = 0;
            m_header.Text = "Bookmarks";
            m_header.Closed += header_Closed;

            // 
            // m_toolstrip
            // 
            this.m_toolstrip.AutoSize = false;
            this.m_toolstrip.GripStyle = ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new ToolStripItem[] {
            this.restoreButton,
            this.separator,
            this.addButton,
            this.refreshButton,
            this.deleteButton,
            this.importButton,
            this.exportButton});
            this.m_toolstrip.Location = new System.Drawing.Point(0, 20);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_toolstrip.Size = new System.Drawing.Size( 164, 25);
            this.m_toolstrip.TabIndex = 1;

            // 
            // restoreButton
            // 
            this.restoreButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.restoreButton.Enabled = false;
            this.restoreButton.Image = Resources.bookmark_open;
            this.restoreButton.Name = "restoreButton";
            this.restoreButton.Size = new System.Drawing.Size( 23, 22);
            this.restoreButton.Text = "Restore Bookmark";
            this.restoreButton.Click += restoreButton_Click;

            // 
            // separator
            // 
            this.separator.Name = "separator";
            this.separator.Size = new System.Drawing.Size( 6, 25);

            // 
            // addButton
            // 
            this.addButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.addButton.Image = Resources.action_add;
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size( 23, 22);
            this.addButton.Text = "Create Bookmark";
            this.addButton.Click += addButton_Click;

            // 
            // refreshButton
            // 
            this.refreshButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.refreshButton.Enabled = false;
            this.refreshButton.Image = Resources.keyframe_replace;
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.Size = new System.Drawing.Size( 23, 22);
            this.refreshButton.Text = "Replace selected Bookmark";
            this.refreshButton.Click += refreshButton_Click;

            // 
            // deleteButton
            // 
            this.deleteButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.deleteButton.Enabled = false;
            this.deleteButton.Image = Resources.action_remove;
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size( 23, 22);
            this.deleteButton.Text = "Delete selected Bookmark";
            this.deleteButton.Click += deleteButton_Click;

            // 
            // importButton
            // 
            this.importButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.importButton.Image = Resources.bookmark_import;
            this.importButton.Name = "importButton";
            this.importButton.Size = new System.Drawing.Size( 23, 22);
            this.importButton.Text = "Import Bookmark(s)";
            this.importButton.Click += importButton_Click;

            // 
            // exportButton
            // 
            this.exportButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.exportButton.Image = Resources.bookmark_export;
            this.exportButton.Name = "exportButton";
            this.exportButton.Size = new System.Drawing.Size( 23, 22);
            this.exportButton.Text = "Export Bookmark(s)";
            this.exportButton.Click += exportButton_Click;

            //
            // m_bookmarkListBox
            //
            this.m_bookmarkListBox.DrawMode = DrawMode.OwnerDrawFixed;
            this.m_bookmarkListBox.ItemHeight = 90;
            this.m_bookmarkListBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_bookmarkListBox.Dock = DockStyle.Fill;
            this.m_bookmarkListBox.IntegralHeight = false;
            this.m_bookmarkListBox.Location = new System.Drawing.Point(0, 45);
            this.m_bookmarkListBox.Name = "m_bookmarkListBox";
            this.m_bookmarkListBox.SelectedBookmark = null;
            this.m_bookmarkListBox.Size = new System.Drawing.Size( 164, 353);
            this.m_bookmarkListBox.TabIndex = 2;
            this.m_bookmarkListBox.SelectedIndexChanged += m_bookmarkListBox_SelectedIndexChanged;
            this.m_bookmarkListBox.KeyDown += bookmarkListBox_KeyDown;
            this.m_bookmarkListBox.MouseDoubleClick += m_bookmarkListBox_MouseDoubleClick;


            // 
            // BookmarkPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(m_bookmarkListBox);
            this.Controls.Add(this.m_toolstrip);
            this.Controls.Add(m_header);
            this.Name = "BookmarkPanel";
            this.Size = new System.Drawing.Size( 164, 398);
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.ResumeLayout(false);
		}
		#endregion


        BrowserToolStrip m_toolstrip;
        ToolStripButton restoreButton;
        ToolStripButton refreshButton;
        ToolStripButton addButton;
        ToolStripButton deleteButton;
        ToolStripButton importButton;
        ToolStripButton exportButton;
        ToolStripSeparator separator;

        BookmarkListBox m_bookmarkListBox;
    }
}
