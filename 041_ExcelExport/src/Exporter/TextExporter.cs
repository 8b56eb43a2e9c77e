/*
 * Writes every page as delimited text into one file. TextExporter separates fields with tabs and
 * leaves strings as they are, while CSVExporter uses the culture's list separator and quotes
 * strings. Each page may start with a header line and then gets one line per row, with numbers
 * formatted through CSVConvert in the configured culture. Pages follow each other in the same file
 * with no separator line between them.
 */
using System;
using System.Globalization;
using System.IO;
using calnera.ImageAbstraction;

namespace ExcelExport.Exporter
{
    public class TextExporter : ExporterBase
    {
        protected CultureInfo Culture { get; private set; }
        public const string FileTypeFilter = "Text (tab-separated) (*.txt)|*.txt";
        public const string Extension = ".txt";

        private StreamWriter m_writer;

        protected string Delimiter
        {
            get; set;
        }

        public TextExporter( CultureInfo culture )
        {
            Culture = culture;
            Delimiter = "\t";
        }

        protected override void InitIO()
        {
            Close( null );
            // Creates the target folder if it is missing; File.CreateText then replaces any
            // existing file.
            Directory.GetParent( Settings.Filename ).Create();
            m_writer = File.CreateText( Settings.Filename );
        }

        protected override void Cancel()
        {
            // Deleting after closing removes the partly written file, so a cancelled export leaves
            // no output.
            Close( null );
            File.Delete( Settings.Filename );
        }

        protected override void Close( IProgressMonitor monitor )
        {
            if(m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }
        }

        protected override void AddDataPage( int pageIdx, IDataPage dataPage, IProgressMonitor monitor )
        {
            var delimiter = Delimiter;
            var writer = m_writer;
            var hasHeader = dataPage.HasColumnHeaders;
            var hasRowHeader = dataPage.HasRowHeaders;
            // Delimiters go only between fields and never after the last one; with zero columns
            // this is -1, so no delimiter is written.
            var lastColumnIdx = dataPage.ColumnCount - 1;
            if(hasHeader)
            {
                if(hasRowHeader)
                {
                    // The corner cell above the row headers is left empty.
                    var header = string.Empty;
                    writer.Write( header );
                    if(dataPage.ColumnCount > 0)
                        writer.Write( delimiter );
                }

                for(int column = 0; column < dataPage.ColumnCount; column ++ )
                {
                    var header = AsText( dataPage.GetColumnHeader( column ) );
                    writer.Write( header );
                    if(column < lastColumnIdx)
                        writer.Write( delimiter );
                }

                // A header line with neither row headers nor columns would be empty, so no line
                // break is written for it.
                if(hasRowHeader || dataPage.ColumnCount > 0)
                    writer.WriteLine();
            }

            monitor.BeginTask( string.Empty, dataPage.RowCount );

            for(int row = 0; row < dataPage.RowCount; row ++ )
            {
                // Checked before each row, so a cancel never leaves a half-written line.
                if(monitor.IsCanceled)
                    return;

                if(hasRowHeader)
                {
                    var rowHeader = AsText( dataPage.GetRowHeader(row) );
                    writer.Write( rowHeader );
                    if(dataPage.ColumnCount > 0)
                        writer.Write( delimiter );
                }

                for(int column = 0; column < dataPage.ColumnCount; column ++ )
                {
                    var dataType = dataPage.GetColumnDataType( column );
                    switch(dataType)
                    {
                        case ExportDataTypes.String:
                            var stringValue = dataPage.GetStringValue(column, row);
                            // In CSV, a null or empty string becomes an empty field and any other
                            // string is quoted, e.g. say "hi" becomes "say ""hi""".
                            writer.Write( EscapeString( stringValue ) );
                            break;
                        case ExportDataTypes.Float:
                            var floatValue = dataPage.GetFloatValue(column,row);
                            // Null floats become empty fields and infinities become "INF" or
                            // "-INF"; other values use G17, e.g. 0.1 is written as
                            // 0.10000000000000001.
                            writer.Write(CSVConvert.ToString(floatValue, Culture));
                            break;
                        case ExportDataTypes.Integer:
                            var intValue = dataPage.GetIntValue(column, row);
                            // DataPage reads a null cell as 0, so with it integer columns never
                            // produce empty fields.
                            writer.Write(CSVConvert.ToString(intValue, Culture));
                            break;
                    }
                    if(column < lastColumnIdx)
                        writer.Write( delimiter );
                }
                writer.WriteLine();
                monitor.Worked();
            }
        }

        /// <summary>
        /// Every string value and string header passes through this hook; CSVExporter overrides it
        /// to quote.
        /// </summary>
        protected virtual string EscapeString( string value )
        {
            return value;
        }

        string AsText( object obj )
        {
            var asString = obj as string;
            if(asString != null)
                return EscapeString( asString );
            if(obj is long)
                return CSVConvert.ToString( (long)obj, Culture );
            if(obj is double)
                return CSVConvert.ToString( (double)obj, Culture );
            
            // Any other header type falls back to its ToString, and null becomes an empty field.
            return obj?.ToString() ?? string.Empty;
        }
    }

    public class CSVExporter : TextExporter
    {
        public const string FileTypeFilter = "Comma-separated values (*.csv)|*.csv";
        public const string Extension = ".csv";

        public CSVExporter( CultureInfo culture ) 
            : base( culture )
        {
            // With the default invariant culture this is a comma, so column headers A and B under
            // row headers give the header line ,"A","B".
            Delimiter = culture.TextInfo.ListSeparator;
        }

        protected override string EscapeString( string value )
        {
            if(string.IsNullOrEmpty( value ))
                return string.Empty;
            return "\"" + value.Replace( "\"", "\"\"" ) + "\"";
        }
    }
}
