/*
 * Aligns only when the problem, the monitor, the tiles and the algorithm are all non-null, and
 * then calls run. It also provides helpers: a map from tile to index, a test for whether a tile is
 * aligned, and a check that a correction is within bounds. Dispose(bool) is empty, so disposing
 * releases nothing.
 */
using System.Collections.Generic;
using System;
using calnera.alignment.core;
using calnera.ImageAbstraction;

namespace calnera.alignment;

public partial class SVDOptimizer : AlignmentOptimizer, IDisposable
{
    public SVDOptimizer(OptimizerDescriptor descriptor)
            : base(descriptor)
    {
        ProcessAllTileRelations = true;
    }

    public override void Align(IProgressMonitor monitor)
    {
        if (AlignmentProblem is not null && monitor is not null)
        {
            var tiles = AlignmentProblem.Tiles;
            var algorithm = AlignmentProblem.Algorithm;

            if (tiles is not null && algorithm is not null)
            {
                run(algorithm, tiles, monitor);
            }
        }
    }

    Dictionary<Tile, int> getIDs(Tile[] tiles)
    {
        var ret = new Dictionary<Tile, int>();
        for (int i = 0; i < tiles.Length; i++)
        {
            // Add throws if the same tile appears twice in the array.
            ret.Add(tiles[i], i);
        }

        return ret;
    }

    bool isTileAligned(Tile tile)
    {
        return tile.AlignedBounds.Width != 0 && tile.AlignedBounds.Height != 0;
    }

    bool checkBounds(int correctionX, int correctionY)
    {
        // The int.MinValue tests come first and short-circuit, because Math.Abs(int.MinValue)
        // throws OverflowException. Example: with MaxCorrectionWidth 50, a correction of (-40,10)
        // passes if the height limit is at least 10, while (60,0) fails.
        if (correctionX != int.MinValue &&
            correctionY != int.MinValue &&
            Math.Abs(correctionX) <= AlignmentProblem.MaxCorrectionWidth &&
            Math.Abs(correctionY) <= AlignmentProblem.MaxCorrectionHeight)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}
