using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types.collections;

namespace com.quararex.types
{
    /// <summary>
    /// A named, ordered table whose data shape and rows travel together; the name, description,
    /// multi-row flag and ordinal are carried through cloning and through XML and JSON.
    /// </summary>
    public class ConfigurationTable : InfoTable, ICloneable
    {
        /// <summary>
        /// The ordinal every new table starts with. This field is static and writable, so assigning
        /// it changes the starting ordinal of all tables built afterwards.
        /// </summary>
        public static int DEFAULT_ORDINAL = 0;

        protected String _name = "";
        protected String _description = "";
        protected int _ordinal = DEFAULT_ORDINAL;
        protected bool _isMultiRow = false;

        /**
         * Return the name for this config table instance.
         * 
         * @return The name for this config table instance
         */
        public string getName()
        {
            return _name;
        }

        /**
         * Sets the name for this table object.
         * @param name The name to set
         */
        public void setName(string name)
        {
            _name = name;
        }

        /**
         * Return the description for this collection of table instance
         * values.
         * 
         * @return The description for this table instance
         */
        public string getDescription()
        {
            return _description;
        }

        /**
         * Sets the description for this table instance
         * @param description The description for this table instance to set
         */
        public void setDescription(string description)
        {
            _description = description;
        }

        /**
         * Returns True if the table in this config table instance is a
         * multi-row table
         * 
         * @return TRUE if the table in this config table instance is a multi-
         *         row table
         */
        public bool isMultiRow()
        {
            return _isMultiRow;
        }

        /**
         * Sets True if the table in this config table instance is a multi-row
         * table
         * 
         * @param value
         *            TRUE if the table in this config table instance is a
         *            multi-row table
         */
        public void setMultiRow(bool value)
        {
            _isMultiRow = value;
        }

        /**
         * Returns the ordinal (sorting position) for this config table
         * instance
         * 
         * @return The ordinal (sorting position) for this config table instance
         */
        public int getOrdinal()
        {
            return _ordinal;
        }

        /**
         * Sets the ordinal (sorting position) for this config table instance
         * 
         * @param value
         *            The ordinal (sorting position) for this config table
         *            instance
         */
        public void setOrdinal(int value)
        {
            _ordinal = value;
        }

        /**
         * Returns a copy of the config table with just the data shape; no rows
         * will be in the table.
         * 
         * @return a copy of the config table with just the data shape
         */
        public ConfigurationTable cloneStructure()
        {
            // Builds a plain ConfigurationTable rather than calling the base cloneStructure, which
            // would return an InfoTable and lose the name, description, flag and ordinal.
            ConfigurationTable table = new ConfigurationTable();
            table.setName(getName());
            table.setDescription(getDescription());
            table.setMultiRow(isMultiRow());
            table.setOrdinal(getOrdinal());
            // The shape is cloned, so adding or removing fields on the copy leaves this table's
            // shape untouched.
            table.setDataShape(getDataShape().clone());
            return table;
        }

        /**
         * Returns a copy of the config table.
         * 
         * @return a copy of the config table.
         */
        public ConfigurationTable clone()
        {
            // Each row is cloned, so editing a value in the copy leaves this table's rows
            // unchanged.
            ConfigurationTable table = cloneStructure();
            foreach (ValueCollection row in _rows)
            {
                table.addRow(row.clone());
            }
            return table;
        }

        /**
         * Returns a configuration table created from a dataShape
         * @param name - The configuration table name
         * @param dataShape - The dataShape to create from
         * @param isMultiRow - Whether or not to set the IsMultiRow configuration 
         * @param ordinal - The ordinal value to set
         * @return - The created configuration table from the dataShape
         */
        public static ConfigurationTable createFromDataShape(String name, DataShapeDefinition dataShape, bool isMultiRow, int ordinal)
        {
            // Any exception thrown while filling the table is swallowed, so the caller can get
            // back a partly built table, for example one with a name and shape but no default row.
            ConfigurationTable configTable = new ConfigurationTable();
            try
            {
                configTable.setName(name);
                // The shape passed in is stored as it is, not cloned, so later changes to that
                // definition also show up in this table.
                configTable.setDataShape(dataShape);
                configTable.setMultiRow(isMultiRow);
                configTable.setOrdinal(ordinal);

                // A single-row table gets one row of starting values right away; a multi-row table
                // starts with no rows.
                if (!isMultiRow)
                {
                    ValueCollection configRow = new ValueCollection();

                    foreach (FieldDefinition fd in configTable.getDataShape().getFields().Values)
                    {
                        com.quararex.types.IPrimitiveType defaultValue = fd.getDefaultValue();
                        // A declared default wins. Without one, a non-nullable field gets the base
                        // type's default, and a nullable field is left out of the row entirely.
                        if (defaultValue != null)
                        {
                            configRow.Add(fd.getName(), defaultValue);
                        }
                        else if (!fd.isNullable())
                        {
                            configRow.Add(fd.getName(), BaseTypes.GetDefault(fd.getBaseType()));
                        }
                    }

                    configTable.addRow(configRow);
                }
            }
            catch (Exception)
            {
            }

            return configTable;
        }

