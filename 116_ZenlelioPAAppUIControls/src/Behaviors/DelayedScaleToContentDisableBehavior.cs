/*
 * Hooks a window's visibility changes to switch its SizeToContent to Manual, so the size the
 * window took from its content when it appeared stays fixed afterwards; the handler is added on
 * attach and removed on detach.
 */
namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Xaml.Behaviors;
    using NLog.Fluent;
    using Toolkit.Common.Utility;

    [ExcludeFromCodeCoverage]
    public class DelayedScaleToContentDisableBehavior : Behavior<Window>
    {
        private readonly UnoCall _disableContentScaling;

        public DelayedScaleToContentDisableBehavior()
        {
            // DisableContentScaling is handed to a UnoCall. Every visibility change, including
            // hiding, goes through its RunOnce instead of calling the method directly.
            _disableContentScaling = new UnoCall(DisableContentScaling);
        }

        private void DisableContentScaling()
        {
            Log.Debug("Setting SizeToContent to Manual");
            AssociatedObject.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnAttached()
        {
            AssociatedObject.IsVisibleChanged += AssociatedObjectOnIsVisibleChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.IsVisibleChanged -= AssociatedObjectOnIsVisibleChanged;
            base.OnDetaching();
        }

        private void AssociatedObjectOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Log.Debug("Visibility of window changed.");
            _disableContentScaling.RunOnce();
        }
    }
}
