namespace calnera.gridview.data
{
    /// <summary>
    /// Items with a expansion state
    /// </summary>
    public interface IExpandableItem
    {
        /// <summary>
        /// The current expansion state, which callers can both read and change.
        /// </summary>
        bool IsExpanded { get; set; }
    }
}
