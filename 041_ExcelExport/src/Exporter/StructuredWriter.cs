using System;
using System.Globalization;

namespace ExcelExport.Exporter
{
    /// <summary>
    /// Cell style
    /// Note that these styles are implementation specific so the view
    /// of a generated file may vary depending on the used file format.
    /// </summary>
    public enum CellStyle
    {
        /// <summary>
        /// Only Number and Header are treated differently by the Excel writer; the text writer
        /// ignores the style.
        /// </summary>
        Undefined,
        String,
        Number,
        Header,
        Comment,
        // The names the object export (097) writes its cells with.
        Text = String, NormalText = String, NormalNumber = Number, HeaderRowLeft = Header,
    }

    public class StructuredWriterSettings
    {
        /// <summary>
        /// Each page becomes a separate output file.
        /// </summary>
        public bool PagesAsFiles { get; set; }

        /// <summary>
        /// This sets the CSV list separator and the number format of the text output.
        /// </summary>
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;

        /// <summary>
        /// Culture is not copied; the copy keeps the invariant default.
        /// </summary>
        public StructuredWriterSettings Copy()
        {
            return new StructuredWriterSettings()
            {
                PagesAsFiles = PagesAsFiles,
            };
        }
    }

    /// <summary>
    /// Used to write strucuted data to a file in a certain file format.
    /// </summary>
    public abstract class StructuredWriter
    {
        /// <summary>
        /// Start a document (file).
        /// </summary>
        /// <seealso cref="EndDocument"/>
        public abstract void StartDocument();

        /// <summary>
        /// End a document (file).
        /// </summary>
        /// <seealso cref="StartDocument"/>
        public abstract void EndDocument();

        /// <summary>
        /// Start a new page. When page are supported by the file format
        /// each page is separated.
        /// </summary>
        /// <param name="title">Page name</param>
        /// <seealso cref="EndPage"/>
        public abstract void StartPage(string title);

        /// <summary>
        /// End a page.
        /// </summary>
        /// <seealso cref="StartPage(string)"/>
        public abstract void EndPage();

        /// <summary>
        /// Start a new row.
        /// </summary>
        /// <seealso cref="EndRow"/>
        public abstract void StartRow();

        /// <summary>
        /// End this row.
        /// </summary>
        /// <seealso cref="StartRow"/>
        public abstract void EndRow();

        /// <summary>
        /// End this row.
        /// </summary>
        /// <param name="numberOfColumns">the number of interpreted columns (e.g. column headers)</param>
        public abstract void EndRow(int numberOfColumns);

        /// <summary>
        /// Start a new cell with a certain style. Cells are automatically
        /// indexed in col and row. But start cell has an index parameter
        /// to override the auto counter start index.
        /// </summary>
        /// <param name="style">Cell style</param>
        public abstract void StartCell(CellStyle style);

        /// <summary>
        /// Start a new cell with a certain style. Cells are automatically
        /// indexed in col and row. But start cell has an index parameter
        /// to override the auto counter start index.
        /// </summary>
        /// <param name="style">Cell style</param>
        /// <param name="index">Cell index within the row</param>
        public abstract void StartCell(CellStyle style, int index);

        /// <summary>
        /// Write a comment.
        /// </summary>
        /// <param name="comment">Comment</param>
        public void WriteComment(string comment)
        {
            StartCell(CellStyle.Comment);
            WriteValue(comment);
            EndCell();
        }

        /// <summary>
        /// Write a string value
        /// </summary>
        /// <param name="value">String value</param>
        public abstract void WriteValue(string value);

        /// <summary>
        /// Write a string cell
        /// </summary>
        /// <param name="value">Cell value</param>
        public void WriteCell(string value)
        {
            StartCell(CellStyle.String);
            WriteValue(value);
            EndCell();
        }

        /// <summary>
        /// Write a 8 Bit integer value
        /// </summary>
        /// <param name="value">byte value</param>
        public abstract void WriteValue(byte value);

        /// <summary>
        /// Write a byte cell
        /// </summary>
        /// <param name="value">Cell value</param>
        public void WriteCell(byte value)
        {
            StartCell(CellStyle.Number);
            WriteValue(value);
            EndCell();
        }

        /// <summary>
        /// Write a 32 Bit integer value
        /// </summary>
        /// <param name="value">Integer value</param>
        public abstract void WriteValue(int value);

        /// <summary>
        /// Write a integer cell
        /// </summary>
        /// <param name="value">Cell value</param>
        public void WriteCell(int value)
        {
            StartCell(CellStyle.Number);
            WriteValue(value);
            EndCell();
        }

        /// <summary>
        /// Write a 64 Bit integer value
        /// </summary>
        /// <param name="value">Integer value</param>
        public abstract void WriteValue(long value);

        /// <summary>
        /// Write a integer cell
        /// </summary>
        /// <param name="value">Cell value</param>
        public void WriteCell(long value)
        {
            StartCell(CellStyle.Number);
            WriteValue(value);
            EndCell();
        }

        /// <summary>
        /// Write a double value
        /// </summary>
        /// <param name="value">Double value</param>
        public abstract void WriteValue(double value);

        /// <summary>
        /// Virtual so that the Excel writer can route NaN and infinity to string cells.
        /// </summary>
        public virtual void WriteCell(double value)
        {
            StartCell(CellStyle.Number);
            WriteValue(value);
            EndCell();
        }

        /// <summary>
        /// End this cell 
        /// </summary>
        /// <seealso cref="StartCell(CellStyle)"/>
        public abstract void EndCell();

        protected StructuredWriter()
        {
        }
        
        /// <summary>
        /// Builds the writer for a format. Null settings fall back to the defaults: the invariant
        /// culture and a single file.
        /// </summary>
        public static StructuredWriter Create(string filename, 
            ExportFormatTypes format,
            StructuredWriterSettings settings = null)
        {
            settings = settings ?? new StructuredWriterSettings();
            switch (format)
            {
                case ExportFormatTypes.CSV:
                    {
                        // With the invariant culture the list separator is a comma; some cultures
                        // use ";" instead.
                        return new StructuredTextWriter(filename,
                            settings.Culture.TextInfo.ListSeparator, // use list separator only (= "," in en-US)
                            settings);
                    }
                case ExportFormatTypes.ExcelXml:
                        return new StructuredExcelWriter(filename, settings);
                case ExportFormatTypes.TextTab:
                        return new StructuredTextWriter(filename, "\t", settings);
                default:
                    // Unknown formats throw.
                    throw new ArgumentException("format");
            }
        }
    }
}
