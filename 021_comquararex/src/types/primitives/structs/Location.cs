/*
 * Represents a geographic point as latitude, longitude and elevation doubles, all defaulting to
 * 0.0. It converts to and from dictionaries, JSON, comma-separated text and a binary stream. Text
 * lists latitude first, but the constructors and the binary stream take longitude first, so
 * argument order differs between formats. Comparison orders by longitude, then latitude, then
 * elevation.
 */
using System;
using System.Text;
using System.Collections.Generic;
using com.quararex.common.utils;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Globalization;

namespace com.quararex.types.primitives.structs
{
    public class Location
    {

        public double latitude = DEFAULT_LATITUDE;
        public double longitude = DEFAULT_LONGITUDE;
        public double elevation = DEFAULT_ELEVATION;

        public static readonly string LATITUDE = "latitude";
        public static readonly string LONGITUDE = "longitude";
        public static readonly string ELEVATION = "elevation";

        public static readonly double DEFAULT_LATITUDE = 0.0d;
        public static readonly double DEFAULT_LONGITUDE = 0.0d;
        public static readonly double DEFAULT_ELEVATION = 0.0d;

	    public Location() { }
	    /// <summary>
	    /// Longitude comes before latitude: new Location(10.5, 47.2) sets longitude 10.5, latitude
	    /// 47.2 and elevation 0.
	    /// </summary>
	    public Location(double longitude, double latitude ) : this(longitude, latitude, 0, 0, 0) {}
	    public Location(double longitude, double latitude, double elevation) : this(longitude, latitude, elevation, 0, 0) {}
	    public Location(double longitude, double latitude, double elevation, double heading, double speed) {
		    this.longitude = longitude;
		    this.latitude = latitude;
		    this.elevation = elevation;
	    }


	    public double getLongitude() { return longitude; }
	    public void setLongitude(double value) { longitude = value; }

	    public double getLatitude() { return latitude; }
	    public void setLatitude(double value) { latitude = value; }

	    public double getElevation() { return elevation; }
	    public void setElevation(double value) { elevation = value; }

	    /// <summary>
	    /// The argument must be a Location; anything else throws InvalidCastException from the
	    /// cast.
	    /// </summary>
	    public int CompareTo(Object value) {
		    return compare(this, (Location)value);
	    }

	    /// <summary>
	    /// Ties fall through in order: with equal longitudes such as 8.0 and 8.0 the latitudes
	    /// decide, and elevation decides only when both match; Double.CompareTo treats NaN as
	    /// smaller than every number.
	    /// </summary>
	    public int compare(Location v1, Location v2) {
		    int ret = v1.getLongitude().CompareTo(v2.getLongitude());
		    if (ret == 0) {
			    ret = v1.getLatitude().CompareTo(v2.getLatitude());
		    }
		    if (ret == 0) {
			    ret = v1.getElevation().CompareTo(v2.getElevation());
		    }
		    return ret; 
	    }
        /**
	    * Static function to construct a location from a Dictionary
	    * @param props
	    * @return
	    */
        public static Location fromMap(Dictionary<String, Object> props)
	    {
		    // Latitude and longitude are required, and a missing one throws KeyNotFoundException.
		    // Each value must be a boxed double, since unboxing a boxed int or long as double
		    // throws InvalidCastException. Elevation is optional and stays 0.0.
		    Location loc = new Location();
		    loc.setLatitude((double)props[LATITUDE]);
		    loc.setLongitude((double)props[LONGITUDE]);
		    if (props.ContainsKey(ELEVATION)) {
			    loc.setElevation((double) props[ELEVATION]);
		    }
		    return loc;
	    }

	    /**
	    * Static function to construct a location from a JObject
	    * @param props
	    * @return
	    */
	    public static Location fromJSON(JObject props)
	    {
		    Location loc = new Location();
            double latitude = DEFAULT_LATITUDE, longitude = DEFAULT_LONGITUDE, elevation = DEFAULT_ELEVATION;
            JToken latitudeToken = props.GetValue(LATITUDE), longitudeToken = props.GetValue(LONGITUDE), elevationToken = props.GetValue(ELEVATION);

            if (latitudeToken != null)
            {
                latitude = Convert.ToDouble(((JValue)latitudeToken).Value);
            }
            if (longitudeToken != null)
            {
                longitude = Convert.ToDouble(((JValue)longitudeToken).Value);
            }
            if (elevationToken != null)
            {
                elevation = Convert.ToDouble(((JValue)elevationToken).Value);
            }

            loc.setLatitude(latitude);
            loc.setLongitude(longitude);
            loc.setElevation(elevation);

		    return loc;
	    }

