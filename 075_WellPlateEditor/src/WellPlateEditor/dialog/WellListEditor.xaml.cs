/*
 * Code-behind for a list editor: a changed selection is scrolled into view, and Enter in a
 * non-empty filter box clears the filter text and is marked handled, so the key press goes no
 * further.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace WellPlateEditor.dialog
{
    /// <summary>
    /// Interaction logic for WellListEditor.xaml
    /// </summary>
    public partial class WellListEditor : UserControl
    {
        public WellListEditor()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (sender as ListBox)?.ScrollIntoView((sender as ListBox)?.SelectedItem);
        }

        private void FilterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !string.IsNullOrEmpty(m_filterTextBox.Text))
            {
                e.Handled = true;
                m_filterTextBox.Text = string.Empty;
            }
        }
    }
}
