/*
 * Copies a rectangle of pixels from one raw image buffer into another. Along the way it can
 * rescale by nearest-sample lookup, clip on both the source and the destination side, remap values
 * through a data mapping, and write only the pixels whose bit is set in a bitonal mask. The public
 * entry point first decides whether the request can use the masked path; if it cannot, it hands
 * the whole request to CopyPixels and returns. Otherwise it builds per-row pointer tables, clipped
 * row and column limits and an optional column lookup table, then dispatches on the
 * source/destination pixel-type pair to one private worker. Every worker uses the same parameter
 * list and the same loop: recover the source row from pointer arithmetic, locate that row in the
 * mask, map each destination column to a source column, test the mask bit and write the converted
 * pixel. Cancellation is polled once per destination row.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>This class provides support to convert pixels from one pixel type to another.</summary>
    /// <remarks>
    ///   <para>
    ///     In addition to changing the pixel type, the methods provided by this class
    ///     can also scale the source to a different destination size.
    ///   </para>
    ///   <para>
    ///     Some methods provided here can also mask the source. That is, only pixels
    ///     that pass the mask are copies to the destination. Pixels that fail the mask test
    ///     are ignored. This feature allows you to special-case region-of-interest
    ///     functionality: set the mask to the region of interest.
    ///   </para>
    /// </remarks>
    /// <seealso cref="TransformationTable" />
    /// <seealso cref="PixelType" />
    public partial class PixelConverter
    {

        /// <summary>Copies from a source to a destination with explicit source clip rectangles.</summary>
        /// <param name="sourceBuffer">The source buffer. The source is assumed to be 8 bit grayscale.</param>
        /// <param name="sourceStride">The source stride.</param>
        /// <param name="sourceRect">The source rectangle.</param>
        /// <param name="sourcePixelType">Type of each pixel in the source. Previous releases of the ZEN software only supported source pixels of the <see cref="F:PixelType.Gray8" /> pixel type.</param>
        /// <param name="sourceClipRect">
        ///   The source clip rectangle. Use <see cref="F:System.Windows.Int32Rect.Empty" /> to indicate that all bytes in the source buffer
        ///   are scaled from <paramref name="sourceRect" /> to <paramref name="destinationRect" /> and copied into <paramref name="destinationBuffer" />.
        ///   If you pass a clip rectangle, then only pixels that intersect both the clip rectangle and the <paramref name="sourceRect" />
        ///   are scaled to <paramref name="destinationRect" /> and copied into <paramref name="destinationBuffer" />.
        /// </param>
        /// <param name="destinationBuffer">The destination buffer to copy into.</param>
        /// <param name="destinationStride">The destination stride.</param>
        /// <param name="destinationRect">The destination rectangle.</param>
        /// <param name="destinationPixelType">Type of each pixel in the destination. Pixels in <paramref name="sourceBuffer" /> are converted to the <paramref name="destinationPixelType" /> pixel type and then copied to <paramref name="destinationBuffer" />.</param>
        /// <param name="destinationClipRect">
        ///   The destination clip rectangle. Use <see cref="F:System.Windows.Int32Rect.Empty" /> to indicate that all pixels that must be scaled from
        ///   <paramref name="sourceRect" /> into <paramref name="destinationRect" /> are copied into the <paramref name="destinationBuffer" />.
        ///   If you pass a clip rectangle, then only the intersection of this clip rectangle and the
        ///   scaled version of <paramref name="sourceRect" /> are copied into <paramref name="destinationBuffer" />.
        /// </param>
        /// <param name="dataMapping">
        ///   The data mapping to apply during the pixel transform process.
        ///   Use <c>null</c> to ignore data mapping.
        /// </param>
        /// <param name="mask">
        ///   The data mask. This parameter allows you to replicate the source only inside the area identified by 'true' in this parameter.
        ///   The source data that corresponds to a 'false' area of the mask is ignored, and the corresponding destination data is untouched.
        ///   The <paramref name="mask"/> is defined relative to the (0,0) origin of the source. If you use <paramref name="sourceClipRect"/>,
        ///   then the '(0,0)' position is the upper left of the <paramref name="sourceClipRect"/> in the source.
        ///   If you specify a mask whose size doesn't match the size of the pixels to be copied, the method will throw.
        /// </param>
        /// <param name="cancel">
        ///   A <see cref="T:CancellationToken" />. Set this parameter if you want to stop copying pixels while copying pixels.
        ///   Set <see cref="P:CancellationToken.IsCancellationRequested" /> to true in order to stop the copy.
        /// </param>
        /// <exception cref="ArgumentException">If invalid parameters are passed.</exception>
        public static unsafe void CopyValidPixels(
            nint sourceBuffer,
            int sourceStride,
            Int32Rect sourceRect,
            PixelType sourcePixelType,
            Int32Rect sourceClipRect,
            nint destinationBuffer,
            int destinationStride,
            Int32Rect destinationRect,
            PixelType destinationPixelType,
            Int32Rect destinationClipRect,
            DataMapping dataMapping,
            BitonalMask mask,
            CancellationToken cancel)
        {
            //-------------------------------------------------------------------
            //--- some checks:
            bool specialCaseGray16Transparency = false;
            // The Gray16-to-Gray16 transparency route is taken only when no mask is given, both
            // pixel types are Gray16, and the data mapping carries TransparencyInfo. It skips the
            // filter below and later calls Gray16ToGray16_Transparency, which receives no mask
            // arguments, so a null mask is never dereferenced on this route.
            if (null == mask &&
                PixelType.Gray16 == destinationPixelType &&
                PixelType.Gray16 == sourcePixelType &&
                null != dataMapping &&
                null != dataMapping.TransparencyInfo)
            {
                specialCaseGray16Transparency = true;
            }
            // Every other request must pass this filter before it can reach a masked worker;
            // anything the filter flags is copied without a mask.
            if (specialCaseGray16Transparency == false)
            {//---eliminate non implemented stuff
                // Starting from "mask is null" sends every unmasked request, apart from the
                // transparency case above, to CopyPixels. Each masked worker call below reads the
                // mask, so the dispatch switch only ever sees a non-null mask.
                bool internalUnsupported = null == mask;
                // These four source types (Bgr96Float, Bgra32 and the two complex types) always
                // take the unmasked route, whatever the destination type or mask.
                internalUnsupported |= PixelType.Bgr96Float == sourcePixelType;
                internalUnsupported |= PixelType.Bgra32 == sourcePixelType;
                internalUnsupported |= PixelType.Gray64ComplexFloat == sourcePixelType;
                internalUnsupported |= PixelType.Bgr192ComplexFloat == sourcePixelType;
                // A Gray32Float source is handled here only when it is copied to Gray32Float; any
                // other destination for it goes to CopyPixels.
                internalUnsupported |= (PixelType.Gray32Float == sourcePixelType && PixelType.Gray32Float != destinationPixelType);
                // A type change is kept on the masked path only when the destination is Bgr24. For
                // example, Gray8 to Bgr24 stays here, while Gray8 to Gray16 is sent to CopyPixels.
                internalUnsupported |= (sourcePixelType != destinationPixelType &&
                    !(PixelType.Bgr24 == destinationPixelType));
                if (internalUnsupported)
                {
                    // The call passes every argument except the mask, so on this route all pixels
                    // in the clipped rectangles are written, including those a given mask would
                    // have excluded.
                    CopyPixels(sourceBuffer, sourceStride, sourceRect, sourcePixelType, sourceClipRect,
                        destinationBuffer, destinationStride, destinationRect, destinationPixelType,
                        destinationClipRect, dataMapping, cancel);
                    return;
                }
            }
            //-------------------------------------------------------------------
            //--- main function:
            byte*[] pss = new byte*[destinationRect.Height];
            // Both tables have one entry per destination row, indexed from 0 at destinationRect.Y.
            // A null entry in pss marks a destination row that has no source row, and the workers
            // skip such rows.
            byte*[] pds = new byte*[destinationRect.Height];
            byte* psource = (byte*)sourceBuffer;
            byte* pdest = (byte*)destinationBuffer;
            // The ratios give source pixels per destination pixel. A 200-pixel source into a
            // 100-pixel destination gives 2.0, so every second source column is sampled; 50 into
            // 100 gives 0.5, so each source column is used twice. Because this is float division,
            // a zero destination size yields infinity rather than an exception; a zero height then
            // leaves the row loops empty, and a zero width leaves the column range empty.
            float ratioX = sourceRect.Width / ((float)destinationRect.Width);
            float ratioY = sourceRect.Height / ((float)destinationRect.Height);
            // yStart and yEnd are absolute source rows forming a half-open range.
            int yStart = sourceRect.Y;
            int yEnd = sourceRect.Y + sourceRect.Height;
            //--- clip y-range if clip rectangle is present
            if (!sourceClipRect.IsEmpty)
            {
                // Clipping only narrows the range. A clip rectangle larger than sourceRect changes
                // nothing, and one that does not overlap it leaves yStart at or beyond yEnd, so no
                // row receives a source pointer.
                if (yStart < sourceClipRect.Y)
                    yStart = sourceClipRect.Y;
                if (yEnd > sourceClipRect.Y + sourceClipRect.Height)
                    yEnd = sourceClipRect.Y + sourceClipRect.Height;
            }
            //--- clip further against the destination clip rect:
            int ydStart = destinationRect.Y;
            // The destination row range is absolute here and is converted to table indexes after
            // the pointer tables are filled.
            int ydEnd = destinationRect.Y + destinationRect.Height;
            if (!destinationClipRect.IsEmpty)
            {
                // As on the source side, the destination clip can only shrink the range. A
                // non-overlapping clip makes ydStart reach or pass ydEnd, so the workers' row
                // loops run zero times.
                if (ydStart < destinationClipRect.Y)
                    ydStart = destinationClipRect.Y;
                if (ydEnd > destinationClipRect.Y + destinationClipRect.Height)
                    ydEnd = destinationClipRect.Y + destinationClipRect.Height;
            }
            // xStart and xEnd become xs0 and xs1 in the workers, which reject any computed source
            // column outside this half-open range.
            int xStart = sourceRect.X;
            int xEnd = sourceRect.X + sourceRect.Width;
            if (!sourceClipRect.IsEmpty)
            {
                if (xStart < sourceClipRect.X)
                    xStart = sourceClipRect.X;
                if (xEnd > sourceClipRect.X + sourceClipRect.Width)
                    xEnd = sourceClipRect.X + sourceClipRect.Width;
            }
            // The destination columns stay absolute, because the row pointers in pds point at the
            // start of each buffer row and the workers index them directly with xd.
            int xdStart = destinationRect.X;
            int xdEnd = destinationRect.X + destinationRect.Width;
            if (!destinationClipRect.IsEmpty)
            {
                // Since clipping only narrows, xdStart and xdEnd stay inside destinationRect. This
                // keeps xd - destinationRect.X a valid index into px in the scaled workers.
                if (xdStart < destinationClipRect.X)
                    xdStart = destinationClipRect.X;
                if (xdEnd > destinationClipRect.X + destinationClipRect.Width)
                    xdEnd = destinationClipRect.X + destinationClipRect.Width;
            }
            //--- prepare detailed pointer access:
            for (int yd = 0; yd < destinationRect.Height; yd++)
            {
                // _yd is the absolute destination row used to address the buffer.
                int _yd = yd + destinationRect.Y;
                // Every destination row gets a pointer, including rows outside the destination
                // clip. The clip is enforced later by the yd0/yd1 loop limits, not by this table.
                pds[yd] = pdest + _yd * destinationStride;
                pss[yd] = null;//--- default no source pointer = zero row in source
                // The source row is chosen by truncating yd * ratioY. For example, with ratioY 2.5
                // and sourceRect.Y 10, destination row 3 reads source row 7 + 10 = 17.
                int _ys = (int)(yd * ratioY) + sourceRect.Y;
                // A row that falls outside the clipped source range keeps a null pointer, and the
                // matching destination row is left untouched by every worker.
                if (_ys >= yStart && _ys < yEnd)
                    pss[yd] = psource + _ys * sourceStride;
            }
            // These lines turn the row limits into indexes into pss and pds. With
            // destinationRect.Y 40 and a clip covering rows 50 to 59, the limits 50 and 60 become
            // 10 and 20.
            ydStart -= destinationRect.Y;
            ydEnd -= destinationRect.Y;
            //--- single pixel access table when zooming:
            int[] px = null;
            // The column table is built only when the widths differ. With equal widths the workers
            // compute the source column by a fixed offset, and a height difference alone does not
            // create the table.
            if (destinationRect.Width > 0 && destinationRect.Width != sourceRect.Width)
            {
                px = new int[destinationRect.Width];
                // Each entry is the source column offset for a destination column offset,
                // truncated. With ratioX 0.5 the table reads 0, 0, 1, 1, 2, 2 and so on.
                for (int xd = 0; xd < destinationRect.Width; xd++)
                    px[xd] = (int)(xd * ratioX);
            }
            // The transparency route runs after the tables are built, because it consumes them,
            // and returns before the mask-based dispatch.
            if (specialCaseGray16Transparency)
            {
                Gray16ToGray16_Transparency(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                    destinationRect.X, xdStart, xdEnd, px, dataMapping, cancel);
                return;
            }
            // pix_type_hit records whether any worker ran. If the pair matches no case below, the
            // method throws instead of returning silently.
            bool pix_type_hit = false;
            // The outer switch selects on the source pixel type and each inner switch on the
            // destination type. Each matched case fetches the mask bits and calls exactly one
            // worker.
            switch (sourcePixelType)
            {
                case PixelType.Gray32Float:
                    switch (destinationPixelType)
                    {
                        case PixelType.Gray32Float:
                            // The mask is fetched as packed bits with a row stride. The workers
                            // read one bit per source pixel, most significant bit first.
                            mask.GetAsBitmapRepresentation(out byte[] maskBuffer, out int maskStride332f);
                            // psource is passed as an IntPtr alongside sourceStride so the worker
                            // can turn any row pointer from pss back into its absolute source row
                            // number for the mask lookup.
                            Gray32FloatToGray32FloatWithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride332f, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case PixelType.Bgr24:
                    switch (destinationPixelType)
                    {
                        case PixelType.Bgr24:
                            // Bgr24 to Bgr24 is the only Bgr24-source pair handled here; it copies
                            // whole pixels and maps each channel when a non-linear mapping is
                            // given.
                            mask.GetAsBitmapRepresentation(out byte[] maskBuffer, out int maskStride333);
                            Bgr24ToBgr24WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride333, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case PixelType.Gray8:
                    switch (destinationPixelType)
                    {
                        case PixelType.Gray8:
                            // Gray8 to Gray8 is handled by Gray8ToGray8WithValidPixelMask2 with
                            // the same argument layout as the other workers.
                            mask.GetAsBitmapRepresentation(out byte[] maskBuffer, out int maskStride33);
                            Gray8ToGray8WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride33, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        case PixelType.Bgr24:
                            // maskBuffer is the variable declared in the Gray8 case above. Locals
                            // declared in a switch section are scoped to the whole switch block,
                            // and this out call assigns it again before use.
                            mask.GetAsBitmapRepresentation(out maskBuffer, out int maskStride33223);
                            Gray8ToBgr24WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride33223, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case PixelType.Gray16:
                    switch (destinationPixelType)
                    {
                        case PixelType.Gray16:
                            mask.GetAsBitmapRepresentation(out byte[] maskBuffer, out int maskStride33132f16_16);
                            // The Gray16 to Gray16 pair is served by
                            // Gray16ToBgr16WithValidPixelMask2, which writes Gray16Pixel values
                            // into the destination rows.
                            Gray16ToBgr16WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride33132f16_16, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        case PixelType.Bgr24:
                            mask.GetAsBitmapRepresentation(out maskBuffer, out int maskStride33132f);
                            // For Gray16 to Bgr24, the worker reduces each 16-bit value to its
                            // high byte and writes that byte to all three channels.
                            Gray16ToBgr24WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride33132f, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        default:
                            break;
                    }
                    break;
                case PixelType.Bgr48:
                    switch (destinationPixelType)
                    {
                        case PixelType.Bgr24:
                            mask.GetAsBitmapRepresentation(out byte[] maskBuffer, out int maskStride256);
                            // Bgr48 sources reach this switch only for Bgr24 or Bgr48
                            // destinations, because the filter sends every other type change to
                            // CopyPixels.
                            Bgr48ToBgr24WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride256, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        case PixelType.Bgr48:
                            mask.GetAsBitmapRepresentation(out maskBuffer, out int maskStride2);
                            // The Bgr48 to Bgr48 pair reuses the maskBuffer declared in the Bgr24
                            // case above, following the same switch-block scoping.
                            Bgr48ToBgr48WithValidPixelMask2(pss, sourceRect.X, xStart, xEnd, pds, ydStart, ydEnd,
                                destinationRect.X, xdStart, xdEnd, px, dataMapping,
                                new IntPtr(psource), sourceStride, maskStride2, maskBuffer,
                                cancel
                                );
                            pix_type_hit = true;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            if (!pix_type_hit)
            {
                // The throw is reached only for a pair that passed the filter but has no case in
                // this switch. It happens after the tables are built but before any pixel is
                // written, and the message has the form "Source => Destination".
                throw new NotImplementedException(
                    sourcePixelType.ToString() + " => " + destinationPixelType.ToString());
            }
        }

        //////////////////////////////////////////////////////////////////
        ////             Copies with validity mask                    ////
        //////////////////////////////////////////////////////////////////

        unsafe static void Bgr24ToBgr24WithValidPixelMask2(
            byte*[] pss,
            int lefts, int xs0, int xs1,
            byte*[] pds,
            int yd0, int yd1,
            int leftd, int xd0, int xd1,
            int[] px,
            DataMapping dataMapping,
            IntPtr ptrSource,
            int sourceStride,
            int maskStride, byte[] maskBuffer,
            CancellationToken cancel)
        {
            // Copies Bgr24 pixels to Bgr24 where the mask bit is set. A null or linear mapping
            // copies each 3-byte pixel unchanged; a non-linear mapping passes every channel
            // through one byte table. The two mapping choices times the two column modes (direct
            // offset or px table) give four near-identical loops.
            bool internalApplyDataMapping = (null != dataMapping && !dataMapping.IsLinear);
            if (false == internalApplyDataMapping)
            {
                // px is null when source and destination widths are equal. Each source column is
                // then the destination column shifted by lefts - leftd; with leftd 10 and lefts
                // 30, destination column 12 reads source column 32.
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        // Cancellation is checked once per row. Breaking leaves rows already
                        // written in place and later rows untouched, and the method returns
                        // normally without throwing.
                        if (cancel.IsCancellationRequested)
                            break;
                        // A null source row was outside the clipped source range, so this
                        // destination row is left as it was.
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Bgr24Pixel* ss = (Bgr24Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            // pss entries were built as psource + ys * sourceStride, so this
                            // division recovers ys exactly. With a stride of 3000 and a byte
                            // offset of 45000, ys is 15. The mask is addressed with this absolute
                            // source row.
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            // The mask row is chosen with the same row number as the source
                            // buffer, so the mask must hold at least as many rows as the highest
                            // source row read.
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                // Columns outside the clipped source range are skipped. With equal
                                // widths this also drops destination columns whose shifted source
                                // column lies beyond the source clip.
                                if (xs >= xs0 && xs < xs1)
                                {
                                    // The mask byte holds eight pixels, most significant bit
                                    // first. For xs 10 the byte index is 1 and the tested bit is 1
                                    // << 5, that is 0x20. maskBuffer is a managed array, so a mask
                                    // too small for the addressed pixel throws
                                    // IndexOutOfRangeException.
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The whole three-byte pixel is copied as one struct
                                        // assignment. There is no bounds check on the pointers, so
                                        // both buffers must cover every row and column addressed.
                                        sd[xd] = ss[xs];
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Bgr24Pixel* ss = (Bgr24Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // In the scaled loop, px is indexed by the destination offset from
                                // leftd and the result is shifted by lefts. With ratio 2, leftd 0
                                // and lefts 100, destination column 5 reads px[5] = 10, so source
                                // column 110.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        sd[xd] = ss[xs];
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
            }//--- end of linear mapping
            else
            {
                // The byte table is fetched once before any loop and indexed by channel value, so
                // it must have an entry for each byte value that occurs.
                byte[] p8t8 = dataMapping.GetByteToByteTransformationTable();
                //--- same as above just with datamapping applied.
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Bgr24Pixel* ss = (Bgr24Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        Bgr24Pixel _TmpPixel = ss[xs];

                                        // Red, green and blue are looked up in the same table
                                        // independently; a channel value of 200 becomes table
                                        // entry 200. The source pixel itself is never modified,
                                        // because the work is done on a local copy.
                                        _TmpPixel.Red = p8t8[_TmpPixel.Red];
                                        _TmpPixel.Green = p8t8[_TmpPixel.Green];
                                        _TmpPixel.Blue = p8t8[_TmpPixel.Blue];
                                        sd[xd] = _TmpPixel;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Bgr24Pixel* ss = (Bgr24Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // The scaled, mapped loop maps columns exactly as the unmapped
                                // scaled loop does; only the pixel write differs.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        Bgr24Pixel _TmpPixel = ss[xs];

                                        // As in the unscaled branch, each channel of the local
                                        // copy is replaced by its table entry before the pixel is
                                        // stored.
                                        _TmpPixel.Red = p8t8[_TmpPixel.Red];
                                        _TmpPixel.Green = p8t8[_TmpPixel.Green];
                                        _TmpPixel.Blue = p8t8[_TmpPixel.Blue];
                                        sd[xd] = _TmpPixel;
                                    }
                                }
                            }
                        }
                    }//--- next line in source/ destination
                }
            }
        }//--- Bgr24ToBgr24

        /// <summary>
        /// Converts 16-bit gray to gray Bgr24 where the mask bit is set. The 16-bit value is
        /// reduced to its high byte, and a non-linear mapping, if present, is applied in the 16-bit
        /// domain before that reduction. The same four loop variants appear as in the Bgr24 worker.
        /// </summary>
        unsafe static void Gray16ToBgr24WithValidPixelMask2(
            byte*[] pss,
            int lefts, int xs0, int xs1,
            byte*[] pds,
            int yd0, int yd1,
            int leftd, int xd0, int xd1,
            int[] px,
            DataMapping dataMapping,
            IntPtr ptrSource,
            int sourceStride,
            int maskStride, byte[] maskBuffer,
            CancellationToken cancel)
        {
            bool internalApplyDataMapping = (null != dataMapping && !dataMapping.IsLinear);
            if (false == internalApplyDataMapping)
            {
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // The direct column offset applies because px is null, which
                                // happens only when source and destination widths are equal.
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // Only the high byte is kept. The value 0x1234 (4660)
                                        // becomes 0x12 (18), and the low byte is discarded.
                                        byte va = (byte)(ss[xs].Value >> 8);
                                        // The chained assignment writes the same gray byte into
                                        // blue, green and red.
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // Scaled column lookup, as in the other workers: px gives the
                                // offset from lefts for the destination offset from leftd.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The scaled loop reduces each value to its high byte
                                        // exactly as the unscaled loop does.
                                        byte va = (byte)(ss[xs].Value >> 8);
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                // Returning here ends the unmapped path; the mapped path lies in the else branch.
                return;
            }//--- linear mapping
            else
            {
                // The table maps raw 16-bit values to 16-bit values and is indexed directly by the
                // pixel value. A value at or past the table length throws
                // IndexOutOfRangeException.
                ushort[] _DataMap = dataMapping.GetU16ToU16TransformationTable();
                //--- same as above just with datamapping applied.
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        ushort _TmpPixel = _DataMap[ss[xs].Value];
                                        // Mapping happens before the shift, so the high byte of
                                        // the mapped value is kept. A mapped value of 0xFF80
                                        // writes 0xFF.
                                        byte va = (byte)(_TmpPixel >> 8);
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            // The source row is recovered from the pointer exactly as in the
                            // unscaled loop.
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        ushort _TmpPixel = _DataMap[ss[xs].Value];
                                        // In the scaled, mapped loop, the mapped value is again
                                        // reduced to its high byte and written to all three
                                        // channels.
                                        byte va = (byte)(_TmpPixel >> 8);
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
            }//--- end of linear/ non-linear mapping
        }//--- Copy from Gray16ToBgr24

        /// <summary>
        /// Copies Gray32Float pixels to Gray32Float where the mask bit is set. dataMapping is
        /// accepted only to match the shared signature and is never read, so values are copied
        /// unchanged. The single split is between the direct column offset and the px table.
        /// </summary>
        unsafe static void Gray32FloatToGray32FloatWithValidPixelMask2(
            byte*[] pss,
            int lefts, int xs0, int xs1,
            byte*[] pds,
            int yd0, int yd1,
            int leftd, int xd0, int xd1,
            int[] px,
            DataMapping dataMapping,
            IntPtr ptrSource,
            int sourceStride,
            int maskStride, byte[] maskBuffer,
            CancellationToken cancel)
        {
            if (null == px)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                        break;
                    if (pss[yd] != null && pds[yd] != null)
                    {//--- process a source line.
                        Gray32FloatPixel* ss = (Gray32FloatPixel*)pss[yd];
                        Gray32FloatPixel* sd = (Gray32FloatPixel*)pds[yd];
                        //---
                        int ys = (int)((new IntPtr(ss).ToInt64() - ptrSource.ToInt64()) / sourceStride);
                        int maskLineOffset = ys * maskStride;
                        for (int xd = xd0; xd < xd1; xd++)
                        {//--- transform each pixel int the source:
                            int xs = xd - leftd + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                int maskPos = maskLineOffset + xs / 8;
                                byte _maskbyte = maskBuffer[maskPos];
                                // The mask test is identical to the other workers: byte xs / 8,
                                // bit 7 - xs % 8.
                                if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                {
                                    // Only the float Value field is assigned, so the copy carries
                                    // no conversion or scaling.
                                    sd[xd].Value = ss[xs].Value;
                                }
                            }
                        }//--- next x-pixel in x-line
                    }
                }//--- next line in source/ destination
            }
            else
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                        break;
                    if (pss[yd] != null && pds[yd] != null)
                    {//--- process a source line.
                        Gray32FloatPixel* ss = (Gray32FloatPixel*)pss[yd];
                        Gray32FloatPixel* sd = (Gray32FloatPixel*)pds[yd];
                        //---
                        int ys = (int)((new IntPtr(ss).ToInt64() - ptrSource.ToInt64()) / sourceStride);
                        int maskLineOffset = ys * maskStride;
                        for (int xd = xd0; xd < xd1; xd++)
                        {//--- transform each pixel int the source:
                            // The scaled column lookup follows the same rule as in the other
                            // workers; px is non-null only when the widths differ.
                            int xs = px[xd - leftd] + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                int maskPos = maskLineOffset + xs / 8;
                                byte _maskbyte = maskBuffer[maskPos];
                                if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                {
                                    sd[xd].Value = ss[xs].Value;
                                }
                            }
                        }
                    }
                }//--- next line in source/ destination
            }
        }


        #region COPY UTILITY
        /// <summary>
        /// Copies Gray16 values into Gray16 destination rows where the mask bit is set. A null or
        /// linear mapping copies raw values; a non-linear mapping replaces each value by its U16
        /// table entry. Both mapping branches end in their own return.
        /// </summary>
        unsafe static void Gray16ToBgr16WithValidPixelMask2(
                    byte*[] pss,
                    int lefts, int xs0, int xs1,
                    byte*[] pds,
                    int yd0, int yd1,
                    int leftd, int xd0, int xd1,
                    int[] px,
                    DataMapping dataMapping,
                    IntPtr ptrSource,
            int sourceStride,
                    int maskStride, byte[] maskBuffer,
                    CancellationToken cancel)
        {
            bool internalApplyDataMapping = (null != dataMapping && !dataMapping.IsLinear);
            if (false == internalApplyDataMapping)
            {
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Gray16Pixel* sd = (Gray16Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            // The mask row is the absolute source row recovered from the pointer
                            // offset, and it needs a nonzero sourceStride.
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The raw 16-bit value is copied as is, with no reduction
                                        // in width.
                                        sd[xd].Value = ss[xs].Value;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Gray16Pixel* sd = (Gray16Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // In the scaled loop the column table is read with the destination
                                // offset from leftd.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        sd[xd].Value = ss[xs].Value;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                return;
            }//--- linear mapping
            else
            {
                // The table is fetched once per call and indexed by the raw 16-bit value, so it
                // must cover every value present in the source.
                ushort[] _DataMap = dataMapping.GetU16ToU16TransformationTable();
                //--- same as above just with datamapping applied.
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Gray16Pixel* sd = (Gray16Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The mapped value is written in full 16-bit width, unlike
                                        // the Bgr24 worker, which keeps only its high byte.
                                        ushort _TmpPixel = _DataMap[ss[xs].Value];
                                        sd[xd].Value = _TmpPixel;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            Gray16Pixel* ss = (Gray16Pixel*)pss[yd];
                            Gray16Pixel* sd = (Gray16Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The scaled, mapped loop uses the same 16-bit table
                                        // lookup as the unscaled loop.
                                        ushort _TmpPixel = _DataMap[ss[xs].Value];
                                        sd[xd].Value = _TmpPixel;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                return;
            }//--- non-linear mapping
        }//--- copy-valid-pixel-from-16-to-16-bit

        /// <summary>
        /// Converts 8-bit gray to gray Bgr24 where the mask bit is set, copying the byte into all
        /// three channels, optionally through a non-linear byte table. Source rows are read as
        /// plain byte pointers because each Gray8 pixel is one byte.
        /// </summary>
        unsafe static void Gray8ToBgr24WithValidPixelMask2(
                    byte*[] pss,
                    int lefts, int xs0, int xs1,
                    byte*[] pds,
                    int yd0, int yd1,
                    int leftd, int xd0, int xd1,
                    int[] px,
                    DataMapping dataMapping,
                    IntPtr ptrSource,
            int sourceStride,
                    int maskStride, byte[] maskBuffer,
                    CancellationToken cancel)
        {
            bool internalApplyDataMapping = (null != dataMapping && !dataMapping.IsLinear);
            if (false == internalApplyDataMapping)
            {
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            // With one byte per pixel, ss[xs] addresses source pixel xs directly,
                            // without a pixel struct.
                            byte* ss = pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];

                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        // The gray byte is used unchanged when the mapping is null
                                        // or linear.
                                        byte va = ss[xs];
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            // The scaled variant reads source rows as plain bytes just like the
                            // unscaled one; only the column mapping differs.
                            byte* ss = pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // The column table is indexed by the destination offset and
                                // shifted by lefts, giving an absolute source column for ss.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        byte va = ss[xs];
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = va;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                return;
            }//--- linear mapping
            else
            {
                // The same byte-to-byte table is applied once per pixel before the value is
                // replicated, unlike the Bgr24 worker, which applies it per channel.
                byte[] p8t8 = dataMapping.GetByteToByteTransformationTable();
                //--- same as above just with datamapping applied.
                if (null == px)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            byte* ss = pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                int xs = xd - leftd + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        byte _TmpPixel = p8t8[ss[xs]];
                                        // The mapped byte goes into all three channels, so the
                                        // destination stays gray.
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = _TmpPixel;
                                    }
                                }
                            }//--- next x-pixel in x-line
                        }
                    }//--- next line in source/ destination
                }
                else
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                            break;
                        if (pss[yd] != null && pds[yd] != null)
                        {//--- process a source line.
                            byte* ss = pss[yd];
                            Bgr24Pixel* sd = (Bgr24Pixel*)pds[yd];
                            //---
                            IntPtr ptrLine = new IntPtr(ss);
                            int ys = (int)((ptrLine.ToInt64() - ptrSource.ToInt64()) / sourceStride);
                            int maskLineOffset = ys * maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {//--- transform each pixel int the source:
                                // In the scaled, mapped loop, columns are mapped through px and
                                // then checked against xs0 and xs1 before the mask is read.
                                int xs = px[xd - leftd] + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int maskPos = maskLineOffset + xs / 8;
                                    byte _maskbyte = maskBuffer[maskPos];
                                    if ((_maskbyte & (1 << (7 - (xs % 8)))) != 0)
                                    {
                                        //--- apply data mapping:
                                        byte _TmpPixel = p8t8[ss[xs]];
                                        sd[xd].Blue = sd[xd].Green = sd[xd].Red = _TmpPixel;
                                    }
                                }
                            }
                        }
                    }//--- next line in source/ destination
                }
                // Both mapping branches return explicitly, so nothing runs after the mapped loops.
                return;
            }
        }//--- Copy8ToBgr24
        #endregion //----
    }
}
