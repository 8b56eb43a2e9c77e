using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;


using Newtonsoft.Json.Linq;

using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types.primitives.structs;

namespace com.quararex.metadata.collections
{
	/// <summary>
	/// Keyed collection of property definitions that can also be turned into data shapes describing
	/// property values.
	/// </summary>
	public class PropertyDefinitionCollection : NamedObjectCollection<PropertyDefinition>
	{

		public DataShapeDefinition toDataShape()
		{
			DataShapeDefinition dataShape = new DataShapeDefinition();

			List<String> names = new List<String>();

			foreach (FieldDefinition field in Values)
			{
				names.Add(field.getName());
				dataShape.addFieldDefinition(field.clone());
			}

			// Ordinals follow the sorted order of names and ignore insertion order. For example,
			// names b, a, c get a=0, b=1, c=2.
			names.Sort();
			int i = 0;

			for (int ii = 0; ii < names.Count; ii++)
			{
				dataShape.getFieldDefinition(names[ii]).setOrdinal(i++);
			}

			return dataShape;
		}

		/// <summary>
		/// Builds one INFOTABLE field per property. Its local shape holds time (DATETIME), quality
		/// (STRING) and a value field typed like the property.
		/// </summary>
		public DataShapeDefinition toVTQDataShape()
		{
			DataShapeDefinition dataShape = new DataShapeDefinition();
			List<String> names = new List<String>();

			foreach (PropertyDefinition prop in Values)
			{
				names.Add(prop.getName());
				FieldDefinition propField = new FieldDefinition(prop.getName(), prop.getDescription());

				propField.setBaseType(BaseTypes.INFOTABLE);

				DataShapeDefinition vtqShape = new DataShapeDefinition();
				FieldDefinition propVTQTime = new FieldDefinition(com.quararex.types.primitives.structs.VTQ.TIME, "", BaseTypes.DATETIME);
				vtqShape.addFieldDefinition(propVTQTime);
				FieldDefinition propVTQQuality = new FieldDefinition(com.quararex.types.primitives.structs.VTQ.QUALITY, "", BaseTypes.STRING);
				vtqShape.addFieldDefinition(propVTQQuality);

				FieldDefinition propVTQValue = new FieldDefinition(VTQ.VALUE, "", prop.getBaseType());

				// The dataShape aspect is carried to the value field only when the property is an
				// INFOTABLE that has that aspect. Other aspects are not copied.
				if (prop.getBaseType() == BaseTypes.INFOTABLE && prop.getAspects().ContainsKey("dataShape"))
				{
					AspectCollection aspects = new AspectCollection();
					aspects.Add("dataShape", prop.getAspects().getAspect("dataShape"));

					propVTQValue.setAspects(aspects);
				}

				vtqShape.addFieldDefinition(propVTQValue);

				propField.setLocalDataShape(vtqShape);

				dataShape.addFieldDefinition(propField);
			}

			// The default string sort is culture-sensitive, so the ordinals assigned here can
			// differ between cultures for names whose order depends on culture.
			names.Sort();
			int i = 0;

			for (int ii = 0; ii < names.Count; ii++)
			{
				dataShape.getFieldDefinition(names[ii]).setOrdinal(i++);
			}


			return dataShape;
		}

		/// <summary>
		/// Like toVTQDataShape, but marks each field single-row and adds two BOOLEAN fields. No
		/// ordinals are assigned here.
		/// </summary>
		public DataShapeDefinition toVTQADataShape()
		{
			DataShapeDefinition dataShape = new DataShapeDefinition();
			foreach (PropertyDefinition prop in Values)
			{
				FieldDefinition propField = new FieldDefinition(prop.getName(), prop.getDescription());

				propField.setBaseType(BaseTypes.INFOTABLE);

				try
				{
					// If the aspect string fails to parse, the exception is swallowed and the
					// field keeps no aspects.
					propField.setAspects(AspectCollection.fromString("isMultiRow: false"));
				}
				catch (Exception)
				{
				}

				DataShapeDefinition vtqShape = new DataShapeDefinition();
				FieldDefinition propVTQTime = new FieldDefinition(com.quararex.types.primitives.structs.VTQ.TIME, "", BaseTypes.DATETIME);
				vtqShape.addFieldDefinition(propVTQTime);
				FieldDefinition propVTQQuality = new FieldDefinition(com.quararex.types.primitives.structs.VTQ.QUALITY, "", BaseTypes.STRING);
				vtqShape.addFieldDefinition(propVTQQuality);


				FieldDefinition propVTQValue = new FieldDefinition(VTQ.VALUE, "", prop.getBaseType());
				if (prop.getBaseType() == BaseTypes.INFOTABLE && prop.getAspects().ContainsKey("dataShape"))
				{
					AspectCollection aspects = new AspectCollection();
					aspects.Add("dataShape", prop.getAspects().getAspect("dataShape"));

					propVTQValue.setAspects(aspects);
				}
				vtqShape.addFieldDefinition(propVTQValue);

				FieldDefinition propUnack = new FieldDefinition("alert", "Are there active alerts", BaseTypes.BOOLEAN);
				vtqShape.addFieldDefinition(propUnack);

				FieldDefinition propAlert = new FieldDefinition("unack", "Are there unacknowledged alerts", BaseTypes.BOOLEAN);
				vtqShape.addFieldDefinition(propAlert);

				propField.setLocalDataShape(vtqShape);

				dataShape.addFieldDefinition(propField);
			}

			return dataShape;
		}

