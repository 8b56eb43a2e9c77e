/*
 * Holds configuration tables keyed by name and reads or writes single property values from the
 * first row of a named table. When the table is empty, reads fall back to the field's default
 * value or to a caller default. getValue, getValueWithDefault and getPrimitive read values, while
 * setValue changes the existing row-0 primitive in place, so the table must already hold a row
 * with that field. Clone deep-copies each table, toInfoTable flattens the collection into one row
 * per table, and the XML and JSON methods delegate to each table's own serializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.common.utils;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.collections
{
    public class ConfigurationTableCollection : NamedObjectCollection<ConfigurationTable>
	{
        public ConfigurationTable getConfigurationTable(String tableName)
		{
			ConfigurationTable table;
			// A missing name gives null instead of the KeyNotFoundException the dictionary indexer
			// would throw; the other lookups rely on this null.
			return TryGetValue(tableName, out table) ? table : null;
		}

        public Object getValue(String tableName, String propertyName)
        {
            InfoTable t = getConfigurationTable(tableName);
            if (t == null)
            {
                return null;
            }
            // A property that is not in the table's data shape gives null before any row is read.
            if (t.getDataShape().getFieldDefinition(propertyName) == null)
            {
                return null;
            }
            // An empty table gives the field's default value, if it has one; with no rows and no
            // default, it gives null.
            if (t.getRowCount() <= 0 && t.getDataShape().getFieldDefinition(propertyName).getDefaultValue() != null)
            {
                return t.getDataShape().getFieldDefinition(propertyName).getDefaultValue().getValue();
            }
            if (t.getRowCount() <= 0)
            {
                return null;
            }

            // Only row 0 is read, even for a multi-row table.
            return t.getRow(0).getValue(propertyName);
        }

        public Object getValueWithDefault(String tableName, String propertyName, Object defaultValue)
        {
            InfoTable t = getConfigurationTable(tableName);
            if (t == null)
            {
                return defaultValue;
            }
            if (t.getDataShape().getFieldDefinition(propertyName) == null)
            {
                return defaultValue;
            }
            // The default check here uses hasDefaultValue, whereas getValue tests
            // getDefaultValue() against null.
            if (t.getRowCount() <= 0 && t.getDataShape().getFieldDefinition(propertyName).hasDefaultValue())
            {
                return t.getDataShape().getFieldDefinition(propertyName).getDefaultValue().getValue();
            }
            if (t.getRowCount() <= 0)
            {
                return defaultValue;
            }
            Object v = t.getRow(0).getValue(propertyName);
            // A stored null is replaced by defaultValue, so a row holding null for the field
            // returns the caller's fallback where getValue would return null.
            if (v == null)
            {
                v = defaultValue;
            }

            return v;
        }

        public Boolean isMultiRow(String tableName)
        {
            ConfigurationTable t;

            t = getConfigurationTable(tableName);

            // A missing table counts as not multi-row.
            if (t == null)
            {
                return false;
            }
            
            return t.isMultiRow();
        }

        public IPrimitiveType getPrimitive(String tableName, String propertyName)
        {
            InfoTable t = getConfigurationTable(tableName);
            if (t == null)
            {
                return null;
            }
            // Unlike getValue, there is no data-shape check and no default-value fallback: an
            // empty table simply gives null.
            if (t.getRowCount() <= 0)
            {
                return null;
            }

            return t.getRow(0).getPrimitive(propertyName);
        }

        public void setValue(String tableName, String propertyName, Object value)
        {
            InfoTable t = getConfigurationTable(tableName);
            if (t != null)
            {
                // A table with no rows cannot be set, since there is no row 0 to change.
                if (t.getRowCount() <= 0)
                {
                    throw new Exception("Table [" + tableName + "] does not have any data");
                }
                // The existing primitive is updated in place with the value converted to the
                // field's base type, so a primitive fetched earlier through getPrimitive sees the
                // change; a failed conversion propagates to the caller.
                IPrimitiveType oldIp = t.getRow(0).getPrimitive(propertyName);
                if (oldIp != null)
                {
                    oldIp.setValue(BaseTypes.ConvertToPrimitive(value, t.getDataShape().getFieldDefinition(propertyName).getBaseType()).getValue());
                }
                else
                {
                    throw new Exception("Table [" + tableName + "] does not have a field named [" + propertyName + "]");
                }
                return;
            }
            throw new Exception("Table [" + tableName + "] does not exist");
        }

        public Object Clone()
        {
            ConfigurationTableCollection cTableCollection = new ConfigurationTableCollection();
            // The name and description are copied along with a clone of every table.
            cTableCollection.setName(getName());
            cTableCollection.setDescription(getDescription());

            foreach (ConfigurationTable cTable in this.Values)
            {
                // The clone is keyed by each table's getName(), not by the key the table was
                // stored under.
                cTableCollection.Add(cTable.getName(), (ConfigurationTable)cTable.Clone());
            }
            return cTableCollection;
        }

        public InfoTable toInfoTable()
        {
            try
            {
                InfoTable streamTable = new InfoTable();
                // The result has a name column and a configurationData column holding the table
                // itself, one row per table; any exception while building it makes the method
                // return null.
                streamTable.addField(new FieldDefinition("name", BaseTypes.STRING));
                streamTable.addField(new FieldDefinition("configurationData", BaseTypes.INFOTABLE));

                foreach (ConfigurationTable cTable in this.Values)
                {
                    com.quararex.types.collections.ValueCollection row = new com.quararex.types.collections.ValueCollection();
                    row.Add("name", new StringPrimitive(cTable.getName()));
                    row.Add("configurationData", new InfoTablePrimitive(cTable));
                    streamTable.addRow(row);
                }

                return streamTable;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Method to create a Configuration Table Collection from an XML Element
        /// </summary>
        /// <param name="element">XML Element to configure from</param>
        /// <returns>The Created Configuration Table Collection Object or null, if the XML Element is incorrectly formed</returns>
        public static ConfigurationTableCollection fromXML(XmlElement element)
        {
            ConfigurationTableCollection collection = new ConfigurationTableCollection();
            // Only child elements tagged with the ConfigurationTable relationship name are read;
            // toXML writes its children under that same tag.
            List<XmlElement> configElements = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ConfigurationTable.name());
            foreach (XmlElement child in configElements)
            {
                String name = child.GetAttribute("name");
                ConfigurationTable cfg = ConfigurationTable.fromXML(child);
                if (cfg != null)
                {
                    // The key comes from the child's name attribute; a child that
                    // ConfigurationTable.fromXML rejects is skipped, and a repeated name makes
                    // Dictionary.Add throw.
                    collection.Add(name, cfg);
                }
            }
            return collection;
        }

        /// <summary>
        /// Method to serialize a configuration table collection to an XML Element
        /// </summary>
        /// <param name="doc">
        /// Document to create the Xml Element in
        /// </param>
        /// <param name="name">
        /// Name to give the created Xml Element
        /// </param>
        /// <returns>
        /// Configuration Table Collection described as an XML Element
        /// </returns>
        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement elem = doc.CreateElement(name);
            foreach (ConfigurationTable cfg in this.Values)
            {
                XmlElement cfgElem = cfg.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ConfigurationTable.name());
                elem.AppendChild(cfgElem);
            }
            return elem;
        }

        /// <summary>
        /// Method to create a Configuration Table Collection from a JSON Object
        /// </summary>
        /// <param name="jsonObject">JSON Object to Serialize</param>
        /// <returns>
        /// Configuration Table Collection with the values specified in the JSON object
        /// </returns>
        public static ConfigurationTableCollection fromJSON(JObject jsonObject)
        {
            ConfigurationTableCollection collection = new ConfigurationTableCollection();

            // A null object gives an empty collection.
            if (jsonObject != null)
            {
                foreach (KeyValuePair<String, JToken> token in jsonObject)
                {
                    // Every property value must be a JSON object or the cast throws; the
                    // property's own name is ignored, and the parsed table's name becomes the key.
                    ConfigurationTable fieldConfig = ConfigurationTable.fromJSON((JObject)token.Value);
                    if (fieldConfig != null)
                    {
                        collection.Add(fieldConfig.getName(), fieldConfig);
                    }                    
                }
            }

            return collection;
        }

        /// <summary>
        /// method to serialize configuration table collection to a JSON Object
        /// </summary>
        /// <returns>
        /// Configuration Table Collection described as a JSON Object
        /// </returns>
        public JObject toJSON()
        {
            JObject jo = JSONUtilities.createJSON();

            foreach (ConfigurationTable fieldConfig in this.Values)
            {
                JObject fieldJSON = fieldConfig.toJSON();
                // Each table becomes one property, named after the table, that holds its own
                // toJSON output.
                jo.Add(fieldConfig.getName(), fieldJSON);
            }

            return jo;
        }
    }
}
