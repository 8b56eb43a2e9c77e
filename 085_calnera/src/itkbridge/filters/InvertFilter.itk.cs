using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    internal partial class InvertFilter
    {
        /// <summary>Each pixel subtracted from the maximum of the pixel type.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return ItkFilterReference.Create(ImageToImageIdentifiers.InvertFilterID, ProcessingSettings.Empty);
        }
    }
}
