/*
 * Implements a local adaptive histogram normalization filter whose kernel diameter, sharpness and
 * contrast are stored in one AdaptiveHistogramNormalizationSettings object held in m_settings.
 * Configure checks these values against the pixel size of the extent. Evaluate runs the extrema
 * evaluator on the voxel storage and returns an Extrema array. GetProcessingSettings turns an
 * Extrema array like that one into one settings copy per entry, adding its minimum and maximum.
 * Each property setter clears the processing properties buffer when the value actually changes.
 */
using calnera.units;
using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.normalization;

/// <summary>
/// The adaptive histogram normalization filter applies a (local) adaptive histogram normalization.
/// </summary>
public class AdaptiveHistogramNormalizationFilter : FullIntensityRangePreparationImageToImageFilter<Extrema>
{
    /// <summary>
    /// The maximum allowed kernel size.
    /// </summary>
    public const int MaxKernelSize = 255;

    /// <summary>
    /// Creates a new instance of the <see cref="AdaptiveHistogramNormalizationFilter"/> class.
    /// </summary>
    public AdaptiveHistogramNormalizationFilter() : base(ImageToImageIdentifiers.AdaptiveHistogramNormalizationFilterID)
    {
        // Minimum and Maximum are not set here; GetProcessingSettings fills them in on each new
        // copy it builds, and leaves this object unchanged.
        m_settings = new AdaptiveHistogramNormalizationSettings
        {
            Diameter = 5.0,
            Sharpness = 0.0,
            Contrast = 0.0
        };
    }

    #region Properties

    /// <summary>
    /// Gets or sets the diameter of the kernel.
    /// </summary>
    public double Diameter
    {
        get
        {
            var settings = m_settings as AdaptiveHistogramNormalizationSettings;
            return settings.Diameter;
        }
        set
        {
            // The setter compares with the current value first, so assigning the same diameter
            // again does not clear the processing properties buffer.
            if (Diameter != value)
            {
                var settings = m_settings as AdaptiveHistogramNormalizationSettings;
                settings.Diameter = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets the sharpness.
    /// </summary>
    public double Sharpness
    {
        get
        {
            var settings = m_settings as AdaptiveHistogramNormalizationSettings;
            return settings.Sharpness;
        }
        set
        {
            // The same change check as for Diameter applies here.
            if (Sharpness != value)
            {
                var settings = m_settings as AdaptiveHistogramNormalizationSettings;
                settings.Sharpness = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Gets or sets the contrast.
    /// </summary>
    public double Contrast
    {
        get
        {
            var settings = m_settings as AdaptiveHistogramNormalizationSettings;
            return settings.Contrast;
        }
        set
        {
            if (Contrast != value)
            {
                var settings = m_settings as AdaptiveHistogramNormalizationSettings;
                settings.Contrast = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    #endregion Properties

    /// <inheritdoc/>
    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // The limits come from the finest pixel axis. For example, with X = 0.5, Y = 0.4 and Z =
        // 2.0, min is 0.4 in both 2D and 3D, so the allowed diameter runs from 0.4 to 255 × 0.4 =
        // 102.
        double min = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
        if (runsIn3D)
        {
            min = Math.Min(min, extent.PixelSize.Z);
        }
        double maxDiameter = MaxKernelSize * min;

        // Both limits use the same units as the pixel size, and the messages format them as
        // micrometers.
        if (Diameter > maxDiameter)
        {
            return OperationResult.Error("Diameter has to be equal to or less than " + Length.Micrometers(maxDiameter).AsUnitValue().StringValue);
        }

        if (Diameter < min)
        {
            return OperationResult.Error("Diameter has to be at least " + Length.Micrometers(min).AsUnitValue().StringValue);
        }

        // Contrast and sharpness are fractions from 0 to 1, with both ends allowed; the messages
        // show them as percentages.
        if (Contrast < 0.0 || Contrast > 1.0)
        {
            return OperationResult.Error("Contrast has to be between 0 and 100 %.");
        }
        if (Sharpness < 0.0 || Sharpness > 1.0)
        {
            return OperationResult.Error("Sharpness has to be between 0 and 100 %.");
        }

        return OperationResult.Ok();
    }

    /// <inheritdoc/>
    protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, imageProcessing.processing.ProcessingFlags processingFlags, out Extrema[] evaluation, IProgressMonitor monitor)
    {
        evaluation = null;
        // The extrema evaluator receives the filter's own settings object, so it gets the current
        // diameter, sharpness and contrast along with the request.
        var evaluation2 = imageEvaluation.ImageEvaluatorUtil.Evaluate<Extrema>(new imageEvaluation.EvaluationRequest(storage, channel, extent, processingFlags)
        {
            EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
            Settings = [m_settings],
        }, monitor);

        // Cancellation is checked before the null result, so a canceled run reports Canceled
        // rather than an error.
        if (monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }
        if (evaluation2 == null)
        {
            return OperationResult.Error("Could not prepare.");
        }
        // On the cancel or error paths the out parameter stays null.
        evaluation = evaluation2;
        return utils.MonitorUtils.Result(monitor);
    }

    /// <inheritdoc/>
    protected override IProcessingSettings[] GetProcessingSettings(Extrema[] evaluation, PixelSize pixelSize, PixelType pixelType)
    {
        var settings = m_settings as AdaptiveHistogramNormalizationSettings;

        // Without an evaluation, one settings object is returned with NaN for Minimum and Maximum.
        if (evaluation == null)
        {
            return
                [
                    new AdaptiveHistogramNormalizationSettings
                {
                    Sharpness = settings.Sharpness,
                    Contrast = settings.Contrast,
                    Diameter = settings.Diameter,
                    Minimum = double.NaN,
                    Maximum = double.NaN
                }
                ];
        }

        // Each Extrema entry gives one settings object in the same order, all with the same user
        // parameters.
        return evaluation.Select(e =>
        {
            return new AdaptiveHistogramNormalizationSettings
            {
                Sharpness = settings.Sharpness,
                Contrast = settings.Contrast,
                Diameter = settings.Diameter,
                Minimum = e.Minimum,
                Maximum = e.Maximum
            };
        }).ToArray();
    }
}
