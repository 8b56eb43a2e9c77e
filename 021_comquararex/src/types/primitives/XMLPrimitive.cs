/*
 * Wraps an XmlDocument as a primitive. A document arrives by reference, by importing an XmlNode or
 * element into a fresh document from XMLUtilities.createDocument, or by parsing a string. Output
 * goes through XMLUtilities: outputXMLDoc for the string, stream and serialized forms, and
 * outerXML for JSON. Both comparison methods return -1 whatever they are given.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using Newtonsoft.Json;
using System.IO;

namespace com.quararex.types.primitives
{
   public class XMLPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
		/// <summary>
		/// Can be null after a failed parse in the string constructor or when a caller sets null;
		/// convertToXML checks for that, while other members pass it to XMLUtilities as it is.
		/// </summary>
		private XmlDocument _xmldoc;

        public static readonly String DOCUMENT = "document";
	   public XMLPrimitive() {
		   try {
			    _xmldoc = new XmlDocument();
		   } catch (Exception) {
			    _xmldoc = null;
		   }
	   }

	   public XMLPrimitive(String xmlString) {
		   try {
			   _xmldoc = new XmlDocument();
			   // Setting XmlResolver to null before LoadXml stops the parser from fetching
			   // external DTDs or entities that the input refers to; any parse error leaves the
			   // document null.
			   _xmldoc.XmlResolver = null;
			   _xmldoc.LoadXml(xmlString);
		   } catch (Exception) {
			   _xmldoc = null;
		   }
	   }
	  
	   public XMLPrimitive(XmlDocument doc) {
		   _xmldoc = doc;
	   }

	   public BaseTypes getBaseType() {
		    return BaseTypes.XML;
	    }

        public Object getValue()
        {
            return _xmldoc;
        }

        public XmlDocument getTypedValue()
        {
		    return _xmldoc;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_xmldoc);
        }

        public void setValue(XmlDocument doc)
        {	    
		    _xmldoc = doc;
	    }

        public void setValue<T>(T value)
        {   
            _xmldoc = convertValue<XmlDocument>(value);
        }

        public Object getSerializedValue() {
		    return getStringValue();
	    }

	    public JToken getJSONSerializedValue() {
		    return new JValue(XMLUtilities.outerXML(_xmldoc));
	    }

	    public void writeToGenerator(JsonWriter generator){
		    generator.WriteValue(XMLUtilities.outerXML(_xmldoc));
	    }

	    public int CompareTo(Object value) {
    		return -1;
	    }

	    public int compare( XMLPrimitive v1,  XMLPrimitive v2) {
		    return -1;
	    }

	    /// <summary>
	    /// XmlDocument must be tested before XmlNode because XmlDocument derives from XmlNode, and
	    /// ImportNode throws InvalidOperationException when asked to import a whole document.
	    /// </summary>
	    public static XMLPrimitive convertFromObject(Object data) {
		    if (data is XmlDocument) {
			    return new XMLPrimitive((XmlDocument)data);
		    } else if (data is XmlNode) {
			    XmlDocument doc = XMLUtilities.createDocument();
			    doc.AppendChild(doc.ImportNode((XmlNode)data, true));
			    return new XMLPrimitive(doc);
		    } else if (data is String) {
			    return new XMLPrimitive((String)data);
		    } else {
			    BaseTypes.generateConversionException(data, BaseTypes.XML);
		    }return null;
	    }

	    /// <summary>
	    /// The clone wraps the same XmlDocument instance rather than a copy.
	    /// </summary>
	    public IPrimitiveType Clone() {
		    return new XMLPrimitive(_xmldoc);
	    }

	    /// <summary>
	    /// The element is deep-copied into a new document, so the primitive does not keep the
	    /// caller's document as owner.
	    /// </summary>
	    public static XMLPrimitive convertFromXML(XmlElement content) {
		    XmlDocument doc = XMLUtilities.createDocument();
		    XmlElement child = (XmlElement)doc.ImportNode(content, true);
		    doc.AppendChild(child);
		    return new XMLPrimitive(doc) ;
	    }

	    public String getStringValue() {
		    return XMLUtilities.outputXMLDoc(_xmldoc);
	    }

	    /// <summary>
	    /// Deep-copies the root element into the parent's document without appending it there, and
	    /// returns null for a null or empty document.
	    /// </summary>
	    public XmlNode convertToXML(XmlElement parent) {
		    if (_xmldoc != null && _xmldoc.DocumentElement !=  null)
            {
			    return parent.OwnerDocument.ImportNode(_xmldoc.DocumentElement, true);
		    } else {
			    return null;
		    }
	    }

	    public static XMLPrimitive readFromStream(Stream dis) {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new XMLPrimitive(XMLUtilities.createDocument(reader.ReadString()));
        }

	    public void writeToStream(Stream dos){
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(getStringValue());
	    }
   }
}
