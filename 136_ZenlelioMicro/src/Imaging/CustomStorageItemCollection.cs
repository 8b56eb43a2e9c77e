namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Provides CustomStorageItem collection.
/// </summary>
public class CustomStorageItemCollection : FreezableObservableCollection<CustomStorageItem>
{
    public CustomStorageItemCollection() : base()
    {
    }

    /// <summary>
    /// Finds item in collection based on storage name.
    /// </summary>
    /// <param name="name">Item name.</param>
    public CustomStorageItem Find(string name)
    {
        foreach (CustomStorageItem item in this)
        {
            // Returns the first match only; null entries are skipped.
            if (item != null && item.Name == name)
            {
                return item;
            }
        }

        return null;
    }
}
