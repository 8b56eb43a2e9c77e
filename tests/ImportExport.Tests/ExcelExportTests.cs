using System;
using System.IO;
using System.Linq;
using System.Threading;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelExport;
using ExcelExport.Exporter;
using Xunit;

namespace ImportExport.Tests
{
    public class ExcelExportTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "table-" + Guid.NewGuid().ToString("N") + ".xlsx");

        public void Dispose()
        {
            File.Delete(m_file);
        }

        private class RecordingErrorHandler : NullErrorHandler
        {
            public ErrorDescription Error;

            public override ErrorSolution HandleError(ErrorDescription error)
            {
                Error = error;
                return base.HandleError(error);
            }
        }

        /// <summary>An object table: a name and an area column, two objects.</summary>
        private static DataSource ObjectTable()
        {
            var page = new DataPage(2, 2, true, false) { PageName = "Objects" };
            page.setColumnHeader("Name", 0);
            page.setColumnHeader("Area", 1);
            page.setDataType(ExportDataTypes.String, 0);
            page.setDataType(ExportDataTypes.Float, 1);
            page.setValue("cell 1", 0, 0);
            page.setValue(12.5, 1, 0);
            page.setValue("cell 2", 0, 1);
            page.setValue(7.25, 1, 1);
            var source = new DataSource();
            source.Items.Add(page);
            return source;
        }

        private static string Text(SpreadsheetDocument document, Cell cell)
        {
            if (cell.DataType?.Value == CellValues.SharedString)
                return document.WorkbookPart.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            return cell.InlineString?.InnerText ?? cell.CellValue?.Text;
        }

        [Fact]
        public void ExportJob_WritesTheTableToAnXlsxFile()
        {
            var job = new ExportJob(new ExportSettings { DataSource = ObjectTable(), Filename = m_file, Format = ExportFormatTypes.ExcelXml });

            Assert.Equal(JobResult.Success, JobRunner.RunSafe(job));

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(m_file, false))
            {
                Sheet sheet = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single();
                Assert.Equal("Objects", sheet.Name.Value);
                var part = (WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id);
                string[][] rows = part.Worksheet.Descendants<Row>().Select(r => r.Elements<Cell>().Select(c => Text(document, c)).ToArray()).ToArray();
                Assert.Equal(new[] { "Name", "Area" }, rows[0]);
                Assert.Equal(new[] { "cell 1", "12.5" }, rows[1]);
                Assert.Equal(new[] { "cell 2", "7.25" }, rows[2]);
            }
        }

        [Fact]
        public void TextExport_OfATableWithRowHeaders_WritesAnEmptyCornerCell()
        {
            var page = new DataPage(1, 1, true, true) { PageName = "Objects" };
            page.setColumnHeader("Name", 0);
            page.setRowHeader("1", 0);
            page.setDataType(ExportDataTypes.String, 0);
            page.setValue("cell 1", 0, 0);
            var source = new DataSource();
            source.Items.Add(page);
            var job = new ExportJob(new ExportSettings { DataSource = source, Filename = m_file, Format = ExportFormatTypes.TextTab });

            Assert.Equal(JobResult.Success, JobRunner.RunSafe(job));
            Assert.Equal(new[] { "\tName", "1\tcell 1" }, File.ReadAllLines(m_file));
        }

        [Fact]
        public void ExcelExport_OfPagesWhoseNamesDifferOnlyInCase_GivesDistinctSheetNames()
        {
            var source = ObjectTable();
            var page = new DataPage(1, 1, true, false) { PageName = "objects" };
            page.setColumnHeader("Name", 0);
            page.setDataType(ExportDataTypes.String, 0);
            page.setValue("cell 3", 0, 0);
            source.Items.Add(page);
            var job = new ExportJob(new ExportSettings { DataSource = source, Filename = m_file, Format = ExportFormatTypes.ExcelXml });

            Assert.Equal(JobResult.Success, JobRunner.RunSafe(job));

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(m_file, false))
            {
                string[] names = document.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Select(sheet => sheet.Name.Value).ToArray();
                Assert.Equal(2, names.Length);
                Assert.False(string.Equals(names[0], names[1], StringComparison.OrdinalIgnoreCase));
            }
        }

        [Fact]
        public void ExcelExport_CancelledDuringTheFirstPage_LeavesNoFile()
        {
            var source = ObjectTable();
            var page = new DataPage(1, 1, true, false) { PageName = "Tracks" };
            page.setColumnHeader("Name", 0);
            page.setDataType(ExportDataTypes.String, 0);
            page.setValue("track 1", 0, 0);
            source.Items.Add(page);
            var cancel = new CancellationTokenSource();
            var monitor = new ProgressMonitor(cancel.Token);
            // The user cancels as soon as the first page reports progress.
            monitor.ProgressChanged += (sender, e) => { if (sender.WorkDone > 0) cancel.Cancel(); };

            new ExcelXmlExporter().SaveDataSource(new ExportSettings { DataSource = source, Filename = m_file, Format = ExportFormatTypes.ExcelXml }, monitor);

            Assert.True(monitor.IsCanceled);
            Assert.False(File.Exists(m_file));
        }

        [Fact]
        public void ExportDialog_OfAnEmptyTable_AsksNothingAndExportsNothing()
        {
            Assert.Null(ExcelExportUI.ExcelExportDialog.ShowExportDialog(new DataSource(), "objects"));
            Assert.Null(ExcelExportUI.ExcelExportDialog.ShowExportDialog(null, "objects"));
        }

        [Fact]
        public void ExportJob_OfAnUnknownFormat_FailsAndReportsTheError()
        {
            var handler = new RecordingErrorHandler();
            var job = new ExportJob(new ExportSettings { DataSource = ObjectTable(), Filename = m_file, Format = (ExportFormatTypes)42 }) { ErrorHandler = handler };

            Assert.Equal(JobResult.Failure, JobRunner.RunSafe(job));
            Assert.Contains("invalid Format", handler.Error.Message);
            Assert.False(File.Exists(m_file));
        }
    }
}
