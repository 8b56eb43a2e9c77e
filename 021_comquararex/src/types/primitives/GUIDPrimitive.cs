/*
 * Holds a GUID as a plain string for the GUID primitive. Nothing checks that the text has GUID
 * form, so any string set or converted here is kept. JSON, getSerializedValue and getStringValue
 * return the string unchanged, and XML wraps it in a CDATA section. Binary streams pair
 * NetworkBinaryReader.ReadString with NetworkBinaryWriter.Write(string).
 */
using System;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    public class GUIDPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        protected String _value = "";

        public GUIDPrimitive()
        {
        }

        public GUIDPrimitive(String value)
        {
            setValue(value);
        }

        /// <summary>
        /// Guid.ToString() gives the 36-character hyphenated form in lower case.
        /// </summary>
        public static GUIDPrimitive getNewGUID()
        {
            return new GUIDPrimitive(Guid.NewGuid().ToString());
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.GUID;
        }

        public object getValue()
        {
            return _value;
        }

        public String getTypedValue()
        {
            return this._value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(this._value);
        }

        public String getStringValue()
        {
            return this._value;
        }

        public void setValue(String value)
        {
            this._value = value;
        }

        public void setValue<T>(T value)
        {
            this._value = convertValue<String>(value);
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

        /// <summary>
        /// The argument must be a string, not another GUIDPrimitive, or the cast throws. Comparison
        /// ignores case, so the upper and lower case forms of one GUID compare as 0.
        /// </summary>
        public int CompareTo(object value)
        {
            return
                String.Compare(getTypedValue(), (string) value, true);
        }

        public int compare(GUIDPrimitive v1, GUIDPrimitive v2)
        {
            return String.Compare(v1.getTypedValue(), v2.getTypedValue(), true);
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateCDataSection(_value);
        }

        /// <summary>
        /// Strings are kept as given, and DateTime values are formatted by DateUtilities. Every
        /// other value falls back to ToString(), so a null argument throws NullReferenceException
        /// there.
        /// </summary>
        public static GUIDPrimitive convertFromObject(object data)
        {
            if (data is String)
            {
                return new GUIDPrimitive((string) data);
            }
            else if (data is DateTime)
            {
                return new GUIDPrimitive(DateUtilities.formatDateTime((DateTime) data));
            }
            else if (data is XmlElement)
            {
                return GUIDPrimitive.convertFromXML((XmlElement) data);
            }
            return new GUIDPrimitive(data.ToString());
        }

        /// <summary>
        /// Strings are immutable, so sharing the reference still gives an independent clone.
        /// </summary>
        public IPrimitiveType Clone()
        {
            GUIDPrimitive newGUID = new GUIDPrimitive();
            newGUID.setValue(_value);
            return newGUID;
        }

        public static GUIDPrimitive convertFromXML(XmlElement content)
        {
            return new GUIDPrimitive(XMLUtilities.getNodeValue(content));
        }

        public static GUIDPrimitive readFromStream(Stream dis)
        {
            return new GUIDPrimitive(new NetworkBinaryReader(dis).ReadString());
        }

        public void writeToStream(Stream dos)
        {
            new NetworkBinaryWriter(dos).Write(getTypedValue());
        }
    }
}
