using System;
using System.Collections.Generic;
using System.Xml;


using Newtonsoft.Json.Linq;

using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.common.utils;
using com.quararex.relationships;

namespace com.quararex.metadata.collections
{
	/// <summary>
	/// Keyed collection of field definitions that converts to and from XML and JSON; each entry is
	/// keyed by the name the definition itself reports.
	/// </summary>
	public class FieldDefinitionCollection : NamedObjectCollection<FieldDefinition>
	{

		/// <summary>
		/// Parse the provided element to populate this collection
		/// </summary>
		/// <param name="element">the XML element to parse the values from</param>
		/// <returns>a populated FieldDefinitionCollection</returns>
		public static FieldDefinitionCollection fromXML(XmlElement element)
		{
			FieldDefinitionCollection fields = new FieldDefinitionCollection();

			// <!ELEMENT FieldDefinitions (FieldDefinition)* >
			List<XmlElement> defs = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name());
			// Only FieldDefinition child elements are read; other children are ignored. An element
			// with no such children yields an empty collection.
			for(int i = 0; i < defs.Count; i++)
			{
				FieldDefinition field = FieldDefinition.fromXML(defs[i]);
				// The key comes from the parsed definition, not from the element's position, so
				// the order of children does not decide the key.
				fields.Add(field.getName(), field);
			}

			return fields;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Field Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing an entity instances</returns>
		public XmlElement toXML(XmlDocument doc, String name)
		{

			// Children are appended in the order Values enumerates them, which is the collection's
			// order and not ordinal order.
			XmlElement entities = doc.CreateElement(name);

			foreach(FieldDefinition field in Values)
			{
				entities.AppendChild(field.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name()));
			}
    
			return entities;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Field Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing an entity instances</returns>
		public XmlElement toXMLExport(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach(FieldDefinition field in Values)
			{
				entities.AppendChild(field.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name()));
			}
    
			return entities;
		}


		/// <summary>
		/// Parse the provided JSON object to populate this collection
		/// </summary>
		/// <param name="obj">the JSON entity instance to parse the values from</param>
		/// <returns>a populated FieldDefinitionCollection</returns>
		public static FieldDefinitionCollection fromJSON(object obj)
		{
			// Throws InvalidCastException if obj is not a JObject. The outer property names are
			// not used as keys; each entry's own name is.
			JObject json = (JObject)obj;
			FieldDefinitionCollection fields = new FieldDefinitionCollection();

			// Iterate over the hash map
			foreach(KeyValuePair<String, JToken> entry in json)
			{
				// For the current property name, call the from JSON method to parse the property definition inside
				FieldDefinition field = FieldDefinition.fromJSON(entry.Value);
				fields.Add(field.getName(), field);
			}

			return fields;
		}

		/// <summary>
		/// Generate a JSON object representing this instance
		/// </summary>
		/// <returns>A JSON object representing this instance</returns>
		public JObject toJSON()
		{
			// Each field is written under its own name, so the output object is keyed the same way
			// as the collection.
			JObject data = JSONUtilities.createJSON();

			// Iterate over the field definitions
			foreach(FieldDefinition field in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(field.getName(), field.toJSON());
			}

			return data;
		}

		public JObject toJSONExport()
		{
			JObject data = JSONUtilities.createJSON();

			// Iterate over the field definitions
			foreach(FieldDefinition field in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(field.getName(), field.toJSONExport());
			}

			return data;
		}



		public FieldDefinition getFieldDefinition(String name)
		{
			return this[name];
		}

		public void addFieldDefinition(FieldDefinition field)
		{
			Add(field.getName(), field);
		}

		/// <summary>
		/// Each field is cloned into the new shape, so later edits to the shape do not touch this
		/// collection's instances. Ordinals are carried over unchanged.
		/// </summary>
		public DataShapeDefinition toDataShape()
		{
			DataShapeDefinition dataShape = new DataShapeDefinition();

			foreach (FieldDefinition field in Values)
			{
				FieldDefinition datafield = field.clone();

				dataShape.addFieldDefinition(datafield);
			}

			return dataShape;
		}

		public List<FieldDefinition> getOrderedFields()
		{
			return getOrderedList();
		}

		public List<FieldDefinition> getOrderedFieldsByOrdinal()
		{
			return getOrderedListByOrdinal();
		}

		/// <summary>
		/// Returns a new list sorted by ascending ordinal. List.Sort is not stable, so fields that
		/// share an ordinal may come out in any order.
		/// </summary>
		public List<FieldDefinition> getOrderedListByOrdinal()
		{
			
			List<FieldDefinition> result = new List<FieldDefinition>(Count);
    
			foreach (FieldDefinition field in Values)
			{
				result.Add(field);
			}

			FieldDefinitionComparer c = new FieldDefinitionComparer();
			result.Sort(c);

			return result;
		}

		/// <summary>
		/// Copies the name and description and clones every field, so the copy shares no field
		/// instances with this collection.
		/// </summary>
		public FieldDefinitionCollection clone()
		{
			FieldDefinitionCollection copy = new FieldDefinitionCollection();
			copy.setName(getName());
			copy.setDescription(getDescription());
			foreach(FieldDefinition field in Values)
			{
				FieldDefinition datafield = field.clone();
				copy.Add(datafield.getName(), datafield);
			}

			return copy;
		}

		private class FieldDefinitionComparer : Comparer<FieldDefinition>
		{
			public override int Compare(FieldDefinition entry1, FieldDefinition entry2)
			{
				// Sorts by ascending ordinal. For example, ordinals 2, 0, 1 come out as 0, 1, 2.
				return entry1.getOrdinal().CompareTo(entry2.getOrdinal());
			}
		}
	}
}
