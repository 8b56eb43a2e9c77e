using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    partial class SelfComplementaryTopHatTransformFilter
    {
        /// <summary>
        /// the closing minus the opening (bright and dark details), over an ellipse (a box when UseBox) of RadiusX by RadiusY pixels.
        /// </summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            return MorphologyReference.Create(processing.settings.MorphologyFilter.PreserveDarkAndBright, RadiusX, RadiusY, UseBox);
        }
    }
}
