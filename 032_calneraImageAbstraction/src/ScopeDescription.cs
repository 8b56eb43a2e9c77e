/*
 * Holds the shape of one image as plain fields: identity, 2D bounds, plane, frame and channel
 * counts, pixel type and physical pixel size. It can be filled field by field, through the partial
 * constructors, or copied from an IImage5D.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace calnera.ImageAbstraction
{
    public class ScopeDescription
    {
        public string Id;
        public string Name;
        public Rectangle Bounds;
        public int Planes;
        public int Frames;
        public int Channels;
        public PixelType PixelType;
        public PixelSize PixelSize;

        public ScopeDescription()
        {
            // Each constructor sets PixelSize explicitly, so even an unfilled description carries
            // PixelSize.Default.
            PixelSize = PixelSize.Default;
        }

        public ScopeDescription(string id, int channels, PixelType pixelType)
        {
            this.Id = id;
            this.Channels = channels;
            this.PixelType = pixelType;

            PixelSize = PixelSize.Default;
        }

        public ScopeDescription(string id, int channels, PixelType pixelType, int frames, int planes, Rectangle bounds)
        {
            this.Id = id;
            this.Channels = channels;
            this.PixelType = pixelType;
            this.Frames = frames;
            this.Planes = planes;
            this.Bounds = bounds;

            PixelSize = PixelSize.Default;
        }

        public ScopeDescription(IImage5D image)
        {
            // A null image yields an empty description: null Id and Name, zero counts and bounds,
            // default pixel size.
            if (image == null)
            {
                PixelSize = PixelSize.Default;

                return;
            }

            // The 5D bounds split into the counts here: SizeC gives Channels, SizeT gives Frames,
            // SizeZ gives Planes and Bounds2D the XY rectangle.
            var b = image.Bounds;

            // -- description
            Id = image.Id;
            Name = image.Name;

            Channels = b.SizeC;
            PixelType = image.PixelType;

            Frames = b.SizeT;
            Planes = b.SizeZ;
            Bounds = b.Bounds2D;

            // -- dimensions
            PixelSize = image.PixelSize;
        }

        /// <summary>
        /// Assigns real-wold pixel dimensions in micrometer.
        /// </summary>
        /// <param name="x">pixel width (in um)</param>
        /// <param name="y">pixel height (in um)</param>
        /// <param name="z">focus plane distance (in um) - meaningless for 2d images</param>
        public void SetPixelSize(double x, double y, double z)
        {
            // The three-value PixelSize constructor fixes Unit to micrometers.
            PixelSize = new PixelSize(x, y, z);
        }
    }
}
