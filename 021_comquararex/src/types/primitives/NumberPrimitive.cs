/*
 * Wraps a double and converts it to and from JSON values, XML text, strings and a binary form. A
 * fresh instance holds NaN, not zero. getJSONSerializedValue turns NaN and the infinities into
 * null, since JSON has no literal for them.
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
    /// This class contains methdos for creating and manipulating a QuaraRex NUMBER type.
    /// </summary>
	public class NumberPrimitive : PrimitiveBase,IPrimitiveType, IComparable
	{
        /// <summary>
        /// NaN is the initial value, so a default instance compares and serializes as NaN until a
        /// value is set.
        /// </summary>
        private double _value = Double.NaN;

		public NumberPrimitive()
		{
		}

		public NumberPrimitive(double value)
		{
			setValue(value);
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.NUMBER;
		}

		public object getValue()
		{
			return _value;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public double getTypedValue()
		{
			return _value;
		}

		public T getValue<T>()
		{
			return convertValue<T>(_value);
		}

		public void setValue(double value)
		{
			_value = value;
		}

		public void setValue<T>(T value)
		{
			_value = convertValue<double>(value);
		}

		public object getSerializedValue()
		{
			return _value;
		}

		public JToken getJSONSerializedValue()
		{
			// Returns a null reference rather than a JValue for NaN and both infinities, so
			// callers must handle null; writeToGenerator has no such check.
			if (Double.IsInfinity((double) _value) || Double.IsNaN((double) _value))
			{
				return null;
			}
            return new JValue(_value);
		}

		public void writeToGenerator(JsonWriter generator)
		{
			generator.WriteValue(getTypedValue());
		}

		public int CompareTo(object value)
		{
			// The argument must be a boxed double; a boxed int or float makes the cast throw.
			// double.CompareTo orders NaN below every other value, so a default instance sorts
			// first.
			return getTypedValue().CompareTo((double) value);
		}

		public int compare(NumberPrimitive v1, NumberPrimitive v2)
		{
			return v1.getTypedValue().CompareTo(v2.getValue());
		}

		public new static NumberPrimitive convertFromObject(Object data)
		{
			if (data is double)
			{
				return new NumberPrimitive((double) data);
			}
			else if (data is bool)
			{
                // true becomes 1.0 and false becomes 0.0.
                return new NumberPrimitive(((bool)data) ? 1 : 0);
			}
			else if (data is string)
			{
				// double.Parse uses the current culture, so "1.5" parses differently where the
				// decimal separator is a comma.
				return new NumberPrimitive(double.Parse((string) data));
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
            else
            {
                try
                {
                    // Other convertible input, such as an int 3 or a decimal 2.5m, becomes a
                    // double through Convert.ChangeType.
                    return new NumberPrimitive((double) System.Convert.ChangeType(data, typeof(double)));
                }
			    catch
			    {
				    BaseTypes.generateConversionException(data, BaseTypes.NUMBER);
			    }
            }
            
			// Reached only if generateConversionException returns instead of throwing.
			return null;
		}
		
		public new IPrimitiveType Clone()
		{
			var tmpPrim = new NumberPrimitive();
			tmpPrim.setValue(_value);
			return tmpPrim;
		}

		public String getStringValue()
		{
			// Formats with the current culture, the same culture double.Parse uses when
			// convertFromXML reads this text back.
			return _value.ToString();
		}

		public new static NumberPrimitive convertFromXML(XmlElement content)
		{
			return new NumberPrimitive(double.Parse(XMLUtilities.getNodeValue(content)));
		}

		public XmlNode convertToXML(XmlElement parent)
		{
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}

		public static NumberPrimitive readFromStream(Stream dis)
		{
			// Reads a single double, the value writeToStream writes.
			return new NumberPrimitive(new NetworkBinaryReader(dis).ReadDouble());
		}
		
		public void writeToStream(Stream dos)
		{
			new NetworkBinaryWriter(dos).Write(getTypedValue());
		}
	}
}
