/*
 * Converts gray pixels in Gray64ComplexFloat or Gray8 form into other pixel formats, with one
 * private static routine per format pair. Each conversion routine receives arrays of row pointers
 * and walks destination rows yd0 to yd1 and columns xd0 to xd1. It finds the source column through
 * the px map or the offset x - leftd, adds lefts, and writes only when that column lies in [xs0,
 * xs1). A DataMapping that is present and not linear supplies a byte or 16-bit lookup table,
 * pinned while the loops run. The Gray8 routines also take a CancellationToken, polled before rows
 * in some loops. FillGray8 and FourBgr24Pixel are single-color helpers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Zenlelio.Micro.Utilities;
using Buffer = System.Buffer;
using Math = System.Math;

namespace Zenlelio.Micro.Imaging

{
    /// <summary>
    /// Class for pixel conversion.
    /// </summary>
    public partial class PixelConverter
    {

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // Writes 16-bit gray values produced by the source pixel's ToUInt16. The raw byte row
            // pointers are reinterpreted here as Gray64ComplexFloatPixel and ushort arrays. No
            // bounds are checked beyond the column window, so each destination row must have room
            // for xd1 ushorts and each source row for xs1 pixels.
            Gray64ComplexFloatPixel* ps;
            ushort* pd;
            int x, s;

            // A null mapping and a linear mapping take the same path: the converted value is
            // stored as is, and the table lookup of the second loop is skipped entirely.
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    // A null entry in either row array skips the row, so that destination row
                    // keeps its previous content.
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (ushort*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            // With a px map, px[x - leftd] gives the source column relative to the
                            // source origin. Without one, the relative destination column is used
                            // directly. Example: leftd = 4, lefts = 10, x = 6 and no px gives s =
                            // 6 - 4 + 10 = 12.
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            // Columns outside [xs0, xs1) are not written, so the destination keeps
                            // whatever it held there.
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x] = ps[s].ToUInt16();
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null  
            ushort* t;
            // fixed pins the table array returned by the mapping so the garbage collector cannot
            // move it while t points into it. t must not be used after this block ends.
            fixed (ushort* ui16TransTable = dataMapping.GetU16ToU16TransformationTable())
            {
                t = ui16TransTable;

                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (ushort*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                // The pointer indexing has no bounds check, so the table must be
                                // long enough for every value ToUInt16 can return.
                                pd[x] = t[ps[s].ToUInt16()];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // Produces BGRA pixels. The linear path lets ToBgra32Pixel build the whole pixel,
            // while the mapped path assembles the channels itself from a mapped byte.
            Gray64ComplexFloatPixel* ps;
            Bgra32Pixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (pss[y] != null && pds[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (Bgra32Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                // The entire destination pixel is replaced, so all four channels
                                // come from ToBgra32Pixel.
                                pd[x] = ps[s].ToBgra32Pixel();
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            // The gray value is first reduced to a byte with ToByte, so this path uses the
            // mapping's byte-to-byte table rather than the 16-bit one used by the Gray16 and Bgr48
            // targets.
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;

                for (int y = yd0; y < yd1; y++)
                {
                    if (pss[y] != null && pds[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (Bgra32Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                var grayValue = ps[s].ToByte();
                                // The mapped byte fills all three color channels. Alpha is then
                                // set to 255 explicitly, because these field assignments would
                                // otherwise leave the pixel's previous alpha in place.
                                pd[x].Red = pd[x].Green = pd[x].Blue = t[grayValue];
                                pd[x].Alpha = 255;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // Converts to BGR with a ushort per channel. It uses ToBgr48Pixel when no nonlinear
            // mapping is present, and ToUInt16 followed by the 16-bit table otherwise.
            Gray64ComplexFloatPixel* ps;
            Bgr48Pixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (Bgr48Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                // ToBgr48Pixel supplies all three channels at once.
                                pd[x] = ps[s].ToBgr48Pixel();
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping != null
            ushort* t;
            fixed (ushort* ui16TransTable = dataMapping.GetU16ToU16TransformationTable())
            {
                t = ui16TransTable;

                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = (Gray64ComplexFloatPixel*)pss[y];
                        pd = (Bgr48Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                // The gray value goes through ToUInt16 and the table once, and
                                // that single result is written to red, green and blue, so mapped
                                // output is a neutral gray.
                                ushort grayValue = t[ps[s].ToUInt16()];
                                pd[x].Red = grayValue;
                                pd[x].Green = grayValue;
                                pd[x].Blue = grayValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
        {
            // Only the real part is kept and no DataMapping is accepted, so values pass through
            // without scaling or lookup. Example: Real 3.5 with Imaginary -1 becomes 3.5.
            Gray64ComplexFloatPixel* ps;
            float* pd;
            int x, s;

            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ps = (Gray64ComplexFloatPixel*)pss[y];
                    pd = (float*)pds[y];
                    for (x = xd0; x < xd1; x++)
                    {
                        s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                        if (s >= xs0 && s < xs1)
                        {
                            pd[x] = ps[s].Real;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
        {
            // Replicates the real part into the three float channels. The imaginary part is
            // discarded, as in the single-channel float conversion.
            Gray64ComplexFloatPixel* ps;
            Bgr96FloatPixel* pd;
            int x, s;

            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ps = (Gray64ComplexFloatPixel*)pss[y];
                    pd = (Bgr96FloatPixel*)pds[y];
                    for (x = xd0; x < xd1; x++)
                    {
                        s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                        if (s >= xs0 && s < xs1)
                        {
                            pd[x].Blue = pd[x].Green = pd[x].Red = ps[s].Real;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
        {
            // A same-format copy done pixel by pixel rather than as a block, so the px column map
            // and the source bounds check still apply.
            Gray64ComplexFloatPixel* ps;
            Gray64ComplexFloatPixel* pd;
            int x, s;

            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ps = (Gray64ComplexFloatPixel*)pss[y];
                    pd = (Gray64ComplexFloatPixel*)pds[y];
                    for (x = xd0; x < xd1; x++)
                    {
                        s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                        if (s >= xs0 && s < xs1)
                        {
                            // Struct assignment copies the real and imaginary parts together.
                            pd[x] = ps[s];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray64ComplexFloatPixel implementation.
        /// </summary>
        private static unsafe void Gray64ComplexFloatToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
        {
            // Spreads one complex gray value over three complex color channels.
            Gray64ComplexFloatPixel* ps;
            Bgr192ComplexFloatPixel* pd;
            int x, s;

            for (int y = yd0; y < yd1; y++)
            {
                if (pds[y] != null && pss[y] != null)
                {
                    ps = (Gray64ComplexFloatPixel*)pss[y];
                    pd = (Bgr192ComplexFloatPixel*)pds[y];
                    for (x = xd0; x < xd1; x++)
                    {
                        s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                        if (s >= xs0 && s < xs1)
                        {
                            // The real part goes to the three real fields and, on the next line,
                            // the imaginary part goes to the three imaginary fields. The result is
                            // a neutral gray in both components.
                            pd[x].RealBlue = pd[x].RealGreen = pd[x].RealRed = ps[s].Real;
                            pd[x].ImaginaryBlue = pd[x].ImaginaryGreen = pd[x].ImaginaryRed = ps[s].Imaginary;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fill a buffer containing 8-bit pixels with a value determined as the mean of three colors. 
        /// </summary>
        private static void FillGray8(IntPtr buffer, int size, float r, float g, float b)
        {
            // The three components are averaged in float and the cast drops the fraction. Example:
            // r = 10, g = 20, b = 31 gives 61 / 3 = 20.33, stored as 20. buffer and size are
            // passed to FillByte unchanged.
            byte value = (byte)((r + g + b) / 3);
            FillByte(buffer, size, value);
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // A same-format 8-bit copy. With no px map and no nonlinear mapping, each row is moved
            // as one contiguous run. Otherwise each pixel is handled separately, through the table
            // when one is used.
            int count, from, to, outp, m, s;
            byte* ps, pd;
            int x;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                // The run bounds depend only on columns, not on y, so they are computed once
                // before the row loop. count starts as the smaller of the destination and source
                // widths, and from is the source column matching xd0.
                count = Math.Min(xd1 - xd0, xs1 - xs0);
                from = xd0 - leftd + lefts;
                to = xd0;
                // If from lies left of xs0, both ends move right by the same m. Example: xd0 = 10,
                // xd1 = 20, leftd = 10, lefts = 0, xs0 = 2, xs1 = 8 gives count 6, from 0 and m 2.
                // Source columns 2 to 7 then go to destination columns 12 to 17.
                m = Math.Max(0, xs0 - from);
                from += m;
                to += m;
                // The shift can push the end of the run past xd1. In that case count is cut so the
                // copy stops at the destination edge.
                if ((to + count) > xd1)
                {
                    count = xd1 - to;
                }

                for (int y = yd0; y < yd1; y++)
                {
                    ps = pss[y];
                    pd = pds[y];
                    // Cancellation is checked before each row. Once it is requested, the remaining
                    // rows are left unconverted and the method returns normally without throwing.
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pd != null && ps != null)
                    {
                        if (px == null)
                        {
                            // Moves count bytes from the shifted source position to the shifted
                            // destination position. continue bypasses the per-pixel loop, which is
                            // only reached when px remaps columns.
                            CopyPrimitives.Copy(ps + from, pd + to, count);
                            continue;
                        }
                        // With a px map, the source columns need not be contiguous, so each
                        // destination pixel looks up and bounds-checks its own source column.
                        for (x = xd0; x < xd1; x++)
                        {
                            s = px[x - leftd] + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x] = ps[s];
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    // In the mapped path the row pointers are viewed as Gray8Pixel, and the byte
                    // is reached through Value. Each pixel in the window goes through the table,
                    // and the token is not polled in this loop.
                    var psa = (Gray8Pixel*)pss[y];
                    var pda = (Gray8Pixel*)pds[y];
                    if (pda != null && psa != null)
                    {
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pda[x].Value = t[psa[s].Value];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // Expands 8-bit gray to BGR by repeating the gray byte in blue, green and red. The
            // linear path without px runs an unrolled loop over a contiguous run; the other paths
            // go pixel by pixel.
            byte* ps;
            Bgr24Pixel* pd;
            int x, s, count, from, to, m;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr24Pixel*)pds[y];

                        if (px == null)
                        {
                            // Unlike Gray8ToGray8, the run bounds are recomputed for every row,
                            // and the left edge is clamped against column 0 rather than xs0.
                            count = Math.Min(xd1 - xd0, xs1 - xs0);
                            from = xd0 - leftd + lefts;
                            to = xd0;
                            // A negative start means the first destination columns have no source,
                            // and skipping m of them aligns both pointers. Example: xd0 = 0, leftd
                            // = 5, lefts = 0 gives from = -5, so m = 5, from = 0 and to = 5.
                            if (from < 0)
                            {
                                m = -from;
                                from = 0;
                                to += m;
                            }

                            if ((to + count) > xd1)
                            {
                                count = xd1 - to;
                            }

                            byte* ppsd = ps + from;
                            Bgr24Pixel* ppdd = pd + to;
                            byte ssp;

                            // The run is handled in groups of nine pixels per iteration to reduce
                            // loop tests, and the remaining count % 9 pixels are done one at a
                            // time. Example: count = 20 gives two groups covering j = 0 to 17, and
                            // the tail covers j = 18 and 19.
                            int counted = count / 9;
                            int j = 0;
                            while (counted-- > 0)
                            {
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                            }

                            // The tail continues from the j where the groups stopped. When count
                            // is below nine, it does all the work.
                            while (j < count)
                            {
                                ppdd[j].Blue = ppdd[j].Green = ppdd[j].Red = ssp = ppsd[j]; j++;
                            }

                        }
                        else
                        {
                            for (x = xd0; x < xd1; x++)
                            {
                                s = px[x - leftd] + lefts;
                                if (s >= xs0 && s < xs1)
                                {
                                    pd[x].Blue = pd[x].Green = pd[x].Red = ps[s];
                                }
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping != null
            byte* t;
            // The mapped path has no contiguous fast path and no cancellation check. Each pixel
            // goes through the byte table, and the result fills all three channels.
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr24Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = t[ps[s]];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // Widens 8-bit gray to 16 bits by shifting left eight bits, which puts the byte in the
            // high half with a zero low byte. Example: 255 becomes 65280 (0xFF00) and 1 becomes
            // 256, so the largest output is 65280, not 65535.
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        byte* ps = pss[y];
                        ushort* pd = (ushort*)pds[y];

                        if (px == null)
                        {
                            // The run bounds follow the same per-row scheme as Gray8ToBgr24, with
                            // the left edge clamped at column 0.
                            int count = Math.Min(xd1 - xd0, xs1 - xs0);
                            int from = xd0 - leftd + lefts;
                            int to = xd0;
                            if (from < 0)
                            {
                                int m = -from;
                                from = 0;
                                to += m;
                            }

                            if ((to + count) > xd1)
                            {
                                count = xd1 - to;
                            }

                            byte* ppsd = ps + from;
                            ushort* ppdd = pd + to;

                            // Unrolled by ten here. Example: count = 23 runs two groups for j = 0
                            // to 19, and the tail loop handles j = 20 to 22.
                            int counted = count / 10;
                            int j = 0;
                            while (counted-- > 0)
                            {
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                            }

                            while (j < count)
                            {
                                ppdd[j] = (ushort)(ppsd[j] << 8); j++;
                            }
                        }
                        else
                        {
                            for (int x = xd0; x < xd1; x++)
                            {
                                int s = px[x - leftd] + lefts;
                                if (s >= xs0 && s < xs1)
                                {
                                    pd[x] = (ushort)(ps[s] << 8);
                                }
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            ushort* t;
            // The source is 8-bit, but the lookup happens after widening, so the 16-bit table is
            // used.
            fixed (ushort* ui16TransTable = dataMapping.GetU16ToU16TransformationTable())
            {
                t = ui16TransTable;
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        byte* ps = pss[y];
                        ushort* pd = (ushort*)pds[y];
                        for (int x = xd0; x < xd1; x++)
                        {
                            int s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                // The table is indexed by the widened value, so only entries at
                                // multiples of 256 are ever read. Example: source 128 reads index
                                // 32768.
                                pd[x] = t[(ushort)(ps[s] << 8)];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // Produces opaque BGRA pixels. The gray byte, raw or mapped through the byte table,
            // fills blue, green and red, and alpha is forced to 255 on each written pixel.
            byte* ps;
            Bgra32Pixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgra32Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = ps[s];
                                pd[x].Alpha = 255;
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgra32Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = t[ps[s]];
                                pd[x].Alpha = 255;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            byte* ps;
            Bgr48Pixel* pd;
            int x, s;

            // Each channel gets the gray byte shifted into the high byte, as in Gray8ToGray16; for
            // example, 200 becomes 51200. With a nonlinear mapping, the widened value indexes the
            // 16-bit table instead. Cancellation is polled only in the mapped loop of this method.
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr48Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = (ushort)(ps[s] << 8);
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping != null
            ushort* t;
            fixed (ushort* ui16TransTable = dataMapping.GetU16ToU16TransformationTable())
            {
                t = ui16TransTable;
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr48Pixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = t[(ushort)(ps[s] << 8)];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // Stores the gray byte as a float without normalization, so 200 becomes 200.0 rather
            // than a fraction of 255. With a mapping, the byte table entry is stored, so values
            // stay within 0 to 255.
            byte* ps;
            float* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (float*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x] = ps[s];
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (float*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x] = t[ps[s]];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // The same unscaled byte-to-float conversion, replicated into the three float
            // channels.
            byte* ps;
            Bgr96FloatPixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr96FloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = ps[s];
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping != null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr96FloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Blue = pd[x].Green = pd[x].Red = t[ps[s]];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // The gray byte, or its table entry, becomes the real part at its unscaled value. The
            // imaginary part is set to zero so that no earlier destination content survives in it.
            byte* ps;
            Gray64ComplexFloatPixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Gray64ComplexFloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Real = ps[s];
                                pd[x].Imaginary = 0.0F;
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Gray64ComplexFloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].Real = t[ps[s]];
                                pd[x].Imaginary = 0.0F;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gray8Pixel implemntation.
        /// </summary>
        private static unsafe void Gray8ToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // The three real channels receive the same value, and the three imaginary channels are
            // cleared to zero.
            byte* ps;
            Bgr192ComplexFloatPixel* pd;
            int x, s;

            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int y = yd0; y < yd1; y++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr192ComplexFloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].RealRed = pd[x].RealGreen = pd[x].RealBlue = ps[s];
                                pd[x].ImaginaryRed = pd[x].ImaginaryGreen = pd[x].ImaginaryBlue = 0.0F;
                            }
                        }
                    }
                }

                return;
            }

            //dataMapping not null
            byte* t;
            fixed (byte* u8tu8table = dataMapping.GetByteToByteTransformationTable())
            {
                t = u8tu8table;
                for (int y = yd0; y < yd1; y++)
                {
                    if (pds[y] != null && pss[y] != null)
                    {
                        ps = pss[y];
                        pd = (Bgr192ComplexFloatPixel*)pds[y];
                        for (x = xd0; x < xd1; x++)
                        {
                            s = (px != null ? px[x - leftd] : (x - leftd)) + lefts;
                            if (s >= xs0 && s < xs1)
                            {
                                pd[x].RealRed = pd[x].RealGreen = pd[x].RealBlue = t[ps[s]];
                                pd[x].ImaginaryRed = pd[x].ImaginaryGreen = pd[x].ImaginaryBlue = 0.0F;
                            }
                        }
                    }
                }
            }
        }

        #region 4-aligned structures 
        /// <summary>
        /// Four Bgr24Pixels as 12-bytes structure.
        /// </summary>
        private struct FourBgr24Pixel
        {
            /// <summary>
            /// Initializes all four pixels with the same color.
            /// </summary>
            /// <param name="red">The red component.</param>
            /// <param name="green">The green component.</param>
            /// <param name="blue">The blue component.</param>
            public FourBgr24Pixel(float red, float green, float blue)
            {
                // Each float is cast to byte, which drops the fraction; for example, red 200.7
                // becomes 200 in all four pixels. The same component is written to P1 through P4.
                this.P1.Red = this.P2.Red = this.P3.Red = this.P4.Red = (byte)red;
                this.P1.Green = this.P2.Green = this.P3.Green = this.P4.Green = (byte)green;
                this.P1.Blue = this.P2.Blue = this.P3.Blue = this.P4.Blue = (byte)blue;
            }

            #region Public fields
            /// <summary>
            /// C# structs use sequential layout by default, so P1 comes first in memory and P4
            /// last.
            /// </summary>
            public Bgr24Pixel P1;
            public Bgr24Pixel P2;
            public Bgr24Pixel P3;
            public Bgr24Pixel P4;

            #endregion
        }
        #endregion

    }
}
