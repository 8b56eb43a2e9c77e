using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using System.Collections.Generic;

namespace calnera.analysis.impl
{
    /// <summary>
    /// Provides methods to simplify the insert/update of <see cref="calnera.objectstore.StorageObject"/>s into the ObjectStore. 
    /// You need to supply an action which process the inserted/updated page. The helper then
    /// provides a <see cref="System.Action{StorageObject}"/> which buffers the <see cref="calnera.objectstore.StorageObject"/>s into pages of
    /// objects which are processed by your supplied action. 
    /// </summary>
    public class ObjectStoragePagedHelper
    {
        /// <summary>
        /// Gets the default page size.
        /// </summary>
        public static int DefaultPageSize()
        {
            return 1000;
        }

        private readonly object m_mutex = new object();

        private System.Action<System.Collections.Generic.ICollection<StorageObject>, ObjectTagIdentifier, bool, IProgressMonitor> m_pageAction;
        private ICollection<StorageObject> m_bufferedObjects;

        /// <summary>
        /// If true, the geometries 
        /// of the updated objects will be removed to free up resources.
        /// </summary>
        public bool CleanupGeometriesWhenProcessed { get; set; }

        /// <summary>
        /// The tag associated with the created objects.
        /// </summary>
        public ObjectTagIdentifier Tag { get; set; }

        /// <summary>
        /// If true the "Notify" flag in the ObjectStore is set.
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// The size of the page processed at once.
        /// </summary>
        public int PageSize { get; set; }

        public IProgressMonitor Monitor { get; set; }
        
        /// <summary>
        /// Calls the supplied action with pages of <see cref="StorageObject"/>s.
        /// </summary>
        /// <param name="action">The action which is called for every page of items. 
        /// If <paramref name="tag"/> is not null the tag is added to each object.</param>
        /// <param name="tag">Specifies a tag which should be added to each item.</param>
        public ObjectStoragePagedHelper(System.Action<ICollection<StorageObject>, ObjectTagIdentifier, bool, IProgressMonitor> action, calnera.analysis.core.ObjectTagIdentifier tag)
        {
            m_pageAction = action;

            Tag = tag;
            Notify = true;
            PageSize = DefaultPageSize();
            Monitor = new NullProgressMonitor();
            // The buffer's capacity uses PageSize as it is at construction; changing PageSize
            // later changes only when a page is flushed.
            m_bufferedObjects = new List<StorageObject>(PageSize);
        }

        /// <summary>
        /// Adds a storage object to an internal buffer. If the buffer is full it is 
        /// processed using the action.
        /// </summary>
        /// <param name="storageObject"></param>
        public void Add(StorageObject storageObject)
        {
            ICollection<StorageObject > pageToProcess = null;
            lock (m_mutex)
            {
                m_bufferedObjects.Add(storageObject);
                // overbooked
                if (m_bufferedObjects.Count > PageSize)
                {
                    // The full buffer is swapped out under the lock and handled outside it, so
                    // other threads can keep adding while the action runs.
                    pageToProcess = m_bufferedObjects;
                    m_bufferedObjects = new List<StorageObject>(PageSize);
                }
            }

            if (pageToProcess != null)
            {
                m_pageAction.Invoke(pageToProcess, Tag, Notify, new SubProgressMonitor(Monitor, pageToProcess.Count));
                if (CleanupGeometriesWhenProcessed)
                {
                    foreach (var item in pageToProcess)
                    {
                        // Geometries are cleared only after the action has returned, so the action
                        // still sees them.
                        item.Geometries = null;
                    }
                }
            }


        }

        /// <summary>
        /// Finishes remaining page after all items of interest have been processed.
        /// </summary>
        public void Finish()
        {
            // Finish does not take the lock and does not empty the buffer; call it once, after all
            // Add calls have finished, or the same objects are processed a second time.
            if (m_bufferedObjects.Count > 0)
            {
                m_pageAction.Invoke(m_bufferedObjects, Tag, Notify, new SubProgressMonitor(Monitor, m_bufferedObjects.Count));
                if (CleanupGeometriesWhenProcessed)
                {
                    foreach (var item in m_bufferedObjects)
                    {
                        item.Geometries = null;
                    }
                }
            }
        }
    }
}
