using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters;

internal partial class MultiplyFilter
{
    /// <summary>Each pixel times FactorValue.</summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.Create(ImageToImageIdentifiers.MultiplyScalarFilterID, new ScalarProcessingSettings { Scalar = FactorValue });
    }
}
