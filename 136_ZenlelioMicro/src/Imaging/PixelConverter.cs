/*
 * Pixel-buffer helpers that work through raw pointers. GetPixelsMinMax and the two ScalePixels
 * methods walk packed gray buffers or three-channel BGR buffers of 8-bit, 16-bit or float samples.
 * The accessor-based GetMinMax first copies a rectangle into a pinned float buffer and then runs
 * that scan on it. The line-pointer and pixel-index tables map output rows and columns onto source
 * ones by nearest-neighbour stepping. The CopyPixels overloads pin managed arrays where needed and
 * forward to the cancellable pointer overload, while CopyBitonal precomputes clipped row pointers
 * and a column map for its array-based overload. No state is shared between calls, and callers own
 * the buffers and must size them for the pixel count and type they pass.
 */
using System;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Utilities;
#pragma warning disable 1591

namespace Zenlelio.Micro.Imaging;
public partial class PixelConverter
{
    /// <summary>
    /// Query built from a lambda that asks an IApplicationServiceProvider for IImagingFunctions
    /// through GetServiceOrIgnoreAndDefault; being static and readonly, one instance serves the
    /// whole class.
    /// </summary>
    private static readonly CachedNestedQuery<IApplicationServiceProvider, IImagingFunctions> imgFunctionsQuery = new(i =>
        i.GetServiceOrIgnoreAndDefault<IImagingFunctions>());

