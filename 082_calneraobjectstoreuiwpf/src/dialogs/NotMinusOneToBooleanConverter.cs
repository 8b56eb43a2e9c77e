/*
 * Maps an int to true unless it is -1; null or a non-int counts as 0 and so gives true. Converting
 * back, true gives 0 and false gives -1.
 */
using System;
using System.Globalization;
#nullable enable
using System.Windows;
using System.Windows.Data;

namespace calnera.objectstoreui.wpf.dialogs
{
  internal class NotMinusOneToBooleanConverter : IValueConverter
  {
    public object Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
      int nVal = (value as int?)??0;

      return nVal != -1;
    }

    public object ConvertBack(object? value, Type targetType, object parameter, CultureInfo culture)
    {
      bool bVal = (value as bool?) ?? false;

      return bVal ? 0 : -1;
    }
  }
}
