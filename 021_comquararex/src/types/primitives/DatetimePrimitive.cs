/*
 * Holds a DateTime as the DATETIME primitive, with two outside forms. A number from
 * DateUtilities.ToJavaTime serves JSON, getSerializedValue and binary streams. Text from
 * DateUtilities.formatDateTime and parseDateTime serves getStringValue and XML. The long
 * constructor converts through DateUtilities.ToDateTime, so readFromStream and numeric input to
 * convertFromObject take the same count that writeToStream and the JSON methods produce.
 */
using System;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    public class DatetimePrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        private DateTime _value;

        /// <summary>
        /// Leaves the value at default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DatetimePrimitive()
        {
        }

        public DatetimePrimitive(long value)
        {
            setValue(DateUtilities.ToDateTime(value));
        }

        public DatetimePrimitive(DateTime value)
        {
            setValue(value);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.DATETIME;
        }

        public object getValue()
        {
            return _value;
        }

        public DateTime getTypedValue()
        {
            return this._value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(this._value);
        }

        public void setValue(DateTime value)
        {
            this._value = value;
        }

        public void setValue<T>(T value)
        {
            this._value = convertValue<DateTime>(value);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue((long) getSerializedValue());
        }

        /// <summary>
        /// Milliseconds since the epoch, as writeToStream writes and the long constructor reads.
        /// </summary>
        public object getSerializedValue()
        {
            return DateUtilities.ToJavaTime(_value);
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue((long) getSerializedValue());
        }

        /// <summary>
        /// The argument must be a boxed DateTime. Anything else, including another
        /// DatetimePrimitive, makes the cast throw InvalidCastException.
        /// </summary>
        public int CompareTo(object value)
        {
            return (_value.CompareTo((DateTime) value));
        }

        public int compare(DatetimePrimitive v1, DatetimePrimitive v2)
        {
            return v1.getTypedValue().CompareTo(v2.getTypedValue());
        }

        public static DatetimePrimitive convertFromObject(object data)
        {
            if (data is DateTime)
            {
                return new DatetimePrimitive((DateTime) data);
            }
            else if (data is long)
            {
                return new DatetimePrimitive((long) Convert.ChangeType(data, typeof (long)));
            }
            else if (data is int)
            {
                return new DatetimePrimitive((long) (int) Convert.ChangeType(data, typeof (int)));
            }
            else if (data is float)
            {
                // Float and double go through Convert.ChangeType to long, which rounds to the
                // nearest whole number with halves going to even, so 1.5 becomes 2 and 2.5 also
                // becomes 2. The result is then read as the same count the long constructor takes.
                return new DatetimePrimitive((long) Convert.ChangeType(data, typeof (long)));
            }
            else if (data is double)
            {
                return new DatetimePrimitive((long) Convert.ChangeType(data, typeof (long)));
            }
            else if (data is string)
            {
                // A null or empty string gives null instead of a primitive; other text must be
                // accepted by DateUtilities.parseDateTime.
                if (String.IsNullOrEmpty((string) data))
                {
                    return null;
                }
                return new DatetimePrimitive(DateUtilities.parseDateTime((string) data));
            }
            else if (data is XmlElement)
            {
                return DatetimePrimitive.convertFromXML((XmlElement) data);
            }
            BaseTypes.generateConversionException(data, BaseTypes.DATETIME);
            return null;
        }

        public String getStringValue()
        {
            return DateUtilities.formatDateTime(_value);
        }

        /// <summary>
        /// DateTime is a value type, so the clone holds its own copy of the instant.
        /// </summary>
        public IPrimitiveType Clone()
        {
            DatetimePrimitive newDateTime = new DatetimePrimitive();
            newDateTime.setValue(_value);
            return newDateTime;
        }

        public static DatetimePrimitive convertFromXML(XmlElement content)
        {
            return new DatetimePrimitive(DateUtilities.parseDateTime(XMLUtilities.getNodeValue(content)));
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static DatetimePrimitive readFromStream(Stream dis)
        {
            return new DatetimePrimitive(new NetworkBinaryReader(dis).ReadInt64());
        }

        /// <summary>
        /// Writes the same number as getSerializedValue; readFromStream reads it back with
        /// ReadInt64.
        /// </summary>
        public void writeToStream(Stream dos)
        {
            new NetworkBinaryWriter(dos).Write(DateUtilities.ToJavaTime(getTypedValue()));
        }
    }
}
