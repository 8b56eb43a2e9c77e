/*
 * Registers a deprecated Cellpose segmentation operation that inherits all behavior from its base
 * but keeps the older tiling border overlap by turning the optimized overlap off.
 */
using calnera.analysis.design;
using calnera.analysis.core;

namespace calnera.analysis.operations.cellpose
{
    [Operation(
        "calnera.analysis.segmentation.DeprecatedCellposeSegmentationOperation",
        Name = "Cellpose-based Segmenter",
        ShortName = "Cellpose",
        CategoryId = "operation.category.segmentation",
        HelpId = 1039,
        IsDeprecatedOperation = true)]
    public class DeprecatedCellposeSegmentationOperation : CellposeSegmentationOperation
    {
        /// <summary>
        /// Matches the id string in the Operation attribute above, so the two must change together.
        /// </summary>
        public const string DEPRECATED_ID = "calnera.analysis.segmentation.DeprecatedCellposeSegmentationOperation";

        /// <summary>
        /// The base constructor runs first, so the false set here overrides any overlap value
        /// assigned there.
        /// </summary>
        public DeprecatedCellposeSegmentationOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            //This deprecated operation is using the old settings for the border in tiling.
            m_settings.UseOptimizedBorderOverlap = false;
        }
    }
}
