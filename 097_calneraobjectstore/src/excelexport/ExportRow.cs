using calnera.units;
using calnera.objectstore.features;


namespace calnera.objectstore.excelexport
{
    /// <summary>
    /// Represents one row in the export.
    /// </summary>
    internal class ExportRow
    {
        /// <summary>
        /// The row index.
        /// </summary>
        public int Row;
        /// <summary>
        /// The called values (same ordering as features in <see cref="ObjectExportFeatureLoader"/>).
        /// </summary>
        public IFeature[] Values;
        /// <summary>
        /// true if this is the count summary row.
        /// </summary>
        /// <remarks>
        /// Only if true <see cref="IFeatureDescriptor.IsRecalculatable"/> is ignored.
        /// </remarks>
        public bool IsSummaryCount;

    }
}
