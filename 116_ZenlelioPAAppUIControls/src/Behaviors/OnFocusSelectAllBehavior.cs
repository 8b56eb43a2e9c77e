/*
 * Selects all text of a TextBox each time it receives focus, so typing replaces the existing
 * content; the GotFocus handler is added on attach and removed on detach.
 */
namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Xaml.Behaviors;

    [ExcludeFromCodeCoverage]
    public class OnFocusSelectAllBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.GotFocus += AssociatedObjectOnGotFocus;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotFocus -= AssociatedObjectOnGotFocus;
            base.OnDetaching();
        }

        private void AssociatedObjectOnGotFocus(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SelectAll();
        }
    }
}
