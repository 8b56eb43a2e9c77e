using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace calnera.objectstoreui.wpf.preferences
{
    /// <summary>
    /// Interaction logic for ObjectStylePreferences.xaml
    /// </summary>
    public partial class ObjectStylePreferences : UserControl
    {
        public ObjectStylePreferences()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Triggers the binding update when the user leaves a text box.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            BindingExpression binding = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            binding.UpdateSource();
            binding.UpdateTarget();
        }
    }
}
