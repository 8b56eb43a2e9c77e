using System;
using System.Collections.Generic;
using System.Xml;
using com.quararex.metadata;
using com.quararex.common;
using com.quararex.common.utils;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.collections
{
	/// <summary>
	/// A name-to-primitive map used as a single row of values; names are case-sensitive and one
	/// name holds at most one value.
	/// </summary>
	public class ValueCollection : ICloneable, IEnumerable<KeyValuePair<String, IPrimitiveType>>
	{
        /// <summary>Enumerates the name/value pairs (and lets a collection initializer call Add).</summary>
        public IEnumerator<KeyValuePair<String, IPrimitiveType>> GetEnumerator() => _col.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private Dictionary<String, IPrimitiveType> _col = new Dictionary<String, IPrimitiveType>();

        public ValueCollection()
		{
		}

        public IPrimitiveType this[String name]
		{
			get
			{
                // Unlike get and getPrimitive, the indexer throws KeyNotFoundException for a
                // missing name.
                return _col[name];
			}
			set
			{
				setValue(name, value);
			}
		}
		
		/// <summary>
		/// Method to determine if the Value Collection contains values
		/// </summary>
        /// <returns>True, if there is no data in the collection, false otherwise</returns>
		public bool isEmpty()
		{
			return _col.Count == 0;
		}
		
		/// <summary>
		/// Method to get the number of elements in the Value Collection
		/// </summary>
        /// <returns>The number of values in the collection</returns>
		public int Count
		{
            get
            {
                return _col.Count;
            }
		}
		
		/// <summary>
		/// Method to retrieve the Keys for the Values in this collection
		/// </summary>
        /// <returns>collection of keysets </returns>
        public Dictionary<String, IPrimitiveType>.KeyCollection Keys
		{
            get
            {
                return _col.Keys;
            }
		}

        /// <summary>
        /// Add replaces an existing value instead of throwing, which is what lets the typed setters
        /// act as upserts.
        /// </summary>
        public void Add(string key, IPrimitiveType value)
        {
            if (_col.ContainsKey(key))
            {
                _col[key] = value;
            }
            else
            {
                _col.Add(key, value);
            }
        }

        public bool Remove(string key)
        {
            return _col.Remove(key);
        }

        public IPrimitiveType get(string key)
        {
            return _col.ContainsKey(key) ? _col[key] : null;
        }

        public bool ContainsKey(string key)
        {
            return _col.ContainsKey(key);
        }

        /// <summary>
        /// Method to retrieve the serialized value of a specified element in the collection
        /// </summary>
        /// <param name="name">Name of the element to retrieve the value from</param>
        /// <returns>Serialized value of the specified object</returns>
        public object getSerializedValue(String name)
        {
            if (_col.ContainsKey(name))
            {
                IPrimitiveType buf = _col[name];

                if (buf != null)
                {
                    return buf.getSerializedValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Method that sets the specified object to the specified value
        /// </summary>
        /// <param name="name">Name of the object to set</param>
        /// <param name="value">Value to set the object to</param>
        public void setValue(String name, IPrimitiveType value)
		{
            if (_col.ContainsKey(name))
            {
                _col[name] = value;
            }
            else
            {
                _col.Add(name, value);
            }
        }

        /// <summary>
        /// Method that sets the value for the specified field definition to the specified value
        /// </summary>
        /// <param name="fieldDefinition">field definition to set the value for</param>
        /// <param name="value">value to set the value of the field to</param>
        /// <exception cref="ConversionException">the passed in Object cannot be converted into the type specified by the field definition</exception> 
        public void SetValue(FieldDefinition fieldDefinition, object value)
		{
            IPrimitiveType buf = BaseTypes.ConvertToPrimitive(value, fieldDefinition.getBaseType());
            String bufName = fieldDefinition.getName();

            if(_col.ContainsKey(bufName))
            {
               _col[bufName] = buf;
            }
            else
            {
                _col.Add(bufName, buf);
            }
		}

        /// <summary>
        /// Method that sets the specified value as a base type
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">value to set the base type with</param>
        /// <param name="baseType">base type to set the value as</param>
        public void SetValue(String name, object value, BaseTypes baseType)
        {
            IPrimitiveType pValue = BaseTypes.ConvertToPrimitive(value, baseType);
            
            if (_col.ContainsKey(name))
            {
                _col[name] = pValue;
            }
            else
            {
                _col.Add(name, pValue);
            }
        }

        /// <summary>
        /// Method to set the specified value as a boolean
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a boolean</param>
        public void SetBooleanValue(String name, object value)
		{
			SetValue(name, value, BaseTypes.BOOLEAN);
		}

        /// <summary>
        /// Method to set the specified value as a double
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a double</param>
        public void SetNumberValue(String name, object value)
		{
			SetValue(name, value, BaseTypes.NUMBER);
		}

        /// <summary>
        /// Method to set the specified value as an integer
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as an integer</param>
        public void SetIntegerValue(String name, object value)
        {
            SetValue(name, value, BaseTypes.INTEGER);
        }

        /// <summary>
        /// Method to set the specified value as a long
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a long</param>
        public void SetLongValue(String name, object value)
        {
            SetValue(name, value, BaseTypes.LONG);
        }

        /// <summary>
        /// Method to set the specified value as an image
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as an image</param>
        public void SetImageValue(String name, object value)
        {
            SetValue(name, value, BaseTypes.IMAGE);
        }

        /// <summary>
        /// Method to set the specified value as a tag collection
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as an tag collection</param>
        public void SetTagsValue(String name, object value)
        {
            SetValue(name, value, BaseTypes.TAGS);
        }

        /// <summary>
        /// Method to set the specified value as a info table
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as an info table</param>
        public void SetInfoTableValue(String name, object value)
        {
            SetValue(name, value, BaseTypes.INFOTABLE);
        }

        /// <summary>
        /// Method to set the specified value as a date time
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a date time</param>
        public void SetDateTimeValue(String name, object value)
		{
			SetValue(name, value, BaseTypes.DATETIME);
		}

        /// <summary>
        /// Method to set the specified value as a String
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a String</param>
        public void SetStringValue(String name, object value)
		{
			SetValue(name, value, BaseTypes.STRING);
		}

        /// <summary>
        /// Method to set the specified value as a Location
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a Location</param>
        public void SetLocationValue(String name, object value)
		{
			SetValue(name, value, BaseTypes.LOCATION);
		}

        /// <summary>
        /// Method to set the specified value as an XML Element
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as an XML Element</param>
        public void SetXMLValue(String name, object value)
		{
            SetValue(name, value, BaseTypes.XML);
		}

        /// <summary>
        /// Method to set the specified value as a JSON Object
        /// </summary>
        /// <param name="name">Name to set the value to</param>
        /// <param name="value">Value to set as a JSON Object</param>
        public void SetJSONValue(String name, object value)
		{
            SetValue(name, value, BaseTypes.JSON);
		}

        /// <summary>
        /// Method to get the serialized value from the primitive associated with this field
        /// </summary>
        /// <param name="name">Name of the Value to get the serialized value of</param>
        /// <returns>Serialized value of the specified element</returns>
        public object getJSONSerializedValue(String name)
		{
			if (_col.ContainsKey(name))
			{
                IPrimitiveType buf = _col[name];
                if (buf != null)
                {
                    return buf.getJSONSerializedValue();
                }
			}
			return null;
		}
		
		/// <summary>
		/// Method to get the raw value from the primitive associated with this field
		/// </summary>
        /// <param name="name">Name of the Value to get the raw value of</param>
        /// <returns>Raw value of the specified element</returns>
		public object getValue(String name)
		{
            if (_col.ContainsKey(name))
            {
                IPrimitiveType buf = _col[name];
                if (buf != null)
                {
                    return buf.getValue();
                }
            }
			return null;
		}
		
		/// <summary>
		/// Method to get the value as a String
		/// </summary>
		/// <param name="name">Name of the value to get as a String</param>
		/// <returns>String representation of the value for the specified element</returns>
		public String getStringValue(String name)
		{
            if (_col.ContainsKey(name))
            {
                IPrimitiveType buf = _col[name];
                if (buf != null)
                {
                    return buf.getStringValue();
                }
            }
			return null;
		}
		
		/// <summary>
		/// Method to retrieve the primitive object associated with this field
		/// </summary>
		/// <param name="name">Name of the value to retrieve the primitive object for</param>
		/// <returns>Actual Primitive object used in the collection or null if this field doesnt exist in the collection</returns>
		public IPrimitiveType getPrimitive(String name)
        {
            if (_col.ContainsKey(name))
            {
                return _col[name];
            }
            return null;
        }
		
		/// <summary>
		/// Method that clones this collection and its contents
		/// </summary>
		/// <returns>new copy of this collection with the same contents</returns>
		public ValueCollection clone()
		{
			return (ValueCollection)Clone();
		}

        /// <summary>
        /// Each primitive is cloned, so a null entry stored by one of the setters makes this throw.
        /// </summary>
        public virtual object Clone()
		{
			ValueCollection newCollection = new ValueCollection();
			
			foreach(String key in _col.Keys)
            {
                newCollection._col.Add(key, _col[key].Clone());
            }
			
			return newCollection;
		}

        /// <summary>
        /// Method to compare this collection with another collection to determine if they are the same
        /// </summary>
        /// <param name="valuesToCompare">Collection to compare against</param>
        /// <returns>true if the two collections are equivalent in name scheme and data, false otherwise</returns>
        public bool matches(ValueCollection valuesToCompare)
		{
			IPrimitiveType mine, theirs;
            foreach (String key in _col.Keys)
			{
				mine = getPrimitive(key);
				theirs = valuesToCompare.getPrimitive(key);

                // A missing key and a key mapped to null both read as null, so the two count as
                // equal.
                if (mine == null)
                {
                    if (theirs == null) continue;
                    return false;
                }
                else
                {
                    if (theirs == null) return false;
                }
                try
                {
                    if (mine.CompareTo(theirs) != 0)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    // A comparison that throws, such as between unlike types, counts as a
                    // mismatch.
                    return false;
                }
			}			
			return true;
		}
		
		/// <summary>
		/// Method that initializes a value collection based on an XML Element and a specified Fields Collection
		/// </summary>
		/// <param name="element">XML Element that contains the data to initialize from</param>
		/// <param name="type">collection of Definitions of Fields that are desired to be found in the Resulting Collection</param>
		/// <returns>New copy of initialized value collection</returns>
		public static ValueCollection fromXMLTyped(XmlElement element, DataShapeDefinition type)
		{
			ValueCollection collection = new ValueCollection();

			XmlNodeList children = element.ChildNodes;
			
			for (int idx = 0; idx < children.Count; idx++)
            {
				XmlNode child = children[idx];
				if (child.NodeType == XmlNodeType.Element)
				{
					XmlElement cElement = (XmlElement)child;
					String combineKey = cElement.LocalName;

                    try
                    {
                        FieldDefinition fieldDefinition = type.getFieldDefinition(combineKey);
                        if (fieldDefinition != null)
                        {
                            try
                            {
                                IPrimitiveType buf = null;

                                buf = BaseTypes.ConvertXMLToPrimitive(cElement, fieldDefinition.getBaseType());
                                
                                if (buf != null)
                                {
                                    collection.Add(cElement.LocalName, buf);
                                }
                            }
                            catch (Exception e)
                            {
                                throw new Exception("Conversion Error on Field " + combineKey + " : " + e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        throw new KeyNotFoundException(combineKey + ":" + e.Message);
                    }
				}
			}

            // pick up defaulted values
            foreach (FieldDefinition fd in type.getFields().Values)
            {
                if ((collection.get(fd.getName()) == null) && (fd.getDefaultValue() != null))
                {
                    collection.Add(fd.getName(), fd.getDefaultValue());
                }
            }
			return collection;
		}
		
		/// <summary>
		/// Method that serializes this value collection into an XML Element that is consistent with the fields defined in the passed in data shape
		/// </summary>
		/// <param name="doc">XML Document to create the xml element in</param>
		/// <param name="td">Data shape defining the described fields</param>
		/// <param name="name">name to give the resulting xml element</param>
		/// <returns>Value collection describedin an XML Element, or null, if the value collection is not consistent with the passed in data shape</returns>
		public XmlElement toXMLTyped(XmlDocument doc, DataShapeDefinition td, String name)
		{
			XmlElement element = doc.CreateElement(name);

			foreach (String key in _col.Keys)
			{
				XmlElement kElement = doc.CreateElement(key);
				if (getPrimitive(key) != null)
                {
					XmlNode buf = getPrimitive(key).convertToXML(kElement);
					if (buf != null)
					{
						kElement.AppendChild(buf);
					}
					element.AppendChild(kElement);
				}
			}
			
			return element;
		}
		
		/// <summary>
		/// Method to create the value collection based on the passed in JSON Object, and the defined values types in the passed in data shape
		/// </summary>
		/// <param name="jsonObject">JSON Object to create the value collection from</param>
		/// <param name="type">data shape describing the fields expected to be found in the created collection</param>
        /// <exception cref="IOException">If an exception occurs processing the JSON Object</exception>
		/// <returns>new value collection from the passed in JSON Object, conforming to the described data shape</returns>
		public static ValueCollection fromJSONTyped(JObject jsonObject, DataShapeDefinition type)
		{
			ValueCollection newCollection = new ValueCollection();

            foreach (FieldDefinition fieldDefinition in type.getFields().Values)
            {
                JToken jsonValue = jsonObject.GetValue(fieldDefinition.getName());
                if (jsonValue != null)
                {
                    IPrimitiveType primitive = null;
                    try
                    {
                        primitive = BaseTypes.ConvertToPrimitive(jsonValue is JValue ? jsonValue.Value<String>() : (object)jsonValue, fieldDefinition.getBaseType());
                       
                        if (primitive != null)
                        {
                            newCollection.Add(fieldDefinition.getName(), primitive);
                        }
                    }
                    catch (Exception)
                    {
                        if (fieldDefinition.getDefaultValue() != null)
                        {
                            newCollection.Add(fieldDefinition.getName(), fieldDefinition.getDefaultValue());
                        }
                    }
                }
                else if (fieldDefinition.getDefaultValue() != null)
                {
                    newCollection.Add(fieldDefinition.getName(), fieldDefinition.getDefaultValue());
                }
            }

            return newCollection;
		}

        /// <summary>
        /// Method to create the value collection based on the passed in JSON Object, and the defined values types in the passed in data shape
        /// This method will not use default values. Only use of you need nulls.
        /// </summary>
        /// <param name="jsonObject">JSON Object to create the value collection from</param>
        /// <param name="type">data shape describing the fields expected to be found in the created collection</param>
        /// <exception cref="IOException">If an exception occurs processing the JSON Object</exception>
        /// <returns>new value collection from the passed in JSON Object, conforming to the described data shape</returns>
        public static ValueCollection fromJSONTypedWithoutDefaults(JObject jsonObject, DataShapeDefinition type)
        {
            ValueCollection newCollection = new ValueCollection();

            foreach (FieldDefinition fieldDefinition in type.getFields().Values)
            {
                object jsonValue = jsonObject[fieldDefinition.getName()];
                if (jsonValue != null)
                {
                    IPrimitiveType primitive = BaseTypes.ConvertToPrimitive(jsonValue, fieldDefinition.getBaseType());

                    if (primitive != null)
                    {
                        newCollection.Add(fieldDefinition.getName(), primitive);
                    }
                }
            }

            return newCollection;
        }

        /// <summary>
		/// Method to create a JSON representation of this collection that is consistent with the passed in DataShape
		/// <remarks>The Field Definitions of this collection and names much match the defined fields in the data shape.</remarks>
		/// </summary>
		/// <param name="td">Data shape definition of the fields to create in the resulting Json object</param>
		/// <returns>JSON representation that contains the described fields</returns>
		public JObject toJSONTyped(DataShapeDefinition td)
		{
            JObject jo = JSONUtilities.createJSON();
			// Only fields named in the data shape are written, and null values are left out
			// instead of written as JSON null.
			foreach (FieldDefinition field in td.getFields().Values)
			{
                object jsonValue = getJSONSerializedValue(field.getName());
				if (jsonValue != null)
				{
                    jo.Add(field.getName(), (JToken)jsonValue);
                }
			}
			return jo;
		}
		
		/// <summary>
		/// Method to create a JSON representation of this collection
		/// </summary>
		/// <returns>Json representation of this collection</returns>
		public virtual JObject toJSON()
		{
			JObject jo = JSONUtilities.createJSON();
			foreach (String key in _col.Keys)
            {
				object jsonValue = getJSONSerializedValue(key);
				if (jsonValue != null)
				{
					jo.Add(key, (JToken)jsonValue);
				}
			}
			return jo;
		}
		
		/// <summary>
		/// Method to determine if this value collection contains a specified key
		/// </summary>
		/// <param name="name">Name of the field to look for in value collection</param>
		/// <returns>True, if the field is defined in the collection, False otherwise</returns>
		public bool has(String name)
		{
            return _col.ContainsKey(name);
		}
		
		/// <summary>
		/// Method to create an InfoTable from this Value Collection
		/// </summary>
		/// <returns>InfoTable with a single row based on this Value collection</returns>
		public InfoTable toInfoTable()
		{
			InfoTable it = new InfoTable();
			foreach (String key in _col.Keys)
            {
                IPrimitiveType value = _col[key];
                if (value == null)
                {
                    continue;
                }
                it.addField(new FieldDefinition(key, value.getBaseType()));
			}
			// This collection object itself becomes the single row, so later changes to it show in
			// the table.
			it.addRow(this);
			return it;
		}

        /// <summary>
        /// Method to create an InfoTable from this Value Collection
        /// </summary>
        /// <param name="name">name to give the resulting info table</param>
        /// <returns>InfoTable with a single row based on this Value collection</returns>
        [Obsolete("Deprecated, use toInfoTable() instead.")]
        public InfoTable toInfoTable(String name)
        {
            return toInfoTable();
        }
		
		/// <summary>
		/// Method to convert this value collection to Named Values
		/// </summary>
		/// <returns>Collection of Named Values that represent the data for this value collection</returns>
		public NamedValueCollection toNamedValueCollection()
		{
			NamedValueCollection collection = new NamedValueCollection();
			foreach (String key in _col.Keys)
            {
                collection.Add(key, getValue(key));
            }
			
			return collection;
		}
	}
}
