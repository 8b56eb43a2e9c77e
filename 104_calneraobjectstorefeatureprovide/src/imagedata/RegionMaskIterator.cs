/*
 * Turns each horizontal run of a region mask into a pair of linear indices into a row-major buffer
 * of width sizeX, with its origin at (offsetX, offsetY), and passes the pair to the action.
 */
using calnera.objectstore.regionmask;
using System;

namespace calnera.objectstore.featureprovider.imagedata
{
    internal class RegionMaskIterator
    {
        public static void Process2D(RegionMask mask, int offsetX, int offsetY, int sizeX, int sizeY,
            Action<int, int> action)
        {
            // With sizeX 100, offsetX 10, offsetY 20 and Y1 25 this is 490, so a run from X1 12 to
            // X2 15 becomes 502 and 505.
            var index = sizeX * (mask.Bounds.Y1 - offsetY) - offsetX;

            for (var y = mask.Bounds.Y1; y <= mask.Bounds.Y2; ++y)
            {
                foreach (var item in mask.GetScanLineAt(y).Items)
                {
                    var x1 = index + item.X1;
                    var x2 = index + item.X2;

                    action(x1, x2);
                }

                index += sizeX;
            }
        }
    }
}
