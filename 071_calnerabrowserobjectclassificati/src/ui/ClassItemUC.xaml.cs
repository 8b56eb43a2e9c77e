/*
 * Code-behind for the object list of one class entry. It forwards selection, focus and
 * double-clicks from the ListBox to the ClassItemViewModel in the DataContext and to the item view
 * models.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using calnera.browser.objectclassification.model;

namespace calnera.browser.objectclassification.ui
{
    public partial class ClassItem : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not a ClassItemViewModel; the handlers check for this
        /// before use.
        /// </summary>
        public ClassItemViewModel ViewModel => DataContext as ClassItemViewModel;

        public ClassItem()
        {
            InitializeComponent();
        }

        private void ListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
                lb.Focus();
            // Marking the tunneling event as handled keeps the right-click from reaching the
            // items, so the click focuses the list without changing its selection.
            e.Handled = true;
        }

        private void OnListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox lb)
            {
                if (lb.SelectedItem is ObjectItemViewModel itemVm)
                {
                    itemVm.FocusCommand.Execute(itemVm);
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                // Both queries map the changed items to their ids and are deferred; they run only
                // when ChangeSelection enumerates them.
                var addedItems = from i in e.AddedItems.Cast<ObjectItemViewModel>() select i.Id;
                var removedItems = from i in e.RemovedItems.Cast<ObjectItemViewModel>() select i.Id;

                ViewModel.ChangeSelection(addedItems, removedItems);
            }
        }

        private void ListBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.ChangeFocus();
            }
        }
    }
}
