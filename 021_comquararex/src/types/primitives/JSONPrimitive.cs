/*
 * Wraps a JObject and turns other values into one: JSON arrays are wrapped, an InfoTable
 * contributes only its first row, a ValueCollection becomes one property per key, and text is
 * parsed. Output hands back the object itself for JSON, writes it as text for strings and streams,
 * and places it in a CDATA section inside a json element for XML. Text and XML output failures
 * fall back to "{}" or an empty element instead of throwing.
 */
using System;
using System.IO;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using System.Xml;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// This class contains methdos for creating and manipulating a QuaraRex JSON type.
    /// </summary>
	public class JSONPrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		/// <summary>
		/// Starts as the object createJSON builds, the same default that empty text and empty XML
		/// input produce.
		/// </summary>
		private JObject _values = JSONUtilities.createJSON();

		public JSONPrimitive()
		{
		}

		public JSONPrimitive(JObject values)
		{
			_values = values;
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.JSON;
		}

		public JToken getJSONSerializedValue()
		{
			// Returns the held object itself, so changes made to the returned token change this
			// primitive too.
			return _values;
		}

		public object getValue()
		{
			return _values;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public JObject getTypedValue()
		{
			return _values;
		}

		public T getValue<T>()
		{
			return convertValue<T>(_values);
		}

		public void setValue(JObject value)
		{
			_values = value;
		}

		public void setValue<T>(T value)
		{
			_values = convertValue<JObject>(value);
		}

		public void writeToGenerator(JsonWriter generator)
		{
			JSONUtilities.writeJSONObjectToGenerator(getTypedValue(), generator);
		}

		public int CompareTo(object value)
		{
			// The argument must be a JObject; other types fail the cast.
			return compare(getTypedValue(), (JObject) value);
		}

		public int compare(JSONPrimitive v1, JSONPrimitive v2)
		{
			return compare(v1.getTypedValue(), v2.getTypedValue());
		}

		public int compare(JObject v1, JObject v2)
		{
			return -1;
		}

		public new static JSONPrimitive convertFromObject(object data)
		{
			if (data is JObject)
			{
				return new JSONPrimitive((JObject) data);
			}
			else if (data is JArray)
			{
                // The array is not stored as is; wrapJSONArray turns it into an object first.
                return new JSONPrimitive(JSONUtilities.wrapJSONArray((JArray)data));
			}
			else if (data is InfoTable)
			{
                var infotable = (InfoTable) data;
                var json = JSONUtilities.createJSON();
                // Only row 0 is converted, typed by the table's data shape; later rows are
                // dropped, and an empty table yields the default object.
                if(infotable.getRowCount() > 0)
                {
                    json = infotable.getRow(0).toJSONTyped(infotable.getDataShape());
                }
                return new JSONPrimitive(json);
			}
			else if (data is collections.ValueCollection)
			{
                var json = JSONUtilities.createJSON();
                var valueCollection = (collections.ValueCollection) data;
                // Each key becomes one property holding the collection's own JSON form of that
                // key's value.
                foreach (string prop in valueCollection.Keys)
                {
                    json.Add(prop, (JToken) valueCollection.getJSONSerializedValue(prop));
                }

                return new JSONPrimitive(json);
			}
			else if (data is String)
			{				
				// Null or empty text gives a new default instance rather than a parse error.
				if (string.IsNullOrEmpty((string) data))
				{
					return new JSONPrimitive();
				}
				else
				{
					return new JSONPrimitive(JSONUtilities.readJSON((string) data));
				}
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
			else
			{
				BaseTypes.generateConversionException(data, BaseTypes.JSON);
			}
			return null;
		}

		public new IPrimitiveType Clone()
		{
            // Returns a new instance holding a deep copy of the JSON value.
            return new JSONPrimitive(_values == null ? null : (JObject) _values.DeepClone());
		}

		public new static JSONPrimitive convertFromXML(XmlElement content)
		{
			// Reads the text of a child element named json, the element convertToXML writes;
			// missing or empty text gives the default object.
			var jsonStr = XMLUtilities.getElementValueByTagName(content, "json");

			if (StringUtilities.isNonEmpty(jsonStr))
			{
				return new JSONPrimitive(JSONUtilities.readJSON(jsonStr));
			}
			else
			{
				return new JSONPrimitive();
			}
		}
		
		public XmlNode convertToXML(XmlElement parent)
		{
            var contentValue = parent.OwnerDocument.CreateElement("json");
			// If writing the JSON throws, the json element is returned without content.
			try
			{
                var valueDefinition = parent.OwnerDocument.CreateCDataSection(JSONUtilities.writeJSON(getTypedValue()));
                contentValue.AppendChild(valueDefinition);
			}
			catch (Exception)
			{
				//ignore error
			}
			return contentValue;
		}

        public String getStringValue()
		{
			try
			{
				return JSONUtilities.writeJSON(_values);
			}
			catch (Exception)
			{
				return "{}";
			}
		}
		
		public object getSerializedValue()
		{
			try
			{
				return getStringValue();
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static JSONPrimitive readFromStream(Stream dis)
		{
			// Reads one string and parses it as JSON. It pairs with writeToStream, which writes
			// getStringValue, so a failed write on that side sends "{}".
			return new JSONPrimitive(JSONUtilities.readJSON(new NetworkBinaryReader(dis).ReadString()));
		}
		
		public void writeToStream(Stream dos)
		{
			new NetworkBinaryWriter(dos).Write(getStringValue());
		}
	}
}
