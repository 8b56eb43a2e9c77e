/*
 * Lazily holds a document's custom storage items and, before a save, hands the document to each
 * item that implements IPrepareSave so it can write its own attachment.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

public class CustomStorage : IPrepareSave
{
    private CustomStorageItemCollection storageItems;

    public CustomStorage()
    {
    }

    public CustomStorageItemCollection StorageItems
    {
        get
        {
            if (storageItems == null)
            {
                storageItems = new CustomStorageItemCollection();
            }

            return storageItems;
        }
    }

    public void PrepareSave(DocumentBase document)
    {
        // Reads the field, not the property, so a save never allocates an unused empty collection.
        if (storageItems != null)
        {
            foreach (var item in StorageItems)
            {
                var ps = item as IPrepareSave;
                if (ps != null)
                {
                    ps.PrepareSave(document);
                }
            }
        }
    }
}
