using System;
using System.Drawing;

namespace calnera.browser.filter
{
    /// <summary>Moves the pixels of a rectangle of one channel between a filter region's source and a buffer.</summary>
    public static class FilterUtil
    {
        /// <summary>Reads rect (source coordinates, unscaled) of channel into buffer, which must be rect's size.</summary>
        public static unsafe void readBuffer(FilterRegion region, Rectangle rect, uint channel, DataBufferPtr buffer)
        {
            DataBuffer* b = buffer;
            region.Source.Read(region.Source.BoundingRectangle, rect, b->Data, b->Size, region.Frame, region.Plane, (int)channel);
        }

        /// <summary>Writes buffer, which must be rect's size, to rect (source coordinates) of channel.</summary>
        public static unsafe void writeBuffer(FilterRegion region, Rectangle rect, uint channel, DataBufferPtr buffer)
        {
            DataBuffer* b = buffer;
            region.Source.Write(b->Data, b->Size, rect, region.Frame, region.Plane, (int)channel);
        }
    }
}
