/*
 * Sets a tile's AlignedBounds from one chosen relation to a neighbor that is already placed.
 * BestCorrectionWeight picks, among relations to tiles in the fixed list, the one with the highest
 * correction weight. MaximumOverlay picks the one whose corrected bounds overlap the neighbor's
 * bounds the most. AlignTile picks the relation to one given tile. All three pass the chosen
 * relation to AlignTileRelation, which adds the neighbor's own shift to the relation's correction,
 * so offsets build up along the chain of placed tiles.
 */
using System;
using System.Collections.Generic;
using calnera.alignment;
using System.Diagnostics;
using System.Drawing;

namespace calnera.alignment;

/// <summary>
/// Description :: This class helps to aligned the tile with the highest neighboring ratio
/// </summary>
internal class AlignTileUtil
{
    public static void BestCorrectionWeight(List<Tile> fixedTiles, Tile currentTile)
    {
        TileRelation bestRelation = null;
        // Starting at zero means only relations with a positive weight can be chosen; if none
        // qualifies, bestRelation stays null and the tile keeps its original bounds.
        float maxWeight = 0f;

        foreach (TileRelation relation in currentTile.Relations)
        {
            if (fixedTiles.Contains(relation.Neighbor))
            {
                if (relation.Correction.Weight > maxWeight)
                {
                    maxWeight = relation.Correction.Weight;
                    bestRelation = relation;
                }
            }
        }

        AlignTileRelation(bestRelation, currentTile);
    }

    public static void MaximumOverlay(List<Tile> fixedTiles, Tile currentTile)
    {
        TileRelation bestRelation = null;
        uint maxOverlay = 0;

        foreach (TileRelation relation in currentTile.Relations)
        {
            if (fixedTiles.Contains(relation.Neighbor))
            {
                var shiftedTilePosition = currentTile.Bounds;

                // Corrections are rounded to whole pixels because Rectangle holds integer
                // coordinates.
                int correctionX = (int)Math.Round(relation.Correction.DeltaX);
                int correctionY = (int)Math.Round(relation.Correction.DeltaY);
                shiftedTilePosition.X += correctionX;
                shiftedTilePosition.Y += correctionY;

                // Intersect returns an empty rectangle when the two do not meet, so its area is
                // zero and never beats maxOverlay.
                Rectangle overlayRect = Rectangle.Intersect(relation.Neighbor.Bounds, shiftedTilePosition);
                // Example: neighbor at (0,0,100,100) and shifted tile at (80,10,100,100) intersect
                // in (80,10,20,90), giving an area of 1800.
                uint area = (uint)(overlayRect.Width * overlayRect.Height);

                if (area > maxOverlay)
                {
                    maxOverlay = area;
                    bestRelation = relation;
                }
            }
        }

        AlignTileRelation(bestRelation, currentTile);
    }

    public static void AlignTile(Tile fixedTile, Tile currentTile)
    {
        if (currentTile is null)
            return;

        if (fixedTile is null)
            AlignTileRelation(null, currentTile);

        TileRelation bestRelation = null;

        foreach (TileRelation relation in currentTile.Relations)
        {
            if (relation.Neighbor == fixedTile)
            {
                bestRelation = relation;
                break;
            }
        }

        AlignTileRelation(bestRelation, currentTile);
    }

    public static void AlignTileRelation(TileRelation relation, Tile currentTile)
    {
        if (relation is null)
        {
            // With no usable relation, the tile is placed at its unshifted position.
            currentTile.AlignedBounds = currentTile.Bounds;
            Trace.WriteLine("Next Tile: " + currentTile.Bounds);
            Trace.WriteLine("  Not-Aligned");
        }
        else
        {
            Rectangle tmpAligned = currentTile.Bounds;

            var neighborBounds = relation.Neighbor.Bounds;
            var neighborAlignedBounds = relation.Neighbor.AlignedBounds;
            Point offset = neighborAlignedBounds.Location;
            Point neighborStartPos = neighborBounds.Location;
            // dx and dy measure how far the neighbor was already moved from its original position,
            // so the current tile follows that move.
            int dx = offset.X - neighborStartPos.X;
            int dy = offset.Y - neighborStartPos.Y;
            AlignmentCorrection correction = relation.Correction;
            // The casts truncate toward zero. Example: the neighbor is moved from (100,0) to
            // (103,-2), giving dx=3 and dy=-2; a correction of (95.7,1.2) becomes (95,1), so the
            // tile is offset by (98,-1).
            tmpAligned.Offset((int)correction.DeltaX + dx, (int)correction.DeltaY + dy);

            currentTile.AlignedBounds = tmpAligned;
            var currentBounds = currentTile.Bounds;
            Trace.WriteLine("Next Tile: " + currentBounds);
            Rectangle r1 = relation.Neighbor.Bounds;
            Trace.WriteLine("  Aligned-With: " + r1);
            Rectangle r2 = currentTile.AlignedBounds;
            Trace.WriteLine("  Aligned-Bounds: " + r2);
        }
    }
}
