/*
 * Runs a two-page dialog that gathers a pipeline, a list of batch items, an output folder and
 * per-parameter templates into one BatchAnalysisSettings object. The first page picks the
 * pipeline, from an open document or from a file, and fills the item list from files, folders,
 * image sets or regions. The second page sets the output folder, the combined CSV option and the
 * parameter templates. LoadAnalysisPipeline rebuilds the parameter columns and editors whenever
 * the pipeline changes. Handlers write into the shared m_settings and call ValidateDialog, which
 * sets the info message and the Next/Run button; GetSettings copies the list rows and parameters
 * in at the end.
 */
using calnera.analysis.core;
// using calnera.analysis.ui.actions; (no such namespace; nothing of it is used here)
using calnera.analysisoperations.aggregatefeatures;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.analysisui.Resources;
using calnera.browser;
using static calnera.Browser;
using calnera.browser.jobs;
using calnera.browser.labelprovider;
using ScopeDescriptor = calnera.browser.labelprovider.ScopeDescriptor;
using MessageBox = System.Windows.Forms.MessageBox;
using calnera.ImageAbstraction;
using BrowserControls;
using ContainerApps.AiModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TeltaTec.Resources;
using Microsoft.Extensions.Logging;


namespace calnera.analysis.ui.dialogs
{
	internal partial class BatchAnalysisDialog : Form
	{
		#region Constants

		/// <summary>
		/// Header titles for the two pages; OnNextClick and OnBackClick swap them.
		/// </summary>
		const string Header1 = "Analysis Pipeline and Inputs";
		const string Header2 = "Analysis Output Folder and Parameter";

		/// <summary>
		/// Default info texts; ValidateDialog shows one of them, picked by the visible page, only
		/// when no error or warning applies.
		/// </summary>
		const string InfoMessage1 = "Select a pipeline for the batch analysis and specify the input documents, image sets and regions.";
		const string InfoMessage2 = "Specify the output folder for analysis results and customize pipeline parameter if applicable. This overrides the file location settings in the pipeline.";

		/// <summary>
		/// Shown by ValidateDialog when AreAllOutputFilesUnique finds two resolved parameter values
		/// that are equal.
		/// </summary>
		const string SameOutputNameWarning = "One or more operations will create output files with the same name. The files will be overwritten. Please adjust the output file names, renaming the image sets or regions.";

		/// <summary>
		/// Tokens handed to every parameter editor; each wraps a placeholder name in "$(" and ")",
		/// the same form used by PlaceholderText and DefaultParameterValue.
		/// </summary>
		static string[] Keywords = new string[]
		{
			"$(" + KnownParameterPlaceholder.Region + ")",
			"$(" + KnownParameterPlaceholder.Scope + ")",
			"$(" + KnownParameterPlaceholder.Document + ")",
			"$(" + KnownParameterPlaceholder.Folder + ")",
			"$(" + KnownParameterPlaceholder.AnalysisFolder + ")"
		};

		/// <summary>
		/// Text for the label under the parameter panel, set once in the constructor.
		/// </summary>
		private static string PlaceholderText
		{
			get
			{
				return $"Placeholder: $({KnownParameterPlaceholder.Scope}) : name of the input image set," +
						$" $({KnownParameterPlaceholder.Document}) : file name of the input SIS document," +
						$" $({KnownParameterPlaceholder.Folder}) : folder containing the input SIS document," +
						$" $({KnownParameterPlaceholder.Region}) : name of the input region," +
						$" $({KnownParameterPlaceholder.AnalysisFolder}) : analysis output folder (as specified above)";
			}
		}

		/// <summary>
		/// The caller passes a file name here. For "cells.csv" the result is the analysis-folder
		/// placeholder, a backslash, then the document, image set and region placeholders joined by
		/// underscores, then "_cells.csv".
		/// </summary>
		private static string DefaultParameterValue(string extension)
		{
			return $"$({KnownParameterPlaceholder.AnalysisFolder})" + $"\\$({KnownParameterPlaceholder.Document})_$({KnownParameterPlaceholder.Scope})_$({KnownParameterPlaceholder.Region})_{extension}";
		}
		#endregion

		#region Fields