    /// <summary>
    ///     Gets the pixels min max.
    /// </summary>
    /// <param name="sourceBuffer">The source buffer.</param>
    /// <param name="size">The size.</param>
    /// <param name="imagePixelType">Type of the image pixel.</param>
    /// <param name="min">min as float values for each channel (even for gray images).</param>
    /// <param name="max">max as float values for each channel (even for gray images).</param>
    public static void GetPixelsMinMax(nint sourceBuffer, int size, PixelType imagePixelType, ref float[] min, ref float[] max)
    {
        // Updates min and max in place rather than resetting them, so the caller must seed them
        // (GetMinMax uses float.MaxValue and float.MinValue) and can fold several buffers into one
        // result. size counts pixels, not samples: the three-channel types read 3 * size values.
        // Index 0 holds each pixel's first sample in memory, 1 the second and 2 the third. Pixel
        // types missing from the switch leave both arrays untouched, and size 0 reads nothing.
        unsafe
        {
            var src = (byte*)sourceBuffer;

            switch (imagePixelType)
            {
                // sizeC advances once per sample, so pixel n reads samples 3n, 3n + 1 and 3n + 2;
                // pixel 1 reads bytes 3, 4 and 5.
                case PixelType.Bgr24:
                    var sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = src[sizeC++];
                        // The min and max tests are independent ifs, not else-if, because with the
                        // MaxValue/MinValue seeds the first pixel must set both at once.
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }

                        val = src[sizeC++];
                        if (val < min[1])
                        {
                            min[1] = val;
                        }

                        if (val > max[1])
                        {
                            max[1] = val;
                        }

                        val = src[sizeC++];
                        if (val < min[2])
                        {
                            min[2] = val;
                        }

                        if (val > max[2])
                        {
                            max[2] = val;
                        }
                    }

                    break;

                // One byte per pixel indexed directly by cZ; min[1], max[1] and above are never
                // touched.
                case PixelType.Gray8:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = *((byte*)src + cZ);
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }
                    }

                    break;

                // Same walk as Bgr24 but on 16-bit samples, so sizeC counts ushorts. It is
                // reassigned here because switch sections share one scope and the variable
                // declared under Bgr24 is not assigned on this path.
                case PixelType.Bgr48:
                    sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = *((ushort*)src + sizeC++);
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }

                        val = *((ushort*)src + sizeC++);
                        if (val < min[1])
                        {
                            min[1] = val;
                        }

                        if (val > max[1])
                        {
                            max[1] = val;
                        }

                        val = *((ushort*)src + sizeC++);
                        if (val < min[2])
                        {
                            min[2] = val;
                        }

                        if (val > max[2])
                        {
                            max[2] = val;
                        }
                    }

                    break;

                // src is cast to ushort* before adding cZ, so each step moves two bytes.
                case PixelType.Gray16:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = *((ushort*)src + cZ);
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }
                    }

                    break;

                // Floats are compared as they are, negatives included; a NaN fails both
                // comparisons and so never becomes min or max.
                case PixelType.Bgr96Float:
                    sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = *((float*)src + sizeC++);
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }

                        val = *((float*)src + sizeC++);
                        if (val < min[1])
                        {
                            min[1] = val;
                        }

                        if (val > max[1])
                        {
                            max[1] = val;
                        }

                        val = *((float*)src + sizeC++);
                        if (val < min[2])
                        {
                            min[2] = val;
                        }

                        if (val > max[2])
                        {
                            max[2] = val;
                        }
                    }

                    break;

                case PixelType.Gray32Float:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var val = *((float*)src + cZ);
                        if (val < min[0])
                        {
                            min[0] = val;
                        }

                        if (val > max[0])
                        {
                            max[0] = val;
                        }
                    }

                    break;
            }
        }
    }

    /// <summary>
    ///     Scales the pixels.
    /// </summary>
    /// <param name="sourceBuffer">The source buffer.</param>
    /// <param name="destinationBuffer">The destination buffer.</param>
    /// <param name="size">The size.</param>
    /// <param name="imagePixelType">Type of the image pixel.</param>
    /// <param name="factor">The factor.</param>
    /// <param name="offset">The offset.</param>
    public static void ScalePixels(nint sourceBuffer, nint destinationBuffer, int size, PixelType imagePixelType, float factor, float offset)
    {
        // The source is always read as float samples; only the destination type follows
        // imagePixelType. Color types forward to the per-channel overload with the same factor and
        // offset for every channel. The three switches run one after another, but each type
        // matches in at most one of them, so Gray8 passes through the later two with no effect,
        // and types not named here write nothing and raise no error.
        unsafe
        {
            var src = (float*)sourceBuffer;
            var dst = (byte*)destinationBuffer;

            switch (imagePixelType)
            {
                case PixelType.Bgr24:
                    ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                    return;
                case PixelType.Gray8:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        // Adding 0.5 before the byte cast rounds to nearest instead of truncating:
                        // with offset 0 and factor 10, a sample of 1.26 gives 13.1 and stores 13,
                        // while 1.24 gives 12.9 and stores 12.
                        var scaled = (src[cZ] + offset) * factor + 0.5f;
                        // Clamps to 0..255 before the cast so out-of-range values saturate rather
                        // than wrap: -3.2 stores 0 and 300.5 stores 255. A NaN fails the first
                        // test and stores 255.
                        dst[cZ] = (byte)(scaled < 255 ? scaled > 0 ? scaled : 0 : 255);
                    }

                    break;
            }

            // dst2 stays an nint and is cast to ushort* on each write, so the indices count 16-bit
            // samples.
            var dst2 = destinationBuffer;
            switch (imagePixelType)
            {
                case PixelType.Bgr48:
                    ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                    break;

                case PixelType.Gray16:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        // Same rounding as Gray8, but the clamp is 0..65535.
                        var scaled = (*((float*)src + cZ) + offset) * factor + 0.5f;
                        *((ushort*)dst2 + cZ) = (ushort)(scaled < 65535 ? scaled > 0 ? scaled : 0 : 65535);
                    }

                    break;
            }

            var dst3 = (float*)destinationBuffer;
            switch (imagePixelType)
            {
                case PixelType.Bgr96Float:
                    ScalePixels(sourceBuffer, destinationBuffer, size, imagePixelType, factor, offset, factor, offset, factor, offset);
                    break;

                // Float output skips both the 0.5 rounding and the clamp, so results keep their
                // sign and fraction.
                case PixelType.Gray32Float:
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        *((float*)dst3 + cZ) = (*((float*)src + cZ) + offset) * factor;
                    }

                    break;
            }
        }
    }

    /// <summary>
    ///     Scales the pixels.
    /// </summary>
    /// <param name="sourceBuffer">The source buffer.</param>
    /// <param name="destinationBuffer">The destination buffer.</param>
    /// <param name="size">The size.</param>
    /// <param name="imagePixelType">Type of the image pixel.</param>
    /// <param name="factorRed">The factor red.</param>
    /// <param name="offsetRed">The offset red.</param>
    /// <param name="factorGreen">The factor green.</param>
    /// <param name="offsetGreen">The offset green.</param>
    /// <param name="factorBlue">The factor blue.</param>
    /// <param name="offsetBlue">The offset blue.</param>
    /// <exception cref="ArgumentException">Only RGB Pixeltypes are allowed</exception>
    public static void ScalePixels(nint sourceBuffer, nint destinationBuffer, int size, PixelType imagePixelType, float factorRed, float offsetRed, float factorGreen,
                                   float offsetGreen, float factorBlue, float offsetBlue)
    {
        // Handles only the three-channel types. Bgr24 and Bgr48 return after their loop,
        // Bgr96Float breaks out of the last switch, and every other type, gray ones included,
        // reaches the default branch and throws ArgumentException. The source holds three floats
        // per pixel: the first is scaled with the blue factor and offset, the second with green
        // and the third with red.
        unsafe
        {
            var src = (float*)sourceBuffer;
            var dst3 = (byte*)destinationBuffer;

            switch (imagePixelType)
            {
                case PixelType.Bgr24:
                    // src + sizeC steps in whole floats while dst3[sizeC] steps in bytes, so one
                    // counter serves both buffers: pixel 2 reads floats 6 to 8 and writes bytes 6
                    // to 8.
                    var sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        // A blue sample of 100 with offsetBlue -20 and factorBlue 0.5 gives 40.5
                        // and stores 40. With the same offset, a green factor of 3 gives 240.5 and
                        // stores 240, and a red factor of 4 gives 320.5 and clamps to 255.
                        var scaled = (*(float*)(src + sizeC) + offsetBlue) * factorBlue + 0.5f;
                        dst3[sizeC++] = (byte)(scaled < 255 ? scaled > 0 ? scaled : 0 : 255);
                        scaled = (*(float*)(src + sizeC) + offsetGreen) * factorGreen + 0.5f;
                        dst3[sizeC++] = (byte)(scaled < 255 ? scaled > 0 ? scaled : 0 : 255);
                        scaled = (*(float*)(src + sizeC) + offsetRed) * factorRed + 0.5f;
                        dst3[sizeC++] = (byte)(scaled < 255 ? scaled > 0 ? scaled : 0 : 255);
                    }

                    return;
            }

            // The ushort* view makes destination[sizeC] address 16-bit samples, in step with the
            // float index into src.
            var destination = (ushort*)destinationBuffer;
            switch (imagePixelType)
            {
                case PixelType.Bgr48:
                    var sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var scaled = (*(float*)(src + sizeC) + offsetBlue) * factorBlue + 0.5f;
                        // Clamped to 0..65535 so values beyond the 16-bit range saturate.
                        destination[sizeC++] = (ushort)(scaled < 65535 ? scaled > 0 ? scaled : 0 : 65535);
                        scaled = (*(float*)(src + sizeC) + offsetGreen) * factorGreen + 0.5f;
                        destination[sizeC++] = (ushort)(scaled < 65535 ? scaled > 0 ? scaled : 0 : 65535);
                        scaled = (*(float*)(src + sizeC) + offsetRed) * factorRed + 0.5f;
                        destination[sizeC++] = (ushort)(scaled < 65535 ? scaled > 0 ? scaled : 0 : 65535);
                    }

                    return;
            }

            var destination2 = (float*)destinationBuffer;
            switch (imagePixelType)
            {
                case PixelType.Bgr96Float:
                    // No rounding or clamping here; each channel gets the plain (value + offset) *
                    // factor.
                    var sizeC = 0;
                    for (var cZ = 0; cZ < size; cZ++)
                    {
                        var scaled = (*(float*)(src + sizeC) + offsetBlue) * factorBlue;
                        destination2[sizeC++] = scaled;
                        scaled = (*(float*)(src + sizeC) + offsetGreen) * factorGreen;
                        destination2[sizeC++] = scaled;
                        scaled = (*(float*)(src + sizeC) + offsetRed) * factorRed;
                        destination2[sizeC++] = scaled;
                    }

                    break;

                default:
                    throw new ArgumentException("Only RGB Pixeltypes are allowed");
            }
        }
    }

    /// <summary>
    ///     Gets the min max.
    /// </summary>
    /// <param name="imageDocument">The image document.</param>
    /// <param name="rect">The rect.</param>
    /// <param name="minVal">The min value.</param>
    /// <param name="maxVal">The max value.</param>
    [Obsolete("Please use Zenlelio.Micro.Analysis.CalculateMinMax(accessor, rect)")]
    public static void GetMinMax(ImageDocument imageDocument, Int32Rect rect, out float minVal, out float maxVal)
    {
        // Each accessor from Split2d is reduced over the same rect and the results are merged into
        // one pair. With an empty collection the seeds come back unchanged: minVal is
        // float.MaxValue and maxVal is float.MinValue.
        ImageAccessorCollection accessors = imageDocument.CreateAccessor().Split2d();
        var minValue = float.MaxValue;
        // float.MinValue is the most negative float, so any real sample raises it.
        var maxValue = float.MinValue;

        for (var i = 0; i < accessors.Count; i++)
        {
            float accessorMinValue, accessorMaxValue;
            GetMinMax(accessors[i], rect, out accessorMinValue, out accessorMaxValue);
            maxValue = Math.Max(accessorMaxValue, maxValue);
            minValue = Math.Min(accessorMinValue, minValue);
        }

        minVal = minValue;
        maxVal = maxValue;
    }

    /// <summary>
    ///     Gets the min max.
    /// </summary>
    /// <param name="imageAccessor">The image accessor.</param>
    /// <param name="rect">The rect.</param>
    /// <param name="minVal">The min value.</param>
    /// <param name="maxVal">The max value.</param>
    public static void GetMinMax(ImageAccessor imageAccessor, Int32Rect rect, out float minVal, out float maxVal)
    {
        // Converts the rect region to floats first, so every source pixel type is compared on one
        // float scale: gray images become Gray32Float and color images Bgr96Float. For color, the
        // three channel results collapse into one pair, so pixels (B 10, G 200, R 50) and (5, 90,
        // 255) give minVal 5 and maxVal 255.
        unsafe
        {
            if (!imageAccessor.PixelType.GetIsColor())
            {
                var bytesPerPixel = PixelType.Gray32Float.GetBytesPerPixel();
                // The stride is rect.Width pixels with no padding, so rows sit back to back in the
                // buffer.
                var stride = rect.Width * bytesPerPixel;

                // Sized for rect.Width * rect.Height samples. For a zero-area rect the buffer is
                // empty, GetPixelsMinMax reads nothing, and the seeds are returned.
                var rawBuffer = new float[rect.Width * rect.Height];
                var min = new [] { float.MaxValue };
                var max = new [] { float.MinValue };
                // fixed pins the managed array so the address handed to the copy and to the scan
                // stays valid until the block ends.
                fixed (float* rb = rawBuffer)
                {
                    imageAccessor.CopyPixelsToBuffer(imageAccessor.Bounds, Int32Rect.Empty, (nint)rb, rawBuffer.Length * bytesPerPixel, stride,
                        PixelType.Gray32Float, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
                    GetPixelsMinMax((nint)rb, rawBuffer.Length, PixelType.Gray32Float, ref min, ref max);
                    maxVal = max[0];
                    minVal = min[0];
                }
            }
            else
            {
                var bytesPerPixel = PixelType.Bgr96Float.GetBytesPerPixel();
                var stride = rect.Width * bytesPerPixel;

                // Three floats per pixel, hence the factor of 3 here and the division by 3 when
                // the pixel count is passed to GetPixelsMinMax.
                var rawBuffer = new float[rect.Width * rect.Height * 3];
                var min = new [] { float.MaxValue, float.MaxValue, float.MaxValue };
                var max = new [] { float.MinValue, float.MinValue, float.MinValue };
                fixed (float* rb = rawBuffer)
                {
                    imageAccessor.CopyPixelsToBuffer(imageAccessor.Bounds, Int32Rect.Empty, (nint)rb, rawBuffer.Length * bytesPerPixel, stride,
                        PixelType.Bgr96Float, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
                    GetPixelsMinMax((nint)rb, rawBuffer.Length / 3, PixelType.Bgr96Float, ref min, ref max);
                    maxVal = Math.Max(Math.Max(max[0], max[1]), max[2]);
                    minVal = Math.Min(Math.Min(min[0], min[1]), min[2]);
                }
            }
        }
    }

    /// <summary>
    ///     Gets the line pointer table.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <param name="stride">The stride.</param>
    /// <param name="xstart">The xstart.</param>
    /// <param name="pixelsize">The pixelsize.</param>
    /// <param name="ystart">The ystart.</param>
    /// <param name="heightIn">The height in.</param>
    /// <param name="heightOut">The height out.</param>
    /// <returns></returns>
    public static nint[] GetLinePtrTable(nint data, int stride, int xstart, int pixelsize, int ystart, int heightIn, int heightOut)
    {
        unsafe
        {
            // Returns one start pointer per output row, each shifted right by xstart * pixelsize
            // bytes, so output rows can be indexed straight into the source. A heightOut of 0
            // gives an empty table.
            var linePtrTable = new nint[heightOut];
            // Ratio of input rows to output rows, used only when the heights differ.
            var scaling = (float)heightIn / (float)heightOut;

            var xst = xstart * pixelsize;
            // The (long) cast keeps ystart * stride from overflowing int on large images before it
            // is added to the address.
            var ptr = (byte*)(data + ystart * (long)stride) + xst;

            // Equal heights are a plain translation: consecutive rows from ystart, each one stride
            // after the last.
            if (heightIn == heightOut)
            {
                for (var line = 0; line < heightOut; line++)
                {
                    linePtrTable[line] = (nint)ptr;
                    ptr += stride;
                }
            }
            else
            {
                for (var line = 0; line < heightOut; line++)
                {
                    // Rounds to the nearest source row. With heightIn 4 and heightOut 2 the
                    // scaling is 2, so output row 0 maps to ystart and row 1 to 2.5 truncated to
                    // 2, plus ystart. Results below 0 are set to row 0.
                    var lin = (int)((line * scaling) + 0.5) + ystart;
                    if (lin < 0)
                    {
                        lin = 0;
                    }

                    linePtrTable[line] = (nint)((byte*)(data + lin * (long)stride) + xst);
                }
            }

            return linePtrTable;
        }
    }

    /// <summary>
    ///     Gets the line pointer table.
    /// </summary>
    /// <param name="linesIn">The lines in.</param>
    /// <param name="ystart">The ystart.</param>
    /// <param name="xstart">The xstart.</param>
    /// <param name="pixelsize">The pixelsize.</param>
    /// <param name="heightIn">The height in.</param>
    /// <param name="heightOut">The height out.</param>
    /// <returns></returns>
    public static nint[] GetLinePtrTable(nint[] linesIn, int ystart, int xstart, int pixelsize, int heightIn, int heightOut)
    {
        // Picks entries from an existing row-pointer table instead of computing addresses from a
        // base. It truncates cLine * scaling with no 0.5 rounding, unlike the address-based
        // overload, then clamps into 0..linesIn.Length - 1. With heightIn 6, heightOut 3 and
        // ystart 1, the scaling is 2 and the output rows take entries 1, 3 and 5.
        unsafe
        {
            var linePtrTable = new nint[heightOut];
            var scaling = (float)heightIn / (float)heightOut;

            var xst = xstart * pixelsize;
            var inHeight = linesIn.Length;
            for (var cLine = 0; cLine < heightOut; cLine++)
            {
                int srcLine;
                if (heightIn == heightOut) //just a translation
                {
                    srcLine = cLine + ystart;
                }
                else //need to scale
                {
                    srcLine = (int)(cLine * scaling) + ystart;
                }

                if (srcLine < 0)
                {
                    srcLine = 0;
                }

                // With an empty linesIn this clamp yields -1, which the next test catches; that
                // output entry keeps its default of zero.
                if (srcLine >= inHeight)
                {
                    srcLine = inHeight - 1;
                }

                if (srcLine >= 0)
                {
                    // When xst is 0 the input pointer is reused as it is; otherwise it is advanced
                    // by xst bytes.
                    linePtrTable[cLine] = xst == 0 ? linesIn[srcLine] : (nint)((byte*)linesIn[srcLine] + xst);
                }
            }

            return linePtrTable;
        }
    }

    /// <summary>
    ///     Gets the index of the pixel.
    /// </summary>
    /// <param name="xstart">The xstart.</param>
    /// <param name="widthIn">The width in.</param>
    /// <param name="widthOut">The width out.</param>
    public static int[] GetPixelIndexTable(int xstart, int widthIn, int widthOut)
    {
        // Maps each output column to a source column index, not a byte offset, by truncating
        // cPixel * widthIn / widthOut and adding xstart. With widthIn 10, widthOut 4 and xstart 0,
        // the scaling is 2.5 and the indices are 0, 2, 5 and 7.
        var scaling = (float)widthIn / (float)widthOut;
        var linePtrTable = new int[widthOut];

        for (var cPixel = 0; cPixel < widthOut; cPixel++)
        {
            var srcX = (int)(cPixel * scaling) + xstart;
            // Indices below 0 become 0, and those at or above widthIn become widthIn.
            if (srcX < 0)
            {
                srcX = 0;
            }

            if (srcX >= widthIn)
            {
                srcX = widthIn;
            }

            linePtrTable[cPixel] = srcX;
        }

        return linePtrTable;
    }

    #region Copy Pixels API

    /// <summary>
    ///     Copies from the source array to the destination array a specified region of pixels.
    /// </summary>
    /// <param name="sourceArray"></param>
    /// <param name="sourceOffset"></param>
    /// <param name="sourceStride"></param>
    /// <param name="sourceRect"></param>
    /// <param name="sourcePixelType"></param>
    /// <param name="sourceClipRect"></param>
    /// <param name="destinationArray"></param>
    /// <param name="destinationOffset"></param>
    /// <param name="destinationStride"></param>
    /// <param name="destinationRect"></param>
    /// <param name="destinationPixelType"></param>
    /// <param name="destinationClipRect"></param>
    /// <param name="dataMapping"></param>
    public static void CopyPixels(byte[] sourceArray, int sourceOffset, int sourceStride, Int32Rect sourceRect, PixelType sourcePixelType,
                                  Int32Rect sourceClipRect, byte[] destinationArray, int destinationOffset, int destinationStride, Int32Rect destinationRect,
                                  PixelType destinationPixelType, Int32Rect destinationClipRect, DataMapping dataMapping)
    {
        // Forwards with CancellationToken.None, so a copy started through this overload cannot be
        // cancelled.
        CopyPixels(sourceArray, sourceOffset, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationArray, destinationOffset, destinationStride,
            destinationRect, destinationPixelType, destinationClipRect, dataMapping, CancellationToken.None);
    }

    /// <summary>
    ///     Copies from the source array to the destination array a specified region of pixels.
    /// </summary>
    /// <param name="sourceArray"></param>
    /// <param name="sourceOffset"></param>
    /// <param name="sourceStride"></param>
    /// <param name="sourceRect"></param>
    /// <param name="sourcePixelType"></param>
    /// <param name="sourceClipRect"></param>
    /// <param name="destinationArray"></param>
    /// <param name="destinationOffset"></param>
    /// <param name="destinationStride"></param>
    /// <param name="destinationRect"></param>
    /// <param name="destinationPixelType"></param>
    /// <param name="destinationClipRect"></param>
    /// <param name="dataMapping"></param>
    /// <param name="cancel"></param>
    public static unsafe void CopyPixels(byte[] sourceArray, int sourceOffset, int sourceStride, Int32Rect sourceRect, PixelType sourcePixelType,
                                         Int32Rect sourceClipRect, byte[] destinationArray, int destinationOffset, int destinationStride, Int32Rect destinationRect,
                                         PixelType destinationPixelType, Int32Rect destinationClipRect, DataMapping dataMapping, CancellationToken cancel)
    {
        // Pins both arrays for the whole copy. The offsets are added to byte pointers, so
        // sourceOffset and destinationOffset count bytes. Strides and rects go unchanged to the
        // pointer-based overload.
        fixed (byte* src = sourceArray, dest = destinationArray)
        {
            nint sourceBuffer = (nint)(src + sourceOffset);
            nint destinationBuffer = (nint)(dest + destinationOffset);
            CopyPixels(sourceBuffer, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationBuffer, destinationStride, destinationRect,
                destinationPixelType, destinationClipRect, dataMapping, cancel);
        }
    }

    /// <summary>
    /// Copies from the source to the destination a specified region of pixels.
    /// </summary>
    /// <param name="sourceBuffer"></param>
    /// <param name="sourceStride"></param>
    /// <param name="sourceRect"></param>
    /// <param name="sourcePixelType"></param>
    /// <param name="sourceClipRect"></param>
    /// <param name="destinationBuffer"></param>
    /// <param name="destinationStride"></param>
    /// <param name="destinationRect"></param>
    /// <param name="destinationPixelType"></param>
    /// <param name="destinationClipRect"></param>
    /// <param name="dataMapping"></param>
    public static void CopyPixels(nint sourceBuffer, int sourceStride, Int32Rect sourceRect, PixelType sourcePixelType, Int32Rect sourceClipRect,
                                  nint destinationBuffer, int destinationStride, Int32Rect destinationRect, PixelType destinationPixelType,
                                  Int32Rect destinationClipRect, DataMapping dataMapping)
    {
        // Like the array form, this forwards with CancellationToken.None to the cancellable
        // pointer overload.
        CopyPixels(sourceBuffer, sourceStride, sourceRect, sourcePixelType, sourceClipRect, destinationBuffer, destinationStride, destinationRect,
            destinationPixelType, destinationClipRect, dataMapping, CancellationToken.None);
    }

    public static unsafe void CopyBitonal(nint sourceBuffer, int sourceStride, Int32Rect sourceRect, Int32Rect sourceClipRect, nint destinationBuffer,
                                          int destinationStride, Int32Rect destinationRect, Int32Rect destinationClipRect)
    {
        // Copying a region onto itself with identical geometry would change nothing, so it returns
        // before any line table is allocated.
        if (sourceBuffer == destinationBuffer && sourceRect == destinationRect && sourceClipRect == destinationClipRect && sourceStride == destinationStride)
        {
            return; //Nothing to be done.
        }

        // Both tables have one slot per row of the full destinationRect, before clipping; the
        // clipped row range is passed on separately.
        var sourceLines = new byte* [destinationRect.Height];
        var destinationLines = new byte* [destinationRect.Height];

        var src = (byte*)sourceBuffer;
        var dest = (byte*)destinationBuffer;

        // Source-to-destination ratios for nearest-neighbour stepping. A 100-row source drawn into
        // 50 destination rows gives scalingY 2, so destination row 10 reads source row
        // sourceRect.Y + 20.
        var scalingX = (float)sourceRect.Width / (float)destinationRect.Width;
        var scalingY = (float)sourceRect.Height / (float)destinationRect.Height;
        var sourceTop = sourceRect.Y;
        var sourceBottom = sourceRect.Y + sourceRect.Height;
        // Intersects the source rows with the clip rect when one is given; an empty clip means no
        // clipping. With sourceRect at Y 0, height 100, and a clip at Y 10, height 20, the rows
        // run from 10 up to but not including 30.
        if (!sourceClipRect.IsEmpty)
        {
            if (sourceTop < sourceClipRect.Y)
            {
                sourceTop = sourceClipRect.Y;
            }

            if (sourceBottom > (sourceClipRect.Y + sourceClipRect.Height))
            {
                sourceBottom = sourceClipRect.Y + sourceClipRect.Height;
            }
        }

        var destTop = destinationRect.Y;
        var destBottom = destinationRect.Y + destinationRect.Height;
        // Same vertical clip, applied to the destination.
        if (!destinationClipRect.IsEmpty)
        {
            if (destTop < destinationClipRect.Y)
            {
                destTop = destinationClipRect.Y;
            }

            if (destBottom > (destinationClipRect.Y + destinationClipRect.Height))
            {
                destBottom = destinationClipRect.Y + destinationClipRect.Height;
            }
        }

        // The horizontal bounds are clipped the same way, but this method only passes them on and
        // does not use them itself.
        var sourceLeft = sourceRect.X;
        var sourceRight = sourceRect.X + sourceRect.Width;
        if (!sourceClipRect.IsEmpty)
        {
            if (sourceLeft < sourceClipRect.X)
            {
                sourceLeft = sourceClipRect.X;
            }

            if (sourceRight > (sourceClipRect.X + sourceClipRect.Width))
            {
                sourceRight = sourceClipRect.X + sourceClipRect.Width;
            }
        }

        var destLeft = destinationRect.X;
        var destRight = destinationRect.X + destinationRect.Width;
        if (!destinationClipRect.IsEmpty)
        {
            if (destLeft < destinationClipRect.X)
            {
                destLeft = destinationClipRect.X;
            }

            if (destRight > (destinationClipRect.X + destinationClipRect.Width))
            {
                destRight = destinationClipRect.X + destinationClipRect.Width;
            }
        }

        for (var cnt = 0; cnt < destinationRect.Height; cnt++)
        {
            var dy = cnt + destinationRect.Y;

            //We always copy from one row to another row.
            destinationLines[cnt] = dest + (dy * (long)destinationStride);
            sourceLines[cnt] = null;

            // The source row is picked by truncation, so rows repeat when enlarging and are
            // skipped when shrinking.
            var sy = (int)(cnt * scalingY) + sourceRect.Y;
            // A source row outside the clipped range keeps the null entry set above for this
            // destination row.
            if ((sy < sourceTop) || (sy >= sourceBottom))
            {
                //destination line is outside sourceClip Rectangle
                continue;
            }

            // Row addresses use a long product for the same overflow reason as in the line-pointer
            // tables.
            sourceLines[cnt] = src + (sy * (long)sourceStride);
        }

        // Turns the destination clip into indices into destinationLines, which start at
        // destinationRect.Y: with destinationRect.Y at 5 and a clip starting at row 8, destTop
        // becomes 3.
        destTop -= destinationRect.Y;
        destBottom -= destinationRect.Y;

        int[] pixelMap = null;

        // A zero destination width, where scalingX would be infinite, builds no map, and equal
        // widths also leave pixelMap null.
        if (destinationRect.Width > 0 && destinationRect.Width != sourceRect.Width)
        {
            //Pixelmap will only be needed if we are scaling otherwise we just do copy
            pixelMap = new int [destinationRect.Width];
            for (var i = 0; i < destinationRect.Width; i++)
            {
                // Offsets are relative to the row start: an 8-pixel source drawn into 4 pixels
                // gives scalingX 2 and offsets 0, 2, 4 and 6.
                pixelMap[i] = (int)(i * scalingX);
            }
        }

        // Hands the row tables, the clipped horizontal bounds, the destination row range and the
        // column map to the array-based overload, with sourceRect.X and destinationRect.X passed
        // alongside.
        CopyBitonal(sourceLines, sourceRect.X, sourceLeft, sourceRight, destinationLines, destTop, destBottom, destinationRect.X, destLeft, destRight, pixelMap);
    }

    #endregion
}
