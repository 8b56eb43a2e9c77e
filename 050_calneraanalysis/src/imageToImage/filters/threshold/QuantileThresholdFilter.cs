/*
 * Thresholds an image at a value taken from its intensity histogram at a chosen quantile. Evaluate
 * builds histograms and asks HistogramThresholder for the quantile value of each one, giving a
 * Threshold array. GetProcessingSettings turns each threshold into ThresholdBinarizerSettings,
 * used as a lower bound for bright objects or an upper bound for dark ones. The quantile, the
 * direction and the binarize option are stored in a private settings object in m_settings.
 */
using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// The quantile threshold filter applies a quantile threshold.
/// </summary>
public class QuantileThresholdFilter : PreparationImageToImageFilter<Threshold>
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "Quantile";

    /// <summary>
    /// Create a new quantile threshold filter.
    /// </summary>
    public QuantileThresholdFilter() : base(ImageToImageIdentifiers.ThresholdFilterID)
    {
        // The defaults are the 0.5 quantile, bright objects and clamping instead of binarizing.
        m_settings = new QuantileThresholdSettings
        {
            Quantile = 0.5,
            Above = true,
            Binarize = false
        };
    }

    #region Properties

    /// <summary>
    /// Gets or sets the quantile of interest.
    /// </summary>
    public double Quantile
    {
        get
        {
            return (m_settings as QuantileThresholdSettings).Quantile;
        }
        set
        {
            // The buffer is cleared only when the quantile changes.
            if (Quantile != value)
            {
                (m_settings as QuantileThresholdSettings).Quantile = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether we consider the dark or bright objects.
    /// </summary>
    public bool BrightObjects
    {
        get
        {
            // BrightObjects is stored in the Above field of the settings object.
            return (m_settings as QuantileThresholdSettings).Above;
        }
        set
        {
            if (BrightObjects != value)
            {
                (m_settings as QuantileThresholdSettings).Above = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets whether to binarize the image or to clamp it.
    /// </summary>
    public bool Binarize
    {
        get
        {
            return (m_settings as QuantileThresholdSettings).Binarize;
        }
        set
        {
            if (Binarize != value)
            {
                (m_settings as QuantileThresholdSettings).Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    #endregion Properties

    /// <inheritdoc/>
    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // The quantile is a fraction from 0 to 1 with both ends accepted, even though the messages
        // talk about percentages.
        if (Quantile < 0.0)
        {
            return OperationResult.Error("Percentile has to be larger than 0 %.");
        }
        else if (Quantile > 1.0)
        {
            return OperationResult.Error("Percentile has to be less than 100 %.");
        }

        return OperationResult.Ok();
    }

    /// <inheritdoc/>
    protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, imageProcessing.processing.ProcessingFlags processingFlags, out Threshold[] evaluation, IProgressMonitor monitor)
    {
        evaluation = null;
        // The total work is 2 units, and histogram calculation gets 1 of them through a
        // SubProgressMonitor.
        monitor.BeginTask(2.0);

        var histograms = imageEvaluation.ImageEvaluatorUtil.CalculateHistogram(new(storage, channel, extent, processingFlags), new SubProgressMonitor(monitor, 1.0));
        if (monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }
        // The null check comes after the cancel check, so cancellation takes priority over
        // failure.
        if (histograms == null)
        {
            return OperationResult.Error("Could not prepare.");
        }

        // Each histogram gives one Threshold whose value is what ComputeQuantile returns for the
        // current Quantile.
        evaluation = histograms.Select(h =>
        {
            double value;
            value = HistogramThresholder.ComputeQuantile(Quantile, h, monitor);
            return new Threshold() { Value = value };
        }
        ).ToArray();

        // Done is called only on the success path; both early returns leave the task open.
        monitor.Done();
        return utils.MonitorUtils.Result(monitor);
    }

    /// <inheritdoc/>
    protected override IProcessingSettings[] GetProcessingSettings(Threshold[] evaluation, PixelSize pixelSize, PixelType pixelType)
    {
        var settings = m_settings as QuantileThresholdSettings;
        // With no evaluation, both bounds are NaN and only the binarize option is passed on.
        if (evaluation == null)
        {
            return [new ThresholdBinarizerSettings { MinimumThreshold = double.NaN, MaximumThreshold = double.NaN, Binarize = settings.Binarize }];
        }

        return evaluation.Select(e =>
        {
            // For example, a threshold value of 120 becomes MinimumThreshold 120 for bright
            // objects and MaximumThreshold 120 for dark ones, and the other bound is NaN.
            if (settings.Above)
            {
                return new ThresholdBinarizerSettings { MinimumThreshold = e.Value, MaximumThreshold = double.NaN, Binarize = settings.Binarize };
            }
            else
            {
                return new ThresholdBinarizerSettings { MinimumThreshold = double.NaN, MaximumThreshold = e.Value, Binarize = settings.Binarize };
            }
        }
        ).ToArray();
    }

    #region Class QuantileThresholdSettings

    /// <summary>
    /// This is the object m_settings holds, so the property casts match it.
    /// </summary>
    private class QuantileThresholdSettings : IProcessingSettings
    {
        public double Quantile;
        public bool Above;
        public bool Binarize;
    }

    #endregion Class QuantileThresholdSettings
}
