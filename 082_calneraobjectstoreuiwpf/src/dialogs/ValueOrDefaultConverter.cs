/*
 * Converters that show a nullable struct as its plain value, with null shown as the default (0 for
 * int). Null is passed back unchanged, and any other value goes through the subclass's ConvertT,
 * which here is Convert.ToInt32.
 */
#nullable enable
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace calnera.objectstoreui.wpf.dialogs
{
  internal abstract class ValueOrDefaultConverter<T> : IValueConverter where T : struct
  {
    protected abstract T ConvertT(object value);

    public object? Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return default(T);

      // The check matches a boxed T, so GetValueOrDefault only unboxes it; values of other types
      // give UnsetValue.
      if (value is T?)
        return ((T?)value).GetValueOrDefault();

      return DependencyProperty.UnsetValue;
    }

    public object? ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return null;

      return ConvertT(value);
    }
  }

  internal class IntValueOrDefaultConverter : ValueOrDefaultConverter<int>
  {
    protected override int ConvertT(object value)
    {
      return System.Convert.ToInt32(value);
    }
  }
}
