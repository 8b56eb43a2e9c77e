using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.alignment;

public partial class EnergyOptimizerMinSpanTree
{
    /// <summary>
    /// Places the tiles along the spanning tree of least energy (energy falls as a relation's
    /// weight rises): it starts at the tile with the most reliable relation, and each next tile is
    /// the one with the most reliable relation to a placed tile, placed by that relation. Tiles
    /// without a weighted relation to the placed ones stay where their bounds put them.
    /// </summary>
    public void run(AlignmentAlgorithm algorithm, Tile[] tiles, IProgressMonitor monitor)
    {
        monitor.BeginTask("Optimizing tile locations", tiles.Length);
        Dictionary<Tile, int> ids = getIDs(tiles);
        var placed = new HashSet<Tile>();

        while (placed.Count < tiles.Length)
        {
            // The strongest relation from an open tile to a placed one; none placed yet (or none
            // linked): the open tile with the strongest relation starts a new group.
            TileRelation best = null;
            Tile bestTile = null;
            Tile start = null;
            float startWeight = -1f;
            foreach (Tile tile in tiles)
            {
                if (placed.Contains(tile)) continue;
                foreach (TileRelation relation in tile.Relations ?? new TileRelation[0])
                {
                    if (relation.Neighbor == null || !ids.ContainsKey(relation.Neighbor) || relation.Correction.Weight <= 0) continue;
                    if (placed.Contains(relation.Neighbor))
                    {
                        if (best == null || relation.Correction.Weight > best.Correction.Weight)
                        {
                            best = relation;
                            bestTile = tile;
                        }
                    }
                    else if (relation.Correction.Weight > startWeight)
                    {
                        startWeight = relation.Correction.Weight;
                        start = tile;
                    }
                }
                if (start == null && startWeight < 0)
                {
                    start = tile;
                    startWeight = 0f;
                }
            }

            if (best != null)
            {
                AlignTileUtil.AlignTileRelation(best, bestTile);
                placed.Add(bestTile);
            }
            else
            {
                start.AlignedBounds = start.Bounds;
                placed.Add(start);
            }
            monitor.Worked();
        }
        monitor.Done();
    }
}
