/*
 * Adapts any IList to the grid's item collection. The parameterless constructor starts from an
 * empty List of objects. Reads index straight into the list, so out-of-range indexes fail as the
 * list does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.gridview.data
{
    public class GridViewItemCollection : IGridViewItemCollection
    {
        private IList m_items;

        public GridViewItemCollection()
        {
            m_items = new List<Object>();
        }

        public GridViewItemCollection(IList items)
        {
            m_items = items;
        }
        
        #region IGridViewItemCollection Members

        public int Count
        {
            get { return m_items.Count; }
        }

        public object GetItemAt(int index)
        {
            return m_items[index];
        }

        public void CopyItems(int index, object[] array, int arrayIndex, int count)
        {
            // The end is clamped to the item count: with 100 items, index 90 and count 20, only
            // items 90–99 are copied. Array slots past them are not touched.
            int rowCount = Math.Min(m_items.Count, index+count);
            for (int rowIndex = index; rowIndex < rowCount; rowIndex++)
            {
                array[arrayIndex] = m_items[rowIndex];
                arrayIndex++;
            }
        }

        #endregion
    }
}
