using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters;

internal partial class MedianFilter
{
    /// <summary>The median of the pixels within Radius of each pixel: a window 2 Radius + 1 pixels wide.</summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.Create(ImageToImageIdentifiers.MedianDenoisingFilterID, new MedianDenoisingSettings { Diameter = 2 * Radius + 1, Rank = 0.5 });
    }
}
