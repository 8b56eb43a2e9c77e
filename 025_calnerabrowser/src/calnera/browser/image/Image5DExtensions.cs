using System.Drawing;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser.image
{
    /// <summary>
    /// Ties an image of an open document to the document's image stack: its native scope and the
    /// bounds of its frames.
    /// </summary>
    public static partial class Image5DExtensions
    {
        /// <summary>
        /// The native scope of the image in the image stack of the open document that holds its
        /// container, or ScopeBasePtr.Zero when no open document holds it.
        /// </summary>
        public static ScopeBasePtr TryGetScope(this IImage5D image)
        {
            if (image == null || image.Container == null)
            {
                return ScopeBasePtr.Zero;
            }
            Document document = Browser.DocumentHandler.FindDocument(image.Container);
            if (document == null)
            {
                return ScopeBasePtr.Zero;
            }
            ImageStackPtr imageStack = document.TryGetImageStack();
            return imageStack.IsNull ? ScopeBasePtr.Zero : imageStack.GetScope(image.Id);
        }

        /// <summary>
        /// The xy bounds of one frame of the image; an image without a native scope has the same
        /// bounds in every frame.
        /// </summary>
        public static Rectangle GetFrameRectangle(this IImage5D image, int frame)
        {
            ScopeBasePtr scope = TryGetScope(image);
            return scope.IsNull ? image.Bounds.Bounds2D : scope.getBoundingRectangle(frame);
        }
    }
}
