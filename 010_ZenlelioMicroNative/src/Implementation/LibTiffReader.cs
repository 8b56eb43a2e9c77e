namespace Zenlelio.Micro.Native.Implementation
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  using Zenlelio.Micro.Native.Interfaces;
  using Zenlelio.Micro.Native.Implementation.Interop;

  /// <summary>A managed wrapper around LibTiff's functionality (ReadX functions).</summary>
  internal class LibTiffReader : ILibTiffRead
  {
    /// <summary>The handle to the native reader.</summary>
    private SafeHandleLibTiffReader handle;

    /// <summary>Initializes a new instance of the <see cref="LibTiffReader"/> class.</summary>
    /// <param name="filename">Filename of the tif file.</param>
    /// <exception cref="System.IO.FileNotFoundException">Thrown when <paramref name="filename"/> does not exist.</exception>
    /// <exception cref="System.IO.IOException">
    /// Thrown when an I/O error occurred -or-
    /// <see cref="NotSupportedException">.</see>
    /// </exception>
    public LibTiffReader(string filename)
    {
      // The native handle is wrapped at once so it is released through SafeHandle even if Dispose
      // is never called.
      this.handle = new SafeHandleLibTiffReader(NativeInterop.Instance.CreateLibTiffReader(filename));
    }

    /// <inheritdoc/>
    public void Dispose()
    {
      this.handle.Dispose();
    }

    /// <inheritdoc/>
    public byte[] GetFieldAsByte(int tag)
    {
      // A present tag whose value is not a byte array yields null, the same as a missing tag.
      if (NativeInterop.Instance.LibTiffReaderTryGetField(this.handle.DangerousGetHandle(), tag, out var result) &&
        result is byte[] resultAsBytes)
      {
        return resultAsBytes;
      }

      return null;
    }

    /// <inheritdoc/>
    public int? GetFieldAsInt(int tag)
    {
      // A value of any type other than int, such as short, also yields null.
      if (NativeInterop.Instance.LibTiffReaderTryGetField(this.handle.DangerousGetHandle(), tag, out var result) &&
        result is int resultAsInt)
      {
        return resultAsInt;
      }

      return null;
    }

    /// <inheritdoc/>
    public void Seek(int dirNo)
    {
      NativeInterop.Instance.LibTiffReaderSeek(this.handle.DangerousGetHandle(), dirNo);
    }

    /// <inheritdoc/>
    public PixelType? GetPixelType()
    {
      return NativeInterop.Instance.LibTiffReaderGetPixelType(this.handle.DangerousGetHandle());
    }

    /// <inheritdoc/>
    public void ReadImage(LibTiffReadImageInfo imageInfo)
    {
      NativeInterop.Instance.LibTiffReaderReadImage(this.handle.DangerousGetHandle(), in imageInfo);
    }

    /// <inheritdoc/>
    public void Close()
    {
      // Close uses the raw handle but does not dispose the SafeHandle; Dispose is still needed to
      // release it.
      NativeInterop.Instance.LibTiffReaderClose(this.handle.DangerousGetHandle());
    }

    /// <inheritdoc/>
    public int ComputeStrip(int row, short sample)
    {
      return NativeInterop.Instance.LibTiffReaderComputeStrip(this.handle.DangerousGetHandle(), row, sample);
    }

    /// <inheritdoc/>
    public int ComputeTile(int x, int y, int z, short s)
    {
      return NativeInterop.Instance.LibTiffReaderComputeTile(this.handle.DangerousGetHandle(), x, y, z, s);
    }

    /// <inheritdoc/>
    public bool IsTiled()
    {
      return NativeInterop.Instance.LibTiffReaderGetIsTiled(this.handle.DangerousGetHandle());
    }
  }
}
