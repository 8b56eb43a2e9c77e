using calnera.objectstore.features;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Collection of grid view items with a summary
    /// </summary>
    /// <remarks>
    /// An collection of grid view items may hold a summary.
    /// This interface provides access to the summary items.
    /// </remarks>
    public interface ISummaryItemCollection
    {
        /// <summary>
        /// Gets the minimum value of items for the given column
        /// </summary>
        double? GetMinValue(string columnId);

        /// <summary>
        /// Gets the maximum value of items for the given column
        /// </summary>
        double? GetMaxValue(string columnId);
    }
}
