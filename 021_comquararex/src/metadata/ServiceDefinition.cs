using com.quararex.common.utils;
using System.Xml;
using static com.quararex.relationships.RelationshipTypes;
using com.quararex.metadata.collections;
using System;
using com.quararex.types.constants;
using com.quararex.types.collections;
using com.quararex.types;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    /// <summary>
    /// A service definition defines the name, description, category, and input
    /// and output parameters for a service. a service can expect one or more
    /// parameters during its execution. Sometimes these paramters are required
    /// and other times they are optional. Parameters can also have default
    /// values, sample/test data, and aspect metadata for constraining values.
    /// </summary>
    public class ServiceDefinition : NamedObject, ICategorizedObject, IAspectContainer, ICloneable
    {
        /// <summary>
        /// Determines if the service is open.
        /// </summary>
        protected Boolean _isOpen = false;

        /// <summary>
        /// Determines if the service is private.
        /// </summary>
        protected Boolean _isPrivate = false;

        /// <summary>
        /// Determines if the service is "Local-Only".
        /// "LocalOnly" means the service can only be executed locally on machine and will never be remotely bound to another Connection Server.
        /// </summary>
        protected Boolean _isLocalOnly = false;

        /// <summary>
        /// The input parameters for the service.
        /// </summary>
        protected FieldDefinitionCollection _parameters = new FieldDefinitionCollection();

        /// <summary>
        /// The result of the service.
        /// </summary>
        protected FieldDefinition _result = new FieldDefinition("result", "result", BaseTypes.NOTHING);

        /// <summary>
        /// A collection of service aspects.
        /// </summary>
        protected AspectCollection _aspects = new AspectCollection();

        /// <summary>
        /// The services category.
        /// </summary>
        protected String _category = "";

        /// <summary>
        /// The service's source name. (For Thing Shapes this is the shape name)
        /// </summary>
        protected String _sourceName = "";

        /// <summary>
        /// The source type. (Thing, DataShape, etc.)
        /// </summary>
        protected QuararexRelationshipTypes _sourceType = QuararexRelationshipTypes.Unknown;

        /// <summary>
        /// Creates an empty service definition.
        /// </summary>
        public ServiceDefinition() { }

        /// <summary>
        /// Creates a service definition with a name and description.
        /// </summary>
        public ServiceDefinition(String name, String description) : base(name, description) { }

        /// <summary>
        /// Gets the collection of parameters.
        /// </summary>
        public FieldDefinitionCollection getParameters() { return this._parameters; }

        /// <summary>
        /// Gets the service's category.
        /// </summary>
        public String getCategory()
        {
            return this._category;
        }

        /// <summary>
        /// Sets the category the service should be part of.
        /// </summary>
        /// <param name="category">The category to set.</param>
        public void setCategory(String category)
        {
            this._category = category;
        }

        /// <summary>
        /// Gets the open flag.
        /// </summary>
        public Boolean isOpen() { return this._isOpen; }

        /// <summary>
        /// Sets the open flag.
        /// </summary>
        public void setOpen(Boolean value) { this._isOpen = value; }

        /// <summary>
        /// Gets the private flag.
        /// </summary>
        public Boolean isPrivate() { return this._isPrivate; }

        /// <summary>
        /// Sets the private flag.
        /// </summary>
        public void setPrivate(Boolean value) { this._isPrivate = value; }

        /// <summary>
        /// Gets the local-only flag.
        /// </summary>
        public Boolean isLocalOnly() { return this._isLocalOnly; }

        /// <summary>
        /// Sets the local-only flag.
        /// </summary>
        public void setLocalOnly(Boolean value) { this._isLocalOnly = value; }

        /// <summary>
        /// Sets the output data shape.
        /// </summary>
        public void setOutputDataShape(DataShapeDefinition value)
        {
            // The output shape is stored on the result field, so replacing the result through
            // setResultType discards it.
            this._result.setLocalDataShape(value);
        }

        /// <summary>
        /// Gets the input data shape.
        /// </summary>
        public DataShapeDefinition getInputDataShape()
        {
            // Builds a fresh data shape from the current parameters on every call, so later
            // parameter changes are not reflected in a shape already returned.
            return new DataShapeDefinition(this.getParameters());
        }

        /// <summary>
        /// Sets the collection of parameters.
        /// </summary>
        public void setParameters(FieldDefinitionCollection value) { this._parameters = value; }

        /// <summary>
        /// Gets the return type of the service.
        /// </summary>
        public FieldDefinition getResultType()
        {
            return this._result;
        }

        /// <summary>
        /// Sets the return type of the service.
        /// </summary>
        public void setResultType(FieldDefinition value)
        {
            this._result = value;
        }

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        public ServiceDefinition clone()
        {
            // The clone shares the aspect collection with this instance rather than copying it, so
            // changing aspects on either affects both.
            ServiceDefinition clone = new ServiceDefinition();
            clone.setName(getName());
            clone.setDescription(getDescription());
            clone.setCategory(getCategory());
            clone.setAspects(getAspects());
            clone.setSourceName(getSourceName());
            clone.setSourceType(getSourceType());
            clone.setOpen(isOpen());
            clone.setPrivate(isPrivate());
            clone.setLocalOnly(isLocalOnly());
            // Parameters are cloned one by one, so edits to a cloned parameter never reach the
            // original's parameters.
            foreach (FieldDefinition field in getParameters().Values)
            {
                clone.getParameters().addFieldDefinition(field.clone());
            }
            // If cloning the result fails, the clone keeps its default result of base type NOTHING
            // instead of throwing.
            try { clone.setResultType(getResultType().clone()); }
            catch (Exception ) { }
            return clone;
        }

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        public object Clone()
        {
            return this.clone();
        }

        /// <summary>
        /// Gets the source type (if any) that this service belongs to.
        /// </summary>
        public QuararexRelationshipTypes getSourceType()
        {
            return this._sourceType;
        }

        /// <summary>
        /// Sets the source type that this service belongs to. Or QuararexRelationshipTypes.Unknown if there isn't a source.
        /// </summary>
        /// <param name="value">The source type.</param>
        public void setSourceType(QuararexRelationshipTypes value)
        {
            this._sourceType = value;
        }

        /// <summary>
        /// Gets the source name (if any) that this service belongs to.
        /// </summary>
        public String getSourceName()
        {
            return this._sourceName;
        }

        /// <summary>
        /// Sets the source name that this service belongs to. null or "" if there isn't a source.
        /// </summary>
        /// <param name="value">The source name.</param>
        public void setSourceName(String value)
        {
            this._sourceName = value;
        }

        /// <summary>
        /// Sets the aspects for this service.
        /// </summary>
        /// <param name="value"></param>
        public void setAspects(AspectCollection value)
        {
            this._aspects = value;
        }

        /// <summary>
        /// Gets this services aspects.
        /// </summary>
        public AspectCollection getAspects()
        {
            return this._aspects;
        }

        //aspect helpers
        /// <summary>
        /// Determinesif this service has the aspect isAsync set to true.
        /// </summary>
        public Boolean isAsync()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISASYNC);
        }
        /// <summary>
        /// Determinesif this service has the aspect isRemote set to true.
        /// </summary>
        public Boolean isRemote()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISREMOTE);
        }
        /// <summary>
        /// Determinesif this service has the aspect isAdmin set to true.
        /// </summary>
        public Boolean isAdminService()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISADMIN);
        }
        /// <summary>
        /// Determinesif this service has the run-as-user aspect set to true.
        /// </summary>
        public Boolean isRunAsUser()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISUSER);
        }
        /// <summary>
        /// Determinesif this service has the aspect isEditable set to true.
        /// </summary>
        public Boolean isEditable()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISEDITABLE);
        }
        /// <summary>
        /// Determinesif this service has the aspect isAllowOverride set to true.
        /// </summary>
        public Boolean isAllowOverride()
        {
            return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISALLOWOVERRIDE);
        }


        //serialization 
        /// <summary>
        /// Creates an instance of this class based on a serialized form.
        /// </summary>
        public static ServiceDefinition fromXML(XmlElement element)
        {
            ServiceDefinition retVal = new ServiceDefinition();
            SerializationUtilities.readNameFromXML(element, retVal);
            SerializationUtilities.readCategoryFromXML(element, retVal);

            // A missing result element leaves the default result of base type NOTHING.
            XmlElement e1 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ResultType.name());
            if (e1 != null)
            {
                FieldDefinition type = FieldDefinition.fromXML(e1);
                retVal.setResultType(type);
            }

            // A missing parameter element leaves the empty parameter collection.
            XmlElement e2 = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ParameterDefinitions.name());
            if (e2 != null)
            {
                FieldDefinitionCollection fields = FieldDefinitionCollection.fromXML(e2);
                retVal.setParameters(fields);
            }

            // Aspects are read last because they are interpreted against the result's base type,
            // which is only final once the result type has been read.
            SerializationUtilities.readAspectsFromXML(element, retVal, retVal.getResultType().getBaseType());
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement e = doc.CreateElement(name);
            SerializationUtilities.writeNameToXML(e, this);
            SerializationUtilities.writeCategoryToXML(e, this);
            SerializationUtilities.writeAspectsToXML(e, this);
            // Result and parameters are always written, even when empty, so fromXML finds both
            // elements.
            XmlElement e1 = this.getResultType().toXML(e.OwnerDocument, QuararexRelationshipTypes.ResultType.name());
            e.AppendChild(e1);
            XmlElement e2 = this.getParameters().toXML(e.OwnerDocument, QuararexRelationshipTypes.ParameterDefinitions.name());
            e.AppendChild(e2);

            return e;
        }

        /// <summary>
        /// Creates an instance of this class based on a serialized form.
        /// </summary>
        public static ServiceDefinition fromJSON(JObject jsonObject)
        {
            ServiceDefinition retVal = new ServiceDefinition();
            SerializationUtilities.readNameFromJSON(jsonObject, retVal);
            SerializationUtilities.readCategoryFromJSON(jsonObject, retVal);

            // A missing resultType leaves the default result of base type NOTHING; a present value
            // that is not an object makes the cast throw.
            JObject e1 = (JObject)jsonObject["resultType"];
            if (e1 != null)
            {
                FieldDefinition type = FieldDefinition.fromJSON(e1);
                retVal.setResultType(type);
            }

            // A missing parameterDefinitions leaves the empty parameter collection from
            // construction.
            JObject e2 = (JObject)jsonObject["parameterDefinitions"];
            if (e2 != null)
            {
                FieldDefinitionCollection fields = FieldDefinitionCollection.fromJSON(e2);
                retVal.setParameters(fields);
            }

            // As with XML, aspects are read after the result type so they use its final base type.
            SerializationUtilities.readAspectsFromJSON(jsonObject, retVal, retVal.getResultType().getBaseType());
            return retVal;
        }

        /// <summary>
        /// Generates a serialized representation of this instance.
        /// </summary>
        public JObject toJSON()
        {
            JObject result = JSONUtilities.createJSON();
            SerializationUtilities.writeNameToJSON(result, this);
            SerializationUtilities.writeCategoryToJSON(result, this);
            // The open, private and local-only flags, source name and source type are not written
            // here, so they fall back to their defaults after a round trip through fromJSON.
            SerializationUtilities.writeAspectsToJSON(result, this);
            JObject e1 = this.getResultType().toJSON();
            result.Add("resultType", e1);
            JObject e2 = this.getParameters().toJSON();
            result.Add("parameterDefinitions", e2);

            return result;
        }


        //create infotables
        /// <summary>
        /// Creates an InfoTable that is compatible with the ServiceDefinition type.
        /// </summary>
        public static InfoTable createInfoTable()
        {
            // Column names match the keys added by toValueCollection, so rows from it fit this
            // table.
            InfoTable t = new InfoTable();
            t.addField(new FieldDefinition("name", BaseTypes.STRING));
            t.addField(new FieldDefinition("description", BaseTypes.STRING));
            t.addField(new FieldDefinition("aspects", BaseTypes.INFOTABLE));

            t.addField(new FieldDefinition("sourceName", BaseTypes.STRING));
            t.addField(new FieldDefinition("sourceType", BaseTypes.STRING));
            t.addField(new FieldDefinition("category", BaseTypes.STRING));
            t.addField(new FieldDefinition("resultType", BaseTypes.INFOTABLE));
            t.addField(new FieldDefinition("parameterDefinitions", BaseTypes.INFOTABLE));

            return t;
        }

        /// <summary>
        /// Converts to a value collection.
        /// </summary>
        public override ValueCollection toValueCollection()
        {
            // The base collection supplies name and description; the keys added here must match
            // the columns of createInfoTable.
            ValueCollection vc = base.toValueCollection();
            vc.Add("aspects", new InfoTablePrimitive(getAspects().toInfoTable()));
            vc.Add("sourceName", new StringPrimitive(getSourceName()));
            vc.Add("sourceType", new StringPrimitive(getSourceType().name()));
            vc.Add("category", new StringPrimitive(getCategory()));
            vc.Add("resultType", new InfoTablePrimitive(MetadataUtilities.createInfoTable(getResultType())));
            vc.Add("parameterDefinitions", new InfoTablePrimitive(MetadataUtilities.createInfoTable(getParameters())));
            return vc;
        }
    }
}
