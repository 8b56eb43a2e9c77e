/*
 * Shows a dialog that lists the objects stored for one image of a document and lets the user check
 * some of them as regions for batch analysis. SetSource must supply the document and image before
 * the form is shown. OnShown then starts UpdateListView, which disables the controls behind a
 * loading label, reads the objects on a worker thread through LoadAnnotations, and hands the
 * finished rows to LoadAnnotationsCompleted. Each row's Tag carries a BatchAnalysisRoi built by
 * CreateListViewItem, and the Add button copies the checked rows' tags into SelectedRegions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Microsoft.Extensions.Logging;

using calnera.analysis.core;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

using BrowserControls;

namespace calnera.analysis.ui.dialogs
{
    // ReSharper disable once InconsistentNaming
    internal class AddRegionsDialog : Form
    {
        private Document m_document;
        private IImage5D m_image;
        private Label m_loadingMessage;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_selectButton;
        private BrowserControls.SortableListView m_listview;
        private System.Windows.Forms.CheckBox m_selectAllCheckbox;
        private System.Windows.Forms.ColumnHeader framesColumn;
        private System.Windows.Forms.ColumnHeader planesColumn;
        private System.Windows.Forms.ColumnHeader boundsColumn;
        private System.Windows.Forms.Button m_cancelButton;
        /// <summary>
        /// Starts as an empty array, so SelectedRegions is never null, even after Cancel or when
        /// nothing is checked.
        /// </summary>
        private BatchAnalysisRoi[] m_selectedRegions = new BatchAnalysisRoi[0];

        public AddRegionsDialog()
        {
            InitializeComponent();
        }

        public void SetSource(Document document, IImage5D image)
        {
            m_document = document;

            m_image = image;
        }

        /// <summary>
        /// Only the Add button's Click handler changes this, so it stays empty if the dialog is
        /// cancelled.
        /// </summary>
        public BatchAnalysisRoi[] SelectedRegions => m_selectedRegions;

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Marking the event handled stops the base form from doing its own help handling.
            hevent.Handled = true;

            ContextHelpProvider.ShowHelp(1004);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            UpdateListView();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            const Keys SelectAll = Keys.A | Keys.Control;

            if (keyData == SelectAll)
            {
                m_listview.BeginUpdate();

                foreach (ListViewItem item in m_listview.Items)
                {
                    item.Checked = true;
                }

                m_listview.EndUpdate();

                // Returning true consumes Ctrl+A so it is not passed on to the focused control;
                // all rows are checked, but the Select All box keeps its state.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// The method is async void so the OnShown override can start the load without waiting. The
        /// code after the await resumes on the UI thread through the WinForms synchronization
        /// context, which lets LoadAnnotationsCompleted work with controls.
        /// </summary>
        private async void UpdateListView()
        {
            m_loadingMessage = new Label
            {
                Size = new Size(200, 50),

                Text = "Loading Regions...",
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,

                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = ContentAlignment.MiddleCenter,
            };

            // Centres the 200-pixel label across the form's width, 100 pixels from the top.
            m_loadingMessage.Location = new Point((Width - m_loadingMessage.Width) / 2, 100);
            Controls.Add(m_loadingMessage);
            // Index 0 puts the label at the front of the z-order, so it is drawn over the list
            // view.
            Controls.SetChildIndex(m_loadingMessage, 0);

            // Disabling these controls prevents checking rows or pressing Add against a
            // half-filled list. LoadAnnotationsCompleted re-enables the same four controls.
            Control[] disabled_controls = GetDisableControls();

            foreach (Control control in disabled_controls)
            {
                control.Enabled = false;
            }

            ListViewItem[] annotationRois = await System.Threading.Tasks.Task.Run(LoadAnnotations);

            LoadAnnotationsCompleted(annotationRois);
        }

        private ListViewItem[] LoadAnnotations()
        {
            ListViewItem[] annotationRois = null;

            IObjectStoreFactory objectStoreFactory = DocumentObjectStore.GetStore(m_document, false);

            // Without a store or an image the method returns an empty array, and the dialog shows
            // an empty list.
            if (objectStoreFactory != null && m_image != null)
            {
                using (IObjectStore objectStore = objectStoreFactory.CreateStore())
                {
                    try
                    {
                        Selection selection = new Selection();
                        selection.SetScope(objectStore.GetScopeID(m_image));
                        // Only these five object kinds are listed, and only their bounds and names
                        // are loaded, which is all CreateListViewItem reads.
                        selection.ObjectTypes = [(int)ObjectType.Annotation, (int)ObjectType.Roi3d, (int)ObjectType.Roi4d, (int)ObjectType.Note, (int)ObjectType.Region];
                        selection.SetParts(ObjectParts.Bounds | ObjectParts.Name);

                        annotationRois = ObjectStoreHelper.LoadObjects(objectStore, selection).Select(CreateListViewItem).ToArray();
                    }
                    catch (Exception exception)
                    {
                        // A failed load is logged and falls through to the empty array below, so
                        // the dialog still opens with an empty list.
                        LogManager.GetLogger<AddRegionsDialog>().LogError(exception, "Failed to load annotations for batch analysis");
                    }
                }
            }

            return annotationRois ?? [];
        }

        private void LoadAnnotationsCompleted(ListViewItem[] items)
        {
            m_listview.BeginUpdate();
            m_listview.Items.Clear();
            m_listview.Items.AddRange(items);

            // The name column is sized to its header and the other three to their content. This
            // runs after AddRange, so the content sizing measures the new rows.
            m_listview.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
            m_listview.Columns[1].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            m_listview.Columns[2].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            m_listview.Columns[3].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);

            // The field is cleared after disposal so it no longer refers to a disposed control.
            Controls.Remove(m_loadingMessage);
            m_loadingMessage.Dispose();
            m_loadingMessage = null;

            m_listview.EndUpdate();

            foreach (Control control in GetDisableControls())
            {
                control.Enabled = true;
            }
        }

        private void m_selectButton_Click(object sender, EventArgs e)
        {
            // The Add button also carries DialogResult OK, so the dialog closes with OK after this
            // handler has copied the checked rows' regions.
            m_selectedRegions = m_listview
                .CheckedItems.Cast<ListViewItem>()
                .Select(itemt => itemt.Tag as BatchAnalysisRoi)
                .ToArray();
        }

        private void selectAllCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // Every row follows the box's new state, so unchecking it also clears rows that were
            // checked one by one.
            bool check = (sender as CheckBox).Checked;
            m_listview.BeginUpdate();

            foreach (ListViewItem item in m_listview.Items)
            {
                item.Checked = check;
            }

            m_listview.EndUpdate();
        }

        private ListViewItem CreateListViewItem(ObjectInfo storageObject)
        {
            BatchAnalysisRoi analysisRoi = new BatchAnalysisRoi
            {
                Id = storageObject.Id,
                Name = storageObject.Name,
            };

            ObjectBounds bounds = storageObject.Bounds;
            analysisRoi.FirstPlane = bounds.Z1;
            analysisRoi.LastPlane = bounds.Z2;
            analysisRoi.FirstFrame = bounds.T1;
            analysisRoi.LastFrame = bounds.T2;
            analysisRoi.X = bounds.X1;
            analysisRoi.Y = bounds.Y1;
            // Bounds are inclusive, so X1 = 10 and X2 = 19 give a width of 10; the height follows
            // the same rule.
            analysisRoi.Width = bounds.X2 - bounds.X1 + 1;
            analysisRoi.Height = bounds.Y2 - bounds.Y1 + 1;

            var roiItem = new ListViewItem(storageObject.Name);
            // Frame and plane indices are shown one-based: T1 = 0 and T2 = 4 appear as "1 - 5".
            roiItem.SubItems.Add(string.Format("{0} - {1}", analysisRoi.FirstFrame + 1, analysisRoi.LastFrame + 1));
            roiItem.SubItems.Add(string.Format("{0} - {1}", analysisRoi.FirstPlane + 1, analysisRoi.LastPlane + 1));
            roiItem.SubItems.Add(string.Format("{0}, {1}, {2}, {3}", analysisRoi.X, analysisRoi.Y, analysisRoi.Width, analysisRoi.Height));
            // m_selectButton_Click reads this Tag back to build SelectedRegions.
            roiItem.Tag = analysisRoi;

            return roiItem;
        }

        private Control[] GetDisableControls()
        {
            // ReSharper disable once InconsistentNaming
            return new Control[]
            {
                m_selectButton,
                m_cancelButton,
                m_selectAllCheckbox,
                m_listview
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // ReSharper disable once InconsistentNaming
        private void InitializeComponent()
        {
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_selectButton = new System.Windows.Forms.Button();
            this.m_listview = new BrowserControls.SortableListView();
            this.framesColumn = new System.Windows.Forms.ColumnHeader();
            this.planesColumn = new System.Windows.Forms.ColumnHeader();
            this.boundsColumn = new System.Windows.Forms.ColumnHeader();
            this.m_selectAllCheckbox = new System.Windows.Forms.CheckBox();
            System.Windows.Forms.ColumnHeader columnHeader2 = new System.Windows.Forms.ColumnHeader();
            System.Windows.Forms.Label topLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(326, 286);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 4;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // columnHeader2
            // 
            columnHeader2.Text = "Name";
            columnHeader2.Width = 120;
            // 
            // topLabel
            // 
            topLabel.AutoSize = true;
            topLabel.Location = new System.Drawing.Point(12, 9);
            topLabel.Name = "topLabel";
            topLabel.Size = new System.Drawing.Size(212, 13);
            topLabel.TabIndex = 7;
            topLabel.Text = "Select objects from the input document";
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
            columnHeader2,
            this.framesColumn,
            this.planesColumn,
            this.boundsColumn});
            this.m_listview.FullRowSelect = true;
            this.m_listview.Location = new System.Drawing.Point(12, 25);
            this.m_listview.Name = "m_listview";
            this.m_listview.Size = new System.Drawing.Size(389, 247);
            this.m_listview.TabIndex = 3;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.UseDefaultSorting = true;
            this.m_listview.View = System.Windows.Forms.View.Details;
            // 
            // framesColumn
            // 
            this.framesColumn.Text = "Time Points";
            // 
            // planesColumn
            // 
            this.planesColumn.Text = "Planes";
            // 
            // boundsColumn
            // 
            this.boundsColumn.Text = "Bounds (X, Y, Width, Height)";
            // 
            // m_selectAllCheckbox
            // 
            this.m_selectAllCheckbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_selectAllCheckbox.AutoSize = true;
            this.m_selectAllCheckbox.Location = new System.Drawing.Point(12, 290);
            this.m_selectAllCheckbox.Name = "m_selectAllCheckbox";
            this.m_selectAllCheckbox.Size = new System.Drawing.Size(70, 17);
            this.m_selectAllCheckbox.TabIndex = 6;
            this.m_selectAllCheckbox.Text = "Select All";
            this.m_selectAllCheckbox.UseVisualStyleBackColor = true;
            this.m_selectAllCheckbox.CheckedChanged += new System.EventHandler(this.selectAllCheckbox_CheckedChanged);
            // 
            // AddRegionsDialog
            // 
            this.AcceptButton = this.m_selectButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(413, 321);
            this.Controls.Add(topLabel);
            this.Controls.Add(this.m_selectAllCheckbox);
            this.Controls.Add(this.m_selectButton);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_listview);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(360, 360);
            this.Name = "AddRegionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Regions";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

}
