using System;

namespace calnera.browser
{
    public enum DocumentLockType
    {
        Read,
        SAVE,
        MeshService
    }

    /// <summary>
    /// Keeps a document open while a job, dialog or viewer works on it: a document with a held
    /// lock does not close.
    /// </summary>
    public class DocumentLock : IDisposable
    {
        public DocumentLock(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public Document Document { get; }

        public string Label { get; set; }

        /// <summary>A reader lock lets other readers work on the document beside it.</summary>
        public bool ReaderOnly { get; set; }

        public DocumentLockType LockType { get; set; } = DocumentLockType.Read;

        public bool IsAcquired { get; internal set; }

        public void Acquire()
        {
            Browser.DocumentHandler.Acquire(this);
        }

        public void Release()
        {
            Browser.DocumentHandler.Release(this);
        }

        public void Dispose()
        {
            if (IsAcquired)
            {
                Release();
            }
        }

        public override string ToString()
        {
            return Label ?? base.ToString();
        }
    }

    /// <summary>The lock a viewer holds on the document it shows.</summary>
    public partial class ViewerDocumentLock : DocumentLock
    {
        public ViewerDocumentLock(ViewerContext viewerContext) : base(viewerContext.getDocument())
        {
            ViewerContext = viewerContext;
            ReaderOnly = true;
            Label = "Viewer";
        }

        public ViewerContext ViewerContext { get; }
    }
}
