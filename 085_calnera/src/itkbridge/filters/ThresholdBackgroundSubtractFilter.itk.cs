using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class ThresholdBackgroundSubtractFilter
    {
        /// <summary>
        /// The background of each channel, the automatic threshold of its histogram of
        /// HistogramBins bins, subtracted from its pixels.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            ItkFilterReference* reference = ItkFilterReference.Create(ImageToImageIdentifiers.SubtractScalarFilterID);
            ItkFilterReference.Get(reference).SettingsOfData = pixels => new IProcessingSettings[]
            {
                new ScalarProcessingSettings { Scalar = core.ThresholdCalculation.Calculate(Calculator, pixels, HistogramBins) }
            };
            return reference;
        }
    }
}
