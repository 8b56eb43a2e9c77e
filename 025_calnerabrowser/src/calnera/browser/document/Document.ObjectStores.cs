using System;
using System.Linq;
using calnera.browser.image;
using calnera.objectstore;

namespace calnera.browser
{
    public delegate void ObjectStyleRuleHandler(object sender, ObjectStyleRuleArgs e);

    /// <summary>The style rules of a document's object store (or of its analysis store) changed.</summary>
    public class ObjectStyleRuleArgs : EventArgs
    {
        public ObjectStyleRuleArgs(bool useAnalysis)
        {
            UseAnalysis = useAnalysis;
        }

        /// <summary>Any rule of the store may have changed.</summary>
        public static ObjectStyleRuleArgs Reset(bool useAnalysis)
        {
            return new ObjectStyleRuleArgs(useAnalysis);
        }

        public bool UseAnalysis { get; }
    }

    /// <summary>
    /// The object stores of a document: its objects (kept in a file beside the image) and the
    /// objects of its analysis (kept for the session). Each is made on first use and kept as a
    /// document part, so it is saved and closed with the document.
    /// </summary>
    public partial class Document
    {
        private readonly object m_storeSync = new object();

        // Per store (objects, analysis): how many object updates are open, and whether a change
        // was held back while they were.
        private readonly int[] m_objectUpdates = new int[2];
        private readonly bool[] m_heldObjectChanges = new bool[2];

        /// <summary>
        /// Starts a batch of object changes in one store: until the matching
        /// <see cref="EndObjectUpdate"/>, its object change events are held back; the end raises
        /// one reset event for them. Batches nest.
        /// </summary>
        public void BeginObjectUpdate(bool useAnalysis)
        {
            lock (m_storeSync)
            {
                m_objectUpdates[useAnalysis ? 1 : 0]++;
            }
        }

        public void EndObjectUpdate(bool useAnalysis)
        {
            int store = useAnalysis ? 1 : 0;
            lock (m_storeSync)
            {
                if (m_objectUpdates[store] == 0 || --m_objectUpdates[store] > 0 || !m_heldObjectChanges[store])
                    return;
                m_heldObjectChanges[store] = false;
            }
            ObjectChanged?.Invoke(this, ObjectEventArgs.Reset(useAnalysis));
        }

        private bool HoldObjectChange(ObjectEventArgs args)
        {
            int store = args.UseAnalysis ? 1 : 0;
            lock (m_storeSync)
            {
                if (m_objectUpdates[store] == 0)
                    return false;
                m_heldObjectChanges[store] = true;
                return true;
            }
        }

        /// <summary>How the document's image is kept on disk; names its auxiliary files.</summary>
        public virtual IImageFormat ImageFormat => ImageFileFormat.Default;

        public event ObjectStyleRuleHandler ObjectStyleRuleChanged;

        public void RaiseObjectStyleRuleChanged(ObjectStyleRuleArgs args)
        {
            ObjectStyleRuleChanged?.Invoke(this, args);
        }

        public virtual IObjectStoreFactory GetObjectStoreFactory(DocumentStorageType storageType)
        {
            return GetObjectStoreDocumentPart(storageType)?.Factory;
        }

        public IObjectStoreFactory GetObjectStoreFactory(bool useAnalysis)
        {
            return GetObjectStoreFactory(useAnalysis ? DocumentStorageType.AnalysisStore : DocumentStorageType.SpatialStore);
        }

        public IObjectStoreFactory GetObjectStoreFactory()
        {
            return GetObjectStoreFactory(DocumentStorageType.SpatialStore);
        }

        /// <summary>The part holding the store of that type; made on first use, null once the document is closed.</summary>
        public virtual IObjectStoreDocumentPart GetObjectStoreDocumentPart(DocumentStorageType storageType)
        {
            lock (m_storeSync)
            {
                IObjectStoreDocumentPart part = GetDocumentParts().OfType<IObjectStoreDocumentPart>().FirstOrDefault(p => p.StorageType == storageType);
                if (part == null && !IsClosed)
                {
                    part = new ObjectStoreDocumentPart(this, storageType);
                    AddDocumentPart(part);
                }
                return part;
            }
        }
    }
}
