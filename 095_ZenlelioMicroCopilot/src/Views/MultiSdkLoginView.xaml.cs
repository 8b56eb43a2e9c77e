/*
 * Attaches to a button and, on each preview key press or left mouse press, sets its
 * CommandParameter to a boolean from the Control key state, so the command sees that value when
 * the click runs.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Zenlelio.Micro.Copilot.Views
{
    public class LoginForcePromptBehavior : Behavior<Button>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // Preview events arrive before the button raises Click, so the parameter is already
            // current when the command executes.
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
            AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
            AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;

            base.OnDetaching();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            SetCommandParameter();
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetCommandParameter();
        }

        private void SetCommandParameter()
        {
            // Holding Control gives false and no Control gives true, whatever other modifiers are
            // down.
            AssociatedObject.CommandParameter = !Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        }
    }
}
