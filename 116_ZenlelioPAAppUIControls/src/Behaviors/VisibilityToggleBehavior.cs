/*
 * Drives an element's Visibility from a bindable bool: true shows the element, and false collapses
 * it so it takes no layout space. Changes made before attachment are ignored because
 * AssociatedObject is still null; OnAttached then applies the current value.
 */
namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Xaml.Behaviors;

    [ExcludeFromCodeCoverage]
    public class VisibilityToggleBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty VisibleProperty =
                   DependencyProperty.Register(
                       "Visible",
                       typeof(bool),
                       typeof(VisibilityToggleBehavior),
                       new PropertyMetadata(false, VisiblePropertyChanged));

        public bool Visible
        {
            get
            {
                return (bool)GetValue(VisibleProperty);
            }

            set
            {
                SetValue(VisibleProperty, value);
            }
        }

        private static void VisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VisibilityToggleBehavior behavior)
                if (e.NewValue is bool visible)
                    UpdateState(visible, behavior);
                else
                    UpdateState(false, behavior);
        }

        private static void UpdateState(bool visible, VisibilityToggleBehavior behavior)
        {
            if (behavior.AssociatedObject != null)
                behavior.AssociatedObject.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnAttached()
        {
            UpdateState(Visible, this);
            base.OnAttached();
        }
    }
}
