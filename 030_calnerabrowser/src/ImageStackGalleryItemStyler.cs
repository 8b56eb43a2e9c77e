/*
 * Styles image stack gallery items: the empty background uses the product's viewer background
 * image, or a built-in resource when that lookup returns null, and the brushes for selected items
 * are replaced with dark grays.
 */
using System;
using System.Drawing;
using static calnera.Browser;
using calnera.browser.gallery;
using calnera.browser.runtime;

namespace calnera.browser
{
    public class ImageStackGalleryItemStyler : FilmStripGalleryItemStyler
    {
        public ImageStackGalleryItemStyler()
        {
            // If loading or assigning the image throws, the finally block disposes the partly
            // built styler before the exception leaves the constructor.
            bool flag = false;
            try
            {
                Image backgroundImage = Product.GetImage(ProductConstants.ViewerBackground, null) ?? GalleryViewResources.background_image;
                base.EmptyBackgroundImage = backgroundImage;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Dispose(true);
                }
            }
        }

        public override void initializePaintAttributes()
        {
            // The base call runs first so that these two brushes replace its defaults; the focused
            // selection (80) is lighter than the unfocused one (55).
            base.initializePaintAttributes();
            Color color = Color.FromArgb(80, 80, 80);
            m_bgSelectedFocusBrush = new SolidBrush(color);
            color = Color.FromArgb(55, 55, 55);
            m_bgSelectedNoFocusBrush = new SolidBrush(color);
            GC.KeepAlive(this);
        }
    }

}
