using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class RegionModifiedEventArgs
    {
        private readonly Rectangle? m_modifiedRect;

        /// <summary>The rectangle <paramref name="region"/> of one plane of one frame was written.</summary>
        public RegionModifiedEventArgs(IImage5D image, int frame, int plane, Rectangle region) : this(image, frame, plane)
        {
            m_modifiedRect = region;
        }

        /// <summary>The written rectangle; the whole plane of the image when none was named.</summary>
        public Rectangle ModifiedRect => m_modifiedRect ?? (Image?.Bounds.Bounds2D ?? Rectangle.Empty);
    }
}
