/*
 * Switches a user control between a view element and an edit element. BeginEdit shows and focuses
 * the edit element and hides the view element, and EndEdit restores the view and collapses the
 * edit element. Editing ends when the edit element loses focus or Enter is pressed in the view
 * element.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace metadataviewer.controls
{
    /// <summary>
    /// Interaction logic for EditBox.xaml
    /// </summary>
    public partial class EditBox : UserControl
    {
        public EditBox()
        {
            InitializeComponent();
        }

        public void BeginEdit()
        {
            m_edit.Visibility = System.Windows.Visibility.Visible;
            m_edit.Focus();

            // Hidden, unlike Collapsed, keeps the view element's space in the layout while
            // editing.
            m_view.Visibility = System.Windows.Visibility.Hidden;
        }

        public void EndEdit()
        {
            m_view.Visibility = System.Windows.Visibility.Visible;
            // Collapsed removes the edit element from the layout, so only the view takes up space.
            m_edit.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void M_edit_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            EndEdit();
        }

        private void M_view_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Enter)
            {
                EndEdit();
                // Marking the key as handled stops it from reaching further routed handlers.
                e.Handled = true;
            }
        }
    }
}
