 /*
  * Turns managed processing-settings objects into IUnmanagedSettings wrappers for ITK filters.
  * Each public ConvertSettings overload takes one family of filter ids and a settings object typed
  * only as IProcessingSettings. It switches on the id, casts the settings to the concrete class
  * that id expects, and passes it to a private overload of the same name. Each private overload
  * creates a new wrapper, copies fields across one by one, turning bools into 1 or 0 and casting
  * enums by value, and returns it. Ids that take no parameters get an EmptySettings wrapper, and
  * any id not listed in a switch throws NotImplementedException. The class keeps no state, so
  * calls may come in any order.
  */
 using System;
using calnera.processing.settings;
using Point = calnera.processing.settings.Point;

namespace calnera.processing.itk;

/// <summary>
/// Every member is static and there are no fields. The compiler picks the public overload from the
/// enum type of the first argument, and the private overload from the target type of the cast in
/// each case. Supporting a new id means adding a case to the right switch and, if its settings
/// class is new, a private copier below.
/// </summary>
internal class ItkSettingsConverter
{
    /// <summary>
    /// Distance-map family: only SignedMaurerDistanceMap is handled, and it sends just a diameter.
    /// Any other id in this enum throws NotImplementedException before the settings are touched.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkImageToDistanceMapFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkImageToDistanceMapFilterIds.SignedMaurerDistanceMap:
                // The explicit cast throws InvalidCastException if the caller passed a settings
                // object of another runtime type, so the caller must pair each id with its
                // matching settings class.
                unmanagedSettings = ConvertSettings((DiameterProcessingSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown distance map type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Evaluator family. Extrema, Statistics and OrientedBoundingBoxEvaluator never read the
    /// settings argument and return an empty wrapper, so for those ids any settings object, even
    /// null, is accepted. Every other case casts and copies, so a null or mismatched object fails
    /// there.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkImageEvaluationFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkImageEvaluationFilterIds.Extrema:
                // EmptySettings carries no fields; the filter still gets a wrapper object rather
                // than null, so every evaluator id listed here passes a settings payload of some
                // kind.
                unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.EmptySettings>();
                break;
            case ItkImageEvaluationFilterIds.Statistics:
                unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.EmptySettings>();
                break;
            case ItkImageEvaluationFilterIds.Histogram:
                unmanagedSettings = ConvertSettings((HistogramSettings)settings);
                break;
            // Like Extrema and Statistics, this evaluator takes no parameters and shares the same
            // empty payload type.
            case ItkImageEvaluationFilterIds.OrientedBoundingBoxEvaluator:
                unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.EmptySettings>();
                break;
            case ItkImageEvaluationFilterIds.InnerSphereEvaluator:
                unmanagedSettings = ConvertSettings((InnerSphereSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.Texture2DEvaluator:
                unmanagedSettings = ConvertSettings((Texture2DSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.MembraneEnhancementEvaluator:
                unmanagedSettings = ConvertSettings((MembraneEnhancementSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.ObjectnessMeasureEvaluator:
                unmanagedSettings = ConvertSettings((ObjectnessMeasureSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.Canny:
                unmanagedSettings = ConvertSettings((CannyEdgeDetectionSettings)settings);
                break;
            // The evaluator variant of GradientMagnitude sends only a diameter through
            // DiameterProcessingSettings. The image-filter variant of the same name, in the
            // image-to-image switch, expects DiameterMinMaxProcessingSettings instead, so the same
            // settings object cannot serve both.
            case ItkImageEvaluationFilterIds.GradientMagnitude:
                unmanagedSettings = ConvertSettings((DiameterProcessingSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.AdvancedNormalization:
                unmanagedSettings = ConvertSettings((AdvancedNormalizationSettings)settings);
                break;
            // The id is named LOGRangeAndThreshold, but the settings class it casts to is
            // LOGRangeAndEvaluatorSettings; the converter turns it into
            // LOGRangeAndThresholdSettings.
            case ItkImageEvaluationFilterIds.LOGRangeAndThreshold:
                unmanagedSettings = ConvertSettings((LOGRangeAndEvaluatorSettings)settings);
                break;
            // NucleusSeedingSettings are shared with the label family's NucleusSeedingSegmentation
            // id, so both produce the same payload layout.
            case ItkImageEvaluationFilterIds.NucleusSeeding:
                unmanagedSettings = ConvertSettings((NucleusSeedingSegmentationSettings)settings);
                break;
            case ItkImageEvaluationFilterIds.GradientMagnitudeQuantileEvaluator:
                unmanagedSettings = ConvertSettings((GradientMagnitudeQuantileSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown evaluator type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Binary evaluator family with a single supported id. It reuses the ChannelMathSettings
    /// copier, so its payload is identical to the ChannelMath case of the binary image-to-image
    /// switch.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkBinaryImageEvaluationFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkBinaryImageEvaluationFilterIds.ChannelMathEvaluator:
                unmanagedSettings = ConvertSettings((ChannelMathSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown binary evaluator type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Binary image-to-image family: operations that take two inputs. ChannelMath and Subtraction
    /// each have their own settings class, and both carry an input2Type and a constant.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkBinaryImageToImageFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkBinaryImageToImageFilterIds.ChannelMath:
                unmanagedSettings = ConvertSettings((ChannelMathSettings)settings);
                break;
            case ItkBinaryImageToImageFilterIds.Subtraction:
                unmanagedSettings = ConvertSettings((SubtractionSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown combination type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Largest family, covering single-input image filters. Several ids share one copier: the four
    /// scalar arithmetic ids all use ScalarProcessingSettings, and both anisotropic diffusion ids
    /// use AnisotropicDiffusionDenoisingSettings. In those shared cases the payload cannot tell the
    /// filters apart; only the id says which operation runs.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(
        ItkImageToImageFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkImageToImageFilterIds.MeanVarianceLocalThresholdFilter:
                unmanagedSettings = ConvertSettings((MeanVarianceLocalThresholdBinarizerSettings)settings);
                break;
            case ItkImageToImageFilterIds.MembraneEnhancementFilter:
                unmanagedSettings = ConvertSettings((MembraneEnhancementSettings)settings);
                break;
            case ItkImageToImageFilterIds.Morphology:
                unmanagedSettings = ConvertSettings((MorphologySettings)settings);
                break;
            case ItkImageToImageFilterIds.ObjectnessMeasureFilter:
                unmanagedSettings = ConvertSettings((ObjectnessMeasureSettings)settings);
                break;
            case ItkImageToImageFilterIds.RestrictedDistanceFilter:
                unmanagedSettings = ConvertSettings((RestrictedDistanceMapSettings)settings);
                break;
            case ItkImageToImageFilterIds.Texture2DFilter:
                unmanagedSettings = ConvertSettings((Texture2DSettings)settings);
                break;
            case ItkImageToImageFilterIds.ThresholdFilter:
                unmanagedSettings = ConvertSettings((ThresholdBinarizerSettings)settings);
                break;
            // Bilateral, the two anisotropic diffusion ids, CurvatureFlow, Median and
            // ParticleEnhancement each map to their own denoising settings class, and every one of
            // them sends a diameter.
            case ItkImageToImageFilterIds.Bilateral:
                unmanagedSettings = ConvertSettings((BilateralDenoisingSettings)settings);
                break;
            // Shares its converter with GradientAnisotropic below: conductance, diameter and time
            // step are copied the same way for both.
            case ItkImageToImageFilterIds.CurvatureAnisotropicDiffusion:
                unmanagedSettings = ConvertSettings((AnisotropicDiffusionDenoisingSettings)settings);
                break;
            case ItkImageToImageFilterIds.CurvatureFlow:
                unmanagedSettings = ConvertSettings((CurvatureFlowDenoisingSettings)settings);
                break;
            // DiscreteGaussian is the only id that uses the legacy diameter settings, which add a
            // useLegacyMode flag next to the diameter.
            case ItkImageToImageFilterIds.DiscreteGaussian:
                unmanagedSettings = ConvertSettings((DiameterLegacyProcessingSettings)settings);
                break;
            case ItkImageToImageFilterIds.GradientAnisotropic:
                unmanagedSettings = ConvertSettings((AnisotropicDiffusionDenoisingSettings)settings);
                break;
            // Mean sends just a diameter, the same payload as SignedMaurerDistanceMap and the
            // evaluator GradientMagnitude.
            case ItkImageToImageFilterIds.Mean:
                unmanagedSettings = ConvertSettings((DiameterProcessingSettings)settings);
                break;
            case ItkImageToImageFilterIds.Median:
                unmanagedSettings = ConvertSettings((MedianDenoisingSettings)settings);
                break;
            case ItkImageToImageFilterIds.ParticleEnhancement:
                unmanagedSettings = ConvertSettings((ParticleEnhancementDenoisingSettings)settings);
                break;
            case ItkImageToImageFilterIds.Canny:
                unmanagedSettings = ConvertSettings((CannyEdgeDetectionSettings)settings);
                break;
            // Here GradientMagnitude carries minimum and maximum along with the diameter, unlike
            // the evaluator case of the same name.
            case ItkImageToImageFilterIds.GradientMagnitude:
                unmanagedSettings = ConvertSettings((DiameterMinMaxProcessingSettings)settings);
                break;
            // Sobel takes no parameters, so the settings argument is ignored and may be null for
            // this id.
            case ItkImageToImageFilterIds.Sobel:
                unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.EmptySettings>();
                break;
            // AddScalar, DivideScalar, MultiplyScalar and SubtractScalar all copy one scalar
            // value; for example a scalar of 2.5 gives the same payload for each, and the id
            // decides whether it is added, divided, multiplied or subtracted.
            case ItkImageToImageFilterIds.AddScalar:
                unmanagedSettings = ConvertSettings((ScalarProcessingSettings)settings);
                break;
            // ClampFilter reuses the plain ThresholdSettings copier, so its bounds come from
            // MinimumThreshold and MaximumThreshold.
            case ItkImageToImageFilterIds.ClampFilter:
                unmanagedSettings = ConvertSettings((ThresholdSettings)settings);
                break;
            case ItkImageToImageFilterIds.DivideScalar:
                unmanagedSettings = ConvertSettings((ScalarProcessingSettings)settings);
                break;
            // Invert, like Sobel, sends an empty payload and ignores the settings argument.
            case ItkImageToImageFilterIds.Invert:
                unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.EmptySettings>();
                break;
            case ItkImageToImageFilterIds.MultiplyScalar:
                unmanagedSettings = ConvertSettings((ScalarProcessingSettings)settings);
                break;
            case ItkImageToImageFilterIds.Sigmoid:
                unmanagedSettings = ConvertSettings((SigmoidSettings)settings);
                break;
            case ItkImageToImageFilterIds.SubtractScalar:
                unmanagedSettings = ConvertSettings((ScalarProcessingSettings)settings);
                break;
            // Four normalization variants each use a different settings class. SimpleNormalization
            // needs only a minimum and maximum, while Normalization also carries ranges of
            // interest and target percentiles.
            case ItkImageToImageFilterIds.AdaptiveHistogramNormalization:
                unmanagedSettings = ConvertSettings((AdaptiveHistogramNormalizationSettings)settings);
                break;
            case ItkImageToImageFilterIds.AdvancedNormalization:
                unmanagedSettings = ConvertSettings((AdvancedNormalizationSettings)settings);
                break;
            case ItkImageToImageFilterIds.Normalization:
                unmanagedSettings = ConvertSettings((NormalizationSettings)settings);
                break;
            case ItkImageToImageFilterIds.SimpleNormalization:
                unmanagedSettings = ConvertSettings((MinMaxProcessingSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown image filter type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Label family: filters that turn an intensity image into a label image. Every copier reached
    /// from here sets a connectivity value, cast by number into
    /// ItkFilterSettings.CustomConnectivity.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkImageToLabelFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkImageToLabelFilterIds.LabelImageSegmentation:
                unmanagedSettings = ConvertSettings((LabelImageSegmentationSettings)settings);
                break;
            case ItkImageToLabelFilterIds.MeanVarianceThresholdSegmentation:
                unmanagedSettings = ConvertSettings((MeanVarianceLocalThresholdSegmentationSettings)settings);
                break;
            case ItkImageToLabelFilterIds.MembraneWatershedSegmentation:
                unmanagedSettings = ConvertSettings((MembraneWatershedSegmentationSettings)settings);
                break;
            case ItkImageToLabelFilterIds.SimpleWatershedSegmentation:
                unmanagedSettings = ConvertSettings((SimpleWatershedSegmentationSettings)settings);
                break;
            case ItkImageToLabelFilterIds.BlobFinderSegmentation:
                unmanagedSettings = ConvertSettings((BlobFinderSegmentationSettings)settings);
                break;
            case ItkImageToLabelFilterIds.ThresholdSegmentation:
                unmanagedSettings = ConvertSettings((ThresholdSegmentationSettings)settings);
                break;
            // MembraneSeedingSegmentation uses RGSeedingSettings rather than a class named after
            // the id.
            case ItkImageToLabelFilterIds.MembraneSeedingSegmentation:
                unmanagedSettings = ConvertSettings((RGSeedingSettings)settings);
                break;
            case ItkImageToLabelFilterIds.NucleusSeedingSegmentation:
                unmanagedSettings = ConvertSettings((NucleusSeedingSegmentationSettings)settings);
                break;
            // This is the only case that produces a wrapper built around an array of seed points
            // rather than a plain UnmanagedSettings<T>.
            case ItkImageToLabelFilterIds.SeededThresholdSegmentation:
                unmanagedSettings = ConvertSettings((SeededThresholdSegmentationSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown labeler type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Seeded label family. Both ids cast to SeededWatershedBasedSegmentationSettings and get the
    /// same payload, so only the id tells the plain watershed from the membrane watershed.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkSeededImageToLabelFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkSeededImageToLabelFilterIds.SeededWatershedSegmentation:
                unmanagedSettings = ConvertSettings((SeededWatershedBasedSegmentationSettings)settings);
                break;
            case ItkSeededImageToLabelFilterIds.SeededMembraneWatershedSegmentation:
                unmanagedSettings = ConvertSettings((SeededWatershedBasedSegmentationSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown labeler type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// RGB label family, with one supported id that thresholds each colour channel separately.
    /// </summary>
    public static IUnmanagedSettings? ConvertSettings(ItkRGBImageToLabelFilterIds processingId, IProcessingSettings settings)
    {
        IUnmanagedSettings? unmanagedSettings;
        switch (processingId)
        {
            case ItkRGBImageToLabelFilterIds.RGBThresholdSegmentation:
                unmanagedSettings = ConvertSettings((RGBThresholdSegmentationSettings)settings);
                break;
            default:
                throw new NotImplementedException($"Unknown rgb labeler type: {processingId}");
        }

        return unmanagedSettings;
    }

    /// <summary>
    /// Smallest payload: one diameter, copied as is. It is reached from four ids across three
    /// families.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(DiameterProcessingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.DiameterSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;

        return unmanagedSettings;
    }

    /// <summary>
    /// The managed bool becomes an int flag: true gives 1 and false gives 0.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(DiameterLegacyProcessingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.DiameterLegacySettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.useLegacyMode = settings.UseLegacyMode ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// The scalar is copied unchanged; which arithmetic it feeds is decided by the caller's id, not
    /// here.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ScalarProcessingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ScalarSettings>();
        unmanagedSettings.Value.scalar = settings.Scalar;

        return unmanagedSettings;
    }

    /// <summary>
    /// Diameter, minimum and maximum are copied as given; this method does not check that minimum
    /// is below maximum.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(DiameterMinMaxProcessingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.DiameterMinMaxSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Used only by SimpleNormalization; the two bounds pass through unchanged.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MinMaxProcessingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MinMaxSettings>();
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Threshold and distance are copied verbatim, and InsideIsPositive becomes 1 or 0 in the
    /// insideIsPositive field.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(RestrictedDistanceMapSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.RestrictedDistanceMapSettings>();
        unmanagedSettings.Value.backgroundThreshold = settings.BackgroundThreshold;
        unmanagedSettings.Value.maxDistance = settings.MaxDistance;
        unmanagedSettings.Value.insideIsPositive = settings.InsideIsPositive ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// Minimum, maximum and bin count are copied with no range check in this method, so a bin count
    /// of 0 or a minimum above the maximum reaches the payload unchanged.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(HistogramSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.HistogramSettings>();
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;
        unmanagedSettings.Value.numberOfBins = settings.NumberOfBins;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the diameter and the two quantile bounds as given; the method does not reorder or
    /// check them.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(GradientMagnitudeQuantileSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.GradientMagnitudeQuantileEvaluationSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.lowerQuantile = settings.LowerQuantile;
        unmanagedSettings.Value.upperQuantile = settings.UpperQuantile;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the three center coordinates one to one.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(InnerSphereSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.InnerSphereSettings>();
        unmanagedSettings.Value.centerX = settings.CenterX;
        unmanagedSettings.Value.centerY = settings.CenterY;
        unmanagedSettings.Value.centerZ = settings.CenterZ;

        return unmanagedSettings;
    }

    /// <summary>
    /// Two bools become int flags. For example, UseExponentialNormalization true and
    /// EvaluateRangeOnly false give 1 and 0.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(LOGRangeAndEvaluatorSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.LOGRangeAndThresholdSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.useExponentialNormalization = settings.UseExponentialNormalization ? 1 : 0;
        unmanagedSettings.Value.evaluateRangeOnly = settings.EvaluateRangeOnly ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// Two flags and three numeric fields. The source names match the target names apart from case,
    /// so each line is a direct copy.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MeanVarianceLocalThresholdBinarizerSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MeanVarianceLocalThresholdBinarizerSettings>();
        unmanagedSettings.Value.binarize = settings.Binarize ? 1 : 0;
        unmanagedSettings.Value.brightObjects = settings.BrightObjects ? 1 : 0;
        unmanagedSettings.Value.denoisingFactor = settings.DenoisingFactor;
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.minimumSignalStrength = settings.MinimumSignalStrength;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the gap size and membrane width along with two separate ranges, a data range and a
    /// global range, each as a minimum and maximum pair. The evaluator and the image-filter
    /// membrane ids both reach this method.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MembraneEnhancementSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MembraneEnhancementSettings>();
        unmanagedSettings.Value.maxGapSize = settings.MaxGapSize;
        unmanagedSettings.Value.membraneWidth = settings.MembraneWidth;
        unmanagedSettings.Value.dataMinimum = settings.DataMinimum;
        unmanagedSettings.Value.dataMaximum = settings.DataMaximum;
        unmanagedSettings.Value.globalMinimum = settings.GlobalMinimum;
        unmanagedSettings.Value.globalMaximum = settings.GlobalMaximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// The two enums are converted by numeric value, not by name. If Filter holds the value 2,
    /// filter gets whichever ItkFilterSettings.MorphologyFilter member has the value 2. The managed
    /// and native enums must therefore keep the same numbering, and this method does not check
    /// that. The same holds for Shape.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MorphologySettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MorphologySettings>();
        unmanagedSettings.Value.filter = (ItkFilterSettings.MorphologyFilter)settings.Filter;
        unmanagedSettings.Value.shape = (ItkFilterSettings.StructuringElement)settings.Shape;
        unmanagedSettings.Value.radius = settings.Radius;

        return unmanagedSettings;
    }

    /// <summary>
    /// Fourteen fields: the alpha, beta and gamma weights; the sigma range and step count; the
    /// object dimension; mask options; a global range; and five bools turned into 1 or 0 flags.
    /// Shared by the evaluator and image-filter objectness ids.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ObjectnessMeasureSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ObjectnessMeasureSettings>();
        unmanagedSettings.Value.alpha = settings.Alpha;
        unmanagedSettings.Value.beta = settings.Beta;
        unmanagedSettings.Value.brightObjects = settings.BrightObjects ? 1 : 0;
        unmanagedSettings.Value.gamma = settings.Gamma;
        unmanagedSettings.Value.invertMask = settings.InvertMask ? 1 : 0;
        unmanagedSettings.Value.maskInput = settings.MaskInput ? 1 : 0;
        unmanagedSettings.Value.maskThreshold = settings.MaskThreshold;
        unmanagedSettings.Value.maxSigma = settings.MaxSigma;
        unmanagedSettings.Value.minSigma = settings.MinSigma;
        unmanagedSettings.Value.numSigmaSteps = settings.NumSigmaSteps;
        unmanagedSettings.Value.objectDimension = settings.ObjectDimension;
        unmanagedSettings.Value.useLogarithmicStepMethod = settings.UseLogarithmicStepMethod ? 1 : 0;
        unmanagedSettings.Value.globalMinimum = settings.GlobalMinimum;
        unmanagedSettings.Value.globalMaximum = settings.GlobalMaximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Feature is cast by numeric value into ItkFilterSettings.Texture2DFeatureType, so both enums
    /// must number their members alike.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(Texture2DSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.Texture2DSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.normalize = settings.Normalize ? 1 : 0;
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.feature = (ItkFilterSettings.Texture2DFeatureType)settings.Feature;

        return unmanagedSettings;
    }

    /// <summary>
    /// The managed names MinimumThreshold and MaximumThreshold land in fields called minimum and
    /// maximum; Binarize becomes an int flag.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ThresholdBinarizerSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ThresholdBinarizerSettings>();
        unmanagedSettings.Value.minimum = settings.MinimumThreshold;
        unmanagedSettings.Value.maximum = settings.MaximumThreshold;
        unmanagedSettings.Value.binarize = settings.Binarize ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// Reached by both CurvatureAnisotropicDiffusion and GradientAnisotropic; the three values are
    /// copied unchanged.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(AnisotropicDiffusionDenoisingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.AnisotropicDiffusionDenoisingSettings>();
        unmanagedSettings.Value.conductance = settings.Conductance;
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.timeStep = settings.TimeStep;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the spatial diameter and the intensity range.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(BilateralDenoisingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.BilateralDenoisingSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.intensityRange = settings.IntensityRange;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the diameter and time step as given.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(CurvatureFlowDenoisingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.CurvatureFlowDenoisingSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.timeStep = settings.TimeStep;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the diameter and rank; no bounds are enforced here on rank.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MedianDenoisingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MedianDenoisingSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.rank = settings.Rank;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the diameter and lambda unchanged.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ParticleEnhancementDenoisingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ParticleEnhancementDenoisingSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.lambda = settings.Lambda;

        return unmanagedSettings;
    }

    /// <summary>
    /// The managed Minimum and Maximum go into the fields named globalMinimum and globalMaximum,
    /// not into minimum or maximum. Shared by both Canny ids.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(CannyEdgeDetectionSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.CannyEdgeDetectionSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.lowerThreshold = settings.LowerThreshold;
        unmanagedSettings.Value.upperThreshold = settings.UpperThreshold;
        unmanagedSettings.Value.globalMinimum = settings.Minimum;
        unmanagedSettings.Value.globalMaximum = settings.Maximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Reads the same source names as the threshold binarizer copier but has no binarize flag. It
    /// is reached only from ClampFilter.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ThresholdSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ThresholdSettings>();
        unmanagedSettings.Value.minimum = settings.MinimumThreshold;
        unmanagedSettings.Value.maximum = settings.MaximumThreshold;

        return unmanagedSettings;
    }

    /// <summary>
    /// Five values are copied one to one: contrast, sharpness, diameter and a minimum and maximum.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(AdaptiveHistogramNormalizationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.AdaptiveHistogramNormalizationSettings>();
        unmanagedSettings.Value.contrast = settings.Contrast;
        unmanagedSettings.Value.sharpness = settings.Sharpness;
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// The managed LOGMinimum and LOGMaximum map to fields spelled lOGMinimum and lOGMaximum.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(AdvancedNormalizationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.AdvancedNormalizationSettings>();
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.dataMinimum = settings.DataMinimum;
        unmanagedSettings.Value.dataMaximum = settings.DataMaximum;
        unmanagedSettings.Value.lOGMinimum = settings.LOGMinimum;
        unmanagedSettings.Value.lOGMaximum = settings.LOGMaximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Copies the value range, the range of interest and the two target percentiles, six fields in
    /// all, unchanged.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(NormalizationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.NormalizationSettings>();
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;
        unmanagedSettings.Value.minimumOfInterest = settings.MinimumOfInterest;
        unmanagedSettings.Value.maximumOfInterest = settings.MaximumOfInterest;
        unmanagedSettings.Value.targetMinimumPercentile = settings.TargetMinimumPercentile;
        unmanagedSettings.Value.targetMaximumPercentile = settings.TargetMaximumPercentile;

        return unmanagedSettings;
    }

    /// <summary>
    /// Mean and difference are copied along with the output minimum and maximum; no validation is
    /// done here.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(SigmoidSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.SigmoidSettings>();
        unmanagedSettings.Value.mean = settings.Mean;
        unmanagedSettings.Value.difference = settings.Difference;
        unmanagedSettings.Value.minimum = settings.Minimum;
        unmanagedSettings.Value.maximum = settings.Maximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Three enums, calculation type, second-input type and rescale type, are cast by numeric
    /// value. The constant and four rescale numbers are copied directly. Used by both the binary
    /// evaluator and the binary image filter.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ChannelMathSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ChannelMathSettings>();
        unmanagedSettings.Value.calculationType = (ItkFilterSettings.CalculationType)settings.CalculationType;
        unmanagedSettings.Value.input2Type = (ItkFilterSettings.InputType)settings.Input2Type;
        unmanagedSettings.Value.constant = settings.Constant;
        unmanagedSettings.Value.rescaleType = (ItkFilterSettings.RescaleType)settings.RescaleType;
        unmanagedSettings.Value.rescaleOffset = settings.RescaleOffset;
        unmanagedSettings.Value.rescaleFactor = settings.RescaleFactor;
        unmanagedSettings.Value.rescaleMinimum = settings.RescaleMinimum;
        unmanagedSettings.Value.rescaleMaximum = settings.RescaleMaximum;

        return unmanagedSettings;
    }

    /// <summary>
    /// Subtraction type and second-input type are cast by value; constant and shift are copied
    /// directly.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(SubtractionSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.SubtractionSettings>();
        unmanagedSettings.Value.subtractionType = (ItkFilterSettings.SubtractionType)settings.SubtractionType;
        unmanagedSettings.Value.input2Type = (ItkFilterSettings.InputType)settings.Input2Type;
        unmanagedSettings.Value.constant = settings.Constant;
        unmanagedSettings.Value.shift = settings.Shift;

        return unmanagedSettings;
    }

    /// <summary>
    /// SplitComponents becomes 1 or 0; connectivity is cast by value into CustomConnectivity, like
    /// every label-family copier.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(LabelImageSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.LabelImageSegmentationSettings>();
        unmanagedSettings.Value.splitComponents = settings.SplitComponents ? 1 : 0;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// Like the binarizer copier above it, but with connectivity in place of a binarize flag.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MeanVarianceLocalThresholdSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MeanVarianceLocalThresholdSegmentationSettings>();
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;
        unmanagedSettings.Value.brightObjects = settings.BrightObjects ? 1 : 0;
        unmanagedSettings.Value.denoisingFactor = settings.DenoisingFactor;
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.minimumSignalStrength = settings.MinimumSignalStrength;

        return unmanagedSettings;
    }

    /// <summary>
    /// The managed class fills the native type as its name is written,
    /// MebraneWatershedSegmentationSettings; four fields are copied, with connectivity cast by
    /// value.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(MembraneWatershedSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.MebraneWatershedSegmentationSettings>();
        unmanagedSettings.Value.maximumDistance = settings.MaximumDistance;
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.level = settings.Level;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// Nine fields: three bools become 1 or 0 flags, connectivity is cast by value, and the
    /// distance, threshold, level and intensity range are copied as given.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(SimpleWatershedSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.SimpleWatershedSegmentationSettings>();
        unmanagedSettings.Value.objectBased = settings.ObjectBased ? 1 : 0;
        unmanagedSettings.Value.bright = settings.Bright ? 1 : 0;
        unmanagedSettings.Value.maximumDistance = settings.MaximumDistance;
        unmanagedSettings.Value.limitToMaxKernelRadius = settings.LimitToMaxKernelRadius ? 1 : 0;
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.level = settings.Level;
        unmanagedSettings.Value.minimumIntensity = settings.MinimumIntensity;
        unmanagedSettings.Value.maximumIntensity = settings.MaximumIntensity;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// LOGMinimum and LOGMaximum map to logMinimum and logMaximum. UseExponentialNormalization
    /// becomes an int flag.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(BlobFinderSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.BlobFinderSegmentationSettings>();
        unmanagedSettings.Value.level = settings.Level;
        unmanagedSettings.Value.logMinimum = settings.LOGMinimum;
        unmanagedSettings.Value.logMaximum = settings.LOGMaximum;
        unmanagedSettings.Value.diameter = settings.Diameter;
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;
        unmanagedSettings.Value.useExponentialNormalization = settings.UseExponentialNormalization ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// Threshold bounds come from MinimumThreshold and MaximumThreshold, as in the binarizer, plus
    /// connectivity cast by value.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(ThresholdSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.ThresholdSegmentationSettings>();
        unmanagedSettings.Value.minimum = settings.MinimumThreshold;
        unmanagedSettings.Value.maximum = settings.MaximumThreshold;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// Shared by the evaluator NucleusSeeding id and the label NucleusSeedingSegmentation id;
    /// contrast and threshold are copied, connectivity is cast.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(NucleusSeedingSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.NucleusSeedingSegmentationSettings>();
        unmanagedSettings.Value.contrast = settings.Contrast;
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;
        
        return unmanagedSettings;
    }

    /// <summary>
    /// BrightObj becomes an int flag; the intensity range and seedDetection are copied as given.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(RGSeedingSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.RGSeedingSettings>();
        unmanagedSettings.Value.brightObj = settings.BrightObj ? 1 : 0;
        unmanagedSettings.Value.minIntensity = settings.MinIntensity;
        unmanagedSettings.Value.maxIntensity = settings.MaxIntensity;
        unmanagedSettings.Value.seedDetection = settings.SeedDetection;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// The only copier whose payload holds a variable-length list. The seeds are converted into a
    /// native point array first, because the wrapper takes that array in its constructor; the
    /// scalar fields are filled only afterwards.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(SeededThresholdSegmentationSettings settings)
    {
        // The array is sized from Seeds.Length, so a null Seeds throws here. An empty Seeds gives
        // a zero-length array and the loop does not run.
        var seeds = new ItkFilterSettings.Point[settings.Seeds.Length];
        var i = 0;
        // Each managed point is copied by coordinate, and i counts up in step with the loop. For
        // seeds (1,2,3) and (4,5,6), seeds[0] gets x=1, y=2, z=3, seeds[1] gets x=4, y=5, z=6, and
        // i ends at 2.
        foreach(var point in settings.Seeds)
        {
            seeds[i++] = new ItkFilterSettings.Point { x = point.X, y = point.Y, z = point.Z };
        }

        // This wrapper is built from the seed array; the threshold range and connectivity are then
        // written into its Value just like the other payloads.
        var unmanagedSettings = new UnmanagedSeededThresholdSegmentationSettings(seeds);
        unmanagedSettings.Value.minimum= settings.MinimumThreshold;
        unmanagedSettings.Value.maximum = settings.MaximumThreshold;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }

    /// <summary>
    /// Shared by both seeded watershed ids. Two bools become 1 or 0, connectivity is cast by value,
    /// and the threshold and distance are copied.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(SeededWatershedBasedSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.SeededWatershedBasedSegmentationSettings>();
        unmanagedSettings.Value.threshold = settings.Threshold;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;
        unmanagedSettings.Value.maximumDistance = settings.MaximumDistance;
        unmanagedSettings.Value.maskSeeds = settings.MaskSeeds ? 1 : 0;
        unmanagedSettings.Value.lowContrastBorders = settings.LowContrastBorders ? 1 : 0;

        return unmanagedSettings;
    }

    /// <summary>
    /// Each of the three colour channels gets an enable flag, 1 or 0, and a lower and upper bound
    /// copied verbatim. A disabled channel still sends its bounds.
    /// </summary>
    private static IUnmanagedSettings? ConvertSettings(RGBThresholdSegmentationSettings settings)
    {
        var unmanagedSettings = new UnmanagedSettings<ItkFilterSettings.RGBThresholdSegmentationSettings>();
        unmanagedSettings.Value.isRedChannelEnabled = settings.IsRedChannelEnabled ? 1 : 0;
        unmanagedSettings.Value.lowerThresholdRed = settings.LowerThresholdRed;
        unmanagedSettings.Value.upperThresholdRed = settings.UpperThresholdRed;
        unmanagedSettings.Value.isGreenChannelEnabled = settings.IsGreenChannelEnabled ? 1 : 0;
        unmanagedSettings.Value.lowerThresholdGreen = settings.LowerThresholdGreen;
        unmanagedSettings.Value.upperThresholdGreen = settings.UpperThresholdGreen;
        unmanagedSettings.Value.isBlueChannelEnabled = settings.IsBlueChannelEnabled ? 1 : 0;
        unmanagedSettings.Value.lowerThresholdBlue = settings.LowerThresholdBlue;
        unmanagedSettings.Value.upperThresholdBlue = settings.UpperThresholdBlue;
        unmanagedSettings.Value.connectivity = (ItkFilterSettings.CustomConnectivity)settings.Connectivity;

        return unmanagedSettings;
    }
}
