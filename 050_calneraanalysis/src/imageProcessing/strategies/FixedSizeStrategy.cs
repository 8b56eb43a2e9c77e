/*
 * Decides whether a frame needs tiling and builds a splitter that cuts it into tiles of a fixed
 * voxel size with optional overlap per axis. IsTilingRequired compares the cropped bounds against
 * the tile size. SplitFrame hands the tile settings to a FixedRegionSplitter and caps its
 * parallelism at the strategy's thread limit.
 */
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.core;
using calnera.processing.data;

namespace calnera.analysis.imageProcessing.strategies;

public class FixedSizeStrategy : Strategy
{
    /// <summary>
    /// Tile sizes and overlaps are in voxels per axis and are kept as set by the constructor; the
    /// overlaps default to zero.
    /// </summary>
    public int TileSizeX;
    public int TileSizeY;
    public int TileSizeZ;
    public int OverlapX;
    public int OverlapY;
    public int OverlapZ;
    
    public FixedSizeStrategy(int tileSizeX,
                             int tileSizeY,
                             int tileSizeZ,
                             int overlapX = 0,
                             int overlapY = 0,
                             int overlapZ = 0
                             )
    {
        TileSizeX = tileSizeX;
        TileSizeY = tileSizeY;
        TileSizeZ = tileSizeZ;
        OverlapX = overlapX;
        OverlapY = overlapY;
        OverlapZ = overlapZ;
    }

    protected override IRegionSplitter SplitFrame(IProcessor processor, Extent extent)
    {
        var region = extent.ToImageRegion();
        // The complete bounds go in as the outer region alongside the extent's own region, so the
        // splitter can tell the full frame from the part being processed.
        return new FixedRegionSplitter(extent.CompleteBounds.ToImageRegion(),
                                       region,
                                       TileSizeX,
                                       TileSizeY,
                                       TileSizeZ,
                                       OverlapX,
                                       OverlapY,
                                       OverlapZ)
               {
                   MaximumParallelProcessorCount = MaximumNumberOfThreads
               };
    }

    protected override bool IsTilingRequired(IProcessor processor, Extent extent)
    {
        // Tiling is needed only if some cropped dimension is strictly larger than its tile size.
        // For example, with 256×256×1 tiles, 300×200×1 needs tiling, but 256×256×1 does not.
        if (extent.CroppedBounds.SizeX > TileSizeX || extent.CroppedBounds.SizeY > TileSizeY ||
            extent.CroppedBounds.SizeZ > TileSizeZ)
        {
            return true;
        }

        return false;
    }
}
