/*
 * Registers a deprecated variant of the intensity threshold segmenter under its own operation id.
 * It behaves like the base operation, except that the constructor turns off the
 * CheckConnectivityLast setting.
 */
using calnera.analysis.core;
using calnera.analysis.design;

namespace calnera.analysis.segmentation.operations
{
    [Operation("calnera.analysis.segmentation.DeprecatedIntensityThreshold", Name = "Intensity Threshold Segmenter", ShortName = "Intensity Threshold", CategoryId = "operation.category.segmentation", HelpId = 1036, IsDeprecatedOperation = true)]
    public class DeprecatedIntensityThresholdSegmentationOperation : IntensityThresholdSegmentationOperation
    {
        public const string DEPRECATED_ID = "calnera.analysis.segmentation.DeprecatedIntensityThreshold";

        public DeprecatedIntensityThresholdSegmentationOperation(
          OperationDescriptor descriptor)
          : base(descriptor)
        {
            // This is the only difference from the base operation, so the deprecated id keeps its
            // own setting value while sharing all other behaviour.
            this.m_settings.CheckConnectivityLast = false;
        }
    }
}
