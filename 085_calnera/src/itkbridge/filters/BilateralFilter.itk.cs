using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class BilateralFilter
    {
        /// <summary>
        /// Each pixel the mean of its neighbours weighted by a Gaussian of their distance
        /// (DomainSigma pixels) and of their intensity difference (RangeSigma).
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.BilateralDenoisingFilterID,
                new BilateralDenoisingSettings { Diameter = KernelSize.SigmaToSize(DomainSigma), IntensityRange = RangeSigma });
        }
    }
}
