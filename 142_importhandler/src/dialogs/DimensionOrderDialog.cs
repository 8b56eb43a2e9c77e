/*
 * Shows a dialog where the user picks an ordered list of dimensions and an extent for each, for a
 * set of selected data rows, then writes generated positions into those rows' out_ columns. Each
 * DimensionItem row pairs a dimension combo box with a numeric count box, and m_items holds the
 * rows in logical order. createPositions turns the rows into ranges and asks PositionGenerator for
 * positions. handleUpdatePreview shows those positions against the rows, and handleOKClick
 * overwrites the rows with them. Every add, remove, move or dimension change ends in refreshItems,
 * which renumbers the rows and updates the link and tile-field visibility.
 */
namespace importhandler.dialogs {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Drawing;
	using System.Media;
	using System.Windows.Forms;
	using BrowserControls;

	internal class DimensionOrderDialog : Form {

		/// <summary>
		/// Fixed order used for the combo box entries and for choosing the dimension of a newly
		/// added row; its length caps how many rows can exist.
		/// </summary>
		public readonly static Dimension[] AllDimension = new Dimension[] {
			Dimension.Z,
			Dimension.T,
			Dimension.C,
			Dimension.Scope,
			Dimension.TileX,
			Dimension.TileY,
		};

		/// <summary>
		/// The label is added first, so SetIndex can reach it as Controls[0]; the Tag of the combo
		/// and the links points back to this row so the dialog's shared handlers can find it.
		/// </summary>
		public class DimensionItem : FlowLayoutPanel {
			public Dimension Dimension;
			private TextBox m_textbox;
			private SafeComboBox m_combobox;
			private LinkLabel m_remove;
			private LinkLabel m_up;
			private LinkLabel m_down;

			public DimensionItem(int index, Dimension dimension) {
				// Text
				var label = new Label {
					TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
					Anchor = AnchorStyles.Left,
					Width = 20,
				};
				this.Controls.Add(label);

				// Combo Box
				m_combobox = new SafeComboBox {
					DropDownStyle = ComboBoxStyle.DropDownList,
					Anchor = AnchorStyles.Left,
				};
				m_combobox.Items.AddRange(AllDimension);
				// The selection is set before the dialog attaches handleDimensionChanged, so
				// building a row raises no swap.
				m_combobox.SelectedItem = dimension;
				m_combobox.Tag = this;
				m_combobox.Width = 100;
				this.Controls.Add(m_combobox);

				// Textbox
				m_textbox = new TextBox {
					Anchor = AnchorStyles.Left,
				};
				m_textbox.KeyPress += DimensionOrderDialog.handleNumericTextboxKeyPressed;
				m_textbox.Text = "1";
				this.Controls.Add(m_textbox);

				// Remove, Up, Down links
				m_remove = createLinkLabel("Remove");
				m_up = createLinkLabel("Up");
				m_down = createLinkLabel("Down");

				// Overall settings
				Dock = DockStyle.Top;
				AutoSize = true;
				Dimension = dimension;
				SetIndex(index, true);
			}

			// -- Accessor --
			public SafeComboBox Combobox { get { return m_combobox; } }
			public TextBox Textbox { get { return m_textbox; } }
			public LinkLabel Remove { get { return m_remove; } }
			public LinkLabel Up { get { return m_up; } }
			public LinkLabel Down { get { return m_down; } }
			/// <summary>
			/// Unparsable or empty text yields 0, since TryParse leaves the out value at zero on
			/// failure.
			/// </summary>
			public Int32 Value {
				get {
					Int32 value = 0;
					Int32.TryParse(Textbox.Text, out value);
					return value;
				}
			}

