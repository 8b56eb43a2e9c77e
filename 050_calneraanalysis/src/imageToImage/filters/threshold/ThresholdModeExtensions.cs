namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// Provides extensions for handling <see cref="ThresholdMode"/> options.
/// </summary>
public static class ThresholdModeExtensions
{
    /// <summary>
    /// The default threshold mode option.
    /// </summary>
    public const ThresholdMode DefaultOption = ThresholdMode.Clamp;

    /// <summary>
    /// Gets all the available threshold mode ids.
    /// </summary>
    public static readonly object[] ThresholdIds = [ThresholdMode.Filter, ThresholdMode.Clamp, ThresholdMode.Binarize];

    /// <summary>
    /// Gets all the available threshold mode names.
    /// </summary>
    public static readonly string[] ThresholdNames = ["Filter range", "Clamp range", "Binarize range"];
}
