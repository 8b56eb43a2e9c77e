/*
 * Button that also runs its Command when the left mouse button is released over the template's
 * PART_Frame element. OnApplyTemplate looks that part up and attaches the release handler, which
 * checks CanExecute with the current CommandParameter before calling Execute.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.PA.App.UI.Controls
{
    [ExcludeFromCodeCoverage]
    [TemplatePart(Name = PartNameFrame, Type = typeof(UIElement))]
    public class ImageButton : Button
    {
        public const string PartNameFrame = "PART_Frame";

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(default(ImageSource)));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no element by this name, or it is not a UIElement, the release
            // handler is never attached and no error is raised.
            if (Template.FindName(PartNameFrame, this) is UIElement element)
            {
                element.MouseLeftButtonUp += UiElementOnMouseLeftButtonUp;
            }
        }

        /// <summary>
        /// A PART_Frame release with no Command set does nothing.
        /// </summary>
        private void UiElementOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The parameter is read once so CanExecute and Execute see the same value.
            var commandParameter = CommandParameter;

            if (Command == null || !Command.CanExecute(commandParameter))
                return;

            Command.Execute(commandParameter);
        }
    }
}
