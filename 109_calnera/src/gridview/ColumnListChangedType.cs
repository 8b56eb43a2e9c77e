namespace calnera.gridview
{
    /// <summary>
    /// Reasons for list changes
    /// </summary>
    public enum ColumnListChangedType
    {
        /// <summary>
        /// Columns added
        /// </summary>
        ColumnsAdded,

        /// <summary>
        /// Columns removed
        /// </summary>
        ColumnsRemoved,

        /// <summary>
        /// Layout of columns changed
        /// </summary>
        LayoutChanged,

        /// <summary>
        /// Require a complete repaint
        /// </summary>
        InvalidateRequire,
    }
}
