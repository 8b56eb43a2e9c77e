/*
 * Exposes PasswordBox.Password as a dependency property that binds two-way by default. Typing in
 * the box copies the password into Password, and a value set on Password from a binding is pushed
 * back into the box with the caret moved to the end.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    public class PasswordBoxBindingBehavior : Behavior<PasswordBox>
    {
        public string Password
        {
            get => (string)this.GetValue(PasswordProperty);
            set => this.SetValue(PasswordProperty, value);
        }

        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register(
                nameof(Password),
                typeof(string),
                typeof(PasswordBoxBindingBehavior),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(PasswordChanged))
            );

        protected override void OnAttached()
        {
            this.AssociatedObject.PasswordChanged += Box_PasswordChanged;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.PasswordChanged -= Box_PasswordChanged;
        }

        void Box_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.Password = AssociatedObject.Password;
        }

        static void PasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var attObj = d as PasswordBoxBindingBehavior;
            var box = attObj.AssociatedObject;
            // This raises PasswordChanged, which writes the same string back to Password. The
            // property system only calls PasswordChanged when the value changes, so the round trip
            // stops there.
            box.Password = (string)e.NewValue;

            // move caret to end
            box.GetType().GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(box, new object[]{box.Password.Length, 0});
        }

        protected override Freezable CreateInstanceCore()
        {
            return this;
        }
    }
}
