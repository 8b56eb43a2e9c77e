/*
 * Converts rows of single-channel pixels (16-bit gray, 32-bit float gray and complex float gray)
 * into other pixel formats, and fills raw buffers with a constant float or complex value. Every
 * converter takes arrays of row pointers for source and destination and walks destination rows
 * yd0..yd1 and columns xd0..xd1. Each destination column is mapped to a source column, either by a
 * plain offset or through the px column table. Columns landing outside xs0..xs1 are skipped, and
 * rows whose pointer is null on either side are left alone. When a DataMapping is given, a lookup
 * table from it is pinned and every sample passes through that table; depending on the converter,
 * this happens for any mapping or only for a non-linear one. Same-format pairs without a px table
 * are copied in bulk, and only converters taking a CancellationToken check it, once per row, in
 * their direct branch.
 */
#pragma warning disable 618 // Accessing obsolete members

using System;
using System.Threading;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Provides pixel transform.
/// Uses unsafe pixel transformation. This is much faster.
/// </summary>
public partial class PixelConverter
{
    #region Gray16

    #region to Gray16

    /// <summary>
    /// Copies 16-bit gray rows into 16-bit gray rows, either verbatim or, for a non-linear mapping,
    /// through the mapping's 16-to-16 table.
    /// </summary>
    private static unsafe void Gray16ToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            // length starts as the smaller of the destination and source column spans; the
            // following steps trim it so the bulk copy never reads before xs0 or past xs1, nor
            // writes past xd1.
            var length = Math.Min(xd1 - xd0, xs1 - xs0);
            // xSource is the source column that lines up with xd0: the destination column measured
            // from its left edge, then shifted by the source's left edge.
            var xSource = (xd0 - leftd) + lefts;
            var xDest = xd0;

            // If the aligned start lies left of xs0, both start columns move right by the same
            // amount. Example: xd0=5, xd1=15, leftd=0, lefts=-8, xs0=0, xs1=20 gives length=10 and
            // xSource=-3, so diff=3, xSource=0 and xDest=8; then 8+10 exceeds 15, so length
            // becomes 7.
            var diff = Math.Max(0, xs0 - xSource);
            xSource += diff;
            xDest += diff;

            if (xDest + length > xd1)
            {
                length = xd1 - xDest;
            }

            // Second trim, against the source end. In the example above 0+7 stays within 20, so 7
            // samples go from source column 0 to destination column 8.
            if (xSource + length > xs1)
            {
                length = xs1 - xSource;
            }

