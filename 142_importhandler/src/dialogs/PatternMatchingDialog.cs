/*
 * A dialog where the user types a pattern for imported file names, previews how each row's file
 * name splits into X, Y, channel, plane, time point and image set values, and sets numeric
 * offsets. setRows hands the rows to a virtual list view model, seeds the pattern from the first
 * row's file name and the grid size from its in_width/in_height columns, then builds a preview.
 * Editing the pattern or an offset only raises m_updateRequired. The preview is rebuilt by the
 * preview button, by Enter in the pattern box, or by OK while the flag is set. On OK the current
 * offsets are applied to each non-null pattern result held by the model.
 */
#region Imports

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static calnera.Browser;
using BrowserControls;

#endregion

namespace importhandler.dialogs {
    internal class PatternMatchingDialog : Form {
        /// <summary>
        /// Raised at construction and by every pattern or offset change; handleOkClick reads it to
        /// decide whether to rebuild the preview before applying offsets.
        /// </summary>
        private bool m_updateRequired;
        /// <summary>
        /// Holds the data rows and the pattern results shown by m_listview, and acts as that list
        /// view's model.
        /// </summary>
        private PatternMatchingListViewModel m_listViewModel;

        private IContainer components;
        private VirtualListView m_listview;
        private Button m_moreButton;
        private ColumnHeader m_channelColumn;
        private ColumnHeader m_fileColumn;
        private ColumnHeader m_frameColumn;
        private ColumnHeader m_indexColumn;
        private ColumnHeader m_planeColumn;
        private ColumnHeader m_scopeColumn;
        private ColumnHeader m_xColumn;
        private ColumnHeader m_yColumn;
        private Label m_moreOptionsBorder;
        private NumericUpDown m_channelOffset;
        private NumericUpDown m_frameOffset;
        private NumericUpDown m_gridHeight;
        private NumericUpDown m_gridOffsetX;
        private NumericUpDown m_gridOffsetY;
        private NumericUpDown m_gridWidth;
        private NumericUpDown m_planeOffset;
        private NumericUpDown m_scopeOffset;
        private NumericUpDown m_xOffset;
        private NumericUpDown m_yOffset;
        private TableLayoutPanel m_moreOptions;
        private TextBox m_patternText;
        private Button m_previewButton;
        private Label m_previewLabel;
        private Label m_helpText;
        private Label m_InfoIcon;

        public PatternMatchingDialog() {
            InitializeComponent();
            m_updateRequired = true;
            // This must follow InitializeComponent, because the model takes m_listview, which is
            // only created there.
            m_listViewModel = new PatternMatchingListViewModel(m_listview);
            m_listview.Model = m_listViewModel;
        }

        /// <summary>
        /// A null argument is treated as an empty array. The label reads "Preview: 1 item" for one
        /// row, and for example "Preview: 0 items" or "Preview: 3 items" otherwise.
        /// </summary>
        public void setRows(DataRow[] dataRows) {
            if (dataRows == null) {
                dataRows = new DataRow[0];
            }

            m_listViewModel.DataRows = dataRows;

            string pattern = "Preview: {0} {1}";
            if (dataRows.Length == 1) {
                m_previewLabel.Text = string.Format(pattern, 1, "item");
            } else {
                m_previewLabel.Text = string.Format(pattern, dataRows.Length, "items");
            }

            if (dataRows.Length > 0) {
                DataRow row = dataRows[0];
                string filename = row["file"].ToString();
                // Only the first row's file name seeds the pattern. Setting the text fires
                // handlePatternChanged.
                m_patternText.Text = PatternMatching.DetectPattern(filename);
                try {
                    // try to get the values of the gridwidth & gridheight columns if available
                    m_gridWidth.Value = decimal.Parse(row["in_width"].ToString());
                    m_gridHeight.Value = decimal.Parse(row["in_height"].ToString());
                } catch { }
            }

            // Builds the preview at once, so the list is filled before the dialog is shown.
            handleUpdatePreview(null, EventArgs.Empty);
        }

