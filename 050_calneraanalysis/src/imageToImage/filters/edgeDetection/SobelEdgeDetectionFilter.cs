/*
 * Sobel edge detection filter with no adjustable parameters; its settings are
 * ProcessingSettings.Empty.
 */
namespace calnera.analysis.imageToImage.filters.edgeDetection
{
    public class SobelEdgeDetectionFilter : FullIntensityRangeImageToImageFilter
    {
        public SobelEdgeDetectionFilter()
            : base(calnera.processing.ImageToImageIdentifiers.SobelEdgeDetectionID)
        {
            m_settings = calnera.processing.settings.ProcessingSettings.Empty;
        }
    }
}
