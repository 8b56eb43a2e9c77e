/*
 * Rasterizes the integer segment between two points and returns one entry per row, from the lower
 * Y to the higher Y, so index 0 is the smallest row. RunVertical handles steep segments and
 * records a single X per row. RunHorizontal handles shallow segments and records in a
 * SimpleScanline the X values where the segment enters and leaves each row.
 */
using System;

namespace calnera.objectstore.regionmask
{
    /// <summary>
    /// Implementation of Bresenham algorithm for drawing lines.
    /// </summary>
    internal static class Bresenham
    {
        public static int[] RunVertical(geometry.Point2D p1, geometry.Point2D p2)
        {
            int dx = p2.X - p1.X;
            int dy = p2.Y - p1.Y;

            int absDx = Math.Abs(dx);
            int absDy = Math.Abs(dy);

            // Doubled error terms keep the walk in integers: each row adds 2|dx|, and once the sum
            // passes |dy|, X steps and 2|dy| is taken off. From (0,0) to (1,3) the rows get X = 0,
            // 0, 1, 1.
            long error = 0;
            long error1 = absDx * 2;
            long error2 = absDy;
            long error3 = absDy * 2;

            int x = p1.X;

            int xStep = dx > 0 ? 1 : -1;

            int[] positions = new int[absDy + 1];
            if (dy > 0)
            {
                int yOffset = p1.Y;
                for (int i = p1.Y; i <= p2.Y; ++i)
                {
                    positions[i - yOffset] = x;

                    error += error1;

                    if (error > error2)
                    {
                        error -= error3;
                        x += xStep;
                    }
                }
            }
            else
            {
                int yOffset = p2.Y;
                for (int i = p1.Y; i >= p2.Y; --i)
                {
                    positions[i - yOffset] = x;

                    error += error1;

                    // Walking downward the test is >= instead of >, so on a tie X steps at this
                    // row rather than the next.
                    if (error >= error2)
                    {
                        error -= error3;
                        x += xStep;
                    }
                }
            }
            return positions;
        }

        public static SimpleScanline[] RunHorizontal(geometry.Point2D p1, geometry.Point2D p2)
        {
            int dx = p2.X - p1.X;
            int dy = p2.Y - p1.Y;

            int absDx = Math.Abs(dx);
            int absDy = Math.Abs(dy);

            long error = 0;
            long error1 = absDy * 2;
            long error2 = absDx;
            long error3 = absDx * 2;
            long error4 = error1 - error3;

            int y = p1.Y;
            int xMin = p1.X;
            int xMax = p2.X;
            int yStep = Math.Sign(dx) == Math.Sign(dy) ? 1 : -1;

            // A leftward segment is walked from p2 so that X only increases; yStep is +1 when X
            // and Y change in the same direction.
            if (dx < 0)
            {
                y = p2.Y;
                xMin = p2.X;
                xMax = p1.X;
            }

            SimpleScanline[] scanlines = ArrayHelper.Create<SimpleScanline>(absDy + 1);
            int yOffset = Math.Min(p1.Y, p2.Y);

            int x = xMin;
            while (x <= xMax)
            {
                scanlines[y - yOffset].Add(x);

                // count is how many more X steps stay on this row before the error passes |dx|, so
                // the run is skipped in one jump and its last X is recorded. From (0,0) to (3,1),
                // row 0 gets 0 and 1 and row 1 gets 2 and 3. When dy is zero, the run reaches
                // xMax.
                int count = error1 == 0 ? xMax - x : (int)((error2 - error) / error1);

                if (count > 0)
                {
                    error += error1 * count;
                    x = Math.Min(xMax, x + count);
                    scanlines[y - yOffset].Add(x);
                }

                ++x;

                error += error4;
                y += yStep;
            }

            return scanlines;
        }
    }
}
