using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace calnera.data.transformation.control.properties
{
    /// <summary>
    /// Item of a list property
    /// </summary>
    [TypeConverter(typeof(ListItemConverter<ListItem>))]
    public class ListItem
    {
        /// <summary>
        /// Name of the list item
        /// </summary>
        internal string Name { get; set; }

        internal ListItem(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Retrieve string of object
        /// </summary>
        /// <returns>Name of the list item</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Converter for list item >> used internal
    /// </summary>
    /// <typeparam name="ItemType">List item type</typeparam>
    class ListItemConverter<ItemType> : TypeConverter where ItemType : ListItem
    {
        /// <summary>
        /// Offers the list's possible values as a drop-down in property grids.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Not exclusive, so the grid also allows typed text; unmatched text is dropped by
            // FromInvariantString.
            return false;
        }

        public override StandardValuesCollection? GetStandardValues(ITypeDescriptorContext context)
        {
            // Values are only available for a ListProperty shown through CustomPropertyDescriptor;
            // any other context gets no list.
            if (context.PropertyDescriptor is not calnera.browser.CustomPropertyDescriptor customPropertyDescriptor) return null;
            calnera.browser.Property property = customPropertyDescriptor.Property;
            if (property is not ListProperty<ItemType> listProperty) return null;
            return new StandardValuesCollection(listProperty.PossibleValues);
        }
    }
}