			// -- Operation --
			public void SetIndex(Int32 index, bool isLast) {
				// For example, index 0 gives "1." with Remove and Up hidden, so the first row can
				// never be removed or moved up.
				Controls[0].Text = (index + 1).ToString() + ".";
				m_remove.Visible = (index > 0);
				m_up.Visible = (index > 0);
				m_down.Visible = (!isLast);
			}
			private LinkLabel createLinkLabel(String text) {
				var link = new LinkLabel {
					AutoSize = true,
					Text = text,
					Anchor = AnchorStyles.Left,
					Tag = this,
				};
				Controls.Add(link);
				return link;
			}
		}

		private List<DimensionItem> m_items;
		private DimensionOrderListViewModel m_listviewModel;

		public DimensionOrderDialog(DataRow[] selectedRows) {
			InitializeComponent();

			// The model receives the rows before the preview is bound to it; the later column
			// trimming leaves only the index and file columns until the first preview rebuild.
			m_listviewModel = new DimensionOrderListViewModel(m_preview);
			m_listviewModel.DataRows = selectedRows;

			// remove all columns but index and file
			while (m_preview.Columns.Count > 2)
				m_preview.Columns.RemoveAt(2);
			m_preview.Model = m_listviewModel;

			string format = "Specify the dimension order and extents for the {0} {1}.";
			if (selectedRows.Length == 1) {
				m_headline.Text = String.Format(format, 1, "entry");
			}
			else {
				m_headline.Text = String.Format(format, selectedRows.Length, "entries");
			}

			m_items = new List<DimensionItem>();
			// Two starting rows take the first free dimensions in AllDimension order, Z then T. Z
			// gets 2 and T gets half the row count by integer division, so 7 rows give T = 3.
			handleAddItem(null, null);
			handleAddItem(null, null);
			m_items[0].Textbox.Text = "2"; // m_Z
			m_items[1].Textbox.Text = (selectedRows.Length / 2).ToString(); // m_T

			m_tileWidth.KeyPress += handleNumericTextboxKeyPressed;
			m_tileHeight.KeyPress += handleNumericTextboxKeyPressed;

			// Check if we have rows.
			if (selectedRows.Length > 0) {
				// Yes.
				var row = selectedRows[0];
				// Prefills the tile step sizes from the first row; a missing column is swallowed
				// and the boxes stay empty.
				try {
					m_tileWidth.Text = row["in_width"].ToString();
					m_tileHeight.Text = row["in_height"].ToString();
				} catch {
				}
			}

			// update preview
			handleUpdatePreview(null, null);
		}

		protected override void OnHelpRequested(HelpEventArgs hevent) {
			// Marking the event handled keeps it from reaching the default help handling.
			ContextHelpProvider.ShowHelp(3303);
			hevent.Handled = true;
		}

		private void handleAddItem(object sender, EventArgs e) {
			Dimension[] dimensions = getRemainingDimensions();
			// Returns without effect once every dimension is used; refreshItems also disables the
			// add button in that case.
			if (dimensions.Length == 0)
				return;

			DimensionItem item = new DimensionItem(m_items.Count, dimensions[0]);
			item.Combobox.SelectedValueChanged += new EventHandler(handleDimensionChanged);
			item.Remove.Click += new EventHandler(handleRemoveItem);
			item.Up.Click += new EventHandler(handleUpClicked);
			item.Down.Click += new EventHandler(handleDownClicked);
			m_items.Add(item);
			m_dimensionPanel.Controls.Add(item);
			// Child index 0 puts the new row at the bottom, because top-docked controls with a
			// lower child index are laid out below those with a higher one.
			m_dimensionPanel.Controls.SetChildIndex(item, 0);

			refreshItems();
		}

		private void handleRemoveItem(object sender, EventArgs e) {
			DimensionItem item = (DimensionItem)((LinkLabel)sender).Tag;
			m_items.Remove(item);
			m_dimensionPanel.Controls.Remove(item);

			refreshItems();
		}

