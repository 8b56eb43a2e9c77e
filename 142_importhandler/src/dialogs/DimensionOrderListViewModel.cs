/*
 * Shows positions as rows of a virtual list: each row holds the index and file columns of the data
 * row at the same index, then one value per dimension, read from the position in the order of the
 * dimension array.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using BrowserControls;

namespace importhandler.dialogs
{

    internal class DimensionOrderListViewModel : VirtualListViewModel
    {
        private DataRow[] m_rows;
        private List<Position> m_positions;
        private Dimension[] m_dimensions;

        public DimensionOrderListViewModel(VirtualListView parent) : base(parent)
        {
            // Starting with empty arrays keeps the dimension and position fields non-null, while
            // the rows stay unset until DataRows is assigned.
            Update(new Dimension[0], new List<Position>(0));
        }

        public DataRow[] DataRows
        {
            get { return m_rows; }
            set
            {
                m_rows = value;
                ClearItemCache();
                NotifyModelChanged();
            }
        }

        public void Update(Dimension[] dimensions, List<Position> positions)
        {
            m_positions = positions;
            m_dimensions = dimensions;
            ClearItemCache();
            // Assigning 0 before the real count means ItemCount changes value even when the new
            // position count equals the old one.
            ItemCount = 0;
            ItemCount = m_positions.Count;
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs args)
        {
            // DataRows must hold at least as many rows as there are positions, and each row needs
            // "index" and "file" columns.
            DataRow row = m_rows[args.ItemIndex];
            Position pos = m_positions[args.ItemIndex];
            args.Item = new ListViewItem(row["index"].ToString());
            args.Item.SubItems.Add(row["file"].ToString());
            for (int i = 0; i < m_dimensions.Length; i++)
                args.Item.SubItems.Add(pos.getDimValue(m_dimensions[i]).ToString());
        }
    }
}