		/// <summary>
		/// Key under which LocationService keeps the last output folder: read in the constructor,
		/// written in GetSettings.
		/// </summary>
		const string BatchAnalysisFolder = "BatchAnalysisFolder";
		/// <summary>
		/// False only while OnShown awaits model startup; OnFormClosing cancels any close in that
		/// window.
		/// </summary>
		bool m_canClose = true;
		/// <summary>
		/// Set by LoadAnalysisPipeline; makes ValidateDialog show the aggregation warning when
		/// there is no error.
		/// </summary>
		bool m_hasAggregationOperation = false;

		BatchAnalysisSettings m_settings = new BatchAnalysisSettings();
		/// <summary>
		/// One entry per batch parameter of the loaded pipeline, replaced on each load; its order
		/// fixes the list columns from index 4 on and the order of the editor rows.
		/// </summary>
		List<BatchAnalysisParameter> m_batchParameter = new List<BatchAnalysisParameter>();
		#endregion

		#region Public Interface
		/// <summary>
		/// The start folder goes through the AnalysisFolder property so the text box is filled as
		/// well.
		/// </summary>
		public BatchAnalysisDialog()
		{
			InitializeComponent();
			m_placeholderDescription.Text = PlaceholderText;

			m_infoPanel.HeaderText = Header1;
			m_infoPanel.MessageText = InfoMessage1;

			AnalysisFolder = LocationService.GetLastKnownPath(BatchAnalysisFolder) ?? AnalysisCore.Site.GetNewDocumentDirectory(null);
		}

		/// <summary>
		/// Rows are copied in their current list order; Parameter is cleared and refilled so it
		/// holds the templates as edited. The same m_settings instance is returned on every call.
		/// </summary>
		public BatchAnalysisSettings GetSettings()
		{
			ListView.ListViewItemCollection items = m_batchItemList.Items;
			// The cast holds because every row this dialog adds is a BatchAnalysisListViewItem.
			var itemSource = items.Cast<BatchAnalysisListViewItem>().Select((listViewItem) => { return listViewItem.BatchItem; });
			m_settings.Items = itemSource.ToArray();
			m_settings.Parameter.Clear();
			m_settings.Parameter.AddRange(m_batchParameter);
			m_settings.CombineCSVFiles = m_combineResults.Checked;

			LocationService.SetKnownPath(BatchAnalysisFolder, m_settings.AnalysisFolder);
			return m_settings;
		}

		/// <summary>
		/// PipelineFilename is cleared so LoadAnalysisPipeline takes the XML branch. A pipeline
		/// named "Count" sets the summary name to "Count.csv". A null document or pipeline changes
		/// nothing.
		/// </summary>
		public void SelectPipeline(Document document, PipelineDescriptor pipeline)
		{
			if (document != null && pipeline != null)
			{
				pipeline.CheckLoaded(document);
				m_pipeline.Text = document.getFileName() + "/" + pipeline.Name;
				m_summaryFile.Text = pipeline.Name + ".csv";
				m_settings.PipelineFilename = null;
				m_settings.PipelineXml = pipeline.SerializedPipeline;
				m_settings.PipelineId = pipeline.PipelineId;
				LoadAnalysisPipeline();
				ValidateDialog();
			}
		}

		/// <summary>
		/// Wraps one image set in a result with an empty NeedToClose list, so AddBatchItems shows
		/// no message.
		/// </summary>
		public void AddScope(Document document, string scopeId)
		{
			if (document != null && scopeId != null)
			{
				var image = document.ImageContainer.GetImage(scopeId);
				var batchItem = new BatchAnalysisItem(document.getFilePath(), scopeId, ScopeLabelProvider.GetLabel(image));
				var result = new GatherBatchAnalysisItemResult();
				result.Items.Add(batchItem);
				AddBatchItems(result);
			}
		}
		#endregion

		#region Dialog
		/// <summary>
		/// The form is disabled and cannot close while the optional model support starts; both are
		/// restored afterwards and the page is validated.
		/// </summary>
		protected override async void OnShown(EventArgs e)
		{
			base.OnShown(e);

			m_canClose = false;
			Enabled = false;

			if (AiModelSupportProvider.AiModelSupport != null)
			{
				await AiModelSupportProvider.AiModelSupport.StartAsync();
			}

			m_canClose = true;
			Enabled = true;

			ValidateDialog();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!m_canClose)
				e.Cancel = true;
			else
				base.OnFormClosing(e);
		}
		/// <summary>
		/// Help id 1000 is used while the first page is visible and 1001 otherwise; Handled stops
		/// the base handling.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs hevent)
		{

			hevent.Handled = true;

			int contextHelpId = 0;

			if (m_content1.Visible)
			{
				contextHelpId = 1000;
			}
			else
			{
				contextHelpId = 1001;
			}

			ContextHelpProvider.ShowHelp(contextHelpId);

		}
		#endregion

