using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.eveviewer.tools.Interactors
{
    internal static class ImageFrameExtensions
    {
        /// <summary>The pixel rectangle the image covers at a time point (every frame of a stack has the same extent).</summary>
        public static Rectangle GetFrameRectangle(this IImage5D image, int frame) => image.Bounds.Bounds2D;
    }
}