		private void handleUpClicked(object sender, EventArgs e) {
			DimensionItem item = (DimensionItem)((LinkLabel)sender).Tag;
			int index = m_items.IndexOf(item);
			m_items.Remove(item);
			// Up is only visible for index > 0, so index - 1 stays in range. The panel child index
			// moves the opposite way (+1) because panel order is the reverse of m_items.
			m_items.Insert(index - 1, item);
			index = m_dimensionPanel.Controls.IndexOf(item);
			m_dimensionPanel.Controls.SetChildIndex(item, index + 1);
			refreshItems();
		}

		private void handleDownClicked(object sender, EventArgs e) {
			DimensionItem item = (DimensionItem)((LinkLabel)sender).Tag;
			int index = m_items.IndexOf(item);
			m_items.Remove(item);
			// Down is hidden on the last row, so index + 1 stays within the list.
			m_items.Insert(index + 1, item);
			index = m_dimensionPanel.Controls.IndexOf(item);
			m_dimensionPanel.Controls.SetChildIndex(item, index - 1);
			refreshItems();
		}

		private void handleUpdatePreview(object sender, EventArgs e) {
			List<Position> positions;
			Dimension[] dimensions;
			if (!createPositions(out positions, out dimensions)) {
				m_warning.Visible = true;
				m_warning.Text = "The specified ranges are invalid or to large.";
				return;
			}

			int sizeNeeded = positions.Count;
			int sizeGiven = m_listviewModel.DataRows.Length;
			// For example, 10 rows and 12 positions show the warning and keep only the first 10
			// positions; with fewer positions than rows, the preview lists only the positions.
			if (sizeNeeded != sizeGiven) {
				m_warning.Visible = true;
				m_warning.Text = String.Format(
					"Warning: {0} entries available but the\nspecified dimensions require {1} entries.",
					sizeGiven,
					sizeNeeded
				);
			}
			else
				m_warning.Visible = false;
			int count = Math.Min(sizeNeeded, sizeGiven);
			if (count < positions.Count) {
				// truncate
				positions.RemoveRange(count, positions.Count - count);
			}

			m_preview.BeginUpdate();
			// Columns after index and file are rebuilt in the current dimension order, reusing the
			// designer's column objects.
			while (m_preview.Columns.Count > 2)
				m_preview.Columns.RemoveAt(2);

			for (int i = 0; i < dimensions.Length; i++) {
				m_preview.Columns.Add(getColumnForDimension(dimensions[i]));
			}
			m_listviewModel.Update(dimensions, positions);
			m_preview.EndUpdate();
		}

		private void handleOKClick(object sender, EventArgs e) {
			List<Position> positions;
			Dimension[] dimensions;
			if (!createPositions(out positions, out dimensions)) {
				return;
			}

			// If positions and rows differ in count, only the shorter count of rows is
			// overwritten, and the remaining rows keep their values. Invalid ranges leave the
			// dialog open without a message.
			int rowCount = Math.Min(positions.Count, m_listviewModel.DataRows.Length);
			for (int i = 0; i < rowCount; i++) {
				// apply selected dimensions by overwriting values in row
				DataRow row = m_listviewModel.DataRows[i];
				Position position = positions[i];
				UpdateRow(row, dimensions, position);
			}

			DialogResult = DialogResult.OK;

			// close
			Close();
		}

