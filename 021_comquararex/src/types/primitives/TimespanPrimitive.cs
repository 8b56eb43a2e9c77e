/*
 * Wraps a Timespan, made of an optional start date, an optional end date and a period string, as a
 * primitive. Text comes from Timespan.ToString and is parsed by Timespan.fromString for XML input.
 * JSON uses either toMap or a writer that omits absent dates. The binary stream form is a fixed
 * sequence of start, end and period, with -1 marking a missing date. The start, end and period
 * accessors pass straight through to the held Timespan, so they change that same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
   public class TimespanPrimitive : PrimitiveBase, IPrimitiveType, IComparable
   {
	   /// <summary>
	   /// Starts as a new Timespan; the constructor and setValue store the caller's instance as
	   /// given.
	   /// </summary>
	   private Timespan _timespan = new Timespan();

	   public TimespanPrimitive() {}
	   public TimespanPrimitive(Timespan timespan) {
		   _timespan = timespan;
	   }

        
        public object getValue()
        {
            return _timespan;
        }

        public Timespan getTypedValue()
        {
            return _timespan;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_timespan);
        }

	   public BaseTypes getBaseType() {
         	return BaseTypes.TIMESPAN;
	    }

        public void setValue(Timespan value)
        {
            _timespan = value;
        }

        public void setValue<T>(T value)
        {
            _timespan = convertValue<Timespan>(value);
        }

	   public Object getSerializedValue() {
		    return getStringValue();
	   }

	   /// <summary>
	   /// Json.NET converts whatever toMap holds, so field values appear as Json.NET serializes
	   /// them, whereas writeToGenerator writes dates as DateUtilities.ToJavaTime numbers.
	   /// </summary>
	   public JToken getJSONSerializedValue() {
		    return JObject.FromObject(_timespan.toMap());
	   }

	   public DateTime? getStart() {
		    return _timespan.getStart();
	   }
	   public void setStart(DateTime value)
       {
		    _timespan.setStart(value);
	    }
	   public DateTime? getEnd() {
		    return _timespan.getEnd();
	   }
	   public void setEnd(DateTime value)
       {
		    _timespan.setEnd(value);
	    }
	   public String getPeriod() {
		    return _timespan.getPeriod();
	   }
	   public void setPeriod(String value)
       {
		    _timespan.setPeriod(value);
	    }

	   /// <summary>
	   /// The argument must be a Timespan; passing a TimespanPrimitive throws InvalidCastException
	   /// from the cast.
	   /// </summary>
	   public int CompareTo(Object value) {
		    return getTypedValue().CompareTo((Timespan)value);
	   }

	   public int compare(TimespanPrimitive v1, TimespanPrimitive v2) {
            return v1.getTypedValue().CompareTo(v2.getTypedValue());
	   }

	   /// <summary>
	   /// Start and end are written only when present, while period is always written, so a span
	   /// with neither date produces an object containing only the period key.
	   /// </summary>
	   public void writeToGenerator(JsonWriter generator){
           generator.WriteStartObject();
           if (_timespan.getStart().HasValue)
           {
               generator.WritePropertyName(Timespan.START);
               generator.WriteValue(DateUtilities.ToJavaTime(_timespan.getStart().Value));
           }
           if (_timespan.getEnd().HasValue)
           {
               generator.WritePropertyName(Timespan.END);
               generator.WriteValue(DateUtilities.ToJavaTime(_timespan.getEnd().Value));
           }
           generator.WritePropertyName(Timespan.PERIOD);
           generator.WriteValue(_timespan.getPeriod());
           generator.WriteEndObject();
	   }

	   /// <summary>
	   /// The dictionary check matches Dictionary&lt;String, Object&gt; exactly; other dictionary
	   /// types fall through to the conversion exception, whose null return is reached only if that
	   /// call does not throw.
	   /// </summary>
	   public static TimespanPrimitive convertFromObject(Object data) {
		    if (data is Timespan) {
			    return new TimespanPrimitive((Timespan)data);
		    } else if (data is String) {
			    return new TimespanPrimitive(Timespan.fromString((String)data));
		    } else if (data is Dictionary<String, Object>) {
			    return new TimespanPrimitive(Timespan.fromMap((Dictionary<String, Object>)data));
		    } else if (data is JObject) {
			    return new TimespanPrimitive(Timespan.fromJSON((JObject)data));
		    } else if (data is XmlDocument) {
			    return convertFromXML(((XmlDocument)data).DocumentElement);
		    } else {
			    BaseTypes.generateConversionException(data, BaseTypes.TIMESPAN);
		    }return null;
	    }

	    /// <summary>
	    /// Builds a fresh Timespan field by field instead of sharing the reference, so changing the
	    /// clone's dates or period leaves this instance untouched; absent dates stay absent on the
	    /// copy.
	    /// </summary>
	    public IPrimitiveType Clone() {
		    TimespanPrimitive value = new TimespanPrimitive();
		    if (this.getStart().HasValue) {
			    value.setStart(this.getStart().Value);
		    }
		    if (this.getEnd().HasValue) {
			    value.setEnd(this.getEnd().Value);
		    }
		    value.setPeriod(this.getPeriod());
		    return value;
	    }

	    public static TimespanPrimitive convertFromXML(XmlElement content) {
            return new TimespanPrimitive(Timespan.fromString(XMLUtilities.getNodeValue(content)));
	    }

	    public String getStringValue() {
		    return _timespan.ToString();
	    }

	    public XmlNode convertToXML(XmlElement parent) {
		    return parent.OwnerDocument.CreateTextNode(getStringValue());
	    }

	    public static TimespanPrimitive readFromStream(Stream dis) {
            Timespan timespan = new Timespan();
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            // -1 marks an absent date. A present value is read as milliseconds since the Unix
            // epoch, matching the DateUtilities.ToJavaTime values written by writeToStream.
            long date = reader.ReadInt64();
            if (date != -1) {
                timespan.setStart(DateUtilities.ToDateTime(date));
            }
            date = reader.ReadInt64();
            if (date != -1) {
                timespan.setEnd(DateUtilities.ToDateTime(date));
            }
            // Period is read last, matching the start, end, period order that writeToStream uses.
            timespan.setPeriod(reader.ReadString());
            return new TimespanPrimitive(timespan);
        }

	    /// <summary>
	    /// Field order must stay in step with readFromStream: start, end, then period, each date as
	    /// an Int64 milliseconds value or -1L when absent.
	    /// </summary>
	    public void writeToStream(Stream dos){
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            if (!getTypedValue().getStart().HasValue)
            {
                writer.Write(-1L);
            }
            else
            {
                writer.Write(DateUtilities.ToJavaTime(getTypedValue().getStart().Value));
            }
            if (!getTypedValue().getEnd().HasValue)
            {
                writer.Write(-1L);
            }
            else
            {
                writer.Write(DateUtilities.ToJavaTime(getTypedValue().getEnd().Value));
            }
            writer.Write(getTypedValue().getPeriod());
	    }
   }
}
