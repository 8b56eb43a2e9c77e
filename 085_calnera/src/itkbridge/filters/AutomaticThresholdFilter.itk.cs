using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class AutomaticThresholdFilter
    {
        /// <summary>
        /// The threshold of each channel calculated from its histogram of HistogramBins bins;
        /// pixels from it up (ThresholdBelow: the pixels below are cut) or up to it are kept, or
        /// set to the maximum when Binary, the rest set to 0.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            double maximum = pixelType == calnera.ImageAbstraction.PixelType.UInt8 ? byte.MaxValue : ushort.MaxValue;
            ItkFilterReference* reference = ItkFilterReference.Create(ImageToImageIdentifiers.ThresholdFilterID);
            ItkFilterReference.Get(reference).SettingsOfData = pixels =>
            {
                double threshold = core.ThresholdCalculation.Calculate(Calculator, pixels, HistogramBins);
                return new IProcessingSettings[]
                {
                    ThresholdBelow
                        ? new ThresholdBinarizerSettings { MinimumThreshold = threshold, MaximumThreshold = maximum, Binarize = Binary }
                        : new ThresholdBinarizerSettings { MinimumThreshold = 0, MaximumThreshold = threshold, Binarize = Binary }
                };
            };
            return reference;
        }
    }
}
