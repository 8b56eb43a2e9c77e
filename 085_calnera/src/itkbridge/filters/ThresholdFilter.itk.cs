using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class ThresholdFilter
    {
        /// <summary>
        /// Pixels from LowerThreshold to UpperThreshold are kept (or set to the maximum when
        /// Binary), all others set to 0.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.ThresholdFilterID,
                new ThresholdBinarizerSettings { MinimumThreshold = LowerThreshold, MaximumThreshold = UpperThreshold, Binarize = Binary });
        }
    }
}
