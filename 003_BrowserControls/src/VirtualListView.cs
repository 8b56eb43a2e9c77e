using System.ComponentModel;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// A virtual ListView control that operates in report mode.
    /// </summary>
    /// <remarks>
    /// The intent of the VirtualListView / VirtualListViewModel API is consistent with
    /// the intent of ListView's Items/VirtualMode API.  The differences are as follows.
    /// <list type="bullet">
    /// <item>
    /// VirtualListView only works in report mode.
    /// </item>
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
    public class VirtualListView : SortableListView
    {
        /// <summary>
        /// Virtual mode is switched on here, so all rows come from the Model through the retrieve
        /// overrides.
        /// </summary>
        public VirtualListView() : base()
        {
            VirtualMode = true;
        }

        /// <summary>
        /// Selects all items
        /// </summary>
        /// <remarks>
        /// .NET 3.5 ListView doesn't have a method for this.
        /// </remarks>
        public void SelectAllItems()
        {
            // An item index of -1 applies the state change to every item in the list.
            int iItem = -1;
            NativeListViewFunctions.LVITEM lvi = new();
            // stateMask limits the change to the selected bit, so focus and other states stay as
            // they are.
            lvi.stateMask = NativeListViewFunctions.LVIS_SELECTED;
            lvi.state = NativeListViewFunctions.LVIS_SELECTED;
            NativeListViewFunctions.SendMessageLVITEM(Handle, NativeListViewFunctions.LVM_SETITEMSTATE, iItem, ref lvi);
        }
        /// <summary>
        /// Deselects all items
        /// </summary>
        /// <remarks>
        /// .NET 3.5 ListView doesn't have a method for this.
        /// </remarks>
        public void DeselectAllItems()
        {
            // -1 again targets all items.
            int iItem = -1;
            NativeListViewFunctions.LVITEM lvi = new();
            lvi.stateMask = NativeListViewFunctions.LVIS_SELECTED;
            // With the selected bit in stateMask and state 0, selection is cleared.
            lvi.state = 0;
            NativeListViewFunctions.SendMessageLVITEM(Handle, NativeListViewFunctions.LVM_SETITEMSTATE, iItem, ref lvi);
        }

        /// <summary>
        /// Data model for the VirtualListView.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public VirtualListViewModel Model
        {
            get {
                return m_model;
            }

            set {
                // Assigning the same model again does nothing, so it does not force a reload.
                if (m_model == value)
                    return;

                m_model = value;
                if (m_model != null) {
                    // Going through 0 makes the list view reload every row from the new model,
                    // even when the count matches the old one.
                    VirtualListSize = 0;
                    VirtualListSize = m_model.ItemCount;
                } else {
                    // Null-model Virtual ListViews do not work properly in Designer if VirtualListSize isn't 0
                    VirtualListSize = 0;
                }
            }
        }

        /// <summary>
        /// Assumes a model is attached; with a null model and a nonzero VirtualListSize, this
        /// dereferences null.
        /// </summary>
        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            m_model.RetrieveCachedItem(e);
        }

        /// <summary>
        /// Pre-fills the model's cache for the visible range the list view asks about.
        /// </summary>
        protected override void OnCacheVirtualItems(CacheVirtualItemsEventArgs e)
        {
            m_model.CacheVirtualItems(e);
        }

        /// <summary>
        /// See base class for description.
        /// </summary>
        /// <remarks>Handles sorting by column click.</remarks>
        protected override IColumnSorter CreateColumnSorter()
        {
            // Column clicks are routed to the model's ApplySort instead of sorting ListView items.
            return new VirtualListViewColumnSorter(this);
        }

        #region Private Data
        // VirtualListViewModel -- Client implements row/data update semantics in this class.
        private VirtualListViewModel m_model;
        #endregion // Private Data

    }
}
