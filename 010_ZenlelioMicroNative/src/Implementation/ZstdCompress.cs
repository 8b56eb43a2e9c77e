/*
 * Wraps a native zstd compressor that the constructor creates once and keeps in a safe handle,
 * which every later call passes to NativeInterop. Compress checks its arguments, turns the options
 * property bag into a semicolon-separated key=value string and calls the native compressor. Any
 * InteropException is handed to ZstdUtilities to become a zstd-specific exception.
 */
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

#pragma warning disable S1133 // Deprecated code

namespace Zenlelio.Micro.Native.Implementation;

internal class ZstdCompress : IZstdCompressBasic
{
    private readonly SafeHandleZstdCompressor handle;

    public ZstdCompress()
    {
        this.handle = new SafeHandleZstdCompressor(NativeInterop.Instance.CreateZstdCompressor());
    }

    /// <summary>
    /// The pointer-sized size is widened to ulong for the native call, and the ulong result is
    /// turned back into a UIntPtr.
    /// </summary>
    public UIntPtr CalculateMaxCompressedSize(UIntPtr sizeSrcData)
    {
        try
        {
            return new UIntPtr(
            NativeInterop.Instance.ZstdCompressorCalculateMaxCompressedSize(
                this.handle.DangerousGetHandle(),
                sizeSrcData.ToUInt64()));
        }
        catch (InteropException ex)
        {
            // ZstdUtilities throws typed exceptions for codes 300 and 400 to 403. For any other
            // code it returns, and the bare throw below rethrows the original InteropException.
            ZstdUtilities.ThrowAppropriateException(ex);

            // unreachable
            throw;
        }
    }

    public UIntPtr Compress(IntPtr srcData, UIntPtr sizeSrcData, IntPtr compressedData, UIntPtr compressedSizeData, IReadOnlyDictionary<string, object> options)
    {
        // Zero pointers and zero sizes are all rejected with ArgumentNullException before any
        // native call, so empty input cannot be compressed here.
        if (srcData.Equals(IntPtr.Zero))
        {
            throw new ArgumentNullException(nameof(srcData));
        }

        if (sizeSrcData.Equals(UIntPtr.Zero))
        {
            throw new ArgumentNullException(nameof(sizeSrcData));
        }

        if (compressedData.Equals(IntPtr.Zero))
        {
            throw new ArgumentNullException(nameof(compressedData));
        }

        if (compressedSizeData.Equals(UIntPtr.Zero))
        {
            throw new ArgumentNullException(nameof(compressedSizeData));
        }

        try
        {
            // Option conversion sits inside the try, but only InteropException is caught, so an
            // ArgumentException from a bad property bag reaches the caller unchanged.
            var nativeOptions = ConvertToOptionsString(options);
            return new UIntPtr(
                NativeInterop.Instance.ZstdCompressorCompress(
            this.handle.DangerousGetHandle(),
            srcData,
            sizeSrcData.ToUInt64(),
            compressedData,
            compressedSizeData.ToUInt64(),
            nativeOptions));
        }
        catch (InteropException ex)
        {
            ZstdUtilities.ThrowAppropriateException(ex);

            // unreachable
            throw;
        }
    }

    /// <summary>
    /// Builds the native options string. For example, CompressionLevel "Best" plus
    /// PreprocessingMode "HighLowByteUnpacking" gives
    /// "compression_level=&lt;max&gt;;pre_processing_mode=1". A level equal to the native default
    /// and mode 0 are left out. Null is returned when nothing remains, which includes a null or
    /// empty bag.
    /// </summary>
    private static string? ConvertToOptionsString(
        IReadOnlyDictionary<string, object>? options)
    {
        // See ../csharp/Implementation/IZstdCompress.cs class-doc for details of keys and their values in the prop-bag.
        if (options == null || options.Count == 0)
        {
            return null;
        }

        var sb = new System.Text.StringBuilder(100);

        // compression-level
        // See zstd.h, ZSTD_compressionParameters ZSTD_getCParams() for details on range of values that can be passed.
        // Quote:
        // Note: |compressionLevel| must be >= ZSTD_minCLevel() and <= ZSTD_maxCLevel().
        // Basically, this function runs the compression algorithm with a mode dependent on the algorithm/level being used.
        int level = GetCompressionLevelFromOptionsPropBag(options);
        if (level != NativeInterop.Instance.ZstdDefaultCLevel)
        {
            sb.Append("compression_level");
            sb.Append('=');
            sb.Append(level);
        }

        // preprocessing mode
        int mode = GetPreprocessingModeFromOptionsPropBag(options);
#pragma warning disable S1871
        if (mode == 0x01)
        {
            // The separator is only needed when a compression_level entry was written first.
            if (sb.Length > 0)
            {
                sb.Append(';');
            }

            sb.Append("pre_processing_mode");
            sb.Append('=');
            sb.Append(mode);
        }
#pragma warning restore S1871

        return sb.Length > 0 ? sb.ToString() : null;
    }

