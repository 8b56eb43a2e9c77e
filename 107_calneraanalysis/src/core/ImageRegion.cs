using System;
using System.Collections.Generic;
using System.ComponentModel;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    /// <summary>
    /// Defines a rectangular image region in 4-dimensional space (x,y,z,t). 
    /// A region with a width, height or depth of zero is considered empty. Negative width and height are not supported.
    /// </summary>
    public struct ImageRegion : IEquatable<ImageRegion>
    {
        /// <summary>
        /// Left coordinate of ImageRegion.
        /// </summary>
        private int m_left;

        /// <summary>
        /// Top coordinate of ImageRegion.
        /// </summary>
        private int m_top;

        /// <summary>
        /// Front (z) coordinate of ImageRegion.
        /// </summary>
        private int m_front;

        /// <summary>
        /// Width of ImageRegion.
        /// </summary>
        private int m_width;

        /// <summary>
        /// Height of ImageRegion.
        /// </summary>
        private int m_height;

        /// <summary>
        /// Depth (z) of ImageRegion.
        /// </summary>
        private int m_depth;

        /// <summary>
        /// Creates a region from its origin and extents. A zero extent is allowed and gives an
        /// empty region. A negative extent throws, so every stored width, height and depth is zero
        /// or more.
        /// </summary>
        public ImageRegion(int x, int y, int z, int w, int h, int d)
        {
            if (w < 0 || h < 0 || d < 0)
                throw new ArgumentException("Invalid region extent");

            this.m_left = x;
            this.m_top = y;
            this.m_front = z;

            this.m_width = w;
            this.m_height = h;
            this.m_depth = d;
        }


        /// <summary>
        /// Gets an empty ImageRegion.
        /// </summary>
        [Browsable(false)]
        public static ImageRegion Empty => default(ImageRegion);

        /// <summary>
        /// Stores an inclusive span given two ends in either order. For example, a=7 and b=3 give
        /// left 3 and width 5.
        /// </summary>
        private void SetX(int a, int b)
        {
            int hi = Math.Max(a, b);
            this.m_left = Math.Min(a, b);
            this.m_width = hi - m_left + 1;
        }

        private void SetY(int a, int b)
        {
            int hi = Math.Max(a, b);
            this.m_top = Math.Min(a, b);
            this.m_height = hi - m_top + 1;
        }

        private void SetZ(int a, int b)
        {
            int hi = Math.Max(a, b);
            this.m_front = Math.Min(a, b);
            this.m_depth = hi - m_front + 1;
        }

        /// <summary>
        /// Gets whether an object is empty.
        /// </summary>
        [Browsable(false)]
        public bool IsEmpty => Volume == 0;

        /// <summary>
        /// Gets the volume of the region.
        /// </summary>
        public long Volume => (long)m_width * m_height * m_depth;

        /// <summary>
        /// Gets or sets the left (x) coordinate of the region.
        /// </summary>
        public int Left
        {
            get { return m_left; }
            // Keeps the current right edge and moves only the left one. Setting Left past Right
            // swaps the two, so the region is never inverted.
            set { SetX(value, this.Right); }
        }

        /// <summary>
        /// Gets or sets the right (x) coordinate of the region.
        /// </summary>
        public int Right
        {
            // The right edge is inclusive. For example, left 2 and width 4 give right 5. An empty
            // region (width 0) gives right = left - 1.
            get { return m_left + m_width - 1; }
            // Keeps the left edge fixed. A value below Left swaps the two edges instead of giving
            // a negative width.
            set { SetX(m_left, value); }
        }

        /// <summary>
        /// Gets or sets the top (y) coordinate of the region.
        /// </summary>
        public int Top
        {
            get { return m_top; }
            // Keeps the current bottom edge. The two ends are reordered if they cross, just as for
            // Left.
            set { SetY(value, this.Bottom); }
        }

        /// <summary>
        /// Gets or sets the bottom (y) coordinate of the region.
        /// </summary>
        public int Bottom
        {
            // The bottom edge is inclusive: top + height - 1.
            get { return m_top + m_height - 1; }
            set { SetY(m_top, value); }
        }

        /// <summary>
        /// Gets or sets the front (z) coordinate of the region.
        /// </summary>
        public int Front
        {
            get { return m_front; }
            // Keeps the current back edge. The two ends are reordered if they cross.
            set { SetZ(value, this.Back); }
        }

        /// <summary>
        /// Gets or sets the back (z) coordinate of the region.
        /// </summary>
        public int Back
        {
            // The back edge is inclusive: front + depth - 1.
            get { return m_front + m_depth - 1; }
            set { SetZ(m_front, value); }
        }

        /// <summary>
        /// Gets the width of the region.
        /// </summary>
        public int Width => m_width;

        /// <summary>
        /// Gets the height of the region.
        /// </summary>
        public int Height => m_height;

        /// <summary>
        /// Gets the depth (z) of the region.
        /// </summary>
        public int Depth => m_depth;


        /// <summary>
        /// Overlaps inclusive edges on all three axes. Regions that only touch at one edge still
        /// intersect with an extent of 1. When there is no overlap, intersection is set to Empty
        /// and false is returned.
        /// </summary>
        public bool Intersects(ImageRegion other, out ImageRegion intersection)
        {
            int l = Math.Max(this.Left, other.Left);
            int t = Math.Max(this.Top, other.Top);
            int f = Math.Max(this.Front, other.Front);
            int r = Math.Min(this.Right, other.Right);
            int b = Math.Min(this.Bottom, other.Bottom);
            int k = Math.Min(this.Back, other.Back);
            // Any axis where the lower bound passes the upper bound means there is no overlap.
            if (l <= r && t <= b && f <= k)
            {
                intersection = FromLRTB(l, r, t, b, f, k);
                return true;
            }

            intersection = Empty;
            return false;
        }

        /// <summary>
        /// Tests fractional coordinates against the inclusive integer edges. For example, with Left
        /// 0 and Right 9, x = 9.5 lies outside, while x = 9.0 lies inside.
        /// </summary>
        public bool Contains(double x, double y, double z)
        {
            if (x < this.Left || this.Right < x)  return false;
            if (y < this.Top || this.Bottom < y)  return false;
            if (z < this.Front || this.Back < z)  return false;
            return true;
        }

        /// <summary>
        /// Create an ImageRegion from left, right, top, bottom, front, back.
        /// </summary>
        /// <param name="left">Left coordinate.</param>
        /// <param name="right">Right coordinate.</param>
        /// <param name="top">Top coordinate.</param>
        /// <param name="bottom">Bottom coordinate.</param>
        /// <param name="front">Front coordinate.</param>
        /// <param name="back">Back coordinate.</param>
        /// <returns>The resulting ImageRegion.</returns>
        public static ImageRegion FromLRTB(int left, int right, int top, int bottom, int front, int back)
        {
            // The ends are ordered so that swapped arguments still give a valid region. Inclusive
            // ends give an extent of r - l + 1, so equal ends give 1 and FromLRTB can never build
            // an empty region.
            int l = Math.Min(left, right);
            int r = Math.Max(left, right);
            int t = Math.Min(top, bottom);
            int b = Math.Max(top, bottom);
            int f = Math.Min(front, back);
            int k = Math.Max(front, back);
            return new ImageRegion(l, t, f, r - l + 1, b - t + 1, k - f + 1);
        }

        /// <summary>
        /// Grows the region by the same amount on every side of every axis.
        /// </summary>
        public static ImageRegion Expand(ImageRegion region, int amount)
        {
            return Expand(region, amount, amount, amount);
        }

        /// <summary>
        /// Grows each axis on both sides, so the width rises by 2*x. A negative amount shrinks the
        /// region; if the edges cross, FromLRTB reorders them and the region does not become empty.
        /// </summary>
        public static ImageRegion Expand(ImageRegion region, int x, int y, int z)
        {
            return FromLRTB(region.Left - x, region.Right + x, region.Top - y, region.Bottom + y, region.Front - z, region.Back + z);
        }

        /// <summary>
        /// Gives the bounding box of both regions. An empty region still adds its origin, so a
        /// union with Empty includes (0,0,0).
        /// </summary>
        public static ImageRegion Union(ImageRegion region1, ImageRegion region2)
        {
            return FromLRTB(
                Math.Min(region1.Left, region2.Left),
                Math.Max(region1.Right, region2.Right),
                Math.Min(region1.Top, region2.Top),
                Math.Max(region1.Bottom, region2.Bottom),
                Math.Min(region1.Front, region2.Front),
                Math.Max(region1.Back, region2.Back));
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("ImageRegion");
            builder.Append(" { ");
            // PrintMembers always returns true, so a space always comes before the closing brace.
            if (PrintMembers(builder))
                builder.Append(' ');
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("IsEmpty = ");
            builder.Append(IsEmpty.ToString());
            builder.Append(", Volume = ");
            builder.Append(Volume.ToString());
            builder.Append(", Left = ");
            builder.Append(Left.ToString());
            builder.Append(", Right = ");
            builder.Append(Right.ToString());
            builder.Append(", Top = ");
            builder.Append(Top.ToString());
            builder.Append(", Bottom = ");
            builder.Append(Bottom.ToString());
            builder.Append(", Front = ");
            builder.Append(Front.ToString());
            builder.Append(", Back = ");
            builder.Append(Back.ToString());
            builder.Append(", Width = ");
            builder.Append(Width.ToString());
            builder.Append(", Height = ");
            builder.Append(Height.ToString());
            builder.Append(", Depth = ");
            builder.Append(Depth.ToString());
            return true;
        }

        public static bool operator !=(ImageRegion left, ImageRegion right)
        {
            return !(left == right);
        }

        public static bool operator ==(ImageRegion left, ImageRegion right)
        {
            return left.Equals(right);
        }

        public readonly override int GetHashCode()
        {
            // The hash mixes all six fields in the same order that Equals compares them, so equal
            // regions give equal hashes.
            return ((((EqualityComparer<int>.Default.GetHashCode(m_left) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(m_top)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(m_front)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(m_width)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(m_height)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(m_depth);
        }

        public readonly override bool Equals(object? obj)
        {
            if (obj is ImageRegion region)
                return Equals(region);
            else
                return false;
        }

        /// <summary>
        /// Compares stored origins and extents field by field. Two empty regions at different
        /// origins are not equal.
        /// </summary>
        public readonly bool Equals(ImageRegion other)
        {
            return EqualityComparer<int>.Default.Equals(m_left, other.m_left) && EqualityComparer<int>.Default.Equals(m_top, other.m_top) && EqualityComparer<int>.Default.Equals(m_front, other.m_front) && EqualityComparer<int>.Default.Equals(m_width, other.m_width) && EqualityComparer<int>.Default.Equals(m_height, other.m_height) && EqualityComparer<int>.Default.Equals(m_depth, other.m_depth);
        }
    }
}
