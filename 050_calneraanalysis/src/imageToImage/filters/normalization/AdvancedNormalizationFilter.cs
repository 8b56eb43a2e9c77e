/*
 * Implements an advanced normalization filter that has a single user parameter, the kernel
 * diameter, kept in an AdvancedNormalizationSettings object in m_settings. Configure limits the
 * diameter by the finest pixel axis, up to 160 pixels. Evaluate asks the advanced normalization
 * evaluator for AdvancedNormalizationExtrema. GetProcessingSettings copies each entry's data and
 * LOG extrema into a new settings object together with the diameter.
 */
using calnera.units;
using calnera.processing;
using calnera.processing.settings;
namespace calnera.analysis.imageToImage.filters.normalization;

/// <summary>
/// The advanced normalization filter applies an advanced normalization.
/// </summary>
public class AdvancedNormalizationFilter : FullIntensityRangePreparationImageToImageFilter<AdvancedNormalizationExtrema>
{
    /// <summary>
    /// The maximum allowed kernel size.
    /// </summary>
    public const int MaxKernelSize = 160;

    /// <summary>
    /// Creates a new instance of the <see cref="AdvancedNormalizationFilter"/> class.
    /// </summary>
    public AdvancedNormalizationFilter() : base(ImageToImageIdentifiers.AdvancedNormalizationFilterID)
    {
        // Only Diameter is set here; the data and LOG extrema are added to the copies that
        // GetProcessingSettings builds.
        m_settings = new AdvancedNormalizationSettings { Diameter = 5.0 };
    }

    /// <summary>
    /// Gets or sets the diameter of the kernel.
    /// </summary>
    public double Diameter
    {
        get
        {
            var settings = m_settings as AdvancedNormalizationSettings;
            return settings.Diameter;
        }
        set
        {
            // The buffer is cleared only when the diameter really changes.
            if (Diameter != value)
            {
                var settings = m_settings as AdvancedNormalizationSettings;
                settings.Diameter = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <inheritdoc/>
    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        double min = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
        if (runsIn3D)
        {
            min = Math.Min(min, extent.PixelSize.Z);
        }
        // For example, with a smallest pixel size of 0.5, the diameter must lie between 0.5 and
        // 160 × 0.5 = 80.
        double maxDiameter = MaxKernelSize * min;

        if (Diameter > maxDiameter)
        {
            return OperationResult.Error("Diameter has to be equal to or less than " + Length.Micrometers(maxDiameter).AsUnitValue().StringValue);
        }

        if (Diameter < min)
        {
            return OperationResult.Error("Diameter has to be at least " + Length.Micrometers(min).AsUnitValue().StringValue);
        }
        return OperationResult.Ok();
    }

    /// <inheritdoc/>
    protected override OperationResult Evaluate(VoxelStorage storage, Extent extent, ChannelIdentifier channel, imageProcessing.processing.ProcessingFlags processingFlags, out AdvancedNormalizationExtrema[] evaluation, IProgressMonitor monitor)
    {
        evaluation = null;
        // Unlike the request alone, the evaluation flags are also set to the processing flags
        // here.
        var evaluation2 = imageEvaluation.ImageEvaluatorUtil.Evaluate<AdvancedNormalizationExtrema>(new imageEvaluation.EvaluationRequest(storage, channel, extent, processingFlags)
        {
            EvaluatorId = ImageEvaluationIdentifiers.AdvancedNormalizationID,
            Settings = [m_settings],
            EvaluationFlags = processingFlags
        }, monitor);

        // Canceled takes precedence over a null result, and evaluation stays null on both of these
        // paths.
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
    protected override IProcessingSettings[] GetProcessingSettings(AdvancedNormalizationExtrema[] evaluation, PixelSize pixelSize, PixelType pixelType)
    {
        if (evaluation == null)
        {
            // With no evaluation, all four extrema are NaN and only the diameter carries a value.
            return [new AdvancedNormalizationSettings() { DataMinimum = double.NaN, DataMaximum = double.NaN, LOGMinimum = double.NaN, LOGMaximum = double.NaN, Diameter = (m_settings as AdvancedNormalizationSettings).Diameter }];
        }

        // There is one settings object per evaluation entry, and the diameter is read from
        // m_settings for each one.
        return evaluation.Select(e =>
        {
            return new AdvancedNormalizationSettings() { DataMinimum = e.DataMinimum, DataMaximum = e.DataMaximum, LOGMinimum = e.LOGMinimum, LOGMaximum = e.LOGMaximum, Diameter = (m_settings as AdvancedNormalizationSettings).Diameter };
        }).ToArray();
    }
}
