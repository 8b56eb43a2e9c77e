namespace calnera.objectstoreui.data
{
    /// <summary>
    /// Sort states
    /// </summary>
    internal enum SortState
    {
        /// <summary>
        /// Not sorted
        /// </summary>
        None,

        /// <summary>
        /// Sort ascending
        /// </summary>
        AscSorting,

        /// <summary>
        /// Sorted ascending
        /// </summary>
        AscSorted,

        /// <summary>
        /// Sort descending
        /// </summary>
        DescSorting,

        /// <summary>
        /// Sorted descending
        /// </summary>
        DescSorted,
    }
}
