using System;
using System.Linq;

namespace ExcelExport
{
    /// <summary>
    /// Type of exported data.
    /// </summary>
    public enum ExportDataTypes
    {
        /// <summary>
        /// Data are strings
        /// </summary>
        String,
        /// <summary>
        /// Data are integers, GetIntValue() has to be implemented
        /// </summary>
        Integer,
        /// <summary>
        /// Data are floats, GetFloatValue() has to be implemented
        /// </summary>
        Float, Int = Integer
    }

    /// <summary>
    /// Interface that defines a page of a data source.
    /// <seealso cref="IDataSource"/>
    /// </summary>
    public interface IDataPage
    {
        /// <summary>
        /// Page name
        /// </summary>
        string PageName { get; }

        /// <summary>
        /// Optional comment
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Total number of rows
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// Total number of column, including row headers
        /// </summary>
        int ColumnCount { get; }

        /// <summary>
        /// Column headers available
        /// GetColumnHeader() must be implemented if this property returns true.
        /// </summary>
        bool HasColumnHeaders { get; }

        /// <summary>
        /// Row headers available
        /// GetRowHeader() must be implemented if this property returns true.
        /// </summary>
        bool HasRowHeaders { get; }

        /// <summary>
        /// Get the column header value as a string
        /// </summary>
        /// <param name="column">column index from 0 to ColumnCount - 1</param>
        /// <returns>The header value as string</returns>
        object GetColumnHeader(int column);

        /// <summary>
        /// Get the row header value as a string
        /// </summary>
        /// <param name="row">Row index from 0 to RowCount - 1</param>
        /// <returns>The header value as string</returns>
        object GetRowHeader(int row);

        /// <summary>
        /// Get the cell type for a column. Implies value type for the column.
        /// </summary>
        /// <param name="column">Column index from 0 to ColumnCount - 1</param>
        /// <returns>Data type of the cell</returns>
        ExportDataTypes GetColumnDataType(int column);

        /// <summary>
        /// Get a cell value. Overrides all other methods.
        /// </summary>
        /// <param name="column">Column index from 0 to ColumnCount - 1</param>
        /// <param name="row">Row index from 0 to RowCount - 1</param>
        /// <returns>String value of the cell</returns>
        string GetStringValue(int column, int row);

        /// <summary>
        /// Get an integer value
        /// </summary>
        /// <param name="column">Column index from 0 to ColumnCount - 1</param>
        /// <param name="row">Tow index from 0 to RowCount - 1</param>
        /// <returns>Integer value</returns>
        Int64 GetIntValue(int column, int row);

        /// <summary>
        /// Get a float value
        /// </summary>
        /// <param name="column">Column index from 0 to ColumnCount - 1</param>
        /// <param name="row">Row index from 0 to RowCount - 1</param>
        /// <returns>Float value</returns>
        double? GetFloatValue(int column, int row);
    }
}
