/*
 * Validates text input as a number within an inclusive range. The bounds and an optional unit
 * suffix live on a separate DependencyObject, because a ValidationRule isn't a DependencyObject
 * and can't be a binding target. Validate strips the suffix and parses with the invariant culture.
 * It then compares the result against Min and Max.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls;

public class MinMaxFloatRule : ValidationRule
{
	public MinMaxFloatRule()
	{
	}

	public override ValidationResult Validate(object value, CultureInfo cultureInfo)
	{
		var scanResult = 0.0;
		try
		{
			// Null, non-string and empty input fail before any parsing.
			if (value is not string text || text.Length == 0)
			{
				return new ValidationResult(false, "Please enter a valid value.");
			}

			if (string.IsNullOrEmpty(MinMaxRuleWrapper.TrailingString) == false && text.EndsWith(MinMaxRuleWrapper.TrailingString))
			{
				// Cuts at the last occurrence of the suffix: with TrailingString " mm", "12.5 mm"
				// becomes "12.5".
				text = text[..text.LastIndexOf(MinMaxRuleWrapper.TrailingString)];
			}

			if (((string)value).Length > 0)
			{
				// With the invariant culture, '.' is the decimal point and ',' a thousands
				// separator, so "1,000.5" parses to 1000.5. Parse errors become the failure
				// message below.
				scanResult = double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
			}
		}
		catch (Exception ex)
		{
			return new ValidationResult(false, "Illegal characters or " + ex.Message);
		}

		// Both bounds default to 0, so with unset wrapper values only 0 passes.
		if (scanResult < MinMaxRuleWrapper.Min || scanResult > MinMaxRuleWrapper.Max)
		{
			return new ValidationResult(false, $"Please enter a value in the range: {MinMaxRuleWrapper.Min}-{MinMaxRuleWrapper.Max}.");
		}

		return ValidationResult.ValidResult;
	}

	public MinMaxRuleWrapper MinMaxRuleWrapper { get; set; }
}

public class MinMaxRuleWrapper : DependencyObject
{
	public string? TrailingString
	{
		get
		{
			return (string?)GetValue(TrailingStringProperty);
		}
		set
		{
			SetValue(TrailingStringProperty, value);
		}
	}

	public float Min
	{
		get
		{
			return (float)GetValue(MinProperty);
		}
		set
		{
			SetValue(MinProperty, value);
		}
	}

	public float Max
	{
		get
		{
			return (float)GetValue(MaxProperty);
		}
		set
		{
			SetValue(MaxProperty, value);
		}
	}

	/// <summary>
	/// Registered as float; both bounds default to 0 and the suffix to null.
	/// </summary>
	public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(float), typeof(MinMaxRuleWrapper), new FrameworkPropertyMetadata(0f));
	public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(float), typeof(MinMaxRuleWrapper), new FrameworkPropertyMetadata(0f));
	public static readonly DependencyProperty TrailingStringProperty = DependencyProperty.Register("TrailingString", typeof(string), typeof(MinMaxRuleWrapper), new FrameworkPropertyMetadata(null));
}
