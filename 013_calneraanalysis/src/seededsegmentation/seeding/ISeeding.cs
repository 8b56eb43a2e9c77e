/*
 * Declares the contract for a seeding step that estimates its work for an extent, runs on
 * region-growing input under a progress monitor, and exposes its 3D masks, Z overlap and preview
 * layers.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using System.Collections.Generic;

namespace calnera.analysis.seededsegmentation.seeding
{

    internal interface ISeeding
    {
        string Id { get; }

        double RequiredWorkAmount(Extent extent, int step = 0);

        OperationResult Run(RegionGrowingInput input, IProgressMonitor monitor);
        IEnumerable<RegionMask3D> Results { get; }
        /// <summary>
        /// Exposed beside Results, so callers can read both the unfiltered and the filtered masks.
        /// </summary>
        IEnumerable<RegionMask3D> FilteredResults { get; }
        void Clear();
        double GetOverlapInZ(PixelSize pixelSize, PixelType pixelType);

        PreviewLayerDescription[] PreviewLayers { get; }
    }
}
