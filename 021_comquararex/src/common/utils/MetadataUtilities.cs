/*
 * Turns entity metadata (the service, event and property definitions of an entity) into three
 * output forms: XML elements, Newtonsoft JObjects and InfoTable rows. Each member's data shape is
 * resolved through an IDataShapeDefinitionProvider. The getDataShapeDefinition overloads are the
 * common first step that every member serializer calls; for services the shape is assembled from
 * the result type plus StreamEntry, DataTableEntry or entity fields. Nested INFOTABLE fields are
 * expanded by toJSONMetadataRecursive, bounded by the shared static MAX_RECURSION_DEPTH. The
 * entity-level builders createJSONMetadata and createMetadata walk a ThingShapeDefinition and call
 * the per-member serializers, skipping local-only members where asked.
 */
using System.Xml;
using Newtonsoft.Json.Linq;

using com.quararex.common.interfaces;
using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.data.sorters;
using com.quararex.types.primitives;

namespace com.quararex.common.utils
{
    /// <summary>
    /// Contains the common metadata translation methodology shared
    /// between the Model Tagger and the QuaraRex Server.
    /// </summary>
    public class MetadataUtilities
    {
        /// <summary>
        /// The maximum number of nested recursive calls within the DataShapes structure.
        /// This is used to limit the amount of recursion when building the metadata API objects
        /// since it is possible for a datashape field to refer back into itself either directly or indirectly.
        /// </summary>
        public static int MAX_RECURSION_DEPTH = 5;

