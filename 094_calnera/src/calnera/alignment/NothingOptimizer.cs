/*
 * Builds each tile's correction from a single neighbor relation, preferring a west neighbor and
 * otherwise a north one. The correction is the relation's delta plus that neighbor's own shift
 * from its original bounds. The weight is always 1. With neither neighbor, the deltas keep the
 * values set by the AlignmentCorrection constructor. Every result is logged to the optimization
 * logger.
 */
using calnera.alignment.core;
using Microsoft.Extensions.Logging;
using System.Diagnostics;


namespace calnera.alignment;

public class NothingOptimizer : AlignmentOptimizerBase
{
    public NothingOptimizer(OptimizerDescriptor descriptor)
                : base(descriptor)
    {
        ProcessAllTileRelations = true;
    }

    protected override AlignmentCorrection GetCorrection(Tile tile, int index, Tile[] allTiles)
    {
        TileRelation west, north;
        AlignmentCorrection correction;

        correction = new AlignmentCorrection();
        correction.Weight = 1f;

        int widthHalf = tile.Bounds.Width / 2;
        int heightHalf = tile.Bounds.Height / 2;

        west = null;
        north = null;

        foreach (var relation in tile.Relations)
        {
            // A neighbor whose left edge lies more than half a tile width to the left counts as
            // west. When several match, the last one wins. Example: width 100, tile left 300,
            // neighbor left 220 gives 80 > 50.
            if (tile.Bounds.Left - relation.Neighbor.Bounds.Left > widthHalf)
                west = relation;

            if (tile.Bounds.Top - relation.Neighbor.Bounds.Top > heightHalf)
                north = relation;
        }

        // Both branches compute from west, so a west neighbor is used whether or not a north one
        // was found.
        if (west is not null)
        {
            if (north is null)
            {
                // Example: relation DeltaX 95, neighbor Bounds.Left 200 and AlignedBounds.Left 203
                // give a DeltaX of 98.
                correction.DeltaX = west.Correction.DeltaX - west.Neighbor.Bounds.Left + west.Neighbor.AlignedBounds.Left;
                correction.DeltaY = west.Correction.DeltaY - west.Neighbor.Bounds.Top + west.Neighbor.AlignedBounds.Top;
            }
            else
            {
                correction.DeltaX = west.Correction.DeltaX - west.Neighbor.Bounds.Left + west.Neighbor.AlignedBounds.Left;
                correction.DeltaY = west.Correction.DeltaY - west.Neighbor.Bounds.Top + west.Neighbor.AlignedBounds.Top;
            }
        }
        else if (north is not null)
        {
            correction.DeltaX = north.Correction.DeltaX - north.Neighbor.Bounds.Left + north.Neighbor.AlignedBounds.Left;
            correction.DeltaY = north.Correction.DeltaY - north.Neighbor.Bounds.Top + north.Neighbor.AlignedBounds.Top;
        }

        string description = string.Format("Index: {0}, DeltaX: {1}, DeltaY: {2}", index, correction.DeltaX, correction.DeltaY);

        Log4NetCompatibility.Debug(LogUtil.OptimizationLogger, description);

        return correction;
    }
}
