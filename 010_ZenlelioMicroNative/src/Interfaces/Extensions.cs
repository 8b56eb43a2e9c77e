namespace Zenlelio.Micro.Native.Interfaces
{
  using System;
  using System.Collections.Generic;

  /// <summary>Provides methods to module interface classes.</summary>
  public static class Extensions
  {
    /// <summary>Extension to <see cref="IZstdDecompressBasic"/>.</summary>
    /// <returns>
    /// - If error, it returns the size of the error and can therefore
    ///   be tested with ZSTD_isError().
    /// - Or the number of bytes decrompressed into output.
    /// </returns>
    public static unsafe nuint Decompress(this IZstdDecompressBasic zstdDecompress, ReadOnlySpan<byte> data, Span<byte> output)
    {
      // Pinning an empty span yields a null pointer rather than throwing, so a zero-length input
      // reaches the native call as a null pointer with length zero.
      fixed (byte* dataPtr = &data.GetPinnableReference())
      {
        fixed (byte* outputPtr = &output.GetPinnableReference())
        {
          // Convert.ToUInt32 throws OverflowException only for negative values; span lengths are
          // never negative, so every length fits.
          return zstdDecompress.Decompress(new IntPtr(dataPtr), Convert.ToUInt32(data.Length), new IntPtr(outputPtr), Convert.ToUInt32(output.Length));
        }
      }
    }

    /// <summary>Extension to <see cref="IZstdDecompressBasic"/>: decompresses a whole Zstd frame.</summary>
    /// <returns>The decompressed bytes.</returns>
    public static byte[] Decompress(this IZstdDecompressBasic zstdDecompress, byte[] data)
    {
      return Decompress(zstdDecompress, data, 0);
    }

    /// <summary>Extension to <see cref="IZstdDecompressBasic"/>: decompresses the Zstd frame that starts at the offset.</summary>
    /// <returns>The decompressed bytes.</returns>
    public static byte[] Decompress(this IZstdDecompressBasic zstdDecompress, byte[] data, int offset)
    {
      ReadOnlySpan<byte> frame = new ReadOnlySpan<byte>(data, offset, data.Length - offset);
      ulong size = zstdDecompress.GetUncompressedSize(frame);
      if (size > int.MaxValue)
      {
        throw new System.IO.InvalidDataException("The Zstd frame has no known decompressed size.");
      }

      byte[] output = new byte[size];
      nuint written = zstdDecompress.Decompress(frame, output);
      if (written != (nuint)output.Length)
      {
        throw new System.IO.InvalidDataException("The Zstd frame could not be decompressed.");
      }

      return output;
    }

    /// <summary>Extension to <see cref="IZstdDecompressBasic"/>.</summary>
    /// <returns>The decopressed size of the frame pointed to by <paramref name="data"/>.</returns>
    public static unsafe ulong GetUncompressedSize(this IZstdDecompressBasic zstdDecompress, ReadOnlySpan<byte> data)
    {
      // The frame header must be readable within data.Length bytes; the length is passed so the
      // native side can stay inside the span.
      fixed (byte* dataPtr = &data.GetPinnableReference())
      {
        return zstdDecompress.GetUncompressedSize(new IntPtr(dataPtr), Convert.ToUInt32(data.Length));
      }
    }

    /// <summary>Extension to <see cref="IZstdCompressBasic"/>.</summary>
    /// <remarks>Returns a ulong since their is an error if someone passes a buffer larger than 4GB.</remarks>
    public static unsafe ulong Compress(this IZstdCompressBasic zstdCompress, ReadOnlySpan<byte> data, Span<byte> output, IReadOnlyDictionary<string, object> options)
    {
      // Both spans stay pinned until the native call returns, so the native side must not keep
      // either pointer after Compress returns.
      fixed (byte* dataPtr = &data.GetPinnableReference())
      {
        fixed (byte* outputPtr = &output.GetPinnableReference())
        {
          // The native result is pointer-sized; ToUInt64 widens it without loss on both 32-bit and
          // 64-bit processes.
          return zstdCompress.Compress(new IntPtr(dataPtr), Convert.ToUInt32(data.Length), new IntPtr(outputPtr), Convert.ToUInt32(output.Length), options).ToUInt64();
        }
      }
    }
  }
}
