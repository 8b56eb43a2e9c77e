/*
 * Wraps a 32-bit int and converts it to and from JSON values, XML text, decimal strings and a
 * binary form. convertFromObject tries specific input types first and then falls back to
 * Convert.ChangeType for anything else, reporting failures through generateConversionException.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Xml;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// This class contains methdos for creating and manipulating a QuaraRex Integer type.
    /// </summary>
	public class IntegerPrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		private int _value;

		public IntegerPrimitive()
		{
		}

		public IntegerPrimitive(int value)
		{
			if (value > Int32.MaxValue)
			{
				setValue(Int32.MaxValue);
			}
			else if (value < Int32.MinValue)
			{
				setValue(Int32.MinValue);
			}
			else
			{
				setValue(value);
			}
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.INTEGER;
		}

		public object getValue()
		{
			return _value;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public int getTypedValue()
		{
			return _value;
		}

		public T getValue<T>()
		{
			return convertValue<T>(_value);
		}

		public void setValue(int value)
		{
			_value = value;
		}

		public void setValue<T>(T value)
		{
			_value = convertValue<int>(value);
		}

		public object getSerializedValue()
		{
			return _value;
		}

		public JToken getJSONSerializedValue()
		{
            return new JValue(_value);
		}

		public void writeToGenerator(JsonWriter generator)
		{
			generator.WriteValue(getTypedValue());
		}


		public int CompareTo(object value)
		{
			// The argument must be a boxed int; a boxed long or a null makes the unboxing cast
			// throw.
			return getTypedValue().CompareTo((int) value);
		}

		public int compare(IntegerPrimitive v1, IntegerPrimitive v2)
		{
			// Uses int.CompareTo(object) with v2's boxed value, so the result follows plain int
			// ordering.
			return v1.getTypedValue().CompareTo(v2.getValue());
		}

		public new static IntegerPrimitive convertFromObject(Object data)
		{
			if (data is int)
			{
				return new IntegerPrimitive((int) data);
			}
			else if (data is bool)
			{
				// true becomes 1 and false becomes 0.
				return new IntegerPrimitive(((bool) data) ? 1 : 0);
			}
			else if (data is String)
			{
				// int.Parse uses the current culture and throws on non-numeric or out-of-range
				// text such as "3000000000".
				return new IntegerPrimitive(int.Parse((string) data));
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
            else if (data is JValue)
            {
                // Converts the token's underlying value, so a JValue holding a long 42 or the
                // string "42" becomes 42.
                return new IntegerPrimitive((int)Convert.ChangeType(((JValue)data).Value, typeof(int)));
            }
            else
            {
                try
                {
                    // Other convertible input goes through Convert.ChangeType, which rounds; a
                    // double 2.6 becomes 3. Input that cannot convert reaches
                    // generateConversionException.
                    return new IntegerPrimitive((int) Convert.ChangeType(data, typeof(int)));
                }
			    catch
			    {
                    BaseTypes.generateConversionException(data, BaseTypes.INTEGER);
			    }
			}
			// Reached only if generateConversionException returns instead of throwing.
			return null;
		}

		public new IPrimitiveType Clone()
		{
			var tmpPrim = new IntegerPrimitive();
			tmpPrim.setValue(_value);
			return tmpPrim;
		}

        public String getStringValue()
		{
			return _value.ToString();
		}

		public new static IntegerPrimitive convertFromXML(XmlElement content)
		{
			// Parses the node text with int.Parse, so empty or non-numeric text throws.
			return new IntegerPrimitive(int.Parse(XMLUtilities.getNodeValue(content)));
		}
		
		public XmlNode convertToXML(XmlElement parent)
		{
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}

		public static IntegerPrimitive readFromStream(Stream dis)
		{
			// Reads a single Int32, the value writeToStream writes.
			return new IntegerPrimitive(new NetworkBinaryReader(dis).ReadInt32());
		}
		
		public void writeToStream(Stream dos)
		{
			new NetworkBinaryWriter(dos).Write(getTypedValue());
		}
	}
}