            //Real Linear => simple CopyMemory
            for (int y = yd0; y < yd1; y++)
            {
                // Cancellation is tested once per row, so a cancelled call returns with earlier
                // rows converted and the remaining rows untouched.
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // A null pointer on either side skips the row, so row arrays may be sparse.
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    ushort* d = (ushort*)pds[y];
                    // Without a column table the columns map one-to-one, so the trimmed span is
                    // copied as one block; length * 2 turns the sample count into a byte count for
                    // 2-byte samples.
                    if (px == null)
                    {
                        CopyPrimitives.Copy(s + xSource, d + xDest, length * 2);
                    }
                    else
                    {
                        // With a px table each destination column picks its own source column, so
                        // samples are copied one at a time. Columns that map outside xs0..xs1 keep
                        // whatever the destination held.
                        for (int x = xd0; x < xd1; x++)
                        {
                            int index = px[x - leftd] + lefts;
                            if (index >= xs0 && index < xs1)
                            {
                                d[x] = s[index];
                            }
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 16
        ushort[] map8to8 = dataMapping.GetU16ToU16TransformationTable();

        // fixed pins the managed table so the pointer stays valid while the loops read through it.
        fixed (ushort* maps = map8to8)
        {
            // This table branch does not check the cancellation token.
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    ushort* d = (ushort*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        // Source column: without px it is x - leftd + lefts, so x=7, leftd=2,
                        // lefts=10 reads column 15; with px it is px[5] + 10 instead.
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = maps[s[index]];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expands each 16-bit gray sample to an opaque BGRA pixel with the same value in red, green
    /// and blue.
    /// </summary>
    private static unsafe void Gray16ToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                // Rows are skipped unless both the source and destination pointers are set.
                if (pss[y] != null && pds[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgra32Pixel* d = (Bgra32Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // Only the high byte is kept, so 16-bit 0x1234 becomes 0x12 in every
                            // channel. Alpha is forced opaque, as in the table branch below.
                            d[x].Red = d[x].Green = d[x].Blue = (byte)(s[index] >> 8);
                            d[x].Alpha = byte.MaxValue;
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 32
        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* mapsp = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgra32Pixel* d = (Bgra32Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The table maps the full 16-bit value first and only then keeps the
                            // high byte, so a table entry of 0xABCD gives 0xAB in each color
                            // channel.
                            d[x].Red = d[x].Green = d[x].Blue = (byte)(mapsp[s[index]] >> 8);
                            d[x].Alpha = byte.MaxValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spreads each 16-bit gray sample into the three 16-bit channels of a Bgr48 pixel at full
    /// precision.
    /// </summary>
    private static unsafe void Gray16ToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                if (pds[y] != null && pss[y] != null)
                {
                    ushort* ss = (ushort*)pss[y];
                    Bgr48Pixel* d = (Bgr48Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // No scaling is needed because source and destination channels are
                            // both 16 bits wide.
                            d[x].Red = d[x].Green = d[x].Blue = ss[index];
                        }
                    }
                }
            }

            return;
        }

        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* mapsp = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgr48Pixel* d = (Bgr48Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The table result is written unchanged into all three channels.
                            d[x].Red = d[x].Green = d[x].Blue = mapsp[s[index]];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores each 16-bit sample as a float without normalising it, so a sample of 40000 becomes
    /// 40000.0f rather than a 0..1 value.
    /// </summary>
    private static unsafe void Gray16ToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }

                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    float* d = (float*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index];
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 32
        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* mapsp = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    float* d = (float*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The mapped value is likewise stored on the 0..65535 scale, not
                            // normalised.
                            d[x] = mapsp[s[index]];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes each 16-bit sample, unscaled, into all three float channels. This converter takes no
    /// CancellationToken, so a call runs over every row.
    /// </summary>
    private static unsafe void Gray16ToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgr96FloatPixel* d = (Bgr96FloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // Chained assignment: the sample is converted to float once and the
                            // same value lands in blue, green and red.
                            d[x].Red = d[x].Green = d[x].Blue = s[index];
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 32
        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* maps = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgr96FloatPixel* d = (Bgr96FloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x].Red = d[x].Green = d[x].Blue = maps[s[index]];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns each 16-bit sample into a complex float pixel whose real part is the sample value and
    /// whose imaginary part is zero.
    /// </summary>
    private static unsafe void Gray16ToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Gray64ComplexFloatPixel* d = (Gray64ComplexFloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x].Real = s[index];
                            // The imaginary part is written explicitly because the destination
                            // buffer may hold earlier data.
                            d[x].Imaginary = 0;
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 32
        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* maps = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Gray64ComplexFloatPixel* d = (Gray64ComplexFloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x].Real = maps[s[index]];
                            d[x].Imaginary = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Produces a complex color pixel whose three real channels carry the gray sample and whose
    /// three imaginary channels are zeroed.
    /// </summary>
    private static unsafe void Gray16ToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgr192ComplexFloatPixel* d = (Bgr192ComplexFloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x].RealRed = d[x].RealGreen = d[x].RealBlue = s[index];
                            d[x].ImaginaryRed = d[x].ImaginaryGreen = d[x].ImaginaryBlue = 0;
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 16 - 32
        ushort[] map16to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* maps = map16to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ushort* s = (ushort*)pss[y];
                    Bgr192ComplexFloatPixel* d = (Bgr192ComplexFloatPixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // Mapped once, then copied to all three real channels; the imaginary
                            // channels are cleared as in the direct branch.
                            d[x].RealRed = d[x].RealGreen = d[x].RealBlue = maps[s[index]];
                            d[x].ImaginaryRed = d[x].ImaginaryGreen = d[x].ImaginaryBlue = 0;
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Fills

    /// <summary>
    /// Fills a buffer of size bytes with one float gray value, the average of the three color
    /// arguments.
    /// </summary>
    private static unsafe void FillGray32Float(IntPtr buffer, int size, float r, float g, float b)
    {
        // The gray value is the plain mean of the channels: r=0.3, g=0.6, b=0.9 gives 0.6.
        float value = (float)(r + g + b) / (float)3;

        // A zero value takes the byte fill, because a float whose four bytes are all zero is 0.0
        // under IEEE 754.
        if (value == 0)
        {
            FillByte(buffer, size, 0);
        }
        else
        {
            float* dest = (float*)buffer;
            // size counts bytes, so it is divided by 4 to get whole floats: size 10 gives 2
            // floats, and the trailing 2 bytes are not written.
            int blockCount = size / sizeof(float);

            for (int n = 0; n < blockCount; n++)
            {
                dest[n] = value;
            }
        }
    }

    #endregion

    #endregion

    #region Gray32Float

    #region To Gray32Float

    /// <summary>
    /// Converts float gray to 8-bit gray. Only a null mapping takes the direct path through the
    /// pixel's own ToByte; any mapping, linear or not, goes through the float-to-byte table with
    /// interpolation.
    /// </summary>
    private static unsafe void Gray32FloatToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        if (dataMapping == null)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    byte* d = pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index].ToByte();
                        }
                    }
                }
            }

            return;
        }

        // The table, offset and factor are fetched once per call, outside the loops, and shared by
        // every pixel.
        byte[] map32to8 = dataMapping.GetFloatToByteTransformationTable();
        dataMapping.GetFloatScaledOffsetAndFactor(out var offset, out var factor);

        fixed (byte* maps = map32to8)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    byte* d = pds[y];
                    float* s = (float*)pss[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // ConvertFloatToByte scales the float onto the table's 0..255 index
                            // range and interpolates between neighbouring entries.
                            d[x] = ConvertFloatToByte(s[index], offset, factor, maps);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts float gray to 24-bit BGR with equal channels, optionally painting NaN samples with
    /// a fixed color.
    /// </summary>
    private static unsafe void Gray32FloatToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        // NaN painting needs both a mapping and its NaN color mode; in every other case NaN goes
        // through the normal byte conversion.
        var hasNaNColor = dataMapping != null && dataMapping.IsColorNaNMode;

        if (dataMapping == null)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    Bgr24Pixel* d = (Bgr24Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            if (hasNaNColor && float.IsNaN(s[index].Value))
                            {
                                d[x] = dataMapping.ColorNaN;
                            }
                            else
                            {
                                byte val = s[index].ToByte();

                                d[x].Red = val;
                                d[x].Green = val;
                                d[x].Blue = val;
                            }
                        }
                    }
                }
            }

            return;
        }