		/// <summary>
		/// Format is " name -&gt; TYPE" for each property, all concatenated. For example, " a -&gt;
		/// STRING b -&gt; STRING". An empty collection gives "".
		/// </summary>
		public override String ToString()
		{
			StringBuilder out_ = new StringBuilder();
			foreach (PropertyDefinition pd in Values)
			{
				out_.Append(" ");
				out_.Append(pd.getName());
				out_.Append(" -> ");
				out_.Append(pd.getBaseType().name());
			}

			return out_.ToString();
		}

		/// <summary>
		/// Parse the provided element to populate this collection
		/// </summary>
		/// <param name="element">the XML element to parse the values from</param>
		/// <returns>a populated PropertyDefinitionCollection</returns>
		public static PropertyDefinitionCollection fromXML(XmlElement element)
		{
			// Only PropertyDefinition children are read. Entries are keyed by each parsed
			// definition's own name.
			PropertyDefinitionCollection props = new PropertyDefinitionCollection();

			// <!ELEMENT PropertyDefinitions (PropertyDefinition)* >
			List<XmlElement> defs = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name());
			for (int i = 0; i < defs.Count; i++)
			{
				PropertyDefinition prop = PropertyDefinition.fromXML(defs[i]);
				props.Add(prop.getName(), prop);
			}

			return props;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Property Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing PropertyDefinition instances</returns>
		public XmlElement toXML(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach (PropertyDefinition prop in Values)
			{
				entities.AppendChild(prop.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name()));
			}

			return entities;
		}

		/// <summary>
		/// Generates an XML element containing zero  or more Property Definition Elements
		/// </summary>
		/// <param name="doc">the owner XML document to create the value under</param>
		/// <param name="name">the name of the XML element</param>
		/// <returns>and XML element containing PropertyDefinition instances</returns>
		public XmlElement toXMLExport(XmlDocument doc, String name)
		{

			XmlElement entities = doc.CreateElement(name);

			foreach (PropertyDefinition prop in Values)
			{
				entities.AppendChild(prop.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name()));
			}

			return entities;
		}


		/// <summary>
		/// Parse the provided JSON object to populate this collection
		/// </summary>
		/// <param name="obj">the JSON object to parse the values from</param>
		/// <returns>a populated PropertyDefinitionCollection</returns>
		public static PropertyDefinitionCollection fromJSON(object obj)
		{
			// Both the outer object and every value must be JObjects, or the casts throw
			// InvalidCastException.
			JObject json = (JObject)obj;
			PropertyDefinitionCollection props = new PropertyDefinitionCollection();

			// Iterate over the hash map
			foreach (KeyValuePair<String, JToken> entry in json)
			{
				// For the current property name, call the from JSON method to parse the property definition inside
				PropertyDefinition prop = PropertyDefinition.fromJSON((JObject)entry.Value);
				props.Add(prop.getName(), prop);
			}

			return props;
		}

		/// <summary>
		/// Generate a JSON object representing this instance
		/// </summary>
		/// <returns>A JSON object representing this instance</returns>
		public JObject toJSON()
		{
			JObject data = JSONUtilities.createJSON();

			// Iterate over the property definitions
			foreach (PropertyDefinition prop in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(prop.getName(), prop.toJSON());
			}

			return data;
		}

		public JObject toJSONExport()
		{
			JObject data = JSONUtilities.createJSON();

			// Iterate over the property definitions
			foreach (PropertyDefinition prop in Values)
			{
				// Add the child to the root of the JSON object
				data.Add(prop.getName(), prop.toJSONExport());
			}

			return data;
		}
	}
}
