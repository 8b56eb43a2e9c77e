/*
 * Writes rows as delimited text lines, using a delimiter chosen by the caller. The same kind of
 * state stack as the Excel writer enforces the document, page, row and cell nesting. Cells are
 * placed by writing delimiters before them, so skipped columns become empty fields, and
 * EndRow(int) pads a row out to a given column count. Pages go either into one file or, with
 * PagesAsFiles, each into its own file. In that case the first page uses the given path and later
 * pages add a sanitized, unique title to its name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ExcelExport.Exporter
{
    /// <summary>
    /// Writes structured text files like CSV or tabbed-delimited.
    /// Used to export a result set.
    /// </summary>
    class StructuredTextWriter : StructuredWriter
    {
        /// <summary>
        /// Apply escape sequences around strings
        /// </summary>
        readonly bool m_escapeString = true;

        readonly string m_delimiter;
        readonly string m_filename;
        /// <summary>
        /// Taken from the caller's settings, not from the copy, because Copy carries only
        /// PagesAsFiles.
        /// </summary>
        readonly IFormatProvider m_formatProvider;
        readonly StructuredWriterSettings m_settings;

        /// <summary>
        /// Open output file; with PagesAsFiles it is replaced on every page.
        /// </summary>
        StreamWriter m_writer;
        
        /// <summary>
        /// Column of the last cell started in the current row; -1 means no cell yet.
        /// </summary>
        int m_cellIndex = -1;

        enum State
        {
            None,
            StartDocument,
            StartPage,
            StartRow,
            StartCell 
        }

        Stack<State> m_states = new Stack<State>();

        public StructuredTextWriter(string filename, string delimiter, StructuredWriterSettings settings)
        {
            m_filename = filename;
            m_delimiter = delimiter;
            m_formatProvider = settings.Culture;
            m_settings = settings.Copy();
        }

        public override void EndCell()
        {
            // Nothing is written when a cell ends; separators are written before each cell
            // instead.
            CheckState(State.StartCell);

            m_states.Pop();
        }

        public override void EndDocument()
        {
            CheckState(State.StartDocument);

            m_states.Pop();

            // CloseWriter tolerates an already closed writer, which is the case when PagesAsFiles
            // closed it in EndPage.
            CloseWriter();
        }

        public override void EndPage()
        {
            CheckState(State.StartPage);

            m_states.Pop();

            // Closing here ends the page's file; clearing m_isFirstPage makes the next page derive
            // its own file name.
            if (m_settings.PagesAsFiles)
            {
                CloseWriter();
                // change output file for next page
                m_isFirstPage = false;
            }
        }

        public override void EndRow()
        {
            CheckState(State.StartRow);

            m_states.Pop();

            // Each row ends with the writer's line terminator.
            m_writer.WriteLine();
        }

        public override void EndRow(int numberOfColumns)
        {
            CheckState(State.StartRow);

            m_states.Pop();
            
            // make sure the csv file has all the commas for the full data lines (even if the cells are empty)
            // m_cellIndex is the last written column index
            int diff = m_cellIndex == -1 ? numberOfColumns - 1 : numberOfColumns - m_cellIndex - 1;
            // Example: 5 columns with the last cell at index 2 give 5 - 2 - 1 = 2 delimiters, as
            // in a;b;c;; while a row with no cells gets 4 delimiters, that is, five empty fields.
            for (int i = 0; i < diff; ++i)
            {
                m_writer.Write(m_delimiter);
            }
            m_writer.WriteLine();
        }

        public override void StartCell(CellStyle style)
        {
            // The style is ignored by this writer.
            StartCell(style, m_cellIndex + 1);
        }

        public override void StartCell(CellStyle style, int index)
        {
            CheckState(State.StartRow);

            m_states.Push(State.StartCell);

            // Delimiters are written before the cell: the first cell at index k gets k of them, a
            // later cell gets its index minus the last index. After index 1, index 4 writes 3
            // delimiters and leaves columns 2 and 3 empty.
            var colDelta = m_cellIndex == -1 ? index : index - m_cellIndex;
            for (int i = 0; i < colDelta; ++i)
            {
                m_writer.Write(m_delimiter);
            }

            m_cellIndex = index;
        }

        public override void StartDocument()
        {
            CheckState(State.None);

            m_states.Push(State.StartDocument);

            // Creates the parent directory of the output path if it is missing.
            var filedir = Directory.GetParent(m_filename);
            filedir.Create();

            // In single-file mode the file is opened once here; otherwise each StartPage opens
            // one.
            if (!m_settings.PagesAsFiles)
            {
                m_writer = CreateWriter(m_filename);
            }
        }

        public override void StartPage(string title)
        {
            CheckState(State.StartDocument);
            m_states.Push(State.StartPage);

            if (m_settings.PagesAsFiles)
            {
                var filename = CreatePageFileName(title);
                m_writer = CreateWriter(filename);
            }
        }

        public override void StartRow()
        {
            CheckState(State.StartPage);

            m_states.Push(State.StartRow);

            // Reset per row so that the first cell's delimiter count equals its index.
            m_cellIndex = -1;
        }

        public override void WriteValue(string value)
        {
            CheckState(State.StartCell);
            
            // With escaping on, null or empty values write nothing and all others are quoted.
            if (m_escapeString)
            {
                m_writer.Write(EscapeString(value));
            }
            else if (!string.IsNullOrEmpty(value))
            {
                m_writer.Write(value);
            }
        }

        public override void WriteValue(byte value)
        {
            CheckState(State.StartCell);
            // Numbers are formatted with the culture taken from the caller's settings.
            m_writer.Write(CSVConvert.ToString(value, m_formatProvider));
        }

        public override void WriteValue(int value)
        {
            CheckState(State.StartCell);
            m_writer.Write(CSVConvert.ToString(value, m_formatProvider));
        }

        public override void WriteValue(long value)
        {
            CheckState(State.StartCell);
            m_writer.Write(CSVConvert.ToString(value, m_formatProvider));
        }

        public override void WriteValue(double value)
        {
            CheckState(State.StartCell);
            m_writer.Write(CSVConvert.ToString((double?)value, m_formatProvider));
        }

        void CheckState(State requiredState)
        {
            if (Peek() != requiredState)
            {
                throw new InvalidOperationException(
                    string.Format("Writer must be in state {0}", requiredState));
            }
        }

        State Peek()
        {
            return m_states.Count > 0 ? m_states.Peek() : State.None;
        }

        string EscapeString(string value)
        {
            // Example: He said "hi" becomes "He said ""hi""", with inner quotes doubled inside
            // surrounding quotes.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            
            return @"""" + value.Replace( @"""", @"""""") + @"""";
        }

        /// <summary>
        /// Stays true until the first page ends with PagesAsFiles, so the first page's file is the
        /// given path.
        /// </summary>
        bool m_isFirstPage = true;
        /// <summary>
        /// Titles used by later page files; the set is created when first needed.
        /// </summary>
        ISet<string> m_usedPageFileNames;

        string CreatePageFileName(string title)
        {
            if (m_isFirstPage)
            {
                return m_filename;
            }

            if (string.IsNullOrEmpty(title))
            {
                title = "_";
            }

            var invalid = Path.GetInvalidFileNameChars();
            // Each invalid file-name character is replaced by "_", so "a/b" becomes "a_b".
            var validTitle = string.Join("_", title.Split(invalid));
            m_usedPageFileNames = m_usedPageFileNames ?? new HashSet<string>();
            var uniqueTitle = validTitle;
            int i = 1;
            // A repeated title gets a counter: "Data", then "Data1", then "Data2". The first
            // page's title is never recorded here.
            while (m_usedPageFileNames.Contains(uniqueTitle))
            {
                uniqueTitle = $"{validTitle}{i++}";
            }

            m_usedPageFileNames.Add(uniqueTitle);
            // Example: out.csv with page "Sales" becomes out_Sales.csv in the same directory.
            return Path.Combine(Path.GetDirectoryName(m_filename),
                Path.GetFileNameWithoutExtension(m_filename) + "_" + uniqueTitle +
                Path.GetExtension(m_filename));
        }

        void CloseWriter()
        {
            // The null check lets both EndPage and EndDocument call this.
            if (m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }
        }

        StreamWriter CreateWriter(string filename)
        {
            // Passing false overwrites any existing file; this constructor writes UTF-8 without a
            // byte order mark.
            return new StreamWriter(filename, false);
        }
    }
}
