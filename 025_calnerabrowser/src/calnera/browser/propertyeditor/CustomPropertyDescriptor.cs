using System;
using System.ComponentModel;

namespace calnera.browser
{
    /// <summary>
    /// A property grid row that stands for one <see cref="calnera.browser.Property"/>: type
    /// converters of the property's values reach the property through it.
    /// </summary>
    public abstract class CustomPropertyDescriptor : PropertyDescriptor
    {
        protected CustomPropertyDescriptor(string name, Attribute[] attributes, Property property)
            : base(name, attributes)
        {
            Property = property;
        }

        public Property Property { get; }
    }
}
