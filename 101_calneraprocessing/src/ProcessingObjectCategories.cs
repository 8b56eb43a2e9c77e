namespace calnera.processing;

/// <summary>
/// Contains constants for every possible image processing object type
/// </summary>
public static class ProcessingObjectCategories
{
    /// <summary>
    /// Image evaluation filter category
    /// </summary>
    public static readonly string ImageEvaluationCategory = "Image Evaluation Filters";

    /// <summary>
    /// The binary image evaluation category
    /// </summary>
    public static readonly string BinaryImageEvaluationCategory = "Binary Image Evaluation Filters";

    /// <summary>
    /// The image to image category
    /// </summary>
    public static readonly string ImageToImageCategory = "Image To Image Filters";

    /// <summary>
    /// The binary image to image category
    /// </summary>
    public static readonly string BinaryImageToImageCategory = "Binary Image To Image Filters";

    /// <summary>
    /// The multary image to image category
    /// </summary>
    public static readonly string MultaryImageToImageCategory = "Multary Image To Image Filters";

    /// <summary>
    /// The image to label category
    /// </summary>
    public static readonly string ImageToLabelCategory = "Image To Label Filters";

    /// <summary>
    /// The RGB image to label category
    /// </summary>
    public static readonly string RGBImageToLabelCategory = "RGB Image To Label Filters";

    /// <summary>
    /// The image to distance map category
    /// </summary>
    public static readonly string ImageToDistanceMapCategory = "Image To Distance Map Filters";
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.ImageEvaluationCategory" />
/// category
/// </summary>
public static class ImageEvaluationIdentifiers
{
    /// <summary>
    /// Extrema evaluation id
    /// </summary>
    public static readonly string ExtremaEvaluatorID = "calnera.processing.ExtremaEvaluator";

    /// <summary>
    /// Statistics evaluation id
    /// </summary>
    public static readonly string StatisticsEvaluatorID = "calnera.processing.StatisticsEvaluator";

    /// <summary>
    /// Histogram evaluation id
    /// </summary>
    public static readonly string HistogramEvaluatorID = "calnera.processing.HistogramEvaluator";

    /// <summary>
    /// Seeding histogram evaluation id
    /// </summary>
    public static readonly string SeedingHistogramEvaluatorID = "calnera.processing.SeedingHistogramEvaluator";

    /// <summary>
    /// Oriented bounding box evaluation id
    /// </summary>
    public static readonly string OrientedBoundingBoxEvaluatorId = "calnera.processing.OrientedBoundingBoxEvaluator";

    /// <summary>
    /// Texture 2d evaluation id
    /// </summary>
    public static readonly string Texture2DEvaluatorId = "calnera.processing.Texture2DEvaluator";

    /// <summary>
    /// Inner sphere evaluation id
    /// </summary>
    public static readonly string InnerSphereEvaluatorId = "calnera.processing.InnerSphereEvaluator";

    /// <summary>
    /// Membrane Enhancement Filter factory evaluation kernel id
    /// </summary>
    public static readonly string MembraneEnhancementEvaluatorId = "calnera.processing.MembraneEnhancementEvaluator";

    /// <summary>
    /// Objectness Measure Evaluator factory evaluation kernel id
    /// </summary>
    public static readonly string ObjectnessMeasureEvaluatorId = "calnera.processing.ObjectnessMeasureEvaluator";

    /// <summary>
    /// Canny edge detection evaluator id
    /// </summary>
    public static readonly string CannyEdgeDetectionEvaluatorID = "calnera.processing.CannyEdgeDetectionEvaluator";

    /// <summary>
    /// Gradient Magnitude Evaluator factory evaluation kernel id
    /// </summary>
    public static readonly string GradientMagnitudeEvaluatorID =
        "calnera.processing.evaluation.GradientMagnitude";

    /// <summary>
    /// Advanced Normalization Filter factory evaluation kernel id
    /// </summary>
    public static readonly string AdvancedNormalizationID =
        "calnera.processing.evaluation.AdvancedNormalization";

