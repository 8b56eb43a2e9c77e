using System.Drawing;

namespace calnera.browser.gallery
{
    /// <summary>
    /// The items a layouter places in one area of its layout, first to last, walked like any
    /// GalleryItemCollection; it also tells the area it covers and the layouter it came from.
    /// </summary>
    public abstract class VisibleGalleryItemCollection : GalleryItemCollection
    {
        public abstract Rectangle getLayoutArea();

        public abstract GalleryLayouter getLayouter();
    }
}
