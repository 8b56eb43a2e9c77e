using System;
using TeltaTec.CS;

namespace calnera.analysisui.wpf
{
  class StringPluralFormatProvider : IFormatProvider, ICustomFormatter
  {
    /// <summary>
    /// The same instance serves as both format provider and custom formatter for any requested
    /// type.
    /// </summary>
    public object GetFormat(Type formatType)
    {
      return this;
    }

    /// <summary>
    /// A format "singular;plural" writes the number with the word that fits it ("1 operation",
    /// "3 operations"); any other format is the argument's own formatting.
    /// </summary>
    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      var parts = format?.Split(';');
      if (parts == null || parts.Length != 2 || arg == null || !IsNumber(arg))
      {
        return arg is IFormattable formattable
          ? formattable.ToString(format, System.Globalization.CultureInfo.CurrentCulture)
          : arg?.ToString() ?? string.Empty;
      }

      var count = Convert.ToDecimal(arg);
      return string.Format("{0} {1}", arg, count == 1 ? parts[0] : parts[1]);
    }

    private static bool IsNumber(object arg)
    {
      return arg is int || arg is long || arg is short || arg is uint || arg is ulong || arg is ushort ||
             arg is byte || arg is decimal || arg is double || arg is float;
    }
  }
}
