/*
 * Wraps a native zstd decompressor that the constructor creates once and keeps in a safe handle.
 * Both methods pass that handle and the caller's buffers to NativeInterop, and turn an
 * InteropException into a zstd exception through ZstdUtilities.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

internal class ZstdDecompress : IZstdDecompressBasic
{
    private SafeHandleZstdDecompressor handle;

    public ZstdDecompress()
    {
        var hnd = NativeInterop.Instance.CreateZstdDecompressor();
        this.handle = new SafeHandleZstdDecompressor(hnd);
    }

    public nuint Decompress(nint compressedData, nuint sizeCompressedData, nint decompressedData, nuint sizeDecompressedData)
    {
        try
        {
            // The native result is returned unchanged. Unlike ZstdCompress.Compress, no pointer or
            // size is checked before the call.
            var uncompressedSize = NativeInterop.Instance.ZstdDecompressorDecompress(
                                       this.handle.DangerousGetHandle(),
                                       compressedData,
                                       sizeCompressedData,
                                       decompressedData,
                                       sizeDecompressedData);
            return uncompressedSize;
        }
        catch (InteropException ex)
        {
            // Codes 400 to 403 become ZstdDecompressorException with the native text; other codes
            // fall through to the rethrow.
            ZstdUtilities.ThrowAppropriateException(ex);

            // unreachable
            throw;
        }

    }

    public ulong GetUncompressedSize(nint compressedData, UIntPtr sizeCompressedData)
    {
        try
        {
            var uncompressedSize = NativeInterop.Instance.ZstdDecompressorDetermineDecompressedSize(
                                       this.handle.DangerousGetHandle(),
                                       compressedData,
                                       sizeCompressedData);
            return uncompressedSize;
        }
        catch (InteropException ex)
        {
            ZstdUtilities.ThrowAppropriateException(ex);

            // unreachable
            throw;
        }
    }
}
