using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    internal partial class CurvatureAnisotropicDiffusionFilter
    {
        /// <summary>
        /// Curvature flow smoothing of Iterations steps of TimeStep, the method the program's
        /// pipeline upgrade gives this filter (diameter twice the iterations, time step times 8).
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.CurvatureFlowDiffusionDenoisingFilterID,
                new CurvatureFlowDenoisingSettings { Diameter = 2 * Iterations, TimeStep = 8 * TimeStep });
        }
    }
}