		#region Batch Analysis Items

		/// <summary>
		/// job.Result is read right after scheduling; only Success adds rows, and any other result
		/// adds nothing without a message here.
		/// </summary>
		private void AddFiles(string[] sisFiles)
		{
			var job = new GatherBatchAnalysisItemJob();
			job.Files = sisFiles;
			job.DefaultScopeOnly = m_defaultScopeOnly.Checked;
			JobManager.schedule(job, JobSchedulingFlags.WaitHandle);
			if (job.Result == JobResult.Success)
			{
				AddBatchItems(job.AnalyseResult);
			}
		}

		/// <summary>
		/// Appends one row per gathered item, then lists the files that must be closed first, then
		/// fills the parameter columns of the new rows.
		/// </summary>
		void AddBatchItems(GatherBatchAnalysisItemResult result)
		{
			m_batchItemList.BeginUpdate();
			foreach (var item in result.Items)
			{
				m_batchItemList.Items.Add(new BatchAnalysisListViewItem(item));
			}
			m_batchItemList.EndUpdate();

			// Two such files give the header line, a blank line and two " - " lines.
			if (result.NeedToClose.Count > 0)
			{
				var message = "Please close the analysis panel for each of following files before adding them to the batch analysis: " + Environment.NewLine + Environment.NewLine;
				foreach (var file in result.NeedToClose)
				{
					message += " - " + file + Environment.NewLine;
				}
				MessageBox.Show(message, Product.GetApplicationName());
			}

			UpdateBatchParameterPreview();
			ValidateDialog();
		}
		#endregion

		/// <summary>
		/// The settings and previews are updated only when the value changes; the text box is
		/// written only when it differs, so setting the property from its own Validated handler
		/// does not loop.
		/// </summary>
		private string AnalysisFolder
		{
			get
			{
				return m_settings.AnalysisFolder;
			}
			set
			{
				if (m_settings.AnalysisFolder != value)
				{
					m_settings.AnalysisFolder = value;
					UpdateBatchParameterPreview();
					ValidateDialog();
				}

				if (m_analysisFolderTextbox.Text != value)
				{
					m_analysisFolderTextbox.Text = value;
				}
			}
		}

