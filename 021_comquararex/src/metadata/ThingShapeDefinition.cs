using System;
using com.quararex.common.utils;
using System.Xml;
using Newtonsoft.Json.Linq;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.metadata.collections;

namespace com.quararex.metadata
{
    /// <summary>
    /// A thing shape is a type of shape that defines properties, services, and
    /// events.  A Thing can represent objects that map to real world sensors,
    /// software features, or representations of business processes. A thing
    /// shape defines what services, properties, and events the thing has. The
    /// service definitions describe the inputs and outputs for service
    /// execution. The events specify what information is propagated when the
    /// event is fired. The propery definitions specify what variables can be
    /// stored and queried in a Thing.
    /// </summary>
    public class ThingShapeDefinition
    {
        protected PropertyDefinitionCollection _propertyDefinitionCollection = new PropertyDefinitionCollection();
        protected ServiceDefinitionCollection _serviceDefinitionCollection = new ServiceDefinitionCollection();
        protected ServiceMappingCollection _serviceMappingCollection = new ServiceMappingCollection();
        protected EventDefinitionCollection _eventDefinitionCollection = new EventDefinitionCollection();

        /// <summary>
        /// Gets the thing shapes DB mappings for remote database access support.
        /// </summary>
        public ServiceMappingCollection getServiceMappings()
        {
            return this._serviceMappingCollection;
        }

        /// <summary>
        /// Sets the thing shapes DB mappings for remote database access support.
        /// </summary>
        public void setServiceMappings(ServiceMappingCollection serviceMappings)
        {
            this._serviceMappingCollection = serviceMappings;
        }

        /// <summary>
        /// Sets the event definitions for a thing shape.
        /// </summary>
        public void setEventDefinitions(EventDefinitionCollection collection)
        {
            this._eventDefinitionCollection = collection;
        }

        /// <summary>
        /// Sets the service definitions for a thing shape.
        /// </summary>
        public void setServiceDefinitions(ServiceDefinitionCollection collection)
        {
            this._serviceDefinitionCollection = collection;
        }

        /// <summary>
        /// Sets the property definitions for a thing shape.
        /// </summary>
        public void setPropertyDefinitions(PropertyDefinitionCollection collection)
        {
            this._propertyDefinitionCollection = collection;
        }

        /// <summary>
        /// Gets the event definitions for a thing shape.
        /// </summary>
        public EventDefinitionCollection getEventDefinitions()
        {
            return this._eventDefinitionCollection;
        }

        /// <summary>
        /// Gets the property definitions for a thing shape.
        /// </summary>
        public PropertyDefinitionCollection getPropertyDefinitions()
        {
            return this._propertyDefinitionCollection;
        }

        /// <summary>
        /// Gets the service definitions for a thing shape.
        /// </summary>
        public ServiceDefinitionCollection getServiceDefinitions()
        {
            return this._serviceDefinitionCollection;
        }

        /// <summary>
        /// Gets the service definitions for a thing shape that are not private.
        /// </summary>
        public ServiceDefinitionCollection getPublicServiceDefinitions()
        {
            ServiceDefinitionCollection result = new ServiceDefinitionCollection();
            foreach (ServiceDefinition service in this.getServiceDefinitions().Values)
            {
                // Private services are left out; the returned collection holds the same service
                // instances, not copies.
                if (!service.isPrivate())
                    result.Add(service.getName(), service);
            }
            return result;
        }

        /// <summary>
        /// Gets a DB mapping definition.
        /// </summary>
        public ServiceMapping getServiceMapping(string name)
        {
            // Uses the dictionary indexer, so a name that is not present throws rather than
            // returning null.
            return _serviceMappingCollection[name];
        }

        /// <summary>
        /// Gets a property definition.
        /// </summary>
        public PropertyDefinition getPropertyDefinition(string name)
        {
            return this._propertyDefinitionCollection[name];
        }

        /// <summary>
        /// Gets an event definition.
        /// </summary>
        public EventDefinition getEventDefinition(string name)
        {
            return this._eventDefinitionCollection[name];
        }

        /// <summary>
        /// Gets a service definition.
        /// </summary>
        public ServiceDefinition getServiceDefinition(string name)
        {
            return this._serviceDefinitionCollection[name];
        }

        /// <summary>
        /// Gets the property collection as a data shape definition.
        /// </summary>
        public DataShapeDefinition propertiesToDataShape()
        {
            return ThingShapeDefinition.propertyCollectionToDataShape(this.getPropertyDefinitions());
        }

        /// <summary>
        /// Converts a set of properties to a data shape/
        /// </summary>
        /// <param name="properties">The properties to convert.</param>
        /// <returns>The data shape for the properties.</returns>
        public static DataShapeDefinition propertyCollectionToDataShape(PropertyDefinitionCollection properties)
        {
            DataShapeDefinition result = new DataShapeDefinition();
            foreach (PropertyDefinition property in properties.Values)
            {
                // Each property is added as a field of the shape, in the collection's enumeration
                // order.
                result.addFieldDefinition(property);
            }
            return result;
        }

