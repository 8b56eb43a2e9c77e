using System;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types
{
	/// <summary>A value of one of the platform's base types (StringPrimitive, InfoTablePrimitive, ...).</summary>
	public interface IPrimitiveType : IComparable
	{
		BaseTypes getBaseType();
		object getValue();
		T getValue<T>();
		void setValue<T>(T value);
		String getStringValue();
		object getSerializedValue();
		JToken getJSONSerializedValue();
		void writeToGenerator(JsonWriter generator);
		XmlNode convertToXML(XmlElement parent);
		void writeToStream(Stream dos);
		IPrimitiveType Clone();
	}

	/// <summary>An entity with a name and a description.</summary>
	public interface INamedObject
	{
		string getName();
		void setName(string name);
		string getDescription();
		void setDescription(string description);
	}
}
