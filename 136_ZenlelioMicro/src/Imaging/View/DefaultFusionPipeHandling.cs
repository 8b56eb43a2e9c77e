/*
 * Composes multi-channel image data into 32-bit BGRA display pixels for WPF bitmaps. CreateBitmap
 * renders a region into a zeroed unmanaged buffer and wraps it in a new WriteableBitmap.
 * UpdateBitmapPixels redraws only the changed, visible part of an existing bitmap on the bitmap's
 * dispatcher. UpdatePixels and UpdatePixelsAsync fill a reusable managed array and pass it to a
 * callback. All of these paths go through UnsafeUpdatePixels, which copies each selected channel
 * into a Bgr24 scratch buffer, builds weighted colour tables and calls CopyRow row by row to write
 * or blend into the destination. A static performance counter, shared by all instances, collects
 * the active time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Instrumentation.PerformanceCounters;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging.View {
    /// <summary>
    /// Stateless apart from the static counter, so any instance can render any accessor. Each
    /// rendering call works on buffers it allocates or receives itself.
    /// </summary>
    public class DefaultDisplayPixelCreator : IDisplayPixelCreator {

        #region  Logger

        private static readonly ILogger Log = new Logger(typeof(DefaultDisplayPixelCreator));
        #endregion

        /// <summary>
        /// CopyRow pins this array when there is no mask, so the fixed statement always has an
        /// array to pin. The pointer is never read in that case.
        /// </summary>
        private static readonly byte[] EmptyBytes = Array.Empty<byte>();

        #region Constructor and PerformanceCounters

        /// <summary>
        /// Static, so every instance reports into one counter. Each constructor call that gets an
        /// enabled factory replaces the counter and resets it to zero.
        /// </summary>
        private static IPerformanceCounter displayPixelCreatorActiveTimePerformanceCounter;

        /// <summary>
        /// Passes no factory, so this instance leaves the shared counter as it is.
        /// </summary>
        protected internal DefaultDisplayPixelCreator()
            : this(null) {

        }

        protected internal DefaultDisplayPixelCreator(IPerformanceCounterFactory performanceCounterService)
        {
            // The counter is created only when a factory is given and it reports itself enabled.
            // Otherwise UpdateBitmapPixels skips its timing update.
            if (performanceCounterService != null && performanceCounterService.IsEnabled)
            {
                displayPixelCreatorActiveTimePerformanceCounter = performanceCounterService.CreateInstance(
                    typeof(DisplayPixelCreatorActiveTimePerformanceCounter));
                displayPixelCreatorActiveTimePerformanceCounter.RawValue = 0;
            }
        }

        #endregion

        #region DisplayPixelCreator Members

        /// <summary>
        /// Scale is clamped to at most 1, so the bitmap is never larger than the bounds. Each side
        /// is rounded half up and raised to at least 1 pixel. Example: bounds 1000×3 at scale 0.1
        /// give width 100 and height (int)(0.3+0.5)=0, which becomes 1. Scale 2 gives the full
        /// 1000×3.
        /// </summary>
        public virtual Int32Rect GetRequiredBitmapRect(SubsetBounds bounds, double scale)
        {
            scale = Math.Min(scale, 1f);

            var bitmapRect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);

            bitmapRect.Width = (int)(bitmapRect.Width * scale + 0.5);
            bitmapRect.Height = (int)(bitmapRect.Height * scale + 0.5);

            if (bitmapRect.Height == 0) {
                bitmapRect.Height = 1;
            }

            if (bitmapRect.Width == 0) {
                bitmapRect.Width = 1;
            }

            return bitmapRect;
        }

        private const string SizeIsLimitedTo32BitRange = "Size if limited to 32 Bit range";

        /// <summary>
        /// Returns null when no sub-block covers the requested T and Z range of a multi-element
        /// region, when pixel composition fails, or when cancellation is requested. Otherwise it
        /// returns a newly filled Pbgra32 bitmap.
        /// </summary>
        public virtual WriteableBitmap CreateBitmap(ImageAccessor imageAccessor, SubsetBounds bounds, double scale, DisplaySetting displaySetting, System.Threading.CancellationToken cancellationToken)
        {

            var bitmapRect = GetRequiredBitmapRect(bounds, scale);

            const double dpi = 96;

            // Pbgra32 uses 4 bytes per pixel, so the stride is the width times 4 with no padding.
            var bitmapStride = bitmapRect.Width * 4;
            // The size is computed in long to catch overflow before the cast to int. Example:
            // 30000×30000×4 = 3.6e9, which exceeds int.MaxValue, so the method throws.
            var bitmapSize = (long)bitmapRect.Height * bitmapStride;

            if (bitmapSize> int.MaxValue)
            {
                throw new ArgumentException(SizeIsLimitedTo32BitRange);
            }

            //The pixels of new bitmap initialized to transparent black.
            using (var bitmapPixels = new GlobalUnmanagedMemory((int)bitmapSize)) {

                var bitmapPixelsBuffer = bitmapPixels.GetPtr();
                // Zero-filling makes every pixel that no channel writes (for example a masked
                // pixel with a transparent background) transparent black.
                NativeMethods.memset(bitmapPixelsBuffer, 0, (int)bitmapSize);

                var hasSubBlock = false;
                foreach (var subBlock in imageAccessor.GetSubBlocks())
                {
                    // A sub-block qualifies only if its T interval and its Z interval each fully
                    // contain the requested ones. Partial overlap does not count.
                    if (subBlock.Bounds.StartT <= bounds.StartT && subBlock.Bounds.StartT + subBlock.Bounds.SizeT >= bounds.StartT + bounds.SizeT
                        && subBlock.Bounds.StartZ <= bounds.StartZ && subBlock.Bounds.StartZ + subBlock.Bounds.SizeZ >= bounds.StartZ + bounds.SizeZ)
                    {
                        hasSubBlock = true;
                        break;
                    }
                }

                // A single-element region is rendered even when no sub-block covers it.
                if (!hasSubBlock && bounds.GetTotalSize() > 1)
                {
                    return null;
                }

                // The accessor is restricted to the requested bounds, so UnsafeUpdatePixels reads
                // only this region.
                var imageaccessor = imageAccessor.CreateAccessor(bounds);

                if (!UnsafeUpdatePixels(imageaccessor, bitmapPixelsBuffer, bitmapStride, bitmapRect, displaySetting,
                    DisplayPixelCreatorSettings.Instance,
                    cancellationToken))
                {
                    return null;
                }

                // Cancellation after composition still drops the result, so no bitmap is created
                // from work that may be incomplete.
                if (cancellationToken.IsCancellationRequested)
                {
                    return null;
                }

                // At 96 dpi, one bitmap pixel maps to one device-independent unit.
                var bitmap = new WriteableBitmap(bitmapRect.Width, bitmapRect.Height, dpi, dpi, PixelFormats.Pbgra32, null);

                // WritePixels copies the unmanaged buffer into the bitmap before the using block
                // frees that buffer.
                bitmap.WritePixels(bitmapRect, bitmapPixelsBuffer, (int)bitmapSize, bitmapStride, 0, 0);
                return bitmap;

            }
        }

        /// <summary>
        /// Times UpdateBitmapPixelsInternal with two Stopwatch timestamps and adds the elapsed
        /// microseconds to the shared counter when one exists. The result is passed through
        /// unchanged.
        /// </summary>
        public virtual bool UpdateBitmapPixels(IImage imageDocument, SubsetBounds activeBounds, Rect viewport, double preScale,
            WriteableBitmap bitmap, Int32Rect bitmapRect, SubsetBounds updateBounds, DisplaySetting displaySetting, System.Diagnostics.Stopwatch updateTimer, System.Threading.Tasks.Task taskToWaitFor,
            System.Threading.CancellationToken cancellationToken)
        {
            var ticks = System.Diagnostics.Stopwatch.GetTimestamp();

            var updated = UpdateBitmapPixelsInternal(imageDocument, activeBounds, viewport, preScale, bitmap, bitmapRect, updateBounds, displaySetting, updateTimer, taskToWaitFor, cancellationToken);

            var ticksAfter = System.Diagnostics.Stopwatch.GetTimestamp();

            if (displayPixelCreatorActiveTimePerformanceCounter != null)
            {
                // The timestamp difference is read as TimeSpan ticks and converted from
                // milliseconds to microseconds, because the counter is incremented in
                // microseconds.
                var microSecondsElapsed = (long)((TimeSpan.FromTicks(ticksAfter) - TimeSpan.FromTicks(ticks)).TotalMilliseconds * 1000);
                displayPixelCreatorActiveTimePerformanceCounter.IncrementBy(microSecondsElapsed);
            }

            return updated;
        }

        /// <summary>
        /// Returns byte[] to be able to use buffer at next call. This buffer is used as bitmap data
        /// and coped to bitmap buffer in WritableBitmap
        /// </summary>
        /// <param name="bitmapPixels"></param>
        /// <param name="bitmapRect"></param>
        /// <param name="imageAccessor"></param>
        /// <param name="displaySetting"></param>
        /// <param name="action">The action to apply when the pixels have been created</param>
        /// <param name="done"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public virtual byte[] UpdatePixelsAsync(byte[] bitmapPixels, Int32Rect bitmapRect, ImageAccessor imageAccessor, DisplaySetting displaySetting, Action<Int32Rect, Array, int, int> action, Action<bool> done, System.Threading.CancellationToken cancellationToken)
        {
            // The caller's array is reused when it is large enough. The task fills the returned
            // array, so the caller can pass it back on the next call to avoid reallocating.
            bitmapPixels = EnsureBuffer(bitmapRect, bitmapPixels);
            // The task is created but started only when cancellation has not yet been requested.
            // If it never starts, neither action nor done runs.
            var task = new System.Threading.Tasks.Task(() => { UpdatePixels(bitmapPixels, bitmapRect, imageAccessor, displaySetting, action, done, cancellationToken); });
            if (!cancellationToken.IsCancellationRequested)
            {
                task.Start();
            }
            return bitmapPixels;
        }

        /// <summary>
        /// Renders synchronously into the array at its origin. It then calls action with the
        /// caller's rectangle, the array, the stride and offset 0, and finally calls done with the
        /// cancellation flag. Returns null for an empty region, on cancellation or on failure.
        /// </summary>
        public virtual unsafe byte[] UpdatePixels(byte[] bitmapPixels, Int32Rect bitmapRect, ImageAccessor imageAccessor, DisplaySetting displaySetting,
            Action<Int32Rect, Array, int, int> action, Action<bool> done, System.Threading.CancellationToken cancellationToken)
        {

            // Done still runs on early exit, and its flag tells the caller whether cancellation
            // caused the exit.
            if (imageAccessor.Bounds.GetTotalSize() == 0 || cancellationToken.IsCancellationRequested) {
                if (done != null) {
                    done(cancellationToken.IsCancellationRequested);
                }
                return null;
            }

            bitmapPixels = EnsureBuffer(bitmapRect, bitmapPixels);
            Int32Rect outRect;

            // Pinning keeps the garbage collector from moving the array while native code and
            // pointer arithmetic write into it.
            fixed (byte* bitmapBuffer = bitmapPixels) {

                var bitmapPixelsBuffer = (IntPtr)bitmapBuffer;
                outRect = bitmapRect;
                // The buffer holds only this rectangle, so rendering starts at (0,0). The caller's
                // original X and Y are kept in bitmapRect and passed to action.
                outRect.X = outRect.Y = 0;

                var bitmapPixelsStride = outRect.Width * 4;

                var sw = System.Diagnostics.Stopwatch.StartNew();

                if (!UnsafeUpdatePixels(imageAccessor, bitmapPixelsBuffer, bitmapPixelsStride,
                    outRect,
                    displaySetting,
                    DisplayPixelCreatorSettings.Instance,
                    cancellationToken))
                {
                    if (done != null) {
                        done(cancellationToken.IsCancellationRequested);
                    }
                    return null;
                }

                sw.Stop();

            }

            // Action is skipped after cancellation, but done below is still called.
            if (action != null && !cancellationToken.IsCancellationRequested) {
                action(bitmapRect, bitmapPixels, bitmapRect.Width * 4, 0);
            }

            if (done != null) {
                done(cancellationToken.IsCancellationRequested);
            }

            return bitmapPixels;
        }


        /// <summary>
        /// imageAccessor needs to be synchronized and mustn't be altered during call.
        /// imageAccessor must contain initialized metadata;
        /// </summary>
        /// <param name="imageAccessor"></param>
        /// <param name="bitmapPixelsBuffer"></param>
        /// <param name="bitmapPixelsStride"></param>
        /// <param name="bitmapRect"></param>
        /// <param name="displaySetting"></param>
        /// <param name="settings"></param>
        /// <param name="cancellationToken"></param>
        public virtual unsafe bool UnsafeUpdatePixels(ImageAccessor imageAccessor, IntPtr bitmapPixelsBuffer,
            int bitmapPixelsStride,
            Int32Rect bitmapRect,
            DisplaySetting displaySetting,
            DisplayPixelCreatorSettings settings,
            System.Threading.CancellationToken cancellationToken)
        {

            // These two per-accessor flags decide the final result. With the missing-channel check
            // the method returns whether all selected channels copied validly. With only the
            // empty-channel check it returns whether at least one channel did. Otherwise it
            // returns true.
            var checkChannelsAreEmpty = settings.CheckChannelsAreEmptyIfAcquisitionIsRunning(imageAccessor);
            var checkChannelsMissing = settings.CheckChannelsMissingIfAcquisitionIsRunning(imageAccessor);

            // An empty region or a cancelled token returns false before any destination pixel is
            // touched.
            if (imageAccessor.Bounds.GetTotalSize() == 0 || cancellationToken.IsCancellationRequested) {
                return false;
            }

            // The active bounds decide whether multi-scene transparency applies and narrow the
            // channel range below.
            var activeBounds = imageAccessor.Bounds.CreateTypicalCenter();

            // The background colour sets both the fill value of the scratch buffers and the
            // multi-scene transparency thresholds.
            var bitmapBackgroundWhite = BitmapPixelCreator.IsBackgroundWhite(imageAccessor);

            var useAsMask = displaySetting.UseMask;
            var showMask = displaySetting.ShowMask;

            var transparentBackground = displaySetting.TransparentBackground;
#pragma warning disable 168,219
            var highPrecisionPixels = false;
            var selectedChannelFound = true;
            // Scratch buffers are pre-filled with 0xff only on an opaque white background. In
            // every other case they are pre-filled with 0.
            var backgroundPixelValue = bitmapBackgroundWhite && !transparentBackground ? (byte)0xff : (byte)0x00;
#pragma warning restore 168,219

            TransparencyInfo multiSceneTransparencyInfo = null;
            // For multi-scene data each channel's mapping gets transparency thresholds near the
            // background colour: 252 with IsLowerThreshold false on white, and 3 with
            // IsLowerThreshold true otherwise.
            if (activeBounds.IsMultiScene)
            {
                multiSceneTransparencyInfo = bitmapBackgroundWhite
                    ? new TransparencyInfo { Blue = 252, Red = 252, Green = 252, IsLowerThreshold = false }
                    : new TransparencyInfo { Blue = 3, Red = 3, Green = 3, IsLowerThreshold = true };
            }

            // A clone is used so that the intersection and the later StartC and SizeC changes do
            // not alter the accessor's own bounds.
            var channelBounds = imageAccessor.Bounds.Clone();
            channelBounds.Intersect(activeBounds);

            // The channels are processed over the half-open range [startC, endC).
            var endC = channelBounds.StartC + channelBounds.SizeC;
            var startC = channelBounds.StartC;

            GlobalUnmanagedMemory bitmapPixelsHighLowThreshold = null;
            GlobalUnmanagedMemory channelPixelsMemory = null;

            // Both 256-entry tables are stack-allocated once, outside the loops, and rebuilt for
            // each channel, so the stack does not grow with the channel count.
            byte* hueGrayLookup = stackalloc byte[256];
            Bgr24Pixel* pixelLookup = stackalloc Bgr24Pixel[256];

            // The locker gathers every unmanaged buffer allocated here so that the finally block
            // can release them even on early return.
            var locker = new DataLock();
            var showRangeIndicatorReferenceChannel = -1;
            try
            {

                var selectedChannelCount = 0;
                // The first pass counts selected channels, which is used to force weight 1 when
                // exactly one is selected. With ShowRangeIndicator it stops at the first selected
                // channel and records it as the only one to draw.
                for (var c = startC; c < endC; c++)
                {

                    if (cancellationToken.IsCancellationRequested) {
                        return false;
                    }

                    ChannelSetting currentChannelSetting;
                    // A channel index within the settings list selects its setting directly.
                    // Otherwise the index is taken relative to startC. Example: startC=3 with two
                    // settings maps c=3 to Channels[0] and c=4 to Channels[1], and skips c=5.
                    if (c < displaySetting.Channels.Count)
                    {
                        currentChannelSetting = displaySetting.Channels[c];
                    }
                    else
                    {
                        if (c - startC < 0 || c - startC >= displaySetting.Channels.Count)
                        {
                            continue;
                        }
                        currentChannelSetting = displaySetting.Channels[c - startC];
                    }

                    if (currentChannelSetting.IsSelected)
                    {
                        ++selectedChannelCount;
                        if (displaySetting.ShowRangeIndicator) {
                            showRangeIndicatorReferenceChannel = c;
                            break;
                        }
                    }
                }

                var allocatedChannelPixelsSize = 0;
                var first = true;

                int[] bitmapVal = null;
                // For lambda-coded display this array stores, per pixel, the component sum of the
                // channel currently shown there, so that a later channel wins only with a larger
                // sum.
                if (displaySetting.ShowLambdaCoded) {
                    bitmapVal = new int[bitmapRect.Height * bitmapRect.Width];
                }

                // With a range indicator reference channel, the drawing loop is narrowed to that
                // one channel.
                if (displaySetting.ShowRangeIndicator && showRangeIndicatorReferenceChannel != -1)
                {
                    startC = showRangeIndicatorReferenceChannel;
                    endC = showRangeIndicatorReferenceChannel + 1;
                }

                // SizeZ is raised to at least 1 so that the per-channel copies read at least one Z
                // plane.
                if (channelBounds.SizeZ < 1)
                {
                    channelBounds.SizeZ = 1;
                }

                // The scratch buffers are tightly packed from the origin, so copies into them use
                // a rectangle at (0,0) of the same size.
                var bitmapRect3 = new Int32Rect(0, 0, bitmapRect.Width, bitmapRect.Height);
                var highLowThresholdPixels = IntPtr.Zero;

                // Threshold display is limited to Gray8 and Gray16 data, because CopyRow reads the
                // raw values only as those two pixel types.
                var canShowHighLowThreshold = displaySetting.ShowHighLowThreshold && (imageAccessor.PixelType == PixelType.Gray8 || imageAccessor.PixelType == PixelType.Gray16);

                // The raw values of the threshold source channel are copied, in the accessor's own
                // pixel type, into a separate buffer. CopyRow compares them against the high and
                // low thresholds.
                if (canShowHighLowThreshold)
                {
                    var newAccessorBounds = imageAccessor.Bounds.Clone();
                    newAccessorBounds.StartC = displaySetting.HighLowThresholdSourceChannelIndex;
                    newAccessorBounds.SizeC = 1;

                    var bitmapPixelsHighLowThresholdSize = bitmapRect.Width * bitmapRect.Height * PixelHelper.GetBytesPerPixel(imageAccessor.PixelType);
                    bitmapPixelsHighLowThreshold = new GlobalUnmanagedMemory(bitmapPixelsHighLowThresholdSize);

                    locker.Add(bitmapPixelsHighLowThreshold);

                    bitmapPixelsHighLowThreshold.Fill(backgroundPixelValue);

                    highLowThresholdPixels = bitmapPixelsHighLowThreshold.GetPtr();

                    var pixelType = imageAccessor.PixelType;

                    var bitmapPixelsHighLowThresholdStride = PixelHelper.GetBytesPerPixel(imageAccessor.PixelType) * bitmapRect.Width;

                    imageAccessor.InternalCopyValidPixelsToBuffer(
                        newAccessorBounds, Int32Rect.Empty, highLowThresholdPixels,
                        (int)bitmapPixelsHighLowThresholdSize, bitmapPixelsHighLowThresholdStride, pixelType,
                        bitmapRect3, bitmapRect3, (DataMapping)(displaySetting.Channels[displaySetting.HighLowThresholdSourceChannelIndex]), BoundsOrigin.Absolute, true, cancellationToken);
                }

                // The second pass draws each selected channel: copy into Bgr24 scratch, build the
                // lookup tables, then write or blend each row.
                for (var c = startC; c < endC; c++)
                {

                    if (cancellationToken.IsCancellationRequested) {
                        return false;
                    }

                    ChannelSetting channelSetting;
                    if (c < displaySetting.Channels.Count)
                    {
                        channelSetting = displaySetting.Channels[c];
                    }
                    else
                    {
                        if (c - startC >= displaySetting.Channels.Count) {
                            continue;
                        }
                        channelSetting = displaySetting.Channels[c - startC];
                    }

                    if (channelSetting.IsSelected)
                    {
                        // The scratch buffer is Bgr24 at 3 bytes per pixel. Example: a 100×50
                        // rectangle gives a stride of 300 and 15000 bytes.
                        var channelStride = bitmapRect.Width * 3;
                        var strideBufferSize = channelStride * bitmapRect.Height;

                        // A zero-area rectangle leaves nothing to copy, so the channel counts as
                        // not found.
                        if (strideBufferSize == 0)
                        {
                            selectedChannelFound = false;
                            continue;
                        }

                        BitonalMask bitmapCompositionMask = null;

                        // A bitonal mask is built only when filtered-out pixels must be shown or
                        // made transparent. The mask-aware copy then fills it.
                        if (showMask || transparentBackground)
                        {
                            bitmapCompositionMask = BitonalMaskFactory.CreateInBitmapRepresentation(bitmapRect.Width, bitmapRect.Height);
                        }

                        // The scratch buffer is reallocated only when its size changes. Because
                        // the rectangle is fixed for the whole loop, one allocation serves every
                        // channel.
                        if (strideBufferSize != allocatedChannelPixelsSize)
                        {
                            channelPixelsMemory = new GlobalUnmanagedMemory(strideBufferSize, false);
                            locker.Add(channelPixelsMemory);
                            allocatedChannelPixelsSize = strideBufferSize;
                        }

                        if (channelPixelsMemory == null)
                        {
                            selectedChannelFound = false;
                            continue;
                        }

                        // The buffer is refilled for every channel, so pixels that the copy does
                        // not write show the background and not the previous channel.
                        channelPixelsMemory.Fill(backgroundPixelValue);

                        var channelPixels = (byte*) channelPixelsMemory.GetPtr();

                        var weightValue = channelSetting.Weight;

                        // A lone selected channel is drawn at full intensity regardless of its
                        // configured weight.
                        if ( selectedChannelCount == 1)
                        {
                            weightValue = 1;
                        }

                        var dataMapping = channelSetting ;

                        // The range indicator works on a clone so that the shared channel setting
                        // is not changed. An 8-bit range on deeper data is widened to the real bit
                        // count before the indicator table is built.
                        if (displaySetting.ShowRangeIndicator)
                        {
                            var bitCount = imageAccessor.ComponentBitCount;

                            dataMapping = dataMapping.Clone();

                            if (dataMapping.BitCountRange == 8 && bitCount > 8)
                            {
                                dataMapping.InitializeRange(bitCount, imageAccessor.PixelType);
                            }
                            dataMapping.CreateRangeIndicatorTable();
                        }

                        // The bounds are narrowed to this single channel for the copy.
                        channelBounds.StartC = c;
                        channelBounds.SizeC = 1;

                        // Another clone is made here so that attaching the multi-scene
                        // transparency never touches the channel setting itself.
                        if (multiSceneTransparencyInfo != null)
                        {
                            dataMapping = dataMapping.Clone();
                            dataMapping.TransparencyInfo = multiSceneTransparencyInfo;
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }

                        bool valid = true;

                        // Without a mask, UseMask selects the valid-pixels copy and otherwise the
                        // extended copy is used. With a mask, the copy also fills the mask's
                        // bitmap representation.
                        if (bitmapCompositionMask == null)
                        {
                            if (useAsMask)
                            {
                                valid = imageAccessor.InternalCopyValidPixelsToBuffer(channelBounds, Int32Rect.Empty, (IntPtr)channelPixels, (int)channelPixelsMemory.Size, channelStride, PixelType.Bgr24, bitmapRect3, bitmapRect3, (DataMapping)dataMapping, BoundsOrigin.Absolute, true, cancellationToken);
                            }
                            else
                            {
                                valid = imageAccessor.ExtendedCopyPixelsToBuffer(channelBounds, Int32Rect.Empty, (IntPtr)channelPixels, (int)channelPixelsMemory.Size, channelStride, PixelType.Bgr24, bitmapRect3, bitmapRect3, (DataMapping)dataMapping, BoundsOrigin.Absolute, true, cancellationToken);
                            }
                        } else {
                            // The callback receives the mask bytes and their stride. The bytes
                            // stay pinned for the duration of the copy, and the copy receives
                            // CancellationToken.None.
                            bitmapCompositionMask.ModifyAsBitmapRepresentation((maskData, strideMask) => {
                                fixed (byte* maskDataBuffer = &maskData[0]) {
                                    valid = imageAccessor.CopyPixelsAndMaskToBuffer(channelBounds, Int32Rect.Empty, (IntPtr)channelPixels,
                                        (int)channelPixelsMemory.Size, channelStride, PixelType.Bgr24,
                                        bitmapRect, bitmapRect,
                                        dataMapping, BoundsOrigin.Absolute, true,
                                        new IntPtr(maskDataBuffer), maskData.Length, strideMask, System.Threading.CancellationToken.None);
                                }
                            });
                        }

                        if (cancellationToken.IsCancellationRequested) {
                            return false;
                        }

                        // When the range holds only this channel and its copy is invalid, it is
                        // marked not found. With the empty-channel check enabled, rendering stops
                        // with false.
                        if (!valid && endC - startC == 1)
                        {
                            selectedChannelFound = false;
                            if (checkChannelsAreEmpty) {
                                return false;
                            }
                        }

                        // An invalid channel that is not the last in the range is skipped without
                        // drawing. An invalid last channel still goes on to be drawn from its
                        // pre-filled scratch buffer.
                        if (!valid && c < endC - 1)
                        {
                            selectedChannelFound = false;
                            continue;
                        }

                        // highPrecisionPixels becomes true once any channel copies validly.
                        // selectedChannelFound stays true only while every channel does.
                        highPrecisionPixels |= valid;
                        selectedChannelFound &= valid;

                        var colorMode = channelSetting.ColorMode;
                        var paletteName = channelSetting.PaletteName;

                        // Range indicator and threshold display always draw through the palette
                        // named "RangeIndicator", whatever colour mode the channel has.
                        if (displaySetting.ShowRangeIndicator | canShowHighLowThreshold)
                        {
                            colorMode = ChannelColorModes.Palette;
                            paletteName = "RangeIndicator";
                        }

                        // Original colours apply only to channels with colour mode None. The
                        // forced palette above sets the mode to Palette, so those modes never use
                        // this path.
                        var originalColors = (!(displaySetting.ShowRangeIndicator && canShowHighLowThreshold)) && colorMode == ChannelColorModes.None;

                        // This table scales by the channel weight and saturates at 255. Example:
                        // weight 0.5 maps 200 to 100, and weight 2 maps 200 to 255.
                        for (var i = 0; i < 256; i++)
                        {
                            hueGrayLookup[i] = ((byte)Math.Min((int)(i * weightValue), 0xff));
                        }

                        // In grey mode each component goes through the same weight table.
                        if (originalColors)
                        {
                            for (var i = 0; i < 256; i++)
                            {
                                pixelLookup[i].Red = pixelLookup[i].Green = pixelLookup[i].Blue = hueGrayLookup[i];
                            }
                        }
                        else
                        {

                            // Palette choice order: the RangeIndicator palette, then the channel's
                            // own palette for lambda coding, then one from the display's lookup
                            // tables. The channel palette is the fallback whenever a lookup yields
                            // null.
                            var itemLut = channelSetting.ActualPalette;

                            if (displaySetting.ShowRangeIndicator | canShowHighLowThreshold)
                            {
                                itemLut = ImagePaletteManager.Instance.TryOpen(paletteName);
                            } else if (displaySetting.ShowLambdaCoded)
                            {
                                itemLut = channelSetting.ActualPalette;
                            } else if (displaySetting.LookupTables != null)
                            {
                                itemLut = ImagePaletteManager.Instance.FromLookupTable(displaySetting.LookupTables, paletteName);
                            }

                            if (itemLut == null)
                            {
                                itemLut = channelSetting.ActualPalette;
                            }

                            var paletteEntries = itemLut.Items;

                            // Each palette entry's components go through the weight table.
                            // Example: entry (R 255, G 128, B 0) at weight 0.5 becomes (127, 64,
                            // 0).
                            for (var i = 0; i < 256; i++)
                            {
                                var colorIndex = paletteEntries[i];
                                pixelLookup[i].Blue = hueGrayLookup[colorIndex.Blue];
                                pixelLookup[i].Green = hueGrayLookup[colorIndex.Green];
                                pixelLookup[i].Red = hueGrayLookup[colorIndex.Red];
                            }
                        }

                        // Only the first drawn channel overwrites the destination. Later channels
                        // blend into it, or in lambda-coded mode replace it where their sum is
                        // larger.
                        var firstLocal = first;

                        // CopyRow returns early on cancellation, and the check after the loop
                        // surfaces cancellation only on the next channel.
                        for (var y = 0; y < bitmapRect.Height; y++)
                        {
                            CopyRow(y, imageAccessor, bitmapPixelsBuffer, bitmapPixelsStride, bitmapRect, displaySetting, bitmapCompositionMask, channelPixels, bitmapRect3, originalColors, pixelLookup, canShowHighLowThreshold, highLowThresholdPixels, firstLocal, bitmapVal, cancellationToken);
                        }

                        first = false;
                    }
                }
            } finally {
                // The locker and the last references release the unmanaged scratch buffers on
                // every exit path, including early false returns.
                locker.Dispose();
                if (channelPixelsMemory != null) {
                    channelPixelsMemory.Dispose();
                }
                if (bitmapPixelsHighLowThreshold != null) {
                    bitmapPixelsHighLowThreshold.Dispose();
                }
            }

            // The missing-channel check takes precedence over the empty-channel check when both
            // are set.
            if (checkChannelsMissing)
            {
                return selectedChannelFound;
            }

            if (checkChannelsAreEmpty)
            {
                return highPrecisionPixels;
            }

            return true;
        }

        /// <summary>
        /// Converts one row of the Bgr24 scratch buffer into Bgra32 destination pixels. It applies
        /// the lookup table, the range or threshold indicator, and the mask, then either writes the
        /// pixel (first channel) or blends it into the existing one.
        /// </summary>
        protected static unsafe void CopyRow(int y, ImageAccessor imageAccessor, IntPtr bitmapPixelsBuffer, int bitmapPixelsStride, Int32Rect bitmapRect, DisplaySetting displaySetting, BitonalMask mask, byte* channelPixels, Int32Rect copyRect, bool originalColors, Bgr24Pixel* lut, bool canShowHighLowThreshold, IntPtr highLowThresholdSourcePixels, bool firstChannel, int[] bitmapVal, System.Threading.CancellationToken cancellationToken)
        {

            // The destination row includes the rectangle's Y offset. The scratch and mask buffers
            // are indexed from row 0.
            var bitmapRow = ((byte*)bitmapPixelsBuffer) + (y + bitmapRect.Y) * bitmapPixelsStride;

            // Cancellation is checked every 16 rows and every 256 pixels to keep the check cheap
            // inside the hot loop.
            if ((y & 15) == 0 && cancellationToken.IsCancellationRequested) {
                return;
            }

            var transparentBackground = displaySetting.TransparentBackground;

            int maskStride;
            byte[] maskData;
            bool applyMask;

            if (mask == null) {
                applyMask = false;
                maskStride = 0;
                maskData = EmptyBytes;
            } else
            {
                // The mask's bitmap representation provides one bit per pixel, packed into rows of
                // maskStride bytes.
                mask.GetAsBitmapRepresentation(out maskData, out maskStride);
                applyMask = true;
            }

            fixed (byte* maskBuffer = maskData)
            {
                var maskBufferOffset = maskBuffer;

                if (applyMask)
                {
                    // The mask pointer is moved to the start of row y.
                    maskBufferOffset += y * maskStride;
                }

                for (var x = 0; x < bitmapRect.Width; x++)
                {

                    if ((x & 255) == 0 && cancellationToken.IsCancellationRequested) {
                        return;
                    }

                    var imagesArrayIndex = y * bitmapRect.Width + x;

                    var value = 0;
                    Bgr24Pixel* srcPixelGrayValueBgr24;

                    // The scratch buffer is packed at copyRect.Width pixels per row.
                    srcPixelGrayValueBgr24 = ((Bgr24Pixel*)channelPixels) + (y * copyRect.Width + x);

                    int red, green, blue;

                    // The destination pixel is offset by the rectangle's X within the row.
                    Bgra32Pixel* dstPixelBgra32 = ((Bgra32Pixel*)bitmapRow) + (bitmapRect.X + x);

                    // In original-colour mode each component is weighted separately through its
                    // own lookup component.
                    if (originalColors)
                    {
                        blue = lut[srcPixelGrayValueBgr24->Blue].Blue;
                        green = lut[srcPixelGrayValueBgr24->Green].Green;
                        red = lut[srcPixelGrayValueBgr24->Red].Red;
                    } else {
                        // In palette mode the scratch already holds mapped colours. Some branches
                        // below replace them with lookup entries.
                        blue = srcPixelGrayValueBgr24->Blue;
                        green = srcPixelGrayValueBgr24->Green;
                        red = srcPixelGrayValueBgr24->Red;

                        if (displaySetting.ShowRangeIndicator) {
                            byte indicatorValue;

                            // The indicator is 255 if any component reaches 255, and otherwise the
                            // rounded mean. Only 0 and 255 are recoloured from the lookup.
                            // Example: (255,10,10) gives 255, and (1,0,0) gives 0.
                            if (blue > 254 || green > 254 || red > 254) {
                                indicatorValue = 255;
                            } else {
                                indicatorValue = (byte)((blue + green + red) / 3d + 0.5);
                            }

                            if (indicatorValue == 0 || indicatorValue == 255) {
                                var lutp = lut + indicatorValue;
                                blue = lutp->Blue;
                                green = lutp->Green;
                                red = lutp->Red;
                            }
                        } else if (canShowHighLowThreshold) {

                            // The raw threshold-source value picks lookup entry 255 above the high
                            // threshold and entry 0 below the low threshold. Values in between
                            // keep the scratch colour.
                            int value2 = 0;
                            if (imageAccessor.PixelType == PixelType.Gray8) {
                                var sp = ((Gray8Pixel*)highLowThresholdSourcePixels)+(y * copyRect.Width + x);
                                value2 = sp->Value;
                            } else if (imageAccessor.PixelType == PixelType.Gray16) {
                                var sp = ((Gray16Pixel*)highLowThresholdSourcePixels) + (y * copyRect.Width + x);
                                value2 = sp->Value;

                            }

                            if (value2 > displaySetting.ThresholdIndicatorHigherThreshold) {
                                var lutp = lut + 0xff;
                                blue = lutp->Blue;
                                green = lutp->Green;
                                red = lutp->Red;
                            } else if(value2 < displaySetting.ThresholdIndicatorLowerThreshold) {
                                var lutp = lut + (int)0x00;
                                blue = lutp->Blue;
                                green = lutp->Green;
                                red = lutp->Red;
                            }
                            
                        } else {
                            // The mean of the components indexes the palette, and their sum is
                            // kept for lambda-coded comparison. Example: (30,60,90) gives lookup
                            // index 60 and value 180. In every other branch value stays 0.
                            var v2 = (blue + green + red) / 3;
                            value = blue + green + red;
                            var lutp = lut + v2;
                            blue = lutp->Blue;
                            green = lutp->Green;
                            red = lutp->Red;
                        }
                    }

                    var isMasked = false;
                    if (applyMask)
                    {
                        // Mask bits are read most significant bit first, and a 0 bit marks a
                        // filtered-out pixel. Example: x=10 tests bit mask 0x20. The pointer
                        // advances after the eighth pixel of each byte.
                        var bitInByte = x % 8;
                        var mask2 = (byte)((1) << (7 - bitInByte));

                        isMasked = ((*maskBufferOffset) & mask2) == 0;
                        if (bitInByte == 7) {
                            maskBufferOffset += 1;
                        }
                    }

                    // A masked pixel is skipped on a transparent background, so the destination
                    // keeps its current content. Otherwise it is painted red.
                    if (isMasked)
                    {
                        if (transparentBackground)
                        {
                            continue;
                        }

                        //show filtered-out pixels in red
                        red = 255;
                        green = blue = 0;
                    }

                    // The first channel overwrites the pixel with full alpha and records its value
                    // for lambda coding.
                    if (firstChannel) {
                        dstPixelBgra32->Blue = (byte)blue;
                        dstPixelBgra32->Red = (byte)red;
                        dstPixelBgra32->Green = (byte)green;
                        dstPixelBgra32->Alpha = 255;

                        if (bitmapVal != null) {
                            bitmapVal[imagesArrayIndex] = value;
                        }
                    } else {

                        // Later channels add their values to the destination per component and
                        // saturate. Example: 200 + 100 gives 255.
                        if (!displaySetting.ShowLambdaCoded) {
                            blue += dstPixelBgra32->Blue;
                            green += dstPixelBgra32->Green;
                            red += dstPixelBgra32->Red;

                            if (blue > 255) {
                                blue = 255;
                            }
                            if (green > 255) {
                                green = 255;
                            }
                            if (red > 255) {
                                red = 255;
                            }

                            dstPixelBgra32->Blue = (byte)blue;
                            dstPixelBgra32->Green = (byte)green;
                            dstPixelBgra32->Red = (byte)red;
                            dstPixelBgra32->Alpha = 255;
                        } else {

                            // In lambda-coded mode the channel with the largest component sum wins
                            // the pixel. Equal sums keep the earlier channel.
                            if (bitmapVal != null) {
                                if (value > bitmapVal[imagesArrayIndex]) {
                                    dstPixelBgra32->Blue = (byte)blue;
                                    dstPixelBgra32->Green = (byte)green;
                                    dstPixelBgra32->Red = (byte)red;
                                    dstPixelBgra32->Alpha = 255;
                                    bitmapVal[imagesArrayIndex] = value;
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the given array when it holds at least width×height×4 bytes, and otherwise a new
        /// one. The size is checked in long and throws above int.MaxValue.
        /// </summary>
        private static byte[] EnsureBuffer(Int32Rect bitmapRect, byte[] existingBitmapPixels)
        {
            var bitmapSize = ((long)bitmapRect.Width) * bitmapRect.Height * 4;
            if (bitmapSize > int.MaxValue)
            {
                throw new ArgumentException(SizeIsLimitedTo32BitRange);
            }
            if (existingBitmapPixels == null || existingBitmapPixels.Length < bitmapSize)
            {
                return new byte[bitmapSize];
            }
            return existingBitmapPixels;
        }
        #endregion // DisplayPixelCreator Members

        /// <summary>
        /// Returns false without drawing when the bitmap or image is missing, when nothing visible
        /// changed, or when rendering fails. Exceptions during rendering or the dispatched write
        /// are logged, and true is still returned. The passed activeBounds is narrowed to the
        /// changed and visible area.
        /// </summary>
        private bool UpdateBitmapPixelsInternal(IImage imageDocument, SubsetBounds activeBounds,
            Rect viewport, double preScale, WriteableBitmap bitmap, Int32Rect bitmapRect, SubsetBounds updateBounds, DisplaySetting displaySetting, System.Diagnostics.Stopwatch updateTimer,
            System.Threading.Tasks.Task taskToWaitFor,
            System.Threading.CancellationToken cancellationToken)
        {

            if (bitmap == null || imageDocument == null)
            {
                return false;
            }

            // only consider possibly changed pixels:
            activeBounds.Intersect(updateBounds);

            // only visible pixels:

            var left = (int)Math.Floor(viewport.Left);
            // The viewport is widened outward to whole image pixels. Example: Left 10.4 with width
            // 5.2 gives left 10 and right ceil(15.6)=16, a width of 6.
            var top = (int)Math.Floor(viewport.Top);
            var right = (int)Math.Ceiling(viewport.Left + viewport.Width);
            var bottom = (int)Math.Ceiling(viewport.Top + viewport.Height);

            var viewportRect = new SubsetBounds(left, top, right - left, bottom - top);
            activeBounds.Intersect(viewportRect);

            var bitmapRectNew = bitmapRect;

            if (activeBounds.GetTotalSize() == 0)
            {
                return false; //no work to do.
            }

            // The region is converted into bitmap coordinates by preScale, truncating the start
            // and rounding the size.
            var startX = (int)(activeBounds.StartX * preScale);
            var startY = (int)(activeBounds.StartY * preScale);
            var x1 = (int)(activeBounds.SizeX * preScale + .5);
            var y1 = (int)(activeBounds.SizeY * preScale + .5);
            bitmapRect = new Int32Rect(startX, startY, x1, y1);

            // The flag is true when the scaled region equals the passed bitmap rectangle. Only a
            // differing region gets the margin and round-trip below.
            var bitmapSizeHasChanged = bitmapRect.Equals(bitmapRectNew);
            if (!bitmapSizeHasChanged)
            {
                // leave an additional pixel at every side to preserve interpolation;
                startX = (int)(activeBounds.StartX * preScale);
                // The margin is one row above, one column to the right and one row below. Example:
                // preScale 0.5, StartY 10 and SizeY 1 give Y 4 and height 3.
                startY = (int)(activeBounds.StartY * preScale) - 1;
                x1 = (int)(activeBounds.SizeX * preScale + .5) + 1;
                y1 = (int)(activeBounds.SizeY * preScale + .5) + 2;

                x1 = Math.Max(x1, 1);
                // Height is kept at least 3 so that a one-row image still gets rows on both sides.
                y1 = Math.Max(y1, 3); //y1 is very low, if SizeY of the image is at 1.

                bitmapRect = new Int32Rect(startX, startY, x1, y1);

                // Clipping to the passed rectangle keeps the margin inside the bitmap's area. A
                // rectangle with no area means nothing to draw.
                bitmapRect = bitmapRect.Intersect(bitmapRectNew);

                if (!bitmapRect.HasArea) {
                    return false;
                }

                // go through preScale to adapt for rounding error
                activeBounds.StartX = (int)(bitmapRect.X / preScale);
                // The image bounds are recomputed from the clipped rectangle. Continuing the
                // example, Y 4 and height 3 at scale 0.5 give StartY 8 and SizeY 6.
                activeBounds.StartY = (int)(bitmapRect.Y / preScale);
                activeBounds.SizeX = (int)(bitmapRect.Width / preScale + .5);
                activeBounds.SizeY = (int)(bitmapRect.Height / preScale + .5);

                if (activeBounds.SizeY == 0) {
                    activeBounds.SizeY = 1;
                }
            }

            // The offset of the redrawn part within the passed rectangle becomes the destination
            // position for WritePixels.
            var deltaX = bitmapRect.X - bitmapRectNew.X;
            var deltaY = bitmapRect.Y - bitmapRectNew.Y;

            var bitmapRectToUse = new Int32Rect(0, 0, bitmapRect.Width, bitmapRect.Height);
            var outRect = new Int32Rect(deltaX, deltaY, bitmapRect.Width, bitmapRect.Height);

            var bitmapPixelsStride = bitmapRect.Width * 4;
            var requiredBufferSize = ((long)bitmapRect.Height) * bitmapPixelsStride;

            if (requiredBufferSize > int.MaxValue)
            {
                throw new ArgumentException(SizeIsLimitedTo32BitRange);
            }

            var totalMillisecondsSinceOldCall = 0d;

            // The update timer measures the interval between successive calls. The first call only
            // starts it, so no rate is known yet.
            if (updateTimer != null) {
                if (!updateTimer.IsRunning) {
                    updateTimer.Start();
                } else {
                    totalMillisecondsSinceOldCall = updateTimer.Elapsed.TotalMilliseconds;
                    updateTimer.Restart();
                }
            }

            var sw = System.Diagnostics.Stopwatch.StartNew();

            using (var bitmapPixels = new GlobalUnmanagedMemory((int)requiredBufferSize)) {
                try {

                    var bitmapPixelsBuffer = bitmapPixels.GetPtr();
                    // The buffer is zeroed so that unwritten pixels stay transparent black.
                    NativeMethods.memset(bitmapPixelsBuffer, 0, unchecked((int)requiredBufferSize));

                    var imageaccessor = imageDocument.CreateAccessor(activeBounds);

                    if (!UnsafeUpdatePixels(imageaccessor, bitmapPixelsBuffer, bitmapPixelsStride,
                        bitmapRectToUse,
                        displaySetting,
                        DisplayPixelCreatorSettings.Instance,
                        cancellationToken))
                    {
                        return false;
                    }

                    // Waiting on another task happens before the write. Cancellation during the
                    // wait throws OperationCanceledException, which is swallowed below.
                    taskToWaitFor?.Wait(cancellationToken);

                    if (!cancellationToken.IsCancellationRequested) {

                        // WritePixels needs access to the bitmap, so a bitmap bound to some other
                        // thread is rejected unless CheckAccess allows it.
                        if (bitmap.Dispatcher != DispatchedAction.Dispatcher && !bitmap.CheckAccess()) {
                            throw new InvalidOperationException("Bitmap must be created in the current thread or in GUI Thread or it must be frozen.");
                        }

                        // The write runs through DispatchedAction for the bitmap, with one second
                        // passed as the time span. The delegate checks the frozen state and
                        // cancellation again at the moment it runs.
                        DispatchedAction.Invoke(bitmap, () => {
                            if (bitmap.IsFrozen)
                            {
                                // ignore the situation when the bitmap is frozen - it doesn't change anymore.
                                return;
                            }

                            if (cancellationToken.IsCancellationRequested) {
                                return;
                            }

                            var fromRect = new Int32Rect(0, 0, outRect.Width, outRect.Height);

                            try {
                                
                                // The whole composed buffer is copied into the bitmap at the
                                // computed offset.
                                bitmap.WritePixels(fromRect, bitmapPixelsBuffer, unchecked((int)requiredBufferSize), (int)bitmapPixelsStride, outRect.X, outRect.Y);
                                
                            } catch (Exception ex) {
                                Log.Warn($"UpdateBitmapPixels(): Unexpected exception in WritePixels {fromRect} => {outRect}: {ex}");
                            }
                            
                        }, TimeSpan.FromMilliseconds(1000));

                    }

                } catch (OperationCanceledException) {
                    //do nothing.
                } catch (Exception ex) {
                    Log.Error($"UpdateBitmapPixels(): Exception: {ex}");
                }

            }

            var fps = double.NaN;

            if (totalMillisecondsSinceOldCall > 0) {
                // Example: a 40 ms interval between calls gives 25 fps.
                fps = 1000 / totalMillisecondsSinceOldCall;
            }

            sw.Stop();

            // The update size, the frame rate and the elapsed milliseconds are recorded under a
            // fixed timing-log key.
            Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt($"DisplayPixelCreator.1", $"UpdateBitmap {bitmapRect.Width}*{bitmapRect.Height} {fps:N1} fps", sw.Elapsed.TotalMilliseconds);

            return true;
        }

    }

    /// <summary> Performance counter for the share of time the display pixel creator is active </summary>
    [PerformanceCounter("DisplayPixelCreator ActiveTime (CPU-based composition)", "ratio of processing-time for CPU-based display-pixel-composition and wall-clock time", System.Diagnostics.PerformanceCounterType.CounterTimer, PerformanceCounterCategories.CPUImageComputation)]
    public sealed class DisplayPixelCreatorActiveTimePerformanceCounter : PerformanceCounterBase 
    {
        /// <summary>
        /// The wrapped counter is passed unchanged to the base class.
        /// </summary>
        public DisplayPixelCreatorActiveTimePerformanceCounter(IPerformanceCounterNet performanceCounter)
            : base(performanceCounter)
        {
        }
    }
}
