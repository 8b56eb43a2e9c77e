/*
 * Greedy alignment. It anchors the tile that owns the highest-weight relation at its original
 * bounds. It then repeatedly asks the current strategy for the next loose tile, aligns that tile
 * with AlignTileUtil.BestCorrectionWeight, and moves it to the aligned list. NextTileMode chooses
 * which strategy object is used.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using calnera.alignment.core;
using calnera.ImageAbstraction;
using System.Diagnostics;

namespace calnera.alignment;

internal class SimpleOptimizer : AlignmentOptimizer
{
    public enum NextTileModes
    {
        MaxWeight,
        MaxOverlap
    }

    NextTileModes m_nextTileMode;
    /// <summary>
    /// Stays null until the NextTileMode setter runs with a value that differs from the current
    /// one.
    /// </summary>
    NextTileStrategy m_nextTileStrategy = null;

    public SimpleOptimizer(OptimizerDescriptor descriptor)
            : base(descriptor)
    {
        // The field starts at MaxWeight, the enum's default, so assigning MaxOverlap is a real
        // change and creates the strategy; without this line m_nextTileStrategy would stay null.
        NextTileMode = NextTileModes.MaxOverlap;
    }

    public NextTileModes NextTileMode
    {
        get
        {
            return m_nextTileMode;
        }
        set
        {
            // Setting the same value again does nothing, so the existing strategy object is kept.
            if (m_nextTileMode != value)
            {
                m_nextTileMode = value;

                switch (value)
                {
                    case NextTileModes.MaxWeight:
                        m_nextTileStrategy = new MaxWeightStrategy();
                        break;

                    case NextTileModes.MaxOverlap:
                        m_nextTileStrategy = new MaxOverlapStrategy();
                        break;

                    default:
                        // Reached only for values cast into the enum that match no named member.
                        throw new ArgumentException("NextTileMode");
                }
            }
        }
    }

    public override void Align(IProgressMonitor monitor)
    {
        if (AlignmentProblem is not null)
        {
            var tiles = AlignmentProblem.Tiles;

            if (tiles is null)
            {
                return;
            }

            monitor.BeginTask("", tiles.Length);

            var miscTiles = new List<Tile>();
            var alignedTiles = new List<Tile>();
            Tile currentTile;

            // A copy of the tiles; the loop removes each tile from it as that tile is aligned.
            miscTiles = tiles.ToList();

            // select first tile
            currentTile = SelectFirstTile(tiles);

            if (currentTile is not null)
            {
                Trace.WriteLine("First Tile: " + currentTile.Bounds);
                // The first tile is the anchor, so its aligned position equals its original
                // position.
                currentTile.AlignedBounds = currentTile.Bounds;
                alignedTiles.Add(currentTile);
                miscTiles.Remove(currentTile);

                monitor.Worked();

                // The loop ends when the strategy returns null. Tiles with no relation to an
                // aligned tile stay in miscTiles and their AlignedBounds are never set.
                currentTile = m_nextTileStrategy.SelectNextTile(alignedTiles, miscTiles);

                if (currentTile is not null)
                {
                    do
                    {
                        AlignTileUtil.BestCorrectionWeight(alignedTiles, currentTile);
                        alignedTiles.Add(currentTile);
                        miscTiles.Remove(currentTile);

                        currentTile = m_nextTileStrategy.SelectNextTile(alignedTiles, miscTiles);

                        monitor.Worked();
                    } while (currentTile is not null);
                }

                // Done is called only when a first tile was found.
                monitor.Done();
            }
        }
    }

    protected Tile SelectFirstTile(Tile[] tiles)
    {
        if (tiles is null)
        {
            return null;
        }

        Tile retTile = null;
        // Starting at zero means a tile whose relations all have weight zero or less is never
        // chosen; if no tile qualifies, null is returned. Example: tile A with weights 0.4 and 0.9
        // and tile B with 0.7 selects A.
        float maxWeight = 0f;

        for (int i = 0; i < tiles.Length; i++)
        {
            Tile currentTile = tiles[i];
            TileRelation[] relations = currentTile.Relations;

            for (int j = 0; j < relations.Length; ++j)
            {
                TileRelation relation = relations[j];

                if (relation.Correction.Weight > maxWeight)
                {
                    maxWeight = relation.Correction.Weight;
                    retTile = currentTile;
                }
            }
        }

        return retTile;
    }
}
