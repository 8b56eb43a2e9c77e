using calnera.itkadapter;

namespace calnera.itkbridge.filters;

partial class GrayscaleFillHoleFilter
{
    /// <summary>Dark holes not connected to the border filled up to their rim (8-connected when isConnected).</summary>
    protected override unsafe ItkFilterReference* createFilterReference(calnera.ImageAbstraction.PixelType pixelType, uint dimension)
    {
        return ItkFilterReference.CreateAdapterFilter("GrayscaleFillHole", new double[] { isConnected ? 1 : 0 });
    }
}