    private static int GetCompressionLevelFromOptionsPropBag(IReadOnlyDictionary<string, object> options)
    {
        // Keys are tried in order: CompressionLevelExplicit, CompressionStrength0to100, then
        // CompressionLevel. The first holding a value of the expected type wins, and a value of
        // another type is skipped. If none matches, the native default level is used.
        if (options.TryGetValue("CompressionLevelExplicit", out object? levelAsObject) && levelAsObject is int intValue)
        {
            int level = (int)levelAsObject;
            if (level < NativeInterop.Instance.ZstdMinCLevel || level > NativeInterop.Instance.ZstdMaxCLevel)
            {
                throw new ArgumentException("invalid compression-level");
            }

            return level;
        }

        if (options.TryGetValue("CompressionStrength0to100", out object? qualityAsObject) && qualityAsObject is int quality)
        {
            return ConvertQualityToLevelAndThrow(quality);
        }

        if (options.TryGetValue("CompressionLevel", out object? level2) && level2 is string s)
        {
            switch (s)
            {
                case "Best":
                    return NativeInterop.Instance.ZstdMaxCLevel;
                case "Fastest":
                    return NativeInterop.Instance.ZstdMinCLevel;
                case "Default":
                    return NativeInterop.Instance.ZstdDefaultCLevel;
                default:
                    throw new ArgumentException("Invalid options property-bag");
            }
        }

        return NativeInterop.Instance.ZstdDefaultCLevel;
    }

    /// <summary>
    /// When minCLevel is negative, quality 50–100 maps onto levels 1 to max and 0–49 onto min to
    /// -1, so level 0 is never produced. With levels -5 to 22: quality 100 gives 21+1 = 22. Quality
    /// 75 gives 10.5, which Convert.ToInt32 rounds to even as 10, plus 1 = 11. Quality 50 gives 1,
    /// 49 gives 4-5 = -1, and 0 gives -5.
    /// </summary>
    private static int ConvertQualityToLevelAndThrow(int qualityLevel)
    {
        int minCLevel = NativeInterop.Instance.ZstdMinCLevel;
        int maxCLevel = NativeInterop.Instance.ZstdMaxCLevel;

        // Here we assume that minCLevel is negative and maxCLevel is positive and that the
        // interval is uniformly distributed between 0 and 100
        if (qualityLevel is < 0 or > 100)
        {
            throw new ArgumentException("invalid compression-quality");
        }

        int level;
        if (qualityLevel >= 50)
        {
            level = Convert.ToInt32(((qualityLevel - 50f) / 50f) * (maxCLevel - 1)) + 1;
        }
        else
        {
            level = Convert.ToInt32((qualityLevel / 49f) * (Math.Abs(minCLevel) - 1)) + minCLevel;
        }

        // Clamping keeps the result inside whatever native range minCLevel and maxCLevel report.
        if (level < minCLevel)
        {
            level = minCLevel;
        }
        else if (level > maxCLevel)
        {
            level = maxCLevel;
        }

        return level;
    }

    private static int GetPreprocessingModeFromOptionsPropBag(IReadOnlyDictionary<string, object> options)
    {
        // A present key whose value is not a string is ignored and gives mode 0. Any string other
        // than HighLowByteUnpacking throws.
        if (options.TryGetValue("PreprocessingMode", out object? modeAsObject))
        {
            if (modeAsObject is string mode)
            {
#pragma warning disable S1871
                if (mode == "HighLowByteUnpacking")
                {
                    return 0x01;
                }
                else
                {
                    throw new ArgumentException("Invalid options property-bag, unknown PreProcessingMode.");
                }
#pragma warning restore S1871
            }
        }

        return 0x00;
    }
}
