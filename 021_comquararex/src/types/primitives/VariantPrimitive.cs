/*
 * Holds any other primitive and forwards serialization, text and JSON output to it, so a variant
 * presents itself as whatever it wraps. The constructors never store null: a null argument or the
 * default constructor falls back to an empty StringPrimitive, though setValue accepts null.
 * convertFromObject maps CLR values to concrete primitives by type, while streams delegate to
 * BaseTypes.ReadPrimitiveFromStream and WritePrimitiveToStream, which carry the wrapped type. XML
 * differs: output is a text node of the wrapped value's string, and input always becomes a
 * StringPrimitive, so the original type is not kept across XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
   public class VariantPrimitive : PrimitiveBase, IPrimitiveType, IComparable
   {
	   private IPrimitiveType _value = new StringPrimitive();

	   public VariantPrimitive() { }
	   public VariantPrimitive(IPrimitiveType value) {
		   if (value != null) {
			   _value = value;
		   } else {
			   _value = new StringPrimitive();
		   }
	   }

        public BaseTypes getBaseType()
        {
            return BaseTypes.VARIANT;
        }

	   public Object getSerializedValue() {
		    return _value.getSerializedValue();
	   }

	   public JToken getJSONSerializedValue() {
		    return _value.getJSONSerializedValue();
	   }

	   public void writeToGenerator(JsonWriter generator){
		    _value.writeToGenerator(generator);
	   }

        public Object getValue()
        {
            return _value;
        }

        public IPrimitiveType getTypedValue()
        {
            return _value;
        }

        /// <summary>
        /// Passes the wrapped primitive itself, not its inner value, to convertValue, so
        /// getValue&lt;IPrimitiveType&gt;() returns it unchanged while other targets need
        /// Convert.ChangeType to handle the primitive object.
        /// </summary>
        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        /// <summary>
        /// Casts the argument to IPrimitiveType and hands it to the wrapped primitive's CompareTo,
        /// which then applies its own cast; e.g. a wrapped StringPrimitive compares against the
        /// argument's ToString text.
        /// </summary>
        public int CompareTo(Object value)
        {
		    return _value.CompareTo((IPrimitiveType)value);
	    }

	    /// <summary>
	    /// Passes v2's raw inner value, so the wrapped primitive's CompareTo receives, for example,
	    /// a String when v2 wraps a StringPrimitive.
	    /// </summary>
	    public int compare(VariantPrimitive v1, VariantPrimitive v2)
        {
            if (v1 == null && v2 == null) return 1;
            else if (v1 == null || v2 == null) return 0;
            else return v1.getTypedValue().CompareTo(v2.getTypedValue().getValue());
	    }

	    public override String ToString() {
		    return _value.ToString();
	    }

	    /// <summary>
	    /// The new variant wraps the same inner primitive instance as this one.
	    /// </summary>
	    public IPrimitiveType Clone() {
		    return new VariantPrimitive(_value);
	    }

        /// <summary>
        /// Numbers are widened to double for NumberPrimitive, e.g. an int 5 becomes
        /// NumberPrimitive(5.0). Any IPrimitiveType, including another VariantPrimitive, is wrapped
        /// as it is. A Dictionary&lt;String, Object&gt; goes through
        /// JSONPrimitive.convertFromObject.
        /// </summary>
        public static VariantPrimitive convertFromObject(Object data)
        {
		    if (data is String) {
			    return new VariantPrimitive(new StringPrimitive((String)data));
		    } else if (data is double) {
			    return new VariantPrimitive(new NumberPrimitive((double)data));
		    } else if (data is long) {
			    return new VariantPrimitive(new NumberPrimitive((double)(long)data));
		    } else if (data is int) {
			    return new VariantPrimitive(new NumberPrimitive((double)(int)data));
		    } else if (data is bool) {
			    return new VariantPrimitive(new BooleanPrimitive((bool)data));
		    } else if (data is IPrimitiveType) {
			    return new VariantPrimitive((IPrimitiveType)data);
            } else if (data is InfoTable) {
			    return new VariantPrimitive(new InfoTablePrimitive((InfoTable)data));
            } else if (data is XmlDocument) {
			    return new VariantPrimitive(new XMLPrimitive((XmlDocument)data));
            } else if (data is com.quararex.types.primitives.structs.Location) {
			    return new VariantPrimitive(new LocationPrimitive((com.quararex.types.primitives.structs.Location)data));
            } else if (data is DateTime) {
			    return new VariantPrimitive(new DatetimePrimitive((DateTime)data));
            } else if (data is byte[] ) {
			    return new VariantPrimitive(new ImagePrimitive((byte[] )data));
		    } else if (data is JObject) {
			    return new VariantPrimitive(new JSONPrimitive((JObject) data));
		    } else if (data is Dictionary<String, Object>) {
			    return new VariantPrimitive(JSONPrimitive.convertFromObject(data));
		    } else {
			    BaseTypes.generateConversionException(data, BaseTypes.VARIANT);
            }
            return null;
        }
        public String getStringValue() {
		    return _value.getStringValue();
	    }

        public static VariantPrimitive convertFromXML(XmlElement content)
        {
		    return new VariantPrimitive(new StringPrimitive(XMLUtilities.getNodeValue(content)));
	    }

	    public XmlNode convertToXML(XmlElement parent) {
		    return parent.OwnerDocument.CreateTextNode(getStringValue());
	    }

        /// <summary>
        /// The wrapped type is recovered from the stream by BaseTypes, unlike convertFromXML, which
        /// always yields a string primitive.
        /// </summary>
        public static VariantPrimitive readFromStream(Stream dis)
        {
            return new VariantPrimitive(BaseTypes.ReadPrimitiveFromStream(dis));
	    }

	    public void writeToStream(Stream dos){
            BaseTypes.WritePrimitiveToStream(dos, _value);
	    }

        public void setValue(IPrimitiveType value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<IPrimitiveType>(value);
        }
    }
}
