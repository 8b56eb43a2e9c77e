using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    /// <summary>What closing a document deletes of its files.</summary>
    public enum DeleteDocumentMode
    {
        /// <summary>Nothing (a temporary document is still deleted).</summary>
        ADelete_Never = 0,
        /// <summary>The image file and the data kept beside it (objects …).</summary>
        DeleteDatabaseAndImages = 1,
    }

    public partial class DocumentHandlerImpl
    {
        private readonly Dictionary<Document, DeleteDocumentMode> m_deleteAfterClose = new Dictionary<Document, DeleteDocumentMode>();

        /// <summary>
        /// Sets what closing the document deletes of its files, e.g. a training document made
        /// for one run.
        /// </summary>
        public void SetAutoDeleteAfterClose(Document document, DeleteDocumentMode mode)
        {
            lock (m_sync)
            {
                // Documents closed since are forgotten.
                foreach (Document closed in m_deleteAfterClose.Keys.Where(d => d.IsClosed).ToList())
                    m_deleteAfterClose.Remove(closed);
                if (mode == DeleteDocumentMode.ADelete_Never)
                    m_deleteAfterClose.Remove(document);
                else
                    m_deleteAfterClose[document] = mode;
            }
        }

        /// <summary>Whether closing the document deletes its files: temporary ones and those set to.</summary>
        private bool DeletesOnClose(Document document)
        {
            lock (m_sync)
            {
                return document.IsTemporary
                    || (m_deleteAfterClose.TryGetValue(document, out DeleteDocumentMode mode) && mode == DeleteDocumentMode.DeleteDatabaseAndImages);
            }
        }
    }
}
