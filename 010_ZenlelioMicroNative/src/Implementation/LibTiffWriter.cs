/*
 * Wraps a native TIFF writer opened from a file name and mode and exposes its write functions.
 * Apart from construction and Dispose, each method passes the SafeHandle's raw pointer and its
 * arguments to the NativeInterop singleton and returns the native result unchanged. The SafeHandle
 * owns the native writer, so Dispose releases it, while Close is a separate native call on the
 * same pointer. The strip and tile writers pin the caller's byte array only for the length of one
 * call.
 */
namespace Zenlelio.Micro.Native.Implementation
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  using Microsoft.Win32.SafeHandles;

  using Zenlelio.Micro.Native.Interfaces;
  using Zenlelio.Micro.Native.Implementation.Interop;

  /// <summary>A managed wrapper around LibTiff's functionality (WriteX functions).</summary>
  internal class LibTiffWriter : ILibTiffWrite
  {
    /// <summary>The handle to the native writer.</summary>
    private SafeHandleLibTiffWriter handle;

    /// <summary>Intializes a new instance of the <see cref="LibTiffWriter"/> class.</summary>
    /// <param name="filename">Filename of the tif file.</param>
    /// <param name="mode">Mode to open (NULL or "w" and the likes).</param>
    /// <exception cref="System.IO.FileNotFoundException">Thrown when <paramref name="filename"/> does not exist.</exception>
    /// <exception cref="System.IO.IOException">
    /// Thrown when an I/O error occurred -or-
    /// <see cref="NotSupportedException">.</see>
    /// </exception>
    public LibTiffWriter(string filename, string mode)
    {
      // The pointer from the native create call is wrapped at once, so the SafeHandle owns it and
      // Dispose can release it.
      this.handle = new SafeHandleLibTiffWriter(NativeInterop.Instance.CreateLibTiffWriter(filename, mode));
    }

    /// <inheritdoc/>
    public void Close()
    {
      // This is a native call on the same pointer and leaves the SafeHandle itself undisposed.
      NativeInterop.Instance.LibTiffWriterClose(this.handle.DangerousGetHandle());
    }

    /// <inheritdoc/>
    public int ComputeStrip(int row, short sample)
    {
      return NativeInterop.Instance.LibTiffWriterComputeStrip(this.handle.DangerousGetHandle(), row, sample);
    }

    /// <inheritdoc/>
    public int ComputeTile(int x, int y, int z, short s)
    {
      return NativeInterop.Instance.LibTiffWriterComputeTile(this.handle.DangerousGetHandle(), x, y, z, s);
    }

    /// <inheritdoc/>
    public int DefaultStripSize(int request)
    {
      return NativeInterop.Instance.LibTiffWriterDefaultStripSize(this.handle.DangerousGetHandle(), request);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
      // No other method should be called after this, since each one passes the handle's raw
      // pointer.
      this.handle.Dispose();
    }

    /// <inheritdoc/>
    public int Flush()
    {
      return NativeInterop.Instance.LibTiffWriterFlush(this.handle.DangerousGetHandle());
    }

    /// <inheritdoc/>
    public int SetField(int tag, params object[] value)
    {
      // Because of params, callers can list a tag's values inline, and the whole array goes to the
      // interop layer as one object[].
      return NativeInterop.Instance.LibTiffWriterSetField(this.handle.DangerousGetHandle(), tag, value);
    }

    public int WriteDirectory()
    {
      return NativeInterop.Instance.LibTiffWriterWriteDirectory(this.handle.DangerousGetHandle());
    }

    /// <inheritdoc/>
    public unsafe int WriteEncodedStrip(int stripno, byte[] buffer, int bufferSize)
    {
      // Pinning stops the GC from moving the array while native code reads it. The pointer is
      // valid only inside this block, and bufferSize is not checked against buffer.Length.
      fixed (byte* bufferPtr = buffer)
      {
        return NativeInterop.Instance.LibTiffWriterWriteEncodedStrip(this.handle.DangerousGetHandle(), stripno, new IntPtr(bufferPtr), bufferSize);
      }
    }

    /// <summary>
    /// This uses the same pinning as the strip writer, but addresses a tile number instead of a
    /// strip number.
    /// </summary>
    public unsafe int WriteEncodedTile(int tileNo, byte[] buffer, int bufferSize)
    {
      fixed (byte* bufferPtr = buffer)
      {
        return NativeInterop.Instance.LibTiffWriterWriteEncodedTile(this.handle.DangerousGetHandle(), tileNo, new IntPtr(bufferPtr), bufferSize);
      }
    }

    /// <inheritdoc/>
    public unsafe int WriteRawStrip(int stripno, byte[] buffer, int bufferSize)
    {
      fixed (byte* bufferPtr = buffer)
      {
        return NativeInterop.Instance.LibTiffWriterWriteRawStrip(this.handle.DangerousGetHandle(), stripno, new IntPtr(bufferPtr), bufferSize);
      }
    }

    public unsafe int WriteRawTile(int tileNo, byte[] buffer, int bufferSize)
    {
      fixed (byte* bufferPtr = buffer)
      {
        return NativeInterop.Instance.LibTiffWriterWriteRawTile(this.handle.DangerousGetHandle(), tileNo, new IntPtr(bufferPtr), bufferSize);
      }
    }

    public int CheckpointDirectory()
    {
      return NativeInterop.Instance.LibTiffWriterCheckpointDirectory(this.handle.DangerousGetHandle());
    }

    public int RewriteDirectory()
    {
      return NativeInterop.Instance.LibTiffWriterRewriteDirectory(this.handle.DangerousGetHandle());
    }
  }
}
