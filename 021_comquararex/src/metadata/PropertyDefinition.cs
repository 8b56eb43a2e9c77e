/*
 * Extends a field definition into the definition of an entity property. It adds a category, a
 * local-only flag and a source name and type, and it reads persistence, read-only, cache time,
 * data-change and expression settings from the aspect collection. Its own XML and JSON readers and
 * writers also carry the category; they hide rather than override the FieldDefinition versions, so
 * the static type of the reference decides which one runs. createInfoTable defines the columns of
 * a property listing and toValueCollection fills one row for it.
 */
using System;
using System.Xml;

using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;

using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    public class PropertyDefinition : FieldDefinition, ICategorizedObject, ICloneable
    {
        protected bool _isLocalOnly = false;
        protected string _sourceName = "";  // Provides us with a default (useful in clone())
        protected RelationshipTypes.QuararexRelationshipTypes _sourceType = RelationshipTypes.QuararexRelationshipTypes.Unknown; // Provides us with a default (useful in clone())
        protected string _category = "";

        public PropertyDefinition() { /* default constructor */ }

        public PropertyDefinition(string name, string description) : base(name, description) { /* empty constructor */ }

        public PropertyDefinition(string name, string description, BaseTypes baseType)
            : base(name, description, baseType)
        {
            /* empty constructor */
        }

        public string getCategory()
        {
            return _category;
        }

        public void setCategory(string category)
        {
            _category = category;
        }

        public bool isPersistent()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISPERSISTENT);
        }

        public bool isBuiltIn()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISBUILTIN);

        }

        public bool isReadOnly()
        {
            return getAspects().getBooleanAspect(Aspects.ASPECT_ISREADONLY);
        }

        /// <summary>
        /// Passes the nullable aspect lookup through unchanged, so callers get null whenever
        /// getIntegerAspect finds no value.
        /// </summary>
        public int? getCacheTime()
        {
            return getAspects().getIntegerAspect(Aspects.ASPECT_CACHETIME);
        }

        /// <summary>
        /// A missing aspect, or any exception from DataChangeType.valueOf, falls back to VALUE
        /// instead of failing.
        /// </summary>
        public DataChangeType getDataChangeType() {
            string type = getAspects().getStringAspect(Aspects.ASPECT_DATACHANGETYPE);
            try {
                return DataChangeType.valueOf(type);
            } catch (Exception) {
                return DataChangeType.VALUE;
            }
        }

        /// <summary>
        /// A missing threshold counts as 0.
        /// </summary>
        public double getDataChangeThreshold() {
            double? threshold = getAspects().getDoubleAspect(Aspects.ASPECT_DATACHANGETHRESHOLD);
            if (threshold == null) {
                threshold = 0;
            }
            return (double) threshold;
        }

        public string getExpression() {
            return getAspects().getStringAspect(Aspects.ASPECT_EXPRESSION);
        }

        /// <summary>
        /// Copies name, description, base type, a clone of the aspects, the category and the
        /// local-only flag; every other member keeps its constructor default. Because the class
        /// lists ICloneable again, ICloneable.Clone on a property runs this method, while the
        /// inherited lowercase clone() still builds a plain FieldDefinition.
        /// </summary>
        public Object Clone()
        {
            PropertyDefinition pd = new PropertyDefinition(getName(), getDescription());
            pd.setBaseType(getBaseType());
            pd.setAspects((AspectCollection)_aspects.Clone());
            pd.setCategory(getCategory());
            pd.setLocalOnly(isLocalOnly());
            return pd;
        }

        public RelationshipTypes.QuararexRelationshipTypes getSourceType()
        {
            return _sourceType;
        }

        public void setSourceType(RelationshipTypes.QuararexRelationshipTypes value)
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

        public bool isLocalOnly()
        {
            return _isLocalOnly;
        }

        public void setLocalOnly(bool value)
        {
            _isLocalOnly = value;
        }

        #region Serialization Functions

        /// <summary>
        /// Unlike FieldDefinition.fromXML, this also reads the category. Being a static new method,
        /// it runs only when called through PropertyDefinition.
        /// </summary>
        public static new PropertyDefinition fromXML(XmlElement element)
        {
            PropertyDefinition pd = new PropertyDefinition();

            SerializationUtilities.readNameFromXML(element, pd);
            SerializationUtilities.readCategoryFromXML(element, pd);

            string baseType = element.GetAttribute("baseType");
            try
            {
                pd.setBaseType(BaseTypes.valueOf(baseType));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Base Type for parameter " + pd.getName() + " [" + baseType + "]");
            }

            string ordinal = element.GetAttribute("ordinal");
            try
            {
                // Here the double is cast to int, which truncates toward zero: "3.7" gives 3,
                // whereas FieldDefinition.fromXML rounds it to 4. Empty or non-numeric text gives
                // 0.
                pd.setOrdinal((int)Double.Parse(ordinal));
            }
            catch (Exception)
            {
                pd.setOrdinal(0);
            }

            // The base type must already be set, because the aspect reader receives it.
            SerializationUtilities.readAspectsFromXML(element, pd, pd.getBaseType());

            return pd;

        }


        /// <summary>
        /// This method is not virtual and hides FieldDefinition.toXML, so the category is written
        /// only when it is called through a PropertyDefinition-typed reference.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement e = doc.CreateElement(name);

            SerializationUtilities.writeNameToXML(e, this);
            SerializationUtilities.writeCategoryToXML(e, this);
            SerializationUtilities.writeAspectsToXML(e, this);

            e.SetAttribute("baseType", getBaseType().name());
            e.SetAttribute("ordinal", getOrdinal().ToString());

            return e;

        }

        public static new PropertyDefinition fromJSON(JObject jsonObject)
        {
            PropertyDefinition pd = new PropertyDefinition();

            SerializationUtilities.readNameFromJSON(jsonObject, pd);
            SerializationUtilities.readCategoryFromJSON(jsonObject, pd);

            try
            {
                int ordinal = 0;
                JToken valueObj;
                // A missing ordinal key leaves 0. A token that is not a JValue, or a value
                // Convert.ToInt32 cannot handle, throws; both are caught and give 0. A JSON value
                // of 3.7 goes through Convert.ToInt32 and rounds to 4.
                if (jsonObject.TryGetValue("ordinal", out valueObj)) {
                    ordinal = Convert.ToInt32(((JValue) valueObj).Value);
                }
                pd.setOrdinal(ordinal);
            }
            catch (Exception)
            {
                pd.setOrdinal(0);
            }

            // The cast to JValue and the cast of its value to string sit outside the try, so only
            // a name that valueOf rejects gets the message naming the parameter.
            string baseType = (string) ((JValue)jsonObject.GetValue("baseType")).Value;
            try
            {
                pd.setBaseType(BaseTypes.valueOf(baseType));
            }
            catch (Exception)
            {
                throw new Exception("Invalid Base Type for parameter " + pd.getName() + " [" + baseType + "]");
            }

            SerializationUtilities.readAspectsFromJSON(jsonObject, pd, pd.getBaseType());

            return pd;
        }

        public JObject toJSON()
        {

            JObject json = JSONUtilities.createJSON();

            SerializationUtilities.writeNameToJSON(json, this);
            SerializationUtilities.writeCategoryToJSON(json, this);
            SerializationUtilities.writeAspectsToJSON(json, this);

            json.Add("baseType", getBaseType().name());
            json.Add("ordinal", getOrdinal());

            return json;
        }

        #endregion Serialization Functions

        /// <summary>
        /// Ten columns; isPersistent and isReadOnly are computed from aspects rather than stored as
        /// fields.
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
            infoTable.addField(new FieldDefinition("baseType", BaseTypes.BASETYPENAME));
            infoTable.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));
            infoTable.addField(new FieldDefinition("isPersistent", BaseTypes.BOOLEAN));
            infoTable.addField(new FieldDefinition("isReadOnly", BaseTypes.BOOLEAN));

            return infoTable;
        }

        /// <summary>
        /// Adds the property columns on top of FieldDefinition's values. It overrides that method,
        /// so a caller holding a NamedObject reference gets the property columns as well.
        /// </summary>
        public override ValueCollection toValueCollection()
        {
            ValueCollection vc = base.toValueCollection();
            // Aspects are nested as an infotable, and isPersistent and isReadOnly are evaluated
            // from the aspect collection at call time.
            vc.Add("aspects", new InfoTablePrimitive(getAspects().toInfoTable()));
            vc.Add("sourceName", new StringPrimitive(getSourceName()));
            vc.Add("sourceType", new StringPrimitive(getSourceType().name()));
            vc.Add("category", new StringPrimitive(getCategory()));
            vc.Add("baseType", new StringPrimitive(getBaseType().name()));
            vc.Add("ordinal", new IntegerPrimitive(getOrdinal()));
            vc.Add("isPersistent", new BooleanPrimitive(isPersistent()));
            vc.Add("isReadOnly", new BooleanPrimitive(isReadOnly()));

            return vc;
        }

    }
}
