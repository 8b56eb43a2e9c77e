/*
 * Reads one plane of a channel's image data over a subregion and, where needed, maps it to 8-bit
 * gray. The ReadScaled overloads zoom the scope bounds and lead into ReadRawAndScaled. That method
 * reads the data through ReadRawChannelData and, for 16-bit, 32-bit or float data, rescales it
 * linearly into GRAY8 with ScaleDataBuffer. A missing channel or scope gives false rather than an
 * exception.
 */
using System;
using System.Drawing;

using calnera.browser;
using calnera.ImageAbstraction;
using Colocalization.data;

namespace Colocalization.filter
{
    internal class ChannelDataReader
    {
        public static bool ReadScaled(ChannelInfo channel, ManagedImageBuffer dataBuffer, double zoom, Rectangle subregion)
        {
            if (channel == null)
                return false;

            if(channel.Scope == null)
                return false;

            Rectangle scopeBounds = channel.Scope.Bounds.Bounds2D;
            RectUtil.Zoom(ref scopeBounds, zoom);

            return ReadScaled(channel, dataBuffer, scopeBounds, subregion);
        }

        public static bool ReadScaled(ChannelInfo channel, ManagedImageBuffer dataBuffer, double zoomX, double zoomY, Rectangle subregion)
        {
            if (channel == null)
                return false;

            if (channel.Scope == null)
                return false;

            Rectangle scopeBounds = channel.Scope.Bounds.Bounds2D;
            RectUtil.Zoom(ref scopeBounds, zoomX, zoomY);

            return ReadScaled(channel, dataBuffer, scopeBounds, subregion);
        }

        public static bool ReadScaled(ChannelInfo channel, ManagedImageBuffer dataBuffer, Rectangle scopeBounds, Rectangle subregion)
        {
            // This raw buffer is only scratch space; the 8-bit result is delivered in dataBuffer.
            ManagedImageBuffer rawData = new ManagedImageBuffer(PixelType.GRAY8, 0, 0, 0, 0);
            return ReadRawAndScaled(channel, rawData, dataBuffer, scopeBounds, subregion);
        }

        public static bool ReadRawAndScaled(ChannelInfo channel, ManagedImageBuffer rawData, ManagedImageBuffer scaledData, Rectangle scopeBounds, Rectangle subRegion)
        {
            if (channel == null)
                return false;

            if (channel.Scope == null)
                return false;

            if (subRegion.Width == 0 || subRegion.Height == 0)
                return false;

            // 8-bit data needs no scaling, so it is read straight into scaledData and rawData is
            // left unfilled.
            if (channel.Scope.PixelType == PixelType.GRAY8)
            {
                return ReadRawChannelData(channel, scaledData, scopeBounds, subRegion);
            }

            if (!ReadRawChannelData(channel, rawData, scopeBounds, subRegion))
                return false;

            // Only these three types are rescaled; any other pixel type returns false after the
            // raw read. GRAY32_DBL samples are taken as UInt32.
            switch (channel.Scope.PixelType)
            {
                case PixelType.GRAY16:
                    ScaleDataBuffer<UInt16>(channel, rawData, scaledData, value => value);
                    return true;

                case PixelType.GRAY32_DBL:
                    ScaleDataBuffer<UInt32>(channel, rawData, scaledData, value => value);
                    return true;

                case PixelType.GRAY_FLOAT:
                    ScaleDataBuffer<Single>(channel, rawData, scaledData, value => value);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the channel's MinValue..MaxValue linearly onto 0..255, clamping out-of-range
        /// samples first. With min 100 and max 1100, a sample of 600 gives 500 * 255 / 1000 =
        /// 127.5, which is truncated to 127; a sample of 1500 clamps to 1100 and gives 255.
        /// </summary>
        private static void ScaleDataBuffer<T>(ChannelInfo channel, ManagedImageBuffer source, ManagedImageBuffer target, Func<T, double> cast)
        {
            double minValue = channel.MinValue;
            double maxValue = channel.MaxValue;
            double scale = maxValue - minValue;

            // The target is resized to the source's dimensions and allocated before the zero-range
            // check, so a channel with MinValue equal to MaxValue still yields a correctly sized
            // buffer, just cleared.
            target.Reset(PixelType.GRAY8, source.SizeX, source.SizeY, source.SizeZ, source.SizeC);
            target.Allocate();

            int sampleCount = source.SampleCount;

            if (scale == 0)
            {
                target.Clear();
                return;
            }

            var t1 = target.Data as byte[];
            var t2 = source.Data as T[];

            for (int i = 0; i < sampleCount; ++i)
            {
                double value = cast(t2[i]);

                if (value > maxValue)
                    value = maxValue;

                if (value < minValue)
                    value = minValue;

                t1[i] = (byte)((value - minValue) * 255 / scale);
            }
        }

        private static bool ReadRawChannelData(ChannelInfo channel, ImageBuffer imageBuffer, Rectangle scopeBounds, Rectangle region)
        {
            var scope = channel.Scope;
            if (scope == null)
            {
                return false;
            }

            // The buffer is resized to exactly the region, as one plane and one channel in the
            // scope's own pixel type; the read then uses the channel's T, Z and channel index.
            imageBuffer.Reset(scope.PixelType, region.Width, region.Height, 1, 1);
            imageBuffer.Allocate();

            scope.Get2D().ReadImage(scopeBounds, region, imageBuffer, channel.T, channel.Z, channel.Channel);
            return true;
        }
    }
}
