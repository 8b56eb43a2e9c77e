/*
 * Lookless control describing a two-button bar: for each of a primary and a secondary button it
 * holds a command, a style and the content to display. Nothing here executes the commands or
 * builds the buttons; the values are dependency properties for the control's template to bind, and
 * the style keyed to SaveBar is found through the default style key set in the static constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.PA.App.UI.Controls
{
    public class SaveBar : Control
    {
        public static readonly DependencyProperty PrimaryButtonCommandProperty =
            DependencyProperty.Register("PrimaryButtonCommand", typeof(ICommand), typeof(SaveBar), new PropertyMetadata(default(ICommand)));

        public ICommand PrimaryButtonCommand
        {
            get => (ICommand)GetValue(PrimaryButtonCommandProperty);
            set => SetValue(PrimaryButtonCommandProperty, value);
        }

        public static readonly DependencyProperty PrimaryButtonStyleProperty =
            DependencyProperty.Register("PrimaryButtonStyle", typeof(Style), typeof(SaveBar), new PropertyMetadata(default(Style)));

        public Style PrimaryButtonStyle
        {
            get => (Style)GetValue(PrimaryButtonStyleProperty);
            set => SetValue(PrimaryButtonStyleProperty, value);
        }

        /// <summary>
        /// default! is the null literal with the nullable warning suppressed, so the content starts
        /// as null, as do the commands and styles.
        /// </summary>
        public static readonly DependencyProperty PrimaryButtonContentProperty =
            DependencyProperty.Register("PrimaryButtonContent", typeof(object), typeof(SaveBar), new PropertyMetadata(default!));

        public object PrimaryButtonContent
        {
            get => GetValue(PrimaryButtonContentProperty);
            set => SetValue(PrimaryButtonContentProperty, value);
        }

        /// <summary>
        /// Mirrors the primary trio; the two buttons' properties are independent, so setting one
        /// does not affect the other.
        /// </summary>
        public static readonly DependencyProperty SecondaryButtonCommandProperty =
            DependencyProperty.Register("SecondaryButtonCommand", typeof(ICommand), typeof(SaveBar), new PropertyMetadata(default(ICommand)));

        public ICommand SecondaryButtonCommand
        {
            get => (ICommand)GetValue(SecondaryButtonCommandProperty);
            set => SetValue(SecondaryButtonCommandProperty, value);
        }

        public static readonly DependencyProperty SecondaryButtonStyleProperty =
            DependencyProperty.Register("SecondaryButtonStyle", typeof(Style), typeof(SaveBar), new PropertyMetadata(default(Style)));

        public Style SecondaryButtonStyle
        {
            get => (Style)GetValue(SecondaryButtonStyleProperty);
            set => SetValue(SecondaryButtonStyleProperty, value);
        }

        public static readonly DependencyProperty SecondaryButtonContentProperty =
            DependencyProperty.Register("SecondaryButtonContent", typeof(object), typeof(SaveBar), new PropertyMetadata(default!));

        public object SecondaryButtonContent
        {
            get => GetValue(SecondaryButtonContentProperty);
            set => SetValue(SecondaryButtonContentProperty, value);
        }

        static SaveBar()
        {
            // Makes WPF look up the default style keyed by typeof(SaveBar) in the theme resources
            // rather than the one for its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SaveBar), new FrameworkPropertyMetadata(typeof(SaveBar)));
        }
    }
}
