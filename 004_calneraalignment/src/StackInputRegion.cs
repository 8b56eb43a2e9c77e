/*
 * Reads pixel data for a tile out of one frame and plane of a 5-D image. ReadImageData picks the
 * region to read, resizes the caller's buffer to that region, the image's pixel type and a single
 * channel, then copies one channel into it. The buffer is left unallocated when the region holds
 * more than int.MaxValue samples.
 */
using System;
using calnera.ImageAbstraction;
using browser = calnera.browser;
using System.Drawing;
using Microsoft.Extensions.Logging;
using calnera.alignment.core;

namespace calnera.alignment {

    public class StackInputRegion : InputRegion {

        /// <summary>
        /// An empty rectangle means "use each tile's own bounds"; a non-empty one makes every tile
        /// read this same region.
        /// </summary>
        private Rectangle m_bounds;

        public Rectangle Bounds {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        private browser.Document m_document;

        public browser.Document Document {
            get { return m_document; }
            set { m_document = value; }
        }

        private IImage5D m_scope;

        public IImage5D Scope {
            get { return m_scope; }
            set { m_scope = value; }
        }

        private int m_plane;

        public int Plane {
            get { return m_plane; }
            set { m_plane = value; }
        }

        private int m_frame;

        public int Frame {
            get { return m_frame; }
            set { m_frame = value; }
        }

        /// <summary>
        /// Reports the channel count of Scope; Scope must be set.
        /// </summary>
        public virtual int getNumChannels() {
            int channelCount = m_scope.Bounds.SizeC;
            GC.KeepAlive(this);
            return channelCount;
        }

        public virtual void ReadImageData(Tile tile, ImageBuffer imageBuffer, int channel) {
            var image = m_scope;
            // The full 2-D extent of the image, which tells the reader how the ROI sits within it.
            System.Drawing.Rectangle imageBounds = image.Bounds.Bounds2D;

            Rectangle ROI = default(Rectangle);
            if(m_bounds.IsEmpty) {
                ROI = tile.Bounds;
            } else {
                ROI = m_bounds;
            }
            // Resizes the buffer to the ROI, replacing whatever size and pixel type the caller had
            // set.
            imageBuffer.Reset(image.PixelType, ROI.Width, ROI.Height, 1, 1);
            // For example, a 70000x70000 region has 4.9e9 samples, which exceeds int.MaxValue, so
            // it is logged and left unread.
            if(imageBuffer.SampleCount > int.MaxValue) {
                ILogger log = LogManager.GetLogger("Alignment.StackInputRegion");
                log.ErrorFormat("Can not read image data for tile. Bounds to large {0}.", tile.Bounds.ToString());
                GC.KeepAlive(this);
                return;
            }

            imageBuffer.Allocate();

            var reader = PixelAccessor.Get2D(image, null);
            // Copies only the requested channel from this region's frame and plane.
            reader.ReadImage(imageBounds, ROI, imageBuffer, m_frame, m_plane, channel);
            GC.KeepAlive(this);
        }
    }
}
