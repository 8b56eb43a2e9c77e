namespace calnera.analysis.ui.dialogs
{
	partial class BatchAnalysisDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.m_nextButton = new System.Windows.Forms.Button();
			this.m_backButton = new System.Windows.Forms.Button();
			this.m_pipeline = new System.Windows.Forms.TextBox();
			this.m_batchItemList = new BrowserControls.SortableListView();
			this.m_removeBatchItem = new System.Windows.Forms.Button();
			this.m_content1 = new System.Windows.Forms.TableLayoutPanel();
			this.batchItemButtonsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.m_selectScopes = new System.Windows.Forms.Button();
			this.m_selectRegions = new System.Windows.Forms.Button();
			this.batchItemCheckboxPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.m_defaultScopeOnly = new System.Windows.Forms.CheckBox();
			this.m_replaceSelection = new System.Windows.Forms.CheckBox();
			this.m_parameterScrollPanel = new System.Windows.Forms.Panel();
			this.m_placeholderDescription = new System.Windows.Forms.Label();
			this.m_content2 = new System.Windows.Forms.TableLayoutPanel();
			this.m_analysisFolderTextbox = new System.Windows.Forms.TextBox();
			this.m_combineResults = new System.Windows.Forms.CheckBox();
			this.m_summaryFile = new System.Windows.Forms.TextBox();
			this.m_infoPanel = new BrowserControls.InfoPanel();
			BrowserControls.DialogButtonPanel dialogButtons = new BrowserControls.DialogButtonPanel();
			System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
			System.Windows.Forms.Label headerPipeline = new System.Windows.Forms.Label();
			System.Windows.Forms.TableLayoutPanel pipelinePanel = new System.Windows.Forms.TableLayoutPanel();
			System.Windows.Forms.Button pipelineSelect = new System.Windows.Forms.Button();
			System.Windows.Forms.Button pipelineBrowse = new System.Windows.Forms.Button();
			System.Windows.Forms.Label headerBatchItems = new System.Windows.Forms.Label();
			System.Windows.Forms.ColumnHeader folderColumn = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader documentColumn = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader imageSetColumn = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.ColumnHeader regionColumn = new System.Windows.Forms.ColumnHeader();
			System.Windows.Forms.Button addFromFile = new System.Windows.Forms.Button();
			System.Windows.Forms.Button addFromFolder = new System.Windows.Forms.Button();
			System.Windows.Forms.Label headerAnalysisDir = new System.Windows.Forms.Label();
			System.Windows.Forms.Button browseAnalysisDir = new System.Windows.Forms.Button();
			System.Windows.Forms.Label pipelineParameterLabel = new System.Windows.Forms.Label();
			dialogButtons.SuspendLayout();
			pipelinePanel.SuspendLayout();
			this.m_content1.SuspendLayout();
			this.batchItemButtonsPanel.SuspendLayout();
			this.batchItemCheckboxPanel.SuspendLayout();
			this.m_content2.SuspendLayout();
			this.SuspendLayout();
			// 
			// dialogButtons
			// 
			dialogButtons.BorderStyle = BrowserControls.DialogButtonPanel.DialogButtonPanelBorderStyle.Top;
			dialogButtons.Controls.Add(cancelButton);
			dialogButtons.Controls.Add(this.m_nextButton);
			dialogButtons.Controls.Add(this.m_backButton);
			dialogButtons.Location = new System.Drawing.Point(0, 382);
			dialogButtons.Name = "dialogButtons";
			dialogButtons.Padding = new System.Windows.Forms.Padding(15, 8, 15, 8);
			dialogButtons.Size = new System.Drawing.Size(784, 39);
			dialogButtons.TabIndex = 2;
			// 
			// cancelButton
			// 
			cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(694, 8);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 1;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// m_nextButton
			// 
			this.m_nextButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_nextButton.Enabled = false;
			this.m_nextButton.Location = new System.Drawing.Point(522, 8);
			this.m_nextButton.Margin = new System.Windows.Forms.Padding(3, 3, 11, 3);
			this.m_nextButton.Name = "m_nextButton";
			this.m_nextButton.Size = new System.Drawing.Size(75, 23);
			this.m_nextButton.TabIndex = 2;
			this.m_nextButton.Text = "Next";
			this.m_nextButton.UseVisualStyleBackColor = true;
			this.m_nextButton.Click += new System.EventHandler(this.OnNextClick);
			// 
			// m_backButton
			// 
			this.m_backButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_backButton.Enabled = false;
			this.m_backButton.Location = new System.Drawing.Point(436, 8);
			this.m_backButton.Margin = new System.Windows.Forms.Padding(3, 3, 11, 3);
			this.m_backButton.Name = "m_backButton";
			this.m_backButton.Size = new System.Drawing.Size(75, 23);
			this.m_backButton.TabIndex = 3;
			this.m_backButton.Text = "Back";
			this.m_backButton.UseVisualStyleBackColor = true;
			this.m_backButton.Click += new System.EventHandler(this.OnBackClick);
			// 
			// headerPipeline
			// 
			headerPipeline.AutoSize = true;
			this.m_content1.SetColumnSpan(headerPipeline, 2);
			headerPipeline.Location = new System.Drawing.Point(18, 15);
			headerPipeline.Name = "headerPipeline";
			headerPipeline.Size = new System.Drawing.Size(84, 13);
			headerPipeline.TabIndex = 1;
			headerPipeline.Text = "Analysis pipeline";
			// 
			// pipelinePanel
			// 
			pipelinePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			pipelinePanel.AutoSize = true;
			pipelinePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			pipelinePanel.ColumnCount = 2;
			pipelinePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			pipelinePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			pipelinePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			pipelinePanel.Controls.Add(this.m_pipeline, 0, 0);
			pipelinePanel.Controls.Add(pipelineSelect, 1, 0);
			pipelinePanel.Location = new System.Drawing.Point(15, 28);
			pipelinePanel.Margin = new System.Windows.Forms.Padding(0);
			pipelinePanel.Name = "pipelinePanel";
			pipelinePanel.RowCount = 1;
			pipelinePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			pipelinePanel.Size = new System.Drawing.Size(647, 29);
			pipelinePanel.TabIndex = 2;
			// 
			// m_pipeline
			// 
			this.m_pipeline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_pipeline.Location = new System.Drawing.Point(3, 4);
			this.m_pipeline.Name = "m_pipeline";
			this.m_pipeline.ReadOnly = true;
			this.m_pipeline.Size = new System.Drawing.Size(560, 20);
			this.m_pipeline.TabIndex = 1;
			// 
			// pipelineSelect
			// 
			pipelineSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			pipelineSelect.Location = new System.Drawing.Point(569, 3);
			pipelineSelect.Name = "pipelineSelect";
			pipelineSelect.Size = new System.Drawing.Size(75, 23);
			pipelineSelect.TabIndex = 2;
			pipelineSelect.Text = "Select...";
			pipelineSelect.UseVisualStyleBackColor = true;
			pipelineSelect.Click += new System.EventHandler(this.OnSelectPipelineClick);
			// 
			// pipelineBrowse
			// 
			pipelineBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			pipelineBrowse.Location = new System.Drawing.Point(665, 31);
			pipelineBrowse.Name = "pipelineBrowse";
			pipelineBrowse.Size = new System.Drawing.Size(101, 23);
			pipelineBrowse.TabIndex = 3;
			pipelineBrowse.Text = "Browse...";
			pipelineBrowse.UseVisualStyleBackColor = true;
			pipelineBrowse.Click += new System.EventHandler(this.OnBrowsePipelineClick);
			// 
			// headerBatchItems
			// 
			headerBatchItems.AutoSize = true;
			headerBatchItems.Location = new System.Drawing.Point(18, 62);
			headerBatchItems.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
			headerBatchItems.Name = "headerBatchItems";
			headerBatchItems.Size = new System.Drawing.Size(260, 13);
			headerBatchItems.TabIndex = 4;
			headerBatchItems.Text = "Batch items: input documents, image sets and regions";
			// 
			// folderColumn
			// 
			folderColumn.Text = "Folder";
			folderColumn.Width = 120;
			// 
			// documentColumn
			// 
			documentColumn.Text = "Document";
			documentColumn.Width = 120;
			// 
			// imageSetColumn
			// 
			imageSetColumn.Text = "Image Set";
			imageSetColumn.Width = 120;
			// 
			// regionColumn
			// 
			regionColumn.Text = "Region";
			regionColumn.Width = 120;
			// 
			// addFromFile
			// 
			addFromFile.Location = new System.Drawing.Point(3, 3);
			addFromFile.Name = "addFromFile";
			addFromFile.Size = new System.Drawing.Size(101, 23);
			addFromFile.TabIndex = 0;
			addFromFile.Text = "Add Files...";
			addFromFile.UseVisualStyleBackColor = true;
			addFromFile.Click += new System.EventHandler(this.OnAddFileClick);
			// 
			// addFromFolder
			// 
			addFromFolder.Location = new System.Drawing.Point(3, 29);
			addFromFolder.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			addFromFolder.Name = "addFromFolder";
			addFromFolder.Size = new System.Drawing.Size(101, 23);
			addFromFolder.TabIndex = 1;
			addFromFolder.Text = "Add Folder...";
			addFromFolder.UseVisualStyleBackColor = true;
			addFromFolder.Click += new System.EventHandler(this.OnAddFolderClick);
			// 
			// headerAnalysisDir
			// 
			headerAnalysisDir.AutoSize = true;
			this.m_content2.SetColumnSpan(headerAnalysisDir, 2);
			headerAnalysisDir.Location = new System.Drawing.Point(18, 15);
			headerAnalysisDir.Name = "headerAnalysisDir";
			headerAnalysisDir.Size = new System.Drawing.Size(110, 13);
			headerAnalysisDir.TabIndex = 1;
			headerAnalysisDir.Text = "Analysis output folder:";
			// 
			// browseAnalysisDir
			// 
			browseAnalysisDir.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			browseAnalysisDir.Location = new System.Drawing.Point(671, 31);
			browseAnalysisDir.Name = "browseAnalysisDir";
			browseAnalysisDir.Size = new System.Drawing.Size(95, 23);
			browseAnalysisDir.TabIndex = 3;
			browseAnalysisDir.Text = "Browse...";
			browseAnalysisDir.UseVisualStyleBackColor = true;
			browseAnalysisDir.Click += new System.EventHandler(this.OnBrowseAnalysisDirClick);
			// 
			// pipelineParameterLabel
			// 
			pipelineParameterLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			pipelineParameterLabel.AutoSize = true;
			pipelineParameterLabel.Location = new System.Drawing.Point(18, 103);
			pipelineParameterLabel.Name = "pipelineParameterLabel";
			pipelineParameterLabel.Size = new System.Drawing.Size(145, 13);
			pipelineParameterLabel.TabIndex = 6;
			pipelineParameterLabel.Text = "Analysis operation parameter:";
			// 
			// m_batchItemList
			// 
			this.m_batchItemList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_batchItemList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			folderColumn,
			documentColumn,
			imageSetColumn,
			regionColumn});
			this.m_batchItemList.FullRowSelect = true;
			this.m_batchItemList.HideSelection = false;
			this.m_batchItemList.Location = new System.Drawing.Point(18, 78);
			this.m_batchItemList.Name = "m_batchItemList";
			this.m_batchItemList.ShowItemToolTips = true;
			this.m_batchItemList.Size = new System.Drawing.Size(641, 204);
			this.m_batchItemList.TabIndex = 5;
			this.m_batchItemList.UseCompatibleStateImageBehavior = false;
			this.m_batchItemList.UseDefaultSorting = true;
			this.m_batchItemList.View = System.Windows.Forms.View.Details;
			this.m_batchItemList.SelectedIndexChanged += new System.EventHandler(this.OnAnalysisItemSelectionChanged);
			this.m_batchItemList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_batchItemList_KeyDown);
			this.m_batchItemList.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.m_batchItemList_PreviewKeyDown);
			// 
			// m_removeBatchItem
			// 
			this.m_removeBatchItem.Enabled = false;
			this.m_removeBatchItem.Location = new System.Drawing.Point(3, 55);
			this.m_removeBatchItem.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.m_removeBatchItem.Name = "m_removeBatchItem";
			this.m_removeBatchItem.Size = new System.Drawing.Size(101, 23);
			this.m_removeBatchItem.TabIndex = 2;
			this.m_removeBatchItem.Text = "Remove";
			this.m_removeBatchItem.UseVisualStyleBackColor = true;
			this.m_removeBatchItem.Click += new System.EventHandler(this.OnRemoveBatchAnalysisItemClick);
			// 
			// m_content1
			// 
			this.m_content1.ColumnCount = 2;
			this.m_content1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_content1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_content1.Controls.Add(headerPipeline, 0, 0);
			this.m_content1.Controls.Add(pipelinePanel, 0, 1);
			this.m_content1.Controls.Add(pipelineBrowse, 1, 1);
			this.m_content1.Controls.Add(headerBatchItems, 0, 2);
			this.m_content1.Controls.Add(this.m_batchItemList, 0, 3);
			this.m_content1.Controls.Add(this.batchItemButtonsPanel, 1, 3);
			this.m_content1.Controls.Add(this.batchItemCheckboxPanel, 0, 4);
			this.m_content1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_content1.Location = new System.Drawing.Point(0, 67);
			this.m_content1.Name = "m_content1";
			this.m_content1.Padding = new System.Windows.Forms.Padding(15, 15, 15, 7);
			this.m_content1.RowCount = 5;
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.m_content1.Size = new System.Drawing.Size(784, 315);
			this.m_content1.TabIndex = 3;
			// 
			// batchItemButtonsPanel
			// 
			this.batchItemButtonsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.batchItemButtonsPanel.AutoSize = true;
			this.batchItemButtonsPanel.Controls.Add(addFromFile);
			this.batchItemButtonsPanel.Controls.Add(addFromFolder);
			this.batchItemButtonsPanel.Controls.Add(this.m_removeBatchItem);
			this.batchItemButtonsPanel.Controls.Add(this.m_selectScopes);
			this.batchItemButtonsPanel.Controls.Add(this.m_selectRegions);
			this.batchItemButtonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.batchItemButtonsPanel.Location = new System.Drawing.Point(662, 75);
			this.batchItemButtonsPanel.Margin = new System.Windows.Forms.Padding(0);
			this.batchItemButtonsPanel.Name = "batchItemButtonsPanel";
			this.batchItemButtonsPanel.Size = new System.Drawing.Size(107, 210);
			this.batchItemButtonsPanel.TabIndex = 6;
			this.batchItemButtonsPanel.WrapContents = false;
			// 
			// m_selectScopes
			// 
			this.m_selectScopes.Enabled = false;
			this.m_selectScopes.Location = new System.Drawing.Point(3, 96);
			this.m_selectScopes.Margin = new System.Windows.Forms.Padding(3, 15, 3, 3);
			this.m_selectScopes.Name = "m_selectScopes";
			this.m_selectScopes.Size = new System.Drawing.Size(101, 23);
			this.m_selectScopes.TabIndex = 3;
			this.m_selectScopes.Text = "Add Image Sets...";
			this.m_selectScopes.UseVisualStyleBackColor = true;
			this.m_selectScopes.Click += new System.EventHandler(this.m_selectScopes_Click);
			// 
			// m_selectRegions
			// 
			this.m_selectRegions.Enabled = false;
			this.m_selectRegions.Location = new System.Drawing.Point(3, 122);
			this.m_selectRegions.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
			this.m_selectRegions.Name = "m_selectRegions";
			this.m_selectRegions.Size = new System.Drawing.Size(101, 23);
			this.m_selectRegions.TabIndex = 4;
			this.m_selectRegions.Text = "Add Regions...";
			this.m_selectRegions.UseVisualStyleBackColor = true;
			this.m_selectRegions.Click += new System.EventHandler(this.m_selectRegions_Click);
			// 
			// batchItemCheckboxPanel
			// 
			this.batchItemCheckboxPanel.AutoSize = true;
			this.m_content1.SetColumnSpan(this.batchItemCheckboxPanel, 2);
			this.batchItemCheckboxPanel.Controls.Add(this.m_defaultScopeOnly);
			this.batchItemCheckboxPanel.Controls.Add(this.m_replaceSelection);
			this.batchItemCheckboxPanel.Location = new System.Drawing.Point(18, 285);
			this.batchItemCheckboxPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.batchItemCheckboxPanel.Name = "batchItemCheckboxPanel";
			this.batchItemCheckboxPanel.Size = new System.Drawing.Size(603, 23);
			this.batchItemCheckboxPanel.TabIndex = 7;
			// 
			// m_defaultScopeOnly
			// 
			this.m_defaultScopeOnly.AutoSize = true;
			this.m_defaultScopeOnly.Checked = false;
			this.m_defaultScopeOnly.CheckState = System.Windows.Forms.CheckState.Unchecked;
			this.m_defaultScopeOnly.Location = new System.Drawing.Point(3, 3);
			this.m_defaultScopeOnly.Name = "m_defaultScopeOnly";
			this.m_defaultScopeOnly.Size = new System.Drawing.Size(259, 17);
			this.m_defaultScopeOnly.TabIndex = 0;
			this.m_defaultScopeOnly.Text = "Only add default image set when adding new files";
			this.m_defaultScopeOnly.UseVisualStyleBackColor = true;
			// 
			// m_replaceSelection
			// 
			this.m_replaceSelection.AutoSize = true;
			this.m_replaceSelection.Location = new System.Drawing.Point(268, 3);
			this.m_replaceSelection.Name = "m_replaceSelection";
			this.m_replaceSelection.Size = new System.Drawing.Size(332, 17);
			this.m_replaceSelection.TabIndex = 1;
			this.m_replaceSelection.Text = "Replace selected batch items when adding image sets or regions";
			this.m_replaceSelection.UseVisualStyleBackColor = true;
			// 
			// m_parameterScrollPanel
			// 
			this.m_parameterScrollPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.m_parameterScrollPanel.AutoScroll = true;
			this.m_parameterScrollPanel.BackColor = System.Drawing.SystemColors.Window;
			this.m_parameterScrollPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_content2.SetColumnSpan(this.m_parameterScrollPanel, 2);
			this.m_parameterScrollPanel.Location = new System.Drawing.Point(18, 119);
			this.m_parameterScrollPanel.Name = "m_parameterScrollPanel";
			this.m_parameterScrollPanel.Padding = new System.Windows.Forms.Padding(3);
			this.m_parameterScrollPanel.Size = new System.Drawing.Size(748, 173);
			this.m_parameterScrollPanel.TabIndex = 7;
			// 
			// m_placeholderDescription
			// 
			this.m_placeholderDescription.AutoSize = true;
			this.m_content2.SetColumnSpan(this.m_placeholderDescription, 2);
			this.m_placeholderDescription.Location = new System.Drawing.Point(18, 295);
			this.m_placeholderDescription.Name = "m_placeholderDescription";
			this.m_placeholderDescription.Size = new System.Drawing.Size(0, 13);
			this.m_placeholderDescription.TabIndex = 15;
			// 
			// m_content2
			// 
			this.m_content2.ColumnCount = 2;
			this.m_content2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_content2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.m_content2.Controls.Add(headerAnalysisDir, 0, 0);
			this.m_content2.Controls.Add(this.m_analysisFolderTextbox, 0, 1);
			this.m_content2.Controls.Add(browseAnalysisDir, 1, 1);
			this.m_content2.Controls.Add(pipelineParameterLabel, 0, 4);
			this.m_content2.Controls.Add(this.m_parameterScrollPanel, 0, 5);
			this.m_content2.Controls.Add(this.m_placeholderDescription, 0, 6);
			this.m_content2.Controls.Add(this.m_combineResults, 0, 2);
			this.m_content2.Controls.Add(this.m_summaryFile, 0, 3);
			this.m_content2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_content2.Location = new System.Drawing.Point(0, 67);
			this.m_content2.Name = "m_content2";
			this.m_content2.Padding = new System.Windows.Forms.Padding(15, 15, 15, 7);
			this.m_content2.RowCount = 7;
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.m_content2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.m_content2.Size = new System.Drawing.Size(784, 315);
			this.m_content2.TabIndex = 4;
			this.m_content2.Visible = false;
			// 
			// m_analysisFolderTextbox
			// 
			this.m_analysisFolderTextbox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_analysisFolderTextbox.Location = new System.Drawing.Point(18, 32);
			this.m_analysisFolderTextbox.Name = "m_analysisFolderTextbox";
			this.m_analysisFolderTextbox.Size = new System.Drawing.Size(647, 20);
			this.m_analysisFolderTextbox.TabIndex = 2;
			this.m_analysisFolderTextbox.Validated += new System.EventHandler(this.m_analysisFolderTextbox_Validated);
			// 
			// m_combineResults
			// 
			this.m_combineResults.AutoSize = true;
			this.m_combineResults.Location = new System.Drawing.Point(18, 60);
			this.m_combineResults.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.m_combineResults.Name = "m_combineResults";
			this.m_combineResults.Size = new System.Drawing.Size(156, 17);
			this.m_combineResults.TabIndex = 4;
			this.m_combineResults.Text = "Combine exported CSV files";
			this.m_combineResults.UseVisualStyleBackColor = true;
			this.m_combineResults.CheckedChanged += new System.EventHandler(this.OnCombineResults_CheckedChanged);
			// 
			// m_summaryFile
			// 
			this.m_summaryFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.m_summaryFile.Enabled = false;
			this.m_summaryFile.Location = new System.Drawing.Point(18, 80);
			this.m_summaryFile.Name = "m_summaryFile";
			this.m_summaryFile.Size = new System.Drawing.Size(647, 20);
			this.m_summaryFile.TabIndex = 5;
			this.m_summaryFile.TextChanged += new System.EventHandler(this.OnSummaryFile_TextChanged);
			this.m_summaryFile.Validated += new System.EventHandler(this.m_analysisFolderTextbox_Validated);
			// 
			// m_infoPanel
			// 
			this.m_infoPanel.BackColor = System.Drawing.SystemColors.Window;
			this.m_infoPanel.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
			this.m_infoPanel.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.m_infoPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_infoPanel.HeaderText = "Batch Analysis";
			this.m_infoPanel.Location = new System.Drawing.Point(0, 0);
			this.m_infoPanel.MessageStyle = BrowserControls.InfoPanelMessageStyle.Normal;
			this.m_infoPanel.MessageText = "";
			this.m_infoPanel.Name = "m_infoPanel";
			this.m_infoPanel.Size = new System.Drawing.Size(784, 67);
			this.m_infoPanel.TabIndex = 5;
			// 
			// BatchAnalysisDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 421);
			this.Controls.Add(this.m_content1);
			this.Controls.Add(this.m_content2);
			this.Controls.Add(this.m_infoPanel);
			this.Controls.Add(dialogButtons);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(580, 430);
			this.Name = "BatchAnalysisDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Batch Analysis";
			dialogButtons.ResumeLayout(false);
			pipelinePanel.ResumeLayout(false);
			pipelinePanel.PerformLayout();
			this.m_content1.ResumeLayout(false);
			this.m_content1.PerformLayout();
			this.batchItemButtonsPanel.ResumeLayout(false);
			this.batchItemCheckboxPanel.ResumeLayout(false);
			this.batchItemCheckboxPanel.PerformLayout();
			this.m_content2.ResumeLayout(false);
			this.m_content2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button m_nextButton;
		private System.Windows.Forms.Button m_backButton;
		private System.Windows.Forms.TableLayoutPanel m_content1;
		private System.Windows.Forms.TextBox m_pipeline;
		private BrowserControls.SortableListView m_batchItemList;
		private System.Windows.Forms.Button m_removeBatchItem;
		private System.Windows.Forms.TableLayoutPanel m_content2;
		private System.Windows.Forms.Label m_placeholderDescription;
		private System.Windows.Forms.Panel m_parameterScrollPanel;
		private System.Windows.Forms.TextBox m_analysisFolderTextbox;
		private BrowserControls.InfoPanel m_infoPanel;
		private System.Windows.Forms.FlowLayoutPanel batchItemButtonsPanel;
		private System.Windows.Forms.Button m_selectScopes;
		private System.Windows.Forms.Button m_selectRegions;
		private System.Windows.Forms.FlowLayoutPanel batchItemCheckboxPanel;
		private System.Windows.Forms.CheckBox m_defaultScopeOnly;
		private System.Windows.Forms.CheckBox m_replaceSelection;
		private System.Windows.Forms.CheckBox m_combineResults;
		private System.Windows.Forms.TextBox m_summaryFile;
	}
}
