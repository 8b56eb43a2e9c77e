using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// A region of an image stack as a viewer maps it: scope, frame, plane, xy bounds in the
    /// scope's pixels (zero size for a single pixel) and the channels shown there.
    /// </summary>
    public class ImageStackLocation
    {
        /// <summary>No place on a stack (nothing shown there, or the viewer has no 2D mapping).</summary>
        public static ImageStackLocation Invalid => new ImageStackLocation();

        public IImage5D Image { get; set; }

        public uint Tick { get; set; }

        public uint Plane { get; set; }

        public Rectangle Bounds { get; set; }

        public uint[] VisibleChannels { get; set; } = new uint[0];

        public int X => Bounds.X;

        public int Y => Bounds.Y;

        public bool IsValid => Image != null;

        public bool IsInvalid => !IsValid;
    }
}
