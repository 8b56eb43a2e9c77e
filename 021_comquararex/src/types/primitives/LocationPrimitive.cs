/*
 * Wraps a Location holding latitude, longitude and elevation, and converts it to and from strings,
 * JSON, dictionaries, XML text and Location's own binary form. Most conversions are delegated to
 * Location's methods. This class adds a JsonWriter path that writes the three coordinates as one
 * object, and a Clone that copies them one by one. Strings, getSerializedValue, ToString and XML
 * all use Location.ToString, and convertFromXML hands that text to Location.fromString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.types.primitives.structs;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// This class contains methdos for creating and manipulating a QuaraRex Location type.
    /// </summary>
	public class LocationPrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
        /// <summary>
        /// Starts as a new Location, which the coordinate constructors then fill in place.
        /// </summary>
        private Location _location = new Location();

		public LocationPrimitive()
		{
		}

		public LocationPrimitive(Location location)
		{
			_location = location;
		}

		public LocationPrimitive(double latitude, double longitude, double elevation)
		{
			// Sets the fields on the Location created by the field initializer rather than
			// building a new one.
			_location.setLatitude(latitude);
			_location.setLongitude(longitude);
			_location.setElevation(elevation);
		}

		public LocationPrimitive(double latitude, double longitude, double elevation, String units, double heading, double speed)
		{
			_location.setLatitude(latitude);
			_location.setLongitude(longitude);
			_location.setElevation(elevation);
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.LOCATION;
		}

		public object getSerializedValue()
		{
			return _location.ToString();
		}

		public JToken getJSONSerializedValue()
		{
			return _location.toJSON();
		}

		public void writeToGenerator(JsonWriter generator)
		{
			// Writes the three coordinates under Location's property-name constants, in the order
			// latitude, longitude, elevation, without calling toJSON.
			generator.WriteStartObject();
			generator.WritePropertyName(Location.LATITUDE);
			generator.WriteValue(getTypedValue().getLatitude());
			generator.WritePropertyName(Location.LONGITUDE);
			generator.WriteValue(getTypedValue().getLongitude());
			generator.WritePropertyName(Location.ELEVATION);
			generator.WriteValue(getTypedValue().getElevation());
			generator.WriteEndObject();
		}

		public object getValue()
		{
			return _location;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public Location getTypedValue()
		{
			return _location;
		}
		

		public T getValue<T>()
		{
			return convertValue<T>(_location);
		}


		public int CompareTo(object value)
		{
			// Ordering comes from Location.CompareTo; the argument must be a Location, not a
			// LocationPrimitive, and other types fail the cast.
			return getTypedValue().CompareTo((Location) value);
		}

		public int compare(LocationPrimitive v1, LocationPrimitive v2)
		{
			return v1.getTypedValue().CompareTo(v2.getTypedValue());
		}

		public override String ToString()
		{
			return _location.ToString();
		}

		public new IPrimitiveType Clone()
		{
			// Copies each coordinate into the new instance's own Location, so the clone shares no
			// Location with the original; only these three values are carried over.
			var tmpPrim = new LocationPrimitive();
            tmpPrim.getTypedValue().setLongitude((double) getTypedValue().getLongitude());
            tmpPrim.getTypedValue().setLatitude((double) getTypedValue().getLatitude());
            tmpPrim.getTypedValue().setElevation((double) getTypedValue().getElevation());
			return tmpPrim;
		}

		public new static LocationPrimitive convertFromObject(Object data)
		{			
			// Checks string first, then Location, JObject and a string-keyed dictionary, handing
			// each to the matching Location factory.
			if (data is String)
			{
				return new LocationPrimitive(Location.fromString((string) data));
			}
			else if (data is Location)
			{
				return new LocationPrimitive((Location) data);
			}
			else if (data is JObject)
			{
				return new LocationPrimitive(Location.fromJSON((JObject) data));
			}
			else if (data is Dictionary<string, object>)
			{
				return new LocationPrimitive(Location.fromMap((Dictionary<string, object>) data));
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
			else
			{
				// If generateConversionException returns instead of throwing, the method returns
				// null.
				BaseTypes.generateConversionException(data, BaseTypes.LOCATION);
			}
			return null;
		}

        public String getStringValue()
		{
			return _location.ToString();
		}

		public new static LocationPrimitive convertFromXML(XmlElement content)
		{
			// Parses the element's text as a Location string, the same form convertToXML writes.
			return new LocationPrimitive(Location.fromString(XMLUtilities.getNodeValue(content)));
		}

		public XmlNode convertToXML(XmlElement parent)
		{
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}

		public void setValue(Location value)
		{
			_location = value;
		}

		public void setValue<T>(T value)
		{
			_location = convertValue<Location>(value);
		}

		public static LocationPrimitive readFromStream(Stream dis)
		{
			// The binary layout belongs to Location, so readFromStream and writeToStream stay
			// paired through it.
			return new LocationPrimitive(Location.readFromStream(dis));
		}

		public void writeToStream(Stream dos)
		{
			getTypedValue().writeToStream(dos);
		}
	}
}
