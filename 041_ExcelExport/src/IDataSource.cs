using calnera.ImageAbstraction;
using System;
using System.Linq;

namespace ExcelExport
{
    /// <summary>
    /// Data source that can export pages.
    /// 
    /// A page is defined by a rectangular set of cells with column and row header.
    /// Row and col headers are optional. Cells are typed, values can not be mixed
    /// within a column.
    /// 
    /// The types define the cell annotation, row header values are always treated 
    /// as string values.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>
        /// Number of pages that this data source exports.
        /// Index from 0 to number - 1.
        /// </summary>
        /// <seealso cref="GetPage(int)"/>
        int PageCount { get; }

        /// <summary>
        /// Get a page.
        /// </summary>
        /// <param name="index">Page index from 0 to PageCount - 1</param>
        /// <returns>Page</returns>
        /// <seealso cref="PageCount"/>
        IDataPage GetPage(int index);

        /// <summary>
        /// Initialize the data source.
        /// </summary>
        /// <param name="monitor">
        /// Used to report progress. Could be null.
        /// </param>
        void Initialize(IProgressMonitor monitor);
    }
}
