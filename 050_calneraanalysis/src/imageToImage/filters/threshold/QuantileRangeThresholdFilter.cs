/*
 * Thresholds images to the range between two histogram quantiles. Configure checks that the lower
 * and upper quantiles are ordered fractions within 0..1. Evaluate builds histograms for the extent
 * and turns each into an Extrema holding the values at those quantiles. GetProcessingSettings
 * passes each Extrema on as the lower and upper bounds of ThresholdBinarizerSettings. With the
 * defaults of 0.5 and 1.0, the range runs from the median to the top of the histogram.
 */
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using calnera.analysis.utils;

namespace calnera.analysis.imageToImage.filters.threshold;

public class QuantileRangeThresholdFilter :
    PreparationImageToImageFilter<Extrema>
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "QuantileRange";

    public QuantileRangeThresholdFilter() :
        base(ImageToImageIdentifiers.ThresholdFilterID)
    {
        m_settings = new QuantileRangeThresholdSettings
        {
            LowerQuantile = 0.5,
            UpperQuantile = 1.0,
            Binarize = false
        };
    }

    /// <summary>
    /// Private holder of the quantile fractions and the binarize flag; the bounds in data units are
    /// produced per histogram during Evaluate.
    /// </summary>
    private class QuantileRangeThresholdSettings :
        IProcessingSettings
    {
        public double LowerQuantile;
        public double UpperQuantile;
        public bool Binarize;
    }

    #region Filter Processing Properties
    
    public double LowerQuantile
    {
        get => (m_settings as QuantileRangeThresholdSettings)!.LowerQuantile;
        set
        {
            if (LowerQuantile != value)
            {
                (m_settings as QuantileRangeThresholdSettings)!.LowerQuantile = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public double UpperQuantile
    {
        get => (m_settings as QuantileRangeThresholdSettings)!.UpperQuantile;
        set
        {
            if (UpperQuantile != value)
            {
                (m_settings as QuantileRangeThresholdSettings)!.UpperQuantile = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool Binarize
    {
        get => (m_settings as QuantileRangeThresholdSettings)!.Binarize;
        set
        {
            if (Binarize != value)
            {
                (m_settings as QuantileRangeThresholdSettings)!.Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    #endregion

    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // Equal quantiles are rejected as well, so a configured range spans a nonzero fraction.
        if (LowerQuantile >= UpperQuantile)
            return OperationResult.Error("Lower percentile has to be lower than upper percentile.");

        // Quantiles are fractions that the messages show as percent, so 0.25 is 25 %. The end
        // values 0 and 1 themselves are accepted.
        if (LowerQuantile < 0)
            return OperationResult.Error("Lower percentile has to be larger than 0 %.");

        if (UpperQuantile > 1)
            return OperationResult.Error("Upper percentile has to be less than 100 %.");
        
        return OperationResult.Ok();
    }

    protected override OperationResult Evaluate(
        VoxelStorage storage,
        Extent extent,
        ChannelIdentifier channel,
        ProcessingFlags processingFlags,
        out Extrema[] evaluation,
        IProgressMonitor monitor)
    {
        evaluation = null;
        
        // Two progress units are started, and the histogram pass consumes one of them through its
        // sub-monitor.
        monitor.BeginTask(2);
        var histograms = ImageEvaluatorUtil.CalculateHistogram(
            new EvaluationRequest(
                storage,
                channel,
                extent,
                processingFlags),
            new SubProgressMonitor(monitor, 1));
        if (monitor.IsCanceled)
            return OperationResult.Canceled();
        
        if (histograms == null)
            return OperationResult.Error("Could not prepare.");

        // Each histogram yields its own Extrema, so two histograms, for example, give two ranges,
        // each taken from that histogram's values.
        evaluation = histograms.Select(h =>
        {
            var min = HistogramThresholder.ComputeQuantile(LowerQuantile, h, monitor);
            var max = HistogramThresholder.ComputeQuantile(UpperQuantile, h, monitor);

            return new Extrema
            {
                Minimum = min,
                Maximum = max
            };
        }).ToArray();

        monitor.Done();

        return monitor.Result();
    }

    protected override IProcessingSettings[] GetProcessingSettings(
        Extrema[] evaluation,
        PixelSize pixelSize,
        PixelType pixelType)
    {
        var settings = m_settings as QuantileRangeThresholdSettings;
        
        // Without an evaluation, the bounds are infinite on both sides, so every finite value lies
        // within them. The Auto filter uses NaN in the same case.
        if (evaluation == null)
        {
            return
            [
                new ThresholdBinarizerSettings
                {
                    MinimumThreshold = double.NegativeInfinity,
                    MaximumThreshold = double.PositiveInfinity,
                    Binarize = settings!.Binarize
                }
            ];
        }
        else
        {
            // Builds one settings object per Extrema, in evaluation order, each using that entry's
            // Minimum and Maximum as its bounds.
            return evaluation.Select(e => new ThresholdBinarizerSettings
            {
                MinimumThreshold = e.Minimum,
                MaximumThreshold = e.Maximum,
                Binarize = settings!.Binarize
            }).ToArray();
        }
    }
}
