/*
 * On Enter or when the text box loses keyboard focus, pushes its Text to the bound source and
 * reads it straight back, so the box shows the value as the source stored it, for example after a
 * setter rounds or clamps it.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    public class TextBoxTwoWayUpdateBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.KeyDown += TextBox_KeyDown;
            AssociatedObject.LostKeyboardFocus += TextBox_LostKeyboardFocus;
        }

        private void TextBox_LostKeyboardFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateBinding();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= TextBox_KeyDown;
            AssociatedObject.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                UpdateBinding();
            }
        }

        private void UpdateBinding()
        {
            var bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            // A text box with no binding on Text has no expression, and then nothing happens.
            if (bindingExpression != null)
            {
                // Writing to the source must come first; reading the target first would overwrite
                // the typed text before it is saved.
                bindingExpression.UpdateSource();
                bindingExpression.UpdateTarget();
            }
        }
    }
}
