/*
 * Declares the parameter bags handed to processing objects. Each one implements
 * IProcessingSettings, either directly or through a small base such as DiameterProcessingSettings,
 * RadiusProcessingSettings, MinMaxProcessingSettings, ThresholdSettings or
 * ConnectedSegmentationSettings, so a derived type also carries its base's values. The types hold
 * data with no validation. HistogramSettings.FromExtrema is the only method; it derives a bin
 * count from measured extrema and the pixel type. ProcessingSettings.Empty is a shared instance
 * that carries no values.
 */
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.settings;

/// <summary>
/// Holds an operation, a second-input kind with its Constant, and a rescale mode with offset,
/// factor and range bounds. No member checks another, so values that do not apply to the chosen
/// enums are simply ignored here.
/// </summary>
public class ChannelMathSettings : IProcessingSettings
{
    public CalculationType CalculationType { get; set; }

    public InputType Input2Type { get; set; }

    public double Constant { get; set; }

    public RescaleType RescaleType { get; set; }

    public double RescaleOffset { get; set; }

    public double RescaleFactor { get; set; }

    public double RescaleMinimum { get; set; }

    public double RescaleMaximum { get; set; }
}

/// <summary>
/// Uses the same second-input pattern as ChannelMathSettings, with a Shift in place of the rescale
/// values.
/// </summary>
public class SubtractionSettings : IProcessingSettings
{
    public SubtractionType SubtractionType { get; set; }

    public InputType Input2Type { get; set; }

    public double Constant { get; set; }

    public double Shift { get; set; }
}

public class RestrictedDistanceMapSettings : IProcessingSettings
{
    public bool InsideIsPositive { get; set; }

    public double MaxDistance { get; set; }

    public double BackgroundThreshold { get; set; }
}

/// <summary>
/// Describes histogram binning as a value range plus a bin count. FromExtrema fills all three
/// fields.
/// </summary>
public class HistogramSettings : IProcessingSettings
{
    public double Minimum;
    public double Maximum;
    public int NumberOfBins;

    /// <summary>
    /// 2 &lt;&lt; 15 equals 65536, the same value as the Math.Pow(2, 16) cap below. Float32 images
    /// therefore always get 65536 bins, whatever their range.
    /// </summary>
    public static HistogramSettings FromExtrema(Extrema extrema, PixelType pixelType)
    {
        // If the image is a float type, use a default number of bins
        var numberOfBins = 2 << 15;

        // Other pixel types get one bin per integer step of the range, capped at 65536 and never
        // fewer than 1. For example, 0..255 gives 256 bins, 0..100000 is capped at 65536, and a
        // reversed range like 5..2 gives -2, which is raised to 1. The int cast truncates after
        // clamping, so 0.5..3.2 gives 3.7 and then 3 bins.
        if (pixelType != PixelType.Float32)
        {
            // else calculate the number of bins relative to the min and max values
            numberOfBins = (int)Math.Max(1, Math.Min(Math.Pow(2, 16), extrema.Maximum - extrema.Minimum + 1));
        }

        // Minimum and Maximum are copied unchanged from the extrema; only NumberOfBins is derived.
        return new HistogramSettings
        {
            Minimum = extrema.Minimum, Maximum = extrema.Maximum, NumberOfBins = numberOfBins
        };
    }
}

public class GradientMagnitudeQuantileSettings : IProcessingSettings
{
    public double Diameter { get; set; }

    public double LowerQuantile { get; set; }

    public double UpperQuantile { get; set; }
}

/// <summary>
/// This type is distinct from AdvancedNormalizationSettings further down, which holds the same four
/// values as properties plus an inherited Diameter. Neither type can stand in for the other.
/// </summary>
public class AdvanceNormalizationSettings : IProcessingSettings
{
    public double DataMinimum;

    public double DataMaximum;

    public double LOGMinimum;

    public double LOGMaximum;
}

/// <summary>
/// Adds two flags, as public fields, to the Diameter inherited from DiameterProcessingSettings.
/// </summary>
public class LOGRangeAndEvaluatorSettings : DiameterProcessingSettings
{
    public bool EvaluateRangeOnly;

    public bool UseExponentialNormalization;
}

/// <summary>
/// The Diameter comes from the base class; the feature, threshold and normalize flag are declared
/// here.
/// </summary>
public class Texture2DSettings : DiameterProcessingSettings
{
    public Texture2DFeatureType Feature { get; set; }

    public double Threshold { get; set; }

    public bool Normalize { get; set; }
}

public class InnerSphereSettings : IProcessingSettings
{
    public double CenterX;

    public double CenterY;

    public double CenterZ;
}

/// <summary>
/// Inherits Diameter from DiameterProcessingSettings and adds the polarity, denoising and
/// signal-strength values used for binarizing.
/// </summary>
public class MeanVarianceLocalThresholdBinarizerSettings : DiameterProcessingSettings
{
    public bool BrightObjects { get; set; }

