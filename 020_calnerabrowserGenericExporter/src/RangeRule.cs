/*
 * Checks that a binding input, either an int or a numeric string, lies between Min and Max
 * inclusive.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace calnera.browser.GenericExporter
{
    /// <summary>
    /// Validation Rule for an integer value.
    /// </summary>
    public class RangeRule : ValidationRule
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int val = 0;

            if (value is int ivalue)
            {
                val = ivalue;
            }
            else
            {
                try
                {
                    // An empty string leaves val at 0, so it passes only if 0 lies in range; for
                    // example, it fails for Min 1 and Max 10.
                    if (((string)value).Length > 0)
                    {
                        val = int.Parse((string)value);
                    }
                }
                catch (Exception e)
                {
                    // Non-numeric text, overflow, null or a non-string value all end up here
                    // through the failed parse or cast.
                    return new ValidationResult(false,
                      $"Illegal characters or {e.Message}");
                }
            }

            if (val < Min || val > Max)
            {
                return new ValidationResult(false,
                  $"Please enter a value in the range: {Min}-{Max}.");
            }

            return ValidationResult.ValidResult;
        }
    }
}
