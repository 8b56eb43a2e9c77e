/*
 * Operation picker control that binds to an OperationSelectionViewModel, focuses the filter box on
 * load and lets the user add operations by button, double-click, Enter or drag. Adding and closing
 * are handed to the host through AddAction and CloseAction, either of which may be left null.
 * Arrow keys in the filter box move the list selection over enabled, visible and open items only.
 * F1 opens help for the selected operation from the list, and general picker help from the
 * control.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static calnera.analysis.AnalysisCore;
using calnera.analysis.core;
using BrowserControls;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf;

internal partial class OperationSelection : UserControl
{
    private OperationSelectionViewModel m_model;

    /// <summary>
    /// The parameterless constructor builds a model for the VoxelResult category with an empty
    /// string array.
    /// </summary>
    public OperationSelection() : this(OperationSelectionViewModel.Create(OperationCategory.VoxelResult, new string[0]))
    {
    }

    public OperationSelection(OperationSelectionViewModel model)
    {
        // DataContext is set before InitializeComponent, so the bindings in the XAML see the model
        // from the start.
        m_model = model;
        DataContext = model;
        InitializeComponent();
        Loaded += (s, e) => m_filterTextBox.Focus();
    }

    public Action CloseAction { get; set; }
    public Action<OperationDescriptorViewItem> AddAction { get; set; }

    public OperationSelectionViewModel Model => m_model;

    private void OnAddButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        AddSelected(false);
    }

    private void OnCloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        CloseAction?.Invoke();
    }

    private void OnFilterTextBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Enter adds from the filter box only when exactly one item is selected and that item
            // is open; holding Ctrl also closes the picker afterwards.
            if (m_view.SelectedItems.Count == 1)
            {
                if (m_view.SelectedItem is OperationDescriptorViewItem selectedItem && selectedItem.IsOpen)
                {
                    var close = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                    AddSelected(close);
                }
            }
        }
    }

    private void OnFilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Escape:
                // Escape is consumed only when it clears non-empty text; with an empty box it
                // stays unhandled for other handlers.
                if (!string.IsNullOrEmpty(m_filterTextBox.Text))
                {
                    e.Handled = true;
                    m_filterTextBox.Text = string.Empty;
                }
                break;
            case Key.Up:
                var selectedItem = m_view.SelectedItem as OperationDescriptorViewItem;
                var currentItems = m_view.Items.Cast<OperationDescriptorViewItem>().ToList();
                if (selectedItem != null)
                {
                    // Only the items before the selection are kept; with no selection the whole
                    // list is searched, so Up picks the last eligible item.
                    currentItems = currentItems.GetRange(0, currentItems.IndexOf(selectedItem));
                }

                // Example: with items A, B (disabled) and C (selected), the candidates are A and
                // B, and LastOrDefault skips B to select A.
                var previousItem = currentItems.LastOrDefault(x => x.IsEnabled && x.IsVisible && x.IsOpen);
                if (previousItem != null)
                {
                    m_view.SelectedItem = previousItem;
                    m_view.ScrollIntoView(m_view.SelectedItem);
                }
                break;
            case Key.Down:
                selectedItem = m_view.SelectedItem as OperationDescriptorViewItem;
                var nextItems = m_view.Items.Cast<OperationDescriptorViewItem>().ToList().AsEnumerable();
                if (selectedItem != null)
                {
                    // Skipping up to and including the selected item starts the search just after
                    // it; with no selection, Down picks the first eligible item.
                    nextItems = nextItems.SkipWhile(x => x != selectedItem).Skip(1);
                }
                var nextItem = nextItems.FirstOrDefault(x => x.IsEnabled && x.IsVisible && x.IsOpen);
                if (nextItem != null)
                {
                    m_view.SelectedItem = nextItem;
                    m_view.ScrollIntoView(m_view.SelectedItem);
                }
                break;
        }
    }

    private void OnHideWarning_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        m_model.ShowWarning = false;
    }

    private void OnListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        AddSelected(false);
    }

    private void OnListBox_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var close = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            AddSelected(close);
            e.Handled = true;
        }
        else if (e.Key == Key.F1)
        {
            // For an open item, F1 looks up the full descriptor by Id to open that operation's own
            // help topic.
            if (m_view.SelectedItem is OperationDescriptorViewItem opItem && opItem.IsOpen)
            {
                var opDecriptor = AnalysisExtensionRegistry.GetOperationDescriptor(opItem.Id);
                ContextHelpProvider.ShowHelp(opDecriptor.HelpId);
            }
        }
    }

    private void OnListBoxItem_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            if (sender is ListBoxItem listBoxItem && listBoxItem.Content is OperationDescriptorViewItem opDescView)
            {
                // The drag payload is only the operation Id, stored under the OperationDescriptor
                // type as its format and offered as a copy.
                var dataObj = new System.Windows.DataObject();
                dataObj.SetData(typeof(OperationDescriptor), opDescView.Id);
                System.Windows.DragDrop.DoDragDrop(this, dataObj, System.Windows.DragDropEffects.Copy);
            }
        }
    }

    private void OnOperationSelection_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.F1)
        {
            ContextHelpProvider.ShowHelp(1025);
            e.Handled = true;
        }
    }

    private void OnToggleButton_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is ToggleButton toggleButton)
        {
            // Right checks and Left unchecks the toggle; marking the key handled keeps the arrow
            // keys from doing their default navigation.
            if (e.Key == Key.Right)
            {
                toggleButton.IsChecked = true;
                e.Handled = true;
            }
            if (e.Key == Key.Left)
            {
                toggleButton.IsChecked = false;
                e.Handled = true;
            }
        }
    }

    private void AddSelected(bool close)
    {
        // The selection is copied to a list before AddAction is invoked, so the loop does not
        // enumerate the live collection. With nothing selected, neither action runs.
        var selectedItems = m_view.SelectedItems.OfType<OperationDescriptorViewItem>().ToList();
        if (selectedItems.Count > 0)
        {
            foreach (var opDescription in selectedItems)
            {
                AddAction?.Invoke(opDescription);
            }
            if (close)
            {
                CloseAction?.Invoke();
            }
        }
    }
}