        /// <summary>
        /// This method is used to determine the datashape to use for a given service.
        /// </summary>
        public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition, DataShapeDefinition entityDataShape)
        {
            // Stays null only until a branch below assigns it; every path through this method ends
            // with a non-null shape, so callers always get something to serialize, for example an
            // empty shape for a service whose result type is NOTHING.
            DataShapeDefinition dataShape = null;

            // INFOTABLE results describe a table, so their shape is built from field definitions;
            // any other base type is wrapped as a single-field shape in the else branch.
            if (serviceDefinition.getResultType().getBaseType() == BaseTypes.INFOTABLE)
            {
                if (serviceDefinition.getResultType().hasDataShape())
                {
                    // Resolves through the field overload: the result type's local shape wins, and
                    // otherwise the provider is asked by the result type's shape name.
                    dataShape = getDataShapeDefinition(dataShapeProvider, serviceDefinition.getResultType());
                    // A name the provider cannot supply still yields an empty shape, so the stream
                    // and data-table merges below have something to add to and the caller never
                    // receives null.
                    if (dataShape == null) dataShape = new DataShapeDefinition();

                    // Stream-entry results get the provider's StreamEntry fields added; the
                    // additions go onto the object clone() returns rather than onto the instance
                    // resolved above from the result type or the provider.
                    if (serviceDefinition.getResultType().isStreamEntry())
                    {
                        dataShape = dataShape.clone();
                        // The StreamEntry shape is looked up by its relationship-type name and
                        // dereferenced without a null check, so the provider must be able to
                        // supply it whenever a stream-entry result is met.
                        DataShapeDefinition streamEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.StreamEntry.name());
                        foreach (FieldDefinition field in streamEntryDefinition.getFields().Values)
                        {
                            dataShape.addFieldDefinition(field);
                        }
                    }
                    else if (serviceDefinition.getResultType().isDataTableEntry())
                    {
                        // Same merge as the stream case, using the DataTableEntry fields; the
                        // flags are tested stream first, so a result marked as both gets only the
                        // StreamEntry fields.
                        dataShape = dataShape.clone();
                        DataShapeDefinition dataTableEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.DataTableEntry.name());
                        foreach (FieldDefinition field in dataTableEntryDefinition.getFields().Values)
                        {
                            dataShape.addFieldDefinition(field);
                        }
                    }
                }
                else
                {
                    // With no named or local shape, an INFOTABLE result starts from an empty
                    // shape, and the stream and data-table merges below supply its fields, if any.
                    dataShape = new DataShapeDefinition();
                    if (serviceDefinition.getResultType().isStreamEntry())
                    {
                        dataShape = dataShape.clone();
                        DataShapeDefinition streamEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.StreamEntry.name());
                        foreach (FieldDefinition field in streamEntryDefinition.getFields().Values)
                        {
                            dataShape.addFieldDefinition(field);
                        }
                    }
                    else if (serviceDefinition.getResultType().isDataTableEntry())
                    {
                        dataShape = dataShape.clone();
                        DataShapeDefinition dataTableEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.DataTableEntry.name());
                        foreach (FieldDefinition field in dataTableEntryDefinition.getFields().Values)
                        {
                            dataShape.addFieldDefinition(field);
                        }
                    }
                }

                // Entity-shape results also take every field of the caller's entityDataShape; this
                // runs after the stream and data-table merges, and is skipped entirely when the
                // two-argument overload passes null.
                if ( serviceDefinition.getResultType().isEntityDataShape() && entityDataShape != null )
                {
                    foreach (FieldDefinition field in entityDataShape.getFields().Values)
                    {
                        dataShape.addFieldDefinition(field);
                    }
                }
            }
            else
            {
                // Non-table results become a one-field shape: a STRING result named result, for
                // example, yields a shape whose single field is the clone() of that result type.
                dataShape = new DataShapeDefinition();
                // A NOTHING result type leaves the shape empty instead of adding a field for it.
                if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING)
                {
                    dataShape.addFieldDefinition(serviceDefinition.getResultType().clone());
                }
            }

            return dataShape;
        }

        /// <summary>
        /// This method is used to determine the datashape to use for a given service.
        /// </summary>
        public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition)
        {
            // Convenience form without an entity shape, so results flagged isEntityDataShape get
            // no entity fields merged in.
            return getDataShapeDefinition(dataShapeProvider, serviceDefinition, null);
        }

        /// <summary>
        /// This method is used to determine the datashape to use for a given field.
        /// </summary>
        public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, FieldDefinition fieldDefinition)
        {
            // Returns null for every non-INFOTABLE field and for an INFOTABLE field that has
            // neither a local shape nor a non-empty shape name; the serializers use that null to
            // decide whether to emit a nested shape.
            DataShapeDefinition dataShape = null;
            if (fieldDefinition.getBaseType() == BaseTypes.INFOTABLE)
            {
                // A shape carried on the field itself takes precedence over any shape name, so the
                // provider is not consulted in that case.
                if (fieldDefinition.getLocalDataShape() != null)
                {
                    return fieldDefinition.getLocalDataShape();
                }
                else
                {
                    // Null and empty names are treated alike by isNonEmpty; both fall through to
                    // the null return at the end.
                    string dataShapeName = fieldDefinition.getDataShapeName();
                    if (StringUtilities.isNonEmpty(dataShapeName))
                    {
                        // The provider's answer is returned as it is, with no fallback applied
                        // here.
                        return dataShapeProvider.getDataShapeDefinition(dataShapeName);
                    }
                }
            }
            return dataShape;
        }

        /// <summary>
        /// This method is used to determine the datashape to use for a given event.
        /// </summary>
        public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition)
        {
            // Only the event's shape name is consulted and no base type is checked: a non-empty
            // name is looked up through the provider, anything else yields null.
            DataShapeDefinition dataShape = null;
            if (StringUtilities.isNonEmpty(eventDefinition.getDataShapeName()))
            {
                dataShape = dataShapeProvider.getDataShapeDefinition(eventDefinition.getDataShapeName());
            }
            return dataShape;
        }

        /// <summary>
        /// Returns a complete datashape containing all child fields recursively.
        /// </summary>
        public static JObject toJSONMetadataRecursive(IDataShapeDefinitionProvider dataShapeProvider, DataShapeDefinition entity, int depth)
        {
            // Produces {"fieldDefinitions": {fieldName: fieldJson, ...}}, where each INFOTABLE
            // field whose shape resolves gains a nested "dataShape" object of the same form.
            JObject rootObject = JSONUtilities.createJSON();
            
            JObject fields = JSONUtilities.createJSON();

            // Remembered so depth can be reset after each field; the ++depth in the recursive call
            // changes this local variable, and without the reset each later sibling would be
            // expanded one level deeper than the one before it.
            int startingDepth = depth;

            foreach (FieldDefinition field in entity.getFields().Values)
            {
                // Each field starts from its own toJSON() form; the only key this method may add
                // to it is the nested dataShape.
                JObject fieldJson = field.toJSON();

                // Expansion stops once depth reaches MAX_RECURSION_DEPTH: with the limit 5 and a
                // first call at depth 0, nested shapes are expanded by the calls at depths 0 to 4,
                // and the call at depth 5 lists its fields without dataShape entries, which ends
                // shapes that refer back into themselves.
                if (depth < MAX_RECURSION_DEPTH)
                {
                    // Null for non-table fields and unresolved names, in which case the field is
                    // emitted exactly as field.toJSON() produced it.
                    DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, field);
                    DataShapeDefinition cloneDataShape = dataShape;

                    if (dataShape != null)
                    {
                        // A stream-entry field's nested shape is widened with the StreamEntry
                        // fields on a clone; otherwise cloneDataShape stays the resolved shape
                        // itself.
                        if (field.isStreamEntry())
                        {
                            DataShapeDefinition streamEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.StreamEntry.name());

                            cloneDataShape = dataShape.clone();
                            foreach (FieldDefinition streamField in streamEntryDefinition.getFields().Values)
                            {
                                cloneDataShape.addFieldDefinition(streamField);
                            }
                        }
                        else if ( field.isDataTableEntry() )
                        {
                            // Data-table entries are widened the same way with the DataTableEntry
                            // fields; the loop variable is named streamField here too but holds
                            // the data-table fields.
                            DataShapeDefinition dataTableDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.DataTableEntry.name());

                            cloneDataShape = dataShape.clone();
                            foreach (FieldDefinition streamField in dataTableDefinition.getFields().Values)
                            {
                                cloneDataShape.addFieldDefinition(streamField);
                            }
                        }

                        // Recurses one level deeper; ++depth is a pre-increment, so a call made at
                        // depth 0 passes 1 and then leaves depth at 1 until the reset below.
                        JObject fieldDataShape = toJSONMetadataRecursive(dataShapeProvider, cloneDataShape, ++depth);
                        fieldJson.Add("dataShape", fieldDataShape);
                    }
                }
                // JObject.Add throws when a property of that name already exists, so two fields
                // sharing a name in one shape would abort the whole call.
                fields.Add(field.getName(), fieldJson);
                depth = startingDepth;
            }

            // The field map sits under fieldDefinitions so callers can add sibling keys such as
            // baseType or aspects to the same object, as the service JSON serializer does.
            rootObject.Add("fieldDefinitions", fields);


            return rootObject;
        }

        /// <summary>
        /// Walks all fields in the DataShape recursively and returns a new InfoTable with those fields.
        /// </summary>
        public static InfoTable toInfoTableRecursive(IDataShapeDefinitionProvider dataShapeProvider, DataShapeDefinition entity, int depth)
        {
            // Returns an InfoTable whose columns are the fields of entity in iteration order;
            // nested shapes are looked up per field within the depth limit, and their expansion is
            // handed to toJSONMetadataRecursive rather than to this method.
            InfoTable result = new InfoTable();

            JObject rootObject = JSONUtilities.createJSON();

            JObject fields = JSONUtilities.createJSON();

            // Reset target for depth, as in toJSONMetadataRecursive, so every sibling field is
            // handled at the caller's depth.
            int startingDepth = depth;

            foreach (FieldDefinition field in entity.getFields().Values)
            {
                JObject fieldJson = field.toJSON();

                // Same cut-off as the JSON walk: at depth 5 or more no nested shape is looked up
                // for the field.
                if (depth < MAX_RECURSION_DEPTH)
                {
                    DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, field);
                    DataShapeDefinition cloneDataShape = dataShape;

                    if (dataShape != null)
                    {
                        if (field.isStreamEntry())
                        {
                            DataShapeDefinition streamEntryDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.StreamEntry.name());

                            cloneDataShape = dataShape.clone();
                            foreach (FieldDefinition streamField in streamEntryDefinition.getFields().Values)
                            {
                                cloneDataShape.addFieldDefinition(streamField);
                            }
                        }
                        else if (field.isDataTableEntry())
                        {
                            DataShapeDefinition dataTableDefinition = dataShapeProvider.getDataShapeDefinition(QuararexRelationshipTypes.DataTableEntry.name());

                            cloneDataShape = dataShape.clone();
                            foreach (FieldDefinition streamField in dataTableDefinition.getFields().Values)
                            {
                                cloneDataShape.addFieldDefinition(streamField);
                            }
                        }
                        // Nested shapes go through the JSON walk, one level deeper than this call,
                        // not through another InfoTable call.
                        JObject fieldDataShape = toJSONMetadataRecursive(dataShapeProvider, cloneDataShape, ++depth);
                        fieldJson.Add("dataShape", fieldDataShape);
                    }
                }
                fields.Add(field.getName(), fieldJson);
                // Adds the field as a column of the returned table; this happens for every field,
                // whether or not a nested shape was found.
                result.addField(field);
                // Restores depth so the next sibling is treated at the same level as this one.
                depth = startingDepth;
            }

            rootObject.Add("fieldDefinitions", fields);

            // Only the InfoTable of column definitions is returned; no rows are added to it here.
            return result;
        }

        /// <summary>
        /// Translate the Event into an SimpleMetadata element.  This element is intended to be imbedded into a complete SimpleMetadata element
        /// for the its Thing.
        /// </summary>
        public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition, XmlDocument doc, string name)
        {
            // The element is created by doc, so it can only be appended within that same document;
            // name lets the caller choose the tag.
            XmlElement element = doc.CreateElement(name);

            // Name, category and aspects are written by the shared SerializationUtilities helpers,
            // the same three calls made for properties and services.
            SerializationUtilities.writeNameToXML(element, eventDefinition);
            SerializationUtilities.writeCategoryToXML(element, eventDefinition);
            SerializationUtilities.writeAspectsToXML(element, eventDefinition);

            element.SetAttribute("sourceName", eventDefinition.getSourceName());
            element.SetAttribute("sourceType", eventDefinition.getSourceType().name());

            // Events get a child element only when their shape name resolves; the child is tagged
            // with the EventData relationship-type name.
            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, eventDefinition);
            if (dataShape != null)
            {
                XmlElement dataShapeElement = dataShape.toXML(element.OwnerDocument, QuararexRelationshipTypes.EventData.name());
                element.AppendChild(dataShapeElement);
            }
            return element;
        }

        /// <summary>
        /// Translate the Event into an SimpleMetadata element.  This element is intended to be imbedded into a complete SimpleMetadata element
        /// for the its Thing.
        /// </summary>
        public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition)
        {
            // Builds the JSON counterpart of the XML event element: the common name, category and
            // aspects keys, then the source keys, then an EventData object when the shape
            // resolves.
            JObject rootObject = JSONUtilities.createJSON();
            
            // JSON variants of the helpers used by the XML form, so both forms carry the same
            // common entries.
            SerializationUtilities.writeNameToJSON(rootObject, eventDefinition);
            SerializationUtilities.writeCategoryToJSON(rootObject, eventDefinition);
            SerializationUtilities.writeAspectsToJSON(rootObject, eventDefinition);

            rootObject.Add("sourceName", eventDefinition.getSourceName());
            rootObject.Add("sourceType", eventDefinition.getSourceType().name());

            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, eventDefinition);
            if (dataShape != null)
            {
                // A non-null shape here implies the event's shape name was non-empty, because the
                // event overload only looks shapes up by name, so the aspects entry below always
                // records a real name.
                JObject dataShapeElement = dataShape.toJSON();
                AspectCollection aspects = new AspectCollection();
                aspects.Add("dataShape", new StringPrimitive(eventDefinition.getDataShapeName()));
                // The aspects go inside the shape's own JSON, so the shape name sits within the
                // EventData object rather than beside it.
                dataShapeElement.Add("aspects", aspects.toJSON());
                rootObject.Add(QuararexRelationshipTypes.EventData.name(), dataShapeElement);
            }

            return rootObject;
        }

        /// <summary>
        /// Translate the Event into a row for the corresponding InfoTable metadata bundle.
        /// </summary>
        public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition)
        {
            // Starts from the event's own row values and appends the shape columns only when a
            // shape resolves, so events without a shape name produce rows without dataShape or
            // EventData entries.
            ValueCollection values = eventDefinition.toValueCollection();

            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, eventDefinition);
            if (dataShape != null)
            {
                if (eventDefinition.getDataShapeName() != null)
                {
                    values.Add("dataShape", new StringPrimitive(eventDefinition.getDataShapeName()));
                }
                else
                {
                    values.Add("dataShape", new StringPrimitive(""));
                }
                // The nested table is built by toInfoTableRecursive from depth 0, so it holds one
                // column per field of the event's shape.
                values.Add(QuararexRelationshipTypes.EventData.name(), new InfoTablePrimitive(MetadataUtilities.toInfoTableRecursive(dataShapeProvider, dataShape, 0)));
            }

            return values;
        }

        /// <summary>
        /// Translate the Property into an SimpleMetadata element.  This element is intended to be imbedded into a complete SimpleMetadata element
        /// for the its Thing.
        /// </summary>
        public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition, XmlDocument doc, string name)
        {
            // As with events, the element belongs to doc and its tag is chosen by the caller.
            XmlElement element = doc.CreateElement(name);
            
            SerializationUtilities.writeNameToXML(element, propertyDefinition);
            SerializationUtilities.writeCategoryToXML(element, propertyDefinition);
            SerializationUtilities.writeAspectsToXML(element, propertyDefinition);

            // Source name and type come before the type details, matching the order used for the
            // event element.
            element.SetAttribute("sourceName", propertyDefinition.getSourceName());
            element.SetAttribute("sourceType", propertyDefinition.getSourceType().name() );
            element.SetAttribute("baseType", propertyDefinition.getBaseType().name());
            // baseType and ordinal go in as attribute text; ordinal is formatted with ToString,
            // while the JSON form keeps it numeric.
            element.SetAttribute("ordinal", propertyDefinition.getOrdinal().ToString());

            // PropertyDefinition is passed to the field overload, so only INFOTABLE properties can
            // get a shape, taken from a local shape first and otherwise by name.
            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, propertyDefinition);
            
            if (dataShape != null)
            {
                // Written into doc under the DataShape relationship-type name and appended as a
                // child of the property element.
                XmlElement dataShapeElement = dataShape.toXML(doc, QuararexRelationshipTypes.DataShape.name());
                element.AppendChild(dataShapeElement);
            }
            return element;
        }

        /// <summary>
        /// Translate the Property into an SimpleMetadata element.  This element is intended to be imbedded into a complete SimpleMetadata element
        /// for the its Thing.
        /// </summary>
        public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition)
        {
            // Same layout as the XML form, with the shape stored under a DataShape key instead of
            // in a child element.
            JObject rootObject = JSONUtilities.createJSON();

            SerializationUtilities.writeNameToJSON(rootObject, propertyDefinition);
            SerializationUtilities.writeCategoryToJSON(rootObject, propertyDefinition);
            SerializationUtilities.writeAspectsToJSON(rootObject, propertyDefinition);

            rootObject.Add("sourceName", propertyDefinition.getSourceName());
            rootObject.Add("sourceType", propertyDefinition.getSourceType().name());
            rootObject.Add("baseType", propertyDefinition.getBaseType().name());
            // Added as a JSON value rather than as text; compare the ToString call in the XML
            // form.
            rootObject.Add("ordinal", propertyDefinition.getOrdinal());


            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, propertyDefinition);

            if (dataShape != null)
            {
                // The shape's own JSON is the base object; an aspects key is added to it only when
                // there is a shape name to record.
                JObject dataShapeElement = dataShape.toJSON();
                string dataShapeName = propertyDefinition.getDataShapeName();
                // A property whose shape came from the field's local definition may have no shape
                // name; then the aspects entry is left out rather than recording an empty name.
                if (StringUtilities.isNonEmpty(dataShapeName))
                {
                    AspectCollection aspects = new AspectCollection();
                    aspects.Add("dataShape", new StringPrimitive(dataShapeName));
                    dataShapeElement.Add("aspects", aspects.toJSON());
                }
                rootObject.Add(QuararexRelationshipTypes.DataShape.name(), dataShapeElement);
            }
            return rootObject;
        }

        /// <summary>
        /// Translate the Property into a row for the corresponding InfoTable metadata bundle.
        /// </summary>
        public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition)
        {
            // Row from the property's own values, with dataShape and DataShape columns appended
            // only for properties whose shape resolves.
            ValueCollection values = propertyDefinition.toValueCollection();
            
            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, propertyDefinition);

            if (dataShape != null)
            {
                // The name can be null here when the shape came from the field's local definition,
                // in which case the row records an empty string instead.
                if (propertyDefinition.getDataShapeName() != null)
                {
                    values.Add("dataShape", new StringPrimitive(propertyDefinition.getDataShapeName()));
                }
                else
                {
                    values.Add("dataShape", new StringPrimitive(""));
                }
                // Expanded into a column-definition InfoTable starting from depth 0.
                values.Add(QuararexRelationshipTypes.DataShape.name(), new InfoTablePrimitive(MetadataUtilities.toInfoTableRecursive(dataShapeProvider, dataShape, 0)));
            }

            return values;
        }
        
        /// <summary>
        /// Translate the Service into an SimpleMetadata element.  This element is intended to be imbedded into a complete 
        /// SimpleMetadata element for the its Thing.
        /// </summary>
        public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition, XmlDocument doc, string name)
        {
            // Element for one service: the common name, category and aspects, the source
            // attributes, an Inputs child and an Outputs child.
            XmlElement element = doc.CreateElement(name);

            SerializationUtilities.writeNameToXML(element, serviceDefinition);
            SerializationUtilities.writeCategoryToXML(element, serviceDefinition);
            SerializationUtilities.writeAspectsToXML(element, serviceDefinition);

            element.SetAttribute("sourceName", serviceDefinition.getSourceName());
            element.SetAttribute("sourceType", serviceDefinition.getSourceType().name());

            // Inputs is written unconditionally from the service's input shape, which is
            // dereferenced without a null check.
            XmlElement dataShapeElement = serviceDefinition.getInputDataShape().toXML(element.OwnerDocument, QuararexRelationshipTypes.Inputs.name());
            element.AppendChild(dataShapeElement);

            // Given the rules of the service overload this shape is non-null on every path, so an
            // Outputs element is appended for every service.
            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
            if (dataShape != null)
            {
                XmlElement outputElement = dataShape.toXML(element.OwnerDocument, QuararexRelationshipTypes.Outputs.name());
                // The result's base type goes on the Outputs element itself, alongside the shape's
                // fields.
                outputElement.SetAttribute("baseType", serviceDefinition.getResultType().getBaseType().name());
                // Each aspect of the result type becomes its own attribute, named by
                // Aspects.createQualifiedName with ASPECT_PREFIX and valued by the aspect's string
                // form.
                foreach (string aspectName in serviceDefinition.getResultType().getAspects().Keys)
                {
                    outputElement.SetAttribute(Aspects.createQualifiedName(Aspects.ASPECT_PREFIX, aspectName), serviceDefinition.getResultType().getAspects().getPrimitive(aspectName).getStringValue() );
                }
                // A NOTHING result gets an empty name attribute instead of the result type's name.
                if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING)
                {
                    outputElement.SetAttribute("name", serviceDefinition.getResultType().getName());
                }
                else
                {
                    outputElement.SetAttribute("name", "");
                }
                
                // dataShape is always present as an attribute; a null shape name is written as an
                // empty string.
                if (serviceDefinition.getResultType().getDataShapeName() != null)
                {
                    outputElement.SetAttribute("dataShape", serviceDefinition.getResultType().getDataShapeName());
                }
                else
                {
                    outputElement.SetAttribute("dataShape", "");
                }
                element.AppendChild(outputElement);
            }
            return element;
        }

        /// <summary>
        /// Translate the Service into an SimpleMetadata JSONObject.  This JSONObject is intended to be embedded into a complete 
        /// SimpleMetadata JSONObject for the its Thing.
        /// </summary>
        public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition)
        {
            // Unlike the XML form, both the input and output shapes go through
            // toJSONMetadataRecursive, so nested INFOTABLE fields are expanded down to the
            // MAX_RECURSION_DEPTH limit.
            JObject rootObject = JSONUtilities.createJSON();

            SerializationUtilities.writeNameToJSON(rootObject, serviceDefinition);
            SerializationUtilities.writeCategoryToJSON(rootObject, serviceDefinition);
            SerializationUtilities.writeAspectsToJSON(rootObject, serviceDefinition);

            rootObject.Add("sourceName", serviceDefinition.getSourceName());
            rootObject.Add("sourceType", serviceDefinition.getSourceType().name());

            // The input walk starts at depth 0, and the output walk below starts its own count at
            // 0 as well.
            JObject dataShapeElement = toJSONMetadataRecursive(dataShapeProvider, serviceDefinition.getInputDataShape(), 0);
            rootObject.Add(QuararexRelationshipTypes.Inputs.name(), dataShapeElement);

            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
            if (dataShape != null)
            {
                // The output object starts as {fieldDefinitions: ...}; baseType, aspects, name and
                // dataShape are then added beside that key.
                JObject outputElement = toJSONMetadataRecursive(dataShapeProvider, dataShape, 0);
                outputElement.Add("baseType", serviceDefinition.getResultType().getBaseType().name());
                // Here aspects are kept together as one JSON object, where the XML form spreads
                // them across separate attributes.
                outputElement.Add("aspects", serviceDefinition.getResultType().getAspects().toJSON());
                if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING)
                {
                    outputElement.Add("name", serviceDefinition.getResultType().getName());
                }
                else
                {
                    outputElement.Add("name", "");
                }

                // As in the XML form, a null shape name becomes an empty string, so the dataShape
                // key is always present.
                if (serviceDefinition.getResultType().getDataShapeName() != null)
                {
                    outputElement.Add("dataShape", serviceDefinition.getResultType().getDataShapeName());
                }
                else
                {
                    outputElement.Add("dataShape", "");
                }
                rootObject.Add(QuararexRelationshipTypes.Outputs.name(), outputElement);
            }
            return rootObject;
        }

        /// <summary>
        /// Translate the Service into a row for the corresponding InfoTable SimpleMetadata bundle.
        /// </summary>
        public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition)
        {
            // Row from the service's own values plus an Inputs table; the output columns follow
            // only when a shape resolves, which the service overload ensures.
            ValueCollection values = serviceDefinition.toValueCollection();
            // Inputs is expanded from depth 0 and is added for every service, before any output
            // column.
            values.Add(QuararexRelationshipTypes.Inputs.name(), new InfoTablePrimitive(MetadataUtilities.toInfoTableRecursive(dataShapeProvider, serviceDefinition.getInputDataShape(), 0)));

            DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
            if (dataShape != null)
            {
                values.Add("baseType", new StringPrimitive(serviceDefinition.getResultType().getBaseType().name()));
                // In the row form aspects become a nested InfoTable, where JSON uses an object and
                // XML uses attributes.
                values.Add("aspects", new InfoTablePrimitive(serviceDefinition.getResultType().getAspects().toInfoTable()));
                if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING)
                {
                    // This column is called resultName, while the XML and JSON forms use name;
                    // NOTHING results again get an empty string.
                    values.Add("resultName", new StringPrimitive(serviceDefinition.getResultType().getName()));
                }
                else
                {
                    values.Add("resultName", new StringPrimitive(""));
                }

                if (serviceDefinition.getResultType().getDataShapeName() != null)
                {
                    values.Add("dataShape", new StringPrimitive(serviceDefinition.getResultType().getDataShapeName()));
                }
                else
                {
                    values.Add("dataShape", new StringPrimitive(""));
                }
                // Outputs holds the column definitions of the resolved shape, built from depth 0.
                values.Add(QuararexRelationshipTypes.Outputs.name(), new InfoTablePrimitive(MetadataUtilities.toInfoTableRecursive(dataShapeProvider, dataShape, 0)));

            }

            return values;
        }
        
        /// <summary>
        /// Build an InfoTable based on a given field.
        /// </summary>
        public static InfoTable createInfoTable(FieldDefinition fieldDefinition)
        {
            // Fixed layout of name, description, baseType and ordinal, filled with a single row
            // taken from the field's own values.
            InfoTable it = new InfoTable();
            it.addField(new FieldDefinition("name", BaseTypes.STRING));
            it.addField(new FieldDefinition("description", BaseTypes.STRING));
            it.addField(new FieldDefinition("baseType", BaseTypes.STRING));
            it.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));

            ValueCollection values = fieldDefinition.toValueCollection();
            it.addRow(values);

            return it;
        }

        /// <summary>
        /// Build an InfoTable based on all of the fields in a given DataShape.  The rows are returned sorted by their ordinal value.
        /// </summary>
        public static InfoTable createInfoTable(FieldDefinitionCollection fieldDefinitionCollection)
        {
            // Same four columns as the single-field overload, with one row per field in the
            // collection; an empty collection yields a table with columns but no rows.
            InfoTable it = new InfoTable();
            it.addField(new FieldDefinition("name", BaseTypes.STRING));
            it.addField(new FieldDefinition("description", BaseTypes.STRING));
            it.addField(new FieldDefinition("baseType", BaseTypes.STRING));
            it.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));
            
            foreach (FieldDefinition fieldDef in fieldDefinitionCollection.Values)
            {
                ValueCollection values = fieldDef.toValueCollection();
                it.addRow(values);
            }
            // Rows are sorted on the ordinal column after all have been added, so the final order
            // follows ordinal rather than the collection's iteration order.
            it.sortRows(new GenericSorter("ordinal", true));

            return it;
        }

        /// <summary>
        /// Produce a JSON Metadata structure that describes a given Entity (Thing, ThingTemplate or ThingShape).
        /// </summary>
        public static InfoTable createJSONMetadata(IDataShapeDefinitionProvider dataShapeProvider, IEntityDefinition thingDefinition)
        {
            // Returns a one-column, one-row table whose single JSON cell holds the whole entity
            // description.
            InfoTable result = new InfoTable();
            result.addField(new FieldDefinition("result", BaseTypes.JSON));

            JObject rootObject = JSONUtilities.createJSON();
            rootObject.Add("name", thingDefinition.getName());
            rootObject.Add("description", thingDefinition.getDescription());
            // type is always the Thing relationship-type name and isSystemObject is always false,
            // whatever kind of entity was passed in.
            rootObject.Add("type", QuararexRelationshipTypes.Thing.name());
            rootObject.Add("isSystemObject", false );
            
            JObject serviceDefinitionsObject = JSONUtilities.createJSON();
            JObject eventDefinitionsObject = JSONUtilities.createJSON();
            JObject propertyDefinitionsObject = JSONUtilities.createJSON();

            // The three maps are attached to the root first and then filled by the loops below,
            // each keyed by member name.
            rootObject.Add("serviceDefinitions", serviceDefinitionsObject);
            rootObject.Add("eventDefinitions", eventDefinitionsObject);
            rootObject.Add("propertyDefinitions", propertyDefinitionsObject);

            // All members are read from the entity's ThingShapeDefinition, not from the entity
            // definition itself.
            ThingShapeDefinition metadata = thingDefinition.getMetadata();

            foreach (ServiceDefinition serviceDef in metadata.getServiceDefinitions().Values)
            {
                // Local-only members are always left out of this JSON form; createMetadata makes
                // the same filter optional.
                if (!serviceDef.isLocalOnly())
                {
                    JObject serviceDefinition = toJSONSimpleMetadata(dataShapeProvider, serviceDef);
                    // A second member with the same name would make JObject.Add throw.
                    serviceDefinitionsObject.Add(serviceDef.getName(), serviceDefinition);
                }
            }

            // Events, and then properties, follow the same local-only filter and name keying as
            // services.
            foreach (EventDefinition eventDef in metadata.getEventDefinitions().Values)
            {
                if (!eventDef.isLocalOnly())
                {
                    JObject eventDefinition = toJSONSimpleMetadata(dataShapeProvider, eventDef);
                    eventDefinitionsObject.Add(eventDef.getName(), eventDefinition);
                }
            }

            foreach (PropertyDefinition propertyDef in metadata.getPropertyDefinitions().Values)
            {
                if (!propertyDef.isLocalOnly())
                {
                    JObject propertyDefinition = toJSONSimpleMetadata(dataShapeProvider, propertyDef);
                    propertyDefinitionsObject.Add(propertyDef.getName(), propertyDefinition);
                }
            }

            ValueCollection results = new ValueCollection();
            // The finished root object is wrapped as a JSON primitive and stored as the single
            // row.
            results.Add( "result", new JSONPrimitive(rootObject));
            result.addRow(results);

            return result;
        }
        
        /// <summary>
        /// Converts the given metadata for the given entity into an InfoTable representation of the metadata.
        /// This InfoTable representation is used for local metadata retrieval.
        /// The entity passed in is either a Thing or a ThingTemplate.
        /// NOTE:  THIS IS FOR INTERNAL SDK/Server use only.
        /// </summary>
        public static InfoTable createMetadata(IDataShapeDefinitionProvider dataShapeProvider, NamedObject entity, QuararexRelationshipTypes entityType, ThingShapeDefinition metadata, bool externalOnly)
        {
            // One-row table describing the entity: name, description, type, and three nested
            // tables of property, service and event rows.
            InfoTable result = new InfoTable();
            result.addField(new FieldDefinition("name", BaseTypes.STRING));
            result.addField(new FieldDefinition("description", BaseTypes.STRING));
            result.addField(new FieldDefinition("type", BaseTypes.STRING));
            result.addField(new FieldDefinition("propertyDefinitions", BaseTypes.INFOTABLE));
            result.addField(new FieldDefinition("serviceDefinitions", BaseTypes.INFOTABLE));
            result.addField(new FieldDefinition("eventDefinitions", BaseTypes.INFOTABLE));

            ValueCollection row = new ValueCollection();
            row.Add("name", new StringPrimitive(entity.getName()));
            row.Add("description", new StringPrimitive(entity.getDescription()));
            // type comes from the caller's entityType, unlike createJSONMetadata, which always
            // writes Thing.
            row.Add("type", new StringPrimitive(entityType.name()));

            // Each nested table takes its columns from its definition class's own createInfoTable;
            // its rows come from the matching toValueCollection overloads above.
            InfoTable serviceInfotable = ServiceDefinition.createInfoTable();
            InfoTable eventInfotable = EventDefinition.createInfoTable();
            InfoTable propertyInfotable = PropertyDefinition.createInfoTable();

            // The nested tables are placed in the row before the loops below add rows to
            // serviceInfotable, eventInfotable and propertyInfotable.
            row.Add("serviceDefinitions", new InfoTablePrimitive(serviceInfotable));
            row.Add("eventDefinitions", new InfoTablePrimitive(eventInfotable));
            row.Add("propertyDefinitions", new InfoTablePrimitive(propertyInfotable));

            foreach (ServiceDefinition serviceDef in metadata.getServiceDefinitions().Values)
            {
                // With externalOnly set, local-only services are skipped; with it cleared, every
                // service in the metadata is included.
                if (externalOnly)
                {
                    if (!serviceDef.isLocalOnly())
                    {
                        serviceInfotable.addRow(toValueCollection(dataShapeProvider, serviceDef));
                    }
                }
                else
                {
                    serviceInfotable.addRow(toValueCollection(dataShapeProvider, serviceDef));
                }
            }

            // Events follow the same externalOnly rule, with rows from the event overload of
            // toValueCollection.
            foreach (EventDefinition eventDef in metadata.getEventDefinitions().Values)
            {
                if (externalOnly)
                {
                    if (!eventDef.isLocalOnly())
                    {
                        eventInfotable.addRow(toValueCollection(dataShapeProvider, eventDef));
                    }
                }
                else
                {
                    eventInfotable.addRow(toValueCollection(dataShapeProvider, eventDef));
                }
            }

            // Properties follow the same externalOnly rule, with rows from the property overload
            // of toValueCollection.
            foreach (PropertyDefinition propertyDef in metadata.getPropertyDefinitions().Values)
            {
                if (externalOnly)
                {
                    if (!propertyDef.isLocalOnly())
                    {
                        propertyInfotable.addRow(toValueCollection(dataShapeProvider, propertyDef));
                    }
                }
                else
                {
                    propertyInfotable.addRow(toValueCollection(dataShapeProvider, propertyDef));
                }
            }

            // The single row is added last, after all three nested tables have been filled.
            result.addRow(row);

            return result;
        }
    }
}
