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
	/// Keyed collection of service definitions that converts to and from XML and JSON.
	/// </summary>
	public class ServiceDefinitionCollection : NamedObjectCollection<ServiceDefinition>
	{

		/// <summary>
		/// Parse the provided element to populate this collection
		/// </summary>
		/// <param name="element">the XML element to parse the values from</param>
		/// <returns>a populated ServiceDefinitionCollection</returns>
		public static ServiceDefinitionCollection fromXML(XmlElement element)
		{
			// Only ServiceDefinition children are read. An element with none of them yields an
			// empty collection.
			ServiceDefinitionCollection services = new ServiceDefinitionCollection();

			// <!ELEMENT ServiceDefinitions (ServiceDefinition)* >
			List<XmlElement> defs = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name());
			for (int i = 0; i < defs.Count; i++)
			{
				ServiceDefinition service = ServiceDefinition.fromXML(defs[i]);
				// The key is the parsed service's name, not its position in the XML.
				services.Add(service.getName(), service);
			}

			return services;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Service Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing ServiceDefinition instances</returns>
		public XmlElement toXML(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach (ServiceDefinition service in Values)
			{
				entities.AppendChild(service.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name()));
			}

			return entities;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Service Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing ServiceDefinition instances</returns>
		public XmlElement toXMLExport(XmlDocument doc, String name)
		{

			// The children are written with service.toXML, so this output is the same as toXML.
			XmlElement entities = doc.CreateElement(name);

			foreach (ServiceDefinition service in Values)
			{
				entities.AppendChild(service.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name()));
			}

			return entities;
		}


		/// <summary>
		/// Parse the provided JSON object to populate this collection
		/// </summary>
		/// <param name="obj">the JSON object to parse the values from</param>
		/// <returns>a populated ServiceDefinitionCollection</returns>
		public static ServiceDefinitionCollection fromJSON(object obj)
		{
			// Both the outer object and every value must be JObjects, or the casts throw
			// InvalidCastException.
			JObject json = (JObject)obj;
			ServiceDefinitionCollection services = new ServiceDefinitionCollection();

			// Iterate over the hash map
			foreach (KeyValuePair<String, JToken> entry in json)
			{
				// For the current property name, call the from JSON method to parse the service definition inside
				ServiceDefinition service = ServiceDefinition.fromJSON((JObject)entry.Value);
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
			JObject data = JSONUtilities.createJSON();

			// Iterate over the service definitions
			foreach (ServiceDefinition service in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(service.getName(), service.toJSON());
			}

			return data;
		}

		public JObject toJSONExport()
		{
			// The values are written with service.toJSON, so this output is the same as toJSON.
			JObject data = JSONUtilities.createJSON();

			// Iterate over the service definitions
			foreach (ServiceDefinition service in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(service.getName(), service.toJSON());
			}

			return data;
		}
	}
}
