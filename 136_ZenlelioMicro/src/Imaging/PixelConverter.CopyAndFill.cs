/*
 * Copies rectangular pixel regions between raw buffers, converting pixel types, and fills buffers
 * with a constant value for a given pixel type. CopyPixels first tries one block memory copy when
 * the pixel types and rectangles match, both strides are tightly packed, no clipping applies and
 * the data mapping is null or linear. Otherwise it narrows the row and column bounds to the clip
 * rectangles and builds per-row source and destination pointer tables and a horizontal offset
 * table, each chosen by truncated scaling. It then hands these to a converter picked by the source
 * and destination pixel types. The Fill overloads pin arrays and widen int values to float, then
 * reach a switch on pixel type; complex types carry separate real and imaginary parts. When
 * TraceSettings.CopyPixels is set, each copy's elapsed time and throughput are written to
 * TimingLog.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging.Channels;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Pixel converter class.
/// </summary>
public partial class PixelConverter
    {
    /// <summary>
    /// Runs once, before the first static member of PixelConverter is used or the first instance is
    /// created. This means imgFunctionsQuery has been asked for its result before any CopyPixels or
    /// Fill call does its work.
    /// </summary>
    static PixelConverter ()
    {
        // The returned value is discarded, so the call is made only for its effect. If it throws,
        // type initialization fails, and every later use of PixelConverter throws a
        // TypeInitializationException.
        imgFunctionsQuery.GetResult();
    }

    #region CopyPixels methods

    /// <summary>
    /// Copies the pixels from one buffer to another buffer, supporting different pixel types and mappings.
    /// </summary>
    /// <param name="sourceBuffer">The pointer to the source buffer data.</param>
    /// <param name="sourceStride">The stride of the source buffer.</param>
    /// <param name="sourceRect">The source rectangle defining the region to copy from.</param>
    /// <param name="sourcePixelType">The pixel type of the source buffer.</param>
    /// <param name="sourceClipRect">The clipping rectangle for the source buffer.</param>
    /// <param name="destinationBuffer">The pointer to the destination buffer data.</param>
    /// <param name="destinationStride">The stride of the destination buffer.</param>
    /// <param name="destinationRect">The destination rectangle defining where to copy to.</param>
    /// <param name="destinationPixelType">The pixel type of the destination buffer.</param>
    /// <param name="destinationClipRect">The clipping rectangle for the destination buffer.</param>
    /// <param name="dataMapping">The data mapping for pixel value conversion (optional).</param>
    /// <param name="cancel">The cancellation token to support aborting the operation.</param>
    /// <exception cref="NotImplementedException">Thrown when the pixel conversion is not supported.</exception>
    public static unsafe void CopyPixels (
         nint sourceBuffer, int sourceStride, 
         Int32Rect sourceRect, PixelType sourcePixelType, 
         Int32Rect sourceClipRect, nint destinationBuffer, 
         int destinationStride, 
         Int32Rect destinationRect, PixelType destinationPixelType, 
         Int32Rect destinationClipRect, DataMapping dataMapping,
         CancellationToken cancel)
    {
        // Stays null unless tracing is on. Both timing blocks test for null, so when tracing is
        // off they cost nothing beyond this check.
        Stopwatch stopWatch = null;
        // TraceSettings.CopyPixels is read on every call, so tracing can be switched on or off
        // between copies. The stopwatch also times the pointer-table setup, not only the pixel
        // loop.
        if (TraceSettings.CopyPixels)
        {
            stopWatch = Stopwatch.StartNew();
        }

        // Only a null or linear mapping can use the block copy, because a raw byte copy cannot
        // remap values. A non-linear mapping always goes through the per-pixel converters below,
        // even when the types and geometry match.
        if (dataMapping == null || dataMapping.IsLinear)
        {
            // Int32Rect equality compares X, Y, Width and Height, so the two rectangles must sit
            // at the same position with the same size. The source stride must equal Width times
            // bytes per pixel, meaning rows have no padding. For example, with 4 bytes per pixel
            // and width 100, the stride must be exactly 400.
            if (destinationPixelType == sourcePixelType
                && sourceRect == destinationRect &&
                sourceStride == sourceRect.Width * sourcePixelType.GetBytesPerPixel ())
            {
                // An empty clip rectangle means no clipping. A clip equal to the rectangle clips
                // nothing, so either case lets the block copy go ahead.
                if (sourceClipRect.IsEmpty || sourceClipRect == sourceRect)
                {
                    // The same rule for the destination clip. Any real clipping falls through to
                    // the row-by-row path, which honours the clip bounds.
                    if (destinationClipRect.IsEmpty || destinationClipRect == destinationRect)
                    {
                        // The destination stride must also be tightly packed. Because the
                        // rectangles are equal, it then equals the source stride, and all Height
                        // rows form one contiguous block on both sides. One copy of stride times
                        // height bytes is then identical to copying row by row.
                        if (destinationStride == destinationRect.Width *
                            destinationPixelType.GetBytesPerPixel ())
                        {
                            // the source and destination have equal pixel types and strides
                            // equal size rects and no clipping so a simple 
                            // memory copy will do the trick
                            int size = sourceStride * sourceRect.Height;
                            // Each start offset is Y times stride plus X times bytes per pixel,
                            // computed in long so that Y times stride cannot overflow int before
                            // the conversion to nint. Example: rectangle (2, 5, 100, 50) with 4
                            // bytes per pixel gives stride 400, offset 5*400 + 2*4 = 2008 and size
                            // 400*50 = 20000 bytes.
                            CopyPrimitives.Copy (
                                sourceBuffer + (nint)((long)sourceRect.Y * sourceStride
                                    + (long)sourceRect.X * sourcePixelType.GetBytesPerPixel ()),
                                destinationBuffer + (nint)((long)destinationRect.Y * destinationStride
                                    + (long)destinationRect.X * destinationPixelType.GetBytesPerPixel ()),
                                size);
                            // Timing for the block copy is logged here because the method returns
                            // before the common timing code at the end.
                            if (stopWatch != null)
                            {
                                stopWatch.Stop ();

                                // The id is "source-destination" with no "m" prefix. This path can
                                // only be reached with a null or linear mapping, so the prefix
                                // would never apply.
                                string testId = string.Format (
                                    "{0}-{1}",
                                    sourcePixelType,
                                    destinationPixelType);

                                int destBytesPerPixel = destinationPixelType.GetBytesPerPixel ();

                                // Megabytes are computed as width times height times destination
                                // bytes per pixel, divided by 1024*1024. Example: 100 by 50 pixels
                                // at 4 bytes is 20000 bytes, about 0.019 MB.
                                double destImgSize = (double)sourceRect.Width * sourceRect.Height * destBytesPerPixel / (1024.0 * 1024.0);
                                // Throughput in MB per second is the copied megabytes divided by
                                // the elapsed seconds from the stopwatch.
                                double bandwidth = destImgSize / stopWatch.Elapsed.TotalSeconds;

                                // The text shows the byte count, then the throughput formatted
                                // with N0, which is rounded to a whole number with group
                                // separators.
                                string testInfo = string.Format (
                                    "direct copy {0} bytes, {1:N0}",
                                    size,
                                    bandwidth);

                                // Records the text and the elapsed milliseconds in the shared
                                // TimingLog under the id built above.
                                TimingLog.Instance.SetAt (
                                    testId,
                                    testInfo,
                                    stopWatch.Elapsed.TotalMilliseconds);
                            }

                            // Returning here skips the pointer tables, the converter dispatch and
                            // the unsupported-type check below. A type pair that takes the block
                            // copy is therefore never rejected.
                            return;
                        }
                    }
                }
            }
        }

        // There is one entry per destination row, indexed from 0 at destinationRect.Y. Rows later
        // excluded by the destination clip still get entries, because the converters index these
        // tables by the rebased row bounds. The arrays are allocated again on every call.
        byte*[] srcPtrs = new byte*[destinationRect.Height], 
                dstPtrs = new byte*[destinationRect.Height];
        // Raw byte views of both buffers. Row addresses are built from these with byte offsets, so
        // strides are always counted in bytes.
        byte* pSrcBuffer = (byte*)sourceBuffer;
        byte* pDstBuffer = (byte*)destinationBuffer;

        // Scale ratios of source to destination size on each axis. A ratio of 2 means every second
        // source row or column is taken, shrinking the image; 0.5 means each is used twice,
        // enlarging it. The float division gives infinity instead of throwing when a destination
        // dimension is zero.
        float sxr = (float)sourceRect.Width / destinationRect.Width;
        float syr = (float)sourceRect.Height / destinationRect.Height;

        // The destination row range starts as the full rectangle and is narrowed to the clip.
        // Example: rectangle Y 10, height 20, and clip Y 15, height 10 give the range 15 to 25.
        // The end is exclusive.
        int minDstY = destinationRect.Y;
        int maxDstY = destinationRect.Y + destinationRect.Height;
        if (!destinationClipRect.IsEmpty)
        {
            // The start is raised only when the clip begins below the rectangle's top. The result
            // is the larger of the two starting rows.
            if (destinationRect.Y < destinationClipRect.Y)
                minDstY = destinationClipRect.Y;

            // The end is lowered only when the clip ends first. The result is the smaller of the
            // two exclusive ends.
            if (maxDstY > destinationClipRect.Y + destinationClipRect.Height)
                maxDstY = destinationClipRect.Y + destinationClipRect.Height;
        }

        // The clipped source row range, in absolute source rows. It is used only to decide which
        // destination rows get a source pointer, not to shift the row mapping.
        int minSrcY = sourceRect.Y;
        int maxSrcY = sourceRect.Y + sourceRect.Height;
        if (!sourceClipRect.IsEmpty)
        {
            if (sourceRect.Y < sourceClipRect.Y)
                minSrcY = sourceClipRect.Y;

            if (maxSrcY > sourceClipRect.Y + sourceClipRect.Height)
                maxSrcY = sourceClipRect.Y + sourceClipRect.Height;
        }

        // The clipped source column range, in absolute columns. It is passed to every converter
        // together with sourceRect.X.
        int minSrcX = sourceRect.X;
        int maxSrcX = sourceRect.X + sourceRect.Width;
        if (!sourceClipRect.IsEmpty)
        {
            if (sourceRect.X < sourceClipRect.X)
                minSrcX = sourceClipRect.X;

            if (maxSrcX > sourceClipRect.X + sourceClipRect.Width)
                maxSrcX = sourceClipRect.X + sourceClipRect.Width;
        }

        // The clipped destination column range. Unlike the row bounds, it stays in absolute
        // columns and is passed as is with destinationRect.X.
        int minDstX = destinationRect.X;
        int maxDstX = destinationRect.X + destinationRect.Width;
        if (!destinationClipRect.IsEmpty)
        {
            if (destinationRect.X < destinationClipRect.X)
                minDstX = destinationClipRect.X;

            if (maxDstX > destinationClipRect.X + destinationClipRect.Width)
                maxDstX = destinationClipRect.X + destinationClipRect.Width;
        }

        // buffer pointers for row pixels
        for (int y = 0; y < destinationRect.Height; y++)
        {
            // The absolute destination row for table entry y.
            int dstY = y + destinationRect.Y;
            // Points at the start of the destination row, with no X offset. The converters
            // position columns themselves from destinationRect.X and the column bounds. The long
            // cast keeps dstY times stride from overflowing int.
            dstPtrs[y] = pDstBuffer + ((long)dstY * destinationStride);
            // Null marks a destination row with no source row. It stays null when the mapped
            // source row lies outside the clipped source range.
            srcPtrs[y] = null;

            // get the pointer to the line of source 
            // this calculation could be optimized if nessesary
            int srcY = (int)(y * syr) + sourceRect.Y;
            // The source row comes from truncating y times the vertical ratio, then adding
            // sourceRect.Y. Example: source height 100 and destination height 50 give ratio 2, so
            // y = 10 maps to row 20 past sourceRect.Y. Source height 50 and destination height 100
            // give ratio 0.5, so y = 3 maps to row 1 past it. Only rows inside the clipped source
            // range get a pointer.
            if (srcY >= minSrcY && srcY < maxSrcY)
                srcPtrs[y] = pSrcBuffer + ((long)srcY * sourceStride);
        }

        // Rebases the destination row bounds to table indices. With the earlier example (rectangle
        // Y 10, clipped range 15 to 25), the converters receive 5 to 15.
        minDstY -= destinationRect.Y;
        maxDstY -= destinationRect.Y;

        // Stays null when no horizontal scaling is needed, so in that case the converters receive
        // no offset table.
        int[] horzSrcOffsets = null;

        // The table is built only when the destination has a positive width that differs from the
        // source width. This also means a zero destination width never reads the infinite ratio.
        if (destinationRect.Width > 0 && destinationRect.Width != sourceRect.Width)
        {
            horzSrcOffsets = new int[destinationRect.Width];

            // Each entry holds the source column offset from the rectangle's left edge, computed
            // as the truncated x times the horizontal ratio; sourceRect.X is not added here and is
            // passed separately. Example: widths 300 to 100 give 0, 3, 6, and so on; widths 50 to
            // 100 give 0, 0, 1, 1, 2, and so on.
            for (int x = 0; x < destinationRect.Width; x++)
                horzSrcOffsets[x] = (int)(x * sxr);
        }

        // Starts true. Any default branch below clears it, and the check after the switch then
        // throws for an unsupported pair.
        bool conversionDone = true;

        // A two-level dispatch: the outer switch picks the source type and each inner switch picks
        // the destination type. Each of the nine source types listed here has a converter for each
        // of the same nine destination types, 81 in all. Every converter gets the same row tables,
        // source X bounds, rebased destination row bounds, destination X bounds and offset table.
        // Only some calls also pass dataMapping, destinationStride or the cancellation token, as
        // noted per source type below.
        switch (sourcePixelType)
        {
            // Gray8 source: every converter in this group receives both dataMapping and the
            // cancellation token.
            case PixelType.Gray8:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Gray8ToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX,
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr24:
                        Gray8ToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX,
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray16:
                        Gray8ToGray16 (
                            srcPtrs,
                            sourceRect.X,
                            minSrcX,
                            maxSrcX,
                            dstPtrs,
                            minDstY,
                            maxDstY,
                            destinationRect.X,
                            minDstX,
                            maxDstX,
                            horzSrcOffsets,
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr48:
                        Gray8ToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray32Float:
                        Gray8ToGray32Float (
                            srcPtrs,
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs,
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr96Float:
                        Gray8ToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping, 
                            cancel);

                        break;
                    case PixelType.Bgra32:
                        Gray8ToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Gray8ToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, dataMapping, 
                            cancel);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Gray8ToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    // A destination type not listed for this source clears the flag. The break
                    // leaves only the inner switch, and the outer break follows.
                    default:
                        conversionDone = false;
                        break;
                }
            break;

            // Bgr24 source: every converter gets dataMapping. All except the Bgr192ComplexFloat
            // one also get the cancellation token.
            case PixelType.Bgr24:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        // This call also passes destinationStride.
                        Bgr24ToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            destinationStride,
                            cancel);

                        break;
                    case PixelType.Bgr24:
                        Bgr24ToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray16:
                        Bgr24ToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr48:
                        Bgr24ToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray32Float:
                        Bgr24ToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX,
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr96Float:
                        Bgr24ToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgra32:
                        Bgr24ToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Bgr24ToGray64ComplexFloat (
                            srcPtrs,
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        // No cancellation token is passed here, so this converter cannot see a
                        // cancel request through this call.
                        Bgr24ToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Gray16 source: the token goes only to the Gray8, Bgr24, Gray16, Bgr48, Gray32Float
            // and Bgra32 converters. The Bgr96Float, Gray64ComplexFloat and Bgr192ComplexFloat
            // calls get dataMapping but no token.
            case PixelType.Gray16:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Gray16ToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr24:
                        Gray16ToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray16:
                        Gray16ToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr48:
                        Gray16ToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray32Float:
                        Gray16ToGray32Float (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Bgr96Float:
                        Gray16ToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgra32:
                        Gray16ToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            cancel);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Gray16ToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Gray16ToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Bgr48 source: every converter gets dataMapping and none gets the cancellation token.
            case PixelType.Bgr48:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Bgr48ToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr24:
                        Bgr48ToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray16:
                        // The Gray16 destination call also passes destinationStride.
                        Bgr48ToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            destinationStride);

                        break;
                    case PixelType.Bgr48:
                        Bgr48ToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets,
                            dataMapping);

                        break;
                    case PixelType.Gray32Float:
                        Bgr48ToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr96Float:
                        Bgr48ToBgr96Float (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgra32:
                        Bgr48ToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Bgr48ToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs,
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Bgr48ToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets,
                            dataMapping);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Gray32Float source: the Gray8, Bgr24, Gray16, Bgr48 and Bgra32 destinations get
            // dataMapping. The float and complex destinations get neither a mapping nor a token,
            // so values are passed on without any mapping applied in this call.
            case PixelType.Gray32Float:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Gray32FloatToGray8 (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY,
                            maxDstY,
                            destinationRect.X,
                            minDstX,
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr24:
                        Gray32FloatToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray16:
                        Gray32FloatToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr48:
                        Gray32FloatToBgr48 (
                            srcPtrs,
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray32Float:
                        // No mapping argument is given for a Gray32Float to Gray32Float copy.
                        Gray32FloatToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgr96Float:
                        Gray32FloatToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgra32:
                        Gray32FloatToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Gray32FloatToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Gray32FloatToBgr192ComplexFloat (
                            srcPtrs,
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Bgr96Float source: the same pattern as Gray32Float, with one difference. The
            // Gray32Float destination call also passes dataMapping and destinationStride.
            case PixelType.Bgr96Float:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Bgr96FloatToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr24:
                        Bgr96FloatToBgr24 (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray16:
                        Bgr96FloatToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets,
                            dataMapping);

                        break;
                    case PixelType.Bgr48:
                        Bgr96FloatToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets,
                            dataMapping);

                        break;
                    case PixelType.Gray32Float:
                        // Unlike the other float destinations in this group, this call receives
                        // both dataMapping and destinationStride.
                        Bgr96FloatToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs,
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping,
                            destinationStride);

                        break;
                    case PixelType.Bgr96Float:
                        Bgr96FloatToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgra32:
                        Bgr96FloatToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Bgr96FloatToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX,
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Bgr96FloatToBgr192ComplexFloat (
                            srcPtrs,
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs,
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX,
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Bgra32 source: every converter gets dataMapping and none gets the token. The Gray8
            // destination call also passes destinationStride.
            case PixelType.Bgra32:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        // The extra destinationStride argument is given only in this Bgra32 call.
                        Bgra32ToGray8 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping,
                            destinationStride);

                        break;
                    case PixelType.Bgr24:
                        Bgra32ToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray16:
                        Bgra32ToGray16 (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr48:
                        Bgra32ToBgr48 (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray32Float:
                        Bgra32ToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr96Float:
                        Bgra32ToBgr96Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgra32:
                        Bgra32ToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Bgra32ToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Bgra32ToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Gray64ComplexFloat source: the integer destinations and Bgra32 get dataMapping. The
            // Gray32Float, Bgr96Float and both complex destinations get only the geometry
            // arguments.
            case PixelType.Gray64ComplexFloat:
                switch (destinationPixelType)
                {
                    case PixelType.Gray8:
                        Gray64ComplexFloatToGray8 (
                            srcPtrs,
                            sourceRect.X,
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr24:
                        Gray64ComplexFloatToBgr24 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets,
                            dataMapping);

                        break;
                    case PixelType.Gray16:
                        Gray64ComplexFloatToGray16 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY,   
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Bgr48:
                        Gray64ComplexFloatToBgr48 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray32Float:
                        Gray64ComplexFloatToGray32Float (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX,
                            maxSrcX,
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgr96Float:
                        Gray64ComplexFloatToBgr96Float (
                            srcPtrs, 
                            sourceRect.X,
                            minSrcX,
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgra32:
                        Gray64ComplexFloatToBgra32 (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY,
                            destinationRect.X,
                            minDstX, 
                            maxDstX, 
                            horzSrcOffsets, 
                            dataMapping);

                        break;
                    case PixelType.Gray64ComplexFloat:
                        Gray64ComplexFloatToGray64ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY,
                            maxDstY, 
                            destinationRect.X, 
                            minDstX, 
                            maxDstX,
                            horzSrcOffsets);

                        break;
                    case PixelType.Bgr192ComplexFloat:
                        Gray64ComplexFloatToBgr192ComplexFloat (
                            srcPtrs, 
                            sourceRect.X, 
                            minSrcX, 
                            maxSrcX, 
                            dstPtrs, 
                            minDstY, 
                            maxDstY, 
                            destinationRect.X,
                            minDstX,
                            maxDstX, 
                            horzSrcOffsets);

                        break;
                    default:
                        conversionDone = false;
                        break;
                }
                break;

            // Bgr192ComplexFloat source: the same split as the Gray64ComplexFloat source. Integer
            // and Bgra32 destinations get dataMapping, and float and complex destinations do not.
            case PixelType.Bgr192ComplexFloat:
		        switch (destinationPixelType)
		        {
		          case PixelType.Gray8:
			        Bgr192ComplexFloatToGray8 (
				      srcPtrs, 
				      sourceRect.X,
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X,
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets, 
				      dataMapping);

			        break;
		          case PixelType.Bgr24:
			        Bgr192ComplexFloatToBgr24 (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X,
				      minDstX,
				      maxDstX, 
				      horzSrcOffsets, 
				      dataMapping);

			        break;
		          case PixelType.Gray16:
			        Bgr192ComplexFloatToGray16 (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY,
				      destinationRect.X,
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets, 
				      dataMapping);

			        break;
		          case PixelType.Bgr48:
			        Bgr192ComplexFloatToBgr48 (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX,
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X,
				      minDstX,
				      maxDstX, 
				      horzSrcOffsets, 
				      dataMapping);

			        break;
		          case PixelType.Gray32Float:
			        Bgr192ComplexFloatToGray32Float (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X, 
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets);

			        break;
		          case PixelType.Bgr96Float:
			        Bgr192ComplexFloatToBgr96Float (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X, 
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets);

			        break;
		          case PixelType.Bgra32:
			        Bgr192ComplexFloatToBgra32 (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX,dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X, 
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets, 
				      dataMapping);

			        break;
		          case PixelType.Gray64ComplexFloat:
			        Bgr192ComplexFloatToGray64ComplexFloat (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X, 
				      minDstX, 
				      maxDstX,
				      horzSrcOffsets);
				      
			        break;
		          case PixelType.Bgr192ComplexFloat:
			        Bgr192ComplexFloatToBgr192ComplexFloat (
				      srcPtrs, 
				      sourceRect.X, 
				      minSrcX, 
				      maxSrcX, 
				      dstPtrs, 
				      minDstY, 
				      maxDstY, 
				      destinationRect.X, 
				      minDstX, 
				      maxDstX, 
				      horzSrcOffsets);

			        break;
		          default:
			        conversionDone = false;
			        break;
		        }
		        
                break;

            // Any source type not listed above clears the flag, whatever the destination type.
            default:
                conversionDone = false;
                break;
        }

        // The message uses the enum names, for example "Gray8 => Bgr24". The throw comes before
        // the timing block, so failed calls log no timing.
        if (!conversionDone)
            throw new NotImplementedException (sourcePixelType + " => " + destinationPixelType);

        // Timing for the converter path. It runs only after a supported conversion has completed
        // without throwing.
        if (stopWatch != null)
        {
            stopWatch.Stop ();

            // Width comes from the absolute column bounds and height from the rebased row bounds;
            // rebasing does not change a difference. Math.Max turns a clip lying fully outside the
            // rectangle, where the end is less than the start, into a size of zero.
            int destRectWidth = (int)(Math.Max (
                0,
                maxDstX - minDstX));

            int destRectHeight = (int)(Math.Max (
                0,
                maxDstY - minDstY));

            int destBytesPerPixel = destinationPixelType.GetBytesPerPixel ();

            // Megabytes of the clipped destination area. Example: 80 by 40 pixels at 4 bytes is
            // 12800 bytes, or 12800 / 1048576, about 0.0122 MB.
            double destImgSize = ((double)destRectWidth * destRectHeight * destBytesPerPixel)
                / (double)(1024 * 1024);

            // The same test that opens the block-copy path. It separates direct conversions from
            // mapped ones in the log.
            bool directOp =
                dataMapping is null
                || dataMapping.IsLinear;

            // A non-linear mapping gets an "m" prefix, for example "mGray16-Gray8" versus
            // "Gray16-Gray8". This keeps mapped and unmapped timings under separate ids.
            string testId = string.Format (
                "{0}{1}-{2}",
                directOp ? string.Empty : "m",
                sourcePixelType.ToString (),
                destinationPixelType.ToString ());

            // Skips logging when the measured time is zero, so the throughput is never computed by
            // dividing by zero.
            if (stopWatch.Elapsed.TotalSeconds > 0)
            {
                // Example: 0.0122 MB in 0.001 s gives about 12.2 MB/s.
                double bandwidth = destImgSize / stopWatch.Elapsed.TotalSeconds;
                // For the example above, the text reads "12.2 MB/s 0.012 MB [80*40*4]". The
                // elapsed milliseconds are stored alongside it under testId.
                TimingLog.Instance.SetAt (
                    testId,
                    string.Format(
                        "{0:N1} MB/s {1:N3} MB [{2}*{3}*{4}]",
                        bandwidth,
                        destImgSize,
                        destRectWidth,
                        destRectHeight,
                        destBytesPerPixel),
                    stopWatch.Elapsed.TotalMilliseconds);
            }
        }
    }

    #endregion // CopyPixels methods

    #region Fill methods

    /// <summary>
    /// Fills the whole array by calling the offset and size overload with offset 0 and the array
    /// length. An empty array gives a size of 0.
    /// </summary>
    public static void FillByte (
        byte[] buffer,
        byte data)
    {
        FillByte (buffer, 0, buffer.Length, data);
    }

    /// <summary>
    /// Fills from offset to the end of the array. Example: length 10 and offset 4 give 6 bytes. The
    /// offset must lie between 0 and the length.
    /// </summary>
    public static void FillByte (
        byte[] buffer, int offset,
        byte data)
    {
        FillByte (buffer, offset, buffer.Length - offset, data);
    }

    /// <summary>
    /// Pins the array and forwards a pointer offset bytes into it. Pointer arithmetic bypasses
    /// array bounds checks, so the caller must keep offset plus size within the length. Pinning an
    /// empty array gives a null pointer.
    /// </summary>
    public static unsafe void FillByte (
        byte[] buffer, int offset, int size,
        byte data)
    {
        // The array stays pinned only inside this block, so the raw pointer is valid only for the
        // nested call.
        fixed (byte* pBuff = buffer)
        {
            FillByte ((nint)(pBuff + offset), size, data);
        }
    }

    /// <summary>
    /// Passes the address, the byte widened to int, and the byte count to NativeMethods.memset, in
    /// that order.
    /// </summary>
    public static void FillByte (
        nint buffer, int size, 
        byte data)
    {
        NativeMethods.memset (
            buffer, (int)data, size);
    }

    /// <summary>
    /// Pins the array and forwards the address offset bytes in. Unlike the array overload taking
    /// separate red, green and blue values, this one does not clamp size against the array length.
    /// </summary>
    public static unsafe void Fill (
        byte[] buffer, 
        int offset, 
        int size,
        PixelType imagePixelType, int value)
    {
        fixed (byte* pBuff = buffer)
        {
            Fill ((nint)(pBuff + offset), size, imagePixelType, value);
        }
    }

    /// <summary>
    /// Converts the int to float. Integers above 2^24 can lose precision, for example 16777217
    /// becomes 16777216.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size, 
        PixelType imagePixelType, int value)
    {
        Fill (buffer, size, imagePixelType, (float)value);
    }

    /// <summary>
    /// Broadcasts the single value to red, green and blue. The type-specific routine reached
    /// through the three-component overload decides how to use them.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size,
        PixelType imagePixelType, float value)
    {
        Fill (buffer, size, imagePixelType, value, value, value);
    }

    /// <summary>
    /// Pins the array and forwards three integer components for the given pixel type.
    /// </summary>
    public static unsafe void Fill (
        byte[] buffer, 
        int offset, 
        int size,
        PixelType imagePixelType, 
        int red, 
        int green,
        int blue)
    {
        fixed (byte* pBuff = buffer)
        {
            // Clamps size to the bytes left after offset. Example: length 100, offset 90 and size
            // 20 become size 10, so this overload cannot run past the array end through size.
            size = Math.Min (size, buffer.Length - offset);
            Fill ((nint)(pBuff + offset), size, imagePixelType, red, green, blue);
        }
    }

    /// <summary>
    /// Converts each component to float and forwards to the main three-component dispatcher.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size,
        PixelType imagePixelType, 
        int red, 
        int green, 
        int blue)
    {
        Fill (buffer, size, imagePixelType, (float)red, (float)green, (float)blue);
    }

    /// <summary>
    /// The main fill dispatcher. Each supported non-complex type goes to its own fill routine, and
    /// the two complex types go to the overload with imaginary parts.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size,
        PixelType imagePixelType, 
        float red, 
        float green, 
        float blue)
    {
        switch (imagePixelType)
        {
            // Invalid and reserved types fill nothing and raise no error. A pixel type missing
            // from this switch also falls through with no effect.
            case PixelType.Invalid:
            case PixelType.Reserved0:
            case PixelType.Reserved1:
            case PixelType.Reserved2:
                break;
            // Every concrete fill routine receives all three components, whatever its channel
            // count. How a single-channel type combines them is not decided here.
            case PixelType.Gray8:
                FillGray8 (buffer, size, red, green, blue);
                break;
            case PixelType.Bgr24:
                FillBgr24 (buffer, size, red, green, blue);
                break;
            case PixelType.Bgra32:
                FillBgra32 (buffer, size, red, green, blue);
                break;
            case PixelType.Gray16:
                FillGray16 (buffer, size, red, green, blue);
                break;
            case PixelType.Bgr48:
                FillBgr48 (buffer, size, red, green, blue);
                break;
            case PixelType.Gray32Float:
                FillGray32Float (buffer, size, red, green, blue);
                break;
            case PixelType.Bgr96Float:
                FillBgr96Float (buffer, size, red, green, blue);
                break;
            // Complex types are forwarded with zero imaginary parts. That overload handles both
            // complex types itself and never calls back here for them, so the two overloads cannot
            // loop.
            case PixelType.Gray64ComplexFloat:
                Fill (
                    buffer, 
                    size, 
                    imagePixelType,
                    red,   0, 
                    green, 0, 
                    blue,  0);

                break;
            case PixelType.Bgr192ComplexFloat:
                Fill (
                    buffer,
                    size,
                    imagePixelType, 
                    red,   0, 
                    green, 0, 
                    blue,  0);

                break;
        }
    }

    /// <summary>
    /// The fill dispatcher for values with real and imaginary parts per colour.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size,
        PixelType imagePixelType,
        float realRed,   float imagRed, 
        float realGreen, float imagGreen, 
        float realBlue,  float imagBlue)
    {
        switch (imagePixelType)
        {
            case PixelType.Gray64ComplexFloat:
                
                // The single-channel complex type gets the mean of the three real parts and the
                // mean of the three imaginary parts. Example: real parts 30, 60 and 90 give 60.
                float real = (realRed  + realBlue  + realGreen) / 3f;
                float imag = (imagRed  + imagBlue  + imagGreen) / 3f;
                
                FillGray64ComplexFloat (buffer, size, real, imag);
                break;
            // The three-channel complex type receives all six parts in red, green, blue order.
            case PixelType.Bgr192ComplexFloat:
                FillBgr192ComplexFloat(
                    buffer,
                    size, 
                    realRed,   imagRed, 
                    realGreen, imagGreen, 
                    realBlue,  imagBlue);

                break;
            // Non-complex types drop every imaginary part and use only the real parts. The
            // three-component overload handles these types without coming back here, so there is
            // no recursion.
            default:
                Fill(
                    buffer,
                    size, 
                    imagePixelType,
                    realRed, 
                    realGreen, 
                    realBlue);

                break;
        }
    }

    /// <summary>
    /// The fill overload for a single complex value, real plus imaginary.
    /// </summary>
    public static void Fill (
        nint buffer, 
        int size,
        PixelType imagePixelType, 
        float real, 
        float imag)
    {
        // Only Gray64ComplexFloat keeps the imaginary part on this path.
        if (imagePixelType == PixelType.Gray64ComplexFloat)
        {
            FillGray64ComplexFloat (buffer, size, real, imag);
        }
        else
        {
            // Every other type, including Bgr192ComplexFloat, is filled from the real part only.
            // Trace for Bgr192ComplexFloat: the single-float overload spreads real to three
            // components, then the dispatcher sends them to the complex overload with zero
            // imaginary parts, so imag is discarded.
            Fill (buffer, size, imagePixelType, real);
        }
    }
    #endregion // Fill methods
}
