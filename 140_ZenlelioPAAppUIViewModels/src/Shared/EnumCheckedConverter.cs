/*
 * Binds a radio-style checked state to an enum value. Convert reports whether the bound value
 * equals the parameter, and ConvertBack returns the parameter when checked.
 */
using System;
using System.Windows.Data;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class EnumCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Values of different runtime types give false rather than an error. A string
            // parameter compared with an enum value is false even when the names match, while two
            // equal enum values give true.
            if (value.GetType() == parameter.GetType())
            {
                return value.Equals(parameter);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unchecked button leaves the source unchanged, so only the checked option writes its
            // parameter back to the source.
            if (value is bool selected)
            {
                if (!selected)
                {
                    return Binding.DoNothing;
                }

                return parameter;
            }

            return null;
        }
    }
}
