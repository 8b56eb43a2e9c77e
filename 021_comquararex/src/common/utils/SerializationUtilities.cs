using System;
using System.Xml;
using com.quararex.types;
using com.quararex.types.constants;
using com.quararex.metadata;
using com.quararex.types.collections;
using Newtonsoft.Json.Linq;

namespace com.quararex.common.utils
{
	/// <summary>
	/// This class serializes some of the common base types such as Name
	/// and Aspects.  Most entities have those sections, so there is value
	/// in a common encode/decode implementation.
	/// </summary>
	public class SerializationUtilities
	{
		/************** XML METHODS *******************/

		/// <summary>
		/// Serialize metric aspects to XML
		/// </summary>
		/// <param name="element">XML element to which to add attributes</param>
		/// <param name="entity">element to serialize</param>
		public static void writeAspectsToXML(XmlElement element, IAspectContainer entity)
		{
			// Each aspect becomes an attribute whose name is built from the aspect prefix and the
			// key, holding the primitive's string form.
			foreach (String key in entity.getAspects().Keys)
			{
				element.SetAttribute(Aspects.createQualifiedName(Aspects.ASPECT_PREFIX, key), entity.getAspects().getPrimitive(key).getStringValue());
			}
		}


		/// <summary>
		/// Serialize metric aspects to JSON
		/// </summary>
		/// <param name="jsonObject">JSON object to add too</param>
		/// <param name="entity">Entity to write aspect from</param>
		public static void writeAspectsToJSON(JObject jsonObject, IAspectContainer entity) {
			jsonObject.Add("aspects", entity.getAspects().toJSON());
		}

		/// <summary>
		/// Deserialize metric aspects from XML
		/// </summary>
		/// <param name="element">XML element to read attributes from</param>
		/// <param name="entity">Element to deserialize to</param>
		public static void readAspectsFromXML(XmlElement element, IAspectContainer entity, BaseTypes baseType)
		{
			// Existing aspects are replaced, not merged, even when the element has no aspect
			// attributes.
			entity.setAspects(new AspectCollection());
			// We don't know what the aspect attributes are, check for all attributes starting with our identifier
			XmlAttributeCollection attrCollection = element.Attributes;
			for(int i = 0; i < attrCollection.Count; i++)
			{
				string attrName = attrCollection[i].LocalName;
				// Only attributes with the aspect prefix are read; all others are ignored.
				if(attrName.StartsWith(Aspects.ASPECT_PREFIX))
				{
					// Get the local name of the attribute
					string qualifiedNameParts = Aspects.splitQualifiedName(attrName)[1];
					object attrValue = element.GetAttribute(attrName);
					// Check if this is a type specific aspect and convert the value to the correct type
					if (Aspects.isTypeSpecific(qualifiedNameParts))
					{
						// Add throws if the same key appears twice on the element.
						entity.getAspects().Add(qualifiedNameParts, BaseTypes.ConvertToPrimitive(attrValue, baseType));
					} else
					{
						entity.getAspects().Add(qualifiedNameParts, BaseTypes.ConvertToPrimitive(attrValue, Aspects.getAspectType(qualifiedNameParts)));
					}
				}
			}
		}

		/// <summary>
		/// Deserialize metric aspects from JSON
		/// </summary>
		/// <param name="jsonObject">JSONObject to read attributes from</param>
		/// <param name="entity">IAspectContainer to deserialize to</param>
		/// <param name="baseType">Default base type</param>
		public static void readAspectsFromJSON(JObject jsonObject, IAspectContainer entity, BaseTypes baseType)
		{
			// Cleared first so that an object without "aspects" leaves the entity with an empty
			// collection, not the old one.
			entity.setAspects(new AspectCollection());
			JToken aspectsElement = null;
			if(jsonObject.TryGetValue("aspects", out aspectsElement))
			{
				// Assumes "aspects" holds a JSON object; any other token type fails the cast.
				entity.setAspects(AspectCollection.fromJSON((JObject)aspectsElement, baseType));
			}
		}

		/// <summary>
		/// Type-specific aspects default to STRING when no base type is given.
		/// </summary>
		public static void readAspectsFromXML(XmlElement element, IAspectContainer entity)
		{
			SerializationUtilities.readAspectsFromXML(element, entity, BaseTypes.STRING);
		}

		public static void readAspectsFromJSON(JObject jsonObject, IAspectContainer entity)
		{
			SerializationUtilities.readAspectsFromJSON(jsonObject, entity, BaseTypes.STRING);
		}

        /// <summary>
        /// Serialize INamedObject to XML
        /// </summary>
        /// <param name="element">XML element to which to add attributes</param>
        /// <param name="entity">Entity to serialize</param>
		public static void writeNameToXML(XmlElement element, INamedObject entity)
		{
			element.SetAttribute("name", entity.getName());
			element.SetAttribute("description", entity.getDescription());
		}

		public static void readNameFromXML(XmlElement element, INamedObject entity)
		{
			// Name is trimmed on read but description is not. A missing attribute gives "" rather
			// than null, so the name becomes empty.
			entity.setName(element.GetAttribute("name").Trim());
			String description = element.GetAttribute("description");
			// GetAttribute returns "" when absent, so the description is always set, even to "".
			if (description != null)
			{
				entity.setDescription(description);
			}
		}

		public static void writeCategoryToXML(XmlElement element, ICategorizedObject entity)
		{
			element.SetAttribute("category", entity.getCategory());
		}

		public static void readCategoryFromXML(XmlElement element, ICategorizedObject entity)
		{
			String category = element.GetAttribute("category");
			if (category != null)
			{
				entity.setCategory(category);
			}
		}

        /// <summary>
        /// Serialize INamedObject to JSON
        /// </summary>
        /// <param name="jsonObject">JSON object to which to add attributes</param>
        /// <param name="entity">Entity to serialize</param>
        public static void writeNameToJSON(JObject jsonObject, INamedObject entity)
        {
            // Add throws if the object already has "name" or "description".
            jsonObject.Add("name", entity.getName());
            jsonObject.Add("description", entity.getDescription());
        }

        public static void readNameFromJSON(JObject jsonObject, INamedObject entity)
        {
            // Requires "name" to exist as a JSON value; if it is missing or null the cast or
            // Value.ToString fails.
            JValue nameVal = (JValue)jsonObject.GetValue("name");
            entity.setName(nameVal.Value.ToString().Trim());
            // A missing description becomes "" rather than keeping the entity's previous value.
            string description = "";
            JToken nameElement = null;
            if (jsonObject.TryGetValue("description", out nameElement))
            {
                description = (String)((JValue)nameElement).Value;
            }
            entity.setDescription(description);
        }

        public static void writeCategoryToJSON(JObject jsonObject, ICategorizedObject entity)
        {
            jsonObject.Add("category", entity.getCategory());
        }

        public static void readCategoryFromJSON(JObject jsonObject, ICategorizedObject entity)
        {
            // A missing category becomes "", so a read always overwrites the entity's category.
            string category = "";
            JToken categoryElement = null;
            if (jsonObject.TryGetValue("category", out categoryElement))
            {
                category = (String)((JValue)categoryElement).Value;
            }
            entity.setCategory(category);
        }
    }
}
