/*
 * Thresholds images automatically from their histograms. Evaluate builds histograms for the
 * requested extent and computes one Threshold per histogram with the selected histogram method,
 * which is Otsu by default. GetProcessingSettings then turns each Threshold into
 * ThresholdBinarizerSettings that keep values above or below it. The BrightObjects property is
 * stored as the Above flag, and every setter clears the processing buffer on change.
 */
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage.filters.threshold;

public class AutoThresholdFilter :
    PreparationImageToImageFilter<Threshold>
{
    /// <summary>Method id of this filter in the threshold operation settings.</summary>
    public const string FilterID = "Auto";

    public AutoThresholdFilter() :
        base(ImageToImageIdentifiers.ThresholdFilterID)
    {
        m_settings = new AutoThresholdSettings
        {
            ThresholdType = HistogramThresholdType.Otsu,
            Above = true,
            Binarize = false
        };
    }

    /// <summary>
    /// Private settings holder that carries only the chosen method and flags. The actual bounds go
    /// into ThresholdBinarizerSettings.
    /// </summary>
    private class AutoThresholdSettings :
        IProcessingSettings
    {
        public HistogramThresholdType ThresholdType;
        public bool Above;
        public bool Binarize;
    }

    #region Filter Processing Properties

    public HistogramThresholdType ThresholdType
    {
        get => (m_settings as AutoThresholdSettings)!.ThresholdType;
        set
        {
            if (ThresholdType != value)
            {
                (m_settings as AutoThresholdSettings)!.ThresholdType = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool BrightObjects
    {
        get => (m_settings as AutoThresholdSettings)!.Above;
        set
        {
            if (BrightObjects != value)
            {
                (m_settings as AutoThresholdSettings)!.Above = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool Binarize
    {
        get => (m_settings as AutoThresholdSettings)!.Binarize;
        set
        {
            if (Binarize != value)
            {
                (m_settings as AutoThresholdSettings)!.Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    #endregion

    protected override OperationResult Evaluate(
        VoxelStorage storage,
        Extent extent,
        ChannelIdentifier channel,
        ProcessingFlags processingFlags,
        out Threshold[] evaluation,
        IProgressMonitor monitor)
    {
        evaluation = null;
        
        // Two units of progress are started, and the histogram pass consumes one of them through
        // its sub-monitor.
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

        // Produces one Threshold per histogram in histogram order, so the settings built later
        // line up with the histograms.
        evaluation = histograms.Select(h =>
        {
            var threshold = HistogramThresholder.Compute(ThresholdType, h, monitor);

            return new Threshold
            {
                Value = threshold
            };
        }).ToArray();

        monitor.Done();

        // Returns the monitor's result rather than a fixed Ok.
        return monitor.Result();
    }

    protected override IProcessingSettings[] GetProcessingSettings(
        Threshold[] evaluation,
        PixelSize pixelSize,
        PixelType pixelType)
    {
        var settings = m_settings as AutoThresholdSettings;

        // With no evaluation, both bounds are NaN.
        if (evaluation == null)
        {
            return
            [
                new ThresholdBinarizerSettings
                {
                    MinimumThreshold = double.NaN,
                    MaximumThreshold = double.NaN,
                    Binarize = settings!.Binarize
                }
            ];
        }
            
        // Bright objects keep values from the threshold upward, with NaN as the upper bound.
        if (settings!.Above)
        {
            return evaluation.Select(e => new ThresholdBinarizerSettings
            {
                MinimumThreshold = e.Value,
                MaximumThreshold = double.NaN,
                Binarize = settings!.Binarize
            }).ToArray();
        }
        else
        {
            // Dark objects get an upper bound set below the threshold. An integer threshold of 100
            // becomes 99, and a floating-point threshold of 100 becomes 99.99, so the bound stops
            // short of the threshold value itself.
            var isFloatingPoint = pixelType.Info().IsFloatingPoint;
            return evaluation.Select(e => new ThresholdBinarizerSettings
            {
                MinimumThreshold = double.NaN,
                MaximumThreshold = isFloatingPoint ? e.Value * 0.9999 : e.Value - 1,
                Binarize = settings!.Binarize
            }).ToArray();
        }
    }
}
