/*
 * Converts an int to a culture-formatted percent string and back. As a markup extension it always
 * yields the shared Instance.
 */
#nullable enable

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace calnera.objectstoreui.wpf.dialogs
{
  [MarkupExtensionReturnType(typeof(IValueConverter))]
  class IntPercentConverter : MarkupExtension, IValueConverter
  {
    public static readonly IntPercentConverter Instance = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (targetType == typeof(string) && value is int nVal)
      {
        return nVal.ToString(culture) + culture.NumberFormat.PercentSymbol;
      }

      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is string sVal)
      {
        if (targetType == typeof(int) || targetType == typeof(int?))
        {
          sVal = sVal.Trim();

          // After trimming, one trailing percent symbol is stripped. If nothing remains, null is
          // returned.
          if (sVal.EndsWith(culture.NumberFormat.PercentSymbol))
          {
            sVal = sVal.Substring(0, sVal.Length - culture.NumberFormat.PercentSymbol.Length);
          }
          if (string.IsNullOrEmpty(sVal))
            return null;

          if (int.TryParse(sVal, NumberStyles.Integer, culture, out int nVal))
          {
            // Parsed values are clamped to 0..100, so "150%" gives 100 and "-5" gives 0.
            // Unparseable text returns UnsetValue, and the binding then leaves the source
            // unchanged.
            return Math.Min(Math.Max(0, nVal), 100);
          }
        }
      }

      return DependencyProperty.UnsetValue;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return Instance;
    }
  }
}
