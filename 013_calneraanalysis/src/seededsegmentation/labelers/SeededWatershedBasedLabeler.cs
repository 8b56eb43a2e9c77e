/*
 * Wraps SeededIntensityBasedLabeler with watershed-specific settings: each property reads and
 * writes the SeededWatershedBasedSegmentationSettings that the constructor stores in m_settings,
 * so the properties depend on that object being in place. A setter writes the setting and calls
 * CleanProcessingPropertiesBuffer only when the value actually changes, so assigning the stored
 * value again keeps the cached processing properties. The preview reports the first layer as
 * thresholded at Threshold, and the work estimate is nonzero only for step 4.
 */
using System;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.seededsegmentation.labelers
{
    public class SeededWatershedBasedLabeler : SeededIntensityBasedLabeler
    {
        public double MaximumDistance
        {
            get => (m_settings as SeededWatershedBasedSegmentationSettings).MaximumDistance;
            set
            {
                // This is an exact comparison: setting 2.0 when 2.0 is already stored changes
                // nothing and keeps the buffer.
                if (MaximumDistance != value)
                {
                    (m_settings as SeededWatershedBasedSegmentationSettings).MaximumDistance = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double Threshold
        {
            get => (m_settings as SeededWatershedBasedSegmentationSettings).Threshold;
            set
            {
                if (Threshold != value)
                {
                    (m_settings as SeededWatershedBasedSegmentationSettings).Threshold = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool MaskSeeds
        {
            get => (m_settings as SeededWatershedBasedSegmentationSettings).MaskSeeds;
            set
            {
                // PrepareRegionGrowing turns this off after its threshold pass for the growing
                // run; the region growing sets it back once that run is over.
                if (MaskSeeds != value)
                {
                    (m_settings as SeededWatershedBasedSegmentationSettings).MaskSeeds = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool LowContrastBorders
        {
            get => (m_settings as SeededWatershedBasedSegmentationSettings).LowContrastBorders;
            set
            {
                if (LowContrastBorders != value)
                {
                    (m_settings as SeededWatershedBasedSegmentationSettings).LowContrastBorders = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public SeededWatershedBasedLabeler(string id)
            : base(id)
        {
            // This replaces whatever settings the base constructor left, so the property casts
            // above find this type.
            m_settings = new SeededWatershedBasedSegmentationSettings();
        }

        public override PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                // Edits the first entry of the base array in place, so the base must return at
                // least one layer; a Threshold of 12.7 is passed on as 12.7f.
                PreviewLayerDescription[] descriptionsBase = base.PreviewLayerDescriptions;
                descriptionsBase[0].Type = PreviewLayerType.Thresholded;
                descriptionsBase[0].AdditionalInformation = new ThresholdInformation() { LowerThreshold = (float)Threshold };
                return descriptionsBase;
            }
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            switch (step)
            {
                // Only step 4 carries work, five units, whatever the extent; every other step
                // counts as zero.
                case 4:
                    return 5.0f;
                default:
                    return 0;
            }
        }
    }
}
