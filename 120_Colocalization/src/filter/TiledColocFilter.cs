/*
 * Counts pixel value pairs of two channels into a 256 by 256 table over a rectangle, one tile at a
 * time. runTiled cuts the rectangle into tiles at most MaxTileSize on a side and gives each tile
 * one progress unit. processTile reads both channels over the tile, scaled to 8 bits, and
 * increments the cell indexed by the two values. A derived class must set m_ch1Info, m_ch2Info and
 * m_data before the first call.
 */
using Colocalization.data;
using System;
using System.Drawing;

namespace Colocalization.filter
{
    internal class TiledColocFilter
    {
        protected void runTiled(Rectangle region, calnera.ImageAbstraction.IProgressMonitor progressMonitor)
        {
            // Tile counts round up: a width of 5000 gives two full tiles of 2048 plus one of 904,
            // so 3.
            int tilesX = region.Width / MaxTileSize;
            if (region.Width % MaxTileSize != 0)
                ++tilesX;

            int tilesY = region.Height / MaxTileSize;
            if (region.Height % MaxTileSize != 0)
                ++tilesY;

            int tileCount = tilesX * tilesY;
            int currentTile = 0;
            progressMonitor.BeginTask(string.Empty, tileCount);

            Rectangle tileRect = new Rectangle();
            for (int y = region.Top; y < region.Bottom; )
            {
                int bottom = Math.Min(y + MaxTileSize, region.Bottom);
                for (int x = region.Left; x < region.Right; )
                {
                    // On cancellation, the counts from tiles already processed stay in the table.
                    if (progressMonitor.IsCanceled)
                        return;

                    ++currentTile;

                    int right = Math.Min(x + MaxTileSize, region.Right);
                    tileRect = Rectangle.FromLTRB(x, y, right, bottom);
                    var subMonitor = new calnera.ImageAbstraction.SubProgressMonitor(progressMonitor, 1);
                    processTile(tileRect, subMonitor);
                    subMonitor.Done();

                    x = right;
                }

                y = bottom;
            }
        }

        protected void processTile(Rectangle subregion, calnera.ImageAbstraction.IProgressMonitor progressMonitor)
        {
            if (progressMonitor.IsCanceled)
                return;

            var ch1Buffer = new calnera.ImageAbstraction.ManagedImageBuffer(calnera.ImageAbstraction.PixelType.UInt8, 0, 0, 0, 0);
            if (!ChannelDataReader.ReadScaled(m_ch1Info, ch1Buffer, 1, subregion))
                return;

            var ch2Buffer = new calnera.ImageAbstraction.ManagedImageBuffer(calnera.ImageAbstraction.PixelType.UInt8, 0, 0, 0, 0);
            if (!ChannelDataReader.ReadScaled(m_ch2Info, ch2Buffer, 1, subregion))
                return;

            int sampleCount = ch1Buffer.SampleCount;
            // Both buffers come from the same subregion and are indexed with the first buffer's
            // sample count. Each byte sample indexes the 256-wide table directly.
            var data1 = ch1Buffer.Data as byte[];
            var data2 = ch2Buffer.Data as byte[];

            for (int i = 0; i < sampleCount; ++i)
            {
                var ch1 = data1![i];
                var ch2 = data2![i];
                ++m_data[ch1, ch2];
            }
        }

        public static int MaxTileSize = 2048;
        public static int MaxUntiledPixelCount = 256 * 256 * 64;

        protected ChannelData m_ch1Info;
        protected ChannelData m_ch2Info;
        protected long[,] m_data;
    }
}
