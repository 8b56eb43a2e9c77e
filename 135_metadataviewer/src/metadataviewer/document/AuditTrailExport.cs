/*
 * Exports a document's audit trail to a Word .docx file that NPOI builds in memory. Export loads
 * the last dialog choices from preferences and shows the dialog; on OK it runs the export, saves
 * the choices and can open the result. RunExport wraps RunExportCore in a retry loop for I/O
 * failures. RunExportCore checks its input, writes a centered header, writes one block per audit
 * trail entry through WriteEntry, and then saves the file. The static writtenFileName carries the
 * saved path from RunExportCore back to Export, so it must be cleared before each run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using calnera.browser;
using static calnera.BrowserUI;
using static calnera.Browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using imagecore.interop;
using metadataviewer.dialogs;
using Microsoft.Extensions.Logging;
using NPOI.XWPF.UserModel;
using Vision.Wpf.Controls;
using ParagraphAlignment = NPOI.XWPF.UserModel.ParagraphAlignment;
using Document = calnera.browser.Document;
using AuditTrailExportDialog = calnera.browser.AuditTrailExportDialog;

namespace metadataviewer.document
{
    public class AuditTrailExport
    {
        /// <summary>
        /// Path of the last written file; it is set only after docx.Write completes, and Export
        /// reads it to decide whether to open a file and which one.
        /// </summary>
        private static string writtenFileName;

        public static void Export(Document document)
        {
            using (var dialog = new AuditTrailExportDialog() { Document = document })
            {
                // The dialog opens with the previous choices because they are loaded before it is
                // shown.
                RestoreSettings(dialog.Settings);

                if (WindowManager.showDialog(dialog) != DialogResult.OK)
                {
                    return;
                }

                // Clearing the path first means a failed or cancelled export leaves it null, so an
                // earlier export's file is not opened again.
                writtenFileName = null;
                RunExport(document, dialog.Settings);
                // The choices are saved once the dialog was confirmed, whether or not the export
                // succeeded.
                SaveSettings(dialog.Settings);

                // The result is opened only if the export wrote a file; a failed launch is logged
                // and reported but never thrown.
                if (dialog.Settings.OpenResult && writtenFileName != null)
                {
                    try
                    {
                        // The path actually written by RunExportCore is opened, including any
                        // appended ".docx".
                        Process.Start(new ProcessStartInfo() { FileName = writtenFileName, UseShellExecute = true });
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(typeof(AuditTrailExport)).Error("Error while opening export result.", ex);
                        MessageBox.Show("Could not open export result", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the four dialog options under the "InfoView.AuditTrailExportSettings" node. The
        /// key names must match those that RestoreSettings reads, and the target file name is not
        /// stored.
        /// </summary>
        private static void SaveSettings(AuditTrailExportSettings settings)
        {
            var preferencesNode = PreferencesService.getPreferencesRootNode("InfoView.AuditTrailExportSettings");
            preferencesNode.setBoolean("Details", settings.ExportDetails);
            preferencesNode.setBoolean("Time", settings.ExportTime);
            preferencesNode.setBoolean("User", settings.ExportUserName);
            preferencesNode.setBoolean("OpenResult", settings.OpenResult);
        }

        /// <summary>
        /// The defaults apply on first use: time and open-result are on, details and user name are
        /// off.
        /// </summary>
        private static void RestoreSettings(AuditTrailExportSettings settings)
        {
            var preferencesNode = PreferencesService.getPreferencesRootNode("InfoView.AuditTrailExportSettings");
            settings.ExportDetails = preferencesNode.getBoolean("Details", false);
            settings.ExportTime = preferencesNode.getBoolean("Time", true);
            settings.ExportUserName = preferencesNode.getBoolean("User", false);
            settings.OpenResult = preferencesNode.getBoolean("OpenResult", true);
        }


        /// <summary>
        /// Runs RunExportCore until it succeeds or the user cancels. An IOException shows a
        /// Retry/Cancel box, and Retry rebuilds and rewrites the whole document. Any other
        /// exception leaves the loop through the outer catch, which logs it and shows a general
        /// error. This includes the argument checks in RunExportCore.
        /// </summary>
        private static void RunExport(Document document, AuditTrailExportSettings settings)
        {
            try
            {
                var retry = true;
                while (retry)
                {
                    try
                    {
                        RunExportCore(document, settings);
                        retry = false;
                    }
                    catch (IOException ex)
                    {
                        string messageBoxText;
                        int hr = Marshal.GetHRForException(ex);
                        // The HRESULT singled out here gets the message that the file is open
                        // elsewhere and is not logged. Every other I/O error is logged with its
                        // HRESULT before the user is asked.
                        if (hr == unchecked((int)0x80070020))
                        {
                            messageBoxText =
                                $"The audit trail could not be exported because '{settings.TargetFileName}' is opened in another application. " +
                                $"Close the file everywhere else before you retry.";
                        }
                        else
                        {
                            messageBoxText = $"Error while writing to file: {ex.Message}";
                            LogManager.GetLogger(typeof(AuditTrailExport)).ErrorFormat("Error while exporting audit trail to '{0}', HRESULT: {1}, Exception: {2}", settings.TargetFileName, hr, ex.ToString());
                        }
                        // Cancel ends the loop; Retry keeps retry true, so RunExportCore runs
                        // again.
                        if (DialogResult.Cancel == MessageBox.Show(messageBoxText, "Export Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error))
                        {
                            retry = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(AuditTrailExport)).Error($"AuditTrailExport failed for '{document.getFilePath()}'", ex);
                MessageBox.Show($"Error while exporting the audit trail. If this error persists, please let us know: {Product.SupportMail}", "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Builds the complete document before the target file is touched, so the file is opened
        /// only for the final write. A container that is not a SisImageContainer makes the cast
        /// null, and the resulting exception reaches RunExport's general handler.
        /// </summary>
        private static void RunExportCore(Document document, AuditTrailExportSettings settings)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (string.IsNullOrWhiteSpace(settings.TargetFileName))
            {
                throw new ArgumentException("The TargetFileName property must be valid.", nameof(settings));
            }

            var docx = new XWPFDocument();
            SetMetadata(docx, document);
            WriteHeader(docx, document);

            var sisImageContainer = document.ImageContainer as SisImageContainer;
            var auditTrailHandler = new AuditTrailEntryHandler(sisImageContainer.ImageStack);

            foreach (var id in auditTrailHandler.getEntryIds())
            {
                var atEntry = auditTrailHandler.getEntryById(id);
                WriteEntry(atEntry, docx, settings);
            }

            // GetFullPath resolves a relative name against the current directory. The extension
            // check ignores case, so "trail" becomes "trail.docx" while "Trail.DOCX" is kept.
            var fileName = Path.GetFullPath(settings.TargetFileName);
            if (!fileName.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".docx";
            }

            // FileMode.Create overwrites an existing file. A file held open elsewhere raises the
            // IOException that RunExport handles.
            using (var fileStream = new FileStream(fileName, FileMode.Create))
            {
                docx.Write(fileStream);
            }
            writtenFileName = fileName;
        }

        private static void SetMetadata(XWPFDocument docx, Document document)
        {
            docx.GetProperties().CoreProperties.Creator = Product.GetApplicationName();
            docx.GetProperties().CoreProperties.Title = $"Audit Trail Export for: {document.getFileName()}";
        }

        /// <summary>
        /// Appends a paragraph to the body and formats it with the overload below. It returns the
        /// paragraph so callers can set more, such as indentation.
        /// </summary>
        private static XWPFParagraph WriteParagraph(string text, XWPFDocument docx, ParagraphAlignment align = ParagraphAlignment.LEFT, bool bold = false, int fontSize = 11, int spaceAfter = -1)
        {
            XWPFParagraph paragraph = docx.CreateParagraph();
            WriteParagraph(paragraph, text, align, bold, fontSize, spaceAfter);
            return paragraph;
        }

        /// <summary>
        /// Formats an existing paragraph, such as a table cell's first paragraph, and adds one run
        /// with the text. A spaceAfter of -1 or less leaves the paragraph's spacing as it is. A
        /// null text yields an empty run through the string interpolation.
        /// </summary>
        private static void WriteParagraph(XWPFParagraph paragraph, string text, ParagraphAlignment align = ParagraphAlignment.LEFT, bool bold = false, int fontSize = 11, int spaceAfter = -1)
        {
            paragraph.Alignment = align;

            if (spaceAfter > -1)
            {
                paragraph.SpacingAfter = spaceAfter;
            }

            XWPFRun run = paragraph.CreateRun();
            run.SetText($"{text}" ?? string.Empty);
            run.FontSize = fontSize;
            run.IsBold = bold;
        }


        /// <summary>
        /// Writes a 22-point bold title, a line with the UTC creation time and application name,
        /// and the document's full path. An empty paragraph follows as a gap before the first
        /// entry.
        /// </summary>
        private static void WriteHeader(XWPFDocument docx, Document document)
        {
            WriteParagraph("Audit Trail Export", docx, align: ParagraphAlignment.CENTER, bold: true, fontSize: 22);
            WriteParagraph($"created on {GetOutputDate(DateTime.UtcNow)} by {Product.GetApplicationName()}", docx, align: ParagraphAlignment.CENTER, bold: false, fontSize: 11, spaceAfter: -1);
            WriteParagraph($"File: {document.getFilePath()}", docx, align: ParagraphAlignment.CENTER, bold: false, fontSize: 11);
            WriteParagraph("", docx);
        }

        /// <summary>
        /// Converts to UTC and formats with the "r" pattern (RFC 1123, ending in "GMT").
        /// ToUniversalTime treats a value of unspecified kind as local time.
        /// </summary>
        private static string GetOutputDate(DateTime datetime)
        {
            return datetime.ToUniversalTime().ToString("r");
        }

        /// <summary>
        /// Writes a bold operation heading and an optional user/time line. With details on, it also
        /// writes a property table and a changed-values table. Each table appears only if it has
        /// rows and is followed by an empty paragraph.
        /// </summary>
        public static void WriteEntry(AuditTrailEntry entry, XWPFDocument docx, AuditTrailExportSettings settings)
        {
            WriteParagraph(entry.Operation, docx, bold: true, spaceAfter: 1).IndentationLeft = -250;

            var timeString = string.Empty;
            if (settings.ExportUserName)
            {
                timeString = $"User name: {entry.User}";
            }
            if (settings.ExportTime)
            {
                // The comma is added only when the user name came first. With both options on the
                // line reads "User name: X, Modification time: ...", and with time only it starts
                // at "Modification time:". With both off the string stays empty and no paragraph
                // is written.
                timeString += $"{(settings.ExportUserName ? ", " : "")}Modification time: {GetOutputDate(entry.Time)}";
            }

            if (!string.IsNullOrWhiteSpace(timeString))
            {
                WriteParagraph(timeString, docx, ParagraphAlignment.LEFT, bold: false);
            }

            if (settings.ExportDetails)
            {
                if (entry.Properties.Any())
                {
                    // The count covers data rows only, and the helper adds the header row. Three
                    // properties give a four-row table, and rows 1 to 3 get the key/value pairs.
                    var table = CreateTableWithHeader(docx, entry.Properties.Count(), "Property", "Value");
                    var rowIdx = 1; // skip header
                    foreach (var property in entry.Properties)
                    {
                        var row = table.Rows[rowIdx++];
                        WriteParagraph(row.GetCell(0).Paragraphs[0], property.Key, bold: false, spaceAfter: 1);
                        WriteParagraph(row.GetCell(1).Paragraphs[0], property.Value, bold: false, spaceAfter: 1);
                    }
                    WriteParagraph("", docx, bold: false, spaceAfter: 1);
                }

                if (entry.ChangedValues.Any())
                {
                    var table = CreateTableWithHeader(docx, entry.ChangedValues.Count, "Changed Property", "Old Value", "New Value");
                    var rowIdx = 1; // skip header
                    foreach (var value in entry.ChangedValues)
                    {
                        var row = table.Rows[rowIdx++];
                        WriteParagraph(row.GetCell(0).Paragraphs[0], value.Name, bold: false, spaceAfter: 1);
                        WriteParagraph(row.GetCell(1).Paragraphs[0], value.OldValue, bold: false, spaceAfter: 1);
                        WriteParagraph(row.GetCell(2).Paragraphs[0], value.NewValue, bold: false, spaceAfter: 1);
                    }
                    WriteParagraph("", docx, bold: false, spaceAfter: 1);
                }
            }
        }

        /// <summary>
        /// Creates one header row plus dataRowCount rows, with one column per name. It draws thin
        /// borders in borderColor on all outer edges and inner lines, and writes each column name
        /// centered and bold on headerBackgroundColor. Data cells are left empty for the caller,
        /// which fills each cell's first paragraph.
        /// </summary>
        private static XWPFTable CreateTableWithHeader(XWPFDocument docx, int dataRowCount, params string[] columnNames)
        {
            var headerBackgroundColor = "E0E0E0";
            var borderColor = "C0C0C0";
            var table = docx.CreateTable(dataRowCount + 1, columnNames.Length);
            table.Width = 4700;
            table.SetInsideHBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);
            table.SetInsideVBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);
            table.SetLeftBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);
            table.SetRightBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);
            table.SetTopBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);
            table.SetBottomBorder(XWPFTable.XWPFBorderType.SINGLE, 1, 0, borderColor);

            for (var i = 0; i < columnNames.Length; i++)
            {
                var cell = table.Rows[0].GetCell(i);
                cell.SetColor(headerBackgroundColor);
                WriteParagraph(cell.Paragraphs[0], columnNames[i], align: ParagraphAlignment.CENTER, bold: true, spaceAfter: 1);
            }

            return table;
        }
    }
}
