/*
 * Registers seven operation types with the analysis extension registry in the order listed: the
 * distance map, seeded and watershed segmentation, object math, morphology, splitting and region
 * growing.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.seededsegmentation.operations;
using calnera.analysis.segmentation.operations;
using calnera.analysis.utils;

namespace calnera.analysis.regiongrowing
{
    public class AnalysisRegionGrowingOperationProvider : AnalysisExtensionProvider
    {
        /// <summary>
        /// Each type is passed as a Type; how instances are created is left to the registry.
        /// </summary>
        public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
        {
            registry.RegisterOperation(typeof(RestrictedDistanceMapOperation));
            registry.RegisterOperation(typeof(SeededSegmentationOperation));
            registry.RegisterOperation(typeof(SimpleWatershedSegmentationOperation));
            registry.RegisterOperation(typeof(ObjectMathModificationOperation));
            registry.RegisterOperation(typeof(ObjectMorphologyOperation));
            registry.RegisterOperation(typeof(ObjectSplitOperation));
            registry.RegisterOperation(typeof(RegionGrowingOperation));
        }
    }
}
