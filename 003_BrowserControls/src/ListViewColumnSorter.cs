using System;
using System.Collections;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// Sorts the items of a SortableListView by the text of the clicked column; a second click on
    /// the same column reverses the order.
    /// </summary>
    class ListViewColumnSorter : IColumnSorter, IComparer
    {
        public ListViewColumnSorter(SortableListView parent)
        {
            m_parent = parent;
        }

        #region IColumnSorter Members

        bool IColumnSorter.Enabled
        {
            get { return m_enabled; }

            set {
                if (m_enabled == value)
                    return;

                m_enabled = value;
                if (m_enabled) {
                    m_parent.ColumnClick += handleColumnClick;
                } else {
                    m_parent.ColumnClick -= handleColumnClick;
                }
            }
        }
        #endregion

        void handleColumnClick(object sender, ColumnClickEventArgs e)
        {
            SortOrder order = SortOrder.Ascending;
            if (m_parent.SortColumn == e.Column && m_parent.Sorting == SortOrder.Ascending)
                order = SortOrder.Descending;

            m_column = e.Column;
            m_order = order;
            m_parent.Sorting = order;
            m_parent.SortColumn = e.Column;
            m_parent.ListViewItemSorter = this;
            m_parent.Sort();
        }

        int IComparer.Compare(object x, object y)
        {
            string textX = columnText(x as ListViewItem);
            string textY = columnText(y as ListViewItem);
            int result = string.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
            return m_order == SortOrder.Descending ? -result : result;
        }

        string columnText(ListViewItem item)
        {
            if (item == null || m_column >= item.SubItems.Count)
                return string.Empty;
            return item.SubItems[m_column].Text;
        }

        private bool m_enabled;
        private int m_column;
        private SortOrder m_order = SortOrder.Ascending;
        private SortableListView m_parent;
    }
}
