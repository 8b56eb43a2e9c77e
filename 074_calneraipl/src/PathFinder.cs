/*
 * Wraps a native path finder that is created on a device. SetImage hands it a volume and SetSource
 * sets the start voxel. Find returns whether a target was reached, along with the path as points
 * with radii, copied out of a native buffer. The progress callbacks forward values to the caller
 * and turn the cancellation token into the callback's return value.
 */
using System;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Threading;

namespace calnera.ipl;

public class PathFinder : NativeObject
{
    /// <summary>
    /// The device is checked before any native call. NativePtr is assigned only after creation
    /// returns, and the device is kept for reading result buffers in Find.
    /// </summary>
    public PathFinder(Device device)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        Device = device;

        Interop.HandleResult(
            Interop.iplCreatePathFinder(device.NativePtr, out var pathFinder));
        NativePtr = pathFinder;
    }

    public Device Device { get; }

    public void SetImage(Image image, IProgress<double> progress, CancellationToken cancellationToken)
    {
        SetImage(image, PathFinderMethod.Threshold, progress, cancellationToken);
    }

    public void SetImage(Image image, PathFinderMethod method, IProgress<double> progress, CancellationToken cancellationToken)
    {
        // Reports progress when a reporter is given. It returns true while no cancellation has
        // been requested and false once it has.
        ProgressHandler interopProgress = (double progressValue, IntPtr userData) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        Interop.HandleResult(
            Interop.iplSetPathFinderImage(this.NativePtr, image.NativePtr, method, interopProgress, IntPtr.Zero));
    }

    public void SetSource(Int3 sourcePosition, Int3? searchSpace, IProgress<double> progress, CancellationToken cancellationToken)
    {
        // A null search space is passed to native code as 0,0,0, because the call needs a
        // reference to a value.
        Int3 searchSpaceVal = searchSpace ?? default;

        ProgressHandler interopProgress = (double progressValue, IntPtr userData) =>
        {
            progress?.Report(progressValue);
            return !cancellationToken.IsCancellationRequested;
        };

        Interop.HandleResult(
            Interop.iplSetPathFinderSource(this.NativePtr, ref sourcePosition, ref searchSpaceVal, interopProgress, IntPtr.Zero));
    }

    public bool Find(
        Int3 targetPosition, Int3? searchSpace,
        out Point[] path)
    {
        Int3 searchSpaceVal = searchSpace ?? default;

        Interop.HandleResult(
            Interop.iplPathFinderFind(
                this.NativePtr, ref targetPosition, ref searchSpaceVal,
                out var found, out var buffer));

        // The path is copied into a managed array inside the using block, so the result is already
        // managed when the buffer is disposed.
        using (var pathBuffer = new Buffer<Point>(this.Device, buffer))
        {
            path = pathBuffer.Read();
        }

        return found;
    }

    /// <summary>
    /// Sequential layout keeps X, Y, Z and Radius in declared order as four consecutive floats,
    /// matching the element type read from the native buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        public float X;
        public float Y;
        public float Z;
        public float Radius;
    }
}
