using System;
using System.Collections.Generic;
using System.Linq;
using com.quararex.common.utils;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.types;
using com.quararex.types.constants;
using System.Xml;
using Newtonsoft.Json.Linq;


namespace com.quararex.metadata
{
    /// <summary>
    /// An ordered set of field definitions keyed by field name, which describes the columns of an
    /// info table.
    /// </summary>
    public class DataShapeDefinition : ICloneable
    {
        public static int MAX_RECURSION_DEPTH = 5;

        protected FieldDefinitionCollection _fields = new FieldDefinitionCollection();

        public DataShapeDefinition() { /* empty constructor */ }

        /// <summary>
        /// Keeps the given collection itself, so later changes to it by the caller are seen here.
        /// </summary>
        public DataShapeDefinition(FieldDefinitionCollection fields)
        {
            _fields = fields;
        }

        public DataShapeDefinition(List<FieldDefinition> fields)
        {
            _fields = new FieldDefinitionCollection();
            // Each field goes in under its own name; two fields with the same name behave as the
            // collection's add method decides.
            foreach (FieldDefinition field in fields)
            {
                _fields.addFieldDefinition(field);
            }
        }

        public bool hasField(string name)
        {
            return _fields.ContainsKey(name);
        }

        public bool hasPrimaryKey() {
            foreach (FieldDefinition myField in _fields.Values) {
                if (myField.isPrimaryKey()) {
                    return true;
                }
            }
            return false;
        }

        public void addFieldDefinition(FieldDefinition field)
        {
            // Dictionary Add throws on a duplicate field name rather than replacing the existing
            // field.
            _fields.Add(field.getName(), field);
        }


        public FieldDefinition getFieldDefinition(string name)
        {
            // Dictionary indexer throws KeyNotFoundException for an unknown name instead of
            // returning null.
            return _fields[name];
        }

        public FieldDefinitionCollection getFields()
        {
            return _fields;
        }

        public void setFields(FieldDefinitionCollection fields)
        {
            _fields = fields;
        }

        /// <summary>
        /// Deep copy: each field is cloned, walking the fields in collection order so the copy
        /// keeps the same field order.
        /// </summary>
        public DataShapeDefinition clone() {

            DataShapeDefinition ds = new DataShapeDefinition();
            foreach (FieldDefinition fd in _fields.getOrderedList()) {
                ds.addFieldDefinition(fd.clone());
            }
            return ds;
        }

        public object Clone() {
            return clone();
        }

        /// <summary>
        /// The new shape has its own collection but holds the same field instances, so changing a
        /// field's aspects affects both shapes.
        /// </summary>
        public DataShapeDefinition shallowClone()
        {
            DataShapeDefinition ds = new DataShapeDefinition();
            foreach (FieldDefinition fd in _fields.getOrderedList())
            {
                ds.addFieldDefinition(fd);
            }
            return ds;
        }

        public bool matches(DataShapeDefinition ds1) {
            return compare(ds1, this);
        }
        /// <summary>
        /// Shapes match when they have the same number of fields and every field in the first has a
        /// same-named field of the same base type in the second. Aspects, ordinals and descriptions
        /// are ignored. With equal counts, both empty counts as a match.
        /// </summary>
        public static bool compare(DataShapeDefinition ds1, DataShapeDefinition ds2) {
            if (ds1.getFields().Count != ds2.getFields().Count) {
                return false;
            }

            foreach (FieldDefinition field in ds1.getFields().Values) {
                // The indexer throws for a name that is absent, so this path raises an exception
                // rather than reaching the null check below.
                FieldDefinition match = ds2.getFieldDefinition(field.getName());
                if (match == null) {
                    return false;
                }
                if (match.getBaseType() != field.getBaseType()) {
                    return false;
                }
            }
            return true;
        }

        public bool hasTextContent() {
            foreach (FieldDefinition field in getFields().Values) {
                // TEXT and HTML are the only base types treated as text content here.
                if (field.getBaseType() == BaseTypes.TEXT || field.getBaseType() == BaseTypes.HTML) {
                    return true;
                }
            }
            return false;
        }

        public DataShapeDefinition toSimpleDataShape()
        {
            return clone();
        }


    #region Serialization Functions


        /// <summary>
        /// Create a new instance of this class based from a given XML element
        /// </summary>
        /// <param name="element">The XML element to read. This is to represent a data shape definition</param>
        /// <returns>A new instance of a DataShapeDefinition class based on that XML element.</returns>
        public static DataShapeDefinition fromXML(XmlElement element)
        {
            DataShapeDefinition fd = new DataShapeDefinition();
            try
            {
                // With no field definitions element the shape is returned with no fields rather
                // than failing.
                XmlElement fieldDefinitionsElement = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.FieldDefinitions.name());
                if (fieldDefinitionsElement != null)
                {
                    FieldDefinitionCollection fieldDefinitions = FieldDefinitionCollection.fromXML(fieldDefinitionsElement); // Get the FieldDefinitions from the XML
                    fd.setFields(fieldDefinitions);
                }
            }
            catch (Exception)
            {
                // Any failure while reading fields is replaced by this message, and the inner
                // exception is not kept.
                throw new Exception("Error in reading datashape " + element.GetAttribute("name") + " from XML.");
            }
            return fd;
        }


        /// <summary>
        /// Create an XML representation of this instance
        /// </summary>
        /// <param name="doc">The XML document, which is needed to generate new XML elements</param>
        /// <param name="name">The name we would like to give to the XML element</param>
        /// <returns>A new XML element representing this instance</returns>
        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement e = doc.CreateElement(name);

            XmlElement fieldDefinitions = doc.CreateElement(QuararexRelationshipTypes.FieldDefinitions.name());
            foreach (FieldDefinition field in getFields().Values)
            {
                XmlElement fieldElement = field.toXML(doc, QuararexRelationshipTypes.FieldDefinition.name());
                fieldDefinitions.AppendChild(fieldElement);
            }
            e.AppendChild(fieldDefinitions);

            return e;
        }


        /// <summary>
        /// Converts a given JSON object to a new instance of this class.
        /// </summary>
        /// <param name="jsonObject">The JSON object to convert</param>
        /// <returns>A new instance of DataShapeDefinition.</returns>
        public static DataShapeDefinition fromJSON(JObject jsonObject)
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();
            // The JSON must carry a "fieldDefinitions" object; the cast fails if it is another
            // token type.
            FieldDefinitionCollection fieldDefinitions = FieldDefinitionCollection.fromJSON((JObject)jsonObject.GetValue("fieldDefinitions")); // Get the FieldDefinitions from the JSON
            dataShape.setFields(fieldDefinitions);
            return dataShape;
        }


        /// <summary>
        /// Converts this instance to a JSON object representation
        /// </summary>
        /// <returns>A JSON object representing this instance</returns>
        public JObject toJSON()
        {

            JObject jsonObj = JSONUtilities.createJSON();
            JObject subFields = JSONUtilities.createJSON();
            // Each field is written under its own name as the key, in collection order, so that
            // the key order in the output follows the field order.
            foreach (FieldDefinition item in getFields().Values)
            {

                //Have to add name explicitly because order in the dictionary is important at this level.
                JObject child = item.toJSON();

                subFields.Add(item.getName(), child);

            }
            jsonObj.Add("fieldDefinitions", subFields);

            return jsonObj;
        }
#endregion














    }
}
