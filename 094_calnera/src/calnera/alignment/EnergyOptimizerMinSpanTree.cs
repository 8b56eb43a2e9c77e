/*
 * getIDs maps each tile to its array index, and Add throws on a duplicate tile. isTileAligned
 * counts a tile as aligned only when AlignedBounds has nonzero width and height.
 */
using calnera.ImageAbstraction;
using System.Collections.Generic;

namespace calnera.alignment;

public partial class EnergyOptimizerMinSpanTree
{
    Dictionary<Tile, int> getIDs(Tile[] tiles)
    {
        var ret = new Dictionary<Tile, int>();
        for (int i = 0; i < tiles.Length; i++)
        {
            ret.Add(tiles[i], i);
        }

        return ret;
    }

    bool isTileAligned(Tile tile)
    {
        return tile.AlignedBounds.Width != 0 && tile.AlignedBounds.Height != 0;
    }
}
