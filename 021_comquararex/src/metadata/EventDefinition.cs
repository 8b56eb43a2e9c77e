/*
 * Describes an event: its name and description from NamedObject, a category, the name of the data
 * shape its payload uses, aspects, a source name and type, and flags for property events,
 * local-only events and invocability. fromXML/toXML and fromJSON/toJSON carry the name, category,
 * aspects and data shape name through SerializationUtilities, while these methods neither write
 * nor read the flags or the source values. createInfoTable and toValueCollection pair up: the
 * first defines the columns of a listing table and the second produces one row's values for it.
 */
using System;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.relationships;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;

using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    public class EventDefinition : NamedObject, ICategorizedObject, IAspectContainer
    {
        protected bool _isPropertyEvent = false;

        protected bool _isLocalOnly = false;

        protected ServiceDefinition _serviceDefinition; // For future use

        /// <summary>
        /// Defaults to an empty string, so getCategory returns "" until a category is set.
        /// </summary>
        protected string _category = "";
        private string _dataShapeName;
        /// <summary>
        /// Events count as invocable unless setInvocable(false) is called.
        /// </summary>
        protected bool _isInvocable = true;

        protected AspectCollection _aspects = new AspectCollection();

        protected string _sourceName = "";
        /// <summary>
        /// Defaults to Unknown, which is what toValueCollection reports when no source type was
        /// assigned.
        /// </summary>
        protected QuararexRelationshipTypes _sourceType = QuararexRelationshipTypes.Unknown;

        public EventDefinition() { /* default constructor */ }

        public EventDefinition(string name, string description)
            : base(name, description)
        {

        }

        public string getDataShapeName() {
            return _dataShapeName;
        }

        public string getCategory()
        {
            return _category;
        }

        public void setCategory(string category)
        {
            _category = category;
        }

        public void setDataShapeName(string value) {
            _dataShapeName = value;
        }

        public QuararexRelationshipTypes getSourceType()
        {
            return _sourceType;
        }

        public void setSourceType(QuararexRelationshipTypes value)
        {
            _sourceType = value;
        }


        public string getSourceName()
        {
            return _sourceName;
        }

        public void setSourceName(string value)
        {
            _sourceName = value;
        }

        public void setAspects(AspectCollection value)
        {
            _aspects = value;
        }

        public AspectCollection getAspects()
        {
            return _aspects;
        }


        public bool isInvocable()
        {
            return _isInvocable;
        }

        public void setInvocable(bool value)
        {
            _isInvocable = value;
        }


        public bool isLocalOnly()
        {
            return _isLocalOnly;
        }

        public void setLocalOnly(bool value)
        {
            _isLocalOnly = value;
        }

        public bool isPropertyEvent()
        {
            return _isPropertyEvent;
        }

        public void setPropertyEvent(bool value)
        {
            _isPropertyEvent = value;
        }

        public static EventDefinition fromXML(XmlElement element)
        {
            EventDefinition fd = new EventDefinition();

            SerializationUtilities.readNameFromXML(element, fd);
            SerializationUtilities.readCategoryFromXML(element, fd);

            SerializationUtilities.readAspectsFromXML(element, fd);

            // GetAttribute returns an empty string when the attribute is absent, so an XML event
            // without a data shape ends up with "" here, whereas fromJSON leaves null.
            string dataShape = element.GetAttribute("dataShape");
            fd.setDataShapeName(dataShape);

            return fd;
        }

        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement fd = doc.CreateElement(name);

            SerializationUtilities.writeNameToXML(fd, this);
            SerializationUtilities.writeCategoryToXML(fd, this);
            SerializationUtilities.writeAspectsToXML(fd, this);

            // The attribute is left out whenever StringUtilities.isNonEmpty rejects the name, and
            // fromXML then reads that absence back as an empty string.
            if (StringUtilities.isNonEmpty(getDataShapeName())) {
                fd.SetAttribute("dataShape", getDataShapeName());
            }


            return fd;
        }


        public static EventDefinition fromJSON(Object obj) {
            // Throws InvalidCastException if obj is not a JObject; this cast is the only type
            // check.
            JObject jobj = (JObject) obj;
            EventDefinition fd = new EventDefinition();
            SerializationUtilities.readNameFromJSON(jobj, fd);
            SerializationUtilities.readCategoryFromJSON(jobj, fd);

            SerializationUtilities.readAspectsFromJSON(jobj, fd, BaseTypes.STRING);

            // Value<string> yields null when the key is missing, so the data shape name stays null
            // in that case.
            string dataShape = jobj.Value<string>("dataShape");
            fd.setDataShapeName(dataShape);

            return fd;
        }

        public JObject toJSON() {

            JObject json = JSONUtilities.createJSON();

            SerializationUtilities.writeNameToJSON(json, this);
            SerializationUtilities.writeCategoryToJSON(json, this);
            SerializationUtilities.writeAspectsToJSON(json, this);

            // Mirrors toXML: the dataShape key is omitted entirely rather than written with an
            // empty value.
            if (StringUtilities.isNonEmpty(getDataShapeName())) {
                json.Add("dataShape", getDataShapeName());
            }

            return json;
        }


        /// <summary>
        /// Builds an empty table whose seven columns describe an event. The five keys
        /// toValueCollection adds after the base values match the last five column names, with
        /// dataShape typed DATASHAPENAME rather than STRING.
        /// </summary>
        public static InfoTable createInfoTable()
        {
            InfoTable infoTable = new InfoTable();
            infoTable.addField(new FieldDefinition("name", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("description", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("aspects", BaseTypes.INFOTABLE));
            infoTable.addField(new FieldDefinition("sourceName", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("sourceType", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("category", BaseTypes.STRING));
            infoTable.addField(new FieldDefinition("dataShape", BaseTypes.DATASHAPENAME));

            return infoTable;
        }

        /// <summary>
        /// Overrides the base method, so a caller holding a NamedObject reference gets the event
        /// columns as well.
        /// </summary>
        public override ValueCollection toValueCollection()
        {
            ValueCollection vc = base.toValueCollection();
            // Aspects become a nested infotable, so a single column of the row carries all of the
            // event's aspects.
            vc.Add("aspects", new InfoTablePrimitive(getAspects().toInfoTable()));
            vc.Add("sourceName", new StringPrimitive(getSourceName()));
            vc.Add("sourceType", new StringPrimitive(getSourceType().name()));
            vc.Add("category", new StringPrimitive(getCategory()));
            vc.Add("dataShape", new StringPrimitive(getDataShapeName()));

            return vc;
        }

    }
}