        /// <summary>
        /// Creates an instance of this class based on a serialized form.
        /// </summary>
        public static ThingShapeDefinition fromXML(XmlElement element)
        {
            ThingShapeDefinition retVal = new ThingShapeDefinition();
            // Each section is optional; a missing element keeps the empty collection created with
            // the instance.
            XmlElement e1 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.PropertyDefinitions.name());
            if (e1 != null)
            {
                PropertyDefinitionCollection items = PropertyDefinitionCollection.fromXML(e1);
                retVal.setPropertyDefinitions(items);
            }

            XmlElement e2 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ServiceDefinitions.name());
            if (e2 != null)
            {
                ServiceDefinitionCollection items = ServiceDefinitionCollection.fromXML(e2);
                retVal.setServiceDefinitions(items);
            }

            XmlElement e3 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.EventDefinitions.name());
            if (e3 != null)
            {
                EventDefinitionCollection items = EventDefinitionCollection.fromXML(e3);
                retVal.setEventDefinitions(items);
            }

            XmlElement e4 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ServiceMappings.name());
            if (e4 != null)
            {
                ServiceMappingCollection mappings = ServiceMappingCollection.fromXML(e4);
                retVal.setServiceMappings(mappings);
            }

            return retVal;
        }
        
        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, String name)
        {
            return this.toXMLGeneric(doc, name, false);
        }

        public XmlElement toXMLExport(XmlDocument doc, String name)
        {
            return this.toXMLGeneric(doc, name, true);
        }
        
        /// <summary>
        /// The export flag changes the property, service and event sections only; service mappings
        /// are written the same either way.
        /// </summary>
        public XmlElement toXMLGeneric(XmlDocument doc, String name, bool isExport)
        {
            XmlElement retVal = doc.CreateElement(name);

            XmlElement child1;
            if (isExport)
                child1 = this.getPropertyDefinitions().toXMLExport(doc, QuararexRelationshipTypes.PropertyDefinitions.name());
            else
                child1 = this.getPropertyDefinitions().toXML(doc, QuararexRelationshipTypes.PropertyDefinitions.name());
            retVal.AppendChild(child1);

            XmlElement child2;
            if (isExport)
                child2 = this.getServiceDefinitions().toXMLExport(doc, QuararexRelationshipTypes.ServiceDefinitions.name());
            else
                child2 = this.getServiceDefinitions().toXML(doc, QuararexRelationshipTypes.ServiceDefinitions.name());
            retVal.AppendChild(child2);

            XmlElement child3;
            if (isExport)
                child3 = this.getEventDefinitions().toXMLExport(doc, QuararexRelationshipTypes.EventDefinitions.name());
            else
                child3 = this.getEventDefinitions().toXML(doc, QuararexRelationshipTypes.EventDefinitions.name());
            retVal.AppendChild(child3);

            // Service mappings have no separate export form here.
            XmlElement child4 = this.getServiceMappings().toXML(doc, QuararexRelationshipTypes.ServiceMappings.name());
            retVal.AppendChild(child4);

            return retVal;
        }

        /// <summary>
        /// Creates an instance of this class based on a serialized form.
        /// </summary>
        public static ThingShapeDefinition fromJSON(Object obj)
        {
            // The argument must be a JObject or the cast throws; missing sections keep their empty
            // collections.
            JObject jsonObject = (JObject)obj;
            ThingShapeDefinition retVal = new ThingShapeDefinition();
            JObject e1 = (JObject)jsonObject["propertyDefinitions"];
            if (e1 != null)
            {
                PropertyDefinitionCollection items = PropertyDefinitionCollection.fromJSON(e1);
                retVal.setPropertyDefinitions(items);
            }

            JObject e2 = (JObject)jsonObject["serviceDefinitions"];
            if (e2 != null)
            {
                ServiceDefinitionCollection items = ServiceDefinitionCollection.fromJSON(e2);
                retVal.setServiceDefinitions(items);
            }

            JObject e3 = (JObject)jsonObject["eventDefinitions"];
            if (e3 != null)
            {
                EventDefinitionCollection items = EventDefinitionCollection.fromJSON(e3);
                retVal.setEventDefinitions(items);
            }

            JObject e4 = (JObject)jsonObject["serviceMappings"];
            if (e4 != null)
            {
                ServiceMappingCollection mappings = ServiceMappingCollection.fromJSON(e4);
                retVal.setServiceMappings(mappings);
            }
            
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public JObject toJSON()
        {
            return this.toJSONGeneric(false);
        }

        public JObject toJSONExport()
        {
            return this.toJSONGeneric(true);
        }

        /// <summary>
        /// The export flag is not used, so toJSON and toJSONExport produce the same output.
        /// </summary>
        public JObject toJSONGeneric(bool isExport)
        {
            JObject retVal = JSONUtilities.createJSON();

            JObject child1 = this.getPropertyDefinitions().toJSON();
            retVal.Add("propertyDefinitions", child1);

            // Only non-private services are written, so private services are dropped after a JSON
            // round trip, unlike the XML form which writes them all.
            JObject child2 = this.getPublicServiceDefinitions().toJSON();
            retVal.Add("serviceDefinitions", child2);

            JObject child3 = this.getEventDefinitions().toJSON();
            retVal.Add("eventDefinitions", child3);

            JObject child4 = this.getServiceMappings().toJSON();
            retVal.Add("serviceMappings", child4);

            return retVal;
        }
    }

}
