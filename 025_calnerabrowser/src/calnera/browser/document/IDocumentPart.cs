using System;

namespace calnera.browser
{
    /// <summary>
    /// Data another part keeps with a document (an object store, a cache): the document tells it
    /// when it is saved, closed and when restore points are made, restored or deleted.
    /// </summary>
    public interface IDocumentPart
    {
        bool IsDirty { get; }

        event EventHandler IsDirtyChanged;

        void OnSave(Document document);

        void OnClose(Document document, bool deleteOnClose, IProgress<string> progress);

        void OnRestorePointRestore(Document document, long restorePointId);

        void OnRestorePointCreate(Document document, long restorePointId);

        void OnRestorePointDelete(Document document, long restorePointId);
    }
}
