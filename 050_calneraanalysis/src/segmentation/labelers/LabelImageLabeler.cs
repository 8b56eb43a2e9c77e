/*
 * Configures an intensity-based labeler for the label-image segmentation filter. Its connectivity
 * comes from the analysis preferences, and component splitting is enabled by default.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.labelers
{
    public class LabelImageLabeler : IntensityBasedLabeler
    {
        public bool SplitComponents
        { 
            get { return ((LabelImageSegmentationSettings)m_settings).SplitComponents; }
            // Only a real change writes the setting and invalidates the cached processing
            // properties, so assigning the current value keeps the cache.
            set
            {
                if (SplitComponents != value)
                {
                    ((LabelImageSegmentationSettings)m_settings).SplitComponents = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public LabelImageLabeler()
            : base(ImageSegmentationIdentifiers.LabelImageSegmentationFilterID)
        {
            m_settings = new LabelImageSegmentationSettings
            {
                Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity,
                SplitComponents = true
            };
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // All work is counted in step 4 as one unit; every other step reports none.
            if (step != 4) return 0.0; return 1;
        }
    }
}
