/*
 * Asks the user where to export a paged data source and in which format, using a WinForms save
 * dialog with three filter entries: Excel XML, CSV and tab-separated text. The chosen filter index
 * becomes the export format. An Excel choice is checked against the exporter's row and column
 * limits before the settings are returned. The same filter setup and extension mapping also serve
 * a dialog part that keeps its filter in step with the validated file name.
 */
using System;
using System.IO;
using System.Windows.Forms;
using static calnera.Browser;
using BrowserControls.Dialogs;
using BrowserControls;

using ExcelExport;
using ExcelExport.Exporter;

namespace ExcelExportUI
{
	public class ClassicExcelExportDialog
	{
		/// <summary>
		/// Asks the user for a target file and export format for the provided data source
		/// </summary>
		/// <returns>export settings or null if canceled</returns>
		public static ExcelExport.ExportSettings ShowExportDialog
			(ExcelExport.IDataSource dataSource, string basename)
		{
			// A null or empty source returns null before any dialog appears, the same result as a
			// user cancel.
			if (dataSource == null) return null;

			if (dataSource.PageCount == 0) return null;

			if (string.IsNullOrEmpty (basename))
				basename = "export";
			// The suggested name always ends in .xlsx, so InitDialog preselects the Excel filter.
			// A missing basename becomes "export.xlsx".
			var initFile = LocationService.ResolveWorkingPath (basename + ".xlsx");
			SaveFileDialog dlg = new SaveFileDialog ();
			InitDialog (dlg, initFile);
			if (dlg.ShowDialog () != DialogResult.OK)
				return null;

			ExportSettings settings = new ExportSettings ();
			settings.Filename = dlg.FileName;
			settings.DataSource = dataSource;
			// Filter indices start at 1 and follow the Filter string's order. Any index other than
			// 1 to 3 leaves Format at its ExportSettings default.
			switch (dlg.FilterIndex)
			{
				case FilterIndex.ExcelXml:
					settings.Format = ExportFormatTypes.ExcelXml;
					break;
				case FilterIndex.CSV:
					settings.Format = ExportFormatTypes.CSV;
					break;
				case FilterIndex.TextTab:
					settings.Format = ExportFormatTypes.TextTab;
					break;
				default:
					break;
			}

			// check if excel format exceeds (column) limit
			if (dataSource != null && settings.Format == ExportFormatTypes.ExcelXml)
			{
				bool doNotFitInExcel = false;
				// The scan stops at the first oversized page. Because the tests use >=, a page
				// with exactly ColumnLimit columns already triggers the warning.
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
					if (result != DialogResult.OK)
						return null;
				}
			}

			return settings;
		}

		public static void InitDialog (FileDialog fileDialog)
		{
			// Entry order defines the indices: Excel must stay first, CSV second and text third,
			// or the FilterIndex constants select the wrong format.
			fileDialog.Filter =
				ExcelXmlExporter.FileTypeFilter + "|" +
				"Comma-separated values (*.csv)|*.csv" + "|" +
				"Text (tab-separated) (*.txt)|*.txt";

			fileDialog.FilterIndex = FilterIndex.ExcelXml;
			fileDialog.SupportMultiDottedExtensions = true;
			fileDialog.AddExtension = true; ;
			fileDialog.AutoUpgradeEnabled = true;
		}

		public static void InitDialog (FileDialog fileDialog, string filename)
		{
			InitDialog (fileDialog);
			try
			{
				// For an invalid path, the exception skips setting FileName and the extension
				// check, and the catch selects the Excel filter.
				fileDialog.InitialDirectory = Path.GetDirectoryName (filename); // will throw if not a valid path
				fileDialog.FileName = Path.GetFileName (filename);
				// The extension is lowercased first, so "Report.CSV" selects filter 2. An unknown
				// extension such as ".dat" falls back to Excel.
				var ext = Path.GetExtension (filename).ToLower ();
				if (ext == ExcelXmlExporter.Extension)
				{
					fileDialog.FilterIndex = FilterIndex.ExcelXml;
				}
				else if (ext == ".csv")
				{
					fileDialog.FilterIndex = FilterIndex.CSV;
				}
				else if (ext == ".txt")
				{
					fileDialog.FilterIndex = FilterIndex.TextTab;
				}
				else
				{
					fileDialog.FilterIndex = FilterIndex.ExcelXml;
				}
			}
			catch
			{
				fileDialog.FilterIndex = FilterIndex.ExcelXml;
			}
		}

		/// <summary>
		/// Maps a name's extension to a format, ignoring case. It returns null for a null or empty
		/// name, an unknown or missing extension, or a name Path rejects. For example, "Book.TXT"
		/// gives TextTab.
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
	}

	public class ClassicExcelExportDialogPart : SaveFileDialogPart
	{
		protected ExportFormatTypes m_format;

		public ExportFormatTypes ExportFormat
		{
			get
			{
				return m_format;
			}

			set
			{
				// The early return means ExportFormatChanged fires only on a real change. A value
				// outside the three formats is stored without moving the filter.
				if (m_format == value) return;
				// enforce consistent filter choice
				m_format = value;
				switch (value)
				{
					case ExportFormatTypes.ExcelXml:
						FileDialog.FilterIndex = FilterIndex.ExcelXml;
						break;
					case ExportFormatTypes.CSV:
						FileDialog.FilterIndex = FilterIndex.CSV;
						break;
					case ExportFormatTypes.TextTab:
						FileDialog.FilterIndex = FilterIndex.TextTab;
						break;
				}
				ExportFormatChanged?.Invoke (this, EventArgs.Empty);
			}
		}

		public event EventHandler ExportFormatChanged;

		protected override FileDialog CreateDialog ()
		{
			var fileDialog = base.CreateDialog ();
			ClassicExcelExportDialog.InitDialog (fileDialog);
			return fileDialog;
		}

		protected override Status DoValidate (FileInfo fileInfo)
		{
			// An unsupported extension is rejected before base validation runs. A supported one
			// moves the format and filter to match, so typing "a.csv" while Excel is selected
			// switches to CSV.
			var format = ClassicExcelExportDialog.GetFormat (fileInfo.Name);
			if (format != null)
				ExportFormat = format.Value;
			else
			{
				return Status.Error ("The specified file extension is not a supported export format.");
			}
			var status = base.DoValidate (fileInfo);
			if (status != null) return status;
			return null;
		}
	}
}
