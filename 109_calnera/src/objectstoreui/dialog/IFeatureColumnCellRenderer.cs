using calnera.gridview;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// An feature column cell renderer
    /// </summary>
    /// <remarks>
    /// This interface is implemented by all cell renderer for feature columns.
    /// </remarks>
    public interface IFeatureColumnCellRenderer : IGridviewCellRenderer
    {
        /// <summary>
        /// Gets or sets the unit item
        /// </summary>
        /// <remarks>
        /// Specify the UnitItem to use for unit conversion.
        /// </remarks>
        UnitItem UnitItem { get; set; }

        /// <summary>
        /// Gets or sets the number of fixed decimals
        /// </summary>
        /// <remarks>
        /// Specify how many decimal places are shown in the cell.
        /// </remarks>
        int FixedDecimals { get; set; }
    }
}
