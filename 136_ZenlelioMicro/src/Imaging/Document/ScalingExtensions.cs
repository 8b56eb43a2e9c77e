using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging.Document;

/// <summary>
/// Provides extension methods for <see cref="Scaling"/>.
/// </summary>
public static class ScalingExtensions
{
    /// <summary>
    /// Checks whether the scaling has an scaling item with a distance unit for the specified dimension.
    /// </summary>
    public static bool HasDistanceUnitItem(this Scaling self, ImageDimension dimension)
    {
        // The indexer is only reached when scaling exists for the dimension.
        return self.HasScalingForDimension(dimension) && self[dimension] is DistanceUnitItem;
    }
}
