using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    internal partial class DiscreteGaussianFilter
    {
        /// <summary>A Gaussian of the filter's variance (sigma = square root of the variance, in pixels).</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.DiscreteGaussianDenoisingFilterID,
                new DiameterLegacyProcessingSettings { Diameter = KernelSize.SigmaToSize(Math.Sqrt(Variance)), UseLegacyMode = true });
        }
    }
}
