/*
 * Wraps a single string as a primitive whose serialization paths all write the text as-is. It goes
 * into a JSON value, a CDATA section for XML, or a string written by NetworkBinaryWriter that
 * readFromStream reads back with the matching reader. convertFromObject turns incoming values into
 * text, formatting DateTime through DateUtilities and falling back to ToString for anything else.
 * Both comparison methods ignore case.
 */
using System;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
   public class StringPrimitive : PrimitiveBase, IPrimitiveType, IComparable
   {
	   protected String _value = "";

	   public StringPrimitive() { }
	   public StringPrimitive(String value) {
		   setValue(value);
	   }

	   public override String ToString() {
		   return _value;
	   }

	   public BaseTypes getBaseType() {
		    return BaseTypes.STRING;
	    }

        public Object getValue()
        {
            return _value; 
        }

        public String getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value); 
        }

        public String getStringValue() {
		    return _value;
	    }

	    public void setValue(String value) {
            _value = value;
	    }

        public void setValue<T>(T value)
        {
            _value = convertValue<String>(value);
        }

        public Object getSerializedValue() {
		    return _value;
        }

        public JToken getJSONSerializedValue() {
            return new JValue(_value);
	    }

	    public void writeToGenerator(JsonWriter generator){
		    generator.WriteValue(getTypedValue());
	    }

	    /// <summary>
	    /// String.Compare with ignoreCase true is culture-sensitive; the argument becomes text
	    /// through ToString, so a StringPrimitive argument compares by its own value, e.g. "abc"
	    /// against "ABC" gives 0, and a null argument throws NullReferenceException.
	    /// </summary>
	    public int CompareTo(Object value) {
            return String.Compare((getTypedValue()), value.ToString(), true);
	    }

	    public int compare(StringPrimitive v1, StringPrimitive v2) {
            return String.Compare((v1.getTypedValue()), (v2.getTypedValue()), true);
	    }

	    /// <summary>
	    /// CDATA keeps characters such as &lt; and &amp; in the value without escaping;
	    /// convertFromXML reads it back through XMLUtilities.getNodeValue.
	    /// </summary>
	    public XmlNode convertToXML(XmlElement parent) {
		    return parent.OwnerDocument.CreateCDataSection(_value);
	    }

        /// <summary>
        /// An XmlDocument is unwrapped to its root element and read as XML; a null argument reaches
        /// data.ToString() and throws NullReferenceException.
        /// </summary>
        public static StringPrimitive convertFromObject(Object data)
        {
		    if (data is String) {
			    return new StringPrimitive((String)data);
		    } else if (data is DateTime) {
			    return new StringPrimitive(DateUtilities.formatDateTime((DateTime)data));
		    } else if (data is XmlDocument) {
			    return convertFromXML(((XmlDocument)data).DocumentElement);
		    } else {
			    return new StringPrimitive(data.ToString());
		    }	
	    }

	    public IPrimitiveType Clone() {
		    StringPrimitive value = new StringPrimitive();
		    value.setValue(this._value);
		    return value;
	    }

	    public static StringPrimitive convertFromXML(XmlElement content) {
		    return new StringPrimitive(XMLUtilities.getNodeValue(content)) ;
	    }

	    public static StringPrimitive readFromStream(Stream dis) {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new StringPrimitive(reader.ReadString());
        }

	    public void writeToStream(Stream dos){
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(getTypedValue());
	    }

   }
}
