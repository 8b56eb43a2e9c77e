/*
 * Undoable command that copies objects into a target scope, between the document store and the
 * analysis store, with the direction chosen by UseAnalysisStore. The copy happens once, in
 * TransferObjects. Afterwards m_instanceIds holds the ids of the created copies. The inherited
 * delete and restore operations used by undo and redo therefore act on the copies, not on the
 * source objects.
 */
using System;
using calnera.browser;
using calnera.ImageAbstraction;

using calnera.objectstore.features;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.commands
{
    /// <summary>
    /// A command that supports either moving objects or copying them
    /// </summary>
    public class TransferObjectsCommand : AbstractDeleteObjectCommand
    {
        ScopeID m_targetScope;
        /// <summary>
        /// Set after a successful copy. From then on execute returns true without copying again,
        /// and CreatedObjectIds reports ids only once this is set.
        /// </summary>
        bool m_executed = false;

        public TransferObjectsCommand(Document document, ScopeID targetScopeId) :
            base(document)
        {
            m_targetScope = targetScopeId;
        }

        public string CopyTag { get; set; }

        public long[] CreatedObjectIds
        {
            get
            {
                if (!m_executed)
                    return Array.Empty<long>();
                return m_instanceIds;
            }
        }

        public override bool execute()
        {
            return m_executed || TransferObjects(new NullProgressMonitor());
        }

        public override bool undo()
        {
            DeleteStorageObjects();
            return true;
        }

        public override bool redo()
        {
            RestoreStorageObjects();
            return true;
        }

        public override string getDescription()
        {
            if (UseAnalysisStore)
                return "Copy Objects to Analysis";
            else
                return "Copy Objects to Document";
        }

        public bool TransferObjects(IProgressMonitor monitor)
        {
            if (m_instanceIds == null || m_instanceIds.Length == 0)
                return true;

            monitor.BeginTask("Copying Objects", m_instanceIds.Length);
            // The source is the store opposite to UseAnalysisStore, and the target is the store it
            // names. With UseAnalysisStore true, objects go from the document store into the
            // analysis store.
            IObjectStoreFactory source = DocumentObjectStore.GetStore(m_document, !UseAnalysisStore);
            IObjectStoreFactory target = DocumentObjectStore.GetStore(m_document, UseAnalysisStore);

            // Update batching is used only for two or more objects. The finally block closes the
            // batch even if copying throws.
            bool batched = m_instanceIds.Length > 1;
            if (batched)
                m_document.BeginObjectUpdate(UseAnalysisStore);
            try
            {
                ObjectTranslation tr = new ObjectTranslation();
                tr.ScopeId = m_targetScope;
                ExportCopyObjectHelper helper = new ExportCopyObjectHelper(source, target, tr, CopyTag);
                helper.CopyObjects(m_instanceIds, new NullProgressMonitor());
                m_instanceIds = helper.GetCreatedIds();
                // Marked executed only once copying succeeds, so a later execute will not copy again.
                m_executed = true;
            }
            finally
            {
                if (batched)
                    m_document.EndObjectUpdate(UseAnalysisStore);
            }
            RaiseTagsChanged(!string.IsNullOrEmpty(CopyTag));
            return true;
        }
    }
}
