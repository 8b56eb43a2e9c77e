/*
 * Wraps a native Advantra trace builder that takes image tiles placed at 3D offsets together with
 * seed buffers and resolves them into an array of TraceModel objects. The constructor creates the
 * native builder and stores its handle in NativePtr, and every Add and Resolve call goes through
 * that handle. The Add and Resolve overloads supply default values or turn an IProgress and
 * CancellationToken into a ProgressHandler, then pass into the last overload of each group, which
 * makes the native call. Resolve converts the native trace list it receives and releases that list
 * before returning.
 */
using System;
using System.Threading;
using Int3 = calnera.ipl.Int3;

namespace calnera.ipl;

public class AdvantraTraceModelBuilder : TraceModelBuilder
{
    public AdvantraTraceModelBuilder(Device device, AdvantraOptions options)
        : base(device)
    {
        // The options become a native struct, while Sigmas goes to the native call as a separate
        // array with its length, so the native side gets the element count explicitly.
        var nativeOptions = options.ToNativeOptions();
        Interop.HandleResult(Interop.iplCreateAdvantraTraceBuilder(device.NativePtr, ref nativeOptions,
            options.Sigmas, options.Sigmas.Length, out var handle));
        // This handle is used by every later Add and Resolve call on this instance.
        NativePtr = handle;
    }

    public void Add(Int3 offset, Image image, Buffer<Seed> seeds, IProgress<double> progress,
        CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, _) =>
        {
            progress?.Report(progressValue);
            // The handler returns true while the token is not cancelled and false once
            // cancellation is requested; the second handler argument is ignored.
            return !cancellationToken.IsCancellationRequested;
        };

        // The Int3 is split into its X, Y and Z components so that the coordinate overload does
        // the work.
        Add(offset.X, offset.Y, offset.Z, image, seeds, progressHandler);
    }

    public void Add(int x, int y, int z, Image image, Buffer<Seed> seeds, IProgress<double> progress,
        CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, _) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        Add(x, y, z, image, seeds, progressHandler);
    }

    public void Add(int x, int y, int z, Image image, Buffer<Seed> seeds, ProgressHandler progressHandler)
    {
        // The coordinates are packed as x, y, z; the user data pointer is passed as zero because
        // the lambdas capture the state they need.
        var coords = new int[] { x, y, z };
        Interop.HandleResult(Interop.iplAdvantraTraceBuilderAdd(NativePtr, coords, image.NativePtr, seeds.NativePtr,
            progressHandler, IntPtr.Zero));
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize)
    {
        // The defaults are a sigmaToRadius of 1.0, at most 4 mean-shift iterations, a mean-shift
        // epsilon of 0.0001, a grouping radius of 2.0 and no pixel-size awareness, with no
        // progress reporting and a token that is never cancelled.
        return Resolve(somaOnly, minTreeSize, 1.0, 4, 0.0001f, 2.0, false, null, CancellationToken.None);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        return Resolve(somaOnly, minTreeSize, 1.0, 4, 0.0001f, 2.0, false, progress, cancellationToken);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double sigmaToRadius, int meanShiftMaxIterations,
        double meanShiftEps, double groupingRadius, bool pixelSizeAware, IProgress<double>? progress,
        CancellationToken cancellationToken)
    {
        // A radiusModifier of 1.0 is passed on to the TraceModel conversion.
        return Resolve(somaOnly, minTreeSize, sigmaToRadius, meanShiftMaxIterations, meanShiftEps, groupingRadius,
            pixelSizeAware, 1.0, progress, cancellationToken);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double sigmaToRadius, int meanShiftMaxIterations,
        double meanShiftEps, double groupingRadius, bool pixelSizeAware, double radiusModifier,
        IProgress<double>? progress, CancellationToken cancellationToken)
    {
        //Override the delegate given by the programmer so that only the given CancellationToken is respected
        ProgressHandler progressHandler = (progressValue, userData) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        return Resolve(somaOnly, minTreeSize, sigmaToRadius, meanShiftMaxIterations, meanShiftEps, groupingRadius,
            pixelSizeAware, radiusModifier, progressHandler);
    }

    public TraceModel[] Resolve(bool somaOnly, int minTreeSize, double sigmaToRadius, int meanShiftMaxIterations,
        double meanShiftEps, double groupingRadius, bool pixelSizeAware, double radiusModifier,
        ProgressHandler progressHandler)
    {
        // The pointer starts at zero so the finally block can tell whether the native call
        // produced a list.
        var traceListPtr = IntPtr.Zero;

        try
        {
            Interop.HandleResult(Interop.iplAdvantraTraceBuilderResolve(NativePtr, progressHandler, IntPtr.Zero,
                somaOnly, minTreeSize, sigmaToRadius, meanShiftMaxIterations, meanShiftEps, groupingRadius,
                pixelSizeAware,
                out traceListPtr));

            if (traceListPtr != IntPtr.Zero)
            {
                // radiusModifier is used only in this conversion and is not passed to the native
                // resolve call; the return value is built before the finally block runs.
                return TraceModel.CreateFromNativeTraceList(traceListPtr, radiusModifier);
            }

            // A null list from the native call gives an empty array, not null.
            return [];
        }
        finally
        {
            // The native list is released whether the conversion succeeds or throws, and also when
            // HandleResult throws after the call has set the pointer.
            if (traceListPtr != IntPtr.Zero)
            {
                Interop.iplRelease(traceListPtr);
            }
        }
    }
}
