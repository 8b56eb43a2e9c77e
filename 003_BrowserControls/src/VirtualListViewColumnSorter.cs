using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Sorts a virtual list nodes based on the value of their sort parameter
    /// </summary>
    class VirtualListViewColumnSorter : IColumnSorter
    {
        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="parent"></param>
        public VirtualListViewColumnSorter(VirtualListView parent)
        {
            // The parent is kept so that the ColumnClick subscription and the model lookups go
            // through it.
            m_parent = parent;
        }

        #region IColumnSorter Members

        bool IColumnSorter.Enabled
        {
            get {
                return m_enabled;
            }

            set {
                // The early return keeps the handler from being subscribed twice, which would sort
                // twice per click.
                if (m_enabled == value)
                    return;

                m_enabled = value;
                if (m_enabled) {
                    m_parent.ColumnClick += new ColumnClickEventHandler(handleColumnClick);
                } else {
                    m_parent.ColumnClick -= new ColumnClickEventHandler(handleColumnClick);
                }
            }
        }
        #endregion

        void handleColumnClick(object sender, ColumnClickEventArgs e)
        {
            VirtualListViewModel model = m_parent.Model;
            if (model == null) {
                // Nothing to sort
                return;
            }

            // Clicking the current column toggles the order; anything other than Ascending,
            // including None, toggles to Ascending.
            if (m_parent.SortColumn == e.Column) {
                // Toggle sort order
                if (m_parent.Sorting == SortOrder.Ascending)
                    model.ApplySort(e.Column, SortOrder.Descending);
                else
                    model.ApplySort(e.Column, SortOrder.Ascending);
            } else {
                model.ApplySort(e.Column, SortOrder.Ascending);
            }

            // True when the order is unchanged, despite the name; together with sortColumnChanged
            // it detects a click that only moved the column.
            bool sortOrderChanged = (m_parent.Sorting == model.SortOrder);
            bool sortColumnChanged = (m_parent.SortColumn != model.SortColumn);

            // Sorting is assigned before SortColumn so that the header arrow is drawn with the new
            // order.
            m_parent.Sorting = model.SortOrder;
            m_parent.SortColumn = model.SortColumn;

            // Resetting the size to 0 and back forces the virtual list to fetch its rows again.
            if (sortOrderChanged && sortColumnChanged) {
                // Workaround for bug where ListView doesn't update if just
                // the sort column changes (e.g. if SortOrder was previously "None")
                m_parent.VirtualListSize = 0;
                m_parent.VirtualListSize = model.ItemCount;
            }
        }

        private bool m_enabled;

        private VirtualListView m_parent;
    }
}
