/*
 * Wraps a native spine finder created on one device with per-axis pixel sizes, a maximum trace
 * distance and an h-dome threshold. The outputs fit together as inputs: SegmentSpines produces a
 * spine label image, CalculateSpineHeads turns such labels into head points, and Trace follows
 * heads through an intensity image to return Spine paths. Each long-running call turns an
 * IProgress and CancellationToken into a native ProgressHandler callback. Native result lists are
 * copied into managed arrays and released in a finally block.
 */
namespace calnera.ipl;

using System;
using System.Threading;
using static calnera.ipl.Interop;

/// <summary>Wraps an spine finder. Spine finders are used to find spines within an image.</summary>
public class SpineFinder : NativeObject
{
    public SpineFinder(Device device, double maxTraceDistance, double hdomeThreshold, PixelSize pixelSize)
    {
        if (device == null)
            throw new ArgumentNullException(nameof(device));

        Device = device;

        // A null pixelSize means 1.0 on every axis.
        var options = new IplSpineFinderOptions
        {
            PixelSizeX = pixelSize != null ? pixelSize.X : 1.0,
            PixelSizeY = pixelSize != null ? pixelSize.Y : 1.0,
            PixelSizeZ = pixelSize != null ? pixelSize.Z : 1.0,
            MaxDistance = maxTraceDistance,
            HdomeThreshold = hdomeThreshold,
        };
        // NativePtr is assigned only after the create call's result has gone through HandleResult.
        HandleResult(iplCreateSpineFinder(device.NativePtr, ref options, out var ptr));
        NativePtr = ptr;
    }

    public Device Device { get; }

    public Spine[] Trace(Image intensity, SpinePoint[] spineHeads, Image traceLabels)
    {
        return Trace(intensity, spineHeads, traceLabels, progress: null, CancellationToken.None);
    }

    public Spine[] Trace(Image intensity, SpinePoint[] spineHeads, Image traceLabels,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        // Forwards native progress to the optional IProgress and returns false once cancellation
        // is requested, which the ProgressHandler contract reads as a request to stop.
        var progressHandler = new ProgressHandler((progressValue, userData) =>
        {
            if (progress != null)
                progress.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        });
        // The head count comes from spineHeads.Length, so a null spineHeads array throws before
        // the native call is made.
        HandleResult(iplSpineFinderTrace(NativePtr, intensity.NativePtr, spineHeads, spineHeads.Length,
            traceLabels.NativePtr, out var result, progressHandler, IntPtr.Zero));
        // The result list is released in finally, so it is freed whether the copy loop completes
        // or an exception leaves it.
        try
        {
            HandleResult(iplSpineListGetCount(result, out var resultCount));
            var spines = new Spine[resultCount];
            for (var i = 0; i < resultCount; i++)
            {
                // Each spine is read in two steps: the info call gives the point count, which
                // sizes the managed buffer that the second call fills.
                HandleResult(iplSpineListGetSpineInfo(result, i, out var label, out var traceLabel, out var spineLength));
                var path = new SpinePoint[spineLength];
                HandleResult(iplSpineListGetSpinePoints(result, i, path, spineLength, out var _));
                spines[i] = new Spine(label, traceLabel, path);
            }
            return spines;
        }
        finally
        {
            iplRelease(result);
        }
    }

    public SpinePoint[] CalculateSpineHeads(Image spineLabels)
    {
        return CalculateSpineHeads(spineLabels, progress: null, CancellationToken.None);
    }

    public SpinePoint[] CalculateSpineHeads(Image spineLabels, IProgress<double> progress, CancellationToken cancellationToken)
    {
        // Same progress and cancellation bridge as in Trace.
        var progressHandler = new ProgressHandler((progressValue, userData) =>
        {
            if (progress != null)
                progress.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        });
        // The native call returns a list handle and the head count. That count sizes the array
        // that iplSpineFinderGetSpineHeads fills before the handle is released.
        HandleResult(iplSpineFinderCalculateSpineHeads(NativePtr, spineLabels.NativePtr,
            out var spineListPtr, out var spineHeadsSize, progressHandler, IntPtr.Zero));
        try
        {
            var result = new SpinePoint[spineHeadsSize];
            HandleResult(iplSpineFinderGetSpineHeads(NativePtr, spineListPtr, result));
            return result;
        }
        finally
        {
            iplRelease(spineListPtr);
        }
    }

    public Image SegmentSpines(Image probability, Image traceLabels)
    {
        return SegmentSpines(probability, traceLabels, progress: null, CancellationToken.None);
    }

    public Image SegmentSpines(Image probability, Image traceLabels,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        // Allocates a zero-filled UInt image with the probability image's width, height and depth,
        // fills it through the overload below and returns it to the caller.
        var spineLabels = new Image(Device, PixelType.UInt, probability.Width, probability.Height, probability.Depth, 1, fillZero: true);
        SegmentSpines(probability, traceLabels, spineLabels, progress, cancellationToken);
        return spineLabels;
    }

    /// <summary>
    /// Writes into a caller-supplied spineLabels image. Nothing here checks that its size matches
    /// the inputs.
    /// </summary>
    public void SegmentSpines(Image probability, Image traceLabels, Image spineLabels,
        IProgress<double> progress, CancellationToken cancellationToken)
    {
        var progressHandler = new ProgressHandler((progressValue, userData) =>
        {
            if (progress != null)
                progress.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        });
        HandleResult(iplSpineFinderSegmentSpines(NativePtr, probability.NativePtr, traceLabels.NativePtr,
            spineLabels.NativePtr, progressHandler, IntPtr.Zero));
    }
}
