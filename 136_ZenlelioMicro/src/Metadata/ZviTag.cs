/*
 * Holds one metadata value under an integer id, both kept in private fields that data-contract
 * serialization writes. The value is stored as a plain object, and the typed properties convert it
 * on each read instead of caching it, so Value and its typed views always agree. The readable key
 * comes from a lookup by id. The two clone methods differ only in whether an ICloneable value is
 * cloned or shared.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.Serialization;
 
using Zenlelio.Micro.Utilities;
 
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Typed tag with (int) id.
    /// </summary>
    [DataContract]
    [DebuggerDisplay("{Key}[{Id}]={StringValue}")]
    public class ZviTag
    {
        [DataMember]
        private int id;
        /// <summary>
        /// Untyped payload; the constructors and the Value setter both assign it through SetValue.
        /// </summary>
        [DataMember]
        private object localValue;
 
        #region Constructors
 
        public ZviTag()
        {
 
        }
 
        public ZviTag(int id)
        {
            this.id = id;
        }
 
        public ZviTag(ZviTagIds id)
        {
            this.id = (int)id;
        }
 
        public ZviTag(int id, object value)
        {
            this.id = id;
            this.SetValue(value);
        }
 
        public ZviTag(ZviTagIds id, object value)
        {
            this.id = (int)id;
            this.SetValue(value);
        }
 
        #endregion
 
        #region Properties
 
        public int Id
        {
            get { return this.id; }
        }
 
        public object Value
        {
            get { return this.localValue; }
            set { this.SetValue(value); }
        }
 
        public int Int32Value
        {
            get { return ObjectToConverters.ObjectToInt(this.localValue); }
        }
 
        public string StringValue
        {
            get { return ObjectToConverters.ObjectToString(this.localValue); }
        }
 
        public double DoubleValue
        {
            get { return ObjectToConverters.ObjectToDouble(this.localValue, true); }
        }
 
        public DateTime DateTimeValue
        {
            get
            {
                DateTime result;
                // A stored DateTime is returned as is, and a string is parsed in round-trip format
                // with the current time passed as the default. Any other type, or null, yields the
                // current time, so two reads can return different results.
                if (this.localValue is DateTime)
                {
                    result = (DateTime)this.localValue;
                }
                else
                {
                    if (this.localValue is string)
                    {
                        DateTime d = PropertyConverter.GetDateTimeFromRoundTripFormatString(this.localValue.ToString(), DateTime.Now);
                        result = d;
                    }
                    else
                    {
                        result = DateTime.Now;
                    }
                }
                return result;
            }
        }
 
        public string Key
        {
            // Resolved on every read from the id through the shared ZviTagKeys instance.
            get { return ZviTagKeys.Instance.KeyFromId(this.id); }
        }
 
        #endregion
 
        #region Methods
 
        public ZviTag ShallowClone()
        {
            return new ZviTag(this.id, this.localValue);
        }
 
        /// <summary>
        /// Creates a deep clone of this tag.
        /// </summary>
        /// <returns>Returns an clone of this tag.</returns>
        public ZviTag Clone()
        {
            // Only values implementing ICloneable are copied; any other reference value is shared
            // with the new tag.
            return new ZviTag(this.id, this.localValue is ICloneable ? ((ICloneable)this.localValue).Clone() : this.localValue);
        }
 
        public override string ToString()
        {
            return this.StringValue;
        }
 
        #endregion
 
        #region Helpers
 
        private void SetValue(object value)
        {
            this.localValue = value;
        }
 
        #endregion
    }    
}
