/*
 * Wraps a 64-bit long and converts it to and from JSON values, XML text, decimal strings and a
 * binary form. convertFromObject handles int, bool, string, XML and JValue input directly and
 * sends anything else through Convert.ChangeType.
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
    /// This class contains methdos for creating and manipulating a QuaraRex Long type.
    /// </summary>
	public class LongPrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		private long _value;

		public LongPrimitive()
		{
		}

		public LongPrimitive(long value)
		{
			setValue(value);
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.LONG;
		}

		public object getValue()
		{
			return _value;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public long getTypedValue()
		{
			return _value;
		}
		

		public T getValue<T>()
		{
			return convertValue<T>(_value);
		}

		public void setValue(long value)
		{
			_value = value;
		}

		public void setValue<T>(T value)
		{
			_value = convertValue<long>(value);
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
			// Uses long.CompareTo(object), so the argument must be a boxed long: a boxed int
			// throws ArgumentException, and null compares as smaller, giving 1.
			return getTypedValue().CompareTo(value);
		}

		public int compare(LongPrimitive v1, LongPrimitive v2)
		{
			// v2's value comes back boxed as a long, which long.CompareTo(object) accepts.
			return v1.getTypedValue().CompareTo(v2.getValue());
		}

		public new static LongPrimitive convertFromObject(Object data)
		{
			if (data is int)
			{
				// An int widens to long without loss.
				return new LongPrimitive((int) data);
			}
			else if (data is bool)
			{
                // true becomes 1 and false becomes 0.
                return new LongPrimitive(((bool)data) ? 1 : 0);
			}
			else if (data is string)
			{
				return new LongPrimitive(long.Parse((string) data));
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
            else if(data is JValue) {
                // Converts the token's underlying value, so a JValue holding an int 7 or the
                // string "7" becomes 7.
                return new LongPrimitive((long)System.Convert.ChangeType(((JValue)data).Value, typeof(long)));
            }
            else
            {
                try
                {
                    // Other convertible input goes through Convert.ChangeType, which rounds half
                    // to even, so a double 2.5 gives 2 and 3.5 gives 4.
                    return new LongPrimitive((long)System.Convert.ChangeType(data, typeof(long)));
                }
			    catch
			    {
				    BaseTypes.generateConversionException(data, BaseTypes.LONG);
			    }
            }                
			// Reached only if generateConversionException returns instead of throwing.
			return null;
		}

		public new IPrimitiveType Clone()
		{
			var tmpPrim = new LongPrimitive();
			tmpPrim.setValue(_value);
			return tmpPrim;
		}

        public String getStringValue()
		{
			return _value.ToString();
		}
		
		public new static LongPrimitive convertFromXML(XmlElement content)
		{
			return new LongPrimitive(long.Parse(XMLUtilities.getNodeValue(content)));
		}

		public XmlNode convertToXML(XmlElement parent)
		{
			// The null-conditional operator gives null instead of throwing when parent has no
			// owner document.
			return parent.OwnerDocument?.CreateTextNode(getStringValue());
		}

		public static LongPrimitive readFromStream(Stream dis)
		{
			// Reads a single Int64, the value writeToStream writes.
			return new LongPrimitive(new NetworkBinaryReader(dis).ReadInt64());
		}
		
		public void writeToStream(Stream dos)
		{
			new NetworkBinaryWriter(dos).Write(getTypedValue());
		}
	}
}
