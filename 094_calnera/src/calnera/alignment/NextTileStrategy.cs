using System.Collections.Generic;

namespace calnera.alignment;

/// <summary>
/// Picks the next loose tile to place against the tiles already placed (SimpleOptimizer).
/// </summary>
internal interface NextTileStrategy
{
    Tile SelectNextTile(List<Tile> fixedTiles, List<Tile> looseTiles);
}
