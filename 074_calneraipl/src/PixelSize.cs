/*
 * Per-axis voxel spacing that scales coordinate differences into physical distances; 1 on every
 * axis by default.
 */
using System;
using System.Linq;

namespace calnera.ipl
{
    public class PixelSize
    {
        public PixelSize() : this(1d)
        {
        }

        public PixelSize(double all)
            : this(all, all, all)
        {
        }

        public PixelSize(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        /// <summary>
        /// Smallest spacing of the three axes, e.g. (0.5, 0.5, 2) gives 0.5.
        /// </summary>
        public double MinElement => Math.Min(X, Math.Min(Y, Z));
    }
}
