/*
 * Lets the user reorder the ConfigAggregateViewModel's Columns by dragging list items. Pressing
 * the left button and moving over an item starts a Move drag whose DropTargetInfo carries the
 * item's data context as source. The drag-enter handlers mark the item under the pointer through
 * the DropTargetInfo.IsDropTargetProperty attached property. The drop handlers fill in the target
 * data context and move the column within Columns. m_dropTargetItem holds the one marked item so
 * its marker can be cleared before another is set, and a selection change scrolls the selected
 * item into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Vision.Wpf.Controls;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Interaction logic for ColumnListEditor.xaml
    /// </summary>
    public partial class ColumnListEditor : UserControl
    {
        /// <summary>
        /// The item that currently carries the drop-target marker, or null; it is changed only
        /// through SetDropTargetItem.
        /// </summary>
        private ListBoxItem m_dropTargetItem;

        public ColumnListEditor()
        {
            InitializeComponent();
        }

        #region drag & drop
        private void ListBoxItem_DragEnter(object sender, DragEventArgs e)
        {
            this.SetDropTargetItem(sender as ListBoxItem);

            // Marking the event handled stops the routed event from reaching handlers further up
            // the tree that don't ask for handled events.
            e.Handled = true;
        }

        private void ListBoxItem_DragLeave(object sender, DragEventArgs e)
        {
            SetDropTargetItem(null);
        }

        private void ListBoxItem_Drop(object sender, DragEventArgs e)
        {
            // Drags that did not start in drag_MouseMove carry no DropTargetInfo and are ignored.
            DropTargetInfo data = e.Data.GetData("DropTargetInfo") as DropTargetInfo;

            if (data != null && sender is FrameworkElement element)
            {
                data.TargetItem = element.DataContext;

                this.PerformDragDrop(data);

                e.Handled = true;
            }
        }

        private void ListBox_DragEnter(object sender, DragEventArgs e)
        {
            var listBox = sender as ListBox;
            // Entering the list outside any item marks the last item, which matches the
            // last-position fallback in PerformDragDrop.
            var targetItem = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.Items.Count - 1) as ListBoxItem;

            this.SetDropTargetItem(targetItem);
        }

        private void ListBox_Drop(object sender, DragEventArgs e)
        {
            DropTargetInfo data = e.Data.GetData("DropTargetInfo") as DropTargetInfo;

            if (data != null && sender is FrameworkElement element)
            {
                // When the list's own data context is not an entry of Columns, IndexOf returns -1
                // and PerformDragDrop moves the column to the end.
                data.TargetItem = element.DataContext;

                this.PerformDragDrop(data);

                e.Handled = true;
            }
        }

        private void drag_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender is FrameworkElement element)
                {
                    DropTargetInfo data = new()
                    {
                        SourceItem = element.DataContext
                    };

                    var dataObject = new DataObject("DropTargetInfo", data);
                    // DoDragDrop blocks until the drag ends, so the marker is cleared afterwards
                    // even when no drop handler ran.
                    DragDrop.DoDragDrop(element, dataObject, DragDropEffects.Move);

                    this.SetDropTargetItem(null);
                }
            }
        }

        private void SetDropTargetItem(ListBoxItem item)
        {
            // Acting only on a change means repeated DragEnter events on the same item leave the
            // attached property untouched.
            if (this.m_dropTargetItem != item)
            {
                // remove marker
                this.m_dropTargetItem?.ClearValue(DropTargetInfo.IsDropTargetProperty);

                this.m_dropTargetItem = item;
                // A selected item never gets the marker, so targeting it only clears the old
                // marker.
                if (this.m_dropTargetItem != null && this.m_dropTargetItem.IsSelected == false)
                {
                    // add new marker
                    this.m_dropTargetItem?.SetValue(DropTargetInfo.IsDropTargetProperty, true);
                }
            }
        }

        private void PerformDragDrop(DropTargetInfo data)
        {
            var viewModel = base.DataContext as ConfigAggregateViewModel;

            var sourceIndex = viewModel.Columns.IndexOf(data.SourceItem as ColumnViewModel);
            // A source that is not in Columns aborts the move.
            if (sourceIndex == -1)
            {
                return;
            }

            var targetIndex = viewModel.Columns.IndexOf(data.TargetItem as ColumnViewModel);
            if (targetIndex == -1)
            {
                targetIndex = viewModel.Columns.Count - 1;
            }

            // Move removes the column and then inserts it at the new index. For [A,B,C,D],
            // dropping B on C gives Move(1,2), which is [A,C,B,D], and dropping D on B gives
            // Move(3,1), which is [A,D,B,C].
            viewModel.Columns.Move(sourceIndex, targetIndex);

            this.SetDropTargetItem(null);
        }
        #endregion drag & drop

        private void ColumnListEditor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ColumnsListView.SelectedItem != null)
            {
                this.ColumnsListView.ScrollIntoView(this.ColumnsListView.SelectedItem);
            }
        }
    }
}
