/*
 * Pushes a text box's Text binding to its source when Enter is pressed, so bindings that normally
 * update on focus loss also commit on Enter.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    public class TextBoxUpdateOnEnterBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.KeyDown += TextBox_KeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= TextBox_KeyDown;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                TextBox? textBox = sender as TextBox;
                if (textBox is not null)
                {
                    // Without a binding on Text the update is skipped, but the Enter key is still
                    // marked handled.
                    textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                    e.Handled = true;
                }
            }
        }
    }
}
