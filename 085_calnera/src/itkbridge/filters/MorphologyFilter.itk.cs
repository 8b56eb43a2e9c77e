using System;
using calnera.itkadapter;
using calnera.processing;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    internal partial class MorphologyFilter
    {
        /// <summary>Erosion, dilation, opening or closing over a disc of Radius pixels.</summary>
        protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
        {
            processing.settings.MorphologyFilter filter;
            switch (Type)
            {
                case core.MorphologyType.Dilate: filter = processing.settings.MorphologyFilter.Dilation; break;
                case core.MorphologyType.Opening: filter = processing.settings.MorphologyFilter.Opening; break;
                case core.MorphologyType.Closing: filter = processing.settings.MorphologyFilter.Closing; break;
                default: filter = processing.settings.MorphologyFilter.Erosion; break;
            }
            return ItkFilterReference.Create(ImageToImageIdentifiers.MorphologyFiltedId, new MorphologySettings { Radius = Radius, Filter = filter, Shape = StructuringElement.Sphere });
        }
    }
}
