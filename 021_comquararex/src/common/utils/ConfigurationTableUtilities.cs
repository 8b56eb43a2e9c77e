using com.quararex.common.exceptions;
using com.quararex.metadata;
using com.quararex.metadata.annotations;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Xml;

namespace com.quararex.common.utils
{
    public class ConfigurationTableUtilities
    {
        /// <summary>
        /// Builds the definitions from the class's non-shared table attributes, then brings tables
        /// in line with them. Returns true if anything changed.
        /// </summary>
        public static Boolean populateConfigurationTableStructure(ConfigurationTableCollection tables, Type clazz)
        {
            return populateConfigurationTableStructure(tables, loadConfigurationTableDefinitions(clazz));
        }

        public static Boolean populateSharedConfigurationTableStructure(ConfigurationTableCollection tables, Type clazz)
        {
            return populateConfigurationTableStructure(tables, loadSharedConfigurationTableDefinitions(clazz));
        }

        /// <summary>
        /// Works on a fresh collection, so every declared table is created from its definition.
        /// </summary>
        public JObject generateJSONContent(Type clazz)
        {
            ConfigurationTableCollection tables = new ConfigurationTableCollection();
            populateConfigurationTableStructure(tables, clazz);
            return tables.toJSON();
        }

        public XmlDocument generateXMLContent(Type clazz)
        {
            ConfigurationTableCollection tables = new ConfigurationTableCollection();
            populateConfigurationTableStructure(tables, clazz);
            XmlDocument doc = XMLUtilities.createDocument();
            doc.AppendChild(tables.toXML(doc, com.quararex.relationships.RelationshipTypes.QuararexRelationshipTypes.ConfigurationTables.name()));
            return doc;
        }

		/// <summary>
		/// The steps must run in this order. Adding missing tables first means
		/// getConfigurationTable never returns null in the final loop. Tables are removed only
		/// after the loop over tables.Values ends, because removing during the loop would change
		/// the collection being enumerated.
		/// </summary>
		public static Boolean populateConfigurationTableStructure(ConfigurationTableCollection tables, ConfigurationTableDefinitionCollection definitions)
		{
			Boolean tablesChanged = false;
			// For any tables that are added, synchronize the table configuration
			foreach (ConfigurationTableDefinition configureTable in definitions.Values)
			{
				if (tables.getConfigurationTable(configureTable.getName()) == null)
				{
					ConfigurationTable newTable = ConfigurationTable.createFromDataShape(configureTable.getName(), configureTable.getDataShape(), configureTable.isMultiRow(), configureTable.getOrdinal());
					tables.Add(newTable.getName(), newTable);
					tablesChanged = true;
				}
			}

			// For any table that has been removed, remove it from the thing's structure
			List<string> removeTables = new List<string>();
			foreach (ConfigurationTable instTable in tables.Values)
			{
				// This relies on the collection indexer returning null for a missing name rather
				// than throwing.
				if (definitions[instTable.getName()] == null)
				{
					removeTables.Add(instTable.getName());
				}
			}
			foreach (string tableName in removeTables)
			{
				tables.Remove(tableName);
				tablesChanged = true;
			}

			//For existing tables synchronize their configurations (data shape comes in from the entity)
			foreach (ConfigurationTableDefinition definition in definitions.Values)
			{
				ConfigurationTable instanceTable = tables.getConfigurationTable(definition.getName());
				
				if (reconfigureConfigurationTable(instanceTable, definition.getDataShape())) 
				{
					tablesChanged = true;
				}

				if (definition.getOrdinal() != instanceTable.getOrdinal()) 
				{
					instanceTable.setOrdinal(definition.getOrdinal());
					tablesChanged = true;
				}

				// Throws if the definition's description is null. A null description from the
				// attribute must be avoided.
				if (!definition.getDescription().Equals(instanceTable.getDescription())) 
				{
					instanceTable.setDescription(definition.getDescription());
					tablesChanged = true;
				}
			}	
			return tablesChanged;
		}

        public static Boolean reconfigureConfigurationTable(ConfigurationTable table, DataShapeDefinition dataShape)
        {
            //Ensure that single row tables always have exactly 1 row
            if (!table.isMultiRow() && (table.getRowCount() <= 0))
            {
                table.addRow(new ValueCollection());
            }

            return reconfigureInfoTable(table, dataShape);
        }

