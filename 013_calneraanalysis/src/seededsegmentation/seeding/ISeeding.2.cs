using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using System.Collections.Generic;

namespace calnera.analysis.seededsegmentation.seeding;

internal interface ISeeding
{
    string Id { get; }

    /// <summary>
    /// Estimation of the required work, which is typically the number of voxels in <paramref name="extent"/> including all its channels.
    /// </summary>
    /// <param name="extent">Extent of the processed image tile.</param>
    /// <param name="step">
    /// Optional 0-based step index (default <c>0</c>).
    /// </param>
    double RequiredWorkAmount(Extent extent, int step = 0);

    /// <summary>
    /// Seeding takes a RegionGrowingInput, while region growing takes a SegmentationInput plus seed
    /// masks.
    /// </summary>
    OperationResult Run(RegionGrowingInput input, IProgressMonitor monitor);

    /// <summary>
    /// These masks match the type IRegionGrowing.Run accepts as its seedingResult argument.
    /// </summary>
    IEnumerable<RegionMask3D> Results { get; }
    IEnumerable<RegionMask3D> FilteredResults { get; }

    void Clear();

    double GetOverlapInZ(PixelSize pixelSize, PixelType pixelType);

    PreviewLayerDescription[] PreviewLayers { get; }
}
