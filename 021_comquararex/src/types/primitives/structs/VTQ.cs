using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using com.quararex.types.collections;
using com.quararex.metadata;
using com.quararex.common.utils;
using Newtonsoft.Json.Linq;
using com.quararex.types.constants;


//=============================================================
// Value Time Quality Triplet
//=============================================================

namespace com.quararex.types.primitives.structs
{
	/// <summary>
	/// A value paired with its timestamp and quality flag.
	/// </summary>
	public class VTQ : System.ICloneable
	{
		//PROPERTIES
		/** value operations **/
		public static readonly string VALUE = "value";
		/** datetime operations **/
		public static readonly string TIME = "time";
		/** quality status operations **/
		public static readonly string QUALITY = "quality";
		
		//CLASS VARIABLES
		/** value of this VTQ **/
		protected IPrimitiveType _value = null;
		/** time (in UTC) of this VTQ **/
		protected DateTime _time;
		/** quality status of this VTQ **/
		protected QualityStatus _quality = QualityStatus.UNKNOWN;

		//CONSTRUCTOR DEFINITIONS
		/**
		 * Creates this VTQ
		 */
		public VTQ() {}
		
		/**
		 * Creates a typed VTQ
		 * @param baseType the basetype
		 */
		public VTQ(BaseTypes baseType)
		{
			_value = BaseTypes.GetDefault(baseType);
		}
		
		/**
		 * Creates this VTQ with the specified value
		 * @param value the value of this VTQ
		 */
		public VTQ(IPrimitiveType value)
		{
			_value = value;
			_time = DateTime.UtcNow;
			_quality = QualityStatus.GOOD;
		}
		
		/**
		 * Creates this VTQ
		 * @param value the value
		 * @param time the datetime
		 * @param quality the quality of the value
		 */
		public VTQ(IPrimitiveType value, DateTime time, QualityStatus quality)
		{
			_value = value;
			_time = time;
			// A null quality is stored as GOOD, so the quality field itself is never null after
			// this point.
			if(quality == null)
			{
				_quality = QualityStatus.GOOD;
			}
			else
			{
				_quality = quality;
			}
		}
		
		/**
		 * Sets the value, time, and quality of this VTQ
		 * @param vtqValue the VTQ
		 */
		public void setVTQ(VTQ vtqValue)
		{
			setValue(vtqValue.getValue());
			setQuality(vtqValue.getQuality());
			setTime(vtqValue.getTime());
		}
		
		// <summary>
		/// Gets the value of this VTQ
		/// </summary>
		/// <returns>value</returns>
		public IPrimitiveType getValue()
		{
			return _value;
		}

		// <summary>
		/// Sets the value of this VTQ
		/// </summary>
		/// <param name="value">value</param>
		public void setValue(IPrimitiveType value)
		{
			_value = value;
		}
		
		// <summary>
		/// Sets the quality status of this VTQ
		/// </summary>
		/// <param name="quality">quality status</param>
		public void setQuality(QualityStatus quality)
		{
			if(quality == null)
			{
				_quality = QualityStatus.GOOD;
			}
			else
			{
				_quality = quality;
			}			
		}
		
		// <summary>
		/// Gets the quality status of this VTQ.
		/// </summary>
		/// <returns>quality status</returns>
		public QualityStatus getQuality()
		{
			return _quality;
		}
		
		// <summary>
		/// Sets the time (in UTC) of this VTQ
		/// </summary>
		/// <param name="time">time</param>
		public void setTime(DateTime time)
		{
			_time = time;
		}

		// <summary>
		/// Gets the time (in UTC) of this VTQ
		/// </summary>
		/// <returns>time</returns>
		public DateTime getTime()
		{
			return _time;
		}

		/**
		 * Returns a ValueCollection version of this VTQ.
		 * 
		 * @return VTQ
		 */
		public ValueCollection toValueCollection()
		{
			ValueCollection row = new ValueCollection();
			if(_value!=null)
			{
				row.Add(VALUE, _value.Clone()); //clone so sethas/modified is accurate
			}
			row.Add(QUALITY, new StringPrimitive(_quality.name()));
			row.Add(TIME, new DatetimePrimitive(_time));
			return row;
		}
		
