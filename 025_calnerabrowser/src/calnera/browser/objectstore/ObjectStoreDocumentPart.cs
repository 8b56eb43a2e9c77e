using System;
using System.IO;
using calnera.browser.image;
using calnera.objectstore;
using calnera.objectstore.sqlite;

namespace calnera.browser
{
    /// <summary>
    /// One object store of a document over SQLite. The document's objects are kept in the file
    /// beside the image (".objects"); changes are written when the document is saved and dropped
    /// when it closes unsaved. The analysis objects live in a temporary file for the session.
    /// </summary>
    internal class ObjectStoreDocumentPart : IObjectStoreDocumentPart
    {
        public const string FileExtension = ".objects";

        private readonly string m_fileName;
        private bool m_isDirty;

        public ObjectStoreDocumentPart(Document document, DocumentStorageType storageType)
        {
            StorageType = storageType;
            if (storageType == DocumentStorageType.SpatialStore)
            {
                m_fileName = document.ImageFormat.GetAuxiliaryFileName(document.getFilePath(), FileExtension);
                Factory = ObjectStoreFactory.FromSQLiteFile(m_fileName);
            }
            else
            {
                Factory = ObjectStoreFactory.FromTempSQLiteFile(CreateFactoryFlags.UseAnalysis);
            }
        }

        public DocumentStorageType StorageType { get; }

        public IObjectStoreFactory Factory { get; }

        public bool IsDirty => m_isDirty;

        public event EventHandler IsDirtyChanged;

        public void SetDirty()
        {
            SetDirty(true);
        }

        public void OnSave(Document document)
        {
            if (m_fileName == null)
            {
                return;
            }
            Factory.SaveChanges();
            SetDirty(false);
        }

        public void OnClose(Document document, bool deleteOnClose, IProgress<string> progress)
        {
            Factory.Close(false, progress);
            Factory.Dispose();
            if (deleteOnClose && m_fileName != null && File.Exists(m_fileName))
            {
                File.Delete(m_fileName);
            }
        }

        public void OnRestorePointRestore(Document document, long restorePointId)
        {
        }

        public void OnRestorePointCreate(Document document, long restorePointId)
        {
        }

        public void OnRestorePointDelete(Document document, long restorePointId)
        {
        }

        private void SetDirty(bool dirty)
        {
            if (m_isDirty == dirty)
            {
                return;
            }
            m_isDirty = dirty;
            IsDirtyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
