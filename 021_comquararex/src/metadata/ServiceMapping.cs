using System;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.types;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    /// <summary>
    /// Maps the list, query and delete services used for remote data access.
    /// </summary>
    public class ServiceMapping : NamedObject
    {
        public ServiceMapping() { }
        public ServiceMapping(String name, String description, String listService, String queryService, String deleteService)
            : base(name, description)
        {
            this._listService = listService;
            this._queryService = queryService;
            this._deleteService = deleteService;
        }

        /// <summary>
        /// Creates a ServiceMapping instance with a name and description.
        /// </summary>
        public ServiceMapping(String name, String description) : base(name, description) { }

        /// <summary>
        /// Gets the type of service for listing the instances.
        /// </summary>
        public String getListService() { return _listService; }

        /// <summary>
        /// Sets the type of service for listing the instances.
        /// </summary>
        public void setListService(String value) { _listService = value; }

        /// <summary>
        /// Gets the type of service for platform based searching.
        /// </summary>
        public String getQueryService() { return _queryService; }

        /// <summary>
        /// Sets the type of service for platform based searching.
        /// </summary>
        public void setQueryService(String value) { _queryService = value; }

        /// <summary>
        /// Gets the type of service for deleting the instances.
        /// </summary>
        public String getDeleteService() { return _deleteService; }

        /// <summary>
        /// Sets the type of service for deleting the instances.
        /// </summary>
        public void setDeleteService(String value) { _deleteService = value; }

        /// <summary>
        /// Reads a JSON encoded instance of this class.
        /// </summary>
        /// <param name="jsonObject">The JSON instance to read.</param>
        public static ServiceMapping fromJSON(JObject jsonObject)
        {
            ServiceMapping retVal = new ServiceMapping();
            SerializationUtilities.readNameFromJSON(jsonObject, retVal);
            JToken token = null;
            // A missing key becomes an empty string; a present non-string token makes the cast
            // throw, and a JSON null is stored as null.
            if (jsonObject.TryGetValue("listService", out token))
                retVal.setListService((String)((JValue)token).Value);
            else
                retVal.setListService("");
            if (jsonObject.TryGetValue("queryService", out token))
                retVal.setQueryService((String)((JValue)token).Value);
            else
                retVal.setQueryService("");
            if (jsonObject.TryGetValue("deleteService", out token))
                retVal.setDeleteService((String)((JValue)token).Value);
            else
                retVal.setDeleteService("");
            return retVal;
        }

        /// <summary>
        /// Encodes this class in JSON format.
        /// </summary>
        public JObject toJSON()
        {
            JObject result = JSONUtilities.createJSON();
            SerializationUtilities.writeNameToJSON(result, this);
            result.Add("listService", getListService());
            result.Add("queryService", getQueryService());
            result.Add("deleteService", getDeleteService());
            return result;
        }

        /// <summary>
        /// Reads an XML encoded instance of this class.
        /// </summary>
        /// <param name="element">The element.</param>
        public static ServiceMapping fromXML(XmlElement element)
        {
            ServiceMapping retVal = new ServiceMapping();
            SerializationUtilities.readNameFromXML(element, retVal);
            // GetAttribute returns an empty string for an absent attribute, matching the JSON
            // defaults.
            retVal.setListService(element.GetAttribute("listService"));
            retVal.setQueryService(element.GetAttribute("queryService"));
            retVal.setDeleteService(element.GetAttribute("deleteService"));
            return retVal;
        }

        /// <summary>
        /// Encodes this instance as an XML element.
        /// </summary>
        /// <param name="doc">The document the element belongs to.</param>
        /// <param name="name">The name to give the element.</param>
        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement element = doc.CreateElement(name);
            SerializationUtilities.writeNameToXML(element, this);
            element.SetAttribute("listService", getListService());
            element.SetAttribute("queryService", getQueryService());
            element.SetAttribute("deleteService", getDeleteService());
            return element;
        }

        /// <summary>
        /// Encodes this instance as an XML element.
        /// </summary>
        /// <param name="doc">The document the element belongs to.</param>
        /// <param name="name">The name to give the element.</param>
        public XmlElement toXMLExport(XmlDocument doc, String name)
        {
            // Export output is identical to the normal XML form.
            return toXML(doc, name);
        }

        /// <summary>
        /// Encodes this instance as a JSON object.
        /// </summary>
        public JObject toJSONExport()
        {
            // Export output is identical to the normal JSON form.
            return toJSON();
        }

        /// <summary>
        /// Empty strings, not null, are the defaults so serialization writes an empty value for
        /// unset services.
        /// </summary>
        protected String _listService = "";
        protected String _queryService = "";
        protected String _deleteService = "";
    }
}
