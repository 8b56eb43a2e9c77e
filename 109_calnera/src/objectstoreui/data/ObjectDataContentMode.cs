namespace calnera.objectstoreui.data
{
    /// <summary>
    /// Modes of the object data content
    /// </summary>
    /// <remarks>
    /// ObjectDataContentMode determines, how the data for the grid view control</remarks>
    internal enum ObjectDataContentMode
    {
        /// <summary>
        /// Members have no explicit values, so numbering follows declaration order from zero.
        /// </summary>
        Objects,
        Hierarchy,
        Parents,
        Children,
        Disabled
    }
}
