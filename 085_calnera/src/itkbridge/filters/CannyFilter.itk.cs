using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class CannyFilter
    {
        /// <summary>
        /// Canny edges of the image smoothed by a Gaussian of the variance, with the hysteresis
        /// thresholds LowerThreshold and UpperThreshold (of the gradient magnitude).
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.CannyEdgeDetectionID,
                new CannyEdgeDetectionSettings { Diameter = KernelSize.SigmaToSize(Math.Sqrt(GaussianVariance)), LowerThreshold = LowerThreshold, UpperThreshold = UpperThreshold, Minimum = double.NaN, Maximum = double.NaN });
        }
    }
}
