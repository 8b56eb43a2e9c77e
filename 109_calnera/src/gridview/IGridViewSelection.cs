using System;

namespace calnera.gridview
{
    /// <summary>
    /// Interface to handle grid view selection
    /// </summary>
    /// <remarks>
    /// The grid view selection stores the current selected rows in the grid view control.
    /// </remarks>
    public interface IGridViewSelection
    {
        /// <summary>
        ///  Gets a value indicating whether the selection is empty.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Gets the number of selected rows.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Select all rows.
        /// </summary>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool SelectAll();

        /// <summary>
        /// Clear the current selection.
        /// </summary>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool Clear();

        /// <summary>
        /// Select a single row.
        /// </summary>
        /// <param name="row">
        /// Row index to select.
        /// </param>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool Set(int row);

        /// <summary>
        /// Add a single row to selection.
        /// </summary>
        /// <param name="row">
        /// Row index to add.
        /// </param>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool Add(int row);

        /// <summary>
        /// Add a range of rows to selection.
        /// </summary>
        /// <param name="first">
        /// First row index to add.
        /// </param>
        /// <param name="last">
        /// Last row index to add.
        /// </param>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool AddRange(int first, int last);

        /// <summary>
        /// Remove a row from selection.
        /// </summary>
        /// <param name="rowIndex">
        /// Row index to remove.
        /// </param>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool Remove(int rowIndex);

        /// <summary>
        /// Remove a range of rows from selection.
        /// </summary>
        /// <param name="first">
        /// First row index to remove.
        /// </param>
        /// <param name="last">
        /// Last row index to remove.
        /// </param>
        /// <returns>
        /// A boolean value indicating if changes were made.
        /// </returns>
        bool RemoveRange(int first, int last);

        /// <summary>
        /// Returns a value indicating whether the rows is inside the selection.
        /// </summary>
        bool Contains(int rowIndex);

        /// <summary>
        /// Raised after changes of the selection.
        /// </summary>
        event EventHandler Changed;

        /// <summary>
        /// Raised before changes of the selection.
        /// </summary>
        event EventHandler Changing;

        /// <summary>
        /// Notify that changes have been made, should not be used by providers.
        /// </summary>
        /// <remarks>
        /// This method must be called, after changes on selection were made.
        /// This method is only required by grid view. Other client should not call this method.
        /// </remarks>
        void NotifyChanged();

        /// <summary>
        /// Notify that changes have be made, should not be used by providers.
        /// </summary>
        /// <remarks>
        /// This method must be called, before changes on selection are made.
        /// This method is only required by grid view. Other client should not call this method.
        /// </remarks>
        void NotifyChanging();
    }
}