    /// <summary>
    /// LOGRangeAndThreshold Filter factory evaluation kernel id
    /// </summary>
    public static readonly string LOGRangeAndThresholdEvaluatorID =
        "calnera.processing.evaluation.LOGRangeAndThreshold";

    /// <summary>
    /// Gradient Magnitude Quantile Evaluator factory evaluation kernel id
    /// </summary>
    public static readonly string GradientMagnitudeQuantileEvaluatorID =
        "calnera.processing.GradientMagnitudeQuantileEvaluator";
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.BinaryImageEvaluationCategory" />
/// category
/// </summary>
public static class BinaryImageEvaluationIdentifiers
{
    /// <summary>
    /// Channel math evaluation id
    /// </summary>
    public static readonly string ChannelMathEvaluatorID = "calnera.processing.ChannelMathEvaluator";
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.ImageToDistanceMapCategory" />
/// category
/// </summary>
public static class ImageToDistanceMapIdentifiers
{
    /// <summary>
    /// Signed Maurer distance map filter id
    /// </summary>
    public static string SignedMaurerDistanceMapFilterID = "calnera.processing.SignedMaurerDistanceMapFilter";
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.ImageToImageCategory" />
/// category
/// </summary>
public static class ImageToImageIdentifiers
{
    /// <summary>
    /// Mean variance local threshold binarizer filter id
    /// </summary>
    public static readonly string MeanVarianceLocalThresholdFilterID =
        "calnera.processing.imagetoimage.MeanVarianceLocalThreshold";

    /// <summary>
    /// Membrane Enhancement filter ID
    /// </summary>
    public static readonly string MembraneEnhancementFilterId = "calnera.processing.MembraneEnhancementFilter";

    /// <summary>
    /// Morphology image filter id
    /// </summary>
    public static readonly string MorphologyFiltedId = "calnera.processing.imagetoimage.Morphology";

    /// <summary>
    /// Objectness measure filter ID
    /// </summary>
    public static readonly string ObjectnessMeasureFilterId = "calnera.processing.ObjectnessMeasureFilter";

    /// <summary>
    /// Restricted distance filter ID
    /// </summary>
    public static readonly string RestrictedDistanceFilterId = "calnera.processing.RestrictedDistanceFilter";

    /// <summary>
    /// Texture 2D filter ID
    /// </summary>
    public static readonly string Texture2DFilterId = "calnera.processing.Texture2DFilter";

    /// <summary>
    /// Threshold filter id
    /// </summary>
    public static readonly string ThresholdFilterID = "calnera.processing.ThresholdFilter";

    #region Denoising Filter

    /// <summary>
    /// Bilateral denoising filter id
    /// </summary>
    public static readonly string BilateralDenoisingFilterID = "calnera.processing.BilateralDenoisingFilter";

    /// <summary>
    /// Curvature anisotropic diffusion filter id
    /// </summary>
    public static readonly string CurvatureAnisotropicDiffusionDenoisingFilterID =
        "calnera.processing.CurvatureAnisotropicDiffusionDenoisingFilter";

    /// <summary>
    /// Curvature flow filter id
    /// </summary>
    public static readonly string CurvatureFlowDiffusionDenoisingFilterID =
        "calnera.processing.CurvatureFlowDiffusionDenoisingFilter";

    /// <summary>
    /// Discrete gaussian denoising filter
    /// </summary>
    public static readonly string DiscreteGaussianDenoisingFilterID =
        "calnera.processing.DiscreteGaussianDenoisingFilter";

    /// <summary>
    /// Gradient anisotropic diffusion denoising filter id
    /// </summary>
    public static readonly string GradientAnisotropicDiffusionDenoisingFilterID =
        "calnera.processing.GradientAnisotropicDiffusionDenoisingFilter";

    /// <summary>
    /// Mean denoising filter id
    /// </summary>
    public static readonly string MeanDenoisingFilterID = "calnera.processing.MeanDenoisingFilter";

