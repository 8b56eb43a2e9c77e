/*
 * Copies pixel data between a VolumeData and a raw unmanaged byte buffer, one plane at a time in
 * parallel. Read and Write first store all their arguments in instance fields. They then run
 * Parallel.For over plane indices 0 to planeCount-1, with ReadPlane or WritePlane as the body, so
 * those fields are the state shared by every plane call. Because the state lives in fields, one
 * instance can carry out only one transfer at a time.
 */
using System;
using calnera.ImageAbstraction;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using calnera.analysis.util;
using calnera.geometry.transformation;
using Size = System.Drawing.Size;
using System.Resources;
using System.Drawing;

partial class VolumeBufferTransfer
{
    VolumeData m_volume;
    IPixelTypeInformation m_info;
    Rectangle m_bounds;
    unsafe byte* m_buffer;
    UInt64 m_sliceSize;

    int m_planeOffset;
    int m_frame;
    int m_channel;
    int m_component;
    /// <summary>
    /// Set to true at the start of each transfer and returned at its end. Nothing in Read or Write
    /// clears it, so a false result comes from the per-plane calls.
    /// </summary>
    bool m_errorFree;
    IProgressMonitor m_monitor;

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Read(IProgressMonitor monitor, VolumeData volume, byte* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        // Pixel count of one plane of the region: bounds of 512 by 256 give 131072. The product is
        // taken in int before it is widened.
        m_sliceSize = (UInt64)(bounds.Width*bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        ParallelOptions options = new ParallelOptions();
        // Allows at most one worker per logical processor. Parallel.For returns only after every
        // plane index has been processed.
        options.MaxDegreeOfParallelism = Environment.ProcessorCount;
        Parallel.For(0, planeCount, options, ReadPlane);
        // Keeps this instance reachable until the parallel loop has finished, because the loop
        // bodies work on its fields.
        System.GC.KeepAlive(this);
        return m_errorFree;
    }

    /// <summary>
    /// Same field setup and result rule as Read; only the per-plane body differs.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Write(IProgressMonitor monitor, VolumeData volume, byte* buffer, Rectangle bounds, int planeCount, int planeOffset, int frame, int channel, int component)
    {
        m_volume = volume;
        m_buffer = buffer;
        m_bounds = bounds;
        m_info = volume.PixelType.Info();
        m_planeOffset = planeOffset;
        m_sliceSize = (UInt64)(bounds.Width * bounds.Height);
        m_frame = frame;
        m_channel = channel;
        m_component = component;
        m_monitor = monitor;
        m_errorFree = true;
        ParallelOptions options = new ParallelOptions();
        options.MaxDegreeOfParallelism = Environment.ProcessorCount;
        Parallel.For(0, planeCount, options, WritePlane);
        System.GC.KeepAlive(this);
        return m_errorFree;
    }
}
