using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Represents a collection of height maps.
/// </summary>
public class TopographyHeightMapCollection : Collection<TopographyHeightMap>
{
    /// <summary>
    /// Finds the height map with the specified id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>Returns a reference to a height map. If no height map matches the id then <i>null</i> is returned.</returns>
    public TopographyHeightMap FindId(string id)
    {
        // Returns the first match by Id with ==, or null.
        foreach (var heightMap in this)
        {
            if (heightMap.Metadata.Id == id)
            {
                return heightMap;
            }
        }

        return null;
    }
}
