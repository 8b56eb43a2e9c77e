/*
 * Defines a grid column that holds its header, unit, width and sort state and announces changes
 * through PropertyChanged, together with the list that owns such columns. The column list hooks
 * each column's PropertyChanged when it is added and unhooks it on every removal path. It turns a
 * width change into a LayoutChanged notice and any other property change into InvalidateRequire.
 * Every list change goes first to the callback given by the owning grid and then to the public
 * Changed event. Adding columns also gives feature columns that have no colour yet a distinct
 * colour from a shared colour table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.gridview
{
    public class GridViewColumn : INotifyPropertyChanged
    {
        private string m_headerText = string.Empty;
        private string m_name = string.Empty;
        private string m_unitText = string.Empty;
        /// <summary>
        /// Default width in pixels; the Width setter clamps any later value to at least m_minWidth.
        /// </summary>
        private int m_width = 75;
        private int m_minWidth;
        private bool m_sorting;
        private SortOrder m_sortIndicator;

        /// <summary>
        /// Id is fixed here, and assigning Name runs UpdateHeaderText, so HeaderText is already
        /// built when the constructor returns.
        /// </summary>
        public GridViewColumn(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string HeaderText
        {
            get => m_headerText;
            // Only UpdateHeaderText writes this; null becomes empty, and an unchanged value raises
            // no event.
            private set
            {
                var val = value ?? string.Empty;
                if (m_headerText != val)
                {
                    m_headerText = val;
                    OnPropertyChanged(nameof(HeaderText));
                }
            }
        }

        public bool UseAlternateHeaderBackground
        {
            get;
            set;
        }

        public string Id
        {
            get;
            private set;
        }
        public string Name
        {
            get => m_name;
            // Null is stored as empty; every assignment rebuilds HeaderText, which raises
            // PropertyChanged only when the text really differs.
            set
            {
                m_name = value ?? string.Empty;
                UpdateHeaderText();
            }
        }
        public string UnitText
        {
            get => m_unitText;
            set
            {
                m_unitText = value ?? string.Empty;
                UpdateHeaderText();
            }
        }

        public SortOrder SortIndicator
        {
            get => m_sortIndicator;
            set
            {
                if (m_sortIndicator != value)
                {
                    m_sortIndicator = value;
                    OnPropertyChanged(nameof(SortIndicator));
                }
            }
        }

        public int Width
        {
            get => m_width;
            set
            {
                // Clamps to the minimum: with MinimumWidth 40, setting 20 stores 40. The event
                // fires only on a real change, so the column list raises LayoutChanged only then.
                var val = Math.Max(m_minWidth, value);
                if (m_width != val)
                {
                    m_width = val;
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        public int MinimumWidth
        {
            get => m_minWidth;
            set
            {
                m_minWidth = value;
                // Raising the minimum above the current width grows the column (width 75 with
                // minimum 100 becomes 100 and raises a Width change); lowering it leaves the width
                // alone.
                Width = Math.Max(Width, m_minWidth);
            }
        }

        /// <summary>
        /// Read by the renderer to draw the sort glyph as an outline instead of filled; setting it
        /// raises no PropertyChanged.
        /// </summary>
        public bool Sorting
        {
            get => m_sorting;
            set
            {
                if (m_sorting != value)
                {
                    m_sorting = value;
                }
            }
        }

        /// <summary>
        /// Set by the column list when the column is added and cleared when it is removed;
        /// GetPreferredWidth uses it to pick the font and padding.
        /// </summary>
        public GridView Parent
        {
            get;
            internal set;
        }

        /// <summary>
        /// Every column draws with the one shared TextCellRenderer unless a subclass overrides
        /// this.
        /// </summary>
        public virtual IGridviewCellRenderer Renderer
        {
            get => TextCellRenderer.Instance;
        }

        public System.Drawing.ContentAlignment ContentAlignment
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Measures the header text and adds a fixed 16 pixels; with a parent it uses the parent
        /// renderer's font and also adds the horizontal cell padding. Example: a 50 px header with
        /// padding 3 on each side gives 50 + 6 + 16 = 72, and without a parent 66.
        /// </summary>
        public int GetPreferredWidth()
        {
            if (Parent == null)
            {
                var size = TextRenderer.MeasureText(m_headerText, System.Drawing.SystemFonts.DefaultFont);
                return size.Width + 16;
            }
            else
            {
                var size = TextRenderer.MeasureText(m_headerText, Parent.Renderer.Font);
                return size.Width + Parent.LayoutData.CellPadding.Horizontal + 16;
            }
        }

        /// <summary>
        /// Name alone, or name plus unit in brackets when a unit is set: name Depth with unit m
        /// gives "Depth (m)".
        /// </summary>
        private void UpdateHeaderText()
        {
            HeaderText = string.IsNullOrEmpty(m_unitText) ? m_name :
                string.Format("{0} ({1})", m_name, m_unitText);
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied into a local so an unsubscribe between the null check and the
            // call cannot leave it null.
            var evt = PropertyChanged;
            if (evt != null)
            {
                evt(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Carries the kind of column list change to Changed subscribers.
    /// </summary>
    public class ColumnListChangedEventArgs : EventArgs
    {
        public ColumnListChangedEventArgs(ColumnListChangedType change)
        {
            this.Change = change;
        }
        public ColumnListChangedType Change { get; private set; }
    }

    public class GridViewColumnCollection
    {
        private GridView m_parent;
        /// <summary>
        /// Callback from the owning grid; OnColumnListChanged calls it on every change before
        /// raising Changed, so it must not be null.
        /// </summary>
        private Action<ColumnListChangedType> m_onListChanged;
        private List<GridViewColumn> m_columns = new List<GridViewColumn>();

        internal GridViewColumnCollection(GridView parent, Action<ColumnListChangedType> onListChanged)
        {
            m_parent = parent;
            m_onListChanged = onListChanged;
        }

        public int Count => m_columns.Count;

        public GridViewColumn this[int index] => m_columns[index];

        public event EventHandler<ColumnListChangedEventArgs> Changed;

        /// <summary>
        /// The PropertyChanged hook is attached after colours are assigned, so only the column's
        /// later property changes reach HandleColumnPropertyChanged; one ColumnsAdded notice
        /// follows.
        /// </summary>
        public void Add(GridViewColumn column)
        {
            m_columns.Add(column);
            column.Parent = m_parent;
            UpdateColumnColors();
            column.PropertyChanged += HandleColumnPropertyChanged;
            OnColumnListChanged(ColumnListChangedType.ColumnsAdded);
        }
        public void AddRange(IEnumerable<GridViewColumn> columns, bool autoSize)
        {
            // Remembers the old count so the loop below touches only the newly appended columns.
            var since = m_columns.Count;
            m_columns.AddRange(columns);
            UpdateColumnColors();
            foreach (var col in m_columns.Skip(since))
            {
                // Parent must be set before GetPreferredWidth so the grid's font and padding are
                // used. The width is set before the hook is attached, so auto-sizing raises no
                // LayoutChanged per column, only the single ColumnsAdded at the end.
                col.Parent = m_parent;
                if (autoSize)
                {
                    col.Width = col.GetPreferredWidth();
                }
                col.PropertyChanged += HandleColumnPropertyChanged;
            }
            OnColumnListChanged(ColumnListChangedType.ColumnsAdded);
        }

        /// <summary>
        /// Gives each feature column without a colour the first colour-table entry that no feature
        /// column uses yet. FirstOrDefault yields 0 once every entry is taken, and the colour is
        /// then picked by list count modulo table size, so colours can repeat: 10 columns with an
        /// 8-entry table take entry 2.
        /// </summary>
        private void UpdateColumnColors()
        {
            // Colours are compared as ARGB ints so they can be matched against the int entries of
            // the table.
            var usedColors = new HashSet<int>(m_columns.OfType<calnera.objectstoreui.dialog.FeatureColumn>()
                .Where(column => column.FeatureColor.HasValue).Select(column => column.FeatureColor.Value.ToArgb()));
            var colorTable = objectstore.ObjectColor.GetColorTable();

            foreach (var column in m_columns.OfType<calnera.objectstoreui.dialog.FeatureColumn>().Where(col => !col.FeatureColor.HasValue))
            {
                var nextColor = colorTable.FirstOrDefault(c => !usedColors.Contains(c));
                if (nextColor != 0)
                {
                    column.FeatureColor = System.Drawing.Color.FromArgb(nextColor);
                    usedColors.Add(nextColor);
                }
                else
                {
                    column.FeatureColor = System.Drawing.Color.FromArgb(colorTable[m_columns.Count() % colorTable.Length]);
                }
            }
        }

        public void Remove(GridViewColumn column)
        {
            // Detaches the column from this grid and from the list's change handling before
            // announcing ColumnsRemoved.
            m_columns.Remove(column);
            column.Parent = null;
            column.PropertyChanged -= HandleColumnPropertyChanged;
            OnColumnListChanged(ColumnListChangedType.ColumnsRemoved);
        }
        public void RemoveAll(IEnumerable<GridViewColumn> collection)
        {
            // Each column is tested with Contains on the given sequence, so a plain list argument
            // is scanned once per column.
            RemoveAll(x => collection.Contains(x));
        }
        public void RemoveAll(Func<GridViewColumn, bool> predicate)
        {
            // ToLookup splits the list in one pass; lookup[false] keeps the remaining columns in
            // their old order, and a key with no members yields an empty sequence. ColumnsRemoved
            // is raised even when nothing matched.
            var lookup = m_columns.ToLookup(predicate);
            m_columns = lookup[false].ToList();
            foreach (var col in lookup[true])
            {
                col.Parent = null;
                col.PropertyChanged -= HandleColumnPropertyChanged;
            }
            OnColumnListChanged(ColumnListChangedType.ColumnsRemoved);
        }
        public void RemoveAt(int index)
        {
            // The column is fetched before removal; an out-of-range index throws here, before
            // anything changes.
            var column = m_columns[index];
            m_columns.RemoveAt(index);
            column.Parent = null;
            column.PropertyChanged -= HandleColumnPropertyChanged;
            OnColumnListChanged(ColumnListChangedType.ColumnsRemoved);
        }

        /// <summary>
        /// Lazy: the predicate runs only when the caller enumerates the result.
        /// </summary>
        public IEnumerable<GridViewColumn> FindAll(Func<GridViewColumn, bool> predicate)
        {
            return m_columns.Where(predicate);
        }

        /// <summary>
        /// Returns a copy, so the renderer and other callers can iterate while the list changes.
        /// </summary>
        public GridViewColumn[] ToArray()
        {
            return m_columns.ToArray();
        }
        public void Reorder(GridViewColumn[] newOrder)
        {
            // OrderBy is stable, and columns missing from newOrder get index -1, so they move to
            // the front in their old order: list A, B, C with newOrder C, A gives B, C, A. Only
            // LayoutChanged is raised.
            m_columns = m_columns.OrderBy(x => Array.IndexOf(newOrder, x)).ToList();
            OnColumnListChanged(ColumnListChangedType.LayoutChanged);
        }

        internal int GetTotalWidth()
        {
            // Sum over every column in the list, not just the visible ones.
            return m_columns.Sum(x => x.Width);
        }

        private void OnColumnListChanged(ColumnListChangedType change)
        {
            // The grid's own callback runs before any external Changed subscriber sees the change.
            m_onListChanged(change);
            Changed?.Invoke(this, new ColumnListChangedEventArgs(change));
        }
        private void HandleColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A width change needs the layout recomputed; any other property, such as header text
            // or sort indicator, only raises InvalidateRequire.
            if (e.PropertyName == nameof(GridViewColumn.Width))
            {
                OnColumnListChanged(ColumnListChangedType.LayoutChanged);
            }
            else
            {
                OnColumnListChanged(ColumnListChangedType.InvalidateRequire);
            }
        }
    }
}
