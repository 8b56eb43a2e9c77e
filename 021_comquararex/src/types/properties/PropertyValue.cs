/*
 * Pairs a property name with a VTQ, so one update can be queued and later turned into a row of
 * name, value, time and quality.
 */
using System;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;

namespace com.quararex.types.properties
{
    public class PropertyValue
    {
        private VTQ _vtq;
        private String _name;

        public PropertyValue(String name, VTQ vtq)
        {
            _name = name;
            _vtq = vtq;
        }

        /// <summary>
        /// Takes the name from the property's definition, which must therefore be set, and keeps
        /// the result of Clone rather than the property itself.
        /// </summary>
        public PropertyValue(Property property)
        {
            _name = property.getPropertyDefinition().getName();
            _vtq = (VTQ) property.Clone();
        }

        public VTQ getVTQ()
        {
            return _vtq;
        }

        public String getName()
        {
            return _name;
        }

        /// <summary>
        /// The field names and types line up with the data shape PendingPropertyUpdatesByProperty
        /// builds; quality is stored as its name text.
        /// </summary>
        public com.quararex.types.collections.ValueCollection toValueCollection()
        {
            com.quararex.types.collections.ValueCollection vtq = new com.quararex.types.collections.ValueCollection();
            vtq.Add("name", new StringPrimitive(_name));
            vtq.Add("value", new VariantPrimitive(getVTQ().getValue()));
            vtq.Add("time", new DatetimePrimitive(getVTQ().getTime()));
            vtq.Add("quality", new StringPrimitive(getVTQ().getQuality().name()));
            return vtq;
        }
    }

}