		/**
		 * Returns an InfoTable version of this VTQ
		 * 
		 * @return InfoTable
		 */
		public InfoTable toInfoTable()
		{
			InfoTable t = new InfoTable();
			if(_value!=null)
			{
				t.addField(new FieldDefinition(VALUE, _value.getBaseType()));
			}
			t.addField(new FieldDefinition(QUALITY, BaseTypes.STRING));
			t.addField(new FieldDefinition(TIME, BaseTypes.DATETIME));
			t.addRow(toValueCollection());
			return t;
		}

		// <summary>
		/// Returns the result of this VTQ compared with another
		/// object.
		/// </summary>
		/// <param name="value">list</param>
		public int CompareTo(Object value)
		{
			return compare(this, (VTQ)value);
		}
		
        /**
         * Compares two VTQ's by time, then quality, then value.
         * 
         * @param v1 the first VTQ
         * @param v2 the second VTQ
         * @return comparison result
         */
        public int compare(VTQ v1, VTQ v2)
        {
                int result = v1.getTime().CompareTo(v2.getTime());
                if(result == 0)
                {
                	result = v1.getQuality().CompareTo(v2.getQuality());
                }
                if(result == 0)
                {
                	result = v1.getValue().CompareTo(v2.getValue());
                }
                
                return result; 
        }
		
