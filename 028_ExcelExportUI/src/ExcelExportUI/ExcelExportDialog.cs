/*
 * Provides the export dialog built on the browser's SaveDialog, along with the same static helpers
 * as the classic dialog for a plain WinForms SaveFileDialog. ExcelExportDialogPart carries the
 * three-entry filter and keeps ExportFormat and the selected filter index in step both ways. A
 * filter change sets the format, and setting the format moves the filter. FilterIndex holds the
 * shared 1-based indices that tie filter entries to formats.
 */
using System;
using System.IO;
using System.Windows.Forms;
using static calnera.Browser;
using calnera.browser.ui;
using BrowserControls;
using BrowserControls.Dialogs;

using ExcelExport;
using ExcelExport.Exporter;

namespace ExcelExportUI
{
	public class ExcelExportDialogPart : SaveDialogPart
	{
		protected ExportFormatTypes m_format;
		public ExcelExportDialogPart ()
		{
			this.DialogOptions = SaveDialogOption.Locations;
			// Entries must stay in FilterIndex order: Excel first, CSV second, text third.
			this.Filter =
				ExcelXmlExporter.FileTypeFilter + "|" +
				"Comma-separated values (*.csv)|*.csv" + "|" +
				"Text (tab-separated) (*.txt)|*.txt";
		}

		protected override void OnTargetExtensionChanged ()
		{
			base.OnTargetExtensionChanged ();
			// Excel XML is kept when the selected index is none of the three known entries.
			var format = ExportFormatTypes.ExcelXml;
			switch (FilterIndex)
			{
				case ExcelExportUI.FilterIndex.ExcelXml:
					format = ExportFormatTypes.ExcelXml;
					break;
				case ExcelExportUI.FilterIndex.CSV:
					format = ExportFormatTypes.CSV;
					break;
				case ExcelExportUI.FilterIndex.TextTab:
					format = ExportFormatTypes.TextTab;
					break;
			}
			ExportFormat = format;
		}

		public ExportFormatTypes ExportFormat
		{
			get
			{
				return m_format;
			}

			set
			{
				if (m_format == value) return;
				// enforce consistent filter choice
				m_format = value;
				switch (value)
				{
					case ExportFormatTypes.ExcelXml:
						FilterIndex = ExcelExportUI.FilterIndex.ExcelXml;
						break;
					case ExportFormatTypes.CSV:
						FilterIndex = ExcelExportUI.FilterIndex.CSV;
						break;
					case ExportFormatTypes.TextTab:
						FilterIndex = ExcelExportUI.FilterIndex.TextTab;
						break;
				}
				// Raised only after a real change, once the filter index already reflects the new
				// format.
				ExportFormatChanged?.Invoke (this, EventArgs.Empty);
			}
		}

		public event EventHandler ExportFormatChanged;
	}