		/// <summary>
		/// Clears editors and parameters, loads a temporary Pipeline from a file, a zip or XML,
		/// reads validation, parameters and the aggregation flag from it, closes it, then rebuilds
		/// the extra list columns and the editor panel.
		/// </summary>
		void LoadAnalysisPipeline()
		{
			m_parameterScrollPanel.Controls.Clear();
			m_batchParameter.Clear();

			PipelineValidation validation;

			var pipeline = new Pipeline(AnalysisCore.Site.ErrorHandler);
			var serializer = new PipelineXml();
			var errorHandler = new calnera.browser.runtime.MessageBoxErrorHandler();
			// For a valid zip the user picks an extraction folder; PipelineFilename then points to
			// that folder and PipelineId is cleared. If that dialog is cancelled nothing is
			// loaded. A file that fails the zip check is loaded directly.
			if (m_settings.PipelineFilename != null)
			{
				if (PipelineZip.IsValid(m_settings.PipelineFilename, errorHandler))
				{
					try
					{
						string outputFolder;
						if (PipelineActions.ShowExtractZPipelineDialog(m_settings.PipelineFilename, out outputFolder))
						{
							serializer.LoadFile(pipeline, outputFolder, errorHandler);
							m_settings.PipelineFilename = outputFolder;
							m_settings.PipelineId = null;
						}
					}
					catch (Exception ex)
					{
						errorHandler.HandleError(new ErrorDescription("Extract Pipeline failed", ex, ErrorSolution.Abort));
					}
				}
				else
				{
					serializer.LoadFile(pipeline, m_settings.PipelineFilename, errorHandler);
				}
			}
			else if (m_settings.PipelineXml != null)
			{
				serializer.LoadXml(pipeline, m_settings.PipelineXml, errorHandler);
			}

			// These reads run whatever the loads above put into the pipeline, including when no
			// source was loaded.
			validation = PipelineValidation.ValidatePipeline(pipeline);
			m_batchParameter = BatchAnalysisParameter.GetParameter(pipeline);
			m_hasAggregationOperation = ContainsAggregationOperation(pipeline);

			pipeline.Close(new NullProgressMonitor());

			string warningText = string.Empty;
			// When both conditions hold the second text replaces the first, so at most one message
			// box appears.
			if (validation.HasVoxelOperations && !validation.HasSegmenter && !validation.StoresVoxelResult)
			{
				warningText = "The selected analysis pipline contains image processing operations but does not store the results." + Environment.NewLine + Environment.NewLine +
					"You can edit the pipline in the analysis panel and modify the settings of the Result Storages.";
			}
			if (validation.HasSegmenter && !validation.HasStoreOperation)
			{
				warningText = "The selected analysis pipeline generates segments but does not store the results." + Environment.NewLine + Environment.NewLine +
					"You can edit the pipeline in the analysis panel and modify the settings of the store objects operation or add an operation to export your segments.";
			}
			if (!string.IsNullOrEmpty(warningText))
			{
				MessageBox.Show(this, warningText, "Batch Analysis", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			m_batchItemList.BeginUpdate();
			// The first four columns (Folder, Document, Image Set, Region) stay; every extra one
			// is removed and one column per parameter is added, headed "operation, parameter".
			while (m_batchItemList.Columns.Count > 4)
			{
				m_batchItemList.Columns.RemoveAt(4);
			}
			foreach (var p in m_batchParameter)
			{
				m_batchItemList.Columns.Add(p.OperationName + ", " + p.ParameterDisplayName);
			}
			m_batchItemList.EndUpdate();

			// This preview uses the template values as the pipeline delivers them; the defaults
			// set further down appear at the next preview.
			UpdateBatchParameterPreview();

			m_parameterScrollPanel.SuspendLayout();

			// A new header panel starts whenever OperationId differs from the previous
			// parameter's, so parameters of one operation that are not adjacent get separate
			// headers.
			string lastOperationId = null;
			Panel operationHeader = null;
			TableLayoutPanel parameterPanel = null;

			foreach (BatchAnalysisParameter parameter in m_batchParameter)
			{
				// A 3-pixel separator goes before every header except the first.
				if (operationHeader == null || lastOperationId != parameter.OperationId)
				{
					if (operationHeader != null)
					{
						Panel separator = new Panel();
						separator.Height = 3;
						separator.Dock = DockStyle.Top;

						m_parameterScrollPanel.Controls.Add(separator);
						// With top docking, index 0 is docked last and so lands lowest, which
						// keeps the groups in pipeline order from top to bottom.
						m_parameterScrollPanel.Controls.SetChildIndex(separator, 0);
					}

					lastOperationId = parameter.OperationId;

					operationHeader = new Panel();
					// The 1-pixel padding leaves a border in the category colour around the grey
					// parameter table; the white label sits on that colour.
					operationHeader.BackColor = parameter.Category.Color;
					operationHeader.Padding = new Padding(1);
					operationHeader.AutoSize = true;

					parameterPanel = new TableLayoutPanel();
					parameterPanel.BackColor = System.Drawing.SystemColors.Control;
					parameterPanel.Dock = DockStyle.Fill;
					parameterPanel.RowCount = 0;
					parameterPanel.RowStyles.Clear();
					parameterPanel.ColumnCount = 2;
					parameterPanel.ColumnStyles.Clear();
					parameterPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
					parameterPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent));
					parameterPanel.AutoSize = true;

					operationHeader.Controls.Add(parameterPanel);

					Label operationLable = new Label();
					operationLable.ForeColor = System.Drawing.Color.White;
					operationLable.AutoSize = true;
					operationLable.Text = parameter.OperationName;
					operationLable.Dock = DockStyle.Top;
					operationLable.Padding = new Padding(3);

					// The label gets a higher index than the filled table, so it is docked at the
					// top first and the table fills the rest.
					operationHeader.Controls.Add(operationLable);
					operationHeader.Dock = DockStyle.Top;

					m_parameterScrollPanel.Controls.Add(operationHeader);
					m_parameterScrollPanel.Controls.SetChildIndex(operationHeader, 0);
				}

				// One auto-sized row per parameter; the name label and editor fill its two columns
				// in the order they are added.
				parameterPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));

