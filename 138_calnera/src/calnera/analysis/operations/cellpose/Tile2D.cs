using System.Drawing;

namespace calnera.analysis.operations.cellpose
{
    /// <summary>
    /// Border widths around a tile's core, in pixels.
    /// </summary>
    public class TileBorder2D
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
    }

    /// <summary>
    /// One tile of a plane: its core (Bounds) and the borders padded around it. X and Y are the
    /// tile's top-left corner including the border, so they may lie outside the region.
    /// </summary>
    public class Tile2D
    {
        public Tile2D(Rectangle bounds, TileBorder2D border, int plane)
        {
            Bounds = bounds;
            Border = border;
            Plane = plane;
        }

        public Rectangle Bounds { get; }

        public TileBorder2D Border { get; }

        public int Plane { get; }

        public int X => Bounds.X - Border.Left;

        public int Y => Bounds.Y - Border.Top;
    }
}