	public class ExcelExportDialog : SaveDialog
	{
		/// <summary>
		/// Asks the user for a target file and export format for the provided data source
		/// </summary>
		/// <returns>export settings or null if canceled</returns>
		public static ExcelExport.ExportSettings ShowExportDialog
			(ExcelExport.IDataSource dataSource, string basename)
		{
			if (dataSource == null) return null;
			
			if (dataSource.PageCount == 0) return null;
			
			if (string.IsNullOrEmpty (basename))
				basename = "export";
			// The suggested name always ends in .xlsx, so the Excel filter is preselected. An
			// empty basename yields "export.xlsx".
			var initFile = LocationService.ResolveWorkingPath (basename + ".xlsx");
			SaveFileDialog dlg = new SaveFileDialog ();
			InitDialog (dlg, initFile);
			if (dlg.ShowDialog () != DialogResult.OK)
				return null;

			ExportSettings settings = new ExportSettings ();
			settings.Filename = dlg.FileName;
			settings.DataSource = dataSource;
			// Indices 1 to 3 follow the filter order. Any other index leaves Format at the
			// ExportSettings default.
			switch (dlg.FilterIndex)
			{
				case ExcelExportUI.FilterIndex.ExcelXml:
					settings.Format = ExportFormatTypes.ExcelXml;
					break;
				case ExcelExportUI.FilterIndex.CSV:
					settings.Format = ExportFormatTypes.CSV;
					break;
				case ExcelExportUI.FilterIndex.TextTab:
					settings.Format = ExportFormatTypes.TextTab;
					break;
				default:
					break;
			}

			// check if excel format exceeds (column) limit
			if (dataSource != null && settings.Format == ExportFormatTypes.ExcelXml)
			{
				bool doNotFitInExcel = false;
				// The scan stops at the first page that reaches either limit. Reaching a limit
				// counts because the test is >=, e.g. a page with exactly RowLimit rows warns.
				for (int page = 0; page < dataSource.PageCount; page++)
				{
					var dataPage = dataSource.GetPage (page);					
					if (dataPage.ColumnCount >= ExcelXmlExporter.ColumnLimit || dataPage.RowCount >= ExcelXmlExporter.RowLimit)
					{
						doNotFitInExcel = true;
						break;
					}
				}

				if (doNotFitInExcel)
				{
					var result = System.Windows.Forms.MessageBox.Show (
						"The excel file will not contain all data elements, because the number of elements to write is too large.\n\n" + 
						"Save as excel anyway?",
						"Save as Excel", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
					// Any answer except OK abandons the export and returns null, dropping the
					// chosen file name.
					if (result != DialogResult.OK)
						return null;
				}
			}
			
			return settings;
		}

		public static void InitDialog (FileDialog fileDialog)
		{
			// The entry order must match the FilterIndex constants set just below and read back by
			// ShowExportDialog.
			fileDialog.Filter = 
				ExcelXmlExporter.FileTypeFilter + "|" + 
				"Comma-separated values (*.csv)|*.csv" + "|" + 
				"Text (tab-separated) (*.txt)|*.txt";

			fileDialog.FilterIndex = ExcelExportUI.FilterIndex.ExcelXml;
			fileDialog.SupportMultiDottedExtensions = true;
			fileDialog.AddExtension = true;
			fileDialog.AutoUpgradeEnabled = true;
		}

		public static void InitDialog (FileDialog fileDialog, string filename)
		{
			InitDialog (fileDialog);
			try
			{
				// An invalid path throws here, skipping FileName and the extension check, and the
				// catch selects the Excel filter.
				fileDialog.InitialDirectory = Path.GetDirectoryName (filename); // will throw if not a valid path
				fileDialog.FileName = Path.GetFileName (filename);
				// Lowercasing makes "Data.TXT" select filter 3. Unknown extensions fall back to
				// the Excel filter.
				var ext = Path.GetExtension (filename).ToLower ();
				if (ext == ExcelXmlExporter.Extension)
				{
					fileDialog.FilterIndex = ExcelExportUI.FilterIndex.ExcelXml;
				}
				else if (ext == ".csv")
				{
					fileDialog.FilterIndex = ExcelExportUI.FilterIndex.CSV;
				}
				else if (ext == ".txt")
				{
					fileDialog.FilterIndex = ExcelExportUI.FilterIndex.TextTab;
				}
				else
				{
					fileDialog.FilterIndex = ExcelExportUI.FilterIndex.ExcelXml;
				}
			}
			catch
			{
				fileDialog.FilterIndex = ExcelExportUI.FilterIndex.ExcelXml;
			}
		}			

		/// <summary>
		/// Returns the format for a name's extension, ignoring case. It returns null for an empty
		/// name, an unknown or missing extension, or a path Path rejects. For example, "a.csv"
		/// gives CSV.
		/// </summary>
		public static ExportFormatTypes? GetFormat (string filename)
		{
			if (string.IsNullOrEmpty (filename)) return null;
			try
			{
				var ext = Path.GetExtension (filename).ToLower ();
				if (ext == ExcelXmlExporter.Extension)
				{
					return ExportFormatTypes.ExcelXml;
				}
				else if (ext == ".csv")
				{
					return ExportFormatTypes.CSV;
				}
				else if (ext == ".txt")
				{
					return ExportFormatTypes.TextTab;
				}
				else
				{
					return null;
				}
			}
			catch (Exception) { return null; }
		}
		
		/// <summary>
		/// Supplies the format-aware part, so this dialog gets the three-entry filter and
		/// ExportFormat syncing.
		/// </summary>
		protected override SaveDialogPart CreateSaveDialogPart ()
		{
			return new ExcelExportDialogPart ();
		}
	}

	/// <summary>
	/// 1-based indices into the Filter strings built in this file and the classic dialog. Their
	/// values must match the entry order there.
	/// </summary>
	public static class FilterIndex
	{
		public const int ExcelXml = 1;
		public const int CSV = 2;
		public const int TextTab = 3;

		public static int FromFormat (ExportFormatTypes type)
		{
			switch (type)
			{
				case ExportFormatTypes.ExcelXml:
					return ExcelXml;
				case ExportFormatTypes.CSV:
					return CSV;
				case ExportFormatTypes.TextTab:
					return TextTab;			
			}
			// Any other format maps to the Excel index, the same fallback used when reading
			// indices back.
			return ExcelXml;
		}
	}
}
