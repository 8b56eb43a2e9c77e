/*
 * Wraps the default display pixel creator to measure how long image lines take to reach the
 * display. After the base class renders, the leftmost 16 bytes of each image line are read back as
 * an 8-byte tick timestamp followed by an 8-byte line identifier. Each identifier seen for the
 * first time gets its latency stored in a static dictionary and fed into a moving average and a
 * rolling statistic that report to performance counters. Optionally each bitmap row is overdrawn
 * with a red bar showing that row's latency, and bitmap update time is added to an active-time
 * counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using global::Zenlelio.Micro.Diagnostics;
using global::Zenlelio.Micro.Imaging.Diagnostics;
using global::Zenlelio.Micro.Instrumentation.PerformanceCounters;
using global::Zenlelio.Micro.SharedPatterns.Collections;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Extends <see cref="DefaultDisplayPixelCreator"/> with the ability to monitor latency.
    /// </summary>
    public class DisplayPixelCreatorWithLatencyMonitoring : DefaultDisplayPixelCreator
    {
        internal DisplayPixelCreatorWithLatencyMonitoring(bool enabledLatencyVisualization, IPerformanceCounter displayPixelCreatorActiveTimePerformanceCounter, IPerformanceCounter displayPixelCreatorLatencyPerformanceCounter, IPerformanceCounter displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter)
        {
            // When true, CalculateRollingStatistics overdraws the rendered rows with latency bars;
            // when false, only statistics are gathered.
            this.latencyVisualizationEnabled = enabledLatencyVisualization;
            this.latencyPerformanceCounter = displayPixelCreatorLatencyPerformanceCounter;
            this.latencyMovingStandardDevitionPerformanceCounter = displayPixelCreatorLatencyMovingStandardDevitionPerformanceCounter;
            this.activeTimePerfomanceCounter = displayPixelCreatorActiveTimePerformanceCounter;   
        }

        #region Default DisplayPixelCreator

        /// <inheritdoc />
        public override bool  UnsafeUpdatePixels(ImageAccessor imageAccessor, IntPtr bitmapPixelsBuffer, int bitmapPixelsStride, Int32Rect bitmapRect, DisplaySetting displaySetting, DisplayPixelCreatorSettings settings, CancellationToken cancellationToken)
        {
            bool result = false;
            // Taken before the base render, so the measured latency also includes the time spent
            // rendering this bitmap.
            long startTimestamp = Stopwatch.GetTimestamp();
            
            const int c_BytesPerRow = 16;
            
            // Holds 16 bytes per bitmap row, copied with a 16-byte stride, so row y sits at
            // offsets y*16 to y*16+15.
            byte[] first16BytesOfAllLines = new byte[bitmapRect.Height * c_BytesPerRow];
            // The base render runs first so that any latency bars drawn later overwrite the
            // rendered pixels rather than being overwritten by them.
            result = base.UnsafeUpdatePixels(imageAccessor, bitmapPixelsBuffer, bitmapPixelsStride, bitmapRect, displaySetting, settings, cancellationToken);
            PixelType pixelType = imageAccessor.PixelType; // HINT: Pixel Type needed for calculation
            int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

            SubsetBounds visibleSubset = imageAccessor.Bounds.CreateTypicalCenter();
            SubsetBounds scanfieldSubset = imageAccessor.Bounds.Clone();

            scanfieldSubset.Intersect(visibleSubset);
            
            // The clone's position and size are then reset to the leftmost columns over the full
            // image height.
            SubsetBounds first16Bytes = scanfieldSubset.Clone();

            first16Bytes.StartX = 0;
            first16Bytes.StartY = imageAccessor.Bounds.StartY;
            // Width in pixels that covers 16 bytes, e.g. 2 bytes per pixel gives 8 pixels per row.
            first16Bytes.SizeX = c_BytesPerRow / bytesPerPixel;
            first16Bytes.SizeY = imageAccessor.Bounds.SizeY;

            imageAccessor.CopyPixelsToArray(first16Bytes,
                                            new Int32Rect(0, imageAccessor.Bounds.StartY, c_BytesPerRow / bytesPerPixel, imageAccessor.Bounds.SizeY),
                                            first16BytesOfAllLines,
                                            c_BytesPerRow,
                                            0,
                                            imageAccessor.PixelType,
                                            new Int32Rect(0, 0, c_BytesPerRow / bytesPerPixel, bitmapRect.Height),
                                            new Int32Rect(0, 0, c_BytesPerRow / bytesPerPixel, bitmapRect.Height),
                                            null,
                                            BoundsOrigin.Absolute,
                                            cancellationToken
                                        );
            // The lock is static, like the dictionary and statistics, so instances on different
            // threads access the shared state one at a time.
            lock (lockObj)
            {
                CalculateRollingStatistics(bitmapPixelsBuffer, bitmapPixelsStride, first16BytesOfAllLines, bitmapRect.Width, bitmapRect.Height, startTimestamp);
                
                if (!activeIds.IsNullOrEmpty())
                {
                    // Trims the id queue to the image height, so at most one image's worth of line
                    // ids stays tracked.
                    CleanUpLatencyBufferFromDeprecatedEntries(imageAccessor.Bounds.SizeY);
                }
            }

            return result;
        }
        public override bool UpdateBitmapPixels(IImage imageDocument,
                                         SubsetBounds activeBounds, Rect viewport, double preScale,
                                         WriteableBitmap bitmap, Int32Rect bitmapRect, SubsetBounds updateBounds,
                                         DisplaySetting displaySetting, Stopwatch updateTimer, Task taskToWaitFor, CancellationToken cancellationToken)
        {
            // Times only the base update, so the counter reflects pixel work done by this creator.
            Stopwatch stopWatch = Stopwatch.StartNew();
            bool result = base.UpdateBitmapPixels(imageDocument, activeBounds, viewport, preScale,
                                         bitmap, bitmapRect, updateBounds, displaySetting, updateTimer, taskToWaitFor, cancellationToken);
            stopWatch.Stop();

            // Converts to microseconds, e.g. 2.5 ms elapsed adds 2500 to the counter.
            long activeTimeMicorseconds = (long)(stopWatch.Elapsed.TotalMilliseconds * 1000);
            // The counter may be null, in which case no active time is recorded.
            activeTimePerfomanceCounter?.IncrementBy(activeTimeMicorseconds);
            
            return result;
        }
        #endregion
        #region DisplayPixelCreatorWithLatencyMonitoring

        private void CleanUpLatencyBufferFromDeprecatedEntries(int buffersize)
        {
            // Dequeues the oldest ids first, e.g. with 520 queued and a height of 512, the 8
            // earliest ids are removed from both queue and dictionary.
            while (activeIds.Count > buffersize)
            {
                long id = activeIds.Dequeue();
                idTimeLatencyDic.Remove(id);
            }
        }

        private unsafe void CalculateRollingStatistics(IntPtr rgbaBitmap, int bitmapStride, byte[] first16BytesOfAllLines, int width, int height, long currentticks)
        {
            byte* ptr = (byte*)rgbaBitmap.ToPointer();

            for (int y = 0; y < height; y++)
            {
                
                const int c_BytesPerRow = 16;
                // The identifier sits in the second 8 bytes of each row; the first 8 bytes hold
                // the start timestamp read below.
                long backendIdentifier = BitConverter.ToInt64(first16BytesOfAllLines, y * c_BytesPerRow + sizeof(Int64));
                // Error ID;
                if(backendIdentifier < 0)
                {
                    // A negative identifier resets all tracked ids and drops the statistics, which
                    // are rebuilt on a later call; remaining rows are neither measured nor drawn.
                    idTimeLatencyDic.Clear();
                    activeIds.Clear();
                    currentEMA = null;
                    return;               
                }
                // Only the first sighting of an id is measured, so a line rendered again keeps its
                // original latency instead of growing with each redraw.
                if (!idTimeLatencyDic.TryGetValue(backendIdentifier, out var data))
                {
                    long time = BitConverter.ToInt64(first16BytesOfAllLines, y * c_BytesPerRow);
                    TimeSpan start = TimeSpan.FromTicks(time);
                    TimeSpan dif = TimeSpan.FromTicks(currentticks) - start;
                    data = new Tuple<TimeSpan, TimeSpan>(start, dif);
                    
                    idTimeLatencyDic.Add(backendIdentifier, data);
                    // Statistics only receive incremental samples once they exist; before that,
                    // entries are collected and used to initialize them below.
                    if (currentEMA != null)
                    {
                        currentEMA.Calculate(start, dif.TotalMilliseconds);
                        currentRollingStatistic.Update(start, dif.TotalMilliseconds);
                    }
                    activeIds.Enqueue(backendIdentifier);
                }
                // Display latency information only if param is enabled
                if (latencyVisualizationEnabled)
                {
                    float value = LatencyToColor(data.Item2);
                    // Bar length scales with the latency, e.g. 50 ms gives 127.5, so a
                    // 200-pixel-wide row gets 127 pixels set.
                    int pixelsToSet = (int)(width * value / 255);
                    for (int x = 0; x < pixelsToSet; x++)
                    {
                        // Pixels are written as four bytes in blue, green, red, alpha order; the
                        // bar is opaque red whose intensity also follows the latency.
                        ptr[x * 4 + 2] = (byte)value; // RED
                        ptr[x * 4 + 3] = 255;         // ALPHA
                        ptr[x * 4 + 1] = 0;           // GREEN
                        ptr[x * 4] = 0;               // BLUE
                    }
                    // The pointer moves only when drawing, because it is used for nothing else.
                    ptr += bitmapStride;
                }
            }

            // Runs after a reset or on first use: all latencies currently in the dictionary seed
            // both statistics at once.
            if (currentEMA == null && !idTimeLatencyDic.IsNullOrEmpty())
            {
                List<double> latencyInMsToInitialize =  idTimeLatencyDic.Values.ToList().Select(data => data.Item2.TotalMilliseconds).ToList();
                // Uses the start time of the last value enumerated from the dictionary as the
                // average's reference time.
                TimeSpan latestKey = idTimeLatencyDic.Values.ToList().Select(data => data.Item1).Last();
                // Uses a 50 ms period and publishes to the latency counter every 100 ms.
                currentEMA = new ExponentialMovingAverageWithLatencyMonitoring(new ExponentialMovingAverage(eMAPeriodRangeInMs, latestKey, latencyInMsToInitialize), performanceCounterUpdatePeriodInMs, latencyPerformanceCounter);
                currentRollingStatistic = new RollingStatisticWithMonitoring(latencyInMsToInitialize, performanceCounterUpdatePeriodInMs, latencyMovingStandardDevitionPerformanceCounter);
            }
        }
        /// <summary>
        /// Method to converts latency to RGB
        /// Number that returns could be between [0 - 255]
        /// </summary>
        static float LatencyToColor(TimeSpan latency)
        {
            float value = 0.0f;
            
            // Latencies are capped at 100 ms, e.g. 25 ms maps to 0.25 and gives 63.75, while 100
            // ms or more gives 255.
            if (latency.TotalMilliseconds < TimeSpanMax.TotalMilliseconds)
                value = (float)(latency.TotalMilliseconds /
                                TimeSpanMax.TotalMilliseconds);
            else
                value = 1.0f;

            return 255 * value;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Latency that maps to the full color value and a bar across the whole row width.
        /// </summary>
        static readonly TimeSpan TimeSpanMax = TimeSpan.FromMilliseconds(100);
        static readonly byte[] EmptyBytes = Array.Empty<byte>();
        /// <summary>
        /// Performance counter that receives the latency.
        /// </summary>
        readonly IPerformanceCounter latencyPerformanceCounter;
        /// <summary>
        /// Performance counter that receives the moving standard deviation of the latency.
        /// </summary>
        readonly IPerformanceCounter latencyMovingStandardDevitionPerformanceCounter;

        /// <summary>
        /// Performance counter that receives the active time in microseconds.
        /// </summary>
        readonly IPerformanceCounter activeTimePerfomanceCounter;

        static readonly ILogger Log = new Logger(typeof(DisplayPixelCreatorWithLatencyMonitoring));
        bool latencyVisualizationEnabled;

#nullable enable
        /// <summary>
        /// Static, so all instances feed one average; null until enough entries exist and again
        /// after a negative identifier.
        /// </summary>
        private static ExponentialMovingAverageWithLatencyMonitoring? currentEMA = null;

        private static RollingStatisticWithMonitoring? currentRollingStatistic = null;
#nullable disable
        private static int eMAPeriodRangeInMs = 50;

        private static int performanceCounterUpdatePeriodInMs = 100;

        /// <summary>
        /// Maps a line identifier to its start time and measured latency.
        /// </summary>
        private static Dictionary<long, Tuple<TimeSpan, TimeSpan>> idTimeLatencyDic = new();

        private static readonly object lockObj = new object();

        /// <summary>
        /// Ids in the order this instance first saw them, used to evict the oldest dictionary
        /// entries.
        /// </summary>
        private Queue<long> activeIds = new Queue<long>();
        #endregion
    }
}
