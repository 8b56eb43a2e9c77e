/*
 * Copies pixel data between a VolumeData volume and a caller-supplied unmanaged buffer of ushort,
 * uint or float values, one plane at a time and with planes handled in parallel. Each accessor's
 * Read or Write first stores all its arguments in instance fields. It then runs Parallel.For over
 * the plane indices, and each iteration gets only its plane index. The fields are shared by every
 * iteration of one call and are overwritten by the next call. So one instance must not run two
 * Read or Write calls at the same time.
 */
using calnera.alignment;
using calnera.browser;
using calnera.datatransformation.bleachcorrection;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;
using calnera.objectstore;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
#pragma warning disable

internal partial class UShortPlaneAccessor
{

    /// <summary>
    /// Set again on every Read or Write call; the per-plane callbacks receive only a plane index,
    /// so they work from this shared copy.
    /// </summary>
    private VolumeData m_volume;

    private IPixelTypeInformation m_info;

    private global::System.Drawing.Rectangle m_bounds;

    /// <summary>
    /// Unmanaged buffer owned by the caller; it must stay valid and unmoved until Read or Write
    /// returns, because the parallel loop runs against it until then.
    /// </summary>
    private unsafe ushort* m_buffer;

    /// <summary>
    /// Number of pixels in one plane of the rectangle, for example 512 wide by 256 high gives
    /// 131072.
    /// </summary>
    private ulong m_sliceSize;

    private int m_planeOffset;

    private int m_frame;

    private int m_channel;

    private int m_component;

    /// <summary>
    /// Reset to true at the start of each Read or Write call and returned once the loop has
    /// finished. Only a change made during the loop can make the call report failure.
    /// </summary>
    private bool m_errorFree;

    private IProgressMonitor m_monitor;

    /// <summary>
    /// The bool is marshalled as a single byte for native callers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Read(IProgressMonitor monitor, VolumeData volume, ushort* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        // The width times height product is formed as int and then widened to ulong.
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        // Caps the number of planes in flight at one per logical processor; with 8 processors and
        // 100 planes, at most 8 run at once and the rest queue.
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        // Parallel.For blocks until every plane index from 0 to planeCount - 1 has been handled.
        // The result below therefore reflects all planes; planeCount 0 runs nothing and returns
        // true.
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(ReadPlane));
        // Keeps this instance reachable until after the loop has returned.
        GC.KeepAlive(this);
        return m_errorFree;
    }

    /// <summary>
    /// Mirror of Read with the data flowing from the buffer into the volume; it sets the same
    /// fields the same way and hands each plane index to WritePlane.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Write(IProgressMonitor monitor, VolumeData volume, ushort* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(WritePlane));
        GC.KeepAlive(this);
        return m_errorFree;
    }

}


internal partial class UIntPlaneAccessor
{

    private VolumeData m_volume;

    private IPixelTypeInformation m_info;

    private global::System.Drawing.Rectangle m_bounds;

    private unsafe uint* m_buffer;

    private ulong m_sliceSize;

    private int m_planeOffset;

    private int m_frame;

    private int m_channel;

    private int m_component;

    private bool m_errorFree;

    private IProgressMonitor m_monitor;

    /// <summary>
    /// Same read pattern as the ushort accessor, with a buffer of 32-bit unsigned values.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Read(IProgressMonitor monitor, VolumeData volume, uint* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(ReadPlane));
        GC.KeepAlive(this);
        return m_errorFree;
    }

    /// <summary>
    /// Same write pattern as the ushort accessor, with uint pixels.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Write(IProgressMonitor monitor, VolumeData volume, uint* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(WritePlane));
        GC.KeepAlive(this);
        return m_errorFree;
    }

}


internal partial class FloatPlaneAccessor
{

    private VolumeData m_volume;

    private IPixelTypeInformation m_info;

    private global::System.Drawing.Rectangle m_bounds;

    private unsafe float* m_buffer;

    private ulong m_sliceSize;

    private int m_planeOffset;

    private int m_frame;

    private int m_channel;

    private int m_component;

    private bool m_errorFree;

    private IProgressMonitor m_monitor;

    /// <summary>
    /// Same read pattern as the ushort accessor, with a buffer of float values.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Read(IProgressMonitor monitor, VolumeData volume, float* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(ReadPlane));
        GC.KeepAlive(this);
        return m_errorFree;
    }

    /// <summary>
    /// Same write pattern as the ushort accessor, with float pixels.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Write(IProgressMonitor monitor, VolumeData volume, float* buffer, System.Drawing.Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (ulong)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        global::System.Threading.Tasks.ParallelOptions parallelOptions = new global::System.Threading.Tasks.ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;
        global::System.Threading.Tasks.Parallel.For(0, planeCount, parallelOptions, new Action<int>(WritePlane));
        GC.KeepAlive(this);
        return m_errorFree;
    }

}