        byte[] map32to8 = dataMapping.GetFloatToByteTransformationTable();
        dataMapping.GetFloatScaledOffsetAndFactor(out var offset, out var factor);

        fixed (byte* maps = map32to8)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Bgr24Pixel* d = (Bgr24Pixel*)pds[y];
                    float* s = (float*)pss[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The NaN test comes before scaling because ConvertFloatToByte would
                            // otherwise send NaN to the last table entry like any value at or
                            // above the top.
                            if (hasNaNColor && float.IsNaN(s[index]))
                            {
                                d[x] = dataMapping.ColorNaN;
                            }
                            else
                            {
                                // Converted once and copied to red, green and blue.
                                byte value = ConvertFloatToByte(s[index], offset, factor, maps);

                                d[x].Red = value;
                                d[x].Green = value;
                                d[x].Blue = value;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts float gray to 16-bit gray through the pixel's ToUInt16. A non-linear mapping then
    /// passes that ushort through the 16-to-16 table, so unlike the byte targets no offset or
    /// factor is applied.
    /// </summary>
    private static unsafe void Gray32FloatToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        //Copy data linked list to normal 32bit array was slower!
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    ushort* d = (ushort*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index].ToUInt16();
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 32 - 16
        ushort[] map32to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* maps = map32to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    ushort* d = (ushort*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The table index is the already converted 16-bit value, so the table
                            // needs an entry for every ushort value.
                            d[x] = maps[s[index].ToUInt16()];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts float gray to opaque BGRA with equal color channels; a non-null mapping, linear or
    /// not, routes samples through the interpolating float-to-byte table.
    /// </summary>
    private static unsafe void Gray32FloatToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        if (dataMapping == null)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    Bgra32Pixel* d = (Bgra32Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            byte val = s[index].ToByte();
                            d[x].Red = val;
                            d[x].Green = val;
                            d[x].Blue = val;
                            // The pixel is fully opaque here. This path writes alpha, as the
                            // linear Gray16 path does.
                            d[x].Alpha = byte.MaxValue;
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 32 - 32
        byte[] map32to8 = dataMapping.GetFloatToByteTransformationTable();
        // offset and factor place the float range onto the table's 0..255 index range before
        // interpolation.
        dataMapping.GetFloatScaledOffsetAndFactor(out var offset, out var factor);

        fixed (byte* maps = map32to8)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    float* s = (float*)pss[y];
                    Bgra32Pixel* d = (Bgra32Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            byte val = ConvertFloatToByte(s[index], offset, factor, maps);
                            d[x].Red = val;
                            d[x].Green = val;
                            d[x].Blue = val;
                            // Alpha is set to opaque here as well, so both branches give fully
                            // opaque output.
                            d[x].Alpha = byte.MaxValue;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts float gray to 16-bit-per-channel BGR via ToUInt16, with an optional 16-to-16 table
    /// for non-linear mappings.
    /// </summary>
    private static unsafe void Gray32FloatToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    Bgr48Pixel* d = (Bgr48Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x].Red = d[x].Green = d[x].Blue = s[index].ToUInt16();
                        }
                    }
                }
            }

            return;
        }

