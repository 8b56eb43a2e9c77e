/*
 * A Windows Forms dialog that lets the user review and edit how regions of input images map into a
 * single output image definition before import. The constructor builds one PixelMapping per input
 * region in initImportDefinition, then copies each mapping into a DataTable that the grid shows
 * through its DefaultView in initMappingGrid. Grid edits, row removal and the batch dialogs
 * (pattern matching, channel names, dimension order, set value) change only the DataRows. On OK or
 * save, updateIedFromTable rebuilds the mapping list and output scopes from those rows. During
 * batch edits the shared error handler collects grid errors into one list and then goes back to
 * one message box per error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using importexportcore.util;
using calnera.browser.importexport;
using calnera.MediaHandler;
// using calnera.browser.browsing; (ManualMapper uses no type of it)
using BrowserControls;
using TeltaTec.Resources;


namespace importhandler.dialogs
{
	class ManualMapper : Form
	{
		/// <summary>
		/// Definition owned by the first output locator; its Root.Mappings list is rebuilt by both
		/// initImportDefinition and updateIedFromTable. It stays null when no import info or output
		/// locator is given.
		/// </summary>
		ImportExportDefinition m_ied = null;
		ImportProblem m_importProblem = null;
		TargetFileNameAdapter m_sisFileAdapter;
		/// <summary>
		/// Receives every grid DataError; its Mode is switched to List around batch edits and
		/// restored to Messagebox afterwards.
		/// </summary>
		DataGridViewErrorHandler m_gridViewErrorHandler;

		private IContainer components;
		private DataGridView dataGridViewIED;
		private Button m_okButton;
		private Button buttonCancel;
		private TextBox m_sisFileName;
		private Button m_browseButton;
		private ErrorProvider m_errorProvider;
		private CheckBox m_enableBlending;


		/// <summary>
		/// Order matters: InitializeComponent must create the controls before they are handed to
		/// the adapter, m_ied must be filled before initMappingGrid reads it, and
		/// UpdateTargetFileScopes reads the grid's data source, so it runs last.
		/// </summary>
		public ManualMapper(ImportProblem importProblem)
		{
			InitializeComponent();

			m_importProblem = importProblem;
			m_gridViewErrorHandler = new DataGridViewErrorHandler();

			m_sisFileAdapter = new TargetFileNameAdapter();
			m_sisFileAdapter.BrowseButton = m_browseButton;
			m_sisFileAdapter.FilenameTextBox = m_sisFileName;
			m_sisFileAdapter.OkButton = m_okButton;
			m_sisFileAdapter.ErrorProvider = m_errorProvider;

			m_sisFileName.Text = importProblem.TargetFile.Filename;

			if (importProblem == null)
			{
				initImportDefinition(null, null, null);
			}
			else
			{
				OutputImageLocator outputLocator = null;

				// A definition with no outputs gets one locator built from the import problem, so
				// later code can rely on Outputs[0].
				if (importProblem.ImportDefinition.Outputs.Count == 0)
				{
					outputLocator = SingleFileImport.CreateOutputImageLocator(importProblem);
					importProblem.ImportDefinition.Outputs.Add(outputLocator);
				}
				else
				{
					outputLocator = importProblem.ImportDefinition.Outputs[0];
				}

				initImportDefinition(importProblem.ImportInfoList, importProblem.OperatorList, outputLocator);
			}

			initMappingGrid();
			UpdateTargetFileScopes();
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			BrowserControls.ContextHelpProvider.ShowHelp(3304);
			// Marking the event handled keeps it from bubbling to parent controls.
			hevent.Handled = true;
		}

		/// <summary>
		/// SelectedRows comes in selection order, not display order, so the copy is sorted by grid
		/// Index to return rows top to bottom. Each grid index goes through the DataView to reach
		/// the underlying DataRow. Example: selecting rows 5, then 2, then 7 returns the DataRows
		/// shown at 2, 5 and 7.
		/// </summary>
		DataRow[] getSelectedRows()
		{
			DataView dataView = (DataView)dataGridViewIED.DataSource;
			DataGridViewSelectedRowCollection selectedDataGridRows = this.dataGridViewIED.SelectedRows;

			DataGridViewRow[] temp = new DataGridViewRow[selectedDataGridRows.Count];
			selectedDataGridRows.CopyTo(temp, 0);
			Array.Sort(temp, RowByIndexSorter.Instance);

			int selectedRowCount = selectedDataGridRows.Count;
			DataRow[] rows = new DataRow[selectedRowCount];

			for (int i = 0; i < selectedRowCount; i++)
			{
				DataGridViewRow gridRow = temp[i];
				rows[i] = dataView[gridRow.Index].Row;
			}

			return rows;
		}

		/// <summary>
		/// Replaces TargetFile.Scopes with one entry per distinct out_scope value in the table, in
		/// order of first appearance. An existing entry with the same Index is reused, which keeps
		/// its name and pixel type. A missing one is created, named after its number and given the
		/// target file's pixel type. Scopes no row uses are dropped. Example: out_scope values 0,
		/// 2, 0 give the list [0, 2].
		/// </summary>
		void UpdateTargetFileScopes()
		{
			DataTable table = ((DataView)dataGridViewIED.DataSource).Table;
			List<int> indexList = new List<int>();

			// Collect distinct scopes
			foreach (DataRow row in table.Rows)
			{
				// out_scope is stored as uint, so it is converted to compare against int indices.
				int index = Convert.ToInt32(row["out_scope"]);

				if (!indexList.Contains(index))
				{
					indexList.Add(index);
				}
			}

			// Update scope list with collected scopes while perserving the exisiting ones
			List<TargetScopeInfo> list = new List<TargetScopeInfo>();

			foreach (int i in indexList)
			{
				TargetScopeInfo info = GetTargetScopeInfo(m_importProblem.TargetFile.Scopes, i);

				if (info == null)
				{
					info = new TargetScopeInfo();

					info.Index = i;
					info.Identifier = i.ToString();
					info.Name = info.Identifier;
					info.PixelType = m_importProblem.TargetFile.PixelType;
				}

				list.Add(info);
			}

			// The list is cleared and refilled in place rather than replaced, so anything else
			// holding the same list sees the result.
			m_importProblem.TargetFile.Scopes.Clear();
			m_importProblem.TargetFile.Scopes.AddRange(list);
		}

		/// <summary>
		/// Returns without touching m_ied when the info list or locator is null. Otherwise it
		/// clears the existing mappings and adds one mapping for each region that InputScopeRegions
		/// yields per import info. The output position is the input position shifted by the target
		/// Translation in X and Y only. Z, T, channels and scope are copied unchanged. Example:
		/// region X 100 with translation X 50 gives Output.X 150. Every mapping shares the same
		/// operators list instance.
		/// </summary>
		void initImportDefinition(System.Collections.Generic.IList<ImportScopeInfo> importInfoColl, List<IOperator> operatorsList, OutputImageLocator outputLocator)
		{
			if (importInfoColl == null)
				return;

			if (outputLocator == null)
				return;

			m_ied = outputLocator.Definition;

			// An empty list is substituted so every mapping gets a non-null Operators list.
			if (operatorsList == null)
				operatorsList = new List<IOperator>();

			List<PixelMapping> mappingsList = m_ied.Root.Mappings;
			mappingsList.Clear();

			for (int i = 0; i < importInfoColl.Count; ++i)
			{
				ImportScopeInfo info = importInfoColl[i];
				InputImageLocator inputLocator = SingleFileImport.GetImageLocator(m_ied, info);

				foreach (InputPixelRegion region in new InputScopeRegions(info, inputLocator.Definition))
				{
					PixelMapping pm = new PixelMapping(inputLocator.Definition);

					pm.Input = region;
					pm.Input.ImageLocator = inputLocator;
					pm.Output.ImageLocator = outputLocator;
					pm.Output.X = region.X + m_importProblem.TargetFile.Translation.X;
					pm.Output.Y = region.Y + m_importProblem.TargetFile.Translation.Y;
					pm.Output.Z = region.Z;
					pm.Output.T = region.T;
					pm.Output.Channels = region.Channels;
					pm.Output.Scope = region.Scope;
					pm.Transform = region.Transform;
					pm.Operators = operatorsList;

					mappingsList.Add(pm);
				}
			}
		}

		/// <summary>
		/// Builds the table behind the grid. Input columns are read-only. Output columns are
		/// editable but reject DBNull. The 1-based index column is a running counter. in_locator
		/// and transform carry the objects needed to rebuild mappings and are hidden from view.
		/// </summary>
		void initMappingGrid()
		{
			if (m_ied == null)
			{
				this.dataGridViewIED.RowCount = 0;
				return;
			}

			List<PixelMapping> mappingsList = m_ied.Root.Mappings;

			if (mappingsList == null)
				return;

			DataColumn column;
			// Column names are keys used by updateIedFromTable, UpdateTargetFileScopes (out_scope)
			// and handleSetValueMenuItem (out_c), so a rename must be made everywhere.
			DataTable table = new DataTable();

			column = table.Columns.Add("index", typeof(int));
			column.Caption = "Index";
			column.ReadOnly = true;
			column = table.Columns.Add("file", typeof(string));
			column.Caption = "File name";
			column.ReadOnly = true;
			column = table.Columns.Add("in_x", typeof(int));
			column.Caption = "Input X";
			column.ReadOnly = true;
			column = table.Columns.Add("in_y", typeof(int));
			column.Caption = "Input Y";
			column.ReadOnly = true;
			column = table.Columns.Add("in_width", typeof(int));
			column.Caption = "Input Width";
			column.ReadOnly = true;
			column = table.Columns.Add("in_height", typeof(int));
			column.Caption = "Input Height";
			column.ReadOnly = true;
			column = table.Columns.Add("in_z", typeof(int));
			column.Caption = "Input Z";
			column.ReadOnly = true;
			column = table.Columns.Add("in_t", typeof(int));
			column.Caption = "Input T";
			column.ReadOnly = true;
			column = table.Columns.Add("in_scope", typeof(int));
			column.Caption = "Input Image Set";
			column.ReadOnly = true;
			column = table.Columns.Add("in_c", typeof(ChannelArray));
			column.Caption = "Input Channel";
			column.ReadOnly = true;
			column = table.Columns.Add("out_x", typeof(int));
			column.Caption = "Output X";
			column.AllowDBNull = false;
			column = table.Columns.Add("out_y", typeof(int));
			column.Caption = "Output Y";
			column.AllowDBNull = false;
			// out_z, out_t and out_scope are typed uint, so a negative value cannot be stored in
			// these columns.
			column = table.Columns.Add("out_z", typeof(uint));
			column.Caption = "Output Z";
			column.AllowDBNull = false;
			column = table.Columns.Add("out_t", typeof(uint));
			column.Caption = "Output T";
			column.AllowDBNull = false;
			column = table.Columns.Add("out_c", typeof(ChannelArray));
			column.Caption = "Output Channel";
			column.AllowDBNull = false;
			column = table.Columns.Add("out_scope", typeof(uint));
			column.Caption = "Output Image Set";
			column.AllowDBNull = false;
			column = table.Columns.Add("in_locator", typeof(InputImageLocator));
			column.Caption = "Input Locator";
			column.ReadOnly = true;
			column = table.Columns.Add("transform", typeof(TransformRef));
			column.Caption = "Transform";
			column.ReadOnly = true;

			int rowCounter = 0;

			foreach (PixelMapping mapping in mappingsList)
			{
				// The order of values must match the order in which the columns were added above.
				object[] values = new object[]
				{
					++rowCounter,
					mapping.Input.ImageLocator.ResourcePath,
					mapping.Input.X,
					mapping.Input.Y,
					mapping.Input.Width,
					mapping.Input.Height,
					mapping.Input.Z,
					mapping.Input.T,
					mapping.Input.Scope,
					new ChannelArray(mapping.Input.Channels),
					mapping.Output.X,
					mapping.Output.Y,
					mapping.Output.Z,
					mapping.Output.T,
					new ChannelArray(mapping.Output.Channels),
					mapping.Output.Scope,
					mapping.Input.ImageLocator,
					new TransformRef(mapping.Transform)
				};

				table.Rows.Add(values);
			}

			// Assigning the DataSource generates grid columns named after the DataColumns, which
			// the loop below looks up by name.
			this.dataGridViewIED.DataSource = table.DefaultView;
			this.dataGridViewIED.AutoGenerateColumns = false;

			foreach (DataColumn col in table.Columns)
			{
				DataGridViewColumn gridCol = dataGridViewIED.Columns[col.ColumnName];

				if (col.ColumnName == "in_locator" || col.ColumnName == "transform")
				{
					// Remove the in_locator and transform columns from GUI
					dataGridViewIED.Columns.Remove(gridCol);
					continue;
				}

				gridCol.HeaderText = col.Caption;

				// Greyed text marks the columns the user cannot edit.
				if (col.ReadOnly)
					gridCol.DefaultCellStyle.ForeColor = SystemColors.GrayText;
			}
		}

		/// <summary>
		/// Discards the current mappings and rebuilds them from every table row, so grid edits and
		/// removed rows take effect here. The output locator's scopes are cleared and re-created
		/// lazily, one per out_scope value. Target scopes are refreshed first, so FindScope sees
		/// the scopes the rows now use. The force-blending option is then reset from the checkbox.
		/// </summary>
		void updateIedFromTable()
		{
			DataTable table = ((DataView)dataGridViewIED.DataSource).Table;
			List<PixelMapping> mappingsList = m_ied.Root.Mappings;
			mappingsList.Clear();

			OutputImageLocator outputLocator = this.m_ied.Outputs.Count > 0 ? this.m_ied.Outputs[0] : null;

			outputLocator.AllScopes.Clear();

			UpdateTargetFileScopes();

			foreach (DataRow row in table.Rows)
			{
				PixelMapping mapping = new PixelMapping(m_ied);
				int[] input_channels;
				int[] output_channels;
				int channelCount;
				int count;

				// Channels pair up by position and extras in the longer array are dropped; a -1
				// output drops that pair. Example: in [0,1,2] with out [1,-1,0] gives in [0,2] and
				// out [1,0].
				input_channels = ChannelArrayConverter.FromInvariantString(row["in_c"].ToString());
				output_channels = ChannelArrayConverter.FromInvariantString(row["out_c"].ToString());

				channelCount = Math.Min(input_channels.Length, output_channels.Length);
				count = 0;

				for (int i = 0; i < channelCount; i++)
				{
					if (output_channels[i] == -1)
						continue;

					// Remove -1 values from output channel array and remove corresponding items from the input channel array.
					input_channels[count] = input_channels[i];
					output_channels[count] = output_channels[i];
					count++;
				}

				// When every output is -1, nothing was compacted: the input stays whole and the
				// output becomes a copy of it. Example: in [0,1,2] with out [-1] gives out
				// [0,1,2].
				if (count == 0)
				{
					// If user has removed all channels, select all input channels:

					Array.Resize(ref output_channels, input_channels.Length);
					Array.Copy(input_channels, 0, output_channels, 0, input_channels.Length);
				}
				else
				{
					// Remove tailing unused rows from input and output channel arrays:

					Array.Resize(ref input_channels, count);
					Array.Resize(ref output_channels, count);
				}

				// The hidden in_locator column keeps the original input locator object for this
				// row.
				mapping.Input.ImageLocator = (InputImageLocator)row["in_locator"];
				mapping.Input.X = Convert.ToInt32(row["in_x"]);
				mapping.Input.Y = Convert.ToInt32(row["in_y"]);
				mapping.Input.Z = Convert.ToInt32(row["in_z"]);
				mapping.Input.T = Convert.ToInt32(row["in_t"]);
				mapping.Input.Channels = input_channels;
				mapping.Input.Width = Convert.ToInt32(row["in_width"]);
				mapping.Input.Height = Convert.ToInt32(row["in_height"]);
				mapping.Input.Scope = Convert.ToInt32(row["in_scope"]);

				mapping.Output.X = Convert.ToInt32(row["out_x"]);
				mapping.Output.Y = Convert.ToInt32(row["out_y"]);
				mapping.Output.Z = Convert.ToInt32(row["out_z"]);
				mapping.Output.T = Convert.ToInt32(row["out_t"]);
				mapping.Output.Channels = output_channels;
				mapping.Output.Scope = Convert.ToInt32(row["out_scope"]);
				mapping.Output.ImageLocator = outputLocator;

				// Because AllScopes was cleared above, the first row that uses each output scope
				// creates it, and later rows find it.
				IEDScope outputScope = outputLocator.GetScope(mapping.Output.Scope);

				// Because we no longer re-synthesize info for the entire scopes from the mapping
				// but still would like to know pixelType and SIS Index, we will add new output scopes
				// here instead of at export-time.

				if (outputScope == null)
				{
					outputScope = new IEDScope(outputLocator.Definition);
					outputScope.IEDIndex = mapping.Output.Scope;
					outputScope.Identifier = mapping.Output.Scope.ToString();
					outputLocator.AllScopes.Add(outputScope);

					// Attributes come from the import info at the scope's SISIndex. The name and
					// pixel type are then overridden by the matching target scope when one exists.
					outputScope.CopyAttributes(m_importProblem.ImportInfoList[outputScope.SISIndex]);

					TargetScopeInfo info = m_importProblem.TargetFile.FindScope(outputScope.IEDIndex);

					if (info != null)
					{
						outputScope.Name = info.Name;
						outputScope.PixelType = info.PixelType;
					}

					// Fallback: take the pixel type of the input scope this mapping reads from.
					if (outputScope.PixelType == PixelType.Unknown)
						outputScope.PixelType = GetInputPixelType(mapping);
				}

				// Pass transformation definition and operators over to Mapping instance
				mapping.Transform = ((TransformRef)row["transform"]).values;
				// Operators come from the import problem, not from the mapping the row was built
				// from.
				mapping.Operators = m_importProblem.OperatorList;

				mappingsList.Add(mapping);
			}

			// Removed unconditionally and re-added only when the checkbox is ticked, so the option
			// matches the checkbox state after every call.
			m_ied.Options.Remove("calnera.browser.importexportcore.force-blending");

			if (this.m_enableBlending.Checked)
				m_ied.Options.Add("calnera.browser.importexportcore.force-blending", null);
		}

		/// <summary>
		/// Linear search on file name and input scope; the first match wins, and Unknown is
		/// returned when nothing matches.
		/// </summary>
		PixelType GetInputPixelType(PixelMapping mapping)
		{
			string filename = mapping.Input.ImageLocator.ResourcePath;
			int scope = mapping.Input.Scope;

			foreach (ImportScopeInfo info in m_importProblem.ImportInfoList)
			{
				if (info.Filename == filename && info.scope == scope)
					return info.pixelType;
			}

			return PixelType.Unknown;
		}

		/// <summary>
		/// Returns the first entry whose Index matches, or null.
		/// </summary>
		static TargetScopeInfo GetTargetScopeInfo(List<TargetScopeInfo> list, int index)
		{
			foreach (TargetScopeInfo info in list)
			{
				if (info.Index == index)
					return info;
			}

			return null;
		}


		/// <summary>
		/// A row and column pair captured before any value is written, so the writes do not disturb
		/// the walk over the selected cells.
		/// </summary>
		class DataTableEntry
		{
			public DataRow row;
			public int columnIdx;
		}

		/// <summary>
		/// The overwrite prompt can veto, leaving the dialog open with the definition unchanged.
		/// Mappings are rebuilt only once it is accepted.
		/// </summary>
		void buttonOk_Click(object sender, System.EventArgs e)
		{
			if (!OverwritePrompt.Prompt(this, m_importProblem))
				return;

			updateIedFromTable();

			DialogResult = DialogResult.OK;
			Close();
		}

		void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		/// <summary>
		/// Right-click only. The menu is built anew on each click and lists every grid column with
		/// a check for its visibility. The two removed hidden columns are not grid columns, so they
		/// never appear.
		/// </summary>
		void handleColumnHeaderClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;

			EventHandler handler = handleColumnHeaderContextMenuClick;

			ContextMenuStrip contextMenu = new ContextMenuStrip();

			foreach (DataGridViewColumn col in this.dataGridViewIED.Columns)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(col.HeaderText);
				item.Click += handler;
				item.Checked = col.Visible;
				item.Tag = col;
				contextMenu.Items.Add(item);
			}

			contextMenu.Show(this, PointToClient(Control.MousePosition));
		}

		void handleSelectAllClick(object sender, System.EventArgs e)
		{
			this.dataGridViewIED.SelectAll();
		}

		/// <summary>
		/// Rebuilds the submenu each time it opens, replacing the placeholder item added in
		/// InitializeComponent.
		/// </summary>
		void handleVisibleColumnsOpening(object sender, System.EventArgs e)
		{
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;

			if (menuItem == null)
				return;

			ToolStripDropDown menu = menuItem.DropDown;
			menu.Items.Clear();

			EventHandler handler = handleColumnHeaderContextMenuClick;

			foreach (DataGridViewColumn col in this.dataGridViewIED.Columns)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(col.HeaderText);
				item.Click += handler;
				item.Checked = col.Visible;
				item.Tag = col;
				menu.Items.Add(item);
			}
		}

		/// <summary>
		/// The column to toggle travels in the item's Tag.
		/// </summary>
		void handleColumnHeaderContextMenuClick(object sender, System.EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			DataGridViewColumn col = (DataGridViewColumn)item.Tag;
			col.Visible = !col.Visible;
		}

		/// <summary>
		/// With no selection, all rows are used. If the table is empty, the second check returns.
		/// Errors raised while the dialog edits rows are listed once afterwards.
		/// </summary>
		void handlePatternMatching(object sender, System.EventArgs e)
		{
			if (this.dataGridViewIED.SelectedRows.Count == 0)
				dataGridViewIED.SelectAll();

			if (this.dataGridViewIED.SelectedRows.Count == 0)
				return;

			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.List;

			PatternMatchingDialog dlg = new PatternMatchingDialog();
			DataRow[] rows = getSelectedRows();
			dlg.setRows(rows);
			dlg.ShowDialog(this);

			m_gridViewErrorHandler.ShowErrorList(this, true);
			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.Messagebox;
		}

		void handleDetectChannelNames(object sender, System.EventArgs e)
		{
			if (this.dataGridViewIED.SelectedRows.Count == 0)
				this.dataGridViewIED.SelectAll();

			if (this.dataGridViewIED.SelectedRows.Count == 0)
				return;

			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.List;

			DetectChannelNamesDialog dlg = new DetectChannelNamesDialog();
			// This dialog receives the grid rows themselves rather than the sorted DataRows.
			dlg.SetRows(this.dataGridViewIED.SelectedRows);
			dlg.ShowDialog(this);

			m_gridViewErrorHandler.ShowErrorList(this, true);
			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.Messagebox;
		}

		/// <summary>
		/// Every grid data error is forwarded to the shared handler, which reports it according to
		/// its current Mode.
		/// </summary>
		void handleDataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			e.Cancel = false;

			m_gridViewErrorHandler.HandleError(this, dataGridViewIED, e);
		}

		/// <summary>
		/// Mappings are rebuilt from the table before writing, so the file reflects the grid. m_ied
		/// stays updated even if the save then fails. Write errors are shown in a message box
		/// instead of propagating.
		/// </summary>
		void handleSaveAsXmlClick(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "import.ied";

			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			updateIedFromTable();

			string filename = dlg.FileName;

			importcore.xml.ImportExportDefinitionWriter writer = new importcore.xml.ImportExportDefinitionWriter();

			try
			{
				writer.Save(m_ied, filename);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Offers "Set value" only for data cells in editable columns. It is enabled only when all
		/// selected cells share one value type, since the dialog takes a single input type.
		/// Example: selecting an out_x cell and an out_c cell disables it.
		/// </summary>
		void handleCellContextMenuNeeded(object sender, DataGridViewCellContextMenuStripNeededEventArgs e)
		{
			if (e.ColumnIndex == -1)
				return;

			if (e.RowIndex == -1)
				return;

			if (dataGridViewIED.Columns[e.ColumnIndex].ReadOnly)
				return;

			ToolStripMenuItem setValueMenuItem = new ToolStripMenuItem("Set value...");
			setValueMenuItem.Click += handleSetValueMenuItem;
			ContextMenuStrip cellMenu = new ContextMenuStrip();


			// Evaluate if "Set value" should be enabled or disabled depending on the selected cell types:

			if (dataGridViewIED.SelectedCells.Count > 0)
			{
				Type valueType = dataGridViewIED.SelectedCells[0].ValueType;

				foreach (DataGridViewCell cell in dataGridViewIED.SelectedCells)
				{
					if (cell.ValueType != valueType)
					{
						setValueMenuItem.Enabled = false;
						break;
					}
				}
			}
			else
			{
				setValueMenuItem.Enabled = false;
			}


			cellMenu.Items.Add(setValueMenuItem);

			e.ContextMenuStrip = cellMenu;
		}

		void handleRowHeaderClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
				return;

			// Cell clicks on the row header come with a valid row index, so the row can be fetched
			// directly.
			DataGridViewRow row = this.dataGridViewIED.Rows[e.RowIndex];

			if (!row.Selected)
			{
				// If the row in question is not selected, select it now.
				// Otherwise other selected rows are affected by the
				// DeleteRows command below.

				this.dataGridViewIED.CurrentCell = null;
				row.Selected = true;
			}

			ContextMenuStrip rowMenu = new ContextMenuStrip();

			// The label switches to plural when more than one row is selected.
			ToolStripMenuItem removeRowMenuItem = new ToolStripMenuItem(
				this.dataGridViewIED.SelectedRows.Count > 1 ? "Remove rows" : "Remove row");

			removeRowMenuItem.Click += handleRemoveRow;
			rowMenu.Items.Add(removeRowMenuItem);

			rowMenu.Show(this, PointToClient(Control.MousePosition));
		}

		/// <summary>
		/// The selection is copied to an array first because removing rows changes SelectedRows
		/// while it is being enumerated.
		/// </summary>
		void handleRemoveRow(object sender, System.EventArgs e)
		{
			DataGridViewRow[] selectedDataGridRows = new DataGridViewRow[this.dataGridViewIED.SelectedRows.Count];
			dataGridViewIED.SelectedRows.CopyTo(selectedDataGridRows, 0);

			this.dataGridViewIED.CurrentCell = null;

			foreach (DataGridViewRow row in selectedDataGridRows)
			{
				this.dataGridViewIED.Rows.Remove(row);
			}
		}

		/// <summary>
		/// The dialog is preloaded with the current cell's value and centred 5 pixels below that
		/// cell. Example: cell X 200, width 80, dialog width 300 gives x = 200 + 40 - 150 = 90. Its
		/// input type comes from the first selected cell, which handleCellContextMenuNeeded made
		/// sure all selected cells share.
		/// </summary>
		void handleSetValueMenuItem(object sender, EventArgs e)
		{
			DataGridViewCell cell = dataGridViewIED.CurrentCell;
			string inputText = cell != null ? cell.Value.ToString() : string.Empty;

			SetValueDialog dialog = new SetValueDialog();
			dialog.StartPosition = FormStartPosition.Manual;

			// Align SetValueDialog in respect to the currently selected cell
			Rectangle rect = dataGridViewIED.GetCellDisplayRectangle(dataGridViewIED.CurrentCellAddress.X, dataGridViewIED.CurrentCellAddress.Y, false);
			int x = rect.X + rect.Width / 2 - dialog.Width / 2;
			dialog.Location = dataGridViewIED.PointToScreen(new Point(x, rect.Bottom + 5));

			dialog.InputType = dataGridViewIED.SelectedCells[0].ValueType;
			dialog.InputValue = inputText;

			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;

			// The cell being edited may not be the selected one. We always
			// edit whole of the selected rows, not the selected cells. In
			// here, we will determine columns being altered and modify
			// entries in the same column for the other rows as well.

			// We also exclude read-only columns, since it is pointless
			// to modify them.

			List<DataTableEntry> entries = new List<DataTableEntry>();
			DataView dataView = (DataView)dataGridViewIED.DataSource;

			// Read-only columns are skipped. Each remaining cell is traced through the DataView to
			// its DataRow.
			foreach (DataGridViewCell currentCell in this.dataGridViewIED.SelectedCells)
			{
				if (currentCell.OwningColumn.ReadOnly)
					continue;

				DataRow row = dataView[currentCell.RowIndex].Row;
				DataTableEntry entry = new DataTableEntry();

				entry.row = row;
				entry.columnIdx = currentCell.ColumnIndex;

				entries.Add(entry);
			}

			// This flag informs the SetItem method whether or not
			// to display every single error message as messagebox.

			// We don't want that, since we can have a lot of errors
			// in a single run.

			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.List;

			string value = dialog.InputValue;

			// Output channel cells get the text parsed into a ChannelArray; every other column is
			// assigned the raw string.
			int outputColumnIdx = this.dataGridViewIED.Columns["out_c"].Index;


			foreach (DataTableEntry entry in entries)
			{
				entry.row.BeginEdit();

				if (entry.columnIdx == outputColumnIdx)
				{
					entry.row[entry.columnIdx] = ChannelArray.Parse(value);
				}
				else
				{
					entry.row[entry.columnIdx] = value;
				}
			}

			// AcceptChanges ends the edits begun on each row and commits them in one step.
			dataView.Table.AcceptChanges();

			// Restore previous mode and show error messages as list in
			// a single dialog.

			m_gridViewErrorHandler.ShowErrorList(this, true);
			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.Messagebox;
		}

		void handleCustomDimensionOrder(object sender, System.EventArgs e)
		{
			if (this.dataGridViewIED.SelectedRows.Count == 0)
				dataGridViewIED.SelectAll();

			if (this.dataGridViewIED.SelectedRows.Count == 0)
				return;

			// Don't show error dialog for every row, but as one single list of messages
			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.List;

			// The dimension order dialog works on the DataRows in top-to-bottom order from
			// getSelectedRows.
			DimensionOrderDialog dlg = new DimensionOrderDialog(getSelectedRows());
			dlg.ShowDialog(this);

			m_gridViewErrorHandler.ShowErrorList(this, true);
			m_gridViewErrorHandler.Mode = DataGridViewErrorHandler.ErrorMode.Messagebox;
		}

		/// <summary>
		/// Every text change is written straight to the first output locator's resource path.
		/// Nothing happens while m_ied is null, so the text set in the constructor before m_ied
		/// exists is not applied here.
		/// </summary>
		private void handleFilenameChanged(object sender, EventArgs e)
		{
			if (m_ied == null)
				return;

			OutputImageLocator outputLocator = m_ied.Outputs.Count > 0 ? m_ied.Outputs[0] : null;

			if (outputLocator != null)
				outputLocator.ResourcePath = m_sisFileName.Text;
		}

		private void handleEditScopesClick(object sender, EventArgs e)
		{
			// Scopes are synced first, so the editor lists exactly the scopes the rows use.
			this.UpdateTargetFileScopes();

			ScopeEditorDialog dlg = new ScopeEditorDialog();
			dlg.ImportProblem = m_importProblem;
			dlg.ShowDialog(this);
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
		/// Creates the layout and connects every grid, menu, button and text box event to the
		/// handlers above. Cancel carries DialogResult.Cancel, but OK has no DialogResult, so OK
		/// closes only through buttonOk_Click after the overwrite prompt.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_enableBlending = new System.Windows.Forms.CheckBox();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.dataGridViewIED = new System.Windows.Forms.DataGridView();
			this.m_sisFileName = new System.Windows.Forms.TextBox();
			this.m_browseButton = new System.Windows.Forms.Button();
			this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			BrowserControls.DialogButtonPanel dialogButtons = new BrowserControls.DialogButtonPanel();
			System.Windows.Forms.MenuStrip mainmenu = new System.Windows.Forms.MenuStrip();
			System.Windows.Forms.ToolStripMenuItem fileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem editScopesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem saveIedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem selectionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem selectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripSeparator separator = new System.Windows.Forms.ToolStripSeparator();
			System.Windows.Forms.ToolStripMenuItem templateMenu = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem patternMenu = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem detectchannelNamesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem viewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem visibleColumnsMenu = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.ToolStripMenuItem placeHolderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			System.Windows.Forms.Label topBorder = new System.Windows.Forms.Label();
			System.Windows.Forms.Panel contentPanel = new System.Windows.Forms.Panel();
			System.Windows.Forms.Label offset0note = new System.Windows.Forms.Label();
			System.Windows.Forms.TableLayoutPanel filenamepanel = new System.Windows.Forms.TableLayoutPanel();
			System.Windows.Forms.Label filenameLabel = new System.Windows.Forms.Label();
			dialogButtons.SuspendLayout();
			mainmenu.SuspendLayout();
			contentPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewIED)).BeginInit();
			filenamepanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
			this.SuspendLayout();
			//
			// dialogButtons
			//
			dialogButtons.Controls.Add(this.m_enableBlending);
			dialogButtons.Controls.Add(this.buttonCancel);
			dialogButtons.Controls.Add(this.m_okButton);
			dialogButtons.Location = new System.Drawing.Point(0, 407);
			dialogButtons.Name = "dialogButtons";
			dialogButtons.Size = new System.Drawing.Size(652, 43);
			dialogButtons.TabIndex = 2;
			//
			// m_enableBlending
			//
			this.m_enableBlending.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_enableBlending.AutoSize = true;
			this.m_enableBlending.Location = new System.Drawing.Point(23, 13);
			this.m_enableBlending.Name = "m_enableBlending";
			this.m_enableBlending.Size = new System.Drawing.Size(89, 17);
			this.m_enableBlending.TabIndex = 2;
			this.m_enableBlending.Text = "Use Blending";
			this.m_enableBlending.UseVisualStyleBackColor = true;
			//
			// buttonCancel
			//
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(554, 10);
			this.buttonCancel.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			//
			// m_okButton
			//
			this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_okButton.AutoSize = true;
			this.m_okButton.Location = new System.Drawing.Point(471, 10);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new System.Drawing.Size(75, 23);
			this.m_okButton.TabIndex = 0;
			this.m_okButton.Text = "OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			this.m_okButton.Click += new System.EventHandler(this.buttonOk_Click);
			//
			// mainmenu
			//
			mainmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				fileMenuItem,
				selectionMenuItem,
				viewMenuItem});
			mainmenu.Location = new System.Drawing.Point(0, 0);
			mainmenu.Name = "mainmenu";
			mainmenu.Size = new System.Drawing.Size(652, 24);
			mainmenu.TabIndex = 3;
			mainmenu.Text = "menuStrip1";
			//
			// fileMenuItem
			//
			fileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				editScopesMenuItem,
				saveIedMenuItem});
			fileMenuItem.Name = "fileMenuItem";
			fileMenuItem.Size = new System.Drawing.Size(37, 20);
			fileMenuItem.Text = "&File";
			//
			// editScopesMenuItem
			//
			editScopesMenuItem.Name = "editScopesMenuItem";
			editScopesMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
			editScopesMenuItem.Size = new System.Drawing.Size(233, 22);
			editScopesMenuItem.Text = "&Edit image sets...";
			editScopesMenuItem.Click += new System.EventHandler(this.handleEditScopesClick);
			//
			// saveIedMenuItem
			//
			saveIedMenuItem.Name = "saveIedMenuItem";
			saveIedMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			saveIedMenuItem.Size = new System.Drawing.Size(233, 22);
			saveIedMenuItem.Text = "&Save import scenario...";
			saveIedMenuItem.Click += new System.EventHandler(this.handleSaveAsXmlClick);
			//
			// selectionMenuItem
			//
			selectionMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				selectAllMenuItem,
				separator,
				templateMenu,
				patternMenu,
				detectchannelNamesMenuItem});
			selectionMenuItem.Name = "selectionMenuItem";
			selectionMenuItem.Size = new System.Drawing.Size(67, 20);
			selectionMenuItem.Text = "&Selection";
			//
			// selectAllMenuItem
			//
			selectAllMenuItem.Name = "selectAllMenuItem";
			selectAllMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
			selectAllMenuItem.Size = new System.Drawing.Size(249, 22);
			selectAllMenuItem.Text = "Select &All";
			selectAllMenuItem.Click += new System.EventHandler(this.handleSelectAllClick);
			//
			// separator
			//
			separator.Name = "separator";
			separator.Size = new System.Drawing.Size(246, 6);
			//
			// templateMenu
			//
			templateMenu.Name = "templateMenu";
			templateMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
			templateMenu.Size = new System.Drawing.Size(249, 22);
			templateMenu.Text = "Apply &Dimension Order...";
			templateMenu.Click += new System.EventHandler(this.handleCustomDimensionOrder);
			//
			// patternMenu
			//
			patternMenu.Name = "patternMenu";
			patternMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
			patternMenu.Size = new System.Drawing.Size(249, 22);
			patternMenu.Text = "&Pattern matching...";
			patternMenu.Click += new System.EventHandler(this.handlePatternMatching);
			//
			// detectchannelNamesMenuItem
			//
			detectchannelNamesMenuItem.Name = "detectchannelNamesMenuItem";
			detectchannelNamesMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			detectchannelNamesMenuItem.Size = new System.Drawing.Size(249, 22);
			detectchannelNamesMenuItem.Text = "Detect Channel &Names...";
			detectchannelNamesMenuItem.Click += new System.EventHandler(this.handleDetectChannelNames);
			//
			// viewMenuItem
			//
			viewMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				visibleColumnsMenu});
			viewMenuItem.Name = "viewMenuItem";
			viewMenuItem.Size = new System.Drawing.Size(44, 20);
			viewMenuItem.Text = "&View";
			//
			// visibleColumnsMenu
			//
			visibleColumnsMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				placeHolderMenuItem});
			visibleColumnsMenu.Name = "visibleColumnsMenu";
			visibleColumnsMenu.Size = new System.Drawing.Size(157, 22);
			visibleColumnsMenu.Text = "&Visible columns";
			visibleColumnsMenu.DropDownOpening += new System.EventHandler(this.handleVisibleColumnsOpening);
			//
			// placeHolderMenuItem
			//
			placeHolderMenuItem.Name = "placeHolderMenuItem";
			placeHolderMenuItem.Size = new System.Drawing.Size(138, 22);
			placeHolderMenuItem.Text = "placeHolder";
			//
			// topBorder
			//
			topBorder.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			topBorder.Dock = System.Windows.Forms.DockStyle.Top;
			topBorder.Location = new System.Drawing.Point(0, 24);
			topBorder.Name = "topBorder";
			topBorder.Size = new System.Drawing.Size(652, 2);
			topBorder.TabIndex = 4;
			//
			// contentPanel
			//
			contentPanel.Controls.Add(this.dataGridViewIED);
			contentPanel.Controls.Add(offset0note);
			contentPanel.Controls.Add(filenamepanel);
			contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			contentPanel.Location = new System.Drawing.Point(0, 26);
			contentPanel.Name = "contentPanel";
			contentPanel.Padding = new System.Windows.Forms.Padding(9);
			contentPanel.Size = new System.Drawing.Size(652, 381);
			contentPanel.TabIndex = 5;
			//
			// dataGridViewIED
			//
			this.dataGridViewIED.AllowUserToAddRows = false;
			this.dataGridViewIED.AllowUserToDeleteRows = false;
			this.dataGridViewIED.AllowUserToOrderColumns = true;
			this.dataGridViewIED.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridViewIED.Location = new System.Drawing.Point(9, 64);
			this.dataGridViewIED.Name = "dataGridViewIED";
			this.dataGridViewIED.Size = new System.Drawing.Size(634, 295);
			this.dataGridViewIED.TabIndex = 0;
			this.dataGridViewIED.CellContextMenuStripNeeded += new System.Windows.Forms.DataGridViewCellContextMenuStripNeededEventHandler(this.handleCellContextMenuNeeded);
			this.dataGridViewIED.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.handleColumnHeaderClick);
			this.dataGridViewIED.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.handleDataError);
			this.dataGridViewIED.RowHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.handleRowHeaderClick);
			//
			// offset0note
			//
			offset0note.AutoSize = true;
			offset0note.Dock = System.Windows.Forms.DockStyle.Bottom;
			offset0note.Location = new System.Drawing.Point(9, 359);
			offset0note.Name = "offset0note";
			offset0note.Size = new System.Drawing.Size(440, 13);
			offset0note.TabIndex = 7;
			offset0note.Text = "Note: All values in this table start with '0' for the first plane, time point, channel and image set";
			//
			// filenamepanel
			//
			filenamepanel.AutoSize = true;
			filenamepanel.ColumnCount = 2;
			filenamepanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			filenamepanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			filenamepanel.Controls.Add(this.m_sisFileName, 0, 1);
			filenamepanel.Controls.Add(this.m_browseButton, 1, 1);
			filenamepanel.Controls.Add(filenameLabel, 0, 0);
			filenamepanel.Dock = System.Windows.Forms.DockStyle.Top;
			filenamepanel.Location = new System.Drawing.Point(9, 9);
			filenamepanel.Name = "filenamepanel";
			filenamepanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
			filenamepanel.RowCount = 2;
			filenamepanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			filenamepanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			filenamepanel.Size = new System.Drawing.Size(634, 55);
			filenamepanel.TabIndex = 6;
			//
			// m_sisFileName
			//
			this.m_sisFileName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_sisFileName.Location = new System.Drawing.Point(3, 22);
			this.m_sisFileName.Margin = new System.Windows.Forms.Padding(3, 3, 32, 3);
			this.m_sisFileName.Name = "m_sisFileName";
			this.m_sisFileName.Size = new System.Drawing.Size(518, 20);
			this.m_sisFileName.TabIndex = 0;
			this.m_sisFileName.TextChanged += new System.EventHandler(this.handleFilenameChanged);
			//
			// m_browseButton
			//
			this.m_browseButton.Location = new System.Drawing.Point(556, 21);
			this.m_browseButton.Name = "m_browseButton";
			this.m_browseButton.Size = new System.Drawing.Size(75, 23);
			this.m_browseButton.TabIndex = 1;
			this.m_browseButton.Text = "Browse...";
			this.m_browseButton.UseVisualStyleBackColor = true;
			//
			// filenameLabel
			//
			filenameLabel.AutoSize = true;
			filenamepanel.SetColumnSpan(filenameLabel, 2);
			filenameLabel.Location = new System.Drawing.Point(3, 0);
			filenameLabel.Name = "filenameLabel";
			filenameLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			filenameLabel.Size = new System.Drawing.Size(432, 18);
			filenameLabel.TabIndex = 2;
			filenameLabel.Text = "The file(s) must be converted to the calnera SIS format and will be saved to the specified file.";
			//
			// m_errorProvider
			//
			this.m_errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.m_errorProvider.ContainerControl = this;
			//
			// ManualMapper
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(652, 450);
			this.Controls.Add(contentPanel);
			this.Controls.Add(dialogButtons);
			this.Controls.Add(topBorder);
			this.Controls.Add(mainmenu);
			this.MainMenuStrip = mainmenu;
			this.Name = "ManualMapper";
			this.ShowIcon = false;
			this.Text = "Manual import mapper";
			dialogButtons.ResumeLayout(false);
			dialogButtons.PerformLayout();
			mainmenu.ResumeLayout(false);
			mainmenu.PerformLayout();
			contentPanel.ResumeLayout(false);
			contentPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewIED)).EndInit();
			filenamepanel.ResumeLayout(false);
			filenamepanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Wraps the transform array in a reference type so one object-typed hidden column can
		/// carry it. It keeps the array it was given.
		/// </summary>
		class TransformRef
		{
			public double[] values;

			public TransformRef(double[] v)
			{
				this.values = v;
			}
		}

		/// <summary>
		/// Orders grid rows by their display Index. The comparer has no state, so one shared
		/// Instance is enough.
		/// </summary>
		class RowByIndexSorter : IComparer<DataGridViewRow>
		{
			public static readonly RowByIndexSorter Instance = new RowByIndexSorter();

			public virtual int Compare(DataGridViewRow a, DataGridViewRow b)
			{
				return a.Index.CompareTo(b.Index);
			}
		}
	}
}