    /// <summary>
    /// Median denoising filter id
    /// </summary>
    public static readonly string MedianDenoisingFilterID = "calnera.processing.MedianDenoisingFilter";

    /// <summary>
    /// Particle enhancement denoising filter id
    /// </summary>
    public static readonly string ParticleEnhancementDenoisingFilterID =
        "calnera.processing.ParticleEnhancementDenoisingFilter";

    #endregion

    #region Edge Detection Filter

    /// <summary>
    /// Canny edge detection filter id
    /// </summary>
    public static readonly string CannyEdgeDetectionID = "calnera.processing.CannyEdgeDetection";

    /// <summary>
    /// Gradient magnitude edge detection filter id
    /// </summary>
    public static readonly string GradientMagnitudeEdgeDetectionID =
        "calnera.processing.edgedetection.GradientMagnitude";

    /// <summary>
    /// Sobel edge detection filter id
    /// </summary>
    public static readonly string SobelEdgeDetectionID = "calnera.processing.SobelEdgeDetection";

    #endregion

    #region Math Image Filter

    /// <summary>
    /// Identifier for adding a scalar to every pixel. Like every identifier here, the string is the
    /// registry key, so it must stay unique and must not change once settings refer to it.
    /// </summary>
    public static readonly string AddScalarFilterID = "calnera.processing.AddScalarFilter";

    /// <summary>
    /// Identifier for the clamp filter, which limits pixel values to a range.
    /// </summary>
    public static readonly string ClampFilterID = "calnera.processing.ClampFilter";

    /// <summary>
    /// Identifier for dividing every pixel by a scalar.
    /// </summary>
    public static readonly string DivideScalarFilterID = "calnera.processing.DivideScalarFilter";

    /// <summary>
    /// Identifier for the intensity inversion filter.
    /// </summary>
    public static readonly string InvertFilterID = "calnera.processing.InvertFilter";

    /// <summary>
    /// Identifier for multiplying every pixel by a scalar. The registry keeps the first descriptor
    /// added under a given string, so any other constant with the same text resolves to the same
    /// entry.
    /// </summary>
    public static readonly string MultiplyScalarFilterID = "calnera.processing.MultiplyScalarFilter";

    /// <summary>
    /// Sigmoid filter id
    /// </summary>
    public static readonly string SigmoidFilterID = "calnera.processing.imagetoimage.Sigmoid";

    /// <summary>
    /// Identifier for subtracting a scalar from every pixel. It is looked up by its string value,
    /// not by the field name, so the lookup follows whatever text is assigned here.
    /// </summary>
    public static readonly string SubtractScalarFilterID = "calnera.processing.SubtractScalarFilter";

    #endregion

    #region Normalization Image Filter

    /// <summary>
    /// Identifier for adaptive histogram normalization. Its settings come from
    /// AdaptiveHistogramNormalizationSettings.
    /// </summary>
    public static readonly string AdaptiveHistogramNormalizationFilterID =
        "calnera.processing.normalization.AdaptiveHistogram";

    /// <summary>
    /// Identifier for the advanced normalization image filter. This is a different string from
    /// ImageEvaluationIdentifiers.AdvancedNormalizationID, so the filter and the evaluator are
    /// registered separately.
    /// </summary>
    public static readonly string AdvancedNormalizationFilterID = "calnera.processing.normalization.Advanced";

    /// <summary>
    /// Identifier for simple normalization.
    /// </summary>
    public static readonly string SimpleNormalizationFilterID = "calnera.processing.normalization.Simple";

    /// <summary>
    /// Identifier for normalization driven by a range of interest and target percentiles.
    /// </summary>
    public static readonly string NormalizationFilterID = "calnera.processing.normalization.Normalization";

    #endregion
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.BinaryImageToImageCategory" />
/// category
/// </summary>
public static class BinaryImageToImageIdentifiers
{
    /// <summary>
    /// Identifier for channel math on two inputs. It is a different string from the channel math
    /// evaluator id.
    /// </summary>
    public static readonly string ChannelMathFilterID = "calnera.processing.ChannelMathFilter";

