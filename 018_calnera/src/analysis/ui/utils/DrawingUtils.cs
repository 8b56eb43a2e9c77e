/*
 * Computes the straight-line distance between two integer points; for example, (0,0) and (3,4)
 * give 5.
 */
#region Using Directives

using System;
using System.Drawing;

#endregion

namespace calnera.analysis.ui.utils
{
    public static class DrawingUtils
    {
        public static double Distance(Point p1, Point p2)
        {
            double distX = p1.X - p2.X;
            double distY = p1.Y - p2.Y;

            return Math.Sqrt(distX * distX + distY * distY);
        }
    }
}
