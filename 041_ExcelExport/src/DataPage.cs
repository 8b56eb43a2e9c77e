/*
 * Holds one export page entirely in memory: a grid of values, optional column and row header
 * labels, and one data type per column. The set methods fill it, and the exporters then read it
 * through the IDataPage getters. Row and column counts come straight from the grid's dimensions,
 * and whether headers exist is fixed in the constructor.
 */
using System;

namespace ExcelExport
{
    public class DataPage : IDataPage
    {
        /// <summary>
        /// Indexed [column, row], so GetLength(0) gives the column count and GetLength(1) the row
        /// count.
        /// </summary>
        private object[,] m_values;
        private string[] m_columnHeaders;
        private string[] m_rowHeaders;
        private ExportDataTypes[] m_columnTypes;

        public DataPage(int columns, int rows, bool hasColumnHeaders, bool hasRowHeaders)
        {
            m_values = new object[columns, rows];
            m_columnTypes = new ExportDataTypes[columns];

            // Header arrays stay null when not requested, and HasColumnHeaders and HasRowHeaders
            // report exactly that; calling setColumnHeader or setRowHeader on such a page throws
            // NullReferenceException.
            if(hasColumnHeaders)
                m_columnHeaders = new string[columns];
            if(hasRowHeaders)
                m_rowHeaders = new string[rows];
        }

        public void setDataType( ExportDataTypes dataType, int column )
        {
            m_columnTypes[column] = dataType;
        }
        public void setValue( object value, int column, int row )
        {
            m_values[column, row] = value;
        }
        public void setColumnHeader( string value, int column )
        {
            m_columnHeaders[column] = value;
        }
        public void setRowHeader( string value, int row )
        {
            m_rowHeaders[row] = value;
        }

        public virtual string PageName { get; set; }
        public virtual string Comment { get; set; }

        public virtual int RowCount
        {
            get { return m_values.GetLength(1); }
        }

        public virtual int ColumnCount
        {
            get { return m_values.GetLength(0); }
        }

        public virtual bool HasColumnHeaders
        {
            get { return m_columnHeaders != null; }
        }

        public virtual bool HasRowHeaders
        {
            get { return m_rowHeaders != null; }
        }

        public virtual object GetColumnHeader( int column )
        {
            return m_columnHeaders[column];
        }

        public virtual object GetRowHeader( int row )
        {
            return m_rowHeaders[row];
        }

        public virtual ExportDataTypes GetColumnDataType( int column )
        {
            return m_columnTypes[column];
        }

        public virtual string GetStringValue( int column, int row )
        {
            var value = m_values[column, row];
            // A non-null value must already be a string, because this is a cast, not a conversion.
            if(value != null)
                return (string)value;
            return string.Empty;
        }

        public virtual long GetIntValue( int column, int row )
        {
            var value = m_values[column, row];
            // Convert.ToInt64 rounds fractions to the nearest integer and ties to even, e.g. 3.7
            // gives 4 and 2.5 gives 2; a null cell reads as 0.
            if(value != null)
                return Convert.ToInt64( value );
            return 0;
        }

        public virtual double? GetFloatValue( int column, int row )
        {
            var value = m_values[column, row];
            if(value != null)
                return Convert.ToDouble( value );
            return null;
        }


    }
}
