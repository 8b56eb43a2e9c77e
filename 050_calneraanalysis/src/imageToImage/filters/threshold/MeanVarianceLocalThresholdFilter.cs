namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// Thinning 0.55 maps to a denoising factor of 0.1, with a minimum signal strength of 10.
/// </summary>
public class MeanVarianceLocalThresholdFilter :
    MeanVarianceLocalThresholdFilterBase
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "MeanVarianceLocal";

    public MeanVarianceLocalThresholdFilter() :
        base(0.55, 10)
    {
    }
}
