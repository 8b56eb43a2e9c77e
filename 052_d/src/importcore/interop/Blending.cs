using System;
using System.Drawing;
using calnera.browser;
using calnera.ImageAbstraction;
using MHImageBuffer = calnera.MediaHandler.ImageBuffer;
using MHPixelType = calnera.MediaHandler.PixelType;

#nullable disable
// The managed rest of the interop library whose native half (the C++ blending, conversion and
// transform code) is absent: the same work, done on the pixel buffers of calnera.MediaHandler.

internal partial class ImageBufferConverter
{
    /// <summary>Reads sample i of a grey buffer as a double.</summary>
    internal static unsafe double Get(MHImageBuffer buffer, long i)
    {
        switch (buffer.PixelType)
        {
            case MHPixelType.UInt8: return ((byte*)buffer.DataPtr)[i];
            case MHPixelType.UInt16: return ((ushort*)buffer.DataPtr)[i];
            case MHPixelType.UInt32: return ((uint*)buffer.DataPtr)[i];
            default: return ((float*)buffer.DataPtr)[i];
        }
    }

    /// <summary>Writes sample i of a grey buffer, clamped to the range of its type.</summary>
    internal static unsafe void Set(MHImageBuffer buffer, long i, double value)
    {
        switch (buffer.PixelType)
        {
            case MHPixelType.UInt8: ((byte*)buffer.DataPtr)[i] = (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(value))); break;
            case MHPixelType.UInt16: ((ushort*)buffer.DataPtr)[i] = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(value))); break;
            case MHPixelType.UInt32: ((uint*)buffer.DataPtr)[i] = (uint)Math.Max(0, Math.Min(uint.MaxValue, Math.Round(value))); break;
            default: ((float*)buffer.DataPtr)[i] = (float)value; break;
        }
    }

    /// <summary>Shapes dest as src (keeping dest's pixel type) and copies every sample, value by value.</summary>
    private static void ConvertValues(MHImageBuffer src, MHImageBuffer dest)
    {
        dest.Reset(dest.PixelType, src.SizeX, src.SizeY, src.SizeC);
        dest.Allocate();
        long count = (long)src.SizeX * src.SizeY * src.SizeC;
        for (long i = 0; i < count; i++)
            Set(dest, i, Get(src, i));
    }

    private static void convert_uchar_to_uchar(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_uchar_to_ushort(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ushort_to_uchar(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_uchar_to_ulong(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ulong_to_uchar(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_uchar_to_float(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_float_to_uchar(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ushort_to_ushort(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ushort_to_ulong(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ulong_to_ushort(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ushort_to_float(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_float_to_ushort(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ulong_to_ulong(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_ulong_to_float(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_float_to_ulong(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
    private static void convert_float_to_float(MHImageBuffer src, MHImageBuffer dest) => ConvertValues(src, dest);
}

namespace importcore.interop
{
    public partial class ImageBufferUtil
    {
        /// <summary>Copies the roi of every channel of source into target (shaped to the roi, source's pixel type).</summary>
        public static unsafe void Crop(MHImageBuffer source, Rectangle roi, MHImageBuffer target)
        {
            if (roi.X < 0 || roi.Y < 0 || roi.Right > source.SizeX || roi.Bottom > source.SizeY)
                throw new ArgumentException("The crop region lies outside the buffer.");
            target.Reset(source.PixelType, roi.Width, roi.Height, source.SizeC);
            target.Allocate();
            int sample = (int)(source.ChannelSize / ((long)source.SizeX * source.SizeY));
            for (int c = 0; c < source.SizeC; c++)
            {
                byte* src = (byte*)source.DataPtr + source.ChannelSize * c;
                byte* dst = (byte*)target.DataPtr + target.ChannelSize * c;
                for (int y = 0; y < roi.Height; y++)
                {
                    long rowBytes = (long)roi.Width * sample;
                    Buffer.MemoryCopy(src + ((long)(roi.Y + y) * source.SizeX + roi.X) * sample, dst + y * rowBytes, rowBytes, rowBytes);
                }
            }
        }
    }

    /// <summary>
    /// Blends the region about to be written with what the target holds there already: where the
    /// target has a pixel other than zero, the written value becomes the mean of both.
    /// </summary>
    public class SimpleBlendingTechnique : BlendingTechnique
    {
        public override void blendRegion(IImage5D targetScope, WriteRegionParams @params, double[] transformMatrix)
        {
            MHImageBuffer data = @params.dataBuffer;
            Rectangle region = Rectangle.Intersect(@params.region, new Rectangle(targetScope.Bounds.X, targetScope.Bounds.Y, targetScope.Bounds.SizeX, targetScope.Bounds.SizeY));
            if (data == null || region.IsEmpty)
                return;
            double[] existing = new double[region.Width * region.Height];
            if (!targetScope.Get2D().Read<double>(region, region, existing, @params.tick, @params.plane, @params.channel))
                return;
            for (int y = 0; y < region.Height; y++)
                for (int x = 0; x < region.Width; x++)
                {
                    double old = existing[y * region.Width + x];
                    if (old == 0)
                        continue;
                    long i = (long)(region.Y - @params.region.Y + y) * data.SizeX + (region.X - @params.region.X + x);
                    ImageBufferConverter.Set(data, i, (ImageBufferConverter.Get(data, i) + old) / 2);
                }
        }
    }

    /// <summary>
    /// Blends as SimpleBlendingTechnique; with a transform matrix the data is first moved by it
    /// (see AffineTransformWriter), so the blend happens where the data will be written.
    /// </summary>
    public class ComplexBlendingTechnique : SimpleBlendingTechnique
    {
        public override void blendRegion(IImage5D targetScope, WriteRegionParams @params, double[] transformMatrix)
        {
            if (transformMatrix != null)
            {
                MHImageBuffer moved = new MHImageBuffer();
                transform.AffineTransformWriter.Run(targetScope, @params, transformMatrix, moved, new NullProgressMonitor());
                @params.dataBuffer = moved;
            }
            base.blendRegion(targetScope, @params, null);
        }
    }
}

namespace importcore.interop.transform
{
    /// <summary>
    /// Moves written regions by an affine transform given as { m11, m12, m21, m22, dx, dy }
    /// (x' = m11 x + m21 y + dx, y' = m12 x + m22 y + dy), sampling the nearest source pixel.
    /// </summary>
    public static class AffineTransformWriter
    {
        private static PointF Apply(double[] m, double x, double y)
        {
            return new PointF((float)(m[0] * x + m[2] * y + m[4]), (float)(m[1] * x + m[3] * y + m[5]));
        }

        /// <summary>The smallest rectangle holding the transformed region.</summary>
        public static Rectangle GetTransformedBounds(double[] transform, Rectangle region)
        {
            if (transform == null || transform.Length != 6)
                return region;
            PointF[] corners =
            {
                Apply(transform, region.Left, region.Top), Apply(transform, region.Right, region.Top),
                Apply(transform, region.Left, region.Bottom), Apply(transform, region.Right, region.Bottom)
            };
            float x1 = float.MaxValue, y1 = float.MaxValue, x2 = float.MinValue, y2 = float.MinValue;
            foreach (PointF p in corners)
            {
                x1 = Math.Min(x1, p.X); y1 = Math.Min(y1, p.Y);
                x2 = Math.Max(x2, p.X); y2 = Math.Max(y2, p.Y);
            }
            int left = (int)Math.Floor(x1), top = (int)Math.Floor(y1);
            return new Rectangle(left, top, (int)Math.Ceiling(x2) - left, (int)Math.Ceiling(y2) - top);
        }

        /// <summary>
        /// Resamples the data of params into target (shaped to the transformed bounds, clipped to
        /// the target image) and moves params.region there; pixels no source pixel maps to are zero.
        /// </summary>
        public static void Run(IImage5D targetScope, WriteRegionParams @params, double[] transform, MHImageBuffer target, IProgressMonitor monitor)
        {
            MHImageBuffer source = @params.dataBuffer;
            Rectangle bounds = GetTransformedBounds(transform, @params.region);
            if (targetScope != null)
                bounds.Intersect(new Rectangle(targetScope.Bounds.X, targetScope.Bounds.Y, targetScope.Bounds.SizeX, targetScope.Bounds.SizeY));
            double det = transform[0] * transform[3] - transform[1] * transform[2];
            if (det == 0)
                throw new ArgumentException("The transform can't be inverted.");
            target.Reset(source.PixelType, Math.Max(0, bounds.Width), Math.Max(0, bounds.Height), source.SizeC);
            target.Allocate();
            target.Clear();
            for (int c = 0; c < source.SizeC; c++)
                for (int y = 0; y < bounds.Height && !monitor.IsCanceled; y++)
                    for (int x = 0; x < bounds.Width; x++)
                    {
                        // inverse of the transform, at the pixel centre
                        double tx = bounds.X + x + 0.5 - transform[4], ty = bounds.Y + y + 0.5 - transform[5];
                        double sx = (transform[3] * tx - transform[2] * ty) / det - @params.region.X;
                        double sy = (-transform[1] * tx + transform[0] * ty) / det - @params.region.Y;
                        int ix = (int)Math.Floor(sx), iy = (int)Math.Floor(sy);
                        if (ix < 0 || iy < 0 || ix >= source.SizeX || iy >= source.SizeY)
                            continue;
                        long plane = (long)c * source.SizeX * source.SizeY;
                        ImageBufferConverter.Set(target, (long)c * bounds.Width * bounds.Height + (long)y * bounds.Width + x, ImageBufferConverter.Get(source, plane + (long)iy * source.SizeX + ix));
                    }
            @params.region = bounds;
        }
    }
}

namespace importcore.interop
{
    public static class PixelTypeExtensions
    {
        /// <summary>The image core's pixel type of a reader pixel type (grey types only; others throw).</summary>
        public static calnera.ImageAbstraction.PixelType ToNative(this MHPixelType pixelType)
        {
            switch (pixelType)
            {
                case MHPixelType.UInt8: return calnera.ImageAbstraction.PixelType.UInt8;
                case MHPixelType.UInt16: return calnera.ImageAbstraction.PixelType.UInt16;
                case MHPixelType.UInt32: return calnera.ImageAbstraction.PixelType.UInt32;
                case MHPixelType.Float32: return calnera.ImageAbstraction.PixelType.Float32;
                default: throw new NotSupportedException("No image core pixel type for " + pixelType + ".");
            }
        }
    }
}
