namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Mode of drawing way to combine new and existing objects
    /// </summary>
    /// <remarks>
    /// DrawToolContactHandling controlls how drawn objects are combined with existing overlapping objects.
    /// </remarks>
    public enum DrawToolContactHandling
    {
        /// <summary>
        /// Merge overlapping objects
        /// </summary>
        Merge,

        /// <summary>
        /// Concatenate overlapping objects
        /// </summary>
        Overlap,

        /// <summary>
        /// Touch overlapped objects
        /// </summary>
        Touch,

        /// <summary>
        /// Cutout overlapped objects
        /// </summary>
        Cutout
    }
}
