using System;
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;

namespace com.quararex.types
{
    /// <summary>
    /// The base for objects that carry a name and a description. The default constructor sets both
    /// to empty strings; the other constructor stores whatever it is given, null included.
    /// </summary>
    public abstract class NamedObject : INamedObject
    {
        protected String _name;
        protected String _description;

        public NamedObject()
        {
            _name = "";
            _description = "";
        }

        public NamedObject(String name, String description)
        {
            _name = name;
            _description = description;
        }

        /**
         * Gets the instance's name.
         */
        public String getName()
        {
            return _name;
        }

        /**
         * Sets the instance's name.
         */
        public void setName(String value)
        {
            _name = value;
        }

        /**
         * Retrieves the object's description.
         */
        public String getDescription()
        {
            return _description;
        }

        /**
         * Defines the object's description.
         */
        public void setDescription(String value)
        {
            _description = value;
        }

        /**
        * returns a value collection that represents this object
        * as a value collection
        *
        * @return value collection representing this object
        */
        public virtual ValueCollection toValueCollection()
        {
            // The row has exactly two string fields, "name" and "description". Subclasses can
            // override this method to add further fields.
            ValueCollection vc = new ValueCollection();
            vc.Add("name", new StringPrimitive(this.getName()));
            vc.Add("description", new StringPrimitive(this.getDescription()));
            return vc;
        }
    }
}
