/*
 * Describes one channel at a given plane and time point of a source region's image, and builds a
 * color bar from it. The constructor stores the region, sets the channel, plane and frame, and
 * then reads the display range. Every method that touches the image first calls
 * ValidateScopeAttributes. CreateColorBar fills a ramp of raw values in the image's pixel type,
 * lays it out as a strip and hands it to the channel settings to colorize.
 */
using calnera.browser;
using calnera.browser.image;
using imagecore.interop;
using System;
using System.Drawing;

namespace Colocalization.data
{
    internal class ChannelData : ChannelInfo
    {
        public ChannelData(SourceRegion sourceRegion, int channel, int z, int t)
            : base(sourceRegion.Scope, sourceRegion.Bounds)
        {
            m_sourceRegion = sourceRegion;

            T = t;
            Z = z;
            Channel = channel;
            // Runs after T, Z and Channel are set because it validates them before it reads the
            // channel's range. If validation fails, MinValue and MaxValue keep their defaults.
            UpdateMinMaxIntensityValues();
        }

        public Document? Document => m_sourceRegion.Document;

        public Rectangle GetPlaneRectangle()
        {
            if (!ValidateScopeAttributes())
                return Rectangle.Empty;
            return Scope!.GetPlaneRectangle(T, Z);
        }

        public void UpdateMinMaxIntensityValues()
        {
            if (!ValidateScopeAttributes())
                return;

            var channelSettings = Scope!.GetChannelSettings(Channel);
            MinValue = channelSettings.RangeMin;
            MaxValue = channelSettings.RangeMax;
        }

        public Bitmap? CreateColorBar(ChannelOrientation orientation)
        {
            if (!ValidateScopeAttributes())
                return null;

            // Each supported pixel type gets a cast from the double ramp value, and any other type
            // gives no bar.
            switch (Scope!.PixelType)
            {
                case calnera.ImageAbstraction.PixelType.UInt8: return CreateColorBuffer<byte>(orientation, d => (byte)d);
                case calnera.ImageAbstraction.PixelType.UInt16: return CreateColorBuffer<UInt16>(orientation, d => (UInt16)d);
                case calnera.ImageAbstraction.PixelType.Int32: return CreateColorBuffer<Int32>(orientation, d => (Int32)d);
                case calnera.ImageAbstraction.PixelType.Float32: return CreateColorBuffer<float>(orientation, d => (float)d);
                default: return null;
            }
        }

        /// <summary>
        /// T is checked before Z because the plane count comes from GetSizeZ(T) and can differ per
        /// frame. Each index must fall in the range from 0 up to, but not including, its size.
        /// </summary>
        public bool ValidateScopeAttributes()
        {
            var scope = Scope;
            if (scope == null)
                return false;

            var t = scope.Bounds.SizeT;
            if (T < 0 || T >= t)
                return false;

            var z = scope.GetSizeZ(T);
            if (Z < 0 || Z >= z)
                return false;

            var c = scope.Bounds.SizeC;
            if (Channel < 0 || Channel >= c)
                return false;

            return true;
        }

        private Bitmap? CreateColorBuffer<T>(ChannelOrientation orientation, Func<double, T> cast)
        {
            const int subSize = 256;
            const double scale = subSize - 1;
            double pixelOffset = MinValue;
            double pixelScale = MaxValue - MinValue;
            var lookupBuffer256 = new T[subSize];
            for (int i = 0; i < subSize; i++)
            {
                // Spreads MinValue to MaxValue evenly over 256 entries. With a range of 0 to 4095,
                // entry 0 is 0, entry 255 is 4095, and entry 128 is 2055.53, which the UInt16 cast
                // truncates to 2055.
                double pixelValue = i * pixelScale / scale + pixelOffset;
                lookupBuffer256[i] = cast(pixelValue);
            }

            T[] colorData = ApplyOrientation(lookupBuffer256, orientation, out Size colorBarSize);
            var bmp = Scope!.GetChannelSettings(Channel).Apply(colorData, colorBarSize.Width, colorBarSize.Height, 1.0f);
            return bmp;
        }

        private static T[] ApplyOrientation<T>(T[] lookupBuffer256, ChannelOrientation orientation, out Size size)
        {
            // Holds ten copies of the 256-entry ramp, which gives a strip ten pixels thick.
            var colorBuffer = new T[lookupBuffer256.Length * 10];
            size = Size.Empty;

            int n = 0;
            switch (orientation)
            {
                case ChannelOrientation.Horizontal:
                    for (int i = 0; i < 10; i++)
                        for (int j = 0; j < 256; j++)
                            colorBuffer[n++] = lookupBuffer256[j];
                    size = new Size(256, 10);
                    break;

                case ChannelOrientation.Vertical:
                    // Row i holds entry 255 - i, so the highest value ends up in the top row. Any
                    // other orientation leaves size empty and the buffer at default values.
                    for (int i = 0; i < 256; i++)
                        for (int j = 0; j < 10; j++)
                            colorBuffer[n++] = lookupBuffer256[255 - i];
                    size = new Size(10, 256);
                    break;
            }

            return colorBuffer;
        }

        private SourceRegion m_sourceRegion;
    }
}
