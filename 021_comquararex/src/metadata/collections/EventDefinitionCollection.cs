/*
 * Converts a set of event definitions to and from XML and JSON, and is used by the thing shape's
 * readers and writers for its events. On reading, each entry is keyed by the name the parsed
 * definition reports, not by the XML tag or JSON property name, so a value written by toJSON reads
 * back under the same keys. The export writers produce the same output as the plain writers.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.quararex.common.utils;
using static com.quararex.relationships.RelationshipTypes;
using Newtonsoft.Json.Linq;
using com.quararex.relationships;
using com.quararex.types.collections;
using com.quararex.types;

namespace com.quararex.metadata.collections
{
    /// <summary>
    /// Represents a collection of event definitions. These events are typically events for a thing shape.
    /// </summary>
    public class EventDefinitionCollection : NamedObjectCollection<EventDefinition>
    {
        public static EventDefinitionCollection fromXML(XmlElement element)
        {
            EventDefinitionCollection retVal = new EventDefinitionCollection();
            // Only elements tagged with the event definition relationship name are read, which
            // matches the tag toXML writes below.
            List<XmlElement> children = XMLUtilities.getChildElementsByTagName(element, QuararexRelationshipTypes.EventDefinition.name());
            for (int i = 0; i < children.Count; i++)
            {
                EventDefinition item = EventDefinition.fromXML(children[i]);
                // The key comes from the parsed definition, so an element's tag name plays no part
                // in lookup.
                retVal.Add(item.getName(), item);
            }
            return retVal;
        }

        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement retVal = doc.CreateElement(name);
            foreach (EventDefinition ed in this.Values)
            {
                // Every entry is written under the same tag, so fromXML finds all of them again by
                // that tag.
                retVal.AppendChild(ed.toXML(doc, QuararexRelationshipTypes.EventDefinition.name()));
            }
            return retVal;
        }

        public XmlElement toXMLExport(XmlDocument doc, String name)
        {
            XmlElement retVal = doc.CreateElement(name);
            foreach (EventDefinition ed in this.Values)
            {
                // Gives the same per-entry output as toXML, since export adds nothing for events.
                retVal.AppendChild(ed.toXML(doc, QuararexRelationshipTypes.EventDefinition.name()));
            }
            return retVal;
        }
        

        /// <summary>
        /// Creates an instance based on the serialized form.
        /// </summary>
        public static EventDefinitionCollection fromJSON(object obj)
        {
            JObject element = (JObject)obj;
            EventDefinitionCollection retVal = new EventDefinitionCollection();
            foreach (var i in element)
            {
                // Each property value must be a JSON object or the cast throws, and the property
                // name itself is ignored in favour of the definition's own name.
                EventDefinition item = EventDefinition.fromJSON((JObject)i.Value);
                retVal.Add(item.getName(), item);
            }
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public JObject toJSON()
        {
            JObject retVal = JSONUtilities.createJSON();
            foreach (EventDefinition ed in this.Values)
            {
                // The key is the definition's name, which fromJSON ignores on read and takes again
                // from the object itself.
                retVal.Add(ed.getName(), ed.toJSON());
            }
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public JObject toJSONExport()
        {
            JObject retVal = JSONUtilities.createJSON();
            foreach (EventDefinition ed in this.Values)
            {
                retVal.Add(ed.getName(), ed.toJSON());
            }
            return retVal;
        }
    }
}
