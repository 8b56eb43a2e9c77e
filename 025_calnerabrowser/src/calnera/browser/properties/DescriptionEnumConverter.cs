using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace calnera.browser
{
    /// <summary>
    /// Shows the values of an enumeration by the text of their [Description] attribute (their
    /// name where they have none) and reads them back from that text.
    /// </summary>
    public class DescriptionEnumConverter : EnumConverter
    {
        private readonly Type m_enumType;

        public DescriptionEnumConverter(Type enumType)
            : base(enumType)
        {
            m_enumType = enumType;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == m_enumType)
            {
                string name = Enum.GetName(m_enumType, value);
                if (name != null)
                {
                    DescriptionAttribute description = m_enumType.GetField(name).GetCustomAttribute<DescriptionAttribute>();
                    return description?.Description ?? name;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (FieldInfo field in m_enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
                    if (description != null && description.Description == text)
                        return field.GetValue(null);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
