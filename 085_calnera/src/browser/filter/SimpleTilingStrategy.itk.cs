using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    public partial class SimpleTilingStrategy
    {
        /// <summary>
        /// The part of each buffer read last that lies inside its source image (buffer
        /// coordinates); the rest of the buffer is 0.
        /// </summary>
        protected List<Rectangle> m_readRectangles = new List<Rectangle>();

        /// <summary>
        /// Cuts the region (the first output's, or the first source's when there is no output)
        /// into tiles of at most the tile size, row by row, and processes each; subregions are
        /// relative to the region.
        /// </summary>
        public override void run(TiledFilter filter, List<FilterRegion> sources, List<FilterRegion> outputs, IProgressMonitor monitor)
        {
            Size size = (outputs.Count > 0 ? outputs[0] : sources[0]).Size;
            int tileWidth = (int)Math.Max(1, m_tileWidth), tileHeight = (int)Math.Max(1, m_tileHeight);
            int tilesX = (size.Width + tileWidth - 1) / tileWidth, tilesY = (size.Height + tileHeight - 1) / tileHeight;
            m_numTiles = tilesX * tilesY;
            monitor.BeginTask(m_numTiles);
            for (int y = 0; y < size.Height; y += tileHeight)
            {
                for (int x = 0; x < size.Width; x += tileWidth)
                {
                    if (monitor.IsCanceled)
                        return;
                    var tile = new Rectangle(x, y, Math.Min(tileWidth, size.Width - x), Math.Min(tileHeight, size.Height - y));
                    var tileMonitor = new SubProgressMonitor(monitor, 1);
                    tileMonitor.BeginTask(1);
                    processRegion(filter, sources, outputs, tile, tileMonitor);
                    tileMonitor.Done();
                }
            }
            monitor.Done();
        }

        /// <summary>
        /// Reads subRegion (relative to each region) of the region's channel channelIndex into a
        /// new buffer per region; pixels outside the source image stay 0.
        /// </summary>
        protected unsafe void readDataBuffer(List<FilterRegion> regions, DataBufferArray buffers, Rectangle subRegion, int channelIndex)
        {
            m_readRectangles.Clear();
            for (int i = 0; i < regions.Count; i++)
            {
                FilterRegion region = regions[i];
                Rectangle rect = subRegion;
                rect.Offset(region.Location);
                uint channel = (uint)region.Channels[channelIndex];
                DataBuffer* buffer = DataBuffer.Create(rect.Width, rect.Height, region.Source.PixelType);
                buffers[i] = buffer;
                Rectangle inside = Rectangle.Intersect(rect, region.Source.BoundingRectangle);
                if (inside == rect)
                {
                    FilterUtil.readBuffer(region, rect, channel, buffer);
                }
                else if (inside.Width > 0 && inside.Height > 0)
                {
                    DataBuffer* part = DataBuffer.Create(inside.Width, inside.Height, buffer->PixelType);
                    try
                    {
                        FilterUtil.readBuffer(region, inside, channel, part);
                        int sample = buffer->SampleSize, row = inside.Width * sample;
                        for (int y = 0; y < inside.Height; y++)
                        {
                            byte* from = (byte*)part->Data + (long)y * row;
                            byte* to = (byte*)buffer->Data + ((long)(inside.Y - rect.Y + y) * rect.Width + (inside.X - rect.X)) * sample;
                            Buffer.MemoryCopy(from, to, row, row);
                        }
                    }
                    finally
                    {
                        DataBuffer.Free(part);
                    }
                }
                m_readRectangles.Add(inside.Width > 0 && inside.Height > 0 ? new Rectangle(inside.X - rect.X, inside.Y - rect.Y, inside.Width, inside.Height) : Rectangle.Empty);
            }
        }

        /// <summary>A new zeroed buffer of subRegion's size and the output's pixel type per output region.</summary>
        protected unsafe void createOutputBuffer(List<FilterRegion> regions, DataBufferArray buffers, Rectangle subRegion, int channelIndex)
        {
            for (int i = 0; i < regions.Count; i++)
            {
                buffers[i] = DataBuffer.Create(subRegion.Width, subRegion.Height, regions[i].Source.PixelType);
            }
        }

        /// <summary>Frees the buffers and empties their slots.</summary>
        protected unsafe void disposeBuffer(DataBufferArray buffers)
        {
            for (int i = 0; i < buffers.Length; i++)
            {
                DataBuffer.Free(buffers[i]);
                buffers[i] = DataBufferPtr.Zero;
            }
        }
    }
}
