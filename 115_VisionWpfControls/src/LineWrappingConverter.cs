/*
 * Inserts line breaks into bound text for display and strips every newline when converting back.
 * The break length comes from an int ConverterParameter, or defaults to 75.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Vision.Wpf.Controls;

/// <summary>
/// Converter to wrap lines after a given number of characters
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public class LineWrappingConverter : MarkupExtension, IValueConverter
{
	public static readonly LineWrappingConverter Instance = new();

	public const int DefaultLineLength = 75;
	public static string ApplyTextWrapping(string text, int lineLength = DefaultLineLength)
	{
		// Matches exactly lineLength characters followed by one whitespace character, then adds a
		// newline after it. With length 5, "hello world again" becomes "hello \nworld \nagain". A
		// new Regex is built on each call.
		return new Regex($"(.{{{lineLength}}}\\s)").Replace(text, "$1\n");
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
		{
			return DependencyProperty.UnsetValue;
		}

		var wrappedLines = value.ToString();
		if (wrappedLines == null)
		{
			return DependencyProperty.UnsetValue;
		}

		var lineLength = DefaultLineLength;
		// Only a boxed int overrides the default; a string parameter such as "40" leaves 75.
		if (parameter is int)
		{
			var paramLength = (int)parameter;
			lineLength = paramLength;
		}

		return ApplyTextWrapping(wrappedLines, lineLength);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
		{
			return DependencyProperty.UnsetValue;
		}

		var result = value.ToString();
		if (result == null)
		{
			return DependencyProperty.UnsetValue;
		}

		// Removes every newline, including ones already in the source text. The whitespace before
		// each inserted break is left in place.
		return result.Replace("\n", "");
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return Instance;
	}
}
