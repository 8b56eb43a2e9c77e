using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Collection of editing items.
/// </summary>
public class TopographyDataItemCollection : Collection<TopographyDataItem>
{
    /// <summary>
    /// Finds the item with the specified id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>Returns a reference to a topographic item. If no item matches the id then <i>null</i> is returned.</returns>
    public TopographyDataItem FindId(string id)
    {
        // Returns the first match by Id with ==, so a null id finds an item with a null Id.
        foreach (var item in this)
        {
            if (item.Metadata.Id == id)
            {
                return item;
            }
        }

        return null;
    }
}