	    /**
	    * Creates a Dictionary representation of the location
	    * @return
	    */
        public Dictionary<String, Object> toMap()
	    {
		    return new Dictionary<String, Object>() 
		    {
			    { LATITUDE, getLatitude() },
                { LONGITUDE, getLongitude() },
                { ELEVATION, getElevation() }
		    };
	    }

	    /**
	    * Creates an json representation of the location
	    * @return
	    */
	    public JObject toJSON() {
		    // Exceptions while adding are swallowed, so the caller gets whatever properties were
		    // added before a failure.
		    JObject ret = JSONUtilities.createJSON();
		    try {
			    ret.Add(LATITUDE, getLatitude());
		        ret.Add(LONGITUDE, getLongitude());
		        ret.Add(ELEVATION, getElevation());
		    } catch (Exception) {
		    }
		    return ret;
	    }

	    /// <summary>
	    /// Text order is latitude,longitude,elevation, which fromString reads back; numbers use the
	    /// invariant culture, so the round trip holds under any current culture.
	    /// </summary>
	    public override String ToString() {
		    StringBuilder sb = new StringBuilder();
		    sb.Append(latitude.ToString(CultureInfo.InvariantCulture));
		    sb.Append(",");
		    sb.Append(longitude.ToString(CultureInfo.InvariantCulture));
		    sb.Append(",");
		    sb.Append(elevation.ToString(CultureInfo.InvariantCulture));
		    return sb.ToString();
	    }

	    /// <summary>
	    /// Uses the current culture's number format, unlike ToString, and leaves elevation out.
	    /// </summary>
	    public String toShortString() {
		    StringBuilder sb = new StringBuilder();
		    sb.Append(latitude);
		    sb.Append(",");
            sb.Append(longitude);
            return sb.ToString();
	    }

	    /// <summary>
	    /// Exact comparison against 0.0, so a real point at latitude 0, longitude 0 and elevation 0
	    /// also counts as the default.
	    /// </summary>
	    public bool isDefaultValue() {
		    return (latitude == DEFAULT_LATITUDE && longitude == DEFAULT_LONGITUDE && elevation == DEFAULT_ELEVATION);
	    }

	    /// <summary>
	    /// A null input yields the default location; otherwise at least two parts are needed, or
	    /// elems[1] throws IndexOutOfRangeException. "47.2,10.5" gives latitude 47.2, longitude
	    /// 10.5 and elevation 0, and parts beyond the third are ignored.
	    /// </summary>
	    public static Location fromString(String value) {
		    Location location = new Location();
		    if (value != null) {
			    String[] elems = value.Split(",".ToCharArray());
			    location.latitude = Double.Parse(elems[0], CultureInfo.InvariantCulture);
			    location.longitude = Double.Parse(elems[1], CultureInfo.InvariantCulture);
			    if (elems.Length > 2) {
				    location.elevation = Double.Parse(elems[2], CultureInfo.InvariantCulture);
			    }
		    }
		    return location;
	    }

	    /**
	    * Creates a location by reading the information from an object stream
	    * @param dis
	    * @return
	    */
	    public static Location readFromStream(Stream dis) {
		    NetworkBinaryReader reader = new NetworkBinaryReader(dis);
		    // Arguments are evaluated left to right, so the three reads fill longitude, latitude
		    // and elevation in the order writeToStream wrote them.
		    return new Location(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
	    }

	    /**
	    * Writes the location to an output stream
	    * @param dos
	    */
	    public void writeToStream(Stream dos) {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
		    // Order longitude, latitude, elevation must match readFromStream and differs from the
		    // latitude-first text form.
		    writer.Write(getLongitude());
		    writer.Write(getLatitude());
		    writer.Write(getElevation());
	    }
    }
}
