/*
 * Normalizes intensities using statistics of the image, keeping a band of a chosen number of
 * standard deviations around the mean. Evaluate gets Statistics from the statistics evaluator.
 * GetProcessingSettings turns each entry into NormalizationSettings that hold the full range and
 * the band of interest. The user options live in a private MeanVarianceSettings object held in
 * m_settings, and changing either option clears the processing properties buffer.
 */
using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.normalization;

/// <summary>
/// The mean variance normalization filter applies a mean variance normalization.
/// </summary>
public class MeanVarianceNormalizationFilter : FullIntensityRangePreparationImageToImageFilter<Statistics>
{
    /// <summary>
    /// Creates a new instance of the <see cref="MeanVarianceNormalizationFilter"/> class.
    /// </summary>
    public MeanVarianceNormalizationFilter() : base(
        ImageToImageIdentifiers.NormalizationFilterID)
    {
        // The defaults keep two standard deviations on each side of the mean and do not keep
        // outliers.
        m_settings = new MeanVarianceSettings() { NumberOfVariancesToMaintain = 2, MaintainOutliers = false };
    }

    #region Properties

    /// <summary>
    /// Gets or sets the minimum variance we maintain.
    /// </summary>
    public int NumberOfVariancesToMaintain
    {
        get
        {
            return (m_settings as MeanVarianceSettings).NumberOfVariancesToMaintain;
        }
        set
        {
            // The buffer is cleared only on a real change.
            if (NumberOfVariancesToMaintain != value)
            {
                (m_settings as MeanVarianceSettings).NumberOfVariancesToMaintain = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether we maintain the outliers above the maximum variance or clip them.
    /// </summary>
    public bool MaintainOutliers
    {
        get
        {
            return (m_settings as MeanVarianceSettings).MaintainOutliers;
        }
        set
        {
            if (MaintainOutliers != value)
            {
                (m_settings as MeanVarianceSettings).MaintainOutliers = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    #endregion Properties

    /// <inheritdoc/>
    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // This is the only check, and it does not depend on the extent or the pixel size.
        if (NumberOfVariancesToMaintain <= 0)
        {
            return OperationResult.Error("# Variances has to be larger than 0.");
        }

        return OperationResult.Ok();
    }

    /// <inheritdoc/>
    protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, imageProcessing.processing.ProcessingFlags processingFlags, out Statistics[] evaluation, IProgressMonitor monitor)
    {
        evaluation = null;
        // The statistics evaluator receives the private settings object as its settings.
        var evaluation2 = imageEvaluation.ImageEvaluatorUtil.Evaluate<Statistics>(new(storage, channel, extent, processingFlags)
        {
            EvaluatorId = ImageEvaluationIdentifiers.StatisticsEvaluatorID,
            Settings = [m_settings],
        }, monitor);

        if (monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }
        if (evaluation2 == null)
        {
            return OperationResult.Error("Could not prepare.");
        }
        evaluation = evaluation2;
        return utils.MonitorUtils.Result(monitor);
    }

    /// <inheritdoc/>
    protected override IProcessingSettings[] GetProcessingSettings(Statistics[] evaluation, PixelSize pixelSize, PixelType pixelType)
    {
        // With no statistics, the settings cover an unbounded range with target percentiles 0 and
        // 1.
        if (evaluation == null)
        {
            return [new NormalizationSettings()
            {
                Minimum = double.NegativeInfinity,
                Maximum = double.PositiveInfinity,
                MinimumOfInterest = double.NegativeInfinity,
                MaximumOfInterest = double.PositiveInfinity,
                TargetMinimumPercentile = 0.0,
                TargetMaximumPercentile = 1.0
            }];
        }

        return evaluation.Select(
            CreateNormalizationSettings
        ).ToArray();
    }

    /// <summary>
    /// For example, mean 100, standard deviation 15 and two deviations give a band of interest from
    /// 70 to 130. With MaintainOutliers false the target percentiles are 0.0 and 1.0; with it true
    /// they are RegionMaskWorkingComplexity and 0.95.
    /// </summary>
    private NormalizationSettings CreateNormalizationSettings(Statistics e)
    {
        return new NormalizationSettings
        {
            Minimum = e.Minimum,
            Maximum = e.Maximum,
            MinimumOfInterest = e.Mean - NumberOfVariancesToMaintain * e.StandardDeviation,
            MaximumOfInterest = e.Mean + NumberOfVariancesToMaintain * e.StandardDeviation,
            TargetMinimumPercentile = MaintainOutliers ? RegionMaskWorkingComplexity : 0.0,
            TargetMaximumPercentile = MaintainOutliers ? 0.95 : 1.0
        };
    }

    /// <summary>
    /// This is the object m_settings holds, which is why the casts in the properties succeed.
    /// </summary>
    private class MeanVarianceSettings : IProcessingSettings
    {
        public int NumberOfVariancesToMaintain { get; set; } = 2;
        public bool MaintainOutliers;
    }
}
