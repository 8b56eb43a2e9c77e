/*
 * Intensity inversion filter with no parameters; its only own logic decides how the output color
 * range is adapted.
 */
using calnera.analysis.imageProcessing.filters;

namespace calnera.analysis.imageToImage.filters.intensity
{
    public class InvertIntensityFilter : FullIntensityRangeImageToImageFilter
    {
        /// <summary>
        /// Keeps the color range unchanged (None) when MaintainColorRange is set, and requests
        /// Custom adaptation otherwise.
        /// </summary>
        public override ColorRangeAdaptationMode ColorRangeAdaptation
        {
            get
            {
                if (MaintainColorRange)
                {
                    return ColorRangeAdaptationMode.None;
                }

                return ColorRangeAdaptationMode.Custom;
            }
        }

        public InvertIntensityFilter()
            : base(calnera.processing.ImageToImageIdentifiers.InvertFilterID)
        {
            m_settings = calnera.processing.settings.ProcessingSettings.Empty;
        }
    }
}
