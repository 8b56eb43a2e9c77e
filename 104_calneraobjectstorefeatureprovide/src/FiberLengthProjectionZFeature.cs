using System.Buffers;

using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

/// <summary>
/// This is a simple wrapping of the feature FiberLength
/// </summary>
[GenerateIndexAccessor]
public partial record FiberLengthProjectionZFeature : IFeature
{
    /// <summary>
    /// Measured length of the fiber
    /// </summary>
    [LengthFeatureMember("FiberLength", 0)]
    public double FiberLength { get; init; }


    /// <summary>
    /// Width of the fiber
    /// </summary>
    [LengthFeatureMember("FiberWidth", 1)]
    public double FiberWidth { get; init; }
}
