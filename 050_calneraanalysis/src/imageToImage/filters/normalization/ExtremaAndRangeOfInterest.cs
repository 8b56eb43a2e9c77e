namespace calnera.analysis.imageToImage.filters.normalization;

/// <summary>
/// Range of interest.
/// </summary>
public class ExtremaAndRangeOfInterest : Extrema
{
    #region field

    /// <summary>
    /// minimum of interest
    /// </summary>
    public double MinimumOfInterest;

    /// <summary>
    /// maximum of interest
    /// </summary>
    public double MaximumOfInterest;
    #endregion
}
