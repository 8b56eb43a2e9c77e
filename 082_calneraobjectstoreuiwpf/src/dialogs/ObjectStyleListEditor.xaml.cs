/*
 * List editor that reorders the Items of a StyleDialogModel DataContext, either with up/down
 * buttons or by drag and drop. A drag starts on mouse move with the left button down and carries
 * the dragged element's DataContext in a DropTargetInfo. A drop on an item or on the list fills in
 * the target and moves the source item to the target's index, or to the end if the target is not
 * in Items. During the drag, one list item at a time is flagged as the drop target through an
 * attached property, and the flag is cleared when the drag finishes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
  /// <summary>
  /// Interaction logic for ObjectStyleListEditor.xaml
  /// </summary>
  public partial class ObjectStyleListEditor : UserControl
  {
    public ObjectStyleListEditor()
    {
      this.InitializeComponent();
    }

    private void btnUp_Click(object sender, RoutedEventArgs e)
    {
      var model = (e.Source as FrameworkElement).DataContext as ObjectStyleModel;
      var styleModel = DataContext as StyleDialogModel;
      int i = styleModel.Items.IndexOf(model);
      // Moving up stops at index 0 and is refused when the item directly above is global.
      if (i > 0 && !styleModel.Items[i - 1].IsGlobal)
        styleModel.Items.Move(i, i - 1);
    }

    private void btnDown_Click(object sender, RoutedEventArgs e)
    {
      var model = (e.Source as FrameworkElement).DataContext as ObjectStyleModel;
      var styleModel = DataContext as StyleDialogModel;
      int i = styleModel.Items.IndexOf(model);
      if (i < styleModel.Items.Count - 1)
        styleModel.Items.Move(i, i + 1);
    }

    private void ListBoxItem_DragEnter(object sender, DragEventArgs e)
    {
      SetDropTargetItem(sender as ListBoxItem);
      e.Handled = true;
    }

    private void ListBoxItem_DragLeave(object sender, DragEventArgs e)
    {
      SetDropTargetItem(null);
    }

    private void ListBoxItem_Drop(object sender, DragEventArgs e)
    {
      var data = e.Data.GetData("DropTargetInfo") as DropTargetInfo;
      var target = (sender as FrameworkElement);
      if (target != null && data != null)
      {
        data.TargetItem = target.DataContext;
        PerformDragDrop(data);
        e.Handled = true;
      }
    }

    private void ListBox_DragEnter(object sender, DragEventArgs e)
    {
      var list = (sender as ListBox);
      // Highlights the last item, because a drop on the list itself moves the item to the end.
      var lastItem = list.ItemContainerGenerator.ContainerFromIndex(list.Items.Count - 1) as ListBoxItem;
      SetDropTargetItem(lastItem);
    }

    private void ListBox_Drop(object sender, DragEventArgs e)
    {
      var data = e.Data.GetData("DropTargetInfo") as DropTargetInfo;
      var target = (sender as FrameworkElement);
      if (target != null && data != null)
      {
        data.TargetItem = target.DataContext;
        PerformDragDrop(data);
        e.Handled = true;
      }
    }

    private void drag_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        var element = sender as FrameworkElement;
        if (element != null)
        {
          var data = new DataObject("DropTargetInfo", new DropTargetInfo() { SourceItem = element.DataContext });
          DragDrop.DoDragDrop(element, data, DragDropEffects.Move);
          SetDropTargetItem(null);
        }
      }
    }

    private ListBoxItem m_dropTargetItem = null;

    private void SetDropTargetItem(ListBoxItem item)
    {
      // Only a change of target clears the old highlight and sets a new one, and the selected item
      // is never highlighted.
      if (m_dropTargetItem != item)
      {
        m_dropTargetItem?.ClearValue(DropTargetInfo.IsDropTargetProperty);

        m_dropTargetItem = item;

        if (m_dropTargetItem != null && !m_dropTargetItem.IsSelected)
        {
          m_dropTargetItem?.SetValue(DropTargetInfo.IsDropTargetProperty, true);
        }
      }
    }

    private void PerformDragDrop(DropTargetInfo data)
    {
      var styleModel = DataContext as StyleDialogModel;
      int from = styleModel.Items.IndexOf(data.SourceItem as ObjectStyleModel);
      if (from == -1) return;
      int to = styleModel.Items.IndexOf(data.TargetItem as ObjectStyleModel);
      // A target that is not in Items, such as the list's own DataContext, sends the item to the
      // end; with 5 items that is index 4.
      if (to == -1) to = styleModel.Items.Count - 1;

      styleModel.Items.Move(from, to);

      SetDropTargetItem(null);
    }
  }
}
