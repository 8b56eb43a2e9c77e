namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Orders of the tag filter list
    /// </summary>
    internal enum TagFilterOrders
    {
        /// <summary>
        /// Order by name
        /// </summary>
        Name,

        /// <summary>
        /// Order by count
        /// </summary>
        Count,
    }
}
