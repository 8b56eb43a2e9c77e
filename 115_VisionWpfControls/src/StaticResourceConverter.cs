/*
 * Looks up a resource by the bound string key. It searches from the root element of the XAML that
 * declares the converter, or from the application when no Control root was found.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xaml;

namespace Vision.Wpf.Controls;

[MarkupExtensionReturnType(typeof(IValueConverter))]
public sealed class StaticResourceConverter : MarkupExtension, IValueConverter
{
	/// <summary>
	/// Captured in ProvideValue; each markup use keeps its own converter and root.
	/// </summary>
	private Control? _target;


	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
		{
			return null;
		}

		var text = (string)value;
		// FindResource throws on a missing key rather than returning null. The application lookup
		// therefore runs only when no Control root was captured.
		return _target?.FindResource(text) ?? Application.Current.FindResource(text);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		if (serviceProvider.GetService(typeof(IRootObjectProvider)) is not IRootObjectProvider rootObjectProvider)
		{
			return this;
		}

		_target = rootObjectProvider.RootObject as Control;
		return this;
	}
}