    /// <summary>
    /// Identifier for subtracting a second input from the first. Its settings come from
    /// SubtractionSettings.
    /// </summary>
    public static readonly string SubtractionFilterID = "calnera.processing.binaryimagetoimage.Subtraction";
}

/// <summary>
/// Contains constants for every possible image processing object
/// that can be assigned to the
/// <see cref="ProcessingObjectCategories.MultaryImageToImageCategory" />
/// category
/// </summary>
public static class MultaryImageToImageIdentifiers
{
    /// <summary>
    /// Identifier for averaging several input images into one. ProcessingProvider registers this
    /// descriptor.
    /// </summary>
    public static readonly string AvgFilterID = "calnera.processing.multaryimagetoimage.avg";
}

/// <summary>
/// Contains constants for every segmentation object that produces a label image from a single
/// intensity image.
/// </summary>
public static class ImageSegmentationIdentifiers
{
    /// <summary>
    /// Mean variance local threshold segmentation filter id
    /// </summary>
    public static readonly string MeanVarianceLocalThresholdSegmentationFilterID =
        "calnera.processing.imagetolabel.MeanVarianceLocalThreshold";

    /// <summary>
    /// Identifier for watershed segmentation on membrane-stained images.
    /// </summary>
    public static readonly string MembraneWatershedSegmentationFilterID =
        "calnera.processing.MembraneWatershedSegmentationFilter";

    /// <summary>
    /// Simple watershed segmentation filter id
    /// </summary>
    public static readonly string SimpleWatershedSegmentationFilterID =
        "calnera.processing.SimpleWatershedSegmentationFilter";

    /// <summary>
    /// Blob finder segmentation filter id
    /// </summary>
    public static readonly string BlobFinderSegmentationFilterID =
        "calnera.processing.segmentation.BlobFinderSegmentationFilter";

    /// <summary>
    /// Threshold segmentation filter id
    /// </summary>
    public static readonly string
        ThresholdSegmentationFilterID = "calnera.processing.ThresholdSegmentationFilter";

    /// <summary>
    /// Label image segmentation filter id
    /// </summary>
    public static readonly string LabelImageSegmentationFilterID =
        "calnera.processing.LabelImageSegmentationFilter";

    /// <summary>
    /// Nucleus seeding segmentation filter id
    /// </summary>
    public static readonly string NucleusSeedingSegmentationFilterID =
        "calnera.processing.NucleusSeedingSegmentationFilter";

    /// <summary>
    /// Membrane seeding segmentation filter id
    /// </summary>
    public static readonly string
        MembraneSeedingSegmentationFilterID = "calnera.processing.MembraneSeedingSegmentationFilter";

    /// <summary>
    /// Seeded threshold segmentation filter id
    /// </summary>
    public static readonly string
        SeededThresholdSegmentationFilterID = "calnera.processing.SeededThresholdSegmentationFilter";
}

/// <summary>
/// Contains identifiers for segmentation steps that also take seed points.
/// </summary>
public static class SeededImageSegmentationIdentifiers
{
    /// <summary>
    /// Identifier for watershed segmentation grown from seeds.
    /// </summary>
    public static readonly string SeededWatershedSegmentationFilterID =
        "calnera.processing.SeededWatershedSegmentationFilter";

    /// <summary>
    /// Identifier for membrane watershed segmentation grown from seeds.
    /// </summary>
    public static readonly string SeededMembraneWatershedSegmentationFilterID =
        "calnera.processing.SeededMembraneWatershedSegmentationFilter";
}

/// <summary>
/// Contains constants for every possible image processing object that can be assigned to the
/// <see cref="ProcessingObjectCategories.RGBImageToLabelCategory" />
/// category
/// </summary>
public static class RGBImageSegmentationIdentifiers
{
    /// <summary>
    /// RGB image threshold segmentation filter id
    /// </summary>
    public static readonly string RGBThresholdSegmentationFilterID =
        "calnera.processing.RGBThresholdSegmentationFilter";
}
