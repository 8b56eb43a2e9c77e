/*
 * Writes one channel of a tile's aligned image into a target 5-D image at a fixed frame and plane.
 * WriteImageData places the buffer at the tile's AlignedBounds. It silently does nothing when the
 * buffer does not match that rectangle's size, has more than one channel, or has a pixel type
 * other than Scope's.
 */
using System;
using Microsoft.Extensions.Logging;
using calnera.alignment.core;
using calnera.ImageAbstraction;
using browser = calnera.browser;

namespace calnera.alignment {

    public class OutputRegion {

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
        /// Requires Scope to be set and the buffer to be sized exactly to AlignedBounds; for
        /// example, aligned bounds of 512x400 need a 512x400 buffer.
        /// </summary>
        public void WriteImageData(Tile tile, ImageBuffer imageBuffer, int channel) {
            var image = m_scope;
            var outputBounds = tile.AlignedBounds;
            if(imageBuffer.Width != outputBounds.Width || imageBuffer.Height != outputBounds.Height) {
                GC.KeepAlive(this);
                return;
            } else if(imageBuffer.SizeC != 1) {
                GC.KeepAlive(this);
                return;
            } else if(imageBuffer.PixelType != image.PixelType) {
                GC.KeepAlive(this);
                return;
            }

            // The writer puts the buffer at the AlignedBounds position, so neighbouring tiles may
            // overwrite each other where those rectangles overlap.
            var writer = PixelAccessor.GetWriter2D(image, null);
            writer.WriteImage(outputBounds, imageBuffer, m_frame, m_plane, channel);
            GC.KeepAlive(this);
        }
    }
}
