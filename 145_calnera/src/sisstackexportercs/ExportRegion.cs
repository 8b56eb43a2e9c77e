/*
 * Holds inclusive x, y, z and t index ranges plus the source image, and converts the x/y part to
 * and from a half-open Rectangle.
 */
using System;
using System.Drawing;

using calnera.ImageAbstraction; 

namespace sisstackexportercs
{
    /// <summary>
    /// Defines x,y,z and t ranges to be
    /// exported. Additionally, the source image.
    /// </summary>
    public class ExportRegion : ICloneable
    {
        public int MinX;
        public int MaxX;
        public int MinY;
        public int MaxY;
        public int MinZ;
        public int MaxZ;
        public int MinT;
        public int MaxT;

        public IImage5D Scope;

        public void SetBounds2D(Rectangle bounds2D)
        {
            // Max values are inclusive: a rectangle at x 10 with width 5 gives MinX 10 and MaxX
            // 14.
            MinX = bounds2D.Left;
            MaxX = bounds2D.Right - 1;
            MinY = bounds2D.Top;
            MaxY = bounds2D.Bottom - 1;
        }

        public Rectangle GetBounds2D()
        {
            return Rectangle.FromLTRB(MinX, MinY, MaxX + 1, MaxY + 1);
        }

        public ExportRegion Copy()
        {
            return (ExportRegion)Clone();
        }

        public virtual object Clone()
        {
            // Shallow copy, so the clone shares the same Scope object.
            return MemberwiseClone();
        }
    }
}