        /// <summary>
        /// Examines a table to ensure that it's structure is properly synchronized with the structure indicated in the provided equivalent datashape.
        /// New fields that were added are appended to the table with default values provided. The data shape is refactored to the table's shape to preserve
        /// the integrity of the values.
        /// </summary>
        /// <param name="table"> The table to reconfigure. Note that this will cause the INFOTABLE to change</param>
        /// <param name="dataShape">The new datashape definition to migrate the current table to</param>
        /// <returns>Boolean value signifying whether a change to the datashape was required</returns>
        public static Boolean reconfigureInfoTable(InfoTable table, DataShapeDefinition dataShape)
        {
            // The steps run in order: add new fields to the shape, fill or convert values in every
            // row, then copy types, aspects and ordinals and drop removed fields. Finally the
            // table adopts the passed shape object itself, so later changes to dataShape affect
            // the table.
            Boolean updated = false;
            try
            {
                if (dataShape == null)
                {
                    return false;
                }


                // Set any new fields to the datashape
                foreach (FieldDefinition newField in dataShape.getFields().Values)
                {
                    if (table.getDataShape().getFieldDefinition(newField.getName()) == null)
                    {
                        table.getDataShape().addFieldDefinition(newField.clone());
                        updated = true;
                    }
                }

                // Set a value for any new fields to the rows
                foreach (ValueCollection valueCollection in table.getRows())
                {
                    foreach (FieldDefinition newField in dataShape.getFields().Values)
                    {
                        //ensure each row field contains values as required by shape definition
                        IPrimitiveType value = valueCollection.get(newField.getName());
                        // A missing value uses the field default. A non-nullable field with no
                        // default gets the base type's default. A nullable field with no default
                        // stays absent, but the row still counts as updated.
                        if (value == null)
                        {
                            table.getDataShape().addFieldDefinition(newField);
                            IPrimitiveType defaultValue = newField.getDefaultValue();
                            if (defaultValue != null)
                            {
                                valueCollection.Add(newField.getName(), defaultValue);
                            }
                            else if (!newField.isNullable())
                            {
                                valueCollection.Add(newField.getName(), BaseTypes.GetDefault(newField.getBaseType()));
                            }
                            updated = true;
                        }
                        else if ((object)value.getBaseType() != (object)BaseTypes.GetDefault(newField.getBaseType()).getBaseType())
                        {
							// If the value exists but is not of the same type, try to convert it. this is destructive
							// Try to convert primitive values of different types
							try 
							{ 
								IPrimitiveType newValue = BaseTypes.ConvertToPrimitive(value.getValue(), newField.getBaseType());
								if (newValue != null)
								{
									// This assumes Add replaces an existing entry under the same
									// name, because the old value is still stored under this key.
									valueCollection.Add(newField.getName(), newValue);
								}
								else if(!newField.isNullable())
								{
									valueCollection.Add(newField.getName(), BaseTypes.GetDefault(newField.getBaseType()));
								}
							} 
							catch (Exception) 
							{
								// If the type conversion fails, just replace with a default value
								IPrimitiveType defaultValue = newField.getDefaultValue();
								if (defaultValue != null)
								{
									valueCollection.Add(newField.getName(), defaultValue);
								} 
								else if (!newField.isNullable())
								{
									valueCollection.Add(newField.getName(), BaseTypes.GetDefault(newField.getBaseType()));
								}
							}
                            updated = true;
                        }
                    }
                }

				// Adjust field types to the datashape (destructive)
				List<string> removeFields = new List<string>();
				// Removals are gathered into a list and applied after the loop, so the fields
				// collection is not changed while it is being enumerated.
				foreach (FieldDefinition oldField in table.getDataShape().getFields().Values)
				{
					string oldName = oldField.getName();

					FieldDefinition newField = dataShape.getFieldDefinition(oldName);
					if (newField == null)
					{
						removeFields.Add(oldName);
						continue;
					}

					// Synchronize the data shape types & aspects, this will force a conversion at some point...	
					if ((object)oldField.getBaseType() != (object)newField.getBaseType())
					{
                        oldField.setBaseType(newField.getBaseType());
						updated = true;
					
					}

					// Synchronize the aspects of columns
					if (!(oldField.aspectsMatch(newField.getAspects()))) {
						oldField.setAspects(newField.getAspects());
						updated = true;
					}

					// Synchronize the ordinal
					if (!oldField.getOrdinal().Equals(newField.getOrdinal()))
					{	
						oldField.setOrdinal(newField.getOrdinal());
						updated = true;
					}
				}
				// Remove fields that no longer exist
				foreach (String fieldName in removeFields)
				{
					table.getDataShape().getFields().Remove(fieldName);
					updated = true;

					foreach (ValueCollection row in table.getRows())
					{
						try
						{
							row.Remove(fieldName);
						}
						catch (Exception)
						{
							// Ignore, the field may not exist
						}
					}
				}

				// Set the data shape (default shape)
				table.setDataShape(dataShape);
            }
            catch (Exception e)
            {
                throw e;
            }

            return updated;
        }

