/*
 * Lets the user build an ordered list of filename patterns, each paired with a channel number, and
 * previews the channel each selected grid row would get. SetRows copies the selected rows in
 * grid-index order, updates the headline and runs a preview. HandleUpdatePreview recompiles every
 * detector's regex, rebuilds the preview list from the rows' backing DataView and gives each file
 * the channel of the first matching detector. HandleOkClick reruns the preview and writes each
 * parsed channel back into the row's "out_c" column as a ChannelArray. Detectors are list items
 * whose editing controls are embedded in the cells of the pattern list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BrowserControls;

namespace importhandler.dialogs {
	internal class DetectChannelNamesDialog : Form {
        /// <summary>
        /// Sorted by grid row index and empty when SetRows got null; it is null until SetRows is
        /// called, and the preview treats null like empty.
        /// </summary>
        private DataGridViewRow[] m_selectedRows;
        private System.ComponentModel.IContainer components;
        private ListViewEmbedded m_channelListView;
        private SortableListView m_listview;
        private System.Windows.Forms.ColumnHeader m_channelColumn;
        private System.Windows.Forms.ColumnHeader m_errorColumn;
        private System.Windows.Forms.ColumnHeader m_fileColumn;
        private System.Windows.Forms.ColumnHeader m_indexColumn;
        private System.Windows.Forms.ColumnHeader m_scopeColumn;
        private System.Windows.Forms.ErrorProvider m_errorProvider;
        private System.Windows.Forms.Label m_headline;

        public DetectChannelNamesDialog() {
			InitializeComponent();
            m_channelListView.SmallImageList = new ImageList();
            m_channelListView.SmallImageList.ImageSize = new Size(1, 21); // hack to set the height of a cell in a listview
            // The dialog opens with one detector: pattern "Ch0", channel 0.
            AddChannelDetector();
        }

        public void SetRows(DataGridViewSelectedRowCollection rowCollection)
        {
            if (rowCollection == null)
            {
                m_selectedRows = new DataGridViewRow[0];
            }
            else
            {
                m_selectedRows = new DataGridViewRow[rowCollection.Count];
                rowCollection.CopyTo(m_selectedRows, 0);
                // Sorting by Index makes the preview and the write-back follow grid order, not the
                // order in which rows were selected.
                Array.Sort(m_selectedRows, (a, b) => a.Index.CompareTo(b.Index));
            }

            string textTemplate = "You have {0} {1} selected. Specify a pattern to identify import parameters in a file name. Click OK to update the identified parameters for the selected {1}.";
            // A single row gives "You have 1 entry selected..."; any other count, including 0,
            // uses "entries".
            if (m_selectedRows.Length == 1)
            {
                m_headline.Text = string.Format(textTemplate, 1, "entry");
            }
            else
            {
                m_headline.Text = string.Format(textTemplate, m_selectedRows.Length, "entries");
            }

            HandleUpdatePreview(null, EventArgs.Empty); // don't wait for textchanged from a textbox
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
	        ContextHelpProvider.ShowHelp(3302);
            // Marking the event handled keeps it from bubbling further.
            hevent.Handled = true;
        }

        private void HandleUpdatePreview(object sender, EventArgs e)
        {
            m_listview.BeginUpdate();
            // Both optional columns are dropped on every refresh; the error column is added back
            // only when some file matched no pattern, and the scope column is not added back here.
            m_listview.Columns.Remove(m_scopeColumn);
            m_listview.Columns.Remove(m_errorColumn);
            m_listview.Items.Clear();

            if (m_selectedRows == null || m_selectedRows.Length == 0)
            {
                m_listview.EndUpdate();
                return;
            }

            ChannelDetector[] channelDetectorArray = new ChannelDetector[m_channelListView.Items.Count];
            m_channelListView.Items.CopyTo(channelDetectorArray, 0);
            foreach (ChannelDetector detector in channelDetectorArray)
            {
                detector.CompileRegex();
            }

            List<ListViewItem> itemsWithoutResult = new List<ListViewItem>();
            // The grid row's Index is used as a position in the DataView bound as the grid's
            // DataSource, so grid rows and view rows must line up.
            DataView view = (DataView) m_selectedRows[0].DataGridView.DataSource;
            foreach (DataGridViewRow row in m_selectedRows)
            {
                DataRow d = view[row.Index].Row;
                var item = CreateItem(d);
                item.Tag = d;
                // UpdateItem adds the channel sub-item only on a match; unmatched items keep just
                // index and file.
                if ( ! UpdateItem(item, channelDetectorArray) )
                {
                    itemsWithoutResult.Add(item);
                }
            }

            if (itemsWithoutResult.Count > 0)
            {
                m_listview.Columns.Add(m_errorColumn);
            }

            // do this seperately from UpdateItem since Items.Add(item) appends the new item after sorting
            foreach (ListViewItem item in itemsWithoutResult)
            {
                // With the scope column removed, the error column sits at index 3, while unmatched
                // items have 2 sub-items, so two empty ones are added before the message is set at
                // index 3.
                int columnIndex = m_errorColumn.Index;
                while (item.SubItems.Count <= columnIndex)
                {
                    item.SubItems.Add(string.Empty);
                }
                item.SubItems[columnIndex].Text = "Error: pattern does not match";
            }

            m_listview.EndUpdate();
        }

        private void HandleOkClick(object sender, EventArgs e)
        {
            // calculate channel values for empty ones
            HandleUpdatePreview(sender, e);

            // update datatable based on preview
            foreach (ListViewItem item in m_listview.Items)
            {
                int newChannel;
                // Sub-item 2 is the channel column; unmatched items have an empty string or none
                // there, TryParse fails and their row keeps its old value.
                if (Int32.TryParse(item.SubItems[2].Text, out newChannel))
                {
                    DataRow row = (DataRow) item.Tag;
                    row["out_c"] = new ChannelArray(newChannel);
                }
            }
        }

        private void HandleChannelDetectorRemove(object sender, EventArgs e)
        {
            // handleRemoveClicked raises RemoveClick with the detector itself as sender.
            ChannelDetector toRemove = sender as ChannelDetector;
            if (toRemove != null)
            {
                m_channelListView.Items.Remove(toRemove);
            }
        }

        private void HandleAddChannelDetector(object sender, EventArgs e)
        {
            AddChannelDetector();
        }

        private ListViewItem CreateItem(DataRow row)
        {
            string index = row["index"].ToString();
            string file = row["file"].ToString();

            ListViewItem item = m_listview.Items.Add(index);
            item.SubItems.Add(file);
            return item;
        }

        private bool UpdateItem(ListViewItem item, Array channelDetectorArray)
        {
            string filename = item.SubItems[1].Text;
            // The first match wins, so order matters: for "img_Ch10.tif" both "Ch1" and "Ch10"
            // match, and whichever is listed first decides the channel.
            foreach (ChannelDetector detector in channelDetectorArray)
            {
                if (detector.Matches(filename))
                {
                    // CreateItem added index and file, so this becomes sub-item 2, which
                    // HandleOkClick reads.
                    item.SubItems.Add(detector.Channel.ToString());
                    return true;
                }
            }
            return false;
        }

        private void AddChannelDetector()
        {
            ChannelDetector detector = new ChannelDetector();
            // The default channel is the current detector count, so the second one added gets
            // channel 1 and pattern "Ch1"; after a removal this can repeat a channel already in
            // use.
            detector.Channel = m_channelListView.Items.Count;
            detector.Pattern = "Ch" + detector.Channel.ToString();
            m_channelListView.Items.Add(detector);
            detector.RemoveClick += HandleChannelDetectorRemove;

			// Columns 0, 1 and 2 are the pattern, channel and remove columns; the row is the
			// detector's Index, known only after Items.Add.
			m_channelListView.AddEmbeddedControl(detector.PatternControl, 0, detector.Index, DockStyle.Fill);
			m_channelListView.AddEmbeddedControl(detector.ChannelControl, 1, detector.Index, DockStyle.Fill);
			m_channelListView.AddEmbeddedControl(detector.RemoveControl, 2, detector.Index, DockStyle.None);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A list item that owns its three editing controls; Pattern and Channel are read live from
        /// those controls, so edits show up at the next CompileRegex.
        /// </summary>
        private class ChannelDetector : ListViewItem
        {
            private TextBox m_patternTextbox;
            private NumericUpDown m_channelTextbox;
            private Button m_removeButton;
            private Regex m_regex;

            public ChannelDetector()
            {
                m_patternTextbox = new TextBox();
                m_channelTextbox = new NumericUpDown();
                m_channelTextbox.TextAlign = HorizontalAlignment.Right;
                m_channelTextbox.Minimum = 0;
                // Capping at int.MaxValue keeps Decimal.ToInt32 in the Channel getter from
                // overflowing.
                m_channelTextbox.Maximum = int.MaxValue;
                m_removeButton = new Button();
                m_removeButton.Text = "-";
                m_removeButton.Click += handleRemoveClicked;
                m_removeButton.Size = new Size(23, 21);
                m_removeButton.UseVisualStyleBackColor = true;
            }

            public String Pattern
            {
                get
                {
                    return m_patternTextbox.Text;
                }
                set
                {
                    m_patternTextbox.Text = value;
                }
            }

            public int Channel
            {
                get
                {
                    return Decimal.ToInt32(m_channelTextbox.Value);
                }
                set
                {
                    m_channelTextbox.Value = value;
                }
            }

            public bool ShowRemoveButton
            {
                get
                {
                    return m_removeButton.Visible;
                }
                set
                {
                    m_removeButton.Visible = value;
                }
            }

            public Control PatternControl
            {
                get
                {
                    return m_patternTextbox;
                }
            }

            public Control ChannelControl
            {
                get
                {
                    return m_channelTextbox;
                }
            }

            public Control RemoveControl
            {
                get
                {
                    return m_removeButton;
                }
            }

            public event EventHandler RemoveClick;
            
            private void handleRemoveClicked(object sender, EventArgs e)
            {
                if (RemoveClick != null)
                {
                    RemoveClick(this, e);
                }
            }

            public void CompileRegex()
            {
                string p = PatternMatching.EscapeRegex(Pattern);
                // The prefix and suffix let the pattern match anywhere in the name: an escaped
                // pattern Ch2 becomes .*?Ch2.*$, which with IgnoreCase matches "A_ch2_t0.tif".
                p = ".*?" + p;
                p += ".*$";
                m_regex = new Regex(p, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            public bool Matches(string filename)
            {
                // m_regex is set only by CompileRegex, so it must run first; HandleUpdatePreview
                // compiles every detector before matching.
                return m_regex.IsMatch(filename);
            }
        }

        /// <summary>
        /// Designer-built layout; the OK button has DialogResult.OK, so clicking it runs
        /// HandleOkClick and also sets the form's result to OK.
        /// </summary>
        private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
            this.m_listview = new SortableListView();
            this.m_indexColumn = new System.Windows.Forms.ColumnHeader();
            this.m_fileColumn = new System.Windows.Forms.ColumnHeader();
            this.m_channelColumn = new System.Windows.Forms.ColumnHeader();
            this.m_scopeColumn = new System.Windows.Forms.ColumnHeader();
            this.m_errorColumn = new System.Windows.Forms.ColumnHeader();
            this.m_channelListView = new BrowserControls.ListViewEmbedded();
            this.m_headline = new System.Windows.Forms.Label();
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            System.Windows.Forms.Label notePlanesAndChannelsAreZeroIndexedLabel;
            BrowserControls.DialogButtonPanel buttonPanel;
            System.Windows.Forms.Button cancelButton;
            System.Windows.Forms.Button okButton;
            System.Windows.Forms.Panel contentPanel;
            System.Windows.Forms.Label previewLabel;
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
            System.Windows.Forms.Button addButton;
            System.Windows.Forms.Button updatePreview;
            System.Windows.Forms.ColumnHeader patternColumn;
            System.Windows.Forms.ColumnHeader detectorChannelColumn;
            System.Windows.Forms.ColumnHeader removeColumn;
            notePlanesAndChannelsAreZeroIndexedLabel = new System.Windows.Forms.Label();
            buttonPanel = new BrowserControls.DialogButtonPanel();
            cancelButton = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            contentPanel = new System.Windows.Forms.Panel();
            previewLabel = new System.Windows.Forms.Label();
            flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            addButton = new System.Windows.Forms.Button();
            updatePreview = new System.Windows.Forms.Button();
            patternColumn = new System.Windows.Forms.ColumnHeader();
            detectorChannelColumn = new System.Windows.Forms.ColumnHeader();
            removeColumn = new System.Windows.Forms.ColumnHeader();
            buttonPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            flowLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // previewLabel
            // 
            previewLabel.AutoSize = true;
            previewLabel.Dock = System.Windows.Forms.DockStyle.Top;
            previewLabel.Location = new System.Drawing.Point(15, 200);
            previewLabel.Name = "previewLabel";
            previewLabel.Padding = new System.Windows.Forms.Padding(0, 9, 0, 0);
            previewLabel.Size = new System.Drawing.Size(48, 22);
            previewLabel.TabIndex = 4;
            previewLabel.Text = "Preview:";
            // 
            // buttonPanel
            // 
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);
            buttonPanel.Location = new System.Drawing.Point(0, 477);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Size = new System.Drawing.Size(646, 43);
            buttonPanel.TabIndex = 6;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(548, 10);
            cancelButton.Margin = new System.Windows.Forms.Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 0;
            cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            okButton.Location = new System.Drawing.Point(465, 10);
            okButton.Margin = new System.Windows.Forms.Padding(8);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.Click += new System.EventHandler(this.HandleOkClick);
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(this.m_listview);
            contentPanel.Controls.Add(notePlanesAndChannelsAreZeroIndexedLabel);
            contentPanel.Controls.Add(previewLabel);
            contentPanel.Controls.Add(flowLayoutPanel);
            contentPanel.Controls.Add(this.m_channelListView);
            contentPanel.Controls.Add(this.m_headline);
            contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            contentPanel.Location = new System.Drawing.Point(0, 0);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new System.Windows.Forms.Padding(15);
            contentPanel.Size = new System.Drawing.Size(646, 477);
            contentPanel.TabIndex = 7;
            // 
            // m_listview
            // 
            this.m_listview.AllowColumnReorder = true;
            this.m_listview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_indexColumn,
            this.m_fileColumn,
            this.m_channelColumn,
            this.m_scopeColumn,
            this.m_errorColumn});
            this.m_listview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listview.FullRowSelect = true;
            this.m_listview.HideSelection = false;
            this.m_listview.Location = new System.Drawing.Point(15, 222);
            this.m_listview.Name = "m_listview";
            this.m_listview.Size = new System.Drawing.Size(616, 227);
            this.m_listview.TabIndex = 2;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.UseDefaultSorting = true;
            this.m_listview.View = System.Windows.Forms.View.Details;
            // 
            // m_indexColumn
            // 
            this.m_indexColumn.Text = "Index";
            this.m_indexColumn.Width = 40;
            // 
            // m_fileColumn
            // 
            this.m_fileColumn.Text = "File";
            this.m_fileColumn.Width = 280;
            // 
            // m_channelColumn
            // 
            this.m_channelColumn.Text = "Channel";
            // 
            // m_scopeColumn
            // 
            this.m_scopeColumn.Text = "Image Set";
            // 
            // m_errorColumn
            // 
            this.m_errorColumn.Text = "Error";
            // 
            // notePlanesAndChannelsAreZeroIndexedLabel
            // 
            notePlanesAndChannelsAreZeroIndexedLabel.AutoSize = true;
            notePlanesAndChannelsAreZeroIndexedLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
            notePlanesAndChannelsAreZeroIndexedLabel.Location = new System.Drawing.Point(15, 449);
            notePlanesAndChannelsAreZeroIndexedLabel.Name = "offset0note";
            notePlanesAndChannelsAreZeroIndexedLabel.Size = new System.Drawing.Size(440, 13);
            notePlanesAndChannelsAreZeroIndexedLabel.TabIndex = 9;
            notePlanesAndChannelsAreZeroIndexedLabel.Text = "Note: All values in this table start with \'0\' for the first plane, time point, channe" +
    "l and image set";
            // 
            // flowLayoutPanel
            // 
            flowLayoutPanel.AutoSize = true;
            flowLayoutPanel.Controls.Add(addButton);
            flowLayoutPanel.Controls.Add(updatePreview);
            flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            flowLayoutPanel.Location = new System.Drawing.Point(15, 171);
            flowLayoutPanel.Name = "addButtonPanel";
            flowLayoutPanel.Size = new System.Drawing.Size(616, 29);
            flowLayoutPanel.TabIndex = 8;
            // 
            // addButton
            // 
            addButton.Location = new System.Drawing.Point(3, 3);
            addButton.Name = "addButton";
            addButton.Size = new System.Drawing.Size(75, 23);
            addButton.TabIndex = 8;
            addButton.Text = "Add";
            addButton.UseVisualStyleBackColor = true;
            addButton.Click += new System.EventHandler(this.HandleAddChannelDetector);
            // 
            // updatePreview
            // 
            updatePreview.Location = new System.Drawing.Point(84, 3);
            updatePreview.Name = "updatePreview";
            updatePreview.Size = new System.Drawing.Size(95, 23);
            updatePreview.TabIndex = 10;
            updatePreview.Text = "Update preview";
            updatePreview.UseVisualStyleBackColor = true;
            updatePreview.Click += new System.EventHandler(this.HandleUpdatePreview);
            // 
            // m_channelListView
            // 
            this.m_channelListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            patternColumn,
            detectorChannelColumn,
            removeColumn});
            this.m_channelListView.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_channelListView.FullRowSelect = true;
            this.m_channelListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_channelListView.HideSelection = false;
            this.m_channelListView.Location = new System.Drawing.Point(15, 51);
            this.m_channelListView.MultiSelect = false;
            this.m_channelListView.Name = "m_channelListView";
            this.m_channelListView.Size = new System.Drawing.Size(616, 120);
            this.m_channelListView.TabIndex = 1;
            this.m_channelListView.UseCompatibleStateImageBehavior = false;
            this.m_channelListView.View = System.Windows.Forms.View.Details;
            // 
            // patternColumn
            // 
            patternColumn.Text = "Pattern";
            patternColumn.Width = 300;
            // 
            // detectorChannelColumn
            // 
            detectorChannelColumn.Text = "Channel";
            detectorChannelColumn.Width = 100;
            // 
            // removeColumn
            // 
            removeColumn.Text = "";
            removeColumn.Width = 30;
            // 
            // m_headline
            // 
            this.m_headline.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_headline.Location = new System.Drawing.Point(15, 15);
            this.m_headline.Name = "m_headline";
            this.m_headline.Size = new System.Drawing.Size(616, 36);
            this.m_headline.TabIndex = 6;
            this.m_headline.Text = "You have {0} entries selected. Specify a pattern to identify import parameters in" +
    " a file name. Click OK to update the identified parameters for the selected entr" +
    "ies.";
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.m_errorProvider.ContainerControl = this;
            // 
            // DetectChannelNamesDialog
            // 
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = cancelButton;
            this.ClientSize = new System.Drawing.Size(646, 520);
            this.Controls.Add(contentPanel);
            this.Controls.Add(buttonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 300);
            this.Name = "DetectChannelNamesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Detect Channel Names";
            buttonPanel.ResumeLayout(false);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            flowLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
    }
}