		private void handleCancelClick(object sender, EventArgs e) {
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private static void handleNumericTextboxKeyPressed(object sender, KeyPressEventArgs args) {
			// Only typed characters are filtered: backspace and digits pass, and anything else
			// beeps and is dropped.
			if (args.KeyChar == 0x08) // allow backspace
				return;

			if (!Char.IsDigit(args.KeyChar)) {
				SystemSounds.Beep.Play();
				args.Handled = true;
			}
		}

		private void handleDimensionChanged(object sender, EventArgs e) {
			DimensionItem item = (DimensionItem)((Control)sender).Tag;
			Dimension oldDimension = item.Dimension;
			Dimension newDimension = (Dimension)(item.Combobox.SelectedItem);

			// we need to change the dimension === we have to swap dimensions
			// get the item of the dimension we want to switch
			DimensionItem targetItem = this.getItemInfoForDim(newDimension);

			// switch dimension
			item.Dimension = newDimension;
			// When no row uses the new dimension, the old one simply becomes free again.
			if (targetItem != null) // may fail is we have reached the maximum dimensions supported
			{
				targetItem.Combobox.SelectedItem = oldDimension;
			}

			refreshItems();
		}

		private ColumnHeader getColumnForDimension(Dimension dimension) {
			// Returns the existing designer column for the dimension, so each dimension maps to
			// one fixed header.
			if (dimension == null)
				return null;

			if (dimension == Dimension.C)
				return m_channelColumn;
			if (dimension == Dimension.Z)
				return m_planeColumn;
			if (dimension == Dimension.T)
				return m_frameColumn;
			if (dimension == Dimension.Scope)
				return m_scopeColumn;
			if (dimension == Dimension.TileX)
				return m_xColumn;
			if (dimension == Dimension.TileY)
				return m_yColumn;
			return null;
		}

		private Dimension[] getRemainingDimensions() {
			List<Dimension> used = new List<Dimension>();
			// Starts from every dimension in AllDimension order and removes each one in use, so
			// the first entry is the next free one.
			foreach (Dimension dim in AllDimension)
				used.Add(dim);

			foreach (DimensionItem p in m_items)
				used.Remove(p.Dimension);
			return used.ToArray();
		}

		private void refreshItems() {
			bool hasTileX = false, hasTileY = false;
			for (Int32 i = 0; i < m_items.Count; i++) {
				m_items[i].SetIndex(i, i == m_items.Count - 1);
				hasTileX |= (m_items[i].Dimension == Dimension.TileX);
				hasTileY |= (m_items[i].Dimension == Dimension.TileY);
			}

			// For example, with 6 rows and 6 dimensions the add button is disabled. The tile size
			// fields are shown only while a TileX or TileY row exists.
			m_addButton.Enabled = (m_items.Count < AllDimension.Length);
			m_tileWidth.Visible = hasTileX;
			m_tileWidthLabel.Visible = hasTileX;
			m_tileHeight.Visible = hasTileY;
			m_tileHeightLabel.Visible = hasTileY;
		}

		private DimensionItem getItemInfoForDim(Dimension dimension) {
			foreach (var item in m_items) {
				if (item.Dimension == dimension) {
					return item;
				}
			}
			return null;
		}

		private bool createPositions(out List<Position> positions, out Dimension[] dimensions) {
			// Each row becomes a range from 0 to its count with step 1. TileX and TileY instead
			// step by the tile width or height, and unparsable tile text makes the whole call
			// fail.
			dimensions = new Dimension[m_items.Count];
			importhandler.Range[] ranges = new importhandler.Range[m_items.Count];
			for (int i = 0; i < m_items.Count; i++) {
				DimensionItem entry = m_items[i];
				dimensions[i] = entry.Dimension;

				importhandler.Range r;
				r.Min = 0;
				r.Max = entry.Value;
				r.Increment = 1;
				int increment;
				if (entry.Dimension == Dimension.TileX) {
					if (!Int32.TryParse(m_tileWidth.Text, out increment)) {
						positions = null;
						return false;
					}
					r.Increment = increment;
				}
				if (entry.Dimension == Dimension.TileY) {
					if (!Int32.TryParse(m_tileHeight.Text, out increment)) {
						positions = null;
						return false;
					}
					r.Increment = increment;
				}
				ranges[i] = r;
			}

			// Range checks and position generation are left to PositionGenerator. A false result
			// makes callers show a warning (preview) or do nothing (OK).
			if (!PositionGenerator.ValidateRanges(ranges)) {
				positions = null;
				return false;
			}

			// compute positions
			positions = PositionGenerator.Run(dimensions, ranges);
			return true;
		}

		private void UpdateRow(DataRow row, Dimension[] dimArray, Position position) {
			// Only the out_ columns of dimensions in the list are written, and others keep their
			// current values. Channel stores the position's ChannelArray rather than a single
			// number.
			for (int i = 0; i < dimArray.Length; i++) {
				Dimension dim = dimArray[i];

				if (dim == Dimension.C)
					row["out_c"] = position.ChannelArray;
				else if (dim == Dimension.Z)
					row["out_z"] = position.Z;
				else if (dim == Dimension.T)
					row["out_t"] = position.T;
				else if (dim == Dimension.Scope)
					row["out_scope"] = position.Scope;
				else if (dim == Dimension.TileX)
					row["out_x"] = position.X;
				else if (dim == Dimension.TileY)
					row["out_y"] = position.Y;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Releases the designer container's components when disposing explicitly, before the
			// base form cleans up.
			if (disposing && (components != null)) { 
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.m_warning = new System.Windows.Forms.Label();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_headline = new System.Windows.Forms.Label();
			this.m_preview = new BrowserControls.VirtualListView();
			this.m_indexColumn = new System.Windows.Forms.ColumnHeader();
			this.m_fileColumn = new System.Windows.Forms.ColumnHeader();
			this.m_channelColumn = new System.Windows.Forms.ColumnHeader();
			this.m_planeColumn = new System.Windows.Forms.ColumnHeader();
			this.m_frameColumn = new System.Windows.Forms.ColumnHeader();
			this.m_scopeColumn = new System.Windows.Forms.ColumnHeader();
			this.m_xColumn = new System.Windows.Forms.ColumnHeader();
			this.m_yColumn = new System.Windows.Forms.ColumnHeader();
			this.m_dimensionPanel = new System.Windows.Forms.Panel();
			System.Windows.Forms.Panel dummyPanel;
			System.Windows.Forms.Panel previewLabelBox;
			System.Windows.Forms.Label previewLabel;
			BrowserControls.DialogButtonPanel dialogButtons;
			System.Windows.Forms.Button cancelButton;
			System.Windows.Forms.Button updatePreviewButton;
			System.Windows.Forms.TableLayoutPanel content;
			System.Windows.Forms.FlowLayoutPanel dimensionButtons;
			this.m_addButton = new System.Windows.Forms.Button();
			this.m_tileWidthLabel = new System.Windows.Forms.Label();
			this.m_tileWidth = new System.Windows.Forms.TextBox();
			this.m_tileHeightLabel = new System.Windows.Forms.Label();
			this.m_tileHeight = new System.Windows.Forms.TextBox();

			dummyPanel = new Panel();
			previewLabelBox = new Panel();
			previewLabel = new Label();
			dialogButtons = new BrowserControls.DialogButtonPanel();
			cancelButton = new Button();
			updatePreviewButton = new Button();
			content = new TableLayoutPanel();
			dimensionButtons = new FlowLayoutPanel();
			previewLabelBox.SuspendLayout();
			dialogButtons.SuspendLayout();
			content.SuspendLayout();
			this.m_dimensionPanel.SuspendLayout();
			dimensionButtons.SuspendLayout();
			this.SuspendLayout();

			// dummyPanel 
			dummyPanel.Dock = DockStyle.Fill;
			dummyPanel.Location = new System.Drawing.Point(0, 0);
			dummyPanel.Name = "dummyPanel";
			dummyPanel.Size = new System.Drawing.Size(522, 124);
			dummyPanel.TabIndex = 0;

			// previewLabelBox
			previewLabelBox.AutoSize = true;
			previewLabelBox.Controls.Add(previewLabel);
			previewLabelBox.Dock = DockStyle.Top;
			previewLabelBox.Location = new System.Drawing.Point(12, 194);
			previewLabelBox.Name = "previewLabelBox";
			previewLabelBox.Size = new System.Drawing.Size(524, 21);
			previewLabelBox.TabIndex = 4;

			// previewLabel
			previewLabel.AutoSize = true;
			previewLabel.Dock = DockStyle.Fill;
			previewLabel.Location = new System.Drawing.Point(0, 0);
			previewLabel.Name = "previewLabel";
			previewLabel.Padding = new Padding(0, 8, 0, 0);
			previewLabel.Size = new System.Drawing.Size(48, 21);
			previewLabel.TabIndex = 2;
			previewLabel.Text = "Preview:";

			//dialogButtonPanel
			dialogButtons.AutoSize = false;
			dialogButtons.Controls.Add(this.m_warning);
			dialogButtons.Controls.Add(cancelButton);
			dialogButtons.Controls.Add(this.m_okButton);
			dialogButtons.Controls.Add(updatePreviewButton);
			dialogButtons.Location = new System.Drawing.Point(0, 360);
			dialogButtons.Name = "dialogButtons";
			dialogButtons.Padding = new System.Windows.Forms.Padding(10, 6, 10, 6);
			dialogButtons.Size = new System.Drawing.Size(548, 48);
			dialogButtons.TabIndex = 4;

			// m_warning
			this.m_warning.Anchor = (AnchorStyles)(AnchorStyles.Left);
			this.m_warning.AutoSize = true;
			this.m_warning.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.m_warning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_warning.Location = new System.Drawing.Point(10, 14);
			this.m_warning.Name = "m_warning";
			this.m_warning.Padding = new System.Windows.Forms.Padding(4, 2, 4, 2);
			this.m_warning.Size = new System.Drawing.Size(10, 19);
			this.m_warning.TabIndex = 3;

			// cancelButton
			cancelButton.Anchor = (AnchorStyles)(AnchorStyles.Right);
			cancelButton.Location = new System.Drawing.Point(463, 12);
			cancelButton.Margin = new System.Windows.Forms.Padding(8);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 0;
			cancelButton.Text = "Cancel";
			cancelButton.Click += handleCancelClick;

			// m_okButton
			this.m_okButton.Anchor = (AnchorStyles)(AnchorStyles.Right);
			this.m_okButton.Location = new System.Drawing.Point(380, 12);
			this.m_okButton.Margin = new System.Windows.Forms.Padding(8);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(75, 23);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "OK";
			this.m_okButton.Click += new System.EventHandler(this.handleOKClick);

			// updatePreviewButton
			updatePreviewButton.Anchor = (AnchorStyles)(AnchorStyles.Right);
			updatePreviewButton.AutoSize = true;
			updatePreviewButton.Location = new System.Drawing.Point(279, 12);
			updatePreviewButton.Margin = new System.Windows.Forms.Padding(8);
			updatePreviewButton.Name = "updatePreviewButton";
			updatePreviewButton.Size = new System.Drawing.Size(93, 23);
			updatePreviewButton.TabIndex = 2;
			updatePreviewButton.Text = "&Update Preview";
			updatePreviewButton.Click += handleUpdatePreview;

			// content
			content.ColumnCount = 1;
			content.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			content.Controls.Add(this.m_headline, 0, 0);
			content.Controls.Add(previewLabelBox, 0, 3);
			content.Controls.Add(this.m_preview, 0, 4);
			content.Controls.Add(this.m_dimensionPanel, 0, 1);
			content.Controls.Add(dimensionButtons, 0, 2);
			content.Dock = DockStyle.Fill;
			content.Location = new System.Drawing.Point(0, 0);
			content.Name = "content";
			content.Padding = new System.Windows.Forms.Padding(9);
			content.RowCount = 5;
			content.RowStyles.Add(new RowStyle());
			content.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			content.RowStyles.Add(new RowStyle());
			content.RowStyles.Add(new RowStyle());
			content.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			content.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			content.Size = new System.Drawing.Size(548, 360);
			content.TabIndex = 7;

			// m_headline
			this.m_headline.AutoSize = true;
			this.m_headline.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_headline.Location = new System.Drawing.Point(12, 9);
			this.m_headline.Name = "m_headline";
			this.m_headline.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
			this.m_headline.Size = new System.Drawing.Size(524, 21);
			this.m_headline.TabIndex = 6;
			this.m_headline.Text = "Specify the dimension order and extents for the {0} {1}.";

			// m_preview
			this.m_preview.AllowColumnReorder = true;
			this.m_preview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.m_indexColumn,
			this.m_fileColumn,
			this.m_channelColumn,
			this.m_planeColumn,
			this.m_frameColumn,
			this.m_scopeColumn,
			this.m_xColumn,
			this.m_yColumn});
			this.m_preview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_preview.FullRowSelect = true;
			this.m_preview.HideSelection = false;
			this.m_preview.Location = new System.Drawing.Point(12, 221);
			this.m_preview.Name = "m_preview";
			this.m_preview.Size = new System.Drawing.Size(524, 127);
			this.m_preview.TabIndex = 5;
			this.m_preview.UseCompatibleStateImageBehavior = false;
			this.m_preview.UseDefaultSorting = false;
			this.m_preview.View = System.Windows.Forms.View.Details;
			this.m_preview.VirtualMode = true;

			//
			// m_indexColumn
			//
			this.m_indexColumn.Text = "Index";
			this.m_indexColumn.Width = 40;
			//
			// m_fileColumn
			//
			this.m_fileColumn.Text = "File";
			this.m_fileColumn.Width = 216;
			//
			// m_channelColumn
			//
			this.m_channelColumn.Text = "Channel";
			//
			// m_planeColumn
			//
			this.m_planeColumn.Text = "Plane";
			//
			// m_frameColumn
			//
			this.m_frameColumn.Text = "Time Point";
			//
			// m_scopeColumn
			//
			this.m_scopeColumn.Text = "Image Set";
			//
			// m_xColumn
			//
			this.m_xColumn.Text = "X";
			this.m_xColumn.Width = 40;
			//
			// m_yColumn
			//
			this.m_yColumn.Text = "Y";
			this.m_yColumn.Width = 40;

			//
			// m_dimensionPanel
			//
			this.m_dimensionPanel.AutoScroll = true;
			this.m_dimensionPanel.BackColor = System.Drawing.SystemColors.Window;
			this.m_dimensionPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_dimensionPanel.Controls.Add(dummyPanel);
			this.m_dimensionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_dimensionPanel.Location = new System.Drawing.Point(12, 33);
			this.m_dimensionPanel.Name = "m_dimensionPanel";
			this.m_dimensionPanel.Size = new System.Drawing.Size(524, 126);
			this.m_dimensionPanel.TabIndex = 7;

			//dimensionButtons
			dimensionButtons.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			dimensionButtons.AutoSize = true;
			dimensionButtons.Controls.Add(this.m_addButton);
			dimensionButtons.Controls.Add(this.m_tileWidthLabel);
			dimensionButtons.Controls.Add(this.m_tileWidth);
			dimensionButtons.Controls.Add(this.m_tileHeightLabel);
			dimensionButtons.Controls.Add(this.m_tileHeight);
			dimensionButtons.Location = new System.Drawing.Point(9, 162);
			dimensionButtons.Margin = new System.Windows.Forms.Padding(0);
			dimensionButtons.Name = "dimensionButtons";
			dimensionButtons.Size = new System.Drawing.Size(530, 29);
			dimensionButtons.TabIndex = 9;

			//
			// m_addButton
			//
			this.m_addButton.AutoSize = true;
			this.m_addButton.Location = new System.Drawing.Point(3, 3);
			this.m_addButton.Margin = new System.Windows.Forms.Padding(3, 3, 30, 3);
			this.m_addButton.Name = "m_addButton";
			this.m_addButton.Size = new System.Drawing.Size(86, 23);
			this.m_addButton.TabIndex = 8;
			this.m_addButton.Text = "&Add dimension";
			this.m_addButton.UseVisualStyleBackColor = true;
			this.m_addButton.Click += handleAddItem;

			//
			// m_tileWidthLabel
			//
			this.m_tileWidthLabel.Anchor = (AnchorStyles)(AnchorStyles.Left);
			this.m_tileWidthLabel.AutoSize = true;
			this.m_tileWidthLabel.Location = new System.Drawing.Point(122, 8);
			this.m_tileWidthLabel.Name = "m_tileWidthLabel";
			this.m_tileWidthLabel.Size = new System.Drawing.Size(58, 13);
			this.m_tileWidthLabel.TabIndex = 9;
			this.m_tileWidthLabel.Text = "Tile Width:";
			this.m_tileWidthLabel.Visible = false;

			//
			// m_tileWidth
			//
			this.m_tileWidth.Anchor = (AnchorStyles)(AnchorStyles.Left);
			this.m_tileWidth.Location = new System.Drawing.Point(186, 4);
			this.m_tileWidth.Margin = new System.Windows.Forms.Padding(3, 3, 15, 3);
			this.m_tileWidth.Name = "m_tileWidth";
			this.m_tileWidth.Size = new System.Drawing.Size(100, 20);
			this.m_tileWidth.TabIndex = 10;
			this.m_tileWidth.Visible = false;

			//
			// m_tileHeightLabel
			//
			this.m_tileHeightLabel.Anchor = (AnchorStyles)(AnchorStyles.Left);
			this.m_tileHeightLabel.AutoSize = true;
			this.m_tileHeightLabel.Location = new System.Drawing.Point(304, 8);
			this.m_tileHeightLabel.Name = "m_tileHeightLabel";
			this.m_tileHeightLabel.Size = new System.Drawing.Size(61, 13);
			this.m_tileHeightLabel.TabIndex = 11;
			this.m_tileHeightLabel.Text = "Tile Height:";
			this.m_tileHeightLabel.Visible = false;

			//
			// m_tileHeight
			//
			this.m_tileHeight.Anchor = (AnchorStyles)(AnchorStyles.Left);
			this.m_tileHeight.Location = new System.Drawing.Point(371, 4);
			this.m_tileHeight.Name = "m_tileHeight";
			this.m_tileHeight.Size = new System.Drawing.Size(100, 20);
			this.m_tileHeight.TabIndex = 12;
			this.m_tileHeight.Visible = false;

			//
			// DimensionOrderDialog
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(548, 408);
			this.Controls.Add(content);
			this.Controls.Add(dialogButtons);
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "DimensionOrderDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Apply Dimension Order";
			previewLabelBox.ResumeLayout(false);
			previewLabelBox.PerformLayout();
			dialogButtons.ResumeLayout(false);
			dialogButtons.PerformLayout();
			content.ResumeLayout(false);
			content.PerformLayout();
			this.m_dimensionPanel.ResumeLayout(false);
			dimensionButtons.ResumeLayout(false);
			dimensionButtons.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private Label m_headline;
		private Panel m_dimensionPanel;
		private Button m_okButton;
		/// <summary>
		/// Virtual-mode list fed by m_listviewModel; columns beyond index and file are replaced on
		/// every preview update.
		/// </summary>
		private VirtualListView m_preview;
		private ColumnHeader m_indexColumn;
		private ColumnHeader m_fileColumn;
		private ColumnHeader m_channelColumn;
		private ColumnHeader m_planeColumn;
		private ColumnHeader m_frameColumn;
		private ColumnHeader m_scopeColumn;
		private ColumnHeader m_xColumn;
		private ColumnHeader m_yColumn;
		private Button m_addButton;
		/// <summary>
		/// Shown by handleUpdatePreview for invalid ranges or a position/row count mismatch, and
		/// hidden when the counts match.
		/// </summary>
		private Label m_warning;
		/// <summary>
		/// Numeric-only box whose parsed value is the TileX step in createPositions; visible only
		/// while a TileX row exists.
		/// </summary>
		private TextBox m_tileWidth;
		private Label m_tileHeightLabel;
		private Label m_tileWidthLabel;
		private TextBox m_tileHeight;
	}
}
