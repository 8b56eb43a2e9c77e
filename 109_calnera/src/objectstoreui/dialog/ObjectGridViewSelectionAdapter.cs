/*
 * Keeps the master grid selection, the detail grid selection and the viewer's view selection in
 * step. Each grid's Changed event and the view selection's ViewSelectionChanged event reach
 * handlers that copy object ids to the other targets, and the dialog's ViewMode decides which
 * targets those are. A shared counter marks a running propagation, so the NotifyChanged calls a
 * handler makes on the other grid return early instead of echoing back. Until ViewerContext is
 * set, both grid handlers return without doing anything.
 */
using calnera.browser;
using calnera.gridview;
using calnera.objectstore;
using calnera.objectstoreui.data;
using calnera.visionui;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Adpater between object store dialog view model / grid view and dependent views.
    /// </summary>
    internal class ObjectGridViewSelectionAdapter
    {
        private ViewerContext m_viewerContext;
        private ObjectStoreDialogViewModel m_dialogModel;
        private ObjectGridView m_gridView1;
        private ObjectGridViewSelection m_selection1;
        private ObjectGridViewSelection m_selection2;

        /// <summary>
        /// Nonzero while a handler is pushing ids to other selections. Every handler returns early
        /// on a nonzero value, and each handler lowers the counter again at its end after raising
        /// it.
        /// </summary>
        private int m_suspendUpdate = 0;

        /// <summary>
        /// Constructs an instance of <see cref="ObjectGridViewSelectionAdapter"/>.
        /// </summary>
        /// <param name="dialogModel">The dialog view model.</param>
        /// <param name="gridView1">The master grid view control.</param>
        /// <param name="gridView2">The detail grid view control.</param>
        public ObjectGridViewSelectionAdapter(ObjectStoreDialogViewModel dialogModel, ObjectGridView gridView1, ObjectGridView gridView2)
        {
            m_dialogModel = dialogModel;
            m_gridView1 = gridView1;
            m_selection1 = gridView1.Selection;
            m_selection2 = gridView2.Selection;
            m_selection1.Changed += OnGridView1SelectionChanged;
            m_selection2.Changed += OnGridView2SelectionChanged;
        }

        #region Properties

        /// <summary>
        /// Gets / sets the viewer context.
        /// </summary>
        public ViewerContext ViewerContext
        {
            get => m_viewerContext;
            set
            {
                // Detaching from the old context first stops its ViewerTypeChanging and
                // ViewerTypeChanged events, and its view selection, from calling into this adapter
                // after the switch.
                if (m_viewerContext != null)
                {
                    m_viewerContext.ViewerTypeChanging -= RemoveFromViewSelection;
                    m_viewerContext.ViewerTypeChanged -= AttachToViewSelection;
                    RemoveFromViewSelection(m_viewerContext, EventArgs.Empty);
                }
                m_viewerContext = value;
                if (m_viewerContext != null)
                {
                    m_viewerContext.ViewerTypeChanging += RemoveFromViewSelection;
                    m_viewerContext.ViewerTypeChanged += AttachToViewSelection;
                    AttachToViewSelection(m_viewerContext, EventArgs.Empty);
                }
            }
        }

        #endregion Properties

        private void AttachToViewSelection(object sender, EventArgs e)
        {
            // ViewerTypeChanged re-runs this method, so the handler follows whichever view
            // selection the stack view model returns after the switch. The direct call pushes that
            // selection into both grids at once.
            var viewSelection = m_viewerContext.getStackViewModel().getViewSelection();
            viewSelection.ViewSelectionChanged += OnViewSelectionChanged;
            OnViewSelectionChanged(viewSelection, ViewSelectionEventArgs.Empty);
        }

        private void RemoveFromViewSelection(object sender, EventArgs e)
        {
            var viewSelection = m_viewerContext.getStackViewModel().getViewSelection();
            viewSelection.ViewSelectionChanged -= OnViewSelectionChanged;
        }

        private void OnGridView1SelectionChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0)
            {
                return;
            }
            if (m_viewerContext == null)
            {
                return;
            }
            // Raising the counter makes the m_selection2.NotifyChanged call below return early in
            // OnGridView2SelectionChanged instead of copying the ids back.
            m_suspendUpdate++;
            var selectedIds = m_selection1.GetObjectIds();
            var gridViewMode = m_dialogModel.ViewMode;
            // Only in SelectedObjectsOnly mode does the detail grid mirror the master. In other
            // modes only the viewer selection is updated.
            if (gridViewMode == ObjectFilterMode.SelectedObjectsOnly)
            {
                m_selection2.SetObjectIds(selectedIds);
                m_selection2.NotifyChanged();
            }
            // update viewer selection
            var viewSelection = m_viewerContext.getStackViewModel().getViewSelection();
            viewSelection.SetRange(selectedIds);
            m_suspendUpdate--;
        }

        private void OnGridView2SelectionChanged(object sender, EventArgs e)
        {
            if (m_suspendUpdate != 0)
            {
                return;
            }
            if (m_viewerContext == null)
            {
                return;
            }
            var viewSelection = m_viewerContext.getStackViewModel().getViewSelection();
            m_suspendUpdate++;
            // if in filtered view both selections have to be synchronized
            // so combine selection to view selection
            if (m_dialogModel.ViewMode == ObjectFilterMode.FilteredObjects)
            {
                // Only ids present in each grid's current rows are kept, and the set holds an id
                // selected in both grids once. For example, master {1,2} and detail {2,5} give
                // {1,2,5}.
                var selectedIds = new HashSet<long>();
                m_selection1.GetObjectIdsInView(selectedIds);
                m_selection2.GetObjectIdsInView(selectedIds);
                viewSelection.SetRange(selectedIds);
            }
            else if (m_dialogModel.ViewMode == ObjectFilterMode.SelectedObjectsOnly)
            {
                // selections are mirrorred, so set master selection to detail selection
                var selectedIds = m_selection2.GetObjectIds();
                m_selection1.SetObjectIds(selectedIds);
                m_selection1.NotifyChanged();
                // update viewer selection
                viewSelection.SetRange(selectedIds);
            }
            // In any other ViewMode a detail change is not propagated, and the counter is only
            // raised and lowered.
            m_suspendUpdate--;
        }

        /// <summary>
        /// Propagates new viewer context selections to linked grid view selections.
        /// </summary>
        /// <param name="source">The viewer selection source.</param>
        /// <param name="args">The (empty) viewer context arguments.</param>
        private void OnViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
        {
            // The guard is read when the delegate passed to BrowserUI.RunAsync runs, not when the
            // event fires. It therefore skips the update only if a grid handler is still running
            // at that moment.
            BrowserUI.RunAsync(() =>
            {
                if (m_suspendUpdate != 0)
                {
                    return;
                }
                m_suspendUpdate++;
                var viewSelection = source.ToArray();

                // update grid view selections
                m_selection1.SetObjectIds(viewSelection);
                // Both grids receive the same ids. The raised counter makes their Changed handlers
                // return early, so nothing is sent back to the viewer.
                m_selection1.NotifyChanged();
                m_selection2.SetObjectIds(viewSelection);
                m_selection2.NotifyChanged();

                // scroll to selected item if there is exactly one
                if (viewSelection.Length == 1)
                {
                    // A linear scan of the master view model's rows finds the first row with a
                    // matching Id. For example, selection {42} with row 7 holding Id 42 scrolls
                    // the master grid so that row 7 is displayed first. If no row matches, the
                    // scroll position is left unchanged.
                    var selectedId = viewSelection[0];
                    var viewItems = m_dialogModel.ViewModel1.Items;
                    for (int i = 0; i < viewItems.Count; i++)
                    {
                        var item = viewItems.GetItemAt(i) as calnera.objectstoreui.data.ObjectReference;
                        if (item != null && item.Id == selectedId)
                        {
                            m_gridView1.FirstDisplayedScrollingRowIndex = i;
                            break;
                        }
                    }
                }
                m_suspendUpdate--;
            });
        }
    }
}
