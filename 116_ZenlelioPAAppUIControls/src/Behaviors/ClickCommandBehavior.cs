namespace Zenlelio.PA.App.UI.Controls.Behaviors
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Xaml.Behaviors;

    /// <summary>
    /// Runs Command with CommandParameter when the mouse is released over the attached element. No
    /// mouse button is checked, so any released button counts.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ClickCommandBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(
                   "Command",
                   typeof(ICommand),
                   typeof(ClickCommandBehavior),
                   new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
                            DependencyProperty.Register(
                              "CommandParameter",
                              typeof(object),
                              typeof(ClickCommandBehavior),
                              new PropertyMetadata(null));

        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }

            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public object CommandParameter
        {
            get
            {
                return GetValue(CommandParameterProperty);
            }

            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        protected override void OnAttached()
        {
            AssociatedObject.MouseUp += AssociatedObjectOnMouseUp;
            // Runs after the MouseUp subscription. Any Background the Border had before attaching
            // is overwritten with Transparent.
            SetupClickability();
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // The Transparent background set on attach stays on the Border after detaching.
            AssociatedObject.MouseUp -= AssociatedObjectOnMouseUp;
            base.OnDetaching();
        }

        private void AssociatedObjectOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A null Command counts as not executable, so the release does nothing. Execute is
            // reached only when CanExecute returns true.
            if (Command?.CanExecute(CommandParameter) ?? false)
            {
                Command?.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Set a transparent background on associated object if it is a border - otherwise the mouse up
        /// will not fire.
        /// This is a very opinionated view on how to solve this, as it might not be what the caller
        /// wanted. Thus, this behavior is the right place, so that no one depends on that functionality in general,
        /// thus a simple refactoring will be possible.
        /// </summary>
        private void SetupClickability()
        {
            if (AssociatedObject is Border border)
                border.Background = Brushes.Transparent;
        }
    }
}
