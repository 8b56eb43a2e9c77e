/*
 * Wraps a single bool so it can move between the program's value forms: JSON tokens and writers,
 * XML text nodes, a binary stream and plain strings. Values come in through the static
 * convertFromObject and convertFromXML factories, which each build a new instance. Every output
 * path reads the one _value field. The parameterless constructor leaves the value false.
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
    /// This class contains methdos for creating and manipulating a QuaraRex Boolean type.
    /// </summary>
	public class BooleanPrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		/// <summary>
		/// Defaults to false, which is what a primitive built with the parameterless constructor
		/// holds until setValue is called.
		/// </summary>
		private bool _value;

		public BooleanPrimitive()
		{
		}

		public BooleanPrimitive(bool value)
		{
			setValue(value);
		}

		public object getValue()
		{
			return _value;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public bool getTypedValue()
		{
			return _value;
		}

		public T getValue<T>()
		{
			return convertValue<T>(_value);
		}

		public void setValue(bool value)
		{
			_value = value;
		}

		public void setValue<T>(T value)
		{
			// Delegates to the inherited convertValue, so which inputs are accepted, and how a
			// failure surfaces, depends on that helper.
			_value = convertValue<bool>(value);
		}

		public object getSerializedValue()
		{
			return _value;
		}

		public void writeToGenerator(JsonWriter generator)
		{
			generator.WriteValue(getTypedValue());
		}

		public JToken getJSONSerializedValue()
		{
            return new JValue(_value);
		}

		public String getStringValue()
		{
			return _value.ToString();
		}
		
		public int compare(BooleanPrimitive v1, BooleanPrimitive v2)
		{
			// Compares v1's bool with v2's boxed value through bool.CompareTo(object), where false
			// orders before true; the instance this is called on plays no part.
			return v1.getTypedValue().CompareTo(v2.getValue());
		}

		public int CompareTo(object value)
		{
			// The argument must be a boxed bool, not a BooleanPrimitive; a null or any other type
			// makes the unboxing cast throw.
			return getTypedValue().CompareTo((bool) value);
		}
		
		public BaseTypes getBaseType()
		{
			return BaseTypes.BOOLEAN;
		}
		public new static BooleanPrimitive convertFromObject(Object data)
		{
			// Types are checked in order, and numbers map to true when non-zero: 2 gives true, 0
			// and 0.0f give false, and a float NaN is non-zero so it gives true.
			if (data is bool)
			{
				return new BooleanPrimitive((bool) data);
			}
			else if (data is string)
			{
				// StringUtilities.parseBoolean alone decides which strings count as true.
				return new BooleanPrimitive(StringUtilities.parseBoolean((string) data));
			}
			else if (data is int)
			{
				return new BooleanPrimitive(((int) data) != 0);
			}
			else if (data is long)
			{
				return new BooleanPrimitive(((long) data) != 0);
			}
			else if (data is float)
			{
				return new BooleanPrimitive(((float) data) != 0.0f);
			}
			else if (data is double)
			{
				return new BooleanPrimitive(((double) data) != 0.0d);
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
			else
			{
				// If generateConversionException returns instead of throwing, control falls
				// through to return null.
				BaseTypes.generateConversionException(data, BaseTypes.BOOLEAN);
			}
			return null;
		}

		public new IPrimitiveType Clone()
		{
			var tmpPrim = new BooleanPrimitive();
			tmpPrim.setValue(_value);
			return tmpPrim;
		}

		public new static BooleanPrimitive convertFromXML(XmlElement content)
		{
            return new BooleanPrimitive(StringUtilities.parseBoolean(XMLUtilities.getNodeValue(content)));
		}
		
		public XmlNode convertToXML(XmlElement parent)
		{
			return parent.OwnerDocument.CreateTextNode(getStringValue());			
		}
		
		public static BooleanPrimitive readFromStream(Stream dis)
		{
			// Reads one boolean through NetworkBinaryReader; writeToStream writes the same single
			// value, so the two must stay paired.
			return new BooleanPrimitive(new NetworkBinaryReader(dis).ReadBoolean());
		}
		
		public void writeToStream(Stream dos)
		{
            ((BinaryWriter)new NetworkBinaryWriter(dos)).Write(getTypedValue());
		}
	}
}
