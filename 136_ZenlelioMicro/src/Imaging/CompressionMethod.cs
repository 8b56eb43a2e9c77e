namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Indicates the compression method.
/// </summary>
public sealed class CompressionMethod
{
    /// <summary>
    /// Jpeg compression.
    /// </summary>
    public const string Jpg = "Jpg";

    /// <summary>
    /// JpegXr compression.
    /// </summary>
    public const string JpegXr = "JpgXr";

    /// <summary>
    /// No compression.
    /// </summary>
    public const string Uncompressed = "Uncompressed";

    /// <summary>
    /// Zstd0 compression.
    /// </summary>
    public const string Zstd0 = "Zstd0";

    /// <summary>
    /// Zstd1 compression.
    /// </summary>
    public const string Zstd1 = "Zstd1";
}
