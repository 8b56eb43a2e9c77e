using calnera.browser.image;
using calnera.objectstore;

namespace calnera.browser
{
    /// <summary>A document part that holds one object store of the document.</summary>
    public interface IObjectStoreDocumentPart : IDocumentPart
    {
        DocumentStorageType StorageType { get; }

        IObjectStoreFactory Factory { get; }

        /// <summary>Marks the store as changed, so the document needs saving.</summary>
        void SetDirty();
    }
}
