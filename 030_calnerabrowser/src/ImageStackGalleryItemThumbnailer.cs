/*
 * Makes thumbnails for image stack items. It reads the item's visible rectangle, scaled to fit the
 * thumbnail size, at the item's tick and plane through an RGB pixel reader into an unmanaged
 * buffer, then turns those pixels into a bitmap. If the item is not an image stack item, its
 * visible rectangle is empty, it has no scope, or the read fails, the dashed placeholder built in
 * the constructor is returned instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using static calnera.Browser;
using calnera.browser.gallery;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public class ImageStackGalleryItemThumbnailer : GalleryItemThumbnailer
    {
        /// <summary>
        /// Built once per instance, and the same image is returned for every fallback.
        /// </summary>
        private Image m_defaultThumbnail;

        public ImageStackGalleryItemThumbnailer(int thumbnailSize)
        {
            ThumbnailSize = new Size(thumbnailSize, thumbnailSize);
            m_defaultThumbnail = createDefaultThumbnail();
        }

        public ImageStackGalleryItemThumbnailer()
        {
            ThumbnailSize = new Size(100, 100);
            m_defaultThumbnail = createDefaultThumbnail();
        }

        public override unsafe Image createThumbnail(GalleryItem item)
        {
            Image image = null;
            ImageStackGalleryItem imageStackGalleryItem = item as ImageStackGalleryItem;
            if (imageStackGalleryItem != null && !imageStackGalleryItem.visibleRect.IsEmpty)
            {
                Rectangle visibleRect = imageStackGalleryItem.visibleRect;
                // The smaller ratio picks the tighter axis: a 400x200 rectangle fitted into
                // 100x100 gives min(0.25, 0.5) = 0.25.
                double num = Math.Min((double)ThumbnailSize.Width / (double)visibleRect.Width, (double)ThumbnailSize.Height / (double)visibleRect.Height);
                RectUtil.Zoom(ref visibleRect, num);
                // Four bytes per pixel for the ARGB output, sized from the rectangle after
                // zooming.
                int bufferSize = visibleRect.Width * visibleRect.Height * 4;
                byte* ptr = (byte*)MemHelper.CoTaskMemAlloc((ulong)bufferSize);
                Span<byte> span = new Span<byte>(ptr, bufferSize);
                uint[] visibleChannels = imageStackGalleryItem.visibleChannels;
                int channelCount = visibleChannels.Length;
                // The uint channel indices are copied into ints for ReadRGB.
                int[] array = new int[channelCount];
                for (int i = 0; i < channelCount; i++)
                {
                    array[i] = (int)visibleChannels[i];
                }

                // Nearest-neighbour is used at 1:1 or when enlarging; the configured interpolation
                // applies only when shrinking.
                Interpolation interpolation = Interpolation.Nearest;
                if (num < 1.0)
                {
                    interpolation = BrowserSettings.InterpolationOnScaleDown;
                }

                IImage5D scope = imageStackGalleryItem.scope;
                if (scope != null)
                {
                    IPixelReaderRGB rGB = PixelAccessor.GetRGB(scope);
                    Rectangle rect = visibleRect;
                    Rectangle srcClip = rect;
                    // The same rectangle serves as both target and source clip; a false return
                    // leaves image null, so the placeholder is returned.
                    if (rGB.ReadRGB(rect, srcClip, span, imageStackGalleryItem.tick, imageStackGalleryItem.plane, RgbMode.ARGB, interpolation, 1f, array))
                    {
                        image = SimpleDraw.NewBitmapRGB(ptr, visibleRect.Width, visibleRect.Height);
                    }
                }

                MemHelper.CoTaskMemFree(ptr);
            }

            if (image != null)
            {
                GC.KeepAlive(this);
                return image;
            }

            return getDefaultThumbnail();
        }

        public override Image getDefaultThumbnail()
        {
            return m_defaultThumbnail;
        }

        public Image createDefaultThumbnail()
        {
            Bitmap bitmap = new Bitmap(ThumbnailSize.Width, ThumbnailSize.Height);
            Graphics graphics = Graphics.FromImage(bitmap);
            Pen pen = new Pen(Color.FromArgb(30, 30, 30), 2f);
            pen.DashStyle = DashStyle.Dash;
            // The last argument is one thirtieth of the height, but at least 4: a 100-pixel
            // thumbnail gives 3, which is raised to 4. The rectangle is inset by one pixel on each
            // side.
            int num = ThumbnailSize.Height / 30;
            int height = ThumbnailSize.Height - 2;
            int width = ThumbnailSize.Width - 2;
            SimpleDraw.Rectangle(graphics, pen, 1, 1, width, height, Math.Max(4, num));
            if (graphics != null)
            {
                graphics.Dispose();
            }

            GC.KeepAlive(this);
            return bitmap;
        }
    }

}
