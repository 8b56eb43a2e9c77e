/*
 * Maps the APP2 tracing options to a native struct and wraps a native APP2 trace builder in the
 * same pattern as the Advantra builder in this document. App2BuilderOptions holds nullable
 * settings, and ToNative fills each unset value with a default. The builder creates its native
 * handle from those options. Its Add overloads feed image tiles at a 3D offset without any seed
 * buffer. Its Resolve overloads fill in defaults, pass into a single native resolve, convert the
 * returned list to TraceModel objects and release the list afterwards.
 */
using System;
using System.Threading;
using Int3 = calnera.ipl.Int3;

namespace calnera.ipl;

public class App2BuilderOptions
{
    public PixelSize? PixelSize { get; set; }
    public Int3? Offset { get; set; }
    public double MinIntensity { get; set; }
    public double MaxIntensity { get; set; }
    public double LowerThreshold { get; set; }
    public double? UpperThreshold { get; set; }
    public bool? AcceptBreaks { get; set; }
    public double? MinLength { get; set; }
    public double? SRRatio { get; set; }
    public double? MaxNodeCoverageRatio { get; set; }
    public double? MaxSegDarkRatio { get; set; }
    public double? MaxRadDarkRatio { get; set; }
    public double? SmoothStdDev { get; set; }

    internal Interop.IplApp2TraceBuilderOptions ToNative()
    {
        // Unset nullable values take defaults: AcceptBreaks is true, MinLength is 10, SRratio is
        // 1/9, SmoothStdDev is 2, the node-coverage ratio is 0.1, the segment-dark ratio is 0.2
        // and the radius-dark ratio is 0.001. An unset Offset becomes 0,0,0 and an unset PixelSize
        // becomes 1.0 on each axis. The intensity range and LowerThreshold are not nullable, so
        // they are 0 unless set. UpperThreshold falls back to LowerThreshold, so with a
        // LowerThreshold of 30 and no UpperThreshold both thresholds are 30.
        return new Interop.IplApp2TraceBuilderOptions
        {
            AcceptBreaks = this.AcceptBreaks ?? true,
            IntensityRangeMax = this.MaxIntensity,
            IntensityRangeMin = this.MinIntensity,
            LowerThreshold = this.LowerThreshold,
            UpperThreshold = this.UpperThreshold ?? this.LowerThreshold,
            MaxNodeCoverageRatio = this.MaxNodeCoverageRatio ?? 0.1,
            MaxRadDarkRatio = this.MaxRadDarkRatio ?? 0.001,
            MaxSegDarkRatio = this.MaxSegDarkRatio ?? 0.2,
            MinLength = this.MinLength ?? 10,
            SRratio = this.SRRatio ?? 1 / 9d,
            SmoothStdDev = this.SmoothStdDev ?? 2,
            OffsetX = this.Offset != null ? this.Offset.Value.X : 0,
            OffsetY = this.Offset != null ? this.Offset.Value.Y : 0,
            OffsetZ = this.Offset != null ? this.Offset.Value.Z : 0,
            PixelSizeX = this.PixelSize != null ? this.PixelSize.X : 1.0,
            PixelSizeY = this.PixelSize != null ? this.PixelSize.Y : 1.0,
            PixelSizeZ = this.PixelSize != null ? this.PixelSize.Z : 1.0
        };
    }
}

public class App2TraceModelBuilder : TraceModelBuilder
{
    public App2TraceModelBuilder(Device device, App2BuilderOptions options) : base(device)
    {
        // The struct is passed by ref, so it must be a local variable rather than a method's
        // return value.
        var nativeOptions = options.ToNative();
        Interop.HandleResult(Interop.iplCreateApp2TraceBuilder(device.NativePtr, ref nativeOptions, out var handle));
        // The native handle is kept in NativePtr for later Add and Resolve calls.
        NativePtr = handle;
    }

    public void Add(Int3 offset, Image image, IProgress<double> progress, CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, _) =>
        {
            progress?.Report(progressValue);
            // The handler returns false once the token is cancelled and ignores its second
            // argument.
            return !cancellationToken.IsCancellationRequested;
        };

        // The offset is split into components and handled by the coordinate overload.
        Add(offset.X, offset.Y, offset.Z, image, progressHandler);
    }

    public void Add(int x, int y, int z, Image image, IProgress<double> progress, CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, _) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        Add(x, y, z, image, progressHandler);
    }

    public void Add(int x, int y, int z, Image image, ProgressHandler progressHandler)
    {
        // The coordinates go to the native call as an x, y, z array; unlike the Advantra Add, no
        // seed buffer is passed.
        var coords = new int[] { x, y, z };
        Interop.HandleResult(Interop.iplApp2TraceBuilderAdd(NativePtr, coords, image.NativePtr, progressHandler,
            IntPtr.Zero));
    }


    public TraceModel[] Resolve(bool somaOnly = false, int minTreeSize = 0)
    {
        // Calling Resolve() with no arguments gives somaOnly false and minTreeSize 0, with no
        // progress reporting and no cancellation.
        return Resolve(somaOnly, minTreeSize, null, CancellationToken.None);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        // The default grouping radius here is 0.5 without pixel-size awareness, which differs from
        // the Advantra default of 2.0.
        return Resolve(somaOnly, minTreeSize, 0.5, false, progress, cancellationToken);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double groupingRadius, bool pixelSizeAware,
        IProgress<double>? progress, CancellationToken cancellationToken)
    {
        // A radiusModifier of 1.0 leaves the radii unchanged in the conversion.
        return Resolve(somaOnly, minTreeSize, groupingRadius, pixelSizeAware, 1.0, progress, cancellationToken);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double groupingRadius, bool pixelSizeAware,
        double radiusModifier, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, _) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        return Resolve(somaOnly, minTreeSize, groupingRadius, pixelSizeAware, radiusModifier, progressHandler);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double groupingRadius, bool pixelSizeAware,
        double radiusModifier, ProgressHandler progressHandler)
    {
        var traceListPtr = IntPtr.Zero;

        try
        {
            // The argument order differs from the Advantra resolve: the handler and its user data
            // follow the numeric options.
            Interop.HandleResult(Interop.iplApp2TraceBuilderResolve(NativePtr, somaOnly, minTreeSize, groupingRadius,
                pixelSizeAware, progressHandler,
                IntPtr.Zero, out traceListPtr));

            if (traceListPtr != IntPtr.Zero)
            {
                // radiusModifier is applied only in this managed conversion.
                return TraceModel.CreateFromNativeTraceList(traceListPtr, radiusModifier);
            }

            // A null native list gives an empty array.
            return [];
        }
        finally
        {
            // The list is released after conversion, including when conversion throws.
            if (traceListPtr != IntPtr.Zero)
            {
                Interop.iplRelease(traceListPtr);
            }
        }
    }
}
