using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser
{
    public interface IDocumentHandler
    {
        event DocumentEventHandler DocumentOpened;
        event DocumentClosingEventHandler DocumentAboutToClose;
        event DocumentEventHandler DocumentClose;
        event DocumentLockEventHandler DocumentLockAdded;
        event DocumentLockEventHandler DocumentLockRemoved;

        Document getDocumentForFile(string filename, bool readOnly);
        Document createDocument(string filename, StackDescription stackDescription);
        Document createTemporaryDocument(StackDescription stackDescription);
        void releaseTemporaryDocument(Document document);
        bool closeDocument(Document document);
        bool isDocumentOpen(string filename);
        Document[] getOpenDocuments();
        Document FindDocument(IImageContainer container);
        void Acquire(DocumentLock documentLock);
        void Release(DocumentLock documentLock);
        DocumentLock[] getDocumentLocks(Document document);
    }

    /// <summary>
    /// Opens, creates and closes documents over the native image core and keeps the list of open
    /// documents and of the locks held on them. A document opened twice is the same document; a
    /// document with held locks does not close.
    /// </summary>
    public partial class DocumentHandlerImpl : IDocumentHandler
    {
        private readonly object m_sync = new object();
        private readonly List<Document> m_documents = new List<Document>();
        private readonly List<DocumentLock> m_locks = new List<DocumentLock>();

        /// <summary>
        /// Makes the image container of an opened image stack; set by the part that provides the
        /// container of the stack format. Without it documents have no container and are used
        /// through their image stack.
        /// </summary>
        public Func<ImageStackPtr, IImageContainer> ImageContainerFactory { get; set; }

        public event DocumentEventHandler DocumentOpened;
        public event DocumentClosingEventHandler DocumentAboutToClose;
        public event DocumentEventHandler DocumentClose;
        public event DocumentLockEventHandler DocumentLockAdded;
        public event DocumentLockEventHandler DocumentLockRemoved;

        public Document getDocumentForFile(string filename, bool readOnly)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }
            Document document = FindOpen(filename);
            if (document != null)
            {
                return document;
            }
            ImageStackPtr stack = DataCore.Open(Path.GetFullPath(filename), readOnly);
            return Add(new Document(stack.Filename, stack, ImageContainerFactory?.Invoke(stack)));
        }

        public Document GetDocumentForFile(string filename, bool readOnly)
        {
            return getDocumentForFile(filename, readOnly);
        }

        public Document createDocument(string filename, StackDescription stackDescription)
        {
            if (FindOpen(filename) != null)
            {
                throw new InvalidOperationException("The document " + filename + " is open.");
            }
            ImageStackPtr stack = DataCore.Create(Path.GetFullPath(filename), stackDescription);
            return Add(new Document(stack.Filename, stack, ImageContainerFactory?.Invoke(stack)) { IsNew = true });
        }

        public Document createTemporaryDocument(StackDescription stackDescription)
        {
            string filename = Path.Combine(Path.GetTempPath(), "calnera-" + Guid.NewGuid().ToString("N") + ".sis");
            ImageStackPtr stack = DataCore.Create(filename, stackDescription);
            return Add(new Document(stack.Filename, stack, ImageContainerFactory?.Invoke(stack), true));
        }

        public void releaseTemporaryDocument(Document document)
        {
            if (document.IsTemporary)
            {
                closeDocument(document);
            }
        }

        /// <summary>
        /// Closes the document unless a handler of DocumentAboutToClose cancels or a lock is
        /// still held on it afterwards (viewers let go of their lock when asked); returns whether
        /// it closed.
        /// </summary>
        public bool closeDocument(Document document)
        {
            lock (m_sync)
            {
                if (!m_documents.Contains(document))
                {
                    return false;
                }
            }
            var closing = new DocumentClosingEventArgs(document);
            DocumentAboutToClose?.Invoke(this, closing);
            if (closing.Cancel)
            {
                return false;
            }
            DocumentLock[] serviceLocks;
            lock (m_sync)
            {
                // The mesh service's lock follows the document's other locks and does not keep it open.
                if (m_locks.Any(l => l.Document == document && l.LockType != DocumentLockType.MeshService))
                {
                    return false;
                }
                m_documents.Remove(document);
                serviceLocks = m_locks.Where(l => l.Document == document).ToArray();
            }
            foreach (DocumentLock serviceLock in serviceLocks)
            {
                Release(serviceLock);
            }
            DocumentClose?.Invoke(this, new DocumentEventArgs(document));

            foreach (IDocumentPart part in document.GetDocumentParts())
            {
                part.OnClose(document, DeletesOnClose(document), null);
            }
            ImageStackPtr stack = document.TryGetImageStack();
            document.IsClosed = true;
            if (document.ImageContainer != null)
            {
                document.ImageContainer.Close();
            }
            else if (stack.NotNull)
            {
                DataCore.Close(stack);
            }
            if (DeletesOnClose(document))
            {
                File.Delete(document.FilePath);
            }
            return true;
        }

        public bool isDocumentOpen(string filename)
        {
            return FindOpen(filename) != null;
        }

        public Document[] getOpenDocuments()
        {
            lock (m_sync)
            {
                return m_documents.ToArray();
            }
        }

        public Document FindDocument(IImageContainer container)
        {
            lock (m_sync)
            {
                return m_documents.FirstOrDefault(d => d.ImageContainer != null && d.ImageContainer == container);
            }
        }

        public void Acquire(DocumentLock documentLock)
        {
            lock (m_sync)
            {
                if (!m_documents.Contains(documentLock.Document))
                {
                    throw new InvalidOperationException("The document is not open.");
                }
                if (documentLock.IsAcquired)
                {
                    return;
                }
                m_locks.Add(documentLock);
                documentLock.IsAcquired = true;
            }
            DocumentLockAdded?.Invoke(this, new DocumentLockEventArgs(documentLock));
        }

        public void Release(DocumentLock documentLock)
        {
            lock (m_sync)
            {
                if (!m_locks.Remove(documentLock))
                {
                    return;
                }
                documentLock.IsAcquired = false;
            }
            DocumentLockRemoved?.Invoke(this, new DocumentLockEventArgs(documentLock));
        }

        public DocumentLock[] getDocumentLocks(Document document)
        {
            lock (m_sync)
            {
                return m_locks.Where(l => l.Document == document).ToArray();
            }
        }

        /// <summary>The image core, started on first use.</summary>
        private static DataCorePtr DataCore
        {
            get
            {
                ImageCore.Initialize();
                return ImageCore.DataCore;
            }
        }

        private Document FindOpen(string filename)
        {
            string full = Path.GetFullPath(filename);
            lock (m_sync)
            {
                return m_documents.FirstOrDefault(d => string.Equals(Path.GetFullPath(d.FilePath), full, StringComparison.OrdinalIgnoreCase));
            }
        }

        private Document Add(Document document)
        {
            lock (m_sync)
            {
                m_documents.Add(document);
            }
            DocumentOpened?.Invoke(this, new DocumentEventArgs(document));
            return document;
        }
    }
}
