/*
 * Holds a password as plain text in memory, and routes every serialization path through
 * getEncryptedValue or getDecryptedValue. This covers the serialized value, JSON token, JSON
 * writer, XML, stream and all static convertFrom and readFrom factories. Both of those methods
 * throw NotSupportedException, so any attempt to serialize or deserialize a password ends in that
 * exception. Construction, setValue, the getters, comparison and Clone work directly on the stored
 * text and do complete.
 */
using System;
using System.Xml;
using System.IO;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
   public class PasswordPrimitive : PrimitiveBase, IPrimitiveType, IComparable
   {

	   /// <summary>
	   /// Starts as an empty string, so a parameterless instance returns "" rather than null;
	   /// setValue(null) can still store null.
	   /// </summary>
	   protected String _value = "";

	   public PasswordPrimitive() { }
	   public PasswordPrimitive(String value) {
		   setValue(value);
	   }
        public BaseTypes getBaseType()
        {
            return BaseTypes.PASSWORD;
        }

        public Object getValue() {
            return _value;   
        }

        public String getTypedValue()
        {
		    return _value;   
        }
        /// <summary>
        /// Goes through PrimitiveBase.convertValue: getValue&lt;String&gt;() returns the text
        /// itself, and other targets rely on Convert.ChangeType parsing the text, e.g. "42" with
        /// getValue&lt;int&gt;() gives 42.
        /// </summary>
        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        public String getStringValue() {
		    return _value;
        }

        public void setValue(String value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<String>(value);
        }

        public Object getSerializedValue() {
		    return getEncryptedValue();
	    }

	    /// <summary>
	    /// Looks the type up by name alone, so Type.GetType searches only the calling assembly and
	    /// the core library and returns null when the type is not found there; the catch turns load
	    /// errors into null as well.
	    /// </summary>
	    protected static Type getSecureDataInstance() {
		    try {
                return Type.GetType("com.quararex.security.encryption.SecureData");
		    } catch (Exception) {
			    return null;
		    }
	    }

	    public String getEncryptedValue()
        {
		    throw new NotSupportedException("Password primitive encryption/decryption is not supported");
	    }

	    public static String getDecryptedValue(String encryptedValue) {
		    throw new NotSupportedException("Password primitive encryption/decryption is not supported");
       }

        public JToken getJSONSerializedValue() {
		    return new JValue(getEncryptedValue());
	    }

	    public void writeToGenerator(JsonWriter generator){
		    generator.WriteValue(getEncryptedValue());
	    }

	    /// <summary>
	    /// String.CompareTo is case-sensitive and culture-sensitive, unlike StringPrimitive; the
	    /// argument must be a String rather than another PasswordPrimitive, or the cast throws
	    /// InvalidCastException.
	    /// </summary>
	    public int CompareTo(Object value) {
		    return getTypedValue().CompareTo((String)value);
	    }

	    public int compare(PasswordPrimitive v1, PasswordPrimitive v2){
            return v1.getTypedValue().CompareTo((v2.getTypedValue()));
	    }

	    public XmlNode convertToXML(XmlElement parent) {
		    return parent.OwnerDocument.CreateCDataSection(getEncryptedValue());
	    }

	    public static PasswordPrimitive convertFromObject(Object data) {
		    if (data is String) {
			    return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue((String)data));
		    } else if (data is XmlDocument) {
			    return convertFromXML(((XmlDocument)data).DocumentElement);
		    } else {
			    return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue(data.ToString()));
		    }
	    }

	    /// <summary>
	    /// Strings are immutable, so sharing the reference is enough; a later setValue on either
	    /// instance does not affect the other.
	    /// </summary>
	    public IPrimitiveType Clone() {
		    PasswordPrimitive value = new PasswordPrimitive();
		    value.setValue(this._value);
		    return value;
	    }

	    public static PasswordPrimitive convertFromXML(XmlElement content) {
		    return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue(XMLUtilities.getNodeValue(content))) ;
	    }

	    public static PasswordPrimitive readFromStream(Stream dis) {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new PasswordPrimitive(getDecryptedValue(reader.ReadString()));
        }

	    public void writeToStream(Stream dos){
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(getEncryptedValue());
	    }
   }
}