    public double DenoisingFactor { get; set; }

    public double MinimumSignalStrength { get; set; }

    public bool Binarize { get; set; }
}

public class MembraneEnhancementSettings : IProcessingSettings
{
    public double MembraneWidth { get; set; }

    public double MaxGapSize { get; set; }

    public double DataMinimum { get; set; }

    public double DataMaximum { get; set; }

    public double GlobalMinimum { get; set; }

    public double GlobalMaximum { get; set; }
}

/// <summary>
/// Sized by the inherited Radius, whereas most filters in this file take a Diameter.
/// </summary>
public class MorphologySettings : RadiusProcessingSettings
{
    public MorphologyFilter Filter { get; set; }

    public StructuringElement Shape { get; set; }
}

public class ObjectnessMeasureSettings : IProcessingSettings
{
    public double Alpha { get; set; }

    public double Beta { get; set; }

    public double Gamma { get; set; }

    public int ObjectDimension { get; set; }

    public bool BrightObjects { get; set; }

    public double MinSigma { get; set; }

    public double MaxSigma { get; set; }

    public int NumSigmaSteps { get; set; }

    public bool UseLogarithmicStepMethod { get; set; }

    public bool MaskInput { get; set; }

    public bool InvertMask { get; set; }

    public double MaskThreshold { get; set; }

    public double GlobalMinimum { get; set; }

    public double GlobalMaximum { get; set; }
}

/// <summary>
/// Adds a Binarize flag to the minimum and maximum threshold pair inherited from ThresholdSettings.
/// </summary>
public class ThresholdBinarizerSettings : ThresholdSettings
{
    public bool Binarize { get; set; }
}

/// <summary>
/// Through CurvatureFlowDenoisingSettings it also carries Diameter and TimeStep, in addition to its
/// own Conductance.
/// </summary>
public class AnisotropicDiffusionDenoisingSettings : CurvatureFlowDenoisingSettings
{
    public double Conductance { get; set; }
}

public class BilateralDenoisingSettings : DiameterProcessingSettings
{
    public double IntensityRange { get; set; }
}

public class CurvatureFlowDenoisingSettings : DiameterProcessingSettings
{
    public double TimeStep { get; set; }
}

public class MedianDenoisingSettings : DiameterProcessingSettings
{
    public double Rank { get; set; }
}

public class ParticleEnhancementDenoisingSettings : DiameterProcessingSettings
{
    public double Lambda { get; set; }
}

public class CannyEdgeDetectionSettings : DiameterProcessingSettings
{
    public double LowerThreshold { get; set; }

    public double UpperThreshold { get; set; }

    public double Minimum { get; set; }

    public double Maximum { get; set; }
}

public class ThresholdSettings : IProcessingSettings
{
    public double MinimumThreshold { get; set; }

    public double MaximumThreshold { get; set; }
}

/// <summary>
/// Minimum and Maximum come from MinMaxProcessingSettings. Diameter is declared here because that
/// base has none.
/// </summary>
public class AdaptiveHistogramNormalizationSettings : MinMaxProcessingSettings
{
    public double Sharpness { get; set; }

    public double Contrast { get; set; }

    public double Diameter { get; set; }
}

/// <summary>
/// Holds the four range values as properties and inherits Diameter, unlike the field-based
/// AdvanceNormalizationSettings.
/// </summary>
public class AdvancedNormalizationSettings : DiameterProcessingSettings
{
    public double DataMinimum { get; set; }

    public double DataMaximum { get; set; }

    public double LOGMinimum { get; set; }

    public double LOGMaximum { get; set; }
}

/// <summary>
/// Adds the range of interest and target percentiles to the Minimum and Maximum inherited from
/// MinMaxProcessingSettings.
/// </summary>
public class NormalizationSettings : MinMaxProcessingSettings
{
    public double MinimumOfInterest { get; set; }

    public double MaximumOfInterest { get; set; }

    public double TargetMinimumPercentile { get; set; }

    public double TargetMaximumPercentile { get; set; }
}

public class SigmoidSettings : MinMaxProcessingSettings
{
    public double Mean { get; set; }

    public double Difference { get; set; }
}

/// <summary>
/// The private constructor makes Empty the only instance that can exist; it carries no values.
/// </summary>
public class ProcessingSettings : IProcessingSettings
{
    public static readonly ProcessingSettings Empty = new();

    private ProcessingSettings()
    {
    }
}

public class ScalarProcessingSettings : IProcessingSettings
{
    public double Scalar { get; set; }
}

public class RadiusProcessingSettings : IProcessingSettings
{
    public double Radius { get; set; }
}

public class DiameterProcessingSettings : IProcessingSettings
{
    public double Diameter { get; set; }
}

/// <summary>
/// Adds a legacy-mode flag to the inherited Diameter.
/// </summary>
public class DiameterLegacyProcessingSettings : DiameterProcessingSettings
{
    public bool UseLegacyMode { get; set; }
}

