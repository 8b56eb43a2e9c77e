using System.Drawing;
using calnera.browser.gallery;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// A gallery item for one plane of an image set: the set (scope), the time point (tick) and
    /// plane it shows, the part of the image to show (visibleRect) and the channels drawn into
    /// its thumbnail.
    /// </summary>
    public class ImageStackGalleryItem : GalleryItem
    {
        public ImageStackGalleryItem(GalleryItemReference iref) : base(iref)
        {
        }

        public IImage5D scope;
        public int tick;
        public int plane;
        public Rectangle visibleRect;
        public uint[] visibleChannels;
    }
}
