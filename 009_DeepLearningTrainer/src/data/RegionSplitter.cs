/*
 * Splits a rectangle into a row-major grid of fixed-size tiles that together cover it.
 * Neighbouring tiles overlap just enough that the last tile in each row and column ends at the
 * rectangle's far edge; Count and the indexer expose the tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.geometry;

namespace DeepLearningTrainer.data
{
    internal class RegionSplitter
    {
        List<Bounds2D> tiles = new List<Bounds2D>();

        public RegionSplitter(Bounds2D bounds, int regionWidth, int regionHeight)
        {
            // Ceiling division: a width of 250 with a tile width of 100 gives 3 tiles.
            var numberX = (bounds.SizeX + regionWidth - 1) / regionWidth;
            var numberY = (bounds.SizeY + regionHeight - 1) / regionHeight;

            var uncoveredX = numberX * regionWidth - bounds.SizeX;
            var uncoveredY = numberY * regionHeight - bounds.SizeY;

            // Spreads the excess over the gaps between tiles, rounded up. Three tiles of 100 over
            // 250 leave 50 uncovered, so each later tile moves back by 25 and the tiles start at
            // offsets 0, 75 and 150.
            var offsetX = numberX > 1 ? (uncoveredX + numberX - 2) / (numberX - 1) : 0;
            var offsetY = numberY > 1 ? (uncoveredY + numberY - 2) / (numberY - 1) : 0;

            var shiftY = 0;
            for (var y = 0; y < numberY; y++)
            {
                var shiftX = 0;
                for (int x = 0; x < numberX; x++)
                {
                    var x0 = bounds.X1 + x * regionWidth - shiftX;
                    var y0 = bounds.Y1 + y * regionHeight - shiftY;
                    tiles.Add(new Bounds2D(x0, y0, x0 + regionWidth - 1, y0 + regionHeight - 1));

                    // For the last tile the cumulative shift always reaches this cap, so the tile
                    // ends exactly at X1 + SizeX - 1. With a single tile the shift stays 0, and
                    // the tile can reach past a rectangle smaller than itself.
                    shiftX = Math.Min(uncoveredX, shiftX + offsetX);
                }
                shiftY = Math.Min(uncoveredY, shiftY + offsetY);
            }
        }

        public int Count => tiles.Count;

        public Bounds2D this[int index] => tiles[index];
    }
}
