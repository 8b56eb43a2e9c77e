/*
 * Returns the loose tile with the most relations to fixed tiles; it counts relations and does not
 * measure area. Only a strictly greater count replaces the current pick, so ties go to the
 * earliest tile in looseTiles. It returns null when the list is empty or no loose tile touches a
 * fixed tile, and that null ends SimpleOptimizer's loop.
 */
using System.Collections.Generic;

namespace calnera.alignment;

internal class MaxOverlapStrategy : NextTileStrategy
{
    public virtual Tile SelectNextTile(List<Tile> fixedTiles, List<Tile> looseTiles)
    {
        Tile retTile = null;
        int maxFixedTileRelations = 0;

        foreach (Tile currentTile in looseTiles)
        {
            int fixedTileRelations = 0;
            TileRelation[] tileRelations = currentTile.Relations;

            for (int i = 0; i < tileRelations.Length; ++i)
            {
                TileRelation relation = tileRelations[i];

                if (fixedTiles.Contains(relation.Neighbor))
                {
                    ++fixedTileRelations;
                }
            }

            if (fixedTileRelations > maxFixedTileRelations)
            {
                maxFixedTileRelations = fixedTileRelations;
                retTile = currentTile;
            }
        }

        return retTile;
    }
}