        /// <summary>
        /// Returns the key field for a configuration table. Throws exception if the provided table is not a multi-row table as those do not have a concept of a key field.
        /// Checks the type of the key field. If it is a string, takes as is. If not converts it to its value (string) representation.
        /// </summary>
        /// <param name="table">The configuration table</param>
        /// <returns>The string representation of the key field for the table provided - if it exists</returns>
        public static String getKeyField(ConfigurationTable table)
        {
            // Only multi-row tables have a key field. Single-row tables throw here.
            if (!table.isMultiRow())
            {
                throw new Exception(table.getName() + " is not a multi-row table");
            }

            String key = null;
            foreach (FieldDefinition field in table.getDataShape().getFields().Values)
            {
                // If several fields are marked as primary keys, the last one in enumeration order
                // wins.
                if (field.isPrimaryKey())
                {
                    key = field.getName();
                }
            }

            if (key == null)
            {
                throw new InvalidRequestException(table.getName() + " does not have a primary key field assigned", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
            }

            return key;
        }

        /// <summary>
        /// Uses the key field for a row and finds its index in the table. If not found, returns -1
        /// </summary>
        /// <param name="table">The table to search</param>
        /// <param name="key">The key value of the row</param>
        public static int findConfigurationTableRow(ConfigurationTable table, String key)
        {
            String keyField = getKeyField(table);

            int index = 0;
            int rows = table.getRowCount();

            for (index = 0; index < rows; index++)
            {
                // Matching is exact and case-sensitive. A row whose key value is null throws here,
                // and the first match wins if keys repeat.
                if (table.getRow(index).getStringValue(keyField).Equals(key))
                {
                    return index;
                }
            }

            // Row does not exist
            return -1;
        }

		/// <summary>
		/// Indexes configuration table definitions in an entity subclass given their annotations
		/// </summary>
		/// <param name="entityType">The subclass of Entity with an table definition annotations</param>
		///<returns>The fully indexed map of ConfigurationTable shape name to definitions</returns>
        public static ConfigurationTableDefinitionCollection loadConfigurationTableDefinitions(Type entityType) 
        {

            ConfigurationTableDefinitionCollection tables = new ConfigurationTableDefinitionCollection();

            Type curClass = entityType;
            if (null != curClass)
            {

                // Passing true also collects attributes inherited from base classes. Two
                // attributes with the same name make Add fail, unless the collection allows
                // duplicate names.
                foreach (QuararexConfigurationTableDefinitionAttribute tableConfig in (QuararexConfigurationTableDefinitionAttribute[])curClass.GetCustomAttributes(typeof(QuararexConfigurationTableDefinitionAttribute),true))
                {
                    if (!tableConfig.isShared)
                    {
                        ConfigurationTableDefinition table = loadTableDefinition(tableConfig);

                        tables.Add(table.getName(), table);
                    }
                }
            }
            return tables;
        }

		/// <summary>
		/// Indexes the shared configuration table definitions declared on the given type
		/// </summary>
		/// <param name="entityType">The type to consider</param>
		/// <returns>The map of shared configuration table definitions</returns>
        public static ConfigurationTableDefinitionCollection loadSharedConfigurationTableDefinitions(Type entityType)
        {

            ConfigurationTableDefinitionCollection tables = new ConfigurationTableDefinitionCollection();

            Type curClass = entityType;
            if (null != curClass)
            {

				foreach (QuararexConfigurationTableDefinitionAttribute tableConfig in (QuararexConfigurationTableDefinitionAttribute[])curClass.GetCustomAttributes(typeof(QuararexConfigurationTableDefinitionAttribute),true))
                {
                    if (tableConfig.isShared)
                    {
                        ConfigurationTableDefinition table = loadTableDefinition(tableConfig);
                        tables.Add(table.getName(), table);
                    }
                }
            }
            return tables;
        }

        protected static ConfigurationTableDefinition loadTableDefinition(QuararexConfigurationTableDefinitionAttribute table)
        {
            // Only the name, description, category, row mode and ordinal come from the attribute.
            // The data shape is not set here.
            ConfigurationTableDefinition definition = new ConfigurationTableDefinition();
            
			definition.setName(table.name);
			definition.setDescription(table.description);
			definition.setCategory(table.category);
			definition.setMultiRow(table.isMultiRow);
			definition.setOrdinal(table.ordinal);
            return definition;
        }
    }
}
