/*
 * Lets component-model consumers convert LengthValue to and from strings in the invariant "number
 * µm" form. The culture argument is never used, so the text is the same in every locale.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace calnera.browser.importexport
{
    public class LengthValueConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Any string yields a LengthValue, even one that does not parse; bad text becomes 0 µm
            // instead of an exception.
            string stringValue = value as string;
            if (stringValue != null)
            {
                return LengthValue.FromInvariantString(stringValue);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            var lengthValue = (LengthValue) value;
            // Only string targets use the invariant form; every other destination type goes to the
            // base converter with the original value.
            if (destinationType == typeof(string))
            {
                return LengthValue.ToInvariantString(lengthValue);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
