/*
 * Dialog for exporting object features. The user picks the objects (all or selected), a report
 * type, main and detail feature lists, a target file, and whether to open the file after export.
 * Init proposes a unique file path next to the document and loads both feature lists; callers read
 * the choices back through the properties. Changing the report type or file format re-runs a check
 * that warns when ExcelXml is paired with the points feature. Changing the selection or the format
 * refreshes an info about large exports, which ActivateExcelWarnings switches on.
 * MultiFeatureItemDialogPart shows a feature count and opens a feature picker scoped to the image.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.excelexport;
using calnera.objectstore.features;
using calnera.objectstoreui.features;
using calnera.objectstoreui.preferences;
using BrowserControls;
using BrowserControls.Dialogs;
using ExcelExport;
using ExcelExportUI;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.excelexport
{
	[DesignerCategory("Generic")]
	internal class ExportObjectsDialog : StatusDialog
	{
		/// <summary>
		/// Indices into the selection radio group, whose items are "All" then "Selected".
		/// </summary>
		private const int Option_All = 0;
		private const int Option_Selected = 1;

		/// <summary>
		/// Set by ActivateExcelWarnings; they decide whether CheckExcelWarning shows the
		/// large-export info for each selection option.
		/// </summary>
		private bool m_showExcelWarning_AllItems;
		private bool m_showExcelWarning_Selected;
		private RadioGroupDialogPart m_selectionPart;
		private ControlDialogPart m_exportFormatPart;
		private ClassicExcelExportDialogPart m_filePart;
		private MultiFeatureItemDialogPart m_mainFeaturesPart;
		private MultiFeatureItemDialogPart m_detailFeaturesPart;
		private CheckBoxDialogPart m_openFilePart;
		private ExportFormatSelection m_reportControl;

		public ExportObjectsDialog()
		{
			string[] selectionItems = new string[] { "All", "Selected" };
			m_selectionPart = new RadioGroupDialogPart(selectionItems);
			m_filePart = new ClassicExcelExportDialogPart();
			m_reportControl = new ExportFormatSelection();
			m_reportControl.Margin = new Padding(0);
			m_reportControl.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom;

			m_exportFormatPart = new ControlDialogPart(m_reportControl);
			m_mainFeaturesPart = new MultiFeatureItemDialogPart();
			m_detailFeaturesPart = new MultiFeatureItemDialogPart();
			m_openFilePart = new CheckBoxDialogPart();

			m_selectionPart.Name = "Objects:";
			m_selectionPart.SelectedIndex = Option_All;
			m_selectionPart.SelectedIndexChanged += M_selectionPart_SelectedIndexChanged;

			m_exportFormatPart.Name = "Report:";
			m_exportFormatPart.ShowLabel = true;
			// Top padding aligns the label with the text of the parts above it.
			m_exportFormatPart.Label.Padding = new Padding(0, 5, 0, 0);  //-- label should be in line with upper region text elements

			m_reportControl.ReportType = ReportTypes.MainAndDetailFeatures;
			m_reportControl.SelectionChanged += OnReportChanged;

			m_filePart.Name = "Save As:";
			m_filePart.ExportFormat = ExportFormatTypes.ExcelXml;
			m_filePart.ExportFormatChanged += OnExportFileFormatChanged;

			m_mainFeaturesPart.Name = "Features:";
			m_mainFeaturesPart.Validating += OnMainFeaturesPart_Validating;

			m_detailFeaturesPart.Name = "Details:";
			m_detailFeaturesPart.Validating += OnDetailFeaturesPart_Validating;

			m_openFilePart.Text = "Open file after exporting";
			m_openFilePart.SeparateLabel = true;
			m_openFilePart.Checked = ObjectPreferences.Dialog_OpenExcel;

			AddPart(m_selectionPart);
			AddPart(m_exportFormatPart);
			AddPart(m_mainFeaturesPart);
			AddPart(m_detailFeaturesPart);
			AddPart(m_filePart);
			AddPart(m_openFilePart);
			CreatePartControls();

			StartPosition = FormStartPosition.CenterParent;
			Text = "Export Objects";
			InfoHeader = "Specify the export format and select the features to export.";
			FinishButtonText = "Export";
			MinimumSize = ApplyAutoScaleDimensions(new System.Drawing.Size(500, 470), new System.Drawing.SizeF(6f, 13f));
			Size = ApplyAutoScaleDimensions(new System.Drawing.Size(600, 470), new System.Drawing.SizeF(6f, 13f));

			// Run once so the detail part's enabled state and the feature warnings match the
			// initial report type.
			OnReportChanged(m_exportFormatPart, EventArgs.Empty);

			// Both warning flags are still false here, so this clears the selection status until
			// ActivateExcelWarnings is called.
			CheckExcelWarning();
		}

		public void Init(Document document, IImage5D image, ExportFeature[] mainFeatures, ExportFeature[] detailFeatures)
		{
			string filename = document.getFilePath();
			// For example, dir/scan.dat becomes dir/scan-features.xlsx, which is then made unique.
			filename = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + "-features.xlsx");
			m_filePart.Path = Browser.LocationService.CreateUniqueFilename(filename);

			// Null arrays become empty arrays, so both parts are still initialised.
			var mainFeaturesRef = (mainFeatures ?? new ExportFeature[0]).Select(ExportFeature.ToReference).ToArray();
			var detailFeaturesRef = (detailFeatures ?? new ExportFeature[0]).Select(ExportFeature.ToReference).ToArray();

			m_mainFeaturesPart.Init(image, mainFeaturesRef);
			m_detailFeaturesPart.Init(image, detailFeaturesRef);
		}

		public void ActivateExcelWarnings(bool allItems, bool selected)
		{
			m_showExcelWarning_AllItems = allItems;
			m_showExcelWarning_Selected = selected;
			CheckExcelWarning();
		}

		public bool OnlySelectedObjects {
			// Maps the boolean onto the radio index: true selects Option_Selected, false selects
			// Option_All.
			set => m_selectionPart.SelectedIndex = value ? Option_Selected : Option_All;
			get => m_selectionPart.SelectedIndex == Option_Selected;
		}

		public ReportTypes ReportType {
			set => m_reportControl.ReportType = value;
			get => m_reportControl.ReportType;
		}

		public FeatureItem[] MainFeatures {
			get => m_mainFeaturesPart.Items;
		}

		public FeatureItem[] DetailFeatures {
			get => m_detailFeaturesPart.Items;
		}

		public ExportFormatTypes ExportFileFormat {
			get => m_filePart.ExportFormat;
			set => m_filePart.ExportFormat = value;
		}

		public string Filename {
			get => m_filePart.Path;
			set => m_filePart.Path = value;
		}

		public bool OpenFileAfterExport {
			get => m_openFilePart.Checked;
			set => m_openFilePart.Checked = value;
		}

		protected override void OnFinishClicked(object sender, EventArgs e)
		{
			base.OnFinishClicked(sender, e);

			// Saved as the preference that the constructor reads to preset the checkbox next time.
			ObjectPreferences.Dialog_OpenExcel = OpenFileAfterExport;
		}

		private void OnMainFeaturesPart_Validating(object sender, CancelEventArgs e)
		{
			Status status = ValidateSelectedFeatures(m_mainFeaturesPart);
			m_mainFeaturesPart.UpdateStatus(status);

			// This check runs after the warning update, so an empty list shows this error in place
			// of any warning.
			if (m_mainFeaturesPart.Items.Length == 0)
			{
				m_mainFeaturesPart.UpdateStatus(Status.Error("At least one feature must be selected."));
			}
		}

		private void OnDetailFeaturesPart_Validating(object sender, CancelEventArgs e)
		{
			Status status = ValidateSelectedFeatures(m_detailFeaturesPart);
			m_detailFeaturesPart.UpdateStatus(status);
		}

		private void OnReportChanged(object sender, EventArgs e)
		{
			// Detail features apply only to the two detail report types. A disabled part also
			// makes ValidateSelectedFeatures return null for it.
			m_detailFeaturesPart.Enabled = (m_reportControl.ReportType == ReportTypes.DetailFeaturesWithMainFeatures || m_reportControl.ReportType == ReportTypes.DetailFeaturesFlat);

			Status status = ValidateSelectedFeatures(m_mainFeaturesPart);
			m_mainFeaturesPart.UpdateStatus(status);
			status = ValidateSelectedFeatures(m_detailFeaturesPart);
			m_detailFeaturesPart.UpdateStatus(status);
		}

		private void OnExportFileFormatChanged(object sender, EventArgs e)
		{
			Status status = ValidateSelectedFeatures(m_mainFeaturesPart);
			m_mainFeaturesPart.UpdateStatus(status);
			status = ValidateSelectedFeatures(m_detailFeaturesPart);
			m_detailFeaturesPart.UpdateStatus(status);

			CheckExcelWarning();
		}

		/// <summary>
		/// Returns a warning only when the part is enabled, the format is ExcelXml and the points
		/// feature is among the items. Otherwise it returns null, which callers pass to
		/// UpdateStatus as "no status".
		/// </summary>
		private Status ValidateSelectedFeatures(MultiFeatureItemDialogPart part)
		{
			if (part.Enabled && m_filePart.ExportFormat == ExportFormatTypes.ExcelXml)
			{
				// Matches by feature id string; only the first match is named in the message.
				var firstPointsFeature = part.Items.Where(x => x.Feature.Id == "calnera.analysis.features.points").FirstOrDefault();

				if (firstPointsFeature != null)
				{
					return Status.Warning($"The feature '{firstPointsFeature.Feature.Name}' may be to large for an Excel export. It is recommended to use the CSV file format.");
				}
			}

			return null;
		}

		private void M_selectionPart_SelectedIndexChanged(object sender, EventArgs e)
		{
			CheckExcelWarning();
		}

		private void CheckExcelWarning()
		{
			bool warning = false;

			if (m_filePart.ExportFormat == ExportFormatTypes.ExcelXml)
			{
				// Only the two known options map to a flag; any other index leaves warning false.
				switch (m_selectionPart.SelectedIndex)
				{
					case Option_All:
						warning = m_showExcelWarning_AllItems;
						break;
					case Option_Selected:
						warning = m_showExcelWarning_Selected;
						break;
				}
			}

			if (warning)
			{
				m_selectionPart.UpdateStatus(Status.Info("You are about to export a large number of objects. Consider using the CSV file format."));
			}
			else
			{
				// Clears any earlier info when the format isn't ExcelXml or the flag for the
				// current option is off.
				m_selectionPart.UpdateStatus(null);
			}
		}

		override protected void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(5003);
			// Marks the request handled so it isn't processed further.
			hevent.Handled = true;
		}
	}

	/// <summary>
	/// Read-only text box showing how many features are chosen, with a button that opens a feature
	/// picker for changing them.
	/// </summary>
	internal class MultiFeatureItemDialogPart : TextBoxButtonDialogPart
	{
		/// <summary>
		/// Starts empty; the Items setter replaces null with an empty array.
		/// </summary>
		private FeatureItem[] m_features;
		/// <summary>
		/// Image set by Init and used to scope the picker's feature tree.
		/// </summary>
		private IImage5D m_scope;

		public MultiFeatureItemDialogPart() : base()
		{
			Name = "Features";
			ButtonText = "Select...";
			TextBox.ReadOnly = true;
			m_features = new FeatureItem[0];
		}

		public void Init(IImage5D image, FeatureValueReference[] selection)
		{
			m_scope = image;

			if (selection != null)
			{
				var registry = FeatureRegistry.Instance;
				Items = selection.Select(x =>
				{
					// Each reference is resolved to its descriptor through the registry, keeping
					// its value index.
					return new FeatureItem() { Feature = registry.GetFeatureDescriptor(x.FeatureId), ValueIndex = x.ValueIndex };
				})
					.ToArray();
			}
			else
			{
				Items = new FeatureItem[0];
			}
		}

		public FeatureItem[] Items {
			get => m_features;
			set
			{
				m_features = value ?? new FeatureItem[0];
				// Every assignment refreshes the count text.
				UpdateFeaturesText();
			}
		}

		protected override void OnButtonClick(object sender, EventArgs e)
		{
			MultiFeatureSelectionDialog dlg = new MultiFeatureSelectionDialog();
			dlg.StartPosition = FormStartPosition.CenterParent;

			var filter = new FeatureTreeViewFilter()
			{
				ExportFeatures = true,
			};
			// Without Init, m_scope is still unset when the picker is scoped.
			filter.SetScope(m_scope);

			var tv = dlg.FeatureTreeView;
			tv.Initialize(filter);

			// Preselects the current features so the picker starts from them.
			tv.AddSelection(m_features);

			if (dlg.ShowDialog(Button) == DialogResult.OK)
			{
				// On OK the picked items replace the list directly. Validating is then raised so
				// the owner's handler updates the status, and the count text is refreshed.
				m_features = dlg.FeatureTreeView.GetSelectedItems();
				OnValidating(new System.ComponentModel.CancelEventArgs());
				UpdateFeaturesText();
			}
		}

		private void UpdateFeaturesText()
		{
			// For example, three items show "3 feature(s)".
			Text = string.Format("{0} feature(s)", m_features.Length);
		}
	}
}
