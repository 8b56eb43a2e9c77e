using System;
using System.Collections.Generic;
using System.Xml;


using Newtonsoft.Json.Linq;

using com.quararex.types.collections;
using com.quararex.common.utils;
using com.quararex.relationships;

namespace com.quararex.metadata.collections
{
	/// <summary>
	/// Keyed collection of service mappings that converts to and from XML and JSON.
	/// </summary>
	public class ServiceMappingCollection : NamedObjectCollection<ServiceMapping>
	{

		/// <summary>
		/// Parse the provided element to populate this collection
		/// </summary>
		/// <param name="element">the XML element to parse the values from</param>
		/// <returns>a populated ServiceMappingCollection</returns>
		public static ServiceMappingCollection fromXML(XmlElement element)
		{
			// Only ServiceMapping children are read. An element with none of them yields an empty
			// collection.
			ServiceMappingCollection services = new ServiceMappingCollection();

			// <!ELEMENT ServiceMappings (ServiceMapping)* >
			List<XmlElement> defs = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name());
			for (int i = 0; i < defs.Count; i++)
			{
				ServiceMapping service = ServiceMapping.fromXML(defs[i]);
				// The key is the parsed mapping's name, not its position in the XML.
				services.Add(service.getName(), service);
			}

			return services;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Service Mapping Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing ServiceMapping instances</returns>
		public XmlElement toXML(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach (ServiceMapping service in Values)
			{
				entities.AppendChild(service.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name()));
			}

			return entities;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Service Mapping Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing ServiceMapping instances</returns>
		public XmlElement toXMLExport(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach (ServiceMapping service in Values)
			{
				entities.AppendChild(service.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name()));
			}

			return entities;
		}


		/// <summary>
		/// Parse the provided JSON object to populate this collection
		/// </summary>
		/// <param name="obj">the JSON object to parse the values from</param>
		/// <returns>a populated ServiceMappingCollection</returns>
		public static ServiceMappingCollection fromJSON(object obj)
		{
			// Both the outer object and every value must be JObjects, or the casts throw
			// InvalidCastException.
			JObject json = (JObject)obj;
			ServiceMappingCollection services = new ServiceMappingCollection();

			// Iterate over the hash map
			foreach (KeyValuePair<String, JToken> entry in json)
			{
				// For the current property name, call the from JSON method to parse the service mapping inside
				ServiceMapping service = ServiceMapping.fromJSON((JObject)entry.Value);
				services.Add(service.getName(), service);
			}

			return services;
		}

		/// <summary>
		/// Generate a JSON object representing this instance
		/// </summary>
		/// <returns>A JSON object representing this instance</returns>
		public JObject toJSON()
		{
			// Each mapping is written under its own name, so the JSON keys match the collection
			// keys.
			JObject data = JSONUtilities.createJSON();

			// Iterate over the service mappings
			foreach (ServiceMapping service in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(service.getName(), service.toJSON());
			}

			return data;
		}

		public JObject toJSONExport()
		{
			JObject data = JSONUtilities.createJSON();

			// Iterate over the service mappings
			foreach (ServiceMapping service in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(service.getName(), service.toJSONExport());
			}

			return data;
		}
	}
}
