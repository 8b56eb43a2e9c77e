using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class Document
    {
        private IRestorePointManager m_restorePointManager;

        /// <summary>The restore points (snapshots) of the document's image stack.</summary>
        public virtual IRestorePointManager RestorePointManager => m_restorePointManager ??= new RestorePointManager(this);
    }

    /// <summary>
    /// Creates, restores and deletes the restore points of a document's image stack. A restore
    /// point keeps the stack as it was when it was made; restoring it brings that state back.
    /// The document's parts are told of each.
    /// </summary>
    public partial class RestorePointManager : IRestorePointManager
    {
        private readonly Document m_document;

        public RestorePointManager(Document document)
        {
            m_document = document;
        }

        public RestorePoint Create(string name, string description)
        {
            RestorePoint restorePoint = m_document.TryGetImageStack().CreateRestorePoint(name, description);
            foreach (IDocumentPart part in m_document.GetDocumentParts())
            {
                part.OnRestorePointCreate(m_document, restorePoint.Id);
            }
            return restorePoint;
        }

        public RestorePoint[] GetRestorePoints()
        {
            return m_document.TryGetImageStack().GetRestorePoints();
        }

        public void Restore(long id)
        {
            SnapshotRestoring?.Invoke(this, new SnapshotEventArgs(m_document, id));
            m_document.TryGetImageStack().RevertToRestorePoint(id);
            foreach (IDocumentPart part in m_document.GetDocumentParts())
            {
                part.OnRestorePointRestore(m_document, id);
            }
            SnapshotRestored?.Invoke(this, new SnapshotEventArgs(m_document, id));
        }

        public void Delete(long id)
        {
            m_document.TryGetImageStack().RemoveRestorePoint(id);
            foreach (IDocumentPart part in m_document.GetDocumentParts())
            {
                part.OnRestorePointDelete(m_document, id);
            }
        }
    }
}
