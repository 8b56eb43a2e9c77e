using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// The range threshold filter applies a range threshold.
/// </summary>
public class RangeThresholdFilter : ImageToImageFilter
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "Range";

    /// <summary>
    /// Create a new range threshold filter.
    /// </summary>
    public RangeThresholdFilter() : base(ImageToImageIdentifiers.ThresholdFilterID)
    {
        // The default keeps the range 127 to 255 and clamps instead of binarizing.
        m_settings = new ThresholdBinarizerSettings
        {
            MinimumThreshold = 127,
            MaximumThreshold = 255,
            Binarize = false,
        };
    }

    #region Properties

    /// <summary>
    /// Gets or sets the lower boundary of the selected threshold range.
    /// </summary>
    public double MinimumThreshold
    {
        get
        {
            return (m_settings as ThresholdBinarizerSettings).MinimumThreshold;
        }
        set
        {
            if (MinimumThreshold != value)
            {
                (m_settings as ThresholdBinarizerSettings).MinimumThreshold = value;
                // Any change to a bound or to the mode drops the buffered processing properties.
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets the upper boundary of the selected threshold range.
    /// </summary>
    public double MaximumThreshold
    {
        get
        {
            return (m_settings as ThresholdBinarizerSettings).MaximumThreshold;
        }
        set
        {
            if (MaximumThreshold != value)
            {
                (m_settings as ThresholdBinarizerSettings).MaximumThreshold = value;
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
            return (m_settings as ThresholdBinarizerSettings).Binarize;
        }
        set
        {
            if (Binarize != value)
            {
                (m_settings as ThresholdBinarizerSettings).Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    #endregion Properties

    /// <inheritdoc/>
    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // Equal bounds are rejected too. The range must have a positive width, so 127 to 127
        // fails.
        if (MinimumThreshold >= MaximumThreshold)
        {
            return OperationResult.Error("Minimum threshold has to be lower than maximum threshold.");
        }

        return OperationResult.Ok();
    }
}
