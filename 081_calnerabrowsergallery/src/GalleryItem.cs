using System.Drawing;

namespace calnera.browser.gallery
{
    /// <summary>
    /// One entry of a gallery: the reference it stands for, its label and tooltip, its thumbnail
    /// and the default image shown while no thumbnail exists. A thumbnail stays shown after
    /// invalidateImage until the thumbnailer delivers the new one; ImageValid tells the gallery
    /// whether one must be requested.
    /// </summary>
    public class GalleryItem
    {
        private Image m_image;
        private bool m_imageValid;

        public GalleryItem(GalleryItemReference iref)
        {
            Reference = iref;
        }

        public GalleryItemReference Reference { get; }

        public string Label { get; set; }

        public string ToolTip { get; set; }

        /// <summary>Setting a thumbnail makes it valid.</summary>
        public virtual Image Image
        {
            get { return m_image; }
            set
            {
                m_image = value;
                m_imageValid = value != null;
            }
        }

        public Image DefaultImage { get; set; }

        public virtual bool ImageValid
        {
            get { return m_imageValid; }
        }

        public Size ImageSize
        {
            get { return m_image?.Size ?? Size.Empty; }
        }

        public void invalidateImage()
        {
            m_imageValid = false;
        }
    }
}
