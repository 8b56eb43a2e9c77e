/*
 * Walks the tiles in a serpentine path, starting at the top-left tile. Each tile is first passed
 * to Module1.MeanderOptimizer_ProcessTile together with the tiles processed before it, and only
 * then is it moved from the unprocessed list to the processed list. SelectNextTile then picks a
 * right or left neighbor depending on the moveRight field, which keeps its value between calls.
 * The walk stops when no unprocessed tile remains.
 */
using System.Collections.Generic;
using calnera.alignment.core;
using calnera.ImageAbstraction;
using System.Diagnostics;
using System.Drawing;

namespace calnera.alignment;

internal class MeanderOptimizer : AlignmentOptimizer
{
    /// <summary>
    /// Direction of the current row; Align sets it to true before the walk, and SelectNextTile
    /// updates it.
    /// </summary>
    bool moveRight;

    public MeanderOptimizer(OptimizerDescriptor descriptor)
            : base(descriptor)
    {
        ProcessAllTileRelations = false;
    }

    public override void Align(IProgressMonitor monitor)
    {
        if (AlignmentProblem is not null)
        {
            Tile currentTile;

            var tiles = AlignmentProblem.Tiles;

            if (tiles is null)
            {
                return;
            }

            var alignmentAlgorithm = AlignmentProblem.Algorithm;

            if (alignmentAlgorithm is null)
            {
                return;
            }

            monitor.BeginTask("", tiles.Length);

            var processedTiles = new List<Tile>();
            var unprocessedTiles = new List<Tile>();

            foreach (var tile in tiles)
                unprocessedTiles.Add(tile);

            // These names refer to the same list objects, so every Add and Remove made in the loop
            // is seen by SelectNextTile.
            var fixedTiles = processedTiles;
            var looseTiles = unprocessedTiles;

            currentTile = SelectFirstTile(tiles);

            if (currentTile is not null)
                Trace.WriteLine("First Tile: " + currentTile.Bounds);
            moveRight = true;

            const string description = "Processing tile {0} of {1}";

            if (currentTile is not null)
            {
                do
                {
                    // A cancel returns at once, without calling monitor.Done.
                    if (monitor.IsCanceled)
                        return;

                    int total = tiles.Length;
                    // The position is 1-based. Example: with 3 tiles processed out of 10, the task
                    // text reads "Processing tile 4 of 10".
                    int index = processedTiles.Count + 1;
                    monitor.Task = string.Format(description, index, total);

                    // The current tile is processed before it is added to processedTiles, so the
                    // list passed here holds only earlier tiles.
                    Module1.MeanderOptimizer_ProcessTile(alignmentAlgorithm, processedTiles, currentTile);

                    processedTiles.Add(currentTile);
                    unprocessedTiles.Remove(currentTile);

                    currentTile = SelectNextTile(currentTile, fixedTiles, looseTiles);

                    monitor.Worked();
                } while (currentTile is not null);
            }

            monitor.Done();
        }
    }

    protected Tile SelectFirstTile(Tile[] tiles)
    {
        if (tiles is null)
            return null;

        if (tiles.Length == 0)
            return null;

        Tile firstTile = null;
        // Starting at the largest coordinates lets any real tile replace this point.
        Point firstPoint = new(int.MaxValue, int.MaxValue);

        foreach (Tile tile in tiles)
        {
            // The smallest Top wins, and ties go to the smallest Left. Example: tiles at (50,0),
            // (0,0) and (0,10) select (0,0).
            if (tile.Bounds.Top < firstPoint.Y)
            {
                firstPoint = tile.Bounds.Location;
                firstTile = tile;
                continue;
            }

            if (tile.Bounds.Top == firstPoint.Y && tile.Bounds.Left < firstPoint.X)
            {
                firstPoint = tile.Bounds.Location;
                firstTile = tile;
            }
        }

        // This fallback is used only when no tile's top-left corner comes before (int.MaxValue,
        // int.MaxValue).
        if (firstTile is null)
            firstTile = tiles[0];

        return firstTile;
    }

    protected Tile SelectNextTile(Tile previousTile, List<Tile> fixedTiles, List<Tile> looseTiles)
    {
        // An empty loose list returns null, which ends the do-while loop in Align.
        if (looseTiles is null || looseTiles.Count == 0)
            return null;

        var retTiles = new List<Tile>();

        // The candidates are the previous tile's neighbors that are not fixed yet.
        foreach (TileRelation relation in previousTile.Relations)
        {
            if (!fixedTiles.Contains(relation.Neighbor))
                retTiles.Add(relation.Neighbor);
        }

        // When moving right, it tries the right neighbor first. A bottom-right neighbor starts a
        // row running left. If neither exists, the walk jumps to a loose tile and keeps moving
        // right.
        if (moveRight)
        {
            Tile retTile = Module1.SelectRightTile(previousTile, retTiles);

            if (retTile is not null)
                return retTile;

            retTile = Module1.SelectBottomRightTile(previousTile, retTiles);

            if (retTile is null)
            {
                moveRight = true;
                // looseTiles[0] is the earliest remaining tile in the original Tiles order, which
                // need not be near the previous tile.
                return looseTiles[0];
            }
            else
            {
                moveRight = false;
                return retTile;
            }
        }
        else
        {
            Tile retTile = Module1.SelectLeftTile(previousTile, retTiles);

            if (retTile is not null)
                return retTile;

            // When moving left, a bottom-left neighbor turns the walk back to the right.
            retTile = Module1.SelectBottomLeftTile(previousTile, retTiles);

            if (retTile is not null)
            {
                moveRight = true;
                return retTile;
            }
            else
            {
                moveRight = true;
                return looseTiles[0];
            }
        }
    }
}
