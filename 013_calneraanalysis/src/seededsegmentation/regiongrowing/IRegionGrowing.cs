using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using System.Collections.Generic;

namespace calnera.analysis.seededsegmentation.regiongrowing;

internal interface IRegionGrowing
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
    /// Run needs seeding masks as input, so seeding must produce its results before region growing
    /// can run on them.
    /// </summary>
    OperationResult Run(SegmentationInput input, IEnumerable<RegionMask3D> seedingResult, IProgressMonitor monitor);

    /// <summary>
    /// Results and FilteredResults are separate sequences of the same mask type; either may be read
    /// after Run.
    /// </summary>
    IEnumerable<RegionMask3D> Results { get; }
    IEnumerable<RegionMask3D> FilteredResults { get; }

    void Clear();

    double GetOverlapInZ(PixelSize pixelSize, PixelType pixelType);

    PreviewLayerDescription[] PreviewLayers { get; }
}
