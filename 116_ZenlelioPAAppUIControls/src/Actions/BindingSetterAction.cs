/*
 * When its trigger fires, this action assigns Value to a property of the target element. The
 * property is picked by name at run time through reflection. Both Value and TargetProperty are
 * dependency properties, so both can be bound in XAML.
 */
namespace Zenlelio.PA.App.UI.Controls.Actions
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Xaml.Behaviors;

    [ExcludeFromCodeCoverage]
    public class BindingSetterAction : TargetedTriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty ValueProperty =
                            DependencyProperty.Register(
                                      "Value",
                                      typeof(object),
                                      typeof(BindingSetterAction),
                                      new PropertyMetadata(null));

        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.Register(
                "TargetProperty",
                typeof(string),
                typeof(BindingSetterAction),
                new PropertyMetadata(null));

        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }

            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string TargetProperty
        {
            get
            {
                return (string)GetValue(TargetPropertyProperty);
            }

            set
            {
                SetValue(TargetPropertyProperty, value);
            }
        }

        protected override void Invoke(object parameter)
        {
            // Without a resolved target there is nothing to set, so the action does nothing.
            if (TargetObject == null)
                return;

            var objectType = TargetObject.GetType();

            // The lookup uses the runtime type, so properties declared on derived controls are
            // found too. A null TargetProperty makes GetProperty throw ArgumentNullException.
            var prop = objectType.GetProperty(TargetProperty);
            // An unknown property name gives null, and the assignment is skipped silently. A Value
            // whose type does not fit the property makes SetValue throw.
            prop?.SetValue(TargetObject, Value);
        }
    }
}