				Label nameLable = new Label();
				nameLable.Text = parameter.ParameterName;
				nameLable.AutoSize = true;
				nameLable.Anchor = AnchorStyles.Left;

				parameterPanel.Controls.Add(nameLable);

				var valueInput = new KeywordTextBox();

				// The template is replaced by the default built from the file name of the old one,
				// e.g. "C:\out\cells.csv" gives a name ending in "_cells.csv". If GetFileName
				// throws, the old template stays.
				try
				{
					var name = Path.GetFileName(parameter.TemplateValue);
					parameter.TemplateValue = DefaultParameterValue(name);
				}
				catch (Exception) { }

				// The text is set before TextChanged is subscribed, so this causes no handler
				// call; Tag links the editor to its parameter.
				valueInput.Text = parameter.TemplateValue;
				valueInput.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
				valueInput.Keywords = Keywords;
				valueInput.TextChanged += new EventHandler(OnParameterTextChanged);
				valueInput.Tag = parameter;

				parameterPanel.Controls.Add(valueInput);
			}

			m_parameterScrollPanel.ResumeLayout(true);
		}

		/// <summary>
		/// Returns true at the first AggregateFeaturesOperation; null items are skipped.
		/// </summary>
		private bool ContainsAggregationOperation(Pipeline pipeline)
		{
			foreach (OperationAdapter item in pipeline.Items.Where(item => item != null))
			{
				switch (item?.Operation)
				{
					case AggregateFeaturesOperation _:
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Each row is padded to 4 + parameter count sub-items, e.g. 3 empty ones added to a plain
		/// 4-column row for 3 parameters. ProcessParameter writes the row's resolved Value into the
		/// shared parameter object, which is copied into the row in grey; UseItemStyleForSubItems
		/// must be false for that colour to apply.
		/// </summary>
		private void UpdateBatchParameterPreview()
		{
			m_batchItemList.BeginUpdate();
			foreach (BatchAnalysisListViewItem listViewitem in m_batchItemList.Items)
			{
				listViewitem.UseItemStyleForSubItems = false;
				while (listViewitem.SubItems.Count < 4 + m_batchParameter.Count)
				{
					listViewitem.SubItems.Add("");
				}

				for (int i = 0; i < m_batchParameter.Count; i++)
				{
					m_settings.ProcessParameter(m_batchParameter[i], listViewitem.BatchItem);

					// Update list view to show possible values
					listViewitem.SubItems[4 + i].Text = m_batchParameter[i].Value;
					listViewitem.SubItems[4 + i].ForeColor = System.Drawing.SystemColors.GrayText;
				}
			}
			m_batchItemList.EndUpdate();

			ValidateDialog();
		}

		/// <summary>
		/// Only the top level of the folder is searched; .sis and .czi files run as two separate
		/// jobs, each with its own close message. A folder with neither adds nothing.
		/// </summary>
		void OnAddFolderClick(object sender, EventArgs e)
		{
			string selectedPath;
			using (FolderBrowserDialog folderPicker = new FolderBrowserDialog())
			{
				if (folderPicker.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				selectedPath = folderPicker.SelectedPath;
			}

			var sisFiles = Directory.GetFiles(selectedPath, "*.sis", SearchOption.TopDirectoryOnly);
			if (sisFiles.Length > 0)
			{
				AddFiles(sisFiles);
			}

			var cziFiles = Directory.GetFiles(selectedPath, "*.czi", SearchOption.TopDirectoryOnly);
			if (cziFiles.Length > 0)
			{
				AddFiles(cziFiles);
			}
		}

		void OnAddFileClick(object sender, EventArgs e)
		{
			using (var dialog = new OpenFileDialog())
			{
				dialog.Filter = $"{Strings.sis_or_czi_fileformat_filter}|{Strings.sis_fileformat_filter}|{Strings.czi_fileformat_filter}|{Strings.all_fileformat_filter}";
                dialog.Multiselect = true;
				dialog.ValidateNames = false;

				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					var files = dialog.FileNames;
					AddFiles(files);
				}
			}
		}

		/// <summary>
		/// The file becomes the source and XML and id are cleared so the file branch loads it.
		/// "cells.zip" gives "cells.csv". The box shows PipelineFilename after loading, which for a
		/// zip is the extraction folder.
		/// </summary>
		void OnBrowsePipelineClick(object sender, EventArgs e)
		{
			var filename = PipelineActions.ShowImportFileDialog(this, null);
			if (filename != null)
			{
				m_settings.PipelineFilename = filename;
				m_settings.PipelineXml = null;
				m_settings.PipelineId = null;
				m_summaryFile.Text = Path.GetFileNameWithoutExtension(filename) + ".csv";
				LoadAnalysisPipeline();
				m_pipeline.Text = m_settings.PipelineFilename;
				ValidateDialog();
			}
		}

		/// <summary>
		/// Indices are sorted and removed from the highest down so each removal leaves the smaller
		/// indices valid: for [1, 3], row 3 goes first, then row 1.
		/// </summary>
		void OnRemoveBatchAnalysisItemClick(object sender, EventArgs e)
		{
			var indices = new int[m_batchItemList.SelectedIndices.Count];
			m_batchItemList.SelectedIndices.CopyTo(indices, 0);
			m_batchItemList.SelectedIndices.Clear();
			System.Array.Sort<int>(indices);

			m_batchItemList.BeginUpdate();
			for (int i = indices.Length - 1; i >= 0; i--)
			{
				m_batchItemList.Items.RemoveAt(indices[i]);
			}
			m_batchItemList.EndUpdate();
			ValidateDialog();
		}

		void OnBrowseAnalysisDirClick(object sender, EventArgs e)
		{
			using (FolderBrowserDialog folderPicker = new FolderBrowserDialog())
			{
				folderPicker.SelectedPath = AnalysisFolder;
				if (folderPicker.ShowDialog(this) == DialogResult.OK)
				{
					AnalysisFolder = folderPicker.SelectedPath;
				}
			}
		}

		/// <summary>
		/// These actions work on the first selected row, so they are enabled only while a row is
		/// selected.
		/// </summary>
		void OnAnalysisItemSelectionChanged(object sender, EventArgs e)
		{
			var hasSelectedItem = m_batchItemList.SelectedIndices.Count > 0;
			m_removeBatchItem.Enabled = hasSelectedItem;
			m_selectScopes.Enabled = hasSelectedItem;
			m_selectRegions.Enabled = hasSelectedItem;
		}

		/// <summary>
		/// The list preview is not refreshed here; edited templates show up there after Back or
		/// after items change.
		/// </summary>
		private void OnParameterTextChanged(object sender, EventArgs e)
		{
			var input = sender as KeywordTextBox;
			(input.Tag as BatchAnalysisParameter).TemplateValue = input.Text;
			ValidateDialog();
		}

		void OnSelectPipelineClick(object sender, EventArgs e)
		{
			using (SelectPipelineDialog dialog = new SelectPipelineDialog())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					SelectPipeline(dialog.Document, dialog.Pipeline);
				}
			}
		}

		/// <summary>
		/// Message priority: error (missing folder, then bad CSV name) before the aggregation
		/// warning, before the duplicate-output warning, before the page's default text. Warnings
		/// never disable Run. On page two the button reads Run, needs at least one row and no
		/// error, and closes with OK; on page one Next needs a pipeline file or XML.
		/// </summary>
		void ValidateDialog()
		{
			string errorMessage = null;

			if (!Directory.Exists(AnalysisFolder))
			{
				errorMessage = "The specified analysis folder is invalid";
			}

			// Checked only after the folder passed, so one error shows at a time. An empty or
			// blank name, or one holding an invalid file name character such as "a/b.csv", fails.
			if ((errorMessage == null) && m_settings.CombineCSVFiles)
			{
				var invalidFilenameChars = Path.GetInvalidFileNameChars();
				if (string.IsNullOrWhiteSpace(m_settings.CSVFilename) || m_settings.CSVFilename.IndexOfAny(invalidFilenameChars) >= 0)
				{
					errorMessage = "The specified summary CSV filename is invalid";
				}
			}

			if (errorMessage != null)
			{
				m_infoPanel.MessageText = errorMessage;
				m_infoPanel.MessageStyle = InfoPanelMessageStyle.Error;
			}
			else if (m_hasAggregationOperation)
			{
				m_infoPanel.MessageText = ResourceStrings.BatchAnalysisDialog_AggregationOperationWarning;
				m_infoPanel.MessageStyle = InfoPanelMessageStyle.Warning;
			}
			else if (!AreAllOutputFilesUnique())
			{
				m_infoPanel.MessageText = SameOutputNameWarning;
				m_infoPanel.MessageStyle = InfoPanelMessageStyle.Warning;
			}
			else
			{
				m_infoPanel.MessageText = (m_content1.Visible ? InfoMessage1 : InfoMessage2);
				m_infoPanel.MessageStyle = InfoPanelMessageStyle.Normal;
			}

			if (m_content2.Visible)
			{
				m_nextButton.Text = "Run";
				m_nextButton.Enabled = (m_batchItemList.Items.Count > 0) && (errorMessage == null);

				m_nextButton.DialogResult = DialogResult.OK;
			}
			else
			{
				m_nextButton.Text = "Next";
				m_nextButton.Enabled = (m_settings.PipelineFilename != null || m_settings.PipelineXml != null);
				m_nextButton.DialogResult = DialogResult.None;
			}

			m_backButton.Enabled = m_content2.Visible;
		}
		/// <summary>
		/// Resolves every parameter for every row into one list and reports false if any string
		/// repeats, across rows and across parameters. Distinct compares by exact case. Two rows
		/// with the same document, image set and region resolve to equal values and give false.
		/// </summary>
		private bool AreAllOutputFilesUnique()
		{
			var items = m_batchItemList?.Items;
			if (items == null || items.Count == 0 || m_batchParameter.Count == 0)
			{
				return true;
			}
			var fileNames = new List<string>();

			foreach (BatchAnalysisListViewItem listViewitem in items)
			{
				for (int i = 0; i < m_batchParameter.Count; i++)
				{
					m_settings.ProcessParameter(m_batchParameter[i], listViewitem.BatchItem);

					fileNames.Add(m_batchParameter[i].Value);
				}

			}

			// Logically the if Batch Analysis Item was added multiple times
			// but the real analysis also has outputs like TIFS
			var filesNotUniqued = fileNames.Count();
			var filesUnique = fileNames.Distinct().Count();
			return filesNotUniqued == filesUnique; // does not need to be CaseInsensitive (e.g. upper/lower case)
		}

		/// <summary>
		/// The page swap happens before ValidateDialog, which reads visibility to choose the button
		/// text and message.
		/// </summary>
		void OnNextClick(object sender, EventArgs e)
		{
			SuspendLayout();

			m_content1.Visible = false;
			m_content2.Visible = true;
			m_infoPanel.HeaderText = Header2;

			ValidateDialog();
			ResumeLayout(true);
		}

		/// <summary>
		/// Back also refreshes the previews, so templates edited on page two appear in the list.
		/// </summary>
		void OnBackClick(object sender, EventArgs e)
		{
			SuspendLayout();
			m_content1.Visible = true;
			m_content2.Visible = false;

			m_infoPanel.HeaderText = Header1;
			UpdateBatchParameterPreview();
			ValidateDialog();
			ResumeLayout(true);
		}

		/// <summary>
		/// Runs when focus leaves the box; the setter ignores an unchanged value.
		/// </summary>
		private void m_analysisFolderTextbox_Validated(object sender, EventArgs e)
		{
			AnalysisFolder = m_analysisFolderTextbox.Text;
		}

		/// <summary>
		/// Offers every image set of the first selected row's file. With replace checked, all
		/// selected rows are removed first through the Remove button's handler. Each chosen image
		/// set becomes a new row for the same file.
		/// </summary>
		private void m_selectScopes_Click(object sender, EventArgs e)
		{
			var listItem = m_batchItemList.FirstSelectedItem as BatchAnalysisListViewItem;
			if (listItem == null)
			{
				return;
			}
			BatchAnalysisItem item = listItem.BatchItem;
			using (var addScopesDialog = new AddScopesDialog())
			{
				addScopesDialog.Scopes = GetScopes(item.Filename);
				if (addScopesDialog.ShowDialog(this) == DialogResult.OK)
				{
					if (m_replaceSelection.Checked) m_removeBatchItem.PerformClick();
					m_batchItemList.BeginUpdate();
					foreach (ScopeDescriptor scope in addScopesDialog.SelectedScopes)
					{
						var batchItem = new BatchAnalysisItem(item.Filename, scope.ScopeId, scope.ScopeName);
						m_batchItemList.Items.Add(new BatchAnalysisListViewItem(batchItem));
					}
					m_batchItemList.EndUpdate();
					UpdateBatchParameterPreview();
				}
			}
		}

		/// <summary>
		/// The document is locked while its image and the region dialog are used; the finally
		/// releases it on the early image return too. Each chosen region becomes a new row copying
		/// file and image set. Errors are logged and reported in a message box.
		/// </summary>
		private void m_selectRegions_Click(object sender, EventArgs e)
		{
			var listItem = m_batchItemList.FirstSelectedItem as BatchAnalysisListViewItem;
			if (listItem == null)
			{
				return;
			}
			BatchAnalysisItem batchItem = listItem.BatchItem;
			Document document = DocumentHandler.getDocumentForFile(batchItem.Filename, false);
			if (document == null) return;
			DocumentLock documentLock = new DocumentLock(document);
			try
			{
				documentLock.Acquire();
				IImage5D image = document.ImageContainer.GetImage(batchItem.ScopeId);
				if (image == null) return;

				using (var addRegionsDialog = new AddRegionsDialog())
				{
					addRegionsDialog.SetSource(document, image);
					if (addRegionsDialog.ShowDialog(this) == DialogResult.OK)
					{
						if (m_replaceSelection.Checked) m_removeBatchItem.PerformClick();
						m_batchItemList.BeginUpdate();
						foreach (var roi in addRegionsDialog.SelectedRegions)
						{
							var newbatchItem = new BatchAnalysisItem(batchItem.Filename, batchItem.ScopeId, batchItem.ScopeName);
							newbatchItem.Roi = roi;
							m_batchItemList.Items.Add(new BatchAnalysisListViewItem(newbatchItem));
						}
						m_batchItemList.EndUpdate();
						UpdateBatchParameterPreview();
					}
				}
			}
			catch (Exception ex)
			{
				var logger = Microsoft.Extensions.Logging.LogManager
					.GetLogger(typeof(BatchAnalysisDialog));

				logger.ErrorFormat(
                    "Error while getting regions from batch analysis document \"{0}\". Exception: {1}", 
					document.getFileName(), ex.ToString());

                MessageBox.Show(this, "Unable to get regions.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				documentLock.Release();
			}
		}

		/// <summary>
		/// Returns an empty array when no document is found; the lock is held only while the
		/// descriptors are read.
		/// </summary>
		private ScopeDescriptor[] GetScopes(string filename)
		{
			Document document = DocumentHandler.getDocumentForFile(filename, false);
			if (document == null) return new ScopeDescriptor[0];
			DocumentLock documentLock = new DocumentLock(document);
			documentLock.Acquire();
			var scopes = ScopeLabelProvider.GetAllScopeDescriptors(document, true);
			documentLock.Release();
			return scopes;
		}

		/// <summary>
		/// Delete removes rows only when Remove is enabled, which means a row is selected; Ctrl+A
		/// selects every row in one update.
		/// </summary>
		private void m_batchItemList_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Delete:
					if (m_removeBatchItem.Enabled)
					{
						m_removeBatchItem.PerformClick();
						ValidateDialog();
						e.Handled = true;
					}
					break;

				case Keys.A:
					if (e.Control)
					{
						m_batchItemList.BeginUpdate();
						foreach (var item in m_batchItemList.Items)
						{
							((ListViewItem)item).Selected = true;
						}
						m_batchItemList.EndUpdate();
						e.Handled = true;
					}
					break;
			}

		}

		/// <summary>
		/// Marks Ctrl+A as an input key so it reaches the list's KeyDown.
		/// </summary>
		private void m_batchItemList_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.A && e.Control)
			{
				e.IsInputKey = true;
			}
		}

		/// <summary>
		/// The summary file name box is usable only while combining is on; the flag goes straight
		/// into the settings checked by ValidateDialog.
		/// </summary>
		private void OnCombineResults_CheckedChanged(object sender, EventArgs e)
		{
			m_summaryFile.Enabled = m_combineResults.Checked;
			m_settings.CombineCSVFiles = m_combineResults.Checked;
			ValidateDialog();
		}

		/// <summary>
		/// Each edit stores the name and revalidates, so the CSV name error updates as the user
		/// types.
		/// </summary>
		private void OnSummaryFile_TextChanged(object sender, EventArgs e)
		{
			m_settings.CSVFilename = m_summaryFile.Text;
			ValidateDialog();
		}
	}
}
