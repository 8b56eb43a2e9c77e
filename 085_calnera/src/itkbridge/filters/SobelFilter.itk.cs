using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class SobelFilter
    {
        /// <summary>The gradient magnitude of the image, in pixels.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.SobelEdgeDetectionID, ProcessingSettings.Empty);
        }
    }
}
