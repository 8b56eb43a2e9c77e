/*
 * Helpers that reach a document's object stores. GetStore returns the factory for the analysis or
 * spatial store, or for a given storage type. SetDirty marks that store's document part as dirty.
 * A null document returns null or does nothing, and SetDirty also does nothing when the document
 * has no part for that type.
 */
using calnera.browser;
using calnera.browser.image;

namespace calnera.objectstore.commands
{
    public static class DocumentObjectStore
    {
        public static calnera.objectstore.IObjectStoreFactory GetStore(Document document, bool useAnalysisStore)
        {
            if (document == null)
                return null;

            // true picks the analysis store, false the spatial store.
            return document.GetObjectStoreFactory(useAnalysisStore ? DocumentStorageType.AnalysisStore : DocumentStorageType.SpatialStore);
        }

        public static calnera.objectstore.IObjectStoreFactory GetStore(Document document, DocumentStorageType storageType)
        {
            if (document == null)
                return null;

            return document.GetObjectStoreFactory(storageType);
        }

        public static void SetDirty(Document document, DocumentStorageType storageType)
        {
            if (document == null)
                return;
            // may be null
            IObjectStoreDocumentPart doc = document.GetObjectStoreDocumentPart(storageType);
            doc?.SetDirty();
        }
    }
}