        /// <summary>
        ///     The offsets to be applied when interpreting the pattern.
        /// </summary>
        /// <value>The offsets.</value>
        public PatternOffsets Offsets {
            // Builds a new object on each read. decimal.ToInt32 truncates toward zero, and the
            // ±99999999 control range always fits in an int.
            get {
                return new PatternOffsets {
                    Channel = decimal.ToInt32(m_channelOffset.Value),
                    Plane = decimal.ToInt32(m_planeOffset.Value),
                    Frame = decimal.ToInt32(m_frameOffset.Value),
                    Scope = decimal.ToInt32(m_scopeOffset.Value),
                    X = decimal.ToInt32(m_xOffset.Value),
                    Y = decimal.ToInt32(m_yOffset.Value),
                    GridX = decimal.ToInt32(m_gridOffsetX.Value),
                    GridY = decimal.ToInt32(m_gridOffsetY.Value),
                    GridWidth = decimal.ToInt32(m_gridWidth.Value),
                    GridHeight = decimal.ToInt32(m_gridHeight.Value)
                };
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent) {
            ContextHelpProvider.ShowHelp(3305);
            // Marks the request handled so the default help handling does not also run.
            hevent.Handled = true;
        }

        private void updatePreview() {
            Regex regEx = null;
            StringCollection matches = new StringCollection();
            try {
                // If the pattern fails, a message is shown but the preview still runs with regEx
                // left null.
                regEx = PatternMatching.CreateRegex(m_patternText.Text, matches);
            } catch (Exception ex) {
                string messageText = "Invalid pattern:\r\n" + ex.Message;
                System.Windows.Forms.MessageBox.Show(this, messageText, Product.GetApplicationName());
            }

            // BeginUpdate/EndUpdate are used to reduce flickering
            m_listview.BeginUpdate();

            // Every optional column is removed and then re-added in a fixed order, so the column
            // order does not depend on the order of groups in the pattern.
            m_listview.Columns.Remove(m_scopeColumn);
            m_listview.Columns.Remove(m_frameColumn);
            m_listview.Columns.Remove(m_planeColumn);
            m_listview.Columns.Remove(m_channelColumn);
            m_listview.Columns.Remove(m_yColumn);
            m_listview.Columns.Remove(m_xColumn);

            // Grid and plain names share a column. For example, a pattern with groups "gx" and "c"
            // shows only the X and Channel columns.
            if (matches.Contains("x") || matches.Contains("gx"))
                m_listview.Columns.Add(m_xColumn);
            if (matches.Contains("y") || matches.Contains("gy"))
                m_listview.Columns.Add(m_yColumn);
            if (matches.Contains("c") || matches.Contains("gc"))
                m_listview.Columns.Add(m_channelColumn);
            if (matches.Contains("p"))
                m_listview.Columns.Add(m_planeColumn);
            if (matches.Contains("f"))
                m_listview.Columns.Add(m_frameColumn);
            if (matches.Contains("s"))
                m_listview.Columns.Add(m_scopeColumn);

            // The loop skips Index and File (indices 0 and 1) and the last column. With all eight
            // columns, indices 2 to 6 get width 60 and index 7 keeps its own width. With one
            // optional column, the loop does not run.
            for (int index = 2;
                 index < m_listview.Columns.Count - 1;
                 index++) {
                m_listview.Columns[index].Width = 60;
            }

            // New pattern was entered. Update preview of results.
            m_listViewModel.ApplyRegex(regEx, Offsets, matches);

            // Closed only after the model has applied the regex, so the list repaints once.
            m_listview.EndUpdate();
        }

        private void handleUpdatePreview(object sender, EventArgs e) {
            updatePreview();
        }

        /// <summary>
        /// Runs before the OK button's DialogResult closes the dialog. Offsets are read once and
        /// the same values are applied to every result.
        /// </summary>
        private void handleOkClick(object sender, EventArgs e) {
            if (m_updateRequired) {
                handleUpdatePreview(null, null);
            }
            // save off our options associated with each resulting image
            var results = m_listViewModel.PatternResults;
            if (results == null)
                return;
            var offsets = Offsets;
            foreach (var patternResult in results) {
                if (null != patternResult) {
                    patternResult.Apply(offsets);
                }
            }
        }

        /// <summary>
        /// The offsets panel and its border line are toggled together, inside Suspend/ResumeLayout
        /// so docking is recalculated once. The "&amp;" marks the access key.
        /// </summary>
        private void handleMoreClicked(object sender, EventArgs e) {
            SuspendLayout();
            if (m_moreOptions.Visible) {
                m_moreOptions.Visible = false;
                m_moreOptionsBorder.Visible = false;
                m_moreButton.Text = "&Edit offsets";
            } else {
                m_moreOptionsBorder.Visible = true;
                m_moreOptions.Visible = true;
                m_moreButton.Text = "Hid&e offsets";
            }
            ResumeLayout(true);
        }

        private void handleRemoveOffsetsClicked(object sender, EventArgs e) { }

        private void handlePatternChanged(object sender, EventArgs e) {
            m_updateRequired = true;
        }

        private void handleOptionChanged(object sender, EventArgs e) {
            m_updateRequired = true;
        }

        private void handleLoad(object sender, EventArgs e) {
            // add the tooltips for the preview button
            var preview = new ToolTip();
            preview.SetToolTip(this.m_previewButton, "Update Preview");
        }

        /// <summary>
        /// Enter rebuilds the preview directly, while TextChanged only raises the flag.
        /// </summary>
        private void m_patternText_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                updatePreview();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// contentPanel is added to the form before the bottom-docked border and offset panel, so
        /// its Fill takes the space they leave. The offset controls get a range of -99999999 to
        /// 99999999; the decimal sign bit sets the minimum's sign.
        /// </summary>
        private void InitializeComponent() {
            TableLayoutPanel contentPanel;
            Label offset0note, patternLabel;
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PatternMatchingDialog));
            this.m_patternText = new TextBox();
            this.m_listview = new VirtualListView();
            this.m_indexColumn = new ColumnHeader();
            this.m_fileColumn = new ColumnHeader();
            this.m_xColumn = new ColumnHeader();
            this.m_yColumn = new ColumnHeader();
            this.m_channelColumn = new ColumnHeader();
            this.m_planeColumn = new ColumnHeader();
            this.m_frameColumn = new ColumnHeader();
            this.m_scopeColumn = new ColumnHeader();
            this.m_previewButton = new Button();
            this.m_previewLabel = new Label();
            this.m_helpText = new Label();
            this.m_InfoIcon = new Label();
            this.m_moreButton = new Button();
            this.m_moreOptions = new TableLayoutPanel();
            this.m_channelOffset = new NumericUpDown();
            this.m_scopeOffset = new NumericUpDown();
            this.m_planeOffset = new NumericUpDown();
            this.m_frameOffset = new NumericUpDown();
            this.m_xOffset = new NumericUpDown();
            this.m_yOffset = new NumericUpDown();
            this.m_gridWidth = new NumericUpDown();
            this.m_gridHeight = new NumericUpDown();
            this.m_gridOffsetX = new NumericUpDown();
            this.m_gridOffsetY = new NumericUpDown();
            this.m_moreOptionsBorder = new Label();
            contentPanel = new TableLayoutPanel();
            offset0note = new Label();
            patternLabel = new Label();
            Label planeOffsetLabel = new Label();
            Label channelOffsetLabel = new Label();
            Label frameOffsetLabel = new Label();
            Label scopeOffsetLabel = new Label();
            Label xOffsetLabel = new Label();
            Label gridHeightLabel = new Label();
            Label yOffsetLabel = new Label();
            Label gridOffsetYLabel = new Label();
            Label gridWidthLabel = new Label();
            Label gridOffsetXLabel = new Label();
            DialogButtonPanel buttonPanel = new DialogButtonPanel();
            Button detectOffsetsButton = new Button();
            Button cancelButton = new Button();
            Button okButton = new Button();
            contentPanel.SuspendLayout();
            buttonPanel.SuspendLayout();
            this.m_moreOptions.SuspendLayout();
            ((ISupportInitialize)this.m_channelOffset).BeginInit();
            ((ISupportInitialize)this.m_scopeOffset).BeginInit();
            ((ISupportInitialize)this.m_planeOffset).BeginInit();
            ((ISupportInitialize)this.m_frameOffset).BeginInit();
            ((ISupportInitialize)this.m_xOffset).BeginInit();
            ((ISupportInitialize)this.m_yOffset).BeginInit();
            ((ISupportInitialize)this.m_gridWidth).BeginInit();
            ((ISupportInitialize)this.m_gridHeight).BeginInit();
            ((ISupportInitialize)this.m_gridOffsetX).BeginInit();
            ((ISupportInitialize)this.m_gridOffsetY).BeginInit();
            this.SuspendLayout();
            //
            // contentPanel
            //
            contentPanel.ColumnCount = 4;
            contentPanel.ColumnStyles.Add(new ColumnStyle());
            contentPanel.ColumnStyles.Add(new ColumnStyle());
            contentPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            contentPanel.ColumnStyles.Add(new ColumnStyle());
            contentPanel.Controls.Add(offset0note, 0, 4);
            contentPanel.Controls.Add(this.m_patternText, 1, 0);
            contentPanel.Controls.Add(this.m_listview, 0, 3);
            contentPanel.Controls.Add(patternLabel, 0, 0);
            contentPanel.Controls.Add(this.m_previewButton, 3, 0);
            contentPanel.Controls.Add(this.m_previewLabel, 0, 2);
            contentPanel.Controls.Add(this.m_helpText, 2, 1);
            contentPanel.Controls.Add(this.m_InfoIcon, 1, 1);
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Location = new Point(0, 0);
            contentPanel.Name = "contentPanel";
            contentPanel.Padding = new Padding(15, 15, 15, 8);
            contentPanel.RowCount = 5;
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            contentPanel.RowStyles.Add(new RowStyle());
            contentPanel.Size = new Size(798, 327);
            contentPanel.TabIndex = 0;
            //
            // offset0note
            //
            offset0note.AutoSize = true;
            contentPanel.SetColumnSpan(offset0note, 4);
            offset0note.Dock = DockStyle.Bottom;
            offset0note.Location = new Point(18, 306);
            offset0note.Name = "offset0note";
            offset0note.Size = new Size(762, 13);
            offset0note.TabIndex = 8;
            offset0note.Text = "Note: All values in this table start with '0' for the first plane, time point, channel and scope";
            //
            // m_patternText
            //
            this.m_patternText.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            contentPanel.SetColumnSpan(this.m_patternText, 2);
            this.m_patternText.Location = new Point(65, 18);
            this.m_patternText.Margin = new Padding(3, 3, 0, 3);
            this.m_patternText.Name = "m_patternText";
            this.m_patternText.Size = new Size(691, 20);
            this.m_patternText.TabIndex = 0;
            this.m_patternText.TextChanged += new EventHandler(this.handlePatternChanged);
            this.m_patternText.KeyDown += new KeyEventHandler(this.m_patternText_KeyDown);
            //
            // m_listview
            //
            this.m_listview.AllowColumnReorder = true;
            this.m_listview.Columns.AddRange(new ColumnHeader[] {
                this.m_indexColumn,
                this.m_fileColumn,
                this.m_xColumn,
                this.m_yColumn,
                this.m_channelColumn,
                this.m_planeColumn,
                this.m_frameColumn,
                this.m_scopeColumn});
            contentPanel.SetColumnSpan(this.m_listview, 4);
            this.m_listview.Dock = DockStyle.Fill;
            this.m_listview.FullRowSelect = true;
            this.m_listview.HideSelection = false;
            this.m_listview.Location = new Point(18, 105);
            this.m_listview.Name = "m_listview";
            this.m_listview.Size = new Size(762, 198);
            this.m_listview.TabIndex = 2;
            this.m_listview.UseCompatibleStateImageBehavior = false;
            this.m_listview.UseDefaultSorting = false;
            this.m_listview.View = View.Details;
            this.m_listview.VirtualMode = true;
            //
            // columns
            //
            this.m_indexColumn.Text = "Index";
            this.m_indexColumn.Width = 40;
            this.m_fileColumn.Text = "File";
            this.m_fileColumn.Width = 280;
            this.m_xColumn.Text = "X";
            this.m_yColumn.Text = "Y";
            this.m_channelColumn.Text = "Channel";
            this.m_planeColumn.Text = "Plane";
            this.m_frameColumn.Text = "Time point";
            this.m_scopeColumn.Text = "Image Set";
            //
            // patternLabel
            //
            patternLabel.Anchor = AnchorStyles.Left;
            patternLabel.AutoSize = true;
            patternLabel.Location = new Point(18, 21);
            patternLabel.Margin = new Padding(3, 0, 0, 0);
            patternLabel.Name = "patternLabel";
            patternLabel.Size = new Size(44, 13);
            patternLabel.TabIndex = 3;
            patternLabel.Text = "Pattern:";
            //
            // m_previewButton
            //
            this.m_previewButton.Anchor = AnchorStyles.Left;
            this.m_previewButton.AutoSize = true;
            this.m_previewButton.Image = importhandler.Properties.Resources.previewButton;
            this.m_previewButton.Location = new Point(758, 15);
            this.m_previewButton.Margin = new Padding(2, 0, 0, 0);
            this.m_previewButton.Name = "m_previewButton";
            this.m_previewButton.Size = new Size(25, 25);
            this.m_previewButton.TabIndex = 4;
            this.m_previewButton.UseVisualStyleBackColor = true;
            this.m_previewButton.Click += new EventHandler(this.handleUpdatePreview);
            //
            // m_previewLabel
            //
            this.m_previewLabel.AutoSize = true;
            contentPanel.SetColumnSpan(this.m_previewLabel, 4);
            this.m_previewLabel.Location = new Point(18, 80);
            this.m_previewLabel.Name = "m_previewLabel";
            this.m_previewLabel.Padding = new Padding(0, 9, 0, 0);
            this.m_previewLabel.Size = new Size(48, 22);
            this.m_previewLabel.TabIndex = 4;
            this.m_previewLabel.Text = "Preview:";
            //
            // m_helpText
            //
            this.m_helpText.AutoSize = true;
            this.m_helpText.Location = new Point(75, 46);
            this.m_helpText.Margin = new Padding(1, 5, 3, 8);
            this.m_helpText.Name = "m_helpText";
            this.m_helpText.Size = new Size(668, 26);
            this.m_helpText.TabIndex = 9;
            this.m_helpText.Text = resources.GetString("m_helpText.Text");
            //
            // m_InfoIcon
            //
            this.m_InfoIcon.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_InfoIcon.Image = importhandler.Properties.Resources.InfoIcon;
            this.m_InfoIcon.Location = new Point(62, 46);
            this.m_InfoIcon.Margin = new Padding(0, 5, 0, 0);
            this.m_InfoIcon.Name = "m_InfoIcon";
            this.m_InfoIcon.Size = new Size(12, 11);
            this.m_InfoIcon.TabIndex = 10;
            //
            // planeOffsetLabel
            //
            planeOffsetLabel.Anchor = AnchorStyles.Left;
            planeOffsetLabel.AutoSize = true;
            planeOffsetLabel.Location = new Point(18, 39);
            planeOffsetLabel.Name = "planeOffset";
            planeOffsetLabel.Size = new Size(65, 13);
            planeOffsetLabel.TabIndex = 0;
            planeOffsetLabel.Text = "plane offset:";
            //
            // channelOffsetLabel
            //
            channelOffsetLabel.Anchor = AnchorStyles.Left;
            channelOffsetLabel.AutoSize = true;
            channelOffsetLabel.Location = new Point(18, 13);
            channelOffsetLabel.Name = "channelOffset";
            channelOffsetLabel.Size = new Size(77, 13);
            channelOffsetLabel.TabIndex = 0;
            channelOffsetLabel.Text = "channel offset:";
            //
            // frameOffsetLabel
            //
            frameOffsetLabel.Anchor = AnchorStyles.Left;
            frameOffsetLabel.AutoSize = true;
            frameOffsetLabel.Location = new Point(247, 39);
            frameOffsetLabel.Name = "frameOffset";
            frameOffsetLabel.Size = new Size(84, 13);
            frameOffsetLabel.TabIndex = 0;
            frameOffsetLabel.Text = "time point offset:";
            //
            // scopeOffsetLabel
            //
            scopeOffsetLabel.Anchor = AnchorStyles.Left;
            scopeOffsetLabel.AutoSize = true;
            scopeOffsetLabel.Location = new Point(247, 13);
            scopeOffsetLabel.Name = "scopeOffset";
            scopeOffsetLabel.Size = new Size(84, 13);
            scopeOffsetLabel.TabIndex = 0;
            scopeOffsetLabel.Text = "image set offset:";
            //
            // xOffsetLabel
            //
            xOffsetLabel.Anchor = AnchorStyles.Left;
            xOffsetLabel.AutoSize = true;
            xOffsetLabel.Location = new Point(18, 65);
            xOffsetLabel.Name = "xOffset";
            xOffsetLabel.Size = new Size(44, 13);
            xOffsetLabel.TabIndex = 0;
            xOffsetLabel.Text = "x offset:";
            //
            // gridHeightLabel
            //
            gridHeightLabel.Anchor = AnchorStyles.Left;
            gridHeightLabel.AutoSize = true;
            gridHeightLabel.Location = new Point(18, 117);
            gridHeightLabel.Name = "gridHeight";
            gridHeightLabel.Size = new Size(59, 13);
            gridHeightLabel.TabIndex = 0;
            gridHeightLabel.Text = "grid height:";
            //
            // yOffsetLabel
            //
            yOffsetLabel.Anchor = AnchorStyles.Left;
            yOffsetLabel.AutoSize = true;
            yOffsetLabel.Location = new Point(247, 65);
            yOffsetLabel.Name = "yOffset";
            yOffsetLabel.Size = new Size(44, 13);
            yOffsetLabel.TabIndex = 0;
            yOffsetLabel.Text = "y offset:";
            //
            // gridOffsetYLabel
            //
            gridOffsetYLabel.Anchor = AnchorStyles.Left;
            gridOffsetYLabel.AutoSize = true;
            gridOffsetYLabel.Location = new Point(247, 117);
            gridOffsetYLabel.Name = "gridOffsetY";
            gridOffsetYLabel.Size = new Size(64, 13);
            gridOffsetYLabel.TabIndex = 0;
            gridOffsetYLabel.Text = "grid offset y:";
            //
            // gridWidthLabel
            //
            gridWidthLabel.Anchor = AnchorStyles.Left;
            gridWidthLabel.AutoSize = true;
            gridWidthLabel.Location = new Point(18, 91);
            gridWidthLabel.Name = "gridWidth";
            gridWidthLabel.Size = new Size(55, 13);
            gridWidthLabel.TabIndex = 0;
            gridWidthLabel.Text = "grid width:";
            //
            // gridOffsetXLabel
            //
            gridOffsetXLabel.Anchor = AnchorStyles.Left;
            gridOffsetXLabel.AutoSize = true;
            gridOffsetXLabel.Location = new Point(247, 91);
            gridOffsetXLabel.Name = "gridOffsetX";
            gridOffsetXLabel.Size = new Size(64, 13);
            gridOffsetXLabel.TabIndex = 0;
            gridOffsetXLabel.Text = "grid offset x:";
            //
            // buttonPanel
            //
            buttonPanel.Controls.Add(detectOffsetsButton);
            buttonPanel.Controls.Add(this.m_moreButton);
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);
            buttonPanel.Location = new Point(0, 474);
            buttonPanel.Name = "buttonPanel";
            buttonPanel.Padding = new Padding(16, 10, 16, 10);
            buttonPanel.Size = new Size(798, 43);
            buttonPanel.TabIndex = 6;
            //
            // detectOffsetsButton
            //
            detectOffsetsButton.Anchor = AnchorStyles.Left;
            detectOffsetsButton.Location = new Point(16, 10);
            detectOffsetsButton.Margin = new Padding(8);
            detectOffsetsButton.Name = "detectoffsetsButton";
            detectOffsetsButton.Size = new Size(90, 23);
            detectOffsetsButton.TabIndex = 3;
            detectOffsetsButton.Text = "&Remove offsets";
            detectOffsetsButton.UseVisualStyleBackColor = true;
            detectOffsetsButton.Visible = false;
            detectOffsetsButton.Click += new EventHandler(this.handleRemoveOffsetsClicked);
            //
            // m_moreButton
            //
            this.m_moreButton.Anchor = AnchorStyles.Left;
            this.m_moreButton.Location = new Point(114, 10);
            this.m_moreButton.Margin = new Padding(8);
            this.m_moreButton.Name = "m_moreButton";
            this.m_moreButton.Size = new Size(85, 23);
            this.m_moreButton.TabIndex = 2;
            this.m_moreButton.Text = "&Edit offsets";
            this.m_moreButton.UseVisualStyleBackColor = true;
            this.m_moreButton.Click += new EventHandler(this.handleMoreClicked);
            //
            // cancelButton
            //
            cancelButton.Anchor = AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(707, 10);
            cancelButton.Margin = new Padding(8);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 0;
            cancelButton.Text = "&Cancel";
            //
            // okButton
            //
            okButton.Anchor = AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(624, 10);
            okButton.Margin = new Padding(8);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.Click += new EventHandler(this.handleOkClick);
            //
            // m_moreOptions
            //
            this.m_moreOptions.AutoSize = true;
            this.m_moreOptions.ColumnCount = 6;
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle());
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle());
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle());
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle());
            this.m_moreOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.m_moreOptions.Controls.Add(channelOffsetLabel, 0, 0);
            this.m_moreOptions.Controls.Add(scopeOffsetLabel, 3, 0);
            this.m_moreOptions.Controls.Add(planeOffsetLabel, 0, 1);
            this.m_moreOptions.Controls.Add(frameOffsetLabel, 3, 1);
            this.m_moreOptions.Controls.Add(xOffsetLabel, 0, 2);
            this.m_moreOptions.Controls.Add(yOffsetLabel, 3, 2);
            this.m_moreOptions.Controls.Add(gridWidthLabel, 0, 3);
            this.m_moreOptions.Controls.Add(gridHeightLabel, 0, 4);
            this.m_moreOptions.Controls.Add(gridOffsetXLabel, 3, 3);
            this.m_moreOptions.Controls.Add(gridOffsetYLabel, 3, 4);
            this.m_moreOptions.Controls.Add(this.m_channelOffset, 1, 0);
            this.m_moreOptions.Controls.Add(this.m_scopeOffset, 4, 0);
            this.m_moreOptions.Controls.Add(this.m_planeOffset, 1, 1);
            this.m_moreOptions.Controls.Add(this.m_frameOffset, 4, 1);
            this.m_moreOptions.Controls.Add(this.m_xOffset, 1, 2);
            this.m_moreOptions.Controls.Add(this.m_yOffset, 4, 2);
            this.m_moreOptions.Controls.Add(this.m_gridWidth, 1, 3);
            this.m_moreOptions.Controls.Add(this.m_gridHeight, 1, 4);
            this.m_moreOptions.Controls.Add(this.m_gridOffsetX, 4, 3);
            this.m_moreOptions.Controls.Add(this.m_gridOffsetY, 4, 4);
            this.m_moreOptions.Dock = DockStyle.Bottom;
            this.m_moreOptions.Location = new Point(0, 329);
            this.m_moreOptions.Name = "m_moreOptions";
            this.m_moreOptions.Padding = new Padding(15, 7, 15, 8);
            this.m_moreOptions.RowCount = 6;
            this.m_moreOptions.RowStyles.Add(new RowStyle());
            this.m_moreOptions.RowStyles.Add(new RowStyle());
            this.m_moreOptions.RowStyles.Add(new RowStyle());
            this.m_moreOptions.RowStyles.Add(new RowStyle());
            this.m_moreOptions.RowStyles.Add(new RowStyle());
            this.m_moreOptions.RowStyles.Add(new RowStyle(SizeType.Absolute, 0F));
            this.m_moreOptions.Size = new Size(798, 145);
            this.m_moreOptions.TabIndex = 7;
            this.m_moreOptions.Visible = false;
            //
            // m_channelOffset
            //
            this.m_channelOffset.Location = new Point(101, 10);
            this.m_channelOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_channelOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_channelOffset.Name = "m_channelOffset";
            this.m_channelOffset.Size = new Size(120, 20);
            this.m_channelOffset.TabIndex = 1;
            this.m_channelOffset.TextAlign = HorizontalAlignment.Right;
            this.m_channelOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_scopeOffset
            //
            this.m_scopeOffset.Location = new Point(337, 10);
            this.m_scopeOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_scopeOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_scopeOffset.Name = "m_scopeOffset";
            this.m_scopeOffset.Size = new Size(120, 20);
            this.m_scopeOffset.TabIndex = 1;
            this.m_scopeOffset.TextAlign = HorizontalAlignment.Right;
            this.m_scopeOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_planeOffset
            //
            this.m_planeOffset.Location = new Point(101, 36);
            this.m_planeOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_planeOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_planeOffset.Name = "m_planeOffset";
            this.m_planeOffset.Size = new Size(120, 20);
            this.m_planeOffset.TabIndex = 1;
            this.m_planeOffset.TextAlign = HorizontalAlignment.Right;
            this.m_planeOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_frameOffset
            //
            this.m_frameOffset.Location = new Point(337, 36);
            this.m_frameOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_frameOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_frameOffset.Name = "m_frameOffset";
            this.m_frameOffset.Size = new Size(120, 20);
            this.m_frameOffset.TabIndex = 1;
            this.m_frameOffset.TextAlign = HorizontalAlignment.Right;
            this.m_frameOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_xOffset
            //
            this.m_xOffset.Location = new Point(101, 62);
            this.m_xOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_xOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_xOffset.Name = "m_xOffset";
            this.m_xOffset.Size = new Size(120, 20);
            this.m_xOffset.TabIndex = 1;
            this.m_xOffset.TextAlign = HorizontalAlignment.Right;
            this.m_xOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_yOffset
            //
            this.m_yOffset.Location = new Point(337, 62);
            this.m_yOffset.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_yOffset.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_yOffset.Name = "m_yOffset";
            this.m_yOffset.Size = new Size(120, 20);
            this.m_yOffset.TabIndex = 1;
            this.m_yOffset.TextAlign = HorizontalAlignment.Right;
            this.m_yOffset.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_gridWidth
            //
            this.m_gridWidth.Location = new Point(101, 88);
            this.m_gridWidth.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_gridWidth.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_gridWidth.Name = "m_gridWidth";
            this.m_gridWidth.Size = new Size(120, 20);
            this.m_gridWidth.TabIndex = 1;
            this.m_gridWidth.TextAlign = HorizontalAlignment.Right;
            this.m_gridWidth.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_gridHeight
            //
            this.m_gridHeight.Location = new Point(101, 114);
            this.m_gridHeight.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_gridHeight.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_gridHeight.Name = "m_gridHeight";
            this.m_gridHeight.Size = new Size(120, 20);
            this.m_gridHeight.TabIndex = 1;
            this.m_gridHeight.TextAlign = HorizontalAlignment.Right;
            this.m_gridHeight.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_gridOffsetX
            //
            this.m_gridOffsetX.Location = new Point(337, 88);
            this.m_gridOffsetX.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_gridOffsetX.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_gridOffsetX.Name = "m_gridOffsetX";
            this.m_gridOffsetX.Size = new Size(120, 20);
            this.m_gridOffsetX.TabIndex = 1;
            this.m_gridOffsetX.TextAlign = HorizontalAlignment.Right;
            this.m_gridOffsetX.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_gridOffsetY
            //
            this.m_gridOffsetY.Location = new Point(337, 114);
            this.m_gridOffsetY.Maximum = new decimal(new int[] { 99999999, 0, 0, 0 });
            this.m_gridOffsetY.Minimum = new decimal(new int[] { 99999999, 0, 0, -2147483648 });
            this.m_gridOffsetY.Name = "m_gridOffsetY";
            this.m_gridOffsetY.Size = new Size(120, 20);
            this.m_gridOffsetY.TabIndex = 1;
            this.m_gridOffsetY.TextAlign = HorizontalAlignment.Right;
            this.m_gridOffsetY.ValueChanged += new EventHandler(this.handleOptionChanged);
            //
            // m_moreOptionsBorder
            //
            this.m_moreOptionsBorder.BorderStyle = BorderStyle.Fixed3D;
            this.m_moreOptionsBorder.Dock = DockStyle.Bottom;
            this.m_moreOptionsBorder.Location = new Point(0, 327);
            this.m_moreOptionsBorder.Name = "m_moreOptionsBorder";
            this.m_moreOptionsBorder.Size = new Size(798, 2);
            this.m_moreOptionsBorder.TabIndex = 3;
            this.m_moreOptionsBorder.Visible = false;
            //
            // PatternMatchingDialog
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(798, 517);
            this.Controls.Add(contentPanel);
            this.Controls.Add(this.m_moreOptionsBorder);
            this.Controls.Add(this.m_moreOptions);
            this.Controls.Add(buttonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(500, 400);
            this.Name = "PatternMatchingDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Import pattern matching";
            this.Load += new EventHandler(this.handleLoad);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            buttonPanel.ResumeLayout(false);
            this.m_moreOptions.ResumeLayout(false);
            this.m_moreOptions.PerformLayout();
            ((ISupportInitialize)this.m_channelOffset).EndInit();
            ((ISupportInitialize)this.m_scopeOffset).EndInit();
            ((ISupportInitialize)this.m_planeOffset).EndInit();
            ((ISupportInitialize)this.m_frameOffset).EndInit();
            ((ISupportInitialize)this.m_xOffset).EndInit();
            ((ISupportInitialize)this.m_yOffset).EndInit();
            ((ISupportInitialize)this.m_gridWidth).EndInit();
            ((ISupportInitialize)this.m_gridHeight).EndInit();
            ((ISupportInitialize)this.m_gridOffsetX).EndInit();
            ((ISupportInitialize)this.m_gridOffsetY).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
