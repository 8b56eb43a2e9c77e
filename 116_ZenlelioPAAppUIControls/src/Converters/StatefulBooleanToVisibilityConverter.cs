/*
 * Maps between bool and Visibility in both directions, choosing the direction from the runtime
 * type of the input rather than from which method is called, so Convert and ConvertBack behave the
 * same. True defaults to Visible, the first Visibility value, and False defaults to Collapsed.
 */
namespace Zenlelio.PA.App.UI.Controls.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class StatefulBooleanToVisibilityConverter : IValueConverter
    {
        public Visibility True { get; set; }
        public Visibility False { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (TryBooleanToVisibility(value, out var visibility))
                return visibility;

            if (TryVisibilityToBoolean(value, out var bool_))
                return bool_;

            // Inputs that are neither bool nor Visibility, including null, throw
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (TryBooleanToVisibility(value, out var visibility))
                return visibility;

            if (TryVisibilityToBoolean(value, out var bool_))
                return bool_;

            throw new NotSupportedException();
        }

        private bool TryBooleanToVisibility(object value, out Visibility visibility)
        {
            if (value is bool boolValue)
            {
                visibility = boolValue ? True : False;
                return true;
            }

            visibility = False;
            return false;
        }

        private bool TryVisibilityToBoolean(object inputValue, out bool outputValue)
        {
            if (inputValue is Visibility visibilityValue)
            {
                // Only an exact match with True gives true. With the defaults, both Hidden and
                // Collapsed come back as false.
                if (visibilityValue == True)
                {
                    outputValue = true;
                }
                else
                {
                    outputValue = false;
                }

                return true;
            }

            outputValue = false;
            return false;
        }
    }
}
