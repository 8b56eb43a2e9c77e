/*
 * Pairs one model item with the cell values loaded for it, keyed by column id, plus a Finished
 * flag that the renderer counts to report rows still loading.
 */
using System.Collections.Generic;

namespace calnera.gridview
{
    public class GridViewRow
    {
        private object m_rowItem;
        private Dictionary<string, object> m_content;

        public GridViewRow(object rowItem)
        {
            m_rowItem = rowItem;
            m_content = new Dictionary<string, object>();
            this.Finished = false;
        }

        public object RowItem => m_rowItem;

        public bool Finished { get; set; }

        public object GetContent(string columnId)
        {
            // A missing column id gives null, which TextCellRenderer draws as an empty cell.
            m_content.TryGetValue(columnId, out object value);
            return value;
        }

        public void SetContent(string columnId, object value)
        {
            m_content[columnId] = value;
        }
    }
}