/// <summary>
/// Adds a Minimum and Maximum pair to the inherited Diameter.
/// </summary>
public class DiameterMinMaxProcessingSettings : DiameterProcessingSettings
{
    public double Minimum { get; set; }

    public double Maximum { get; set; }
}

public class MinMaxProcessingSettings : IProcessingSettings
{
    public double Minimum { get; set; }

    public double Maximum { get; set; }
}

/// <summary>
/// Combines the connectivity and threshold pair inherited from ThresholdSegmentationSettings with
/// the Seeds array that ISeededSegmentationSettings requires. Seeds stays null until it is
/// assigned.
/// </summary>
public class SeededThresholdSegmentationSettings : ThresholdSegmentationSettings, ISeededSegmentationSettings
{
    public Point[] Seeds { get; set; }
}

/// <summary>
/// The segmentation settings types after this one derive from it, so each of them carries a
/// Connectivity value.
/// </summary>
public class ConnectedSegmentationSettings : IConnectedSegmentationSettings
{
    public ConnectivityType Connectivity { get; set; }
}

public class LabelImageSegmentationSettings : ConnectedSegmentationSettings
{
    public bool SplitComponents { get; set; }
}

/// <summary>
/// Declares its own Diameter because its base is ConnectedSegmentationSettings rather than
/// DiameterProcessingSettings.
/// </summary>
public class MeanVarianceLocalThresholdSegmentationSettings : ConnectedSegmentationSettings
{
    public double Diameter { get; set; }

    public bool BrightObjects { get; set; }

    public double DenoisingFactor { get; set; }

    public double MinimumSignalStrength { get; set; }
}

/// <summary>
/// MaximumDistance is an int here, while SimpleWatershedSegmentationSettings and
/// SeededWatershedBasedSegmentationSettings declare it as a double.
/// </summary>
public class MembraneWatershedSegmentationSettings : ConnectedSegmentationSettings
{
    public int MaximumDistance { get; set; }

    public double Threshold { get; set; }

    public double Level { get; set; }
}

/// <summary>
/// Each colour channel has its own enable flag and an integer lower and upper bound, so the three
/// channels are configured independently.
/// </summary>
public class RGBThresholdSegmentationSettings : ConnectedSegmentationSettings
{
    public bool IsRedChannelEnabled { get; set; }

    public int LowerThresholdRed { get; set; }

    public int UpperThresholdRed { get; set; }

    public bool IsGreenChannelEnabled { get; set; }

    public int LowerThresholdGreen { get; set; }

    public int UpperThresholdGreen { get; set; }

    public bool IsBlueChannelEnabled { get; set; }

    public int LowerThresholdBlue { get; set; }

    public int UpperThresholdBlue { get; set; }
}

public class SimpleWatershedSegmentationSettings : ConnectedSegmentationSettings
{
    public bool ObjectBased { get; set; }

    public bool Bright { get; set; }

    public double Threshold { get; set; }

    public double MaximumDistance { get; set; }

    public bool LimitToMaxKernelRadius { get; set; }

    public double Level { get; set; }

    public double MinimumIntensity { get; set; }

    public double MaximumIntensity { get; set; }
}

/// <summary>
/// Holds a Diameter and LOG range like LOGRangeAndEvaluatorSettings, but as properties on the
/// connected-segmentation base, together with a Level and a Threshold.
/// </summary>
public class BlobFinderSegmentationSettings : ConnectedSegmentationSettings
{
    public double Level { get; set; }

    public double Diameter { get; set; }

    public double Threshold { get; set; }

    public double LOGMinimum { get; set; }

    public double LOGMaximum { get; set; }

    public bool UseExponentialNormalization { get; set; }
}

/// <summary>
/// Carries the same threshold pair as ThresholdSettings but derives from
/// ConnectedSegmentationSettings, so the two types are not interchangeable.
/// </summary>
public class ThresholdSegmentationSettings : ConnectedSegmentationSettings
{
    public double MinimumThreshold { get; set; }

    public double MaximumThreshold { get; set; }
}

public class NucleusSeedingSegmentationSettings : ConnectedSegmentationSettings
{
    public double Contrast { get; set; }

    public double Threshold { get; set; }
}

public class RGSeedingSettings : ConnectedSegmentationSettings
{
    public double MinIntensity { get; set; }

    public double MaxIntensity { get; set; }

    public bool BrightObj { get; set; }

    public double SeedDetection { get; set; }
}

/// <summary>
/// Adds seed masking and border-contrast flags to a distance and threshold pair, on top of the
/// inherited Connectivity.
/// </summary>
public class SeededWatershedBasedSegmentationSettings : ConnectedSegmentationSettings
{
    public double MaximumDistance { get; set; }

    public double Threshold { get; set; }

    public bool MaskSeeds { get; set; }

    public bool LowContrastBorders { get; set; }
}
