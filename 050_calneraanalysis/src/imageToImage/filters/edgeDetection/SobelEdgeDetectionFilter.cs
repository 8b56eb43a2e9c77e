namespace calnera.analysis.imageToImage.filters.edgeDetection
{
    /// <summary>
    /// Sobel edge detection has no parameters, so it uses empty settings.
    /// </summary>
    public class SobelEdgeDetectionFilter : FullIntensityRangeImageToImageFilter
    {
        public SobelEdgeDetectionFilter()
            : base(processing.ImageToImageIdentifiers.SobelEdgeDetectionID)
        {
            m_settings = processing.settings.ProcessingSettings.Empty;
        }
    }
}
