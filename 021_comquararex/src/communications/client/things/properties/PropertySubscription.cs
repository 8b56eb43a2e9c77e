/*
 * Describes how one property is pushed, and indexes such descriptions by property name. A
 * subscription is built either from a threshold and a change-type name, or from a row whose
 * pushThreshold and pushType values feed that same constructor. The row's aspects text is then
 * parsed as a JSON object to fill the tag address, industrial data type, scan rate and read-only
 * flag. PropertySubscriptionCollection is a name-keyed dictionary with thin wrappers over its
 * lookups.
 */
using com.quararex.types.collections;
using com.quararex.types.constants;
using Newtonsoft.Json;
using com.quararex.types.primitives;
using System.Collections.Generic;
using System;

namespace com.quararex.communications.client.things.properties
{
    public class PropertySubscription
    {
        private double _threshold;
        private DataChangeType _type;
        private string _aspects;
        private string _tagAddress;
        private string _industrialDataType;
        private int _scanRate;
        private bool _isreadOnly;
        private ValueCollection _vc;
        

        public PropertySubscription(double threshold, string type)
        {
            _threshold = threshold;
            // Any failure to parse the type name, whatever exception it raises, falls back to
            // DataChangeType.ALWAYS instead of propagating.
            try
            {
                _type = DataChangeType.valueOf(type);
            }
            catch (Exception)
            {
                _type = DataChangeType.ALWAYS;
            }
        }

        /// <summary>
        /// The chained constructor runs first, so the threshold and type are set before the row is
        /// stored and its aspects are parsed.
        /// </summary>
        public PropertySubscription(ValueCollection row)
            : this((double)NumberPrimitive.convertFromObject(row.getValue("pushThreshold")).getTypedValue(), row.getStringValue("pushType"))
        {
            _vc = row;
            string aspectString = row.getStringValue("aspects");
            if(!string.IsNullOrEmpty(aspectString))
            {
                setAspectData(aspectString);
            }
        }

        private void setAspectData(string stringAspects)
        {
            _aspects = (string)stringAspects;
            var jsonResult = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)stringAspects);
            // Keys other than the four below are ignored, and a key absent from the JSON leaves
            // its field at the default: null, 0 or false.
            foreach (KeyValuePair<string, string> aspect in jsonResult)
            {
                if (aspect.Key == "tagAddress")
                {
                    _tagAddress = (string)aspect.Value;
                }
                if (aspect.Key == "industrialDataType")
                {
                    _industrialDataType = (string)aspect.Value;
                }
                if (aspect.Key == "scanRate")
                {
                    // int.Parse throws on a value such as "10.5" or "fast", so a bad scanRate
                    // aborts construction.
                    _scanRate = int.Parse(aspect.Value);
                }
                if (aspect.Key == "isReadOnly")
                {
                    // Only the exact lowercase string "true" sets the flag; "True" or "1" leave it
                    // false.
                    _isreadOnly = aspect.Value == "true" ? true : false;
                }
            }
        }

        public DataChangeType getDataChangeType()
        {
            return _type;
        }

        public double getDataChangeThreshold()
        {
            return _threshold;
        }

         public string getAspects()
        {
            return _aspects;
        }

        public string getTagAddress()
        {
            return _tagAddress;
        }

        public string getIndustrialDataType()
        {
            return _industrialDataType;
        }

        public int getScanRate()
        {
            return _scanRate;
        }

        public bool getIsReadOnly()
        {
            return _isreadOnly;
        }

        /// <summary>
        /// Returns the row passed to the row constructor, or null when the threshold-and-type
        /// constructor was used.
        /// </summary>
        public ValueCollection ToValueCollection()
        {
            return _vc;
        }

    }

    public class PropertySubscriptionCollection : Dictionary<string, PropertySubscription>
    {
        public bool hasSubscription(string name)
        {
            return ContainsKey(name);
        }

         public void addSubscription(string name, PropertySubscription subscription)
        {
            // Dictionary.Add throws ArgumentException if the name is already present, so an
            // existing subscription must be removed first.
            Add(name, subscription);
        }

         public void removeSubscription(string name)
        {
            if (ContainsKey(name))
            {
                Remove(name);
            }
        }

        public PropertySubscription getSubscription(string name)
        {
            // Throws KeyNotFoundException for an unknown name; check hasSubscription first.
            return this[name];
        }
    }
}
