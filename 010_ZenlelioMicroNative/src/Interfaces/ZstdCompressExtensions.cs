namespace Zenlelio.Micro.Native.Interfaces
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Compression into managed arrays that leave room for a header: the compressed data starts
  /// after the reserved bytes at the start of the array.
  /// </summary>
  public static class ZstdCompressExtensions
  {
    /// <summary>The reserved bytes and the compressed data, in an array of exactly that length.</summary>
    public static byte[] Compress(this IZstdCompressBasic compressor, IntPtr srcData, UIntPtr sizeSrcData, int reserveBytesAtStart, IReadOnlyDictionary<string, object> options)
    {
      var result = compressor.CompressToBufferWithOutNativeHeapAlloc(srcData, sizeSrcData, reserveBytesAtStart, options);
      if (result.data.Length == result.size)
      {
        return result.data;
      }

      var data = new byte[result.size];
      Buffer.BlockCopy(result.data, 0, data, 0, result.size);
      return data;
    }

    /// <summary>
    /// Compresses into a managed array of the largest size the compression can take; the size is
    /// the count of reserved plus compressed bytes at its start.
    /// </summary>
    public static (int size, byte[] data) CompressToBufferWithOutNativeHeapAlloc(this IZstdCompressBasic compressor, IntPtr srcData, UIntPtr sizeSrcData, int reserveBytesAtStart, IReadOnlyDictionary<string, object> options)
    {
      if (reserveBytesAtStart < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(reserveBytesAtStart));
      }

      nuint maxSize = compressor.CalculateMaxCompressedSize((nuint)sizeSrcData);
      var buffer = new byte[checked(reserveBytesAtStart + (int)maxSize)];
      var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
      try
      {
        IntPtr destination = handle.AddrOfPinnedObject() + reserveBytesAtStart;
        UIntPtr written = compressor.Compress(srcData, (nuint)sizeSrcData, destination, maxSize, options);
        return (reserveBytesAtStart + (int)(ulong)written, buffer);
      }
      finally
      {
        handle.Free();
      }
    }
  }
}
