using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Base class for image document attachments, provides de/serialization helper methods.
/// </summary>
public abstract class CustomStorageItem : IXPersistable, IPrepareSave
{
    private readonly string name;

    /// <summary>
    /// Reads document data from the attachment storage.
    /// </summary>
    public abstract void LoadFromXml(IXStorage st);

    /// <summary>
    /// Writes document data into the attachment storage.
    /// </summary>
    public abstract void SaveToXml(IXStorage st);

    protected CustomStorageItem(string storageName)
    {
        this.name = storageName;
    }

    /// <summary>
    /// Gets the name of the current attachment storage.
    /// </summary>
    public string Name { get { return name; } }

    /// <summary>
    /// Returns whether data should be saved into the attachment.
    /// </summary>
    public abstract bool HasData { get; }

    /// <summary>
    /// Initializes instance properties with document attachment data.
    /// </summary>
    /// <param name="imageDocument">Document to read the attachment from.</param>
    public void InitializeFrom(ImageDocument imageDocument)
    {
        // Attachment content is loaded first; any item already registered under the same
        // attachment name is then replaced by this instance, so the collection holds one item per
        // name.
        IXStorage storage = GetAttachmentAsStorage(imageDocument);
        if (storage != null)
        {
            LoadFromXml(storage);
        }

        var newItem = imageDocument.CustomStorage.StorageItems.Find(GetAttachmentName());
        if (newItem != null)
        {
            imageDocument.CustomStorage.StorageItems.Remove(newItem);
        }

        // Added even when no attachment exists, so the item is saved with the document later.
        imageDocument.CustomStorage.StorageItems.Add(this);
    }

    /// <summary>
    /// Stores current instance property data into document attachment.
    /// </summary>
    /// <param name="document">Target document.</param>
    public void PrepareSave(DocumentBase document)
    {
        AddToAttachments(document as ImageDocument);
    }

    protected static CustomStorageItem CreateFromDocument(ImageDocument document, string name, Type storageType, CustomStorageItem newItem)
    {
        if (document == null)
        {
            throw new ArgumentNullException(nameof(document));
        }

        CustomStorageItem item = document.CustomStorage.StorageItems.Find(name);

        // A found item of another type under the same name is not reused; the supplied new item is
        // initialized and registered in its place.
        if (item == null || item.GetType() != storageType)
        {
            item = newItem;
            item.InitializeFrom(document);
        }

        return item;
    }

    /// <summary>
    /// Gets the name of the attachment holding this storage item.
    /// </summary>
    protected virtual string GetAttachmentName()
    {
        return Name;
    }

    /// <summary>
    /// Gets attachment data for this instance. 
    /// </summary>
    /// <param name="imageDocument">Document to query for attachment.</param>
    protected virtual BinaryData GetAttachmentData(ImageDocument imageDocument)
    {
        if (imageDocument == null)
        {
            return null;
        }

        string attachmentName = GetAttachmentName();

        // Returns null when the document has no attachment of that name.
        BinaryData data = imageDocument.Attachments.Find(attachmentName);

        return data;
    }

    /// <summary>
    /// Gets attachment data for current instance as XStorage (contains serialized instance properties).
    /// </summary>
    /// <param name="imageDocument">Document that should contain attachment data.</param>
    protected virtual IXStorage GetAttachmentAsStorage(ImageDocument imageDocument)
    {
        BinaryData data = GetAttachmentData(imageDocument);

        if (data == null)
        {
            return null;
        }

        // Unreadable or malformed attachment content is treated like a missing attachment, leaving
        // properties at their defaults.
        try
        {
            var xml = data.GetString();
            if (!string.IsNullOrEmpty(xml))
            {
                var storage = XStorage.Parse(xml);
                return storage;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void AddToAttachments(ImageDocument imageDocument)
    {
        if (imageDocument == null)
        {
            return;
        }

        try
        {
            string attachmentName = GetAttachmentName();

            BinaryData existing = imageDocument.Attachments.Find(attachmentName);

            // The old attachment is always removed first, so an item without data removes its
            // attachment on save.
            if (existing != null)
            {
                imageDocument.Attachments.Remove(existing);
                existing.SafeDispose();
            }

            if (HasData)
            {
                var xml = new XStorage(attachmentName);

                SaveToXml(xml);

                // The attachment is named like the XStorage root so GetAttachmentData finds it on
                // the next load.
                var data = new BinaryData();
                data.Name = attachmentName;
                data.SetData(xml.ToString());

                imageDocument.Attachments.Add(data);
            }
        }
        catch
        {
            throw;
        }
    }
}
