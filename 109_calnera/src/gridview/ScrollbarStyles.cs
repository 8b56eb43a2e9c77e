namespace calnera.gridview
{
    /// <summary>
    /// Modes of scrollbar visibility
    /// </summary>
    /// <remarks>
    /// Specify the scroll bar style which should be used by a grid view control.
    /// </remarks>
    public enum ScrollBarStyles
    {
        /// <summary>
        /// Automatic
        /// </summary>
        /// <remarks>
        /// The scroll bar gets visible to fit the size of the area to the visible part.
        /// </remarks>
        Auto,

        /// <summary>
        /// Hidden
        /// </summary>
        /// <remarks>
        /// The scroll bar is not visible, even it is needed.
        /// </remarks>
        Hidden,

        /// <summary>
        /// Visible
        /// </summary>
        /// <remarks>
        /// The scroll bar is always visible.
        /// </remarks>
        Visible,
    }
}
