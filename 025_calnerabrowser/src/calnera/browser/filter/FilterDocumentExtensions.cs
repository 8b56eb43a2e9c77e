using System.Drawing;
using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class DocumentHandlerImpl
    {
        /// <summary>A temporary document of one scope, made by the program's document handler.</summary>
        public static Document createTemporaryDocument(ScopeDescription scopeDescription)
        {
            return calnera.Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scopeDescription));
        }
    }

    /// <summary>Short forms the filter callers use for documents and images.</summary>
    public static class FilterDocumentExtensions
    {
        /// <summary>A temporary document of one scope.</summary>
        public static Document createTemporaryDocument(this DocumentHandlerImpl documentHandler, ScopeDescription scopeDescription)
        {
            return documentHandler.createTemporaryDocument(new StackDescription(scopeDescription));
        }

        /// <summary>The xy bounds of a plane of a frame: the frame's bounds, as every plane of a frame has them.</summary>
        public static Rectangle GetPlaneRectangle(this IImage5D image, int frame, int plane)
        {
            return image.GetFrameRectangle(frame);
        }
    }
}
