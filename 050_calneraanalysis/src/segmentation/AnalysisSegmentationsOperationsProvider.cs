/*
 * Registers this module's analysis operation types with the extension registry, grouped into
 * binary image-to-image, image-to-image and segmentation operations.
 */
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.segmentation.operations;
using calnera.analysis.imageToImage.operations;

namespace calnera.analysis.segmentation
{
    public class AnalysisSegmentationsOperationsProvider : AnalysisExtensionProvider
    {
        /// <summary>
        /// The groups are registered in this order: binary image-to-image first, then
        /// image-to-image, then segmentation.
        /// </summary>
        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
        {
            RegisterBinaryImageToImageOperations(registry);
            RegisterImageToImageOperations(registry);
            RegisterSegmentationOperations(registry);
        }

        /// <summary>
        /// Six segmentation types, including two deprecated variants registered beside their
        /// current counterparts.
        /// </summary>
        private static void RegisterSegmentationOperations(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(DeprecatedIntensityThresholdSegmentationOperation));
            registry.RegisterOperation(typeof(IntensityThresholdSegmentationOperation));
            registry.RegisterOperation(typeof(MembraneWatershedSegmentationOperation));
            registry.RegisterOperation(typeof(BlobFinderSegmentationOperation));
            registry.RegisterOperation(typeof(DeprecatedBlobFinderSegmentationOperation));
            registry.RegisterOperation(typeof(RGBThresholdSegmentationOperation));
        }

        /// <summary>
        /// Eight image-to-image operation types.
        /// </summary>
        private static void RegisterImageToImageOperations(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(DenoisingImageToImageOperation));
            registry.RegisterOperation(typeof(EdgeDetectionImageToImageOperation));
            registry.RegisterOperation(typeof(NormalizationImageToImageOperation));
            registry.RegisterOperation(typeof(ThresholdImageToImageOperation));
            registry.RegisterOperation(typeof(InvertImageToImageOperation));
            registry.RegisterOperation(typeof(MembraneEnhancementOperation));
            registry.RegisterOperation(typeof(MorphologyOperation));
            registry.RegisterOperation(typeof(ObjectnessMeasureOperation));
        }

        /// <summary>
        /// Three binary image-to-image types; the deprecated background correction is registered
        /// beside the current one.
        /// </summary>
        private static void RegisterBinaryImageToImageOperations(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(ImageMathOperation));
            registry.RegisterOperation(typeof(BackgroundCorrectionOperation));
            registry.RegisterOperation(typeof(DeprecatedBackgroundCorrectionOperation));
        }
    }
}
