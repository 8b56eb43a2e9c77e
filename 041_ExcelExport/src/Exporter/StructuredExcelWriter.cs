/*
 * Writes tabular data into an .xlsx workbook through the Open XML SDK, streaming each worksheet
 * instead of building it in memory. A stack of states enforces the call nesting: StartDocument,
 * then for each page StartPage, StartRow, StartCell, a WriteValue, EndCell, EndRow and EndPage,
 * and finally EndDocument. Each page streams its own worksheet part as it is written, but the
 * matching Sheet entries only accumulate in a list. The workbook part that lists them is written
 * once, in EndDocument. Cell references come from a row counter kept per page and a column index
 * kept per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FontElement = DocumentFormat.OpenXml.Spreadsheet.Font;
using System.Xml;

namespace ExcelExport.Exporter
{
    /// <summary>
    /// Nesting levels pushed onto the writer's state stack; None stands for an empty stack and is
    /// never pushed.
    /// </summary>
    enum ExcelWriterState
    {
        None,
        StartDocument,
        StartPage,
        StartRow,
        StartCell
    }

    class StructuredExcelWriter : StructuredWriter
    {
        /// <summary>
        /// Maximum allowed cell length is 32767
        /// </summary>
        const int MAX_CELL_LENGTH = 32767;

        /// <summary>
        /// Index into the cell format list built by AddStyles; entry 1 is the format that uses the
        /// bold font.
        /// </summary>
        const string STYLE_HEADER = "1";

        string m_filename;
        /// <summary>
        /// Open package between StartDocument and EndDocument; null before and after.
        /// </summary>
        SpreadsheetDocument m_document;
        /// <summary>
        /// Sheet entries collected in page order and written into the workbook part by EndDocument;
        /// their count also yields the next SheetId and the default page name.
        /// </summary>
        List<Sheet> m_sheets;

        /// <summary>
        /// Streams the current worksheet part; open from StartPage until EndPage closes SheetData
        /// and Worksheet.
        /// </summary>
        OpenXmlWriter m_pageWriter;
        /// <summary>
        /// 1-based number of the last row started on the current page; reset to 0 by each
        /// StartPage.
        /// </summary>
        uint m_rowIndex;
        /// <summary>
        /// Zero-based column of the current or last cell in the row; -1 right after StartRow, so
        /// auto-indexed cells start at column A.
        /// </summary>
        int m_cellIndex;

        /// <summary>
        /// Top entry is the innermost open element; CheckState compares only the top.
        /// </summary>
        Stack<ExcelWriterState> m_states = new Stack<ExcelWriterState>();

        /// <summary>
        /// Only stores the path; the file itself is created by StartDocument.
        /// </summary>
        public StructuredExcelWriter(string filename, StructuredWriterSettings settings)
        {
            m_filename = filename;
        }

        public override void StartDocument()
        {
            // Allowed only on an empty stack.
            CheckState(ExcelWriterState.None);

            // With auto-save on, parts are written back to the file when the package is closed.
            m_document = SpreadsheetDocument.Create(m_filename, SpreadsheetDocumentType.Workbook, true);
            m_document.AddWorkbookPart();
            m_sheets = new List<Sheet>();

            // The stylesheet is added once per document so that header cells can refer to its
            // format 1.
            AddStyles();

            m_states.Push(ExcelWriterState.StartDocument);
        }

        public override void EndDocument()
        {
            // Runs without a state check; when no document was started, both blocks are skipped.
            // The workbook element comes last because it must list every Sheet created by
            // StartPage.
            if (m_document != null)
            {
                OpenXmlWriter writer;
                writer = OpenXmlWriter.Create(m_document.WorkbookPart);

                writer.WriteStartElement(new Workbook());
                writer.WriteStartElement(new Sheets());
                foreach (var sheet in m_sheets)
                {
                    writer.WriteElement(sheet);
                }
                writer.WriteEndElement(); // Sheets
                writer.WriteEndElement(); // Workbook
                writer.Close();
                
                // Close saves the package; the block below disposes it and clears the fields so
                // the writer holds no document.
                m_document.Close();
            }

            if (m_document != null)
            {
                m_document.Dispose();
                m_document = null;
                m_sheets = null;
            }
        }

        static char[] InvalidCharacters = new[] { '\\', '/', '*', '[', ']', ':', '?' };

        /// <summary>
        /// Turns a requested title into a legal, unique sheet name. It reads m_sheets, so it can
        /// only run after StartDocument.
        /// </summary>
        public string ValidatePageTitle(string title)
        {
            // The title goes through three steps in order: invalid characters are dropped
            // ("Q1/Q2*" becomes "Q1Q2"), the result is cut to 31 characters, and a suffix is added
            // while a clash remains.
            string pagename = title;
            if (string.IsNullOrWhiteSpace(pagename))
            {
                // Blank or whitespace titles on the third page, for example, become "sheet 3",
                // since two sheets already exist.
                pagename = string.Format("sheet {0}", m_sheets.Count + 1);
            }

            // Excel page names have some restrictions:
            // 1. Must be no longer than 31 characters
            // 2. Can't contain '\', '/', '*', '[', ']', ':', '?'
            // 3. Must be unique within the document
            
            // remove invalid characters first
            pagename = string.Join(string.Empty, pagename.Split(InvalidCharacters));

            // remove extra characters
            pagename = CheckLength(pagename, 31);

            // ensure name is unique
            int appendNumber = 1;
            // Sheet names are compared case-insensitively here. Each retry trims the base so base
            // plus suffix stays within 31 characters. "Data" clashing becomes "Data_2", then
            // "Data_2_3", since the suffix is appended to the previous attempt.
            while (m_sheets.Any(x => string.Equals(x.Name?.Value, pagename, StringComparison.OrdinalIgnoreCase)))
            {
                string append = "_" + (++appendNumber).ToString();
                pagename = CheckLength(pagename, 31 - append.Length) + append;
            }

            return pagename;
        }

        public override void StartPage(string title)
        {
            // Requires StartDocument on top, so the previous page must have been ended first.
            CheckState(ExcelWriterState.StartDocument);

            var pagename = ValidatePageTitle(title);

            var sheetPart = m_document.WorkbookPart.AddNewPart<WorksheetPart>();

            // Each page gets its own worksheet part. The Sheet entry links to it through the
            // part's relationship id and takes the next 1-based SheetId, so the first page gets 1.
            Sheet sheet = new Sheet()
            {
                Name = pagename,
                SheetId = (uint)m_sheets.Count + 1,
                Id = m_document.WorkbookPart.GetIdOfPart(sheetPart)
            };
            m_sheets.Add(sheet);

            m_states.Push(ExcelWriterState.StartPage);

            // Worksheet and SheetData are left open so rows can be streamed until EndPage closes
            // them.
            m_pageWriter = OpenXmlWriter.Create(sheetPart);
            m_pageWriter.WriteStartDocument(true);
            m_pageWriter.WriteStartElement(new Worksheet());

            m_pageWriter.WriteStartElement(new SheetData());

            // Reset so the first StartRow numbers its row 1.
            m_rowIndex = 0;
        }

        public override void EndPage()
        {
            CheckState(ExcelWriterState.StartPage);

            // Closes the two elements opened by StartPage, innermost first; closing the writer
            // flushes the worksheet part.
            m_pageWriter.WriteEndElement();  // SheetData
            m_pageWriter.WriteEndElement();  // Worksheet
            m_pageWriter.Close();
            m_pageWriter = null;

            // Pops StartPage, leaving StartDocument on top for the next page or for EndDocument.
            m_states.Pop();
        }

        public override void StartRow()
        {
            CheckState(ExcelWriterState.StartPage);

            // Reset per row so auto-indexed cells restart at column A.
            m_cellIndex = -1;
            // Row numbers are written explicitly and grow by one per call, starting at 1.
            m_pageWriter.WriteStartElement(new Row()
            {
                RowIndex = ++m_rowIndex
            });

            m_states.Push(ExcelWriterState.StartRow);
        }

        public override void EndRow()
        {
            CheckState(ExcelWriterState.StartRow);

            m_pageWriter.WriteEndElement();  // Row

            m_states.Pop();
        }

        public override void EndRow(int numberOfColumns)
        {
            // EndRow not relevant to Excel writer
            EndRow();
        }

        public override void StartCell(CellStyle style)
        {
            // Auto-index: after a cell at column 2 (C), the next call writes at column 3 (D).
            StartCell(style, ++m_cellIndex);
        }

        public override void StartCell(CellStyle style, int index)
        {
            // Cells can only be opened directly inside a row, so the previous cell must be ended
            // first.
            CheckState(ExcelWriterState.StartRow);

            string type;
            string styleIndex = null;
            // Number maps to the numeric cell type. Header and every other style, including
            // Comment and Undefined, store text, and Header also takes the bold format.
            switch (style)
            {
                case CellStyle.Number:
                    type = "n";  // numeric
                    break;
                case CellStyle.Header:
                    type = "str";
                    styleIndex = STYLE_HEADER;
                    break;
                default:
                    type = "str";  // string value
                    break;
            }

            // An explicit index also moves the auto counter, so a later StartCell(style) continues
            // after it.
            m_cellIndex = index;

            var cell = new Cell();
            // Example: column index 27 on row 3 gives the reference "AB3".
            cell.CellReference = IntToColumnId(m_cellIndex) + m_rowIndex.ToString();
            // The t attribute sets the value type Excel reads; s, set only for headers, points at
            // cell format 1 from AddStyles.
            cell.SetAttribute(new OpenXmlAttribute("t", null, type));
            if (styleIndex != null)
            {
                cell.SetAttribute(new OpenXmlAttribute("s", null, styleIndex));
            }

            // Only the start tag is written here; WriteValue adds the value and EndCell writes the
            // end tag.
            m_pageWriter.WriteStartElement(cell);

            m_states.Push(ExcelWriterState.StartCell);
        }

        public override void EndCell()
        {
            CheckState(ExcelWriterState.StartCell);

            m_pageWriter.WriteEndElement();  // Cell

            m_states.Pop();
        }

        public override void WriteCell(double value)
        {
            // NaN and the infinities have no numeric cell form, so they are stored as text;
            // XmlConvert renders them as "NaN", "INF" or "-INF".
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                StartCell(CellStyle.String);
                WriteValue(value);
                EndCell();
            }
            else
            {
                StartCell(CellStyle.Number);
                WriteValue(value);
                EndCell();
            }
        }

        public override void WriteValue(string value)
        {
            CheckState(ExcelWriterState.StartCell);

            if (value != null)
            {
                // Text longer than the cell limit is cut to its first 32767 characters.
                string text = CheckLength(value, MAX_CELL_LENGTH);
                m_pageWriter.WriteElement(new CellValue(text));
            }
            else
            {
                // Null still writes an empty value element so the cell is present.
                m_pageWriter.WriteElement(new CellValue(string.Empty));
            }
        }

        public override void WriteValue(byte value)
        {
            CheckState(ExcelWriterState.StartCell);

            // XmlConvert formats by XML schema rules, independent of the current culture, so 1.5
            // is written as "1.5" in every locale.
            string text = XmlConvert.ToString(value);
            m_pageWriter.WriteElement(new CellValue(text));
        }

        public override void WriteValue(int value)
        {
            CheckState(ExcelWriterState.StartCell);

            string text = XmlConvert.ToString(value);
            m_pageWriter.WriteElement(new CellValue(text));
        }

        public override void WriteValue(long value)
        {
            CheckState(ExcelWriterState.StartCell);

            string text = XmlConvert.ToString(value);
            m_pageWriter.WriteElement(new CellValue(text));
        }

        public override void WriteValue(double value)
        {
            CheckState(ExcelWriterState.StartCell);

            string text = XmlConvert.ToString(value);
            m_pageWriter.WriteElement(new CellValue(text));
        }

        ExcelWriterState Peek()
        {
            // An empty stack reads as None, which is the state StartDocument requires.
            return m_states.Count > 0 ? m_states.Peek() : ExcelWriterState.None;
        }

        void CheckState(ExcelWriterState requiredState)
        {
            // Only the top of the stack is compared, so each method accepts exactly one preceding
            // state.
            if (Peek() != requiredState)
            {
                throw new InvalidOperationException(
                    string.Format("Writer must be in state {0}", requiredState));
            }
        }

        string CheckLength(string text, int length)
        {
            // Returns the text unchanged when it fits; with a length of 31, a 40-character name
            // keeps its first 31 characters.
            if (text.Length <= length)
            {
                return text;
            }
            else
            {
                return text.Substring(0, length);
            }
        }

        /// <summary>
        /// Builds a minimal stylesheet: fonts 0 (regular) and 1 (bold), one empty fill and border,
        /// and cell formats 0 (default) and 1 (bold header).
        /// </summary>
        void AddStyles()
        {
            var stylesPart = m_document.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            Stylesheet stylesheet = new Stylesheet();

            Fonts fonts = new Fonts(new FontElement(), new FontElement(new Bold()))
            {
                // Each Count must equal the number of children listed.
                Count = 2U
            };

            Fills fills = new Fills(new Fill(new PatternFill()
            {
                PatternType = PatternValues.None
            }))
            {
                Count = 1U
            };

            Borders borders = new Borders(new Border(
                new LeftBorder(),
                new RightBorder(),
                new TopBorder(),
                new BottomBorder(),
                new DiagonalBorder()))
            {
                Count = 1U
            };

            CellFormat defaultCellFormat = new CellFormat()
            {
                FontId = 0U,
                FillId = 0U,
                BorderId = 0U,
            };

            // This is format 1, the one STYLE_HEADER selects.
            CellFormat headerCellFormat = new CellFormat()
            {
                FontId = 1U,
                FillId = 0U,
                BorderId = 0U,
            };

            CellFormats cellFormats = new CellFormats(
                defaultCellFormat,
                headerCellFormat
            )
            {
                Count = 2,
            };

            CellStyleFormats cellStyles = new CellStyleFormats(
                new CellFormat
                {
                    FontId = 0U,
                    FillId = 0U,
                    BorderId = 0U,
                })
            {
                Count = (UInt32Value)1U,
            };

            var cellStyle = new CellStyles(new DocumentFormat.OpenXml.Spreadsheet.CellStyle()
            {
                Name = "Standard",
                FormatId = (UInt32Value)0U
            })
            {
                Count = (UInt32Value)1U
            };

            // Children are appended in the order the SpreadsheetML schema requires: fonts, fills,
            // borders, cell style formats, cell formats, cell styles.
            stylesheet.Append(fonts);
            stylesheet.Append(fills);
            stylesheet.Append(borders);
            stylesheet.Append(cellStyles);
            stylesheet.Append(cellFormats);
            stylesheet.Append(cellStyle);
            stylesPart.Stylesheet = stylesheet;
            // Save writes the stylesheet into its part now, not when the package closes.
            stylesPart.Stylesheet.Save();
        }

        /// <summary>
        /// Converts a zero-based column index to Excel letters: 0 to 25 give one letter, 26 to 701
        /// two, and 702 to 18277 three; any other index throws.
        /// </summary>
        static string IntToColumnId(int i0)
        {
            // https://stackoverflow.com/a/14809186
            char c;
            if (i0 <= 25 && i0 >= 0)
            {
                c = (char)(65 + i0);
                return c.ToString();
            }
            if (i0 <= 701 && i0 >= 26)
            {
                // Example: 27 gives i = 1, first 0 and second 1, hence "AB"; 701 gives "ZZ".
                int i = i0 - 26;
                int first = i / 26;
                int second = i % 26;
                c = (char)(65 + first);
                var firstLetter = new ReadOnlySpan<char>(new[] { c });
                char secondChar = (char)(65 + second);
                return string.Concat(firstLetter.ToString(), new ReadOnlySpan<char>(new[] { secondChar }).ToString());
            }
            if (i0 <= 18277 && i0 >= 702)
            {
                // Example: 702 gives "AAA", and 18277 gives i = 17575, first 25, rem 675, second
                // 25 and third 25, hence "ZZZ".
                int i = i0 - 702;
                int first = i / 676;
                int rem = i % (26 * 26);
                int second = rem / 26;
                int third = rem % 26;
                char firstChar = (char)(65 + first);
                var firstLetter = new ReadOnlySpan<char>(new[] { firstChar });
                char secondChar = (char)(65 + second);
                var secondLetter = new ReadOnlySpan<char>(new[] { secondChar });
                char thirdChar = (char)(65 + third);
                var thirdLetter = new ReadOnlySpan<char>(new[] { thirdChar });
                return string.Concat(firstLetter.ToString(), secondLetter.ToString(), thirdLetter.ToString());
            }

            // Negative indexes and those past ZZZ land here; the exception message is the index
            // itself.
            throw new ArgumentOutOfRangeException(i0.ToString());
        }
    }
}
