using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    internal partial class GradientMagnitudeRecursiveGaussianFilter
    {
        /// <summary>The gradient magnitude of the image smoothed by a Gaussian of Sigma pixels.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.GradientMagnitudeEdgeDetectionID,
                new DiameterMinMaxProcessingSettings { Diameter = KernelSize.SigmaToSize(Sigma), Minimum = double.NaN, Maximum = double.NaN });
        }
    }
}