        //Slower transformation 32 - 32
        ushort[] map32to16 = dataMapping.GetU16ToU16TransformationTable();

        fixed (ushort* maps = map32to16)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    Gray32FloatPixel* s = (Gray32FloatPixel*)pss[y];
                    Bgr48Pixel* d = (Bgr48Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // Looked up once and stored into all three channels, so each pixel
                            // needs a single table read.
                            ushort val = maps[s[index].ToUInt16()];
                            d[x].Red = val;
                            d[x].Green = val;
                            d[x].Blue = val;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies float gray rows unchanged, using the same column trimming as the 16-bit copy but with
    /// 4-byte samples; there is no mapping and no cancellation.
    /// </summary>
    private static unsafe void Gray32FloatToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
    {
        // Same span trimming as in Gray16ToGray16: length is cut so neither the source range
        // xs0..xs1 nor the destination end xd1 is overrun.
        var length = Math.Min(xd1 - xd0, xs1 - xs0);
        var xSource = (xd0 - leftd) + lefts;
        var xDest = xd0;

        var diff = Math.Max(0, xs0 - xSource);
        xSource += diff;
        xDest += diff;

        if (xDest + length > xd1)
        {
            length = xd1 - xDest;
        }

        if (xSource + length > xs1)
        {
            length = xs1 - xSource;
        }

        //Copy data linked list to normal 32bit array was slower!
        //Linear => simple CopyMemory
        for (int y = yd0; y < yd1; y++)
        {
            if (pds[y] != null && pss[y] != null)
            {
                float* s = (float*)pss[y];
                float* d = (float*)pds[y];

                if (px == null)
                {
                    // length * 4 converts the float count to bytes for the block copy.
                    CopyPrimitives.Copy(s + xSource, d + xDest, length * 4);
                }
                else
                {
                    // With a column table, floats are copied one by one and columns outside the
                    // source range are left as they were.
                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = px[x - leftd] + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies each float gray value unchanged into the three float channels; no mapping is applied.
    /// </summary>
    private static unsafe void Gray32FloatToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
    {
        //Copy data linked list to normal 32bit array was slower!
        //Faster transformation

        for (int y = yd0; y < yd1; y++)
        {
            if (pds[y] != null && pss[y] != null)
            {
                float* s = (float*)pss[y];
                Bgr96FloatPixel* d = (Bgr96FloatPixel*)pds[y];

                for (int x = xd0; x < xd1; x++)
                {
                    int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                    if (index >= xs0 && index < xs1)
                    {
                        d[x].Blue = d[x].Green = d[x].Red = s[index];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies each float gray value into the real part of a complex pixel and clears the imaginary
    /// part.
    /// </summary>
    private static unsafe void Gray32FloatToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
    {
        //Copy data linked list to normal 32bit array was slower!
        //Faster transformation

        for (int y = yd0; y < yd1; y++)
        {
            if (pds[y] != null && pss[y] != null)
            {
                float* s = (float*)pss[y];
                Gray64ComplexFloatPixel* d = (Gray64ComplexFloatPixel*)pds[y];

                for (int x = xd0; x < xd1; x++)
                {
                    int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                    if (index >= xs0 && index < xs1)
                    {
                        d[x].Real = s[index];
                        d[x].Imaginary = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies each float gray value into the three real channels and zeroes the three imaginary
    /// channels.
    /// </summary>
    private static unsafe void Gray32FloatToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
    {
        //Copy data linked list to normal 32bit array was slower!
        //Faster transformation

        for (int y = yd0; y < yd1; y++)
        {
            if (pds[y] != null && pss[y] != null)
            {
                float* s = (float*)pss[y];
                Bgr192ComplexFloatPixel* d = (Bgr192ComplexFloatPixel*)pds[y];

                for (int x = xd0; x < xd1; x++)
                {
                    int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                    if (index >= xs0 && index < xs1)
                    {
                        d[x].RealBlue = d[x].RealGreen = d[x].RealRed = s[index];
                        d[x].ImaginaryBlue = d[x].ImaginaryGreen = d[x].ImaginaryRed = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scales a float onto the table's 0..255 index range and linearly interpolates between the two
    /// neighbouring table entries, rounding to the nearest byte.
    /// </summary>
    private static unsafe byte ConvertFloatToByte(float value, float offset, float factor, byte* mappingTable)
    {
        // Example: value=120.5, offset=-100, factor=0.5 gives fValue=10.25.
        var fValue = (value + offset) * factor;
        // NaN fails both range comparisons, so without the explicit test it would reach the byte
        // cast; here it is treated like an over-range value and gets the last entry.
        if (float.IsNaN(fValue) || fValue >= 255)
        {
            return mappingTable[255];
        }

        // Zero and negative results give the first table entry.
        if (fValue <= 0)
        {
            return *mappingTable;
        }

        // Here fValue is strictly between 0 and 255, so i is 0..254, i + 1 is at most 255, and a
        // 256-entry table is never read past its end.
        var i = (byte)fValue;

        //No error check => performance

        float low = mappingTable[i];
        float high = mappingTable[i + 1];
        // frac is the fractional part of the scaled value: 0.25 for 10.25.
        var frac = fValue % 1;
        // Linear interpolation: with table[10]=40 and table[11]=44, res = 40 + 0.25 * 4 = 41.
        float res = low + frac * (high - low);

        // Adding 0.5 before the truncating cast rounds to the nearest byte: 41.0 becomes 41 and
        // 41.6 becomes 42.
        return (byte)(res + 0.5f);
    }


    #endregion

    #region Fills.

    /// <summary>
    /// Fills a buffer of size bytes with one complex pixel built from re and im.
    /// </summary>
    private static unsafe void FillGray64ComplexFloat(IntPtr buffer, int size, float re, float im)
    {
        var dest = (Gray64ComplexFloatPixel*)buffer;
        var value = new Gray64ComplexFloatPixel(re, im);
        // size counts bytes; any trailing bytes that do not form a whole pixel are left unwritten.
        int blockCount = size / sizeof(Gray64ComplexFloatPixel);

        for (int n = 0; n < blockCount; n++)
        {
            dest[n] = value;
        }
    }
    #endregion

    #endregion

    #region Gray64ComplexFloat

    //to Grey8:
    //Abs value
    //to Bgr24:
    //to Float Data 
    //to 16bit Gray 
    //to Bgr48                          
    //to Float Data
    //to Color Imaging Data

    #region To Gray64ComplexFloat
    private static unsafe void Gray64ComplexFloatToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        // Converts complex gray to 8-bit gray via the pixel's ToByte. A non-linear mapping then
        // remaps that byte through the byte-to-byte table.
        if (dataMapping == null || dataMapping.IsLinear)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray64ComplexFloatPixel* s = (Gray64ComplexFloatPixel*)pss[y];
                    byte* d = pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index].ToByte();
                        }
                    }
                }
            }

            return;
        }

        // This table is indexed by a byte, so it needs 256 entries; it is not the float table used
        // by the float converters.
        byte[] map32to8 = dataMapping.GetByteToByteTransformationTable();

        fixed (byte* maps = map32to8)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray64ComplexFloatPixel* s = (Gray64ComplexFloatPixel*)pss[y];
                    byte* d = pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            // The complex value is reduced to a byte first, then remapped, so no
                            // offset, factor or interpolation is involved.
                            d[x] = maps[s[index].ToByte()];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Converts complex gray to 24-bit BGR. With no mapping the pixel's own ToBgr24Pixel is used;
    /// with any mapping the magnitude is scaled and looked up in the float-to-byte table.
    /// </summary>
    private static unsafe void Gray64ComplexFloatToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
    {
        if (dataMapping == null)
        {
            //Faster transformation
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray64ComplexFloatPixel* s = (Gray64ComplexFloatPixel*)pss[y];
                    Bgr24Pixel* d = (Bgr24Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;
                        if (index >= xs0 && index < xs1)
                        {
                            d[x] = s[index].ToBgr24Pixel();
                        }
                    }
                }
            }

            return;
        }

        byte[] map32to8 = dataMapping.GetFloatToByteTransformationTable();
        dataMapping.GetFloatScaledOffsetAndFactor(out var offset, out var factor);

        fixed (byte* maps = map32to8)
        {
            for (int y = yd0; y < yd1; y++)
            {
                if (pss[y] != null && pds[y] != null)
                {
                    Gray64ComplexFloatPixel* s = (Gray64ComplexFloatPixel*)pss[y];
                    Bgr24Pixel* d = (Bgr24Pixel*)pds[y];

                    for (int x = xd0; x < xd1; x++)
                    {
                        int index = (px == null ? x - leftd : px[x - leftd]) + lefts;

                        if (index >= xs0 && index < xs1)
                        {
                            // Unlike ConvertFloatToByte there is no interpolation: the magnitude
                            // plus offset, times factor, goes through Clipper.ClipByte and is used
                            // directly as the table index. Abs=5, offset=0, factor=2 reads
                            // maps[10].
                            var value = Clipper.ClipByte((s[index].Abs() + offset) * factor);

                            // One table entry fills all three color channels, so the result stays
                            // gray.
                            d[x].Red = d[x].Green = d[x].Blue = maps[value];
                        }
                    }
                }
            }
        }
    }
    #endregion

    #endregion
}
