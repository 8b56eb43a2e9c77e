/*
 * Wraps a native buffer of unmanaged elements of type T. It either wraps an existing handle,
 * reading its element count, stride and staging flag from the native side, or creates a new buffer
 * from a size. Size counts elements and Stride is the size of one element in bytes. All Read and
 * Write overloads pass into span versions that check bounds in elements and then convert the
 * offset and length to bytes for the native copy.
 */
using System;
using System.Runtime.InteropServices;

namespace calnera.ipl;

public class Buffer<T> : NativeObject where T : unmanaged
{
    /// <summary>
    /// This constructor wraps a handle that already exists and takes its layout from the native
    /// info rather than from T.
    /// </summary>
    internal unsafe Buffer(Device device, nint handle)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (handle == IntPtr.Zero)
        {
            throw new ArgumentNullException(nameof(handle));
        }

        Interop.HandleResult(Interop.iplBufferGetInfo(handle, out var info));
        NativePtr = handle;
        this.Size = info.Count;
        this.Stride = info.Stride;
        this.IsStaging = info.Staging;

        // The element type must match the native stride, so a float buffer (4 bytes) wraps a
        // stride of 4 but throws on a stride of 8.
        if (sizeof(T) != this.Stride)
        {
            throw new ArgumentException(
                "Invalid buffer type. The size of the type does not match the element size of the native buffer.");
        }
    }

    public unsafe Buffer(Device device, int size, bool staging = false)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        // A size of zero is rejected before any native allocation happens.
        if (size == 0)
        {
            throw new ArgumentException("Invalid image dimension.");
        }

        this.Size = size;
        // A new buffer takes its stride from T, so the stride check in the other constructor is
        // not needed here.
        this.Stride = sizeof(T);
        this.IsStaging = staging;

        var info = new Interop.IplBufferCreateInfo
        {
            Count = size,
            Stride = sizeof(T),
            Staging = staging
        };
        Interop.HandleResult(Interop.iplBufferCreate(device.NativePtr, ref info, out var handle));
        NativePtr = handle;
    }

    public int Size { get; }

    public int Stride { get; }

    public bool IsStaging { get; }

    public PixelType PixelType { get; }

    public MappedData Map()
    {
        // Map and Unmap pass straight to the native calls, and this class keeps no record of
        // whether a mapping is open.
        Interop.HandleResult(Interop.iplBufferMap(NativePtr, out var data));
        return data;
    }

    public void Unmap()
    {
        Interop.HandleResult(Interop.iplBufferUnmap(NativePtr));
    }

    public T[] Read()
    {
        // This reads the whole buffer, Size elements starting at element 0.
        var buf = new T[Size];
        Read(buf);
        return buf;
    }

    public void Read(T[] buf)
    {
        Read(0, buf);
    }

    public void Read(int offset, T[] buf)
    {
        Read(offset, buf.AsSpan());
    }

    public unsafe void Read(int offset, Span<T> buf)
    {
        // The bounds are checked in elements: with a Size of 100, an offset of 90 and a length of
        // 10 passes, while a length of 11 throws.
        if (this.Size < offset + buf.Length)
        {
            throw new ArgumentException("Read excceds buffer bounds.");
        }

        fixed (void* p = &buf.GetPinnableReference())
        {
            // The offset and length become byte counts; for a float, offset 3 becomes byte 12.
            Interop.HandleResult(Interop.iplBufferRead(NativePtr, offset * sizeof(T),
                buf.Length * sizeof(T), p));
        }
    }

    public void Write(T[] buf)
    {
        Write(0, buf);
    }

    public void Write(int offset, T[] buf)
    {
        Write(offset, buf.AsSpan());
    }

    public unsafe void Write(int offset, Span<T> buf)
    {
        // The same element bounds check as Read applies before any native write.
        if (this.Size < offset + buf.Length)
        {
            throw new ArgumentException("Write excceds buffer bounds.");
        }

        // The span is pinned so the native call reads straight from managed memory while the fixed
        // block lasts.
        fixed (void* p = &buf.GetPinnableReference())
        {
            Interop.HandleResult(Interop.iplBufferWrite(NativePtr, offset * sizeof(T),
                buf.Length * sizeof(T), p));
        }
    }
}
