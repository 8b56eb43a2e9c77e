/*
 * Writes data pages as worksheets through StructuredExcelWriter. Open starts a document,
 * AddDataPage is called once per page, and Save ends the document before Close drops the writer.
 * Each worksheet may begin with comment-styled rows for an adjusted sheet name and for the page
 * comment. A header row follows, then one row per data row, cut off at the row and column limits
 * given to the constructor.
 */
using System;
using System.Xml;
using calnera.ImageAbstraction;

namespace ExcelExport.Exporter;

/// <summary>
/// Provides Open XML export.
/// </summary>
internal class ExcelWriterOpenXML
{
    public ExcelWriterOpenXML(int rowLimit, int columnLimit)
    {
        m_rowLimit = rowLimit;
        m_columnLimit = columnLimit;
    }

    public void Open( string filename )
    {
        // Drops any current writer first, so Open can be called again to start a new document.
        Close();
        m_writer = new StructuredExcelWriter( filename, new StructuredWriterSettings() );
        m_writer.StartDocument();
    }

    public void Close()
    {
        m_writer = null;
    }

    public void Save()
    {
        m_writer.EndDocument();
    }

    public void AddDataPage( int pageIdx, IDataPage dataPage, IProgressMonitor monitor )
    {
        var proposedPageName = dataPage.PageName;
        // Blank or missing names get one-based defaults, e.g. page index 0 becomes "sheet 1".
        if(string.IsNullOrWhiteSpace(proposedPageName))
            proposedPageName = string.Format("sheet {0}", pageIdx + 1);
        var pageName = m_writer.ValidatePageTitle(proposedPageName);
        m_writer.StartPage( pageName );
        var hasColumnHeaders = dataPage.HasColumnHeaders;
        var hasRowHeaders = dataPage.HasRowHeaders;
        // Data beyond the limits is dropped, e.g. a page of 1,200,000 rows with a row limit of
        // 1,000,000 writes only its first 1,000,000 rows.
        var columns = Math.Min( dataPage.ColumnCount, m_columnLimit );
        var rows = Math.Min( dataPage.RowCount, m_rowLimit );
        var skippedRows = 1;
        // When ValidatePageTitle had to change the name, the name as given stays visible in a
        // comment-styled first row.
        if(pageName != proposedPageName)
        {
            m_writer.StartRow();
            m_writer.StartCell( CellStyle.Comment );
            m_writer.WriteValue( proposedPageName );
            m_writer.EndCell();
            m_writer.EndRow();
            skippedRows++;
        }
        if(!string.IsNullOrWhiteSpace( dataPage.Comment ))
        {
            m_writer.StartRow();
            m_writer.StartCell( CellStyle.Comment );
            m_writer.WriteValue( dataPage.Comment );
            m_writer.EndCell();
            m_writer.EndRow();
            skippedRows++;
        }
        if(hasColumnHeaders)
        {
            WriteHeaderRow( dataPage );
            skippedRows++;
        }

        monitor.BeginTask( string.Empty, rows );
        for(int rowIdx = 0; rowIdx < rows; rowIdx ++)
        {
            // Checked before each row, so a cancel never leaves a half-written row.
            if(monitor.IsCanceled)
                return;
            m_writer.StartRow();

            if(hasRowHeaders)
                WriteHeaderCell( dataPage.GetRowHeader( rowIdx ) );

            for(int columnIdx = 0; columnIdx < columns; columnIdx ++)
            {
                // With row headers, the header takes the first cell, so data column 0 goes to cell
                // position 1.
                var column = hasRowHeaders ? columnIdx + 1 : columnIdx;
                switch(dataPage.GetColumnDataType( columnIdx ))
                {
                    case ExportDataTypes.String:
                        string s = dataPage.GetStringValue(columnIdx, rowIdx);
                        // Empty strings and missing floats get no cell at all, leaving a gap,
                        // whereas an integer cell is always written and a null value shows as 0.
                        if(string.IsNullOrEmpty( s ))
                            break;
                        m_writer.StartCell( CellStyle.String, column );
                        m_writer.WriteValue( s );
                        m_writer.EndCell();
                        break;
                    case ExportDataTypes.Float:
                        double? d = dataPage.GetFloatValue(columnIdx, rowIdx);
                        if(!d.HasValue)
                            break;
                        // XmlConvert spells these values as "INF", "-INF" and "NaN", so they are
                        // written as text cells rather than numeric ones; finite values use
                        // XmlConvert's culture-independent format, e.g. 1.5 becomes "1.5".
                        if(double.IsInfinity( d.Value ) || double.IsNaN( d.Value ))
                        {
                            m_writer.StartCell( CellStyle.String, column );
                            m_writer.WriteValue(XmlConvert.ToString(d.Value));
                        }
                        else
                        {
                            m_writer.StartCell( CellStyle.Number, column );
                            m_writer.WriteValue(XmlConvert.ToString(d.Value));
                        }
                        m_writer.EndCell();
                        break;
                    case ExportDataTypes.Integer:
                        long l = dataPage.GetIntValue(columnIdx, rowIdx);
                        m_writer.StartCell( CellStyle.Number, column );
                        m_writer.WriteValue(XmlConvert.ToString(l));
                        m_writer.EndCell();
                        break;
                }
            }
            m_writer.EndRow( columns );
            monitor.Worked();
        }
        m_writer.EndPage();
    }

    /// <summary>
    /// Writes the column header row, capped at the same column limit as the data rows, with an
    /// empty corner cell when row headers exist so the labels line up above their data columns.
    /// </summary>
    private void WriteHeaderRow( IDataPage dataPage )
    {
        int num = Math.Min( dataPage.ColumnCount, m_columnLimit );
        m_writer.StartRow();

        // As in text export, the corner cell above the row headers is left empty.
        if(dataPage.HasRowHeaders)
            WriteHeaderCell( string.Empty );

        for(int column = 0; column < num; column ++)
            WriteHeaderCell( dataPage.GetColumnHeader( column ) );

        m_writer.EndRow();
    }

    /// <summary>
    /// Strings, longs and doubles are written as they are; null and any other type, e.g. a boxed
    /// int, become an empty header cell.
    /// </summary>
    private void WriteHeaderCell( object obj )
    {
        m_writer.StartCell( CellStyle.Header );
        if(obj == null)
        {
            m_writer.WriteValue( string.Empty );
        }
        else
        {
            string s;
            long l;
            double d;
            if((s = obj as string) != null)
                m_writer.WriteValue( s );
            else if(obj is long)
            {
                l = (long)obj;
                m_writer.WriteValue( l );
            }
            else if(obj is double)
            {
                d = (double)obj;
                m_writer.WriteValue( d );
            }
            else
                m_writer.WriteValue( string.Empty );
        }
        m_writer.EndCell();
    }

    private int m_rowLimit;
    private int m_columnLimit;
    StructuredExcelWriter m_writer;
}
