/*
 * Wraps a TagCollection as a primitive, using text as the common exchange form. getStringValue,
 * XML text nodes and stream writes all use TagCollection.ToString. convertFromXML, readFromStream
 * and the String branch of convertFromObject parse that text back with TagCollection.fromString.
 * JSON is produced two ways: getJSONSerializedValue delegates to TagCollection.toJSON, while
 * writeToGenerator builds an array itself from the TagLink items.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using Newtonsoft.Json;
using System.IO;

namespace com.quararex.types.primitives
{
   public class TagCollectionPrimitive : PrimitiveBase, IPrimitiveType, IComparable
   {
	   /// <summary>
	   /// Starts as an empty collection; the constructor and setValue replace it with the caller's
	   /// instance by reference rather than copying it.
	   /// </summary>
	   private TagCollection _tagCollection = new TagCollection();

	   public TagCollectionPrimitive() {}
	   public TagCollectionPrimitive(TagCollection tagCollection) {
		   _tagCollection = tagCollection;
	   }

        public object getValue()
        {
            return _tagCollection;
        }

        public TagCollection getTypedValue()
        {
            return _tagCollection;
        }

	   public BaseTypes getBaseType() {
		    	return BaseTypes.TAGS;
	    }

        public T getValue<T>()
        {
            return convertValue<T>(_tagCollection);
        }

        public void setValue(TagCollection value)
        {
            _tagCollection = value;
        }
        public void setValue<T>(T value)
        {
            _tagCollection = convertValue<TagCollection>(value);
        }

        public Object getSerializedValue()
        {
            return getStringValue();
        }

	   /// <summary>
	   /// Any exception from toJSON is swallowed and replaced by the object from
	   /// JSONUtilities.createJSON, so callers receive a token instead of an error.
	   /// </summary>
	   public JToken getJSONSerializedValue() {
		   try {
			    return _tagCollection.toJSON();
		   } catch (Exception) {
    			return JSONUtilities.createJSON();
		   }
	   }

	    /// <summary>
	    /// Writes one object per TagLink with "vocabulary" and "vocabularyTerm" properties inside a
	    /// single array; an empty collection writes [].
	    /// </summary>
	    public void writeToGenerator(JsonWriter generator){
		    generator.WriteStartArray();
		    foreach (TagLink tag  in getTypedValue()) {
			    generator.WriteStartObject();
			    generator.WritePropertyName("vocabulary");
			    generator.WriteValue(tag.vocabulary);
			    generator.WritePropertyName("vocabularyTerm");
			    generator.WriteValue(tag.vocabularyTerm);
                generator.WriteEndObject();
            }
            generator.WriteEndArray();
		    
	    }

        /// <summary>
        /// Expects a TagCollection, not a TagCollectionPrimitive; any other argument makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public int CompareTo(Object value)
        {
            return getTypedValue().compareTo((TagCollection)value);
	    }

        public int compare(TagCollectionPrimitive v1, TagCollectionPrimitive v2)
        {
            return v1.getTypedValue().compareTo(v2.getTypedValue());

        }

	    /// <summary>
	    /// Unsupported input goes to BaseTypes.generateConversionException; the trailing null is
	    /// reached only if that call returns instead of throwing.
	    /// </summary>
	    public static TagCollectionPrimitive convertFromObject(Object data) {
		    if (data is TagCollection)
            {
			    return new TagCollectionPrimitive((TagCollection)data);
		    } else if (data is String) {
			    return new TagCollectionPrimitive(TagCollection.fromString((String)data));
		    } else if (data is JArray) {
			    return new TagCollectionPrimitive(TagCollection.fromJSON((JArray)data));
		    } else if (data is XmlDocument) {
			    return convertFromXML(((XmlDocument)data).DocumentElement);
		    } else {
			    BaseTypes.generateConversionException(data, BaseTypes.TAGS);
		    }return null;
	    }

	    /// <summary>
	    /// The copy is as deep as TagCollection.Clone makes it; the result is cast back from that
	    /// method's return type.
	    /// </summary>
	    public IPrimitiveType Clone() {
		    return new TagCollectionPrimitive((TagCollection)getTypedValue().Clone());
	    }

	    public static TagCollectionPrimitive convertFromXML(XmlElement content) {
		    return new TagCollectionPrimitive(TagCollection.fromString(XMLUtilities.getNodeValue(content))) ;
	    }

	    public String getStringValue() {
		    return _tagCollection.ToString();
	    }

	    public XmlNode convertToXML(XmlElement parent) {
		    return parent.OwnerDocument.CreateTextNode(getStringValue());
	    }

	    public static TagCollectionPrimitive readFromStream(Stream dis) {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new TagCollectionPrimitive(TagCollection.fromString(reader.ReadString()));
        }

	    public void writeToStream(Stream dos){
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(getStringValue());
	    }
   }
}
