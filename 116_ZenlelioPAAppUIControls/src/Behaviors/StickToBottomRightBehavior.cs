/*
 * Keeps a window pinned to the bottom-right corner of the primary screen's work area. It
 * recomputes the position when the window loads, when its visibility changes and after every
 * layout pass. All three handlers share UpdatePosition and are removed again on detach.
 */
namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Xaml.Behaviors;

    [ExcludeFromCodeCoverage]
    public class StickToBottomRightBehavior : Behavior<Window>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Loaded += AssociatedObjectOnLoaded;
            AssociatedObject.IsVisibleChanged += AssociatedObjectOnIsVisibleChanged;
            // LayoutUpdated fires after each layout pass, so a window that changes size is moved
            // back into the corner.
            AssociatedObject.LayoutUpdated += AssociatedObjectOnLayoutUpdated;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObjectOnLoaded;
            AssociatedObject.IsVisibleChanged -= AssociatedObjectOnIsVisibleChanged;
            AssociatedObject.LayoutUpdated -= AssociatedObjectOnLayoutUpdated;
            base.OnDetaching();
        }

        private void AssociatedObjectOnLayoutUpdated(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        private void AssociatedObjectOnLoaded(object sender, RoutedEventArgs e)
        {
            UpdatePosition();
        }

        private void AssociatedObjectOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            var w = AssociatedObject;
            var screenWidth = SystemParameters.WorkArea.Width;
            var screenHeight = SystemParameters.WorkArea.Height;

            // The position is computed from the set Width and Height. For example, a 1920 by 1040
            // work area and a 300 by 200 window give Left 1620 and Top 840.
            w.Left = screenWidth - w.Width;
            w.Top = screenHeight - w.Height;
        }
    }
}
