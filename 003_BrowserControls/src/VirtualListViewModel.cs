using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// This is the row data model for the associated VirtualListView.
    /// </summary>
    /// <remarks>
    /// The intent of the VirtualListView / VirtualListViewModel API is consistent with
    /// the intent of ListView's Items/VirtualMode API.  The differences are as follows.
    /// <list type="bullet">
    /// <item>
    /// Ideally the model knows how to create ListViewItem objects directly from the underlying data source.
    /// </item>
    /// <item>
    /// Rather than requiring the creation of complete item caches, the VirtualListViewModel
    /// implements its own LRU item cache.
    /// </item>
    /// <item>
    /// The VirtualListViewModel implements an (optional) sorting API through the VirtualListView. This
    /// API is based on the assumption that a table view already has one "optimal" sort order. This is
    /// hooked up to VirtualListView's IColumnSorter API, so that VirtualListView instances that are
    /// configured to use the default sorting logic just work with VirtualListViewModel instances.
    /// </item>
    /// </list>
    /// </remarks>
    public class VirtualListViewModel
    {
        /// <summary>
        /// Create a new instance bound to the specified table view.
        /// </summary>
        /// <param name="parent"></param>
        public VirtualListViewModel(VirtualListView parent)
        {
            // The parent is required because NotifyModelChanged resizes it.
            if (parent == null)
                throw new ArgumentNullException("parent");

            m_parent = parent;
        }

        //---------- PUBLIC PROPERTIES ----------

        #region Public Properties
        /// <summary>
        /// Returns the number of items represented by this control.
        /// </summary>
        public int ItemCount
        {
            get {
                return m_itemCount;
            }

            set {
                // A negative count is rejected; 0 is allowed and empties the list.
                if (value < 0)
                    throw new ArgumentException("ItemCount");

                m_itemCount = value;
                // Every count change resets the parent's VirtualListSize, which also discards what
                // the list view shows.
                NotifyModelChanged();
            }
        }

        /// <summary>
        /// Returns the sort order as specified by the model.
        /// </summary>
        /// <remarks>
        /// The VirtualListView must update its sort indicators based on this value.
        /// </remarks>
        [DefaultValue(SortOrder.None)]
        public SortOrder SortOrder
        {
            get {
                return m_sortOrder;
            }

            set {
                m_sortOrder = value;
            }
        }

        /// <summary>
        /// Returns the column that should be sorted, as specified by the model.
        /// </summary>
        /// <remarks>
        /// The VirtualListView must update its sort indicators based on this value.
        /// </remarks>
        [DefaultValue(-1)]
        public int SortColumn
        {
            get {
                return m_sortColumn;
            }

            set {
                m_sortColumn = value;
            }
        }


        /// <summary>
        /// This attribute only documents 100; the real default comes from the m_itemCacheSize
        /// initializer.
        /// </summary>
        [DefaultValue(100)]
        protected int CacheItemSize
        {
            get {
                return m_itemCacheSize;
            }

            set {
                m_itemCacheSize = value;
            }
        }
        #endregion // Public Properties

        //---------- PUBLIC METHODS ----------

        #region Public Methods
        /// <summary>
        /// Default implementation for RetrieveVirtualListItem handler.
        /// </summary>
        /// <param name="args">Parameter block for the retrieve request.</param>
        /// <remarks>
        /// Subclasses should always call base class implementation if they are able to
        /// handle the specified request.
        /// </remarks>
        public void RetrieveCachedItem(RetrieveVirtualItemEventArgs args)
        {
            // A cache hit skips the RetrieveVirtualItem event entirely, so a handler sees each
            // index only once until it is evicted or removed.
            int itemIndex = args.ItemIndex;
            ListViewItem item;
            // A hit does not move the index to the back of the queue, so eviction follows
            // insertion order rather than true recent use.
            if (m_itemCache.TryGetValue(itemIndex, out item)) {
                args.Item = item;
                return;
            }
            OnRetrieveVirtualItem(args);
            // Whatever the handler put into args.Item is cached, null included.
            CacheItem(itemIndex, args.Item);
        }
        public void CacheVirtualItems(CacheVirtualItemsEventArgs args)
        {
            // EndIndex is inclusive. Example: Start 10 and End 14 fetch five rows.
            for (int listItemIndex = args.StartIndex; listItemIndex <= args.EndIndex; listItemIndex++) {
                RetrieveVirtualItemEventArgs retrieveArgs = new RetrieveVirtualItemEventArgs(listItemIndex);
                RetrieveCachedItem(retrieveArgs);
            }
        }

        /// <summary>
        /// Default implementation of default sorting handler.
        /// </summary>
        /// <param name="columnIndex">Ordinal of the clicked column</param>
        /// <param name="sortOrder">Desired sort order</param>
        /// <remarks>
        /// Data-oriented VirtualListViewModel subclasses should implement this method
        /// to re-sort their data based on the selected column and sort order.
        ///
        /// The default implementation clears the existing sort indicator..
        /// </remarks>
        public virtual void ApplySort(int columnIndex, SortOrder sortOrder)
        {
            // The base class does not reorder anything; it only clears the indicator, so a column
            // click removes the arrow.
            SortColumn = -1;
            SortOrder = SortOrder.None;
        }

        /// <summary>
        /// Client hook for customizing retrieves.
        /// </summary>
        public event RetrieveVirtualItemEventHandler RetrieveVirtualItem;

        #endregion // Public Methods

        #region Protected Methods
        /// <summary>
        /// Notifies clients of a RetrieveVirtualListItem request.
        /// </summary>
        /// <param name="args">Parameter block to specify the RetrieveVirtualListItem<br/></param>
        /// <remarks>Subclasses should call this method to inherit client handler behavior</remarks>
        protected virtual void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs args)
        {
            if (RetrieveVirtualItem != null)
                RetrieveVirtualItem(this, args);
        }
        /// <summary>
        /// Caches a list item directly by its position in the list.
        /// </summary>
        /// <remarks>For subclasses that can construct ListViewItems on demand</remarks>
        protected void CacheItem(int itemIndex, ListViewItem item)
        {
            // Dictionary.Add throws if the index is already cached, so callers must remove a stale
            // entry first, as NotifyItemChanged does.
            m_itemCache.Add(itemIndex, item);
            // LinkedList.Remove is linear in the queue length, which stays small, bounded by the
            // cache size.
            m_itemIndexQueue.Remove(itemIndex);
            m_itemIndexQueue.AddLast(itemIndex);
            // Oldest indices leave first. Example: with size 100, the 101st insert evicts the
            // earliest index still queued.
            while (m_itemIndexQueue.Count > m_itemCacheSize) {
                int oldItemIndex = m_itemIndexQueue.First.Value;
                m_itemIndexQueue.RemoveFirst();
                m_itemCache.Remove(oldItemIndex);
            }
        }
        /// <summary>
        /// The arrays are paired by position; itemArray must be at least as long as indexArray.
        /// Trimming happens once, after all inserts.
        /// </summary>
        protected void CacheItems(int[] indexArray, ListViewItem[] itemArray)
        {
            for (int i = 0; i < indexArray.Length; i++) {
                int itemIndex = indexArray[i];
                m_itemCache.Add(itemIndex, itemArray[i]);
                m_itemIndexQueue.Remove(itemIndex);
                m_itemIndexQueue.AddLast(itemIndex);
            }
            while (m_itemIndexQueue.Count > m_itemCacheSize) {
                int oldItemIndex = m_itemIndexQueue.First.Value;
                m_itemIndexQueue.RemoveFirst();
                m_itemCache.Remove(oldItemIndex);
            }
        }
        /// <summary>
        /// Uncaches all ListViewItems.
        /// </summary>
        /// <remarks>For subclasses that can construct ListViewItems on demand</remarks>
        protected void ClearItemCache()
        {
            // Clearing both collections keeps the queue and the dictionary holding the same
            // indices.
            m_itemIndexQueue.Clear();
            m_itemCache.Clear();
        }
        /// <summary>
        /// Notifies Model of a broad change in the model data source
        /// </summary>
        /// <remarks>This is analagous to calling ListView.Clear</remarks>
        protected void NotifyModelChanged()
        {
            ClearItemCache();
            // Force ListView to update properly.
            m_parent.VirtualListSize = 0;
            // Going through 0 makes the list view drop and re-request every row even when the
            // count is unchanged.
            m_parent.VirtualListSize = ItemCount;
        }
        /// <summary>
        /// Notifies Model of a localized change to the item at the specified index.
        /// </summary>
        /// <remarks>Analagous to calling ListViewItem.Redraw</remarks>
        protected void NotifyItemChanged(int index)
        {
            // The cached item is removed first so that the redraw's retrieve request builds a new
            // item.
            RemoveCachedItem(index);
            m_parent.RedrawItems(index, index, true);
        }
        /// <summary>
        /// Notifies Model of a localized change to the items in the specified range.
        /// </summary>
        /// <remarks>Analagous to calling ListViewItem.Redraw</remarks>
        protected void NotifyItemsChanged(int startIndex, int endIndex)
        {
            // Both ends are inclusive, matching RedrawItems.
            for (int i = startIndex; i <= endIndex; ++i) {
                RemoveCachedItem(i);
            }
            m_parent.RedrawItems(startIndex, endIndex, true);
        }
        #endregion // Protected Methods

        #region Private Methods
        private void RemoveCachedItem(int index)
        {
            // Removing an index that is not cached is a harmless no-op in both collections.
            m_itemCache.Remove(index);
            m_itemIndexQueue.Remove(index);
        }
        #endregion // Private Methods

        #region Private Data

        private int m_itemCount;
        private int m_itemCacheSize = 100;

        private int m_sortColumn = -1;
        private SortOrder m_sortOrder;

        // The VirtualListView that this Model is attached to.
        private VirtualListView m_parent;

        // Item cache
        private Dictionary<int, ListViewItem> m_itemCache = new();
        /// <summary>
        /// Holds cache indices in insertion order, front is oldest, used to choose what to evict.
        /// </summary>
        private LinkedList<int> m_itemIndexQueue = new();

        #endregion // Private Data
    }
}
