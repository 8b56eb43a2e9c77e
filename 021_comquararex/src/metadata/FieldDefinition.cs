/*
 * Defines one column of an infotable: a name and description from NamedObject, a base type, an
 * ordinal, a collection of aspects and an optional locally held data shape. Most flags (hidden,
 * required, primary key, nullable, deleted and others) are not stored as fields but read from
 * boolean aspects, and several of them apply only when the base type is INFOTABLE. clone makes a
 * deep copy that includes the local data shape. The XML and JSON methods convert name, base type,
 * ordinal and aspects in both directions, setting the base type before the aspects are read.
 */
using System;
using System.Linq;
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
    /// <summary>
    /// A class that represents a field in an infotable.
    /// </summary>
    public class FieldDefinition : NamedObject, IAspectContainer, ICloneable
    {
        protected BaseTypes _baseType = BaseTypes.STRING;
        /// <summary>
        /// Ordinal defaults to 0, which the parsers also fall back to when the stored value cannot
        /// be read.
        /// </summary>
        protected int _ordinal = 0;

        protected AspectCollection _aspects = new AspectCollection();

        /// <summary>
        /// Only clone and hasDataShape read this; the XML and JSON writers leave it out.
        /// </summary>
        protected DataShapeDefinition _localDataShape = null;

        public FieldDefinition() { /* default constructor */ }

        public FieldDefinition(string name, string description) : base(name, description) { /* empty constructor */ }

        public FieldDefinition(string name, string description, BaseTypes baseType)
            : base(name, description)
        {
            _baseType = baseType;
        }

        /// <summary>
        /// Uses the name as the description as well.
        /// </summary>
        public FieldDefinition(string name, BaseTypes baseType, AspectCollection aspects)
            : base(name, name)
        {
            _baseType = baseType;
            _aspects = aspects;
        }

        public FieldDefinition(string name, string description, BaseTypes baseType, AspectCollection aspects)
            : base(name, description)
        {
            _baseType = baseType;
            _aspects = aspects;
        }

        public FieldDefinition(string name, BaseTypes baseType)
            : base(name, name)
        {
            _baseType = baseType;
        }

        public BaseTypes getBaseType()
        {
            return _baseType;
        }

        public void setBaseType(BaseTypes value)
        {
            _baseType = value;
        }

        public int getOrdinal()
        {
            return _ordinal;
        }

        public void setOrdinal(int value)
        {
            _ordinal = value;
        }

        public bool isHidden()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISHIDDEN);
        }

        public bool isRequired()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISREQUIRED);
        }

        public bool isEntityDataShape()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISENTITYDATASHAPE);
        }

        public bool isPrimaryKey() {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISPRIMARYKEY);
        }

        /// <summary>
        /// hasDefaultValue below treats a null from this same lookup as meaning there is no
        /// default.
        /// </summary>
        public IPrimitiveType getDefaultValue() {
            return _aspects.get(Aspects.ASPECT_DEFAULTVALUE);
    
        }

        public bool hasDefaultValue() {
            return _aspects.get(Aspects.ASPECT_DEFAULTVALUE) != null;
        }



        public void setAspects(AspectCollection value)
        {
            _aspects = value;
        }


        public AspectCollection getAspects()
        {
            return _aspects;
        }

        public DataShapeDefinition getLocalDataShape()
        {
            return _localDataShape;
        }

        public void setLocalDataShape(DataShapeDefinition value)
        {
            _localDataShape = value;
        }

        /// <summary>
        /// Both the key sequences and the values must agree. SequenceEqual compares keys in
        /// enumeration order, so the same keys listed in a different order give false before
        /// matches is ever called.
        /// </summary>
        public bool aspectsMatch(AspectCollection aspects)
        {
            bool match = false;

            if (getAspects().Keys.SequenceEqual(aspects.Keys))
            {
                if (getAspects().matches(aspects)) match = true;
            }

            return match;
        }



        /// <summary>
        /// Builds an INFOTABLE field that refers to a shape by name through the data shape aspect;
        /// no local data shape is set.
        /// </summary>
        public static FieldDefinition createInfoTableFieldDefinition(string name, string description, string dataShape)
        {
            FieldDefinition field = new FieldDefinition(name, description, BaseTypes.INFOTABLE);
            field.getAspects().Add(Aspects.ASPECT_DATASHAPE, new StringPrimitive(dataShape));

            return field;
        }


        /// <summary>
        /// Copies the aspects with their own Clone and the local data shape with
        /// DataShapeDefinition.clone, which clones each of its fields in turn, so nested shapes are
        /// copied at every level.
        /// </summary>
        public FieldDefinition clone()
        {
            FieldDefinition field = new FieldDefinition(getName(), getDescription());
            field.setBaseType(getBaseType());
            field.setOrdinal(getOrdinal());
            field.setAspects((AspectCollection)_aspects.Clone());

            if (getLocalDataShape() != null) {
                field.setLocalDataShape(getLocalDataShape().clone());
            }
            return field;
        }

        public object Clone()
        {
            return clone();
        }

        /// <summary>
        /// True only for INFOTABLE fields that have either a data shape name aspect or a local data
        /// shape. An INFOTABLE field with neither, or a field of any other base type, gives false.
        /// </summary>
        public bool hasDataShape() {
            if (getBaseType() == BaseTypes.INFOTABLE) {
                if (getAspects().getStringAspect(Aspects.ASPECT_DATASHAPE) != null) {
                    return true;
                } else if (getLocalDataShape() != null) {
                    return true;
                } else {
                    return false;
                }
            }
            return false;
        }

        public bool isStreamEntry() {
            if (getBaseType() == BaseTypes.INFOTABLE) {
                return getAspects().getBooleanAspect(Aspects.ASPECT_ISSTREAMENTRY);
            } else {
                return false;
            }
        }

        public bool isNullable() {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISNULLABLE);
        }

        public bool isDeleted() {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISDELETED);
        }

        /// <summary>
        /// Records the flag as a boolean aspect, which isDeleted reads back.
        /// </summary>
        public void setDeleted(bool value) {
            getAspects().Add(Aspects.ASPECT_ISDELETED, new BooleanPrimitive(value));
        }

        public bool isDataTableEntry() {
            if (getBaseType() == BaseTypes.INFOTABLE) {
                return getAspects().getBooleanAspect(Aspects.ASPECT_ISDATATABLEENTRY);
            } else {
                return false;
            }
        }

        /// <summary>
        /// Non-INFOTABLE fields return null even when a data shape aspect is present.
        /// </summary>
        public string getDataShapeName() {
            if (getBaseType() == BaseTypes.INFOTABLE) {
                return getAspects().getStringAspect(Aspects.ASPECT_DATASHAPE);
            } else {
                return null;
            }
        }

        #region Serialization Functions

        public static FieldDefinition fromXML(XmlElement element)
        {
            FieldDefinition fd = new FieldDefinition();

            SerializationUtilities.readNameFromXML(element, fd);

            // Any exception from BaseTypes.valueOf is replaced by one that names the field and the
            // raw text, which is why the name is read first.
            string baseType = element.GetAttribute("baseType");
            try
            {
                fd.setBaseType(BaseTypes.valueOf(baseType));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Base Type for field " + fd.getName() + " [" + baseType + "]");
            }

            string ordinal = element.GetAttribute("ordinal");
            try
            {
                // The ordinal is parsed as a double using the current culture, then converted to
                // an int by Convert.ChangeType, which rounds half to even: "3.7" gives 4 and "2.5"
                // gives 2. An empty or non-numeric attribute lands in the catch and becomes 0.
                fd.setOrdinal((int)Convert.ChangeType(Double.Parse(ordinal), typeof(int)));
            }
            catch (Exception)
            {
                fd.setOrdinal(0);
            }

            // The base type is passed to readAspectsFromXML, so it has to be set before this call.
            SerializationUtilities.readAspectsFromXML(element, fd, fd.getBaseType());
            return fd;
        }


        public XmlElement toXML(XmlDocument doc, string name)
        {

            XmlElement e = doc.CreateElement(name);

            SerializationUtilities.writeNameToXML(e, this);

            e.SetAttribute("baseType", getBaseType().name());
            // The ordinal is written as an integer string, which the double parse in fromXML reads
            // back unchanged.
            e.SetAttribute("ordinal", getOrdinal().ToString());

            SerializationUtilities.writeAspectsToXML(e, this);
            return e;

        }

        public XmlElement toXMLExport(XmlDocument doc, string name)
        {
            return toXML(doc, name);
        }

        public JObject toJSONExport()
        {
            return toJSON();
        }




        public static FieldDefinition fromJSON(Object obj)
        {
            JObject json = (JObject) obj;
            FieldDefinition fd = new FieldDefinition();

            SerializationUtilities.readNameFromJSON(json, fd);

            try
            {
                // A missing ordinal key, or a value that cannot be converted to int, lands in the
                // catch and gives 0.
                fd.setOrdinal(Convert.ToInt32(json.GetValue("ordinal").Value<int>()));
            }
            catch (Exception)
            {
                fd.setOrdinal(0);
            }
            string baseType = json.GetValue("baseType").Value<string>();

            try
            {
                fd.setBaseType(BaseTypes.valueOf(baseType));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Base Type for field " + fd.getName() + " [" + baseType + "]");
            }
            // As in fromXML, the base type is set before the aspect reader that receives it.
            SerializationUtilities.readAspectsFromJSON(json, fd, fd.getBaseType());

            return fd;
        }

        public JObject toJSON()
        {
            JObject json = JSONUtilities.createJSON();

            SerializationUtilities.writeNameToJSON(json, this);


            json.Add("baseType", getBaseType().name());
            json.Add("ordinal", getOrdinal());

            SerializationUtilities.writeAspectsToJSON(json, this);


            return json;



        }

        #endregion Serialization Functions

        /// <summary>
        /// Adds baseType and ordinal to the base values. dataShape is added only when
        /// getDataShapeName returns a non-empty name, which requires an INFOTABLE field carrying
        /// the data shape aspect.
        /// </summary>
        public override ValueCollection toValueCollection()
        {
            ValueCollection vc = base.toValueCollection();
            vc.Add("baseType", new StringPrimitive(getBaseType().name()));
            if (StringUtilities.isNonEmpty(getDataShapeName())) {
                vc.Add("dataShape", new StringPrimitive(getDataShapeName()));
            }
            vc.Add("ordinal", new NumberPrimitive(getOrdinal()));

            return vc;
        }

    }
}
