/*
 * Copies the planes of one frame and one channel in parallel, between unmanaged pixel buffers and
 * image data, with a class pair for each element type: byte, UInt16, UInt32 and float. Each Read
 * or Write call first stores its arguments in fields, because Parallel.For gives the per-plane
 * callback only an index. It then runs ReadPlane or WritePlane once for every index from 0 to
 * planeCount minus 1. Read variants take a VolumeData source; Write variants take an IImage5D
 * target and fetch one 2D pixel writer before the loop, which all plane callbacks share. The
 * fields hold the state of a single call, so overlapping calls on one instance would overwrite
 * each other's settings.
 */
using System;
using System.Drawing;

using calnera.browser;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.runtime;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;

#region handle 5D planes
internal partial class ReadPlanesDelegate
{
    VolumeData m_volume;
    Rectangle m_bounds;

    /// <summary>
    /// Raw pointer into the caller's buffer; the caller must keep that memory valid and unmoved
    /// until Read returns.
    /// </summary>
    unsafe byte* m_buffer;
    /// <summary>
    /// Elements per plane, width times height of the bounds; a 512 by 256 rectangle gives 131072.
    /// </summary>
    ulong m_sliceSize;
    /// <summary>
    /// Kept apart from the loop index, which always starts at 0.
    /// </summary>
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;


    /// <summary>
    /// Blocks until every plane callback has finished; a planeCount of 0 runs none and returns at
    /// once.
    /// </summary>
    public unsafe void Read(IProgressMonitor monitor, VolumeData volume, byte* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        // Allows at most one concurrent callback per logical processor.
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        // Each index becomes one ReadPlane call on a pool thread, in no fixed order; an exception
        // from any callback is rethrown here wrapped in an AggregateException.
        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, ReadPlane);

        // Keeps this instance, and so the fields the callbacks read, reachable until the loop has
        // returned.
        GC.KeepAlive(this);
    }
}

internal partial class WritePlanesDelegate
{
    IImage5D m_scope;
    /// <summary>
    /// Created once per Write call from the target image and then reused by every parallel plane
    /// callback.
    /// </summary>
    IPixelWriter2D m_writer;

    Rectangle m_bounds;

    unsafe byte* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;


    /// <summary>
    /// Follows the byte reader's pattern but targets an IImage5D; the writer is fetched before the
    /// loop, so no callback has to create one.
    /// </summary>
    public unsafe void Write(IProgressMonitor monitor, IImage5D scope, byte* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_scope = scope;
        m_writer = PixelAccessor.GetWriter2D(scope, null);
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        // Each index becomes one WritePlane call, and the order in which planes complete is not
        // fixed.
        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, WritePlane);

        GC.KeepAlive(this);
    }
}

internal partial class ReadPlanesDelegateUInt16
{
    VolumeData m_volume;
    Rectangle m_bounds;

    unsafe UInt16* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;


    /// <summary>
    /// UInt16 counterpart of the byte reader; m_sliceSize is width times height for every element
    /// size, so it counts pixels rather than bytes.
    /// </summary>
    public unsafe void Read(IProgressMonitor monitor, VolumeData volume, UInt16* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, ReadPlane);

        GC.KeepAlive(this);
    }
}

internal partial class WritePlanesDelegateUInt16
{
    IImage5D m_scope;
    IPixelWriter2D m_writer;

    Rectangle m_bounds;

    unsafe UInt16* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;



    /// <summary>
    /// UInt16 counterpart of the byte writer, with the same shared writer and stored arguments.
    /// </summary>
    public unsafe void Write(IProgressMonitor monitor, IImage5D scope, UInt16* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_scope = scope;
        m_writer = PixelAccessor.GetWriter2D(scope, null);
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, WritePlane);

        GC.KeepAlive(this);
    }
}

internal partial class ReadPlanesDelegateUInt32
{
    VolumeData m_volume;
    Rectangle m_bounds;

    unsafe UInt32* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;


    /// <summary>
    /// UInt32 counterpart of the byte reader.
    /// </summary>
    public unsafe void Read(IProgressMonitor monitor, VolumeData volume, UInt32* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, ReadPlane);

        GC.KeepAlive(this);
    }
}

internal partial class WritePlanesDelegateUInt32
{
    IImage5D m_scope;
    IPixelWriter2D m_writer;

    Rectangle m_bounds;

    unsafe UInt32* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;


    /// <summary>
    /// UInt32 counterpart of the byte writer.
    /// </summary>
    public unsafe void Write(IProgressMonitor monitor, IImage5D scope, UInt32* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_scope = scope;
        m_writer = PixelAccessor.GetWriter2D(scope, null);
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, WritePlane);

        GC.KeepAlive(this);
    }
}

internal partial class ReadPlanesDelegateFloat
{
    VolumeData m_volume;
    Rectangle m_bounds;

    unsafe float* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;



    /// <summary>
    /// Float counterpart of the byte reader.
    /// </summary>
    public unsafe void Read(IProgressMonitor monitor, VolumeData volume, float* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, ReadPlane);

        GC.KeepAlive(this);
    }
}

internal partial class WritePlanesDelegateFloat
{
    IImage5D m_scope;
    IPixelWriter2D m_writer;

    Rectangle m_bounds;

    unsafe float* m_buffer;
    ulong m_sliceSize;
    int m_planeOffset;
    int m_frame;
    int m_channel;
    IProgressMonitor m_monitor;



    /// <summary>
    /// Float counterpart of the byte writer.
    /// </summary>
    public unsafe void Write(IProgressMonitor monitor, IImage5D scope, float* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel)
    {
        m_scope = scope;
        m_writer = PixelAccessor.GetWriter2D(scope, null);
        m_buffer = buffer;
        m_bounds = bounds;
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_monitor = monitor;

        System.Threading.Tasks.ParallelOptions sOpt = new System.Threading.Tasks.ParallelOptions();
        sOpt.MaxDegreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, planeCount, sOpt, WritePlane);

        GC.KeepAlive(this);
    }
}
#endregion handle 5D planes
