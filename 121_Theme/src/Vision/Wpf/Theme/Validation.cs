/*
 * Declares an attached boolean UseValidation flag, false by default, that any element can carry;
 * these accessors only store and read it, and nothing in this class acts on it.
 */
using System.Windows;

namespace Vision.Wpf.Theme;

public static class Validation
{
    public static readonly DependencyProperty UseValidationProperty = DependencyProperty.RegisterAttached(
        "UseValidation", typeof(bool), typeof(Validation), new(false));

    public static bool GetUseValidation(DependencyObject obj)
    {
        return (bool)obj.GetValue(UseValidationProperty);
    }

    public static void SetUseValidation(DependencyObject obj, bool value)
    {
        obj.SetValue(UseValidationProperty, value);
    }
}
