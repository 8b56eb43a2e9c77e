using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation;

/// <summary>
/// Utilities for zstd.
/// </summary>
internal static class ZstdUtilities
{
    /// <summary>
    /// Convert an instance of <see cref="InteropException"/> to an <see cref="ZstdDecompressorException"/>.
    /// This function throws an exception.
    /// </summary>
    /// <param name="interopException">The exception from the native library to be converted.</param>
    public static void ThrowAppropriateException(InteropException interopException)
    {
        // Only codes 300 and 400 to 403 are mapped. Any other code returns without throwing, so
        // each caller rethrows the original InteropException after this call.
        switch (interopException.NativeErrorCode)
        {
            case 300:
                // Only this case keeps the InteropException as the inner exception; the
                // decompressor cases pass the native text alone.
                throw new ZstdCompressorExceptionOutputBufferTooSmall("The destination buffer was too small.", interopException);
            case 400:
                throw new ZstdDecompressorException(
                    ZstdDecompressorException.ExcpReason.ContentSizeUnknown,
                    interopException.NativeErrorText);

            case 401:
                throw new ZstdDecompressorException(
                    ZstdDecompressorException.ExcpReason.InvalidData,
                    interopException.NativeErrorText);

            case 402:
                throw new ZstdDecompressorException(
                    ZstdDecompressorException.ExcpReason.DestBufferSizeTooSmall,
                    interopException.NativeErrorText);
            case 403:
                throw new ZstdDecompressorException(
                    ZstdDecompressorException.ExcpReason.Unspecified,
                    interopException.NativeErrorText);
        }
    }
}
