using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.threshold;

/// <summary>
/// The simple threshold filter applies a simple threshold.
/// </summary>
public class SimpleThresholdFilter : ImageToImageFilter
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "Simple";

    /// <summary>
    /// Create a new simple threshold filter.
    /// </summary>
    public SimpleThresholdFilter() : base(ImageToImageIdentifiers.ThresholdFilterID)
    {
        // The default threshold is 127, keeping bright objects and clamping.
        m_settings = new SimpleThresholdSettings
        {
            Threshold = 127,
            Above = true,
            Binarize = false
        };
    }

    /// <summary>
    /// Gets or sets the threshold value.
    /// </summary>
    public double Threshold
    {
        get
        {
            return (m_settings as SimpleThresholdSettings).Threshold;
        }
        set
        {
            if (Threshold != value)
            {
                (m_settings as SimpleThresholdSettings).Threshold = value;
                // A change drops the buffered processing properties. Setting the same value leaves
                // them in place.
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
            return (m_settings as SimpleThresholdSettings).Above;
        }
        set
        {
            if (BrightObjects != value)
            {
                (m_settings as SimpleThresholdSettings).Above = value;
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
            return (m_settings as SimpleThresholdSettings).Binarize;
        }
        set
        {
            if (Binarize != value)
            {
                (m_settings as SimpleThresholdSettings).Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <inheritdoc/>
    protected override IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
    {
        var settings = m_settings as SimpleThresholdSettings;
        // The single value becomes a one-sided range and the other side is NaN. Above keeps values
        // from Threshold upward, otherwise values up to Threshold.
        if (settings.Above)
        {
            return [new ThresholdBinarizerSettings { MinimumThreshold = settings.Threshold, MaximumThreshold = double.NaN, Binarize = settings.Binarize }];
        }
        else
        {
            return [new ThresholdBinarizerSettings { MinimumThreshold = double.NaN, MaximumThreshold = settings.Threshold, Binarize = settings.Binarize }];
        }
    }

    #region Class SimpleThresholdSettings

    private class SimpleThresholdSettings : IProcessingSettings
    {
        public double Threshold;
        public bool Above;
        public bool Binarize;
    }

    #endregion Class SimpleThresholdSettings
}
