/*
 * WPF validation rule that accepts text parsing to an integer within the inclusive Min to Max
 * range set on the rule, and otherwise returns a failure message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace calnera.browser.MachineLearningPalette.usercontrols {
    public class MinMaxIntegerRule : ValidationRule
    {
        // Min and max values
        public int Min { get; set; }
        public int Max { get; set; }

        public MinMaxIntegerRule() { }

        // Check for range and if numeric
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Empty text skips parsing and is checked as 0, so it passes only when 0 lies in
            // range; with Min 1 an empty box fails.
            int age = 0;

            // A null or non-string value throws on the cast or Length and is caught below as a
            // failure.
            try
            {
                if (((string)value).Length > 0)
                {    
                     age = Int32.Parse((String)value);
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            // Both ends are inclusive: with Min 1 and Max 10, 10 passes and 11 fails.
            if (age < Min || age > Max)
            {
                return new ValidationResult(false, $"Please enter an age in the range: {Min}-{Max}." );
            }

            return ValidationResult.ValidResult;
        }
    }
}
