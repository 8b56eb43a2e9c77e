namespace calnera.objectstoreui.data
{
    /// <summary>
    /// Sort direction
    /// </summary>
    public enum SortDirection
    {
        /// <summary>
        /// Ascending (small values first)
        /// </summary>
        Ascending,

        /// <summary>
        /// Descending (large values first)
        /// </summary>
        Descending
    }
}
