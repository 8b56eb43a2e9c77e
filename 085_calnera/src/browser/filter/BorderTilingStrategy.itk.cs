using System;
using System.Drawing;

namespace calnera.browser.filter
{
    public partial class BorderTilingStrategy
    {
        /// <summary>
        /// Fills the pixels of each source buffer that lay outside the source image with the
        /// nearest pixel inside it, so the filter sees the image edge continued into the border.
        /// </summary>
        protected unsafe void addBorder(DataBufferArray buffers, Rectangle borderedSubRegion, int channelIndex)
        {
            for (int i = 0; i < buffers.Length && i < m_readRectangles.Count; i++)
            {
                DataBuffer* buffer = buffers[i];
                Rectangle inside = m_readRectangles[i];
                if (buffer == null || inside.Width <= 0 || inside.Height <= 0)
                    continue;
                if (inside == new Rectangle(0, 0, buffer->Width, buffer->Height))
                    continue;
                int sample = buffer->SampleSize;
                byte* data = (byte*)buffer->Data;
                for (int y = 0; y < buffer->Height; y++)
                {
                    int fromY = Math.Min(Math.Max(y, inside.Top), inside.Bottom - 1);
                    for (int x = 0; x < buffer->Width; x++)
                    {
                        if (y == fromY && x >= inside.Left && x < inside.Right)
                            continue;
                        int fromX = Math.Min(Math.Max(x, inside.Left), inside.Right - 1);
                        Buffer.MemoryCopy(data + ((long)fromY * buffer->Width + fromX) * sample, data + ((long)y * buffer->Width + x) * sample, sample, sample);
                    }
                }
            }
        }

        /// <summary>Cuts the border off each output buffer, leaving the tile's own pixels.</summary>
        protected unsafe void removeBorder(DataBufferArray buffers)
        {
            for (int i = 0; i < buffers.Length; i++)
            {
                DataBuffer* buffer = buffers[i];
                if (buffer == null)
                    continue;
                int width = buffer->Width - (int)m_border.horizontal(), height = buffer->Height - (int)m_border.vertical();
                int sample = buffer->SampleSize, row = width * sample;
                byte* data = (byte*)buffer->Data;
                byte[] line = new byte[Math.Max(0, row)];
                for (int y = 0; y < height; y++)
                {
                    // through a copy of the row: source and target may overlap
                    byte* from = data + ((long)(y + m_border.top) * buffer->Width + m_border.left) * sample;
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)from, line, 0, row);
                    System.Runtime.InteropServices.Marshal.Copy(line, 0, (IntPtr)(data + (long)y * row), row);
                }
                buffer->Width = width;
                buffer->Height = height;
            }
        }
    }
}