        /**
         * Creates a VTQ from a given map.
         * 
         * @param props the map representation of a VTQ
         * @return VTQ
         * @throws Exception
         */
		public static VTQ fromMapTyped(BaseTypes baseType, Dictionary<String, Object> props)
		{
			VTQ v = new VTQ();
			// An absent value key leaves the value unset; absent time or quality keys use
			// the defaults below.
			if(props.ContainsKey(VTQ.VALUE))
			{
				v.setValue(BaseTypes.ConvertToPrimitive(props[VTQ.VALUE], baseType));
			}

			if(props.ContainsKey(TIME) && props[TIME] != null)
			{
				v.setTime(DateUtilities.ToDateTime((long)props[TIME]));
			}
			else
			{
				v.setTime(DateTime.UtcNow);
			}
			
			if(props.ContainsKey(QUALITY) && props[QUALITY]!=null)
			{
				try
				{
					v.setQuality(QualityStatus.valueOf((String)props[QUALITY]));
				}
				catch (Exception)
				{
					v.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else
			{
				v.setQuality(QualityStatus.GOOD);
			}
			return v;
		}
		
        /**
         * Creates a JSON object from a given VTQ.
         * 
         * @param vtq the VTQ
         * @return JSON representation of the VTQ
         * @throws Exception
         */
		public static JObject toJSON(VTQ vtq)
		{
			JObject jsonObject = JSONUtilities.createJSON();
			jsonObject.Add(VALUE, vtq.getValue().getJSONSerializedValue());
			jsonObject.Add(VTQ.QUALITY, vtq.getQuality().name());
			jsonObject.Add(TIME, DateUtilities.ToJavaTime(vtq.getTime()));
			return jsonObject;
		}
		
	/**
	 * Creates a VTQ from a given JSON object.
	 * 
	 * @param jsonObject the JSON representation of a VTQ
	 * @return VTQ
	 * @throws Exception
	 */
		public static VTQ fromJSONTyped(BaseTypes baseType, JObject jsonObject)
		{
			VTQ vtq = new VTQ();
			vtq.setValue(BaseTypes.ConvertToPrimitive(jsonObject[VALUE], baseType));

			if(jsonObject[TIME] != null)
			{
				vtq.setTime(DateUtilities.ToDateTime(jsonObject.Value<Int64>(TIME)));
			}
			else
			{
				vtq.setTime(DateTime.UtcNow);
			}
			
			if(jsonObject[QUALITY]!=null)
			{
				try
				{
					vtq.setQuality( QualityStatus.valueOf(jsonObject.Value<String>(QUALITY)));
				}
				catch (Exception)
				{
					vtq.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else
			{
				vtq.setQuality(QualityStatus.GOOD);
			}
			return vtq;
		}

	/**
	 * Creates a VTQ from a given XML DOM element.
	 * 
	 * @param eValue the XML DOM element of a VTQ
	 * @return VTQ
	 * @throws Exception
	 */
		public static VTQ fromXMLTyped(BaseTypes baseType, XmlElement eValue)
		{
			VTQ vtq = new VTQ();
			
			//parse value
			try
			{
				IPrimitiveType primitive = BaseTypes.ConvertXMLToPrimitive(eValue, baseType);
				vtq.setValue(primitive);
			}
			catch (Exception)
			{
				throw new Exception("Invalid Property Value Provided");
			}
				
			//parse time and quality
			String sQualityStatus = eValue.GetAttribute(VTQ.QUALITY);
			String sTime = eValue.GetAttribute(VTQ.TIME);
			
			//assuming no time attribute means the current time
			if (StringUtilities.isNonEmpty(sTime))
			{
				try
				{
					vtq.setTime(DateUtilities.parseDateTime(sTime));
				} catch (Exception)
				{
					vtq.setTime(DateTime.UtcNow);
				}
			}
			else
			{
				vtq.setTime(DateTime.UtcNow);
			}
			
			//assuming no quality attribute means QUAlITY= GOOD, no reason for a "GOOD" to be stored in memory
			if (StringUtilities.isNonEmpty(sQualityStatus) )
			{
				try
				{
					vtq.setQuality(QualityStatus.valueOf(sQualityStatus));
				} catch (Exception)
				{
					vtq.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else
			{
				vtq.setQuality(QualityStatus.GOOD);
			}
			return vtq;
		}	
		
		
		/**
		 * Creates an XML node representation of this VTQ.
		 * 
		 * @param parent parent node
		 * @param name element name
		 * @return formatted XML node
		 * @throws Exception
		 */
		public XmlNode toXMLTyped(XmlElement parent, String name)
		{
			XmlDocument doc = parent.OwnerDocument;
			XmlElement eVTQ = doc.CreateElement(name);
			return eVTQ;
		}
		
		// <summary>
		/// Returns a Map version of this VTQ
		/// </summary>
		/// <returns>VTQ</returns>
		public Dictionary<String,Object> toMap()
		{
			Dictionary<String,Object> valueMap = new Dictionary<String, Object>();
			valueMap.Add(VTQ.VALUE, getValue().getValue());
			valueMap.Add(VTQ.TIME, DateUtilities.ToJavaTime(getTime()));
			valueMap.Add(VTQ.QUALITY, getQuality().name());	
			return valueMap;
		}

		// <summary>
		/// Returns string version of this VTQ
		/// </summary>
		/// <returns>string</returns>
		public override String ToString()
		{
            StringBuilder buff = new StringBuilder();
            buff.Append(getValue().getStringValue());
			buff.Append(",");
			buff.Append(DateUtilities.formatDateTime(getTime()));
			buff.Append(",");
			buff.Append(getQuality().name());
			buff.Append(",");
			return buff.ToString();
		}
		
		// <summary>
		/// The object will be cloned
		/// </summary>
		/// <returns>object</returns>
		public Object Clone()
		{
			VTQ clone = new VTQ();
			clone.setQuality(getQuality());
			clone.setTime(getTime());
			if(getValue()!=null)
			{
				clone.setValue(getValue().Clone());
			}
			return clone;
		}
        /**
         * Creates a VTQ from a given string value.
         * Format : VALUE,DATETIME,QUALITY
         * 
         * @param value the string representation of a VTQ
         * @return VTQ
         * @throws Exception
         */
		public static VTQ fromStringTyped(BaseTypes baseType, String value)
		{
			VTQ vtq = new VTQ();
			if(value!=null)
			{
				String[] parts = value.Split(",".ToCharArray());
				
				if(parts.Length >= 3)
				{
					if(parts[0].Trim().Length > 0)
					{
						try
						{
							vtq.setValue(BaseTypes.ConvertToPrimitive(parts[0], baseType));
						}
						catch (Exception)
						{
							vtq.setValue(null);
						}
					}
					
					if(parts[1].Trim().Length > 0)
					{
						try
						{
							vtq.setTime(DateUtilities.parseDateTime(parts[1]));
						}
						catch (Exception)
						{
							vtq.setTime(DateTime.UtcNow);
						}
					}
					
					if(parts[2].Trim().Length > 0)
					{
						try
						{
							vtq.setQuality(QualityStatus.valueOf(parts[2]));
						}
						catch (Exception)
						{
							vtq.setQuality(QualityStatus.UNKNOWN);
						}
					}
				}
			}
			
			return vtq;
		}
	}
}
