namespace calnera.gridview.data
{
    /// <summary>
    /// Collection with grid view items
    /// </summary>
    public interface IGridViewItemCollection
    {
        /// <summary>
        /// Gets the number of items
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a specific item
        /// </summary>
        /// <returns>The item, or null if it does not exist</returns>
        object GetItemAt(int index);

        /// <summary>
        /// Copies a range of items
        /// </summary>
        /// <param name="index">Index of first item to copy</param>
        /// <param name="array">Target array to fill</param>
        /// <param name="arrayIndex">Index for begin filling</param>
        /// <param name="count">Number of items to copy</param>
        void CopyItems(int index, object[] array, int arrayIndex, int count);
    }
}
