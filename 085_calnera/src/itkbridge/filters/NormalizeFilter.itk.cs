using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters;

internal partial class NormalizeFilter
{
    /// <summary>
    /// The intensities stretched from their minimum and maximum to the range of the pixel type:
    /// the simple normalization the program's pipeline upgrade gives this filter.
    /// </summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.Create(ImageToImageIdentifiers.SimpleNormalizationFilterID,
            new MinMaxProcessingSettings { Minimum = double.NegativeInfinity, Maximum = double.PositiveInfinity });
    }
}
