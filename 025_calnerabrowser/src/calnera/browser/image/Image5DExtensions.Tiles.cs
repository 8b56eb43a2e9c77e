using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser.image
{
    public static partial class Image5DExtensions
    {
        /// <summary>
        /// The size of the tiles the image core keeps a plane of a frame in; an image without a
        /// native scope is one tile.
        /// </summary>
        public static Size GetTileSize(this IImage5D image, int frame, int plane)
        {
            ScopeBasePtr scope = TryGetScope(image);
            return scope.IsNull ? image.Bounds.Bounds2D.Size : scope.GetTileSize(frame, plane);
        }
    }
}
