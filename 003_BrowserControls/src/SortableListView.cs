using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BrowserControls
{
    /// <summary>
    /// This is a sortable ListView control.
    /// </summary>
    public class SortableListView : ListView
    {
        /// <summary>
        /// Created lazily by the first UseDefaultSorting set to true, so it stays null while
        /// default sorting was never turned on.
        /// </summary>
        private IColumnSorter m_columnSorter;
        /// <summary>
        /// -1 means no column shows a sort arrow.
        /// </summary>
        private int m_sortColumn = -1;

        /// <summary>
        /// Create a new instance of this control.
        /// </summary>
        public SortableListView()
        {
            // Draw column shading correctly
            DoubleBuffered = true;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the column that shows the sort indicator.
        /// </summary>
        [DefaultValue(-1)]
        public int SortColumn
        {
            get {
                return m_sortColumn;
            }

            set {
                // The old column must be cleared before the field changes, because
                // UpdateSortColumn needs both the previous and the new index.
                UpdateSortColumn(m_sortColumn, value);
                m_sortColumn = value;
            }
        }

        public bool UseDefaultSorting
        {
            get {
                // With no sorter yet, default sorting reads as off, so setting false first returns
                // early and never creates one.
                if (m_columnSorter == null)
                    return false;
                else
                    return m_columnSorter.Enabled;
            }

            set {
                if (UseDefaultSorting == value)
                    return;

                // The sorter comes from the virtual CreateColumnSorter, so subclasses such as
                // VirtualListView supply their own.
                if (m_columnSorter==null)
                    m_columnSorter = CreateColumnSorter();

                m_columnSorter.Enabled = value;
            }
        }

        /// <summary>
        /// If one item is selected, returns its index. Otherwise returns -1.
        /// </summary>
        public int FirstSelectedIndex
        {
            get {
                // Returns the first of several selected indices too, not only when exactly one is
                // selected.
                if (SelectedIndices.Count == 0)
                    return -1;
                else
                    return SelectedIndices[0];
            }
        }

        /// <summary>
        /// If one item is selected, returns it. Otherwise returns null.
        /// </summary>
        public ListViewItem FirstSelectedItem
        {
            get {
                if (SelectedItems.Count == 0)
                    return null;
                else
                    return SelectedItems[0];
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the sort indicator drawn in the currently sorted column header.
        /// </summary>
        /// <remarks>
        /// This should be called after the column display ordering has been modified
        /// to put the indicator in the right column.
        /// </remarks>
        public void RefreshSortIndicator()
        {
            // Passing the same index twice skips the clearing branch and only redraws the arrow on
            // that column, using the current Sorting.
            UpdateSortColumn(m_sortColumn, m_sortColumn);
        }

        /// <summary>
        /// Returns an IColumnSorter instance for sorting columns within this list view.
        /// </summary>
        protected virtual IColumnSorter CreateColumnSorter()
        {
            return new ListViewColumnSorter(this);
        }
        #endregion // Methods

        #region Protected Overrides

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Applies the Explorer visual style to the native list view each time a handle is
            // created, including a handle that is recreated.
            NativeListViewFunctions.SetWindowTheme(Handle, "Explorer", null);
        }

        #endregion // Protected Overrides

        #region Private
        /// <summary>
        /// Reads the header's format flags, changes only the sort-arrow bits and writes them back,
        /// so other header formatting is kept. Reading Handle here creates the handle if it does
        /// not exist yet.
        /// </summary>
        private void UpdateSortColumn(int oldIndex, int newIndex)
        {
            nint hwndHeader = NativeListViewFunctions.SendMessagePtr(Handle, NativeListViewFunctions.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            // Only a different, valid previous column is cleared; when old equals new the second
            // block rewrites the arrow in place.
            if (oldIndex != -1 && oldIndex != newIndex) {
                NativeListViewFunctions.HDITEM hdi = new();
                hdi.mask = NativeListViewFunctions.HDI_FORMAT;

                // Get the current column information.
                NativeListViewFunctions.SendMessageHDITEM(hwndHeader, NativeListViewFunctions.HDM_GETITEM,
                      oldIndex, ref hdi);

                // Clear the indicator
                hdi.fmt &= ~(NativeListViewFunctions.HDF_SORTDOWN | NativeListViewFunctions.HDF_SORTUP);

                // Set the new column information.
                NativeListViewFunctions.SendMessageHDITEM(hwndHeader, NativeListViewFunctions.HDM_SETITEM,
                      oldIndex, ref hdi);
            }

            // The arrow direction follows the Sorting property, so Sorting should be set before
            // SortColumn, as the column sorters do.
            if (newIndex != -1) {
                NativeListViewFunctions.HDITEM hdi = new();
                hdi.mask = NativeListViewFunctions.HDI_FORMAT;

                // Get the current column information.
                NativeListViewFunctions.SendMessageHDITEM(hwndHeader, NativeListViewFunctions.HDM_GETITEM,
                      newIndex, ref hdi);

                // Change the indicator
                switch (Sorting)
                {
                    case SortOrder.Ascending:
                        hdi.fmt &= ~NativeListViewFunctions.HDF_SORTDOWN;
                        hdi.fmt |= NativeListViewFunctions.HDF_SORTUP;
                        break;

                    case SortOrder.Descending:
                        hdi.fmt &= ~NativeListViewFunctions.HDF_SORTUP;
                        hdi.fmt |= NativeListViewFunctions.HDF_SORTDOWN;
                        break;

                    // SortOrder.None removes both arrows while keeping the column as SortColumn.
                    default:
                        hdi.fmt &= ~(NativeListViewFunctions.HDF_SORTDOWN | NativeListViewFunctions.HDF_SORTUP);
                        break;
                }

                // Set the new column information.
                NativeListViewFunctions.SendMessageHDITEM(hwndHeader, NativeListViewFunctions.HDM_SETITEM,
                      newIndex, ref hdi);
            }
        }
        #endregion // Private
    }
}
