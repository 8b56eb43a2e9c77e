/*
 * Converts rows of pixels from a Bgra32 source into other pixel layouts, fills or copies
 * 1-bit-per-pixel bitonal buffers, and converts or fills Gray16 data. The row converters share one
 * calling shape. pss and pds hold one pointer per destination row, indexed by the destination row
 * number, and a null pointer in either array skips that row. When px is given, it maps each
 * destination column offset to a source column offset, and only source columns in [xs0, xs1) are
 * written. A DataMapping that is null or linear selects a direct copy; otherwise its lookup table
 * is pinned and applied per value. The public FillBitonal first moves a source clip into
 * destination space, then sets or clears bits, handing the work to a native implementation when
 * one is available.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using SC=Zenlelio.Micro.SharedPatterns;
using System.Collections.Concurrent;

using Zenlelio.Micro.Globalization;
using Zenlelio.Micro.Imaging.Extensions;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;




namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Provides utility functions for converting pixel data types.
    /// </summary>
    public partial class PixelConverter
    {
        #region Bgra32

        #region Bgr24

        /// <summary>
        /// Writes Red, Green and Blue of each selected source pixel into a Bgr24 destination and
        /// drops Alpha. For destination column xd the source column is xd - leftd + lefts, or px[xd
        /// - leftd] + lefts when px is given. With leftd 10, lefts 4 and px null, xd 12 reads
        /// source column 6. Destination pixels whose source column falls outside [xs0, xs1) are
        /// left unchanged. Both row pointers are indexed with absolute columns, so each must point
        /// where column 0 of its row would be.
        /// </summary>
        private unsafe static void Bgra32ToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                // Rows are visited in destination order; any vertical mapping has already been
                // resolved into which source row pointer sits at pss[yd].
                for (int yd = yd0; yd < yd1; yd++)
                {
                    // A null pointer in either array skips the whole row and leaves its
                    // destination bytes untouched.
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            // The px lookup uses the offset from leftd, so px has one entry per
                            // column of the destination rectangle, starting at leftd.
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Red = lineSource[xs].Red;
                                lineDestination[xd].Green = lineSource[xs].Green;
                                lineDestination[xd].Blue = lineSource[xs].Blue;
                            }
                        }
                    }
                }
            }
            else
            {
                // The byte table is indexed by an 8-bit channel value, so all three color channels
                // pass through the same mapping. The fixed block keeps the array pinned while the
                // raw pointer ta is in use.
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red  = ta[lineSource[xs].Red];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Gray16

        /// <summary>
        /// Reduces each Bgra32 pixel to a 16-bit gray value through the pixel's ToUInt16 conversion
        /// and stores it as a ushort. With a non-linear mapping, that 16-bit value indexes the U16
        /// table. The table must therefore have an entry for every value ToUInt16 can return.
        /// </summary>
        private unsafe static void Bgra32ToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        ushort* lineDestination = (ushort*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd] = lineSource[xs].ToUInt16();
                            }
                        }
                    }
                }
            }
            else
            {
                // The 16-bit table is used here, unlike the byte table in the Bgr24 path, because
                // the value looked up is already 16 bits wide.
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            ushort* lineDestination = (ushort*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    // The gray value is computed first and then mapped, so the
                                    // mapping acts on the gray level, not on the separate
                                    // channels.
                                    lineDestination[xd] = ta[lineSource[xs].ToUInt16()];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Bgra32

        /// <summary>
        /// Copies whole Bgra32 pixels when there is no mapping. With a mapping, only the three
        /// color channels go through the byte table, and Alpha is copied as is.
        /// </summary>
        private unsafe static void Bgra32ToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Bgra32Pixel* lineDestination = (Bgra32Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // Assigning the struct copies all four channels, Alpha included.
                                lineDestination[xd] = lineSource[xs];
                            }
                        }
                    }
                }
            }
            else
            {
                // The same byte table serves each color channel; Alpha is excluded from it further
                // down.
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Bgra32Pixel* lineDestination = (Bgra32Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red = ta[lineSource[xs].Red];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                    // Alpha is copied unmapped, so transparency survives a tone
                                    // mapping unchanged.
                                    lineDestination[xd].Alpha = lineSource[xs].Alpha;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Bgr48

        /// <summary>
        /// Widens 8-bit channels to 16 bits by shifting them left by 8. Red 255 becomes 65280 and 1
        /// becomes 256, so in the linear path the low byte of every output channel is zero.
        /// </summary>
        private unsafe static void Bgra32ToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Bgr48Pixel* lineDestination = (Bgr48Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // The cast back to UInt16 is needed because the shift is done in
                                // int; at most 255 << 8 = 65280, so nothing is lost.
                                lineDestination[xd].Red = (UInt16)(lineSource[xs].Red << 8);
                                lineDestination[xd].Green = (UInt16)(lineSource[xs].Green << 8);
                                lineDestination[xd].Blue = (UInt16)(lineSource[xs].Blue << 8);
                            }
                        }
                    }
                }
            }
            else
            {
                // In the mapped path, the widened value indexes the 16-bit table, not the 8-bit
                // one. As a result, only table entries at multiples of 256 are ever read.
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Bgr48Pixel* lineDestination = (Bgr48Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red = ta[lineSource[xs].Red << 8];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green << 8];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue << 8];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Gray32Float

        /// <summary>
        /// Produces one float per pixel. The linear path averages the three color channels, so the
        /// result stays on the 0 to 255 scale rather than 0 to 1. The mapped path instead reduces
        /// the pixel with ToByte, looks that byte up in the byte table and stores the result as a
        /// float.
        /// </summary>
        private unsafe static void Bgra32ToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        float* lineDestination = (float*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // Example: channels 30, 60 and 90 sum to 180, and 180 * (1/3)
                                // gives about 60.0. The sum is done in int, so it cannot overflow
                                // for three bytes.
                                lineDestination[xd] = (lineSource[xs].Red + lineSource[xs].Green + lineSource[xs].Blue) * (1f / 3f);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            float* lineDestination = (float*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    // The mapped result is a byte from 0 to 255 and is widened to
                                    // float without scaling.
                                    lineDestination[xd] = ta[lineSource[xs].ToByte()];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Bgr96Float

        /// <summary>
        /// Copies each color channel into a float field with no normalization, so the values range
        /// from 0 to 255. Alpha is dropped. The mapped path passes each channel through the byte
        /// table before widening it.
        /// </summary>
        private unsafe static void Bgra32ToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Bgr96FloatPixel* lineDestination = (Bgr96FloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Blue = lineSource[xs].Blue;
                                lineDestination[xd].Green = lineSource[xs].Green;
                                lineDestination[xd].Red = lineSource[xs].Red;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Bgr96FloatPixel* lineDestination = (Bgr96FloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Red = ta[lineSource[xs].Red];
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Gray64ComplexFloat

        /// <summary>
        /// Computes the same gray value as Bgra32ToGray32Float and places it in the Real part. The
        /// mapped path uses ToByte and the byte table in the same way as the Gray32Float converter.
        /// </summary>
        private unsafe static void Bgra32ToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Gray64ComplexFloatPixel* lineDestination = (Gray64ComplexFloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Real = (lineSource[xs].Red + lineSource[xs].Green + lineSource[xs].Blue) * (1f / 3f);
                                // Imaginary is written on every converted pixel, so no earlier
                                // contents of the destination remain in the complex part.
                                lineDestination[xd].Imaginary = 0f;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Gray64ComplexFloatPixel* lineDestination = (Gray64ComplexFloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Real = ta[lineSource[xs].ToByte()];
                                    lineDestination[xd].Imaginary = 0f;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Bgr192ComplexFloat

        /// <summary>
        /// Puts each color channel, on the 0 to 255 scale, into the real part of the matching
        /// complex component. In the mapped path, each channel first goes through the byte table.
        /// </summary>
        private unsafe static void Bgra32ToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                        Bgr192ComplexFloatPixel* lineDestination = (Bgr192ComplexFloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].RealBlue = lineSource[xs].Blue;
                                lineDestination[xd].RealGreen = lineSource[xs].Green;
                                lineDestination[xd].RealRed = lineSource[xs].Red;
                                // The chained assignment sets all three imaginary parts to zero
                                // for each pixel written.
                                lineDestination[xd].ImaginaryRed = lineDestination[xd].ImaginaryGreen = lineDestination[xd].ImaginaryBlue = 0f;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgra32Pixel* lineSource = (Bgra32Pixel*)pss[yd];
                            Bgr192ComplexFloatPixel* lineDestination = (Bgr192ComplexFloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].RealBlue = ta[lineSource[xs].Blue];
                                    lineDestination[xd].RealGreen = ta[lineSource[xs].Green];
                                    lineDestination[xd].RealRed = ta[lineSource[xs].Red];
                                    lineDestination[xd].ImaginaryRed = lineDestination[xd].ImaginaryGreen = lineDestination[xd].ImaginaryBlue = 0f;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #endregion


        #region Bitonal

        /// <summary>
        /// Fills the part of a bitonal destination that matches sourceClipRect, after sourceRect is
        /// scaled onto destinationRect. The result is clipped to both destinationRect and
        /// destinationClipRect, and value decides whether the bits are set or cleared. An empty or
        /// negative destination size returns at once, which also keeps the divisions below from
        /// dividing by zero.
        /// </summary>
        public static void FillBitonal(Int32Rect sourceRect, Int32Rect sourceClipRect, IntPtr destinationBuffer, int destinationStride, Int32Rect destinationRect, Int32Rect destinationClipRect, bool value)
        {
            if (destinationRect.Width <= 0 || destinationRect.Height <= 0)
            {
                return;
            }

            // The scales are source pixels per destination pixel: with a sourceRect width of 200
            // and a destinationRect width of 100, scalex is 2.
            double scalex = ((double)sourceRect.Width) / (double)destinationRect.Width;
            double scaley = ((double)sourceRect.Height) / (double)destinationRect.Height;
            // The source clip is moved into destination space by dividing its offset from
            // sourceRect and its size by the scale. With destinationRect.X 10, sourceClipRect.X
            // 150, sourceRect.X 100 and scalex 2, the filter rectangle starts at 10 + 50 / 2 = 35.
            // Convert.ToInt32 rounds to the nearest integer and sends ties to the even one.
            Int32Rect filterRect = new Int32Rect(Convert.ToInt32(destinationRect.X + (sourceClipRect.X - sourceRect.X) / scalex)
                                                   , Convert.ToInt32(destinationRect.Y + (sourceClipRect.Y - sourceRect.Y) / scaley)
                                                   , Convert.ToInt32(sourceClipRect.Width / scalex)
                                                   , Convert.ToInt32(sourceClipRect.Height / scaley));

            // Only pixels inside the scaled clip, the destination rectangle and the destination
            // clip are filled. When the combined rectangle is empty, nothing is drawn.
            Int32Rect intersectedRect = Int32RectExtensions.Intersect(Int32RectExtensions.Intersect(destinationRect, filterRect), destinationClipRect);
            if (!intersectedRect.IsEmpty)
            {
                // The buffer bounds passed on are the larger of the destinationRect and
                // destinationClipRect sizes; the inner overload clips the rectangle against those
                // bounds.
                FillBitonal(destinationBuffer, Math.Max(destinationRect.Width, destinationClipRect.Width), Math.Max(destinationRect.Height, destinationClipRect.Height), destinationStride, intersectedRect.X, intersectedRect.Y, intersectedRect.Width, intersectedRect.Height, value);
            }
        }

        /// <summary>
        /// Sets (value true) or clears (value false) a rectangle of pixels in a buffer with 1 bit
        /// per pixel, where pixel 0 of each byte is its most significant bit. Without a native
        /// implementation, the rectangle is clipped to [0, width) by [0, height). It is then split
        /// into a run of whole bytes, a leading partial byte and a trailing partial byte, and each
        /// part is applied to every row.
        /// </summary>
        public unsafe static void FillBitonal(IntPtr ptr, int width, int height, int stride, int rectX, int rectY, int rectWidth, int rectHeight, bool value)
        {
            // When the query yields an implementation, the whole fill is handed to it and the
            // managed code below does not run.
            var native = imgFunctionsQuery.GetResult();
            if (native != default(IImagingFunctions))
            {
                native.FillBitonal(ptr, stride, width, height, rectX, rectY, rectWidth, rectHeight, value);
                return;
            }
            // Each row needs (width + 7) / 8 bytes. Width 10 needs 2, so a stride of 1 is rejected
            // before any memory is touched.
            if (((width + 7) / 8) > stride)
            {
                throw new ArgumentException("Stride and Width are inconsistent.");
            }

            // Clips the rectangle to the buffer: negative origins start at 0, and the far edges
            // stop at width and height. xe and ye are exclusive.
            int xs = Math.Max(rectX, 0);
            int ys = Math.Max(rectY, 0);

            int xe = Math.Min(rectX + rectWidth, width);
            int ye = Math.Min(rectY + rectHeight, height);

            int numxs = xe - xs;
            int numys = ye - ys;

            if (numxs <= 0 || numys <= 0)
            {
                // nothing to fill
                return;
            }

            // generate aligned start
            int alignedxs = (xs + 7) / 8 * 8;

            // Whole bytes lie between alignedxs, the first byte boundary at or after xs, and xe.
            // With xs 3 and xe 23, alignedxs is 8 and uintxs is 15, so one full byte (pixels 8 to
            // 15) is written. The rest is left to the edge masks.
            int uintxs = numxs - (alignedxs - xs);
            if (uintxs >= 8)
            {
                int u8length = uintxs / 8;

                // The start address is row ys times stride plus byte alignedxs / 8. A value of 255
                // sets all eight pixels of each byte and 0 clears them, across numys rows.
                Set8uC1(value ? (byte)255 : (byte)0, ptr + stride * ys + alignedxs / 8, stride, u8length, numys);
            }

            // A leading mask is needed only when xs is not on a byte boundary. When xs is a
            // multiple of 8, the whole-byte run and the trailing mask cover the start.
            int unaligned = xs % 8;
            if (unaligned != 0)
            {
                // Covers the pixels from xs to the end of its byte, or up to xe when xe lies in
                // the same byte. With xs 3 the mask is 0x1F, which selects pixels 3 to 7 of byte 0.
                Byte mask = (byte)(0xff >> unaligned);
                // When xe falls inside the same byte as xs, the mask is also trimmed on the right.
                // For xs 3 and xe 6 this gives 0x1F & 0xFC = 0x1C, which covers pixels 3 to 5
                // only.
                if (xe < alignedxs)
                {
                    mask &= (byte)(0xff << (alignedxs - xe));
                }

                // This is the address of the byte that holds xs in row ys; the same one-byte
                // operation repeats down numys rows.
                IntPtr p = ptr + xs / 8 + ys * stride;

                // Setting ORs the mask in, and clearing ANDs with the mask's complement, so bits
                // outside the mask keep their values.
                if (value)
                {
                    OrConst8uC1I(mask, p, stride, 1, numys);
                }
                else
                {
                    AndConst8uC1I((byte)~mask, p, stride, 1, numys);
                }
            }

            // The trailing mask covers the pixels from the byte boundary below xe up to xe - 1.
            // With xe 23 the mask is 0xFE on byte 2, which is pixels 16 to 22. The xe >= alignedxs
            // test skips this step when the leading mask already covered a span inside a single
            // byte.
            unaligned = xe % 8;
            if (unaligned != 0 && xe >= alignedxs)
            {
                Byte mask = (byte)(0xff << (8 - unaligned));

                // xe / 8 is the byte holding the last partial pixels, because xe is exclusive and,
                // in this branch, not on a byte boundary.
                IntPtr p = ptr + xe / 8 + ys * stride;

                if (value)
                {
                    OrConst8uC1I(mask, p, stride, 1, numys);
                }
                else
                {
                    AndConst8uC1I((byte)~mask, p, stride, 1, numys);
                }
            }
        }

        /// <summary>
        /// Writes width bytes of value into each row with memset, then moves ptr down by stride,
        /// for height rows.
        /// </summary>
        private static void Set8uC1(Byte value, IntPtr ptr, int stride, int width, int height)
        {
            for (int i = 0; i < height; ++i)
            {
                NativeMethods.memset(ptr, value, width);
                ptr += stride;
            }
        }

        /// <summary>
        /// For each of height rows, ORs value into the byte at p and then moves p by stride. The
        /// callers in this class pass a width of 1, so one byte per row is changed.
        /// </summary>
        private unsafe static void OrConst8uC1I(Byte value, IntPtr ptr, int stride, int width, int height)
        {
            byte* p = (byte*)ptr.ToPointer();
            for (int j = 0; j < height; ++j)
            {
                for (int i = 0; i < width; ++i)
                {
                    p[0] = (byte)(p[0] | value);
                }
                p += stride;
            }
        }

        /// <summary>
        /// Works like OrConst8uC1I but with AND, so it clears the bits where value has zeros and
        /// keeps the others.
        /// </summary>
        private unsafe static void AndConst8uC1I(Byte value, IntPtr ptr, int stride, int width, int height)
        {
            byte* p = (byte*)ptr.ToPointer();
            for (int j = 0; j < height; ++j)
            {
                for (int i = 0; i < width; ++i)
                {
                    p[0] = (byte)(p[0] & value);
                }
                p += stride;
            }
        }

#region Private

        /// <summary>
        /// Copies bits from source rows to destination rows at 1 bit per pixel. Without px,
        /// consecutive source pixels are copied one by one, starting at the source column that
        /// matches xd0. With px, each destination column looks up its source column and copies only
        /// when that column lies in [xs0, xs1).
        /// </summary>
        private unsafe static void CopyBitonal(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
        {
            for (int yd = yd0; yd < yd1; yd++)
            {
                Byte* lineSource = pss[yd];
                Byte* lineDestination = pds[yd];

                if (lineDestination != default(Byte*) && lineSource != default(Byte*))
                {

                    if (px == null)
                    {
                        // copy fast
                        int length = Math.Min((xd1 - xd0), (xs1 - xs0));

                        // xssCorrect is the source column for the first destination column. With
                        // xd0 0, leftd 0 and lefts -3 it is -3, so the start is clamped to source
                        // pixel 0, which lands in destination column 3.
                        int xssCorrect = (xd0 - leftd) + lefts;
                        int xddCorrect = xd0;
                        if (xssCorrect < 0)
                        {
                            int neg = (-xssCorrect);
                            xssCorrect = 0;
                            xddCorrect = xddCorrect + neg;
                        }

                        // The length is trimmed so that the shifted run still ends before xd1.
                        if (xddCorrect + length > xd1)
                        {
                            length = xd1 - xddCorrect;
                        }

                        // Bits are moved one at a time because the source and destination runs can
                        // start at different bit offsets within their bytes.
                        for (int i = 0; i < length; i++)
                        {
                            // find corresponding index and copy

                            bool pxls = GetBit(lineSource, i + xssCorrect);
                            SetBit(lineDestination, i + xddCorrect, pxls);
                        }
                    }
                    else
                    {
                        // slowly fill with indizes reversed
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            // Any destination-to-source column mapping is handled here, including
                            // repeated or skipped source columns, at the cost of one lookup per
                            // pixel.
                            int xs = px[xd - leftd] + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                bool pxls = GetBit(lineSource, xs);
                                SetBit(lineDestination, xd, pxls);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads pixel x with the most significant bit first. For x 10 this is byte 1 with mask 1
        /// &lt;&lt; 5 = 0x20.
        /// </summary>
        private unsafe static bool GetBit(byte* data, int x)
        {
            int idx = x / 8;

            byte v = data[idx];
            // The expression 1 << 7 - x % 8 parses as 1 << (7 - x % 8), because subtraction binds
            // tighter than shift.
            byte mask = (byte)(1 << 7 - x % 8);

            return (v & mask) != 0;
        }

        /// <summary>
        /// Changes only the bit for pixel x and leaves the other seven pixels in the same byte
        /// unchanged.
        /// </summary>
        private unsafe static void SetBit(byte* data, int x, bool value)
        {
            int idx = x / 8;

            byte mask = (byte)(1 << 7 - x % 8);

            if (value)
            {
                // Set the bit
                data[idx] |= mask;
            }
            else
            {
                // ANDing with the complement of the single-bit mask clears just that pixel.
                data[idx] &= (byte)~mask;
            }
        }

        /// <summary>
        /// Builds per-row pointer arrays and a column map in the shape the row routines expect,
        /// then calls the private FillBitonal overload with them. The source and destination ranges
        /// are first narrowed to their clip rectangles when those are not empty.
        /// </summary>
        [Obsolete("This function is not intended to be used.")]
        public unsafe static void FillBitonalReference(Int32Rect sourceRect, Int32Rect sourceClipRect, IntPtr destinationBuffer, int destinationStride, Int32Rect destinationRect, Int32Rect destinationClipRect, bool value)
        {
            int bpp = 1;
            IntPtr pixelBuffer = new IntPtr(42);
            Byte*[] sourceRow = new Byte*[destinationRect.Height];
            Byte*[] destinationRow = new Byte*[destinationRect.Height];

            Byte* source = (Byte*)pixelBuffer;
            Byte* destination = (Byte*)destinationBuffer;

            float scaleX = ((float)sourceRect.Width / (float)destinationRect.Width);
            float scaleY = ((float)sourceRect.Height / (float)destinationRect.Height);

            // The vertical source range starts as the full sourceRect and is narrowed to
            // sourceClipRect. The same pattern follows for the destination range and then for the
            // horizontal ranges.
            int sourceRectTop = sourceRect.Y;
            int sourceRectBottom = sourceRect.Y + sourceRect.Height;

            if (!sourceClipRect.IsEmpty)
            {
                if (sourceRectTop < sourceClipRect.Y)
                {
                    sourceRectTop = sourceClipRect.Y;
                }
                if (sourceRectBottom > sourceClipRect.Y + sourceClipRect.Height)
                {
                    sourceRectBottom = sourceClipRect.Y + sourceClipRect.Height;
                }
            }

            int destinationRectTop = destinationRect.Y;
            int destinationRectBottom = destinationRect.Y + destinationRect.Height;

            if (!destinationClipRect.IsEmpty)
            {
                if (destinationRectTop < destinationClipRect.Y)
                {
                    destinationRectTop = destinationClipRect.Y;
                }
                if (destinationRectBottom > destinationClipRect.Y + destinationClipRect.Height)
                {
                    destinationRectBottom = destinationClipRect.Y + destinationClipRect.Height;
                }
            }

            int sourceRectLeft = sourceRect.X;
            int sourceRectRight = sourceRect.X + sourceRect.Width;
            if (!sourceClipRect.IsEmpty)
            {
                if (sourceRectLeft < sourceClipRect.X)
                {
                    sourceRectLeft = sourceClipRect.X;
                }
                if (sourceRectRight > sourceClipRect.X + sourceClipRect.Width)
                {
                    sourceRectRight = sourceClipRect.X + sourceClipRect.Width;
                }
            }

            int destinationRectLeft = destinationRect.X;
            int destinationRectRight = destinationRect.X + destinationRect.Width;
            if (!destinationClipRect.IsEmpty)
            {
                if (destinationRectLeft < destinationClipRect.X)
                {
                    destinationRectLeft = destinationClipRect.X;
                }
                if (destinationRectRight > destinationClipRect.X + destinationClipRect.Width)
                {
                    destinationRectRight = destinationClipRect.X + destinationClipRect.Width;
                }
            }

            // initialise lines
            for (int i = 0; i < destinationRect.Height; i++)
            {
                // set all destinations according to indexes
                int index = (i + destinationRect.Y);
                // The pointer for destination row i is the buffer plus (destinationRect.Y + i)
                // times the stride. This matches how the row routines index rows relative to the
                // rectangle.
                destinationRow[i] = destination + (index * destinationStride);
                sourceRow[i] = default(Byte*);

                // setup pss
                int sourceIndex = ((int)((float)i * scaleY) + sourceRect.Y);
                // The source row is chosen by truncating i * scaleY. With scaleY 2, destination
                // row 3 reads source row sourceRect.Y + 6. Rows outside the clipped source range
                // stay null and are skipped.
                if (sourceIndex >= sourceRectTop && sourceIndex < sourceRectBottom)
                {
                    sourceRow[i] = source + (sourceIndex * bpp);
                }
            }

            // The row bounds become relative to destinationRect.Y, because the pointer arrays are
            // indexed from 0.
            destinationRectTop = destinationRectTop - destinationRect.Y;
            destinationRectBottom = destinationRectBottom - destinationRect.Y;

            // setup px array
            int[] px = null;
            // px is built only when the widths differ; equal widths use the identity column
            // mapping. With scaleX 0.5, px[3] is 1.
            if (destinationRect.Width > 0 && destinationRect.Width != sourceRect.Width)
            {
                // px array is required

                px = new int[destinationRect.Width];
                for (int i = 0; i < destinationRect.Width; i++)
                {
                    px[i] = (int)((float)i * scaleX);
                }
            }

            // FillBitonal copy for destination
            FillBitonal(sourceRow, sourceRect.X
                            , sourceRectLeft, sourceRectRight
                            , destinationRow, destinationRectTop, destinationRectBottom
                            , destinationRect.X
                            , destinationRectLeft, destinationRectRight
                            , px, true);

        }

        /// <summary>
        /// Sets or clears bits in the rows where both the source and destination pointers are
        /// present. The source bits are never read; only whether the source row exists matters.
        /// Without px, the run starts at the destination column matching xd0 and is moved right so
        /// its source start is at least xs0. With px, each destination column whose mapped source
        /// column lies in [xs0, xs1) is written.
        /// </summary>
        private unsafe static void FillBitonal(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, bool value)
        {
            int length = Math.Min((xd1 - xd0), (xs1 - xs0));

            int xssCorrect = (xd0 - leftd) + lefts;
            int xddCorrect = xd0;
            // With xs0 5 and xssCorrect 2, shift is 3, so both the source and destination starts
            // move right by three pixels together.
            int shift = Math.Max(0, xs0 - xssCorrect);
            xssCorrect = xssCorrect + shift;
            xddCorrect = xddCorrect + shift;

            // The run is capped so it never writes at or beyond xd1.
            if (xddCorrect + length > xd1)
            {
                length = xd1 - xddCorrect;
            }

            for (int yd = yd0; yd < yd1; yd++)
            {
                Byte* lineSource = pss[yd];
                Byte* lineDestination = pds[yd];

                // A missing source row also leaves its destination row unfilled, which is how
                // vertical clipping reaches this method.
                if (lineDestination != default(Byte*) && lineSource != default(Byte*))
                {
                    if (px == null)
                    {
                        for (int i = 0; i < length; i++)
                        {
                            SetBit(lineDestination, i + xddCorrect, value);
                        }
                    }
                    else
                    {
                        // slowly fill with indizes reversed
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = px[xd - leftd] + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                SetBit(lineDestination, xd, value);
                            }
                        }
                    }
                }
            }
        }
#endregion
#endregion
#region Gray16

        /// <summary>
        /// Fills a buffer of size bytes with a single 16-bit gray level, the truncated average of
        /// r, g and b; for example, 100, 200 and 30 give 110. A level of zero takes the byte-fill
        /// path. Otherwise the level is repeated four times in a 64-bit word, so eight bytes are
        /// written per store, and what remains is written as single 16-bit values.
        /// </summary>
        private unsafe static void FillGray16(IntPtr buffer, int size, float r, float g, float b)
        {

            var value = (UInt16)((r + g + b) / 3);

            if( value == 0 )
            {
                FillByte(buffer, size, 0);
                return;
            }

            int uints = size / 2;
            int ullongs = size / 8;

            // A level of 0x1234 becomes 0x12341234 here and 0x1234123412341234 on the next line.
            ulong u64Value = ((ulong)value) << 16 | value;
            ulong u64ValueUllong = u64Value | (u64Value << 32);


            ulong* dst64 = (ulong*)buffer;
            for (int i = 0; i < ullongs; i++)
            {
                dst64[i] = u64ValueUllong;
            }

            ushort* dst16 = (UInt16*)buffer;
            // Writing resumes at the first 16-bit slot after the 64-bit stores: ullongs * 8 bytes
            // equals ullongs * 4 values. With size 20, two words cover values 0 to 7, and then
            // values 8 and 9 are written one at a time.
            for (int i = ullongs * 8 / 2; i < uints; i++)
            {
                dst16[i] = value;
            }
        }

        /// <summary>
        /// Reduces 16-bit gray to 8 bits by keeping the high byte, so 0x1234 becomes 0x12. With a
        /// mapping, the 16-bit value is looked up first and the high byte of the mapped result is
        /// kept.
        /// </summary>
        private unsafe static void Gray16ToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    // Cancellation is checked before each row in this branch; returning leaves the
                    // remaining destination rows as they were.
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        UInt16* lineSource = (UInt16*)pss[yd];
                        Byte* lineDestination = pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // Shifting right by 8 truncates rather than rounds, so 0x12FF
                                // still gives 0x12.
                                lineDestination[xd] = (byte)(lineSource[xs] >> 8);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                        {
                            UInt16* lineSource = (UInt16*)pss[yd];
                            Byte* lineDestination = pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd] = (byte)(ta[lineSource[xs]] >> 8);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts 16-bit gray to Bgr24 by writing the same 8-bit value, the high byte, into all
        /// three channels. When the mapping carries transparency information, the work is passed to
        /// the transparency variant instead.
        /// </summary>
        private unsafe static void Gray16ToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {            
            // The transparency check comes before the linearity check, so even a linear mapping
            // with TransparencyInfo takes the transparency path.
            if (dataMapping !=null && dataMapping.TransparencyInfo != null)
            {                
                Gray16ToBgr24_Transparency(pss, lefts, xs0, xs1, pds, yd0, yd1, leftd, xd0, xd1, px, dataMapping, cancel);
                return;
            }
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        UInt16* lineSource = (UInt16*)pss[yd];
                        Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Red = lineDestination[xd].Green = lineDestination[xd].Blue = (byte)(lineSource[xs] >> 8);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                        {
                            UInt16* lineSource = (UInt16*)pss[yd];
                            Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red = lineDestination[xd].Green = lineDestination[xd].Blue = (byte)(ta[lineSource[xs]] >> 8);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skips the pixels whose raw 16-bit value is below the threshold when IsLowerThreshold is
        /// set, or above it otherwise. Skipped destination pixels keep their previous contents. The
        /// comparison always uses the raw value before any mapping.
        /// </summary>
        private unsafe static void Gray16ToBgr24_Transparency(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            var transparency = dataMapping.TransparencyInfo;
            bool lt = transparency.IsLowerThreshold;

            int threshold = lt ? 3 : 32764;

            // The table is fetched even for a linear mapping, but it is read only when
            // applyMapping is true.
            bool applyMapping = !dataMapping.IsLinear;
            var table = dataMapping.GetU16ToU16TransformationTable();
            fixed (ushort* ta = table)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        Gray16Pixel* lineSource = (Gray16Pixel*)pss[yd];
                        Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {                                
                                var gray16 = lineSource[xs];
                                // With lt true, a value of 2 is skipped and 3 is written. With lt
                                // false, only values above the threshold are skipped.
                                if ((lt && gray16.Value < threshold) || (!lt && gray16.Value > threshold))
                                {
                                    continue;
                                }
                                if (applyMapping)
                                {
                                    lineDestination[xd].Red = lineDestination[xd].Green = lineDestination[xd].Blue = (byte)(ta[gray16.Value] >> 8);
                                }
                                else
                                {
                                    lineDestination[xd].Red = lineDestination[xd].Green = lineDestination[xd].Blue = (byte)(gray16.Value >> 8);
                                }
                            }
                        }
                    }
                }
            }
        }
#endregion
    }
}
