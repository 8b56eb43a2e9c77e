using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters;

internal partial class LocalThresholdFilter
{
    /// <summary>
    /// Bright objects above the local mean plus K local standard deviations plus Offset, within
    /// Radius: the mean-variance local threshold the program's pipeline upgrade gives this filter
    /// (diameter twice the radius, thinning (K + 1) / 2).
    /// </summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.Create(ImageToImageIdentifiers.MeanVarianceLocalThresholdFilterID,
            new MeanVarianceLocalThresholdBinarizerSettings { Diameter = 2 * Radius, DenoisingFactor = 0.5 * (K + 1), MinimumSignalStrength = Offset, BrightObjects = true, Binarize = Binary });
    }
}
