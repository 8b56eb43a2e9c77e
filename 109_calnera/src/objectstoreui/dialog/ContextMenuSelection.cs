/*
 * Turns a right-clicked grid cell, given by its row and column, into a selection object that menu
 * code can query by type through GetAdapter. The grid view is passed in at construction, and the
 * cell indices are stored as given. The dictionary view is built the first time it is requested
 * and reused after that. If the cell cannot be resolved, no dictionary is stored, so each later
 * request tries again.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.gridview;
namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Implements a selection model from the <see cref="ObjectGridView"/> control.
    /// </summary>
    class ContextMenuSelection :
        IAdaptable
    {
        private ObjectGridView m_gridview;
        private int m_row, m_column;
        /// <summary>
        /// Null until CreateSelectionDictionary resolves the cell; once set, later dictionary
        /// requests get this same instance.
        /// </summary>
        private Dictionary<string, object> m_selection;

        public ContextMenuSelection(ObjectGridView gridview, int row, int column)
        {
            m_gridview = gridview;
            m_row = row;
            m_column = column;
        }

        public ObjectGridView GridView { get { return m_gridview; } }

        public int Row { get { return m_row; } }
        public int Column { get { return m_column; } }

        /// <summary>
        /// Matches on the exact requested type, so a base type or interface other than the four
        /// listed returns null (default of a class type).
        /// </summary>
        public T GetAdapter<T>() where T : class
        {
            if (typeof(T) == typeof(ContextMenuSelection))
                return this as T;

            if (typeof(T) == typeof(Dictionary<string, object>))
            {
                CreateSelectionDictionary();
                return m_selection as T;
            }

            if (typeof(T) == typeof(ObjectGridView))
                return m_gridview as T;

            // Returns the grid's own current selection, not just the clicked cell.
            if (typeof(T) == typeof(calnera.browser.IViewerSelectionAdapter))
                return m_gridview.Selection as T;

            return default(T);
        }

        private void CreateSelectionDictionary()
        {
            if (m_selection != null)
                return;

            // If either index is negative, no dictionary is built, and GetAdapter returns null for
            // the dictionary type.
            if (m_row < 0 || m_column < 0)
                return;

            var model = m_gridview.ObjectModel;
            var cache = m_gridview.PageCache;

            var objRef = model.GetItemAt(m_row);
            if (objRef == null)
                return;

            var selection = new Dictionary<string, object>();
            selection["AnnotationId"] = objRef.Id;

            var column = m_gridview.Columns[m_column];
            selection["ColumnName"] = column.HeaderText;

            // For a feature column, its Name replaces the header text under "ColumnName", and its
            // feature and value index are added.
            var feaColumn = column as FeatureColumn;
            if (feaColumn != null)
            {
                selection["ColumnName"] = feaColumn.Name;
                selection["Feature"] = feaColumn.Feature;
                selection["FeatureValueIndex"] = feaColumn.ValueIndex;
            }

            // "Value" is only added when the page holding the row is in the cache; otherwise the
            // key is absent from the dictionary.
            var gridRow = cache.FindPage(m_row)?.GetRow(m_row);
            if (gridRow != null)
                selection["Value"] = gridRow.GetContent(column.Id);

            m_selection = selection;
        }
    }
}
