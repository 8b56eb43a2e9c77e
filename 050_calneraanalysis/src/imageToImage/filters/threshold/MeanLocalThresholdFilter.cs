namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// Mean-only variant: thinning 0.5 maps to a denoising factor of 0, and the minimum signal strength
/// is 0.
/// </summary>
public class MeanLocalThresholdFilter :
    MeanVarianceLocalThresholdFilterBase
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "MeanLocal";

    public MeanLocalThresholdFilter() :
        base(0.5, 0)
    {
    }
}