        /**
    	 * Convert from an XML element to a configuration table.
    	 * 
    	 * @return an instance of the config table.
    	 */
        public static ConfigurationTable fromXML(XmlElement element)
        {
            ConfigurationTable configTable = new ConfigurationTable();
            configTable.setName(element.GetAttribute("name"));
            configTable.setDescription(element.GetAttribute("description"));
            // The flag and ordinal are read as strings and parsed, which matches how toXML writes
            // them out through ToString.
            configTable.setMultiRow(StringUtilities.parseBoolean(element.GetAttribute("isMultiRow")));
            configTable.setOrdinal(StringUtilities.parseInt(element.GetAttribute("ordinal")));

            XmlElement datashapeElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());

            // When there is no shape element, the table keeps the empty shape it was created with,
            // and the rows are then read against that empty shape.
            if (datashapeElement != null)
                configTable.setDataShape(DataShapeDefinition.fromXML(datashapeElement));

            XmlElement rowsElement = XMLUtilities.getChildElementByTagName(element, ROWS_ELEMENT_NAME);

            ValueCollectionList table = new ValueCollectionList();
            // When there is no rows element, the table ends up with an empty row list rather than
            // null.
            if (rowsElement != null)
                table = ValueCollectionList.fromXMLTyped(rowsElement, configTable.getDataShape());

            configTable.setRows(table);

            return configTable;
        }

        /**
         * Convert this configuration table to an XML element.
         * 
         * @return the XML element representing the config table.
         */
        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement config = doc.CreateElement(name);

            config.SetAttribute("name", getName());
            config.SetAttribute("description", getDescription());
            config.SetAttribute("isMultiRow", isMultiRow().ToString());
            config.SetAttribute("ordinal", getOrdinal().ToString());

            XmlElement shapeElem = getDataShape().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());

            config.AppendChild(shapeElem);

            // The rows are written against the table's own shape, the same shape fromXML reads
            // them back against.
            XmlElement table = getRows().toXMLTyped(doc, getDataShape(), ROWS_ELEMENT_NAME);

            config.AppendChild(table);

            return config;
        }

        /**
         * Convert from a JSON object to a configuration table.
         * 
         * @return an instance of the config table.
         */
        public static ConfigurationTable fromJSON(JObject jsonObject)
        {
            ConfigurationTable configTable = new ConfigurationTable();
            configTable.setName(jsonObject.Value<string>("name"));
            configTable.setDescription(jsonObject.Value<string>("description"));

            bool isMultiRow = false;
            // Value<T> on a missing key gives default(T), so when "isMultiRow" is absent the flag
            // is false, and when "ordinal" is absent the ordinal is 0.
            isMultiRow = jsonObject.Value<bool>("isMultiRow");
            configTable.setMultiRow(isMultiRow);

            int ordinal = 0;
            ordinal = jsonObject.Value<int>("ordinal");
            configTable.setOrdinal(ordinal);

            // The cast and fromJSON run even when "dataShape" is missing, so a null is handed to
            // DataShapeDefinition.fromJSON.
            JObject dataShape = (JObject)jsonObject["dataShape"];

            configTable.setDataShape(DataShapeDefinition.fromJSON(dataShape));

            JArray rowsJSON = (JArray)jsonObject["rows"];

            // When "rows" is absent, the table keeps the empty row list it was constructed with.
            if (rowsJSON != null)
            {
                configTable.setRows(ValueCollectionList.fromJSONTyped(rowsJSON, configTable.getDataShape()));
            }

            return configTable;
        }

        /**
         * Convert this configuration table to a JSON object.
         * 
         * @return the JSON object representing the config table.
         */
        public JObject toJSON()
        {
            JObject jsonObject = JSONUtilities.createJSON();
            jsonObject.Add("name", getName());
            jsonObject.Add("description", getDescription());
            jsonObject.Add("isMultiRow", isMultiRow());
            jsonObject.Add("ordinal", getOrdinal());

            JObject dataShapeJSON = getDataShape().toJSON();

            jsonObject.Add("dataShape", dataShapeJSON);

            // An empty table still writes "rows" as an empty array, so readers always find the
            // key.
            if (getRowCount() > 0)
            {
                JArray rowsJSON = getRows().toJSONTyped(getDataShape());
                jsonObject.Add("rows", rowsJSON);
            }
            else
            {
                jsonObject.Add("rows", new JArray());
            }

            return jsonObject;
        }
    }
}
