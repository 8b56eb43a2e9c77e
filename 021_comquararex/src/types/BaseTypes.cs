/*
 * Defines a fixed set of base types, each an instance pairing a byte code with an upper-case name,
 * and routes values of those types to their primitive classes. Lookups go by name through valueOf
 * or by code through fromCode, which scans the values sequence. Conversion, XML parsing and binary
 * stream reading all switch on code() and hand the data to the matching primitive class, with most
 * unmatched codes falling through to the string primitive. The stream format is one code byte
 * followed by the primitive's own payload, so WritePrimitiveToStream and ReadPrimitiveFromStream
 * must stay in step. Conversion failures are rethrown as exceptions whose message names the source
 * type and the target type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json.Linq;

namespace com.quararex.types {
	/// <summary>
	/// The constructor is private, so the static fields below are the only instances that exist;
	/// code such as isLinkType and ConvertToPrimitive compares instances with ==, and that works
	/// because each code has exactly one object.
	/// </summary>
	public class BaseTypes {
		#region Base Types List

		/// <summary>
		/// NOTHING takes code 255, the top of the byte range, apart from the small codes used by
		/// the data types; ReadPrimitiveFromStream treats this code as "no value".
		/// </summary>
		public static readonly BaseTypes NOTHING = new BaseTypes(Constants.CODE_NOTHING, Constants.NAME_NOTHING);
		public static readonly BaseTypes STRING = new BaseTypes(Constants.CODE_STRING, Constants.NAME_STRING);
		public static readonly BaseTypes NUMBER = new BaseTypes(Constants.CODE_NUMBER, Constants.NAME_NUMBER);
		public static readonly BaseTypes BOOLEAN = new BaseTypes(Constants.CODE_BOOLEAN, Constants.NAME_BOOLEAN);
		public static readonly BaseTypes DATETIME = new BaseTypes(Constants.CODE_DATETIME, Constants.NAME_DATETIME);
		public static readonly BaseTypes TIMESPAN = new BaseTypes(Constants.CODE_TIMESPAN, Constants.NAME_TIMESPAN);
		public static readonly BaseTypes INFOTABLE = new BaseTypes(Constants.CODE_INFOTABLE, Constants.NAME_INFOTABLE);
		public static readonly BaseTypes LOCATION = new BaseTypes(Constants.CODE_LOCATION, Constants.NAME_LOCATION);
		public static readonly BaseTypes XML = new BaseTypes(Constants.CODE_XML, Constants.NAME_XML);
		public static readonly BaseTypes JSON = new BaseTypes(Constants.CODE_JSON, Constants.NAME_JSON);
		public static readonly BaseTypes QUERY = new BaseTypes(Constants.CODE_QUERY, Constants.NAME_QUERY);
		public static readonly BaseTypes IMAGE = new BaseTypes(Constants.CODE_IMAGE, Constants.NAME_IMAGE);
		public static readonly BaseTypes HYPERLINK = new BaseTypes(Constants.CODE_HYPERLINK, Constants.NAME_HYPERLINK);
		public static readonly BaseTypes IMAGELINK = new BaseTypes(Constants.CODE_IMAGELINK, Constants.NAME_IMAGELINK);
		public static readonly BaseTypes PASSWORD = new BaseTypes(Constants.CODE_PASSWORD, Constants.NAME_PASSWORD);
		public static readonly BaseTypes HTML = new BaseTypes(Constants.CODE_HTML, Constants.NAME_HTML);
		public static readonly BaseTypes TEXT = new BaseTypes(Constants.CODE_TEXT, Constants.NAME_TEXT);
		public static readonly BaseTypes TAGS = new BaseTypes(Constants.CODE_TAGS, Constants.NAME_TAGS);
		public static readonly BaseTypes SCHEDULE = new BaseTypes(Constants.CODE_SCHEDULE, Constants.NAME_SCHEDULE);
		public static readonly BaseTypes VARIANT = new BaseTypes(Constants.CODE_VARIANT, Constants.NAME_VARIANT);
		public static readonly BaseTypes GUID = new BaseTypes(Constants.CODE_GUID, Constants.NAME_GUID);
		public static readonly BaseTypes BLOB = new BaseTypes(Constants.CODE_BLOB, Constants.NAME_BLOB);
		public static readonly BaseTypes INTEGER = new BaseTypes(Constants.CODE_INTEGER, Constants.NAME_INTEGER);
		public static readonly BaseTypes LONG = new BaseTypes(Constants.CODE_LONG, Constants.NAME_LONG);
		public static readonly BaseTypes THINGNAME = new BaseTypes(Constants.CODE_THINGNAME, Constants.NAME_THINGNAME);
		public static readonly BaseTypes THINGSHAPENAME = new BaseTypes(Constants.CODE_THINGSHAPENAME, Constants.NAME_THINGSHAPENAME);
		public static readonly BaseTypes THINGTEMPLATENAME = new BaseTypes(Constants.CODE_THINGTEMPLATENAME, Constants.NAME_THINGTEMPLATENAME);
		public static readonly BaseTypes DATASHAPENAME = new BaseTypes(Constants.CODE_DATASHAPENAME, Constants.NAME_DATASHAPENAME);
		public static readonly BaseTypes MASHUPNAME = new BaseTypes(Constants.CODE_MASHUPNAME, Constants.NAME_MASHUPNAME);
		public static readonly BaseTypes MENUNAME = new BaseTypes(Constants.CODE_MENUNAME, Constants.NAME_MENUNAME);
		public static readonly BaseTypes BASETYPENAME = new BaseTypes(Constants.CODE_BASETYPENAME, Constants.NAME_BASETYPENAME);
		public static readonly BaseTypes USERNAME = new BaseTypes(Constants.CODE_USERNAME, Constants.NAME_USERNAME);
		public static readonly BaseTypes GROUPNAME = new BaseTypes(Constants.CODE_GROUPNAME, Constants.NAME_GROUPNAME);
		public static readonly BaseTypes CATEGORYNAME = new BaseTypes(Constants.CODE_CATEGORYNAME, Constants.NAME_CATEGORYNAME);
		public static readonly BaseTypes STATEDEFINITIONNAME = new BaseTypes(Constants.CODE_STATEDEFINITIONNAME, Constants.NAME_STATEDEFINITIONNAME);
		public static readonly BaseTypes STYLEDEFINITIONNAME = new BaseTypes(Constants.CODE_STYLEDEFINITIONNAME, Constants.NAME_STYLEDEFINITIONNAME);
		public static readonly BaseTypes MODELTAGVOCABULARYNAME = new BaseTypes(Constants.CODE_MODELTAGVOCABULARYNAME, Constants.NAME_MODELTAGVOCABULARYNAME);
		public static readonly BaseTypes DATATAGVOCABULARYNAME = new BaseTypes(Constants.CODE_DATATAGVOCABULARYNAME, Constants.NAME_DATATAGVOCABULARYNAME);
		public static readonly BaseTypes NETWORKNAME = new BaseTypes(Constants.CODE_NETWORKNAME, Constants.NAME_NETWORKNAME);
		public static readonly BaseTypes MEDIAENTITYNAME = new BaseTypes(Constants.CODE_MEDIAENTITYNAME, Constants.NAME_MEDIAENTITYNAME);
		public static readonly BaseTypes APPLICATIONKEYNAME = new BaseTypes(Constants.CODE_APPLICATIONKEYNAME, Constants.NAME_APPLICATIONKEYNAME);
		public static readonly BaseTypes LOCALIZATIONTABLENAME = new BaseTypes(Constants.CODE_LOCALIZATIONTABLENAME, Constants.NAME_LOCALIZATIONTABLENAME);
		public static readonly BaseTypes ORGANIZATIONNAME = new BaseTypes(Constants.CODE_ORGANIZATIONNAME, Constants.NAME_ORGANIZATIONNAME);
		#endregion
		/// <summary>
		/// Yields the 43 instances in declaration order on every enumeration; fromCode and
		/// GetBaseTypeList see only what is listed here, so a new type added above must also be
		/// yielded here or it cannot be found by code and will not appear in the full name list.
		/// </summary>
		public static IEnumerable<BaseTypes> values {
			get {
				yield return NOTHING;
				yield return STRING;
				yield return NUMBER;
				yield return BOOLEAN;
				yield return DATETIME;
				yield return TIMESPAN;
				yield return INFOTABLE;
				yield return LOCATION;
				yield return XML;
				yield return JSON;
				yield return QUERY;
				yield return IMAGE;
				yield return HYPERLINK;
				yield return IMAGELINK;
				yield return PASSWORD;
				yield return HTML;
				yield return TEXT;
				yield return TAGS;
				yield return SCHEDULE;
				yield return VARIANT;
				yield return GUID;
				yield return BLOB;
				yield return INTEGER;
				yield return LONG;
				yield return THINGNAME;
				yield return THINGSHAPENAME;
				yield return THINGTEMPLATENAME;
				yield return DATASHAPENAME;
				yield return MASHUPNAME;
				yield return MENUNAME;
				yield return BASETYPENAME;
				yield return USERNAME;
				yield return GROUPNAME;
				yield return CATEGORYNAME;
				yield return STATEDEFINITIONNAME;
				yield return STYLEDEFINITIONNAME;
				yield return MODELTAGVOCABULARYNAME;
				yield return DATATAGVOCABULARYNAME;
				yield return NETWORKNAME;
				yield return MEDIAENTITYNAME;
				yield return APPLICATIONKEYNAME;
				yield return LOCALIZATIONTABLENAME;
				yield return ORGANIZATIONNAME;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive against the upper-case names, for example "STRING"
		/// gives STRING while "String" or "string" gives null; a null name matches no case and also
		/// gives null, so callers must check the result.
		/// </summary>
		public static BaseTypes valueOf(string name) {
			BaseTypes bt = null;
			switch (name) {
				case "NOTHING":
					bt = NOTHING;
					break;
				case "STRING":
					bt = STRING;
					break;
				case "NUMBER":
					bt = NUMBER;
					break;
				case "BOOLEAN":
					bt = BOOLEAN;
					break;
				case "DATETIME":
					bt = DATETIME;
					break;
				case "TIMESPAN":
					bt = TIMESPAN;
					break;
				case "INFOTABLE":
					bt = INFOTABLE;
					break;
				case "LOCATION":
					bt = LOCATION;
					break;
				case "XML":
					bt = XML;
					break;
				case "JSON":
					bt = JSON;
					break;
				case "QUERY":
					bt = QUERY;
					break;
				case "IMAGE":
					bt = IMAGE;
					break;
				case "HYPERLINK":
					bt = HYPERLINK;
					break;
				case "IMAGELINK":
					bt = IMAGELINK;
					break;
				case "PASSWORD":
					bt = PASSWORD;
					break;
				case "HTML":
					bt = HTML;
					break;
				case "TEXT":
					bt = TEXT;
					break;
				case "TAGS":
					bt = TAGS;
					break;
				case "SCHEDULE":
					bt = SCHEDULE;
					break;
				case "VARIANT":
					bt = VARIANT;
					break;
				case "GUID":
					bt = GUID;
					break;
				case "BLOB":
					bt = BLOB;
					break;
				case "INTEGER":
					bt = INTEGER;
					break;
				case "LONG":
					bt = LONG;
					break;
				case "THINGNAME":
					bt = THINGNAME;
					break;
				case "THINGSHAPENAME":
					bt = THINGSHAPENAME;
					break;
				case "THINGTEMPLATENAME":
					bt = THINGTEMPLATENAME;
					break;
				case "DATASHAPENAME":
					bt = DATASHAPENAME;
					break;
				case "MASHUPNAME":
					bt = MASHUPNAME;
					break;
				case "MENUNAME":
					bt = MENUNAME;
					break;
				case "BASETYPENAME":
					bt = BASETYPENAME;
					break;
				case "USERNAME":
					bt = USERNAME;
					break;
				case "GROUPNAME":
					bt = GROUPNAME;
					break;
				case "CATEGORYNAME":
					bt = CATEGORYNAME;
					break;
				case "STATEDEFINITIONNAME":
					bt = STATEDEFINITIONNAME;
					break;
				case "STYLEDEFINITIONNAME":
					bt = STYLEDEFINITIONNAME;
					break;
				case "MODELTAGVOCABULARYNAME":
					bt = MODELTAGVOCABULARYNAME;
					break;
				case "DATATAGVOCABULARYNAME":
					bt = DATATAGVOCABULARYNAME;
					break;
				case "NETWORKNAME":
					bt = NETWORKNAME;
					break;
				case "MEDIAENTITYNAME":
					bt = MEDIAENTITYNAME;
					break;
				case "APPLICATIONKEYNAME":
					bt = APPLICATIONKEYNAME;
					break;
				case "LOCALIZATIONTABLENAME":
					bt = LOCALIZATIONTABLENAME;
					break;
				case "ORGANIZATIONNAME":
					bt = ORGANIZATIONNAME;
					break;
			}
			return bt;
		}

		/// <summary>
		/// The codes are compile-time constants so they can serve as case labels in the switches
		/// below, which code() alone could not; codes are unique, but not contiguous, with gaps
		/// such as 19 and 103 that no type uses.
		/// </summary>
		public static class Constants {
			public const byte CODE_NOTHING = 255;
			public const byte CODE_STRING = 0;
			public const byte CODE_NUMBER = 1;
			public const byte CODE_BOOLEAN = 2;
			public const byte CODE_DATETIME = 3;
			public const byte CODE_TIMESPAN = 4;
			public const byte CODE_INFOTABLE = 5;
			public const byte CODE_LOCATION = 6;
			public const byte CODE_XML = 7;
			public const byte CODE_JSON = 8;
			public const byte CODE_QUERY = 9;
			public const byte CODE_IMAGE = 10;
			public const byte CODE_HYPERLINK = 11;
			public const byte CODE_IMAGELINK = 12;
			public const byte CODE_PASSWORD = 13;
			public const byte CODE_HTML = 14;
			public const byte CODE_TEXT = 15;
			public const byte CODE_TAGS = 16;
			public const byte CODE_SCHEDULE = 17;
			public const byte CODE_VARIANT = 18;
			public const byte CODE_GUID = 20;
			public const byte CODE_BLOB = 21;
			public const byte CODE_INTEGER = 22;
			public const byte CODE_LONG = 23;
			public const byte CODE_THINGNAME = 100;
			public const byte CODE_THINGSHAPENAME = 101;
			public const byte CODE_THINGTEMPLATENAME = 102;
			public const byte CODE_DATASHAPENAME = 104;
			public const byte CODE_MASHUPNAME = 105;
			public const byte CODE_MENUNAME = 106;
			public const byte CODE_BASETYPENAME = 107;
			public const byte CODE_USERNAME = 108;
			public const byte CODE_GROUPNAME = 109;
			public const byte CODE_CATEGORYNAME = 110;
			public const byte CODE_STATEDEFINITIONNAME = 111;
			public const byte CODE_STYLEDEFINITIONNAME = 112;
			public const byte CODE_MODELTAGVOCABULARYNAME = 113;
			public const byte CODE_DATATAGVOCABULARYNAME = 114;
			public const byte CODE_NETWORKNAME = 115;
			public const byte CODE_MEDIAENTITYNAME = 116;
			public const byte CODE_APPLICATIONKEYNAME = 117;
			public const byte CODE_LOCALIZATIONTABLENAME = 118;
			public const byte CODE_ORGANIZATIONNAME = 119;

			/// <summary>
			/// Each name equals its field name, and valueOf relies on that match when it maps a
			/// string back to the instance.
			/// </summary>
			public const string NAME_NOTHING = "NOTHING";
			public const string NAME_STRING = "STRING";
			public const string NAME_NUMBER = "NUMBER";
			public const string NAME_BOOLEAN = "BOOLEAN";
			public const string NAME_DATETIME = "DATETIME";
			public const string NAME_TIMESPAN = "TIMESPAN";
			public const string NAME_INFOTABLE = "INFOTABLE";
			public const string NAME_LOCATION = "LOCATION";
			public const string NAME_XML = "XML";
			public const string NAME_JSON = "JSON";
			public const string NAME_QUERY = "QUERY";
			public const string NAME_IMAGE = "IMAGE";
			public const string NAME_HYPERLINK = "HYPERLINK";
			public const string NAME_IMAGELINK = "IMAGELINK";
			public const string NAME_PASSWORD = "PASSWORD";
			public const string NAME_HTML = "HTML";
			public const string NAME_TEXT = "TEXT";
			public const string NAME_TAGS = "TAGS";
			public const string NAME_SCHEDULE = "SCHEDULE";
			public const string NAME_VARIANT = "VARIANT";
			public const string NAME_GUID = "GUID";
			public const string NAME_BLOB = "BLOB";
			public const string NAME_INTEGER = "INTEGER";
			public const string NAME_LONG = "LONG";
			public const string NAME_THINGNAME = "THINGNAME";
			public const string NAME_THINGSHAPENAME = "THINGSHAPENAME";
			public const string NAME_THINGTEMPLATENAME = "THINGTEMPLATENAME";
			public const string NAME_DATASHAPENAME = "DATASHAPENAME";
			public const string NAME_MASHUPNAME = "MASHUPNAME";
			public const string NAME_MENUNAME = "MENUNAME";
			public const string NAME_BASETYPENAME = "BASETYPENAME";
			public const string NAME_USERNAME = "USERNAME";
			public const string NAME_GROUPNAME = "GROUPNAME";
			public const string NAME_CATEGORYNAME = "CATEGORYNAME";
			public const string NAME_STATEDEFINITIONNAME = "STATEDEFINITIONNAME";
			public const string NAME_STYLEDEFINITIONNAME = "STYLEDEFINITIONNAME";
			public const string NAME_MODELTAGVOCABULARYNAME = "MODELTAGVOCABULARYNAME";
			public const string NAME_DATATAGVOCABULARYNAME = "DATATAGVOCABULARYNAME";
			public const string NAME_NETWORKNAME = "NETWORKNAME";
			public const string NAME_MEDIAENTITYNAME = "MEDIAENTITYNAME";
			public const string NAME_APPLICATIONKEYNAME = "APPLICATIONKEYNAME";
			public const string NAME_LOCALIZATIONTABLENAME = "LOCALIZATIONTABLENAME";
			public const string NAME_ORGANIZATIONNAME = "ORGANIZATIONNAME";
		}

		/// <summary>
		/// Both fields are set once in the private constructor and never changed, so an instance's
		/// code and name stay fixed for its lifetime.
		/// </summary>
		private byte _code;
		private string _name;

		/// <summary>
		/// Prefix for the message built by generateConversionException, which appends the source
		/// type name, " to " and the target base type name.
		/// </summary>
		private static readonly string CONVERSION_EXCEPTION = "Unable To Convert From ";

		private BaseTypes(byte code, String name) {
			_code = code;
			_name = name;
		}

		public byte code() {
			return _code;
		}

		public String name() {
			return _name;
		}

		/// <summary>
		/// Walks values in order and returns the first instance whose code equals the argument;
		/// because codes are unique that is the only match. For example 22 returns INTEGER and 255
		/// returns NOTHING, while an unused code such as 19 returns null, which
		/// ReadPrimitiveFromStream turns into an exception when it calls code() on the result.
		/// </summary>
		public static BaseTypes fromCode(byte code) {
			foreach (BaseTypes baseType in values) {
				if (baseType.code() == code) {
					return baseType;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new list on each call with every name in values order, so NOTHING comes first;
		/// callers may change the list without affecting later calls.
		/// </summary>
		public static List<string> GetBaseTypeList() {
			var props = new List<string>();
			foreach (BaseTypes baseType in values) {
				props.Add(baseType.name());
			}
			return props;
		}

		/// <summary>
		/// Fixed list of 23 names offered for property definitions; it leaves out NOTHING, LONG,
		/// TIMESPAN, VARIANT, TAGS, SCHEDULE and the shape, template and base type name types, and
		/// a new list is built on each call.
		/// </summary>
		public static List<string> GetPropertyDefinitionBaseTypeList() {
			return new List<string>() { BaseTypes.STRING.name(),
                                        BaseTypes.PASSWORD.name(),

                                        BaseTypes.NUMBER.name(),
                                        BaseTypes.INTEGER.name(),
                                        
                                        BaseTypes.BOOLEAN.name(),

                                        BaseTypes.DATETIME.name(),

                                        BaseTypes.INFOTABLE.name(),

                                        BaseTypes.LOCATION.name(),

                                        BaseTypes.IMAGE.name(),

                                        BaseTypes.XML.name(),

                                        BaseTypes.JSON.name(),

                                        BaseTypes.QUERY.name(),

                                        BaseTypes.THINGNAME.name(),
                                        BaseTypes.USERNAME.name(),
                                        BaseTypes.GROUPNAME.name(),

                                        BaseTypes.HYPERLINK.name(),
                                        BaseTypes.IMAGELINK.name(),

                                        BaseTypes.MASHUPNAME.name(),
                                        BaseTypes.MENUNAME.name(),

                                        BaseTypes.HTML.name(),
                                        BaseTypes.TEXT.name(),

                                        BaseTypes.GUID.name(),

                                        BaseTypes.BLOB.name()
                                        
									};
		}

		/// <summary>
		/// Field definitions accept the property list plus THINGSHAPENAME, DATASHAPENAME,
		/// THINGTEMPLATENAME, BASETYPENAME, SCHEDULE and TAGS, 29 names in all; LONG, TIMESPAN and
		/// VARIANT are still absent.
		/// </summary>
		public static List<String> GetFieldDefinitionBaseTypeList() {
			return new List<string>() { BaseTypes.STRING.name(),
										BaseTypes.PASSWORD.name(),

                                        BaseTypes.NUMBER.name(),
                                        BaseTypes.INTEGER.name(),
                                        
                                        BaseTypes.BOOLEAN.name(),

                                        BaseTypes.DATETIME.name(),

                                        BaseTypes.INFOTABLE.name(),
                                        
                                        BaseTypes.LOCATION.name(),

                                        BaseTypes.IMAGE.name(),

                                        BaseTypes.XML.name(),

                                        BaseTypes.JSON.name(),

                                        BaseTypes.QUERY.name(),

                                        BaseTypes.THINGNAME.name(),
                                        BaseTypes.USERNAME.name(),
                                        BaseTypes.GROUPNAME.name(),
                                        
                                        BaseTypes.THINGSHAPENAME.name(),
                                        BaseTypes.DATASHAPENAME.name(),
                                        BaseTypes.THINGTEMPLATENAME.name(),

                                        BaseTypes.HYPERLINK.name(),
                                        BaseTypes.IMAGELINK.name(),

                                        BaseTypes.MASHUPNAME.name(),
                                        BaseTypes.MENUNAME.name(),

                                        BaseTypes.HTML.name(),
                                        BaseTypes.BASETYPENAME.name(),
                                        BaseTypes.TEXT.name(),

                                        BaseTypes.GUID.name(),

                                        BaseTypes.BLOB.name(),

                                        BaseTypes.SCHEDULE.name(),

                                        BaseTypes.TAGS.name()
                                   };
		}

		/// <summary>
		/// Parameter definitions use the field list without PASSWORD and SCHEDULE, giving 27 names
		/// in the same relative order.
		/// </summary>
		public static List<String> GetParameterDefinitionBaseTypeList() {
			return new List<string>() { BaseTypes.STRING.name(),
                                   
                                        BaseTypes.NUMBER.name(),
                                        BaseTypes.INTEGER.name(),
                                        
                                        BaseTypes.BOOLEAN.name(),
                                        
                                        BaseTypes.DATETIME.name(),
                                        
                                        BaseTypes.INFOTABLE.name(),
                                        
                                        BaseTypes.LOCATION.name(),

                                        BaseTypes.IMAGE.name(),

                                        BaseTypes.XML.name(),

                                        BaseTypes.JSON.name(),

                                        BaseTypes.QUERY.name(),

                                        BaseTypes.THINGNAME.name(),
                                        BaseTypes.USERNAME.name(),
                                        BaseTypes.GROUPNAME.name(),

                                        BaseTypes.THINGSHAPENAME.name(),
                                        BaseTypes.DATASHAPENAME.name(),
                                        BaseTypes.THINGTEMPLATENAME.name(),

                                        BaseTypes.HYPERLINK.name(),
                                        BaseTypes.IMAGELINK.name(),

                                        BaseTypes.MASHUPNAME.name(),
                                        BaseTypes.MENUNAME.name(),

                                        BaseTypes.HTML.name(),
                                        BaseTypes.BASETYPENAME.name(),
                                        BaseTypes.TEXT.name(),

                                        BaseTypes.GUID.name(),

                                        BaseTypes.BLOB.name(),

                                        BaseTypes.TAGS.name()
                                   };
		}


		/// <summary>
		/// Result types use the parameter list with NOTHING appended last, so a result can be
		/// declared as returning no value while parameters cannot.
		/// </summary>
		public static List<String> GetResultTypeBaseTypeList() {
			return new List<string>()
                                   { BaseTypes.STRING.name(),
                                   
                                     BaseTypes.NUMBER.name(),
                                     BaseTypes.INTEGER.name(),
                                     
                                     BaseTypes.BOOLEAN.name(),
                                     
                                     BaseTypes.DATETIME.name(),
                                     
                                     BaseTypes.INFOTABLE.name(),
                                     
                                     BaseTypes.LOCATION.name(),

                                     BaseTypes.IMAGE.name(),

                                     BaseTypes.XML.name(),

                                     BaseTypes.JSON.name(),

                                     BaseTypes.QUERY.name(),

                                     BaseTypes.THINGNAME.name(),
                                     BaseTypes.USERNAME.name(),
                                     BaseTypes.GROUPNAME.name(),

                                     BaseTypes.THINGSHAPENAME.name(),
                                     BaseTypes.DATASHAPENAME.name(),
                                     BaseTypes.THINGTEMPLATENAME.name(),

                                     BaseTypes.HYPERLINK.name(),
                                     BaseTypes.IMAGELINK.name(),

                                     BaseTypes.MASHUPNAME.name(),
                                     BaseTypes.MENUNAME.name(),

                                     BaseTypes.HTML.name(),
                                     BaseTypes.BASETYPENAME.name(),
                                     BaseTypes.TEXT.name(),

                                     BaseTypes.GUID.name(),

                                     BaseTypes.BLOB.name(),

                                     BaseTypes.TAGS.name(),

                                     BaseTypes.NOTHING.name()
                                   };
		}

		/// <summary>
		/// Delegates the case change of the upper-case name to StringUtilities.toCapitalized; a
		/// null type throws NullReferenceException when name() is called.
		/// </summary>
		public static string getCapitalizedName(BaseTypes type) {
			return StringUtilities.toCapitalized(type.name());
		}


		/// <summary>
		/// Compares by reference against the two link singletons, so only HYPERLINK and IMAGELINK
		/// return true.
		/// </summary>
		public static bool isLinkType(BaseTypes type) {
			return type == BaseTypes.HYPERLINK || type == BaseTypes.IMAGELINK;
		}

		/// <summary>
		/// Numeric types start at zero and BOOLEAN at false, most other types use the primitive's
		/// parameterless constructor, and GUID is produced by GUIDPrimitive.getNewGUID instead;
		/// JSON and QUERY share JSONPrimitive. Every type without a case, including TEXT, HTML,
		/// TAGS, SCHEDULE, the link types, the name types and NOTHING, gets an empty
		/// StringPrimitive, and a null argument throws NullReferenceException.
		/// </summary>
		public static IPrimitiveType GetDefault(BaseTypes coreTypeID) {

			switch (coreTypeID.code()) {

				case Constants.CODE_NUMBER:
					return new NumberPrimitive(0);
				case Constants.CODE_INTEGER:
					return new IntegerPrimitive(0);
				case Constants.CODE_LONG:
					return new LongPrimitive(0);
				case Constants.CODE_BOOLEAN:
					return new BooleanPrimitive(false);

				case Constants.CODE_DATETIME:
					return new DatetimePrimitive();

				case Constants.CODE_IMAGE:
					return new ImagePrimitive();

				case Constants.CODE_BLOB:
					return new BlobPrimitive();

				case Constants.CODE_JSON:
				case Constants.CODE_QUERY:
					return new JSONPrimitive();

				case Constants.CODE_TIMESPAN:
					return new TimespanPrimitive();

				case Constants.CODE_INFOTABLE:
					return new InfoTablePrimitive();

				case Constants.CODE_LOCATION:
					return new LocationPrimitive();

				case Constants.CODE_XML:
					return new XMLPrimitive();

				case Constants.CODE_PASSWORD:
					return new PasswordPrimitive();

				case Constants.CODE_VARIANT:
					return new VariantPrimitive();

				case Constants.CODE_GUID:
					return GUIDPrimitive.getNewGUID();

				default:
					return new StringPrimitive();
			}

		}

		/// <summary>
		/// Only seven types have a name of their own here; all others, TIMESPAN, XML and JSON among
		/// them, are reported as "String".
		/// </summary>
		public static String GetAlertTypeName(BaseTypes coreTypeID) {
			switch (coreTypeID.code()) {

				case Constants.CODE_NUMBER:
					return "Number";
				case Constants.CODE_INTEGER:
					return "Integer";
				case Constants.CODE_LONG:
					return "Long";
				case Constants.CODE_BOOLEAN:
					return "Boolean";

				case Constants.CODE_DATETIME:
					return "Datetime";

				case Constants.CODE_INFOTABLE:
					return "InfoTable";

				case Constants.CODE_LOCATION:
					return "Location";

				default:
					return "String";
			}

		}

		/// <summary>
		/// Gives each base type a truth rule by casting the value to the primitive class that
		/// matches its code. Any exception, whether from a null value, a null typed value or a cast
		/// that fails because the object's class does not match its reported base type, is caught
		/// and yields false instead of propagating.
		/// </summary>
		public static bool isTrue(IPrimitiveType value) {
			try {
				switch (value.getBaseType().code())
				{
					case Constants.CODE_NUMBER:
						// NaN and zero are both false, so 0.0 gives false, double.NaN gives false
						// and -2.5 gives true.
						return !(double.IsNaN(((NumberPrimitive)value).getTypedValue()) || ((NumberPrimitive)value).getTypedValue() == 0);
					case Constants.CODE_INTEGER:
						return ((IntegerPrimitive)value).getTypedValue() == 0 ? false : true;
					case Constants.CODE_LONG:
						return ((LongPrimitive) value).getTypedValue() == 0 ? false : true;
					case Constants.CODE_BOOLEAN:
						return ((BooleanPrimitive)value).getTypedValue();

					case Constants.CODE_DATETIME:
						// Only a DateTime whose Ticks is zero counts as false; every other date
						// and time is true.
						return ((DatetimePrimitive)value).getTypedValue().Ticks != 0 ? true : false;

					case Constants.CODE_TIMESPAN:
						// A timespan is false whatever its length, so this branch never looks at
						// the value.
						return false;

					case Constants.CODE_INFOTABLE:
						// An infotable is true only when it holds at least one row; the columns it
						// defines do not matter.
						return ((InfoTablePrimitive)value).getTypedValue().getRowCount() > 0 ? true : false;

					case Constants.CODE_LOCATION:
						return !((LocationPrimitive)value).getTypedValue().isDefaultValue();

					case Constants.CODE_XML:
						// An XML document without a root element counts as false even if it holds
						// other nodes.
						return (((XMLPrimitive)value).getTypedValue().DocumentElement != null);

					case Constants.CODE_IMAGE:
						return ((ImagePrimitive)value).getTypedValue().Length != 0;

					case Constants.CODE_BLOB:
						return ((BlobPrimitive)value).getTypedValue().Length != 0;

					case Constants.CODE_VARIANT:
						return ((VariantPrimitive)value).getTypedValue() != null;

					case Constants.CODE_JSON:
					case Constants.CODE_QUERY:
						return ((JSONPrimitive)value).getTypedValue() != null;

					case Constants.CODE_PASSWORD:
						// Password and GUID follow the string rule: null or empty is false, any
						// other text is true.
						return ((PasswordPrimitive)value).getTypedValue() != null && ((PasswordPrimitive)value).getTypedValue().Length > 0;

					case Constants.CODE_GUID:
						return ((GUIDPrimitive)value).getTypedValue() != null && ((GUIDPrimitive)value).getTypedValue().Length > 0;

					default:
						// The default branch covers the string-like types; a value whose class is
						// not a StringPrimitive fails the cast, lands in the catch and gives
						// false.
						return ((StringPrimitive)value).getTypedValue() != null && ((StringPrimitive)value).getTypedValue().Length > 0;
				}
			}
			catch (Exception) {
				return false;
			}

		}

		/// <summary>
		/// Converts through ConvertToPrimitive and then unwraps the raw value; null input returns
		/// null at once, and a failed conversion surfaces as the exception thrown there, not as
		/// null.
		/// </summary>
		public static object ConvertToObject(object data, BaseTypes coreTypeID) {
			if (data == null)
				return null;

			var pt = ConvertToPrimitive(data, coreTypeID);
			return pt == null ? null : pt.getValue();
		}

		/**
		 * Returns whether a base type is a string base type or not. We use this to check for things like String and Hashtag, which while are technically
		 * string values, will show up as non-primitive classes that implement
		 * @param baseType The basetype to check
		 * @return true if the base type is a string-ish value, false if it is a primitive (number, boolean, datetime), or infotable/tagcollection
		 */
		public static bool isStringBaseType(BaseTypes baseType) {
			// The switch lists the codes that are not string-like; every other code, including
			// STRING, TEXT, HTML, the link types, SCHEDULE, the name types and NOTHING, falls to
			// the default and counts as a string base type.
			switch (baseType.code()) {
				case BaseTypes.Constants.CODE_BOOLEAN:
				case BaseTypes.Constants.CODE_DATETIME:
				case BaseTypes.Constants.CODE_NUMBER:
				case BaseTypes.Constants.CODE_TIMESPAN:
				case BaseTypes.Constants.CODE_INFOTABLE:
				case BaseTypes.Constants.CODE_LOCATION:
				case BaseTypes.Constants.CODE_XML:
				case BaseTypes.Constants.CODE_JSON:
				case BaseTypes.Constants.CODE_QUERY:
				case BaseTypes.Constants.CODE_IMAGE:
				case BaseTypes.Constants.CODE_PASSWORD:
				case BaseTypes.Constants.CODE_TAGS:
				case BaseTypes.Constants.CODE_VARIANT:
				case BaseTypes.Constants.CODE_GUID:
				case BaseTypes.Constants.CODE_BLOB:
				case BaseTypes.Constants.CODE_INTEGER:
				case BaseTypes.Constants.CODE_LONG:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Returns the same instance, not a copy, when the value is already a primitive of the
		/// target type. Any other primitive is first unwrapped to its raw value, so converting an
		/// IntegerPrimitive to NUMBER passes the raw integer to NumberPrimitive.convertFromObject.
		/// Null input returns null, and any exception from a converter is replaced by the
		/// conversion message.
		/// </summary>
		public static IPrimitiveType ConvertToPrimitive(object data, BaseTypes coreTypeID) {
			if (data == null)
				return null;

			if (data is IPrimitiveType) {
				if (((IPrimitiveType)data).getBaseType() == coreTypeID)
					return (IPrimitiveType)data;

				// From here on data holds the raw value, so an error message names that value's
				// .NET type instead of the primitive class.
				data = ((IPrimitiveType)data).getValue();
			}
			
			try {
				switch (coreTypeID.code()) {
					case Constants.CODE_NUMBER:
						return NumberPrimitive.convertFromObject(data);
					case Constants.CODE_INTEGER:
						return IntegerPrimitive.convertFromObject(data);
					case Constants.CODE_LONG:
						return LongPrimitive.convertFromObject(data);
					case Constants.CODE_BOOLEAN:
						return BooleanPrimitive.convertFromObject(data);
					case Constants.CODE_DATETIME:
						return DatetimePrimitive.convertFromObject(data);
					case Constants.CODE_IMAGE:
						return ImagePrimitive.convertFromObject(data);
					case Constants.CODE_BLOB:
						return BlobPrimitive.convertFromObject(data);
					case Constants.CODE_TIMESPAN:
						return TimespanPrimitive.convertFromObject(data);
					case Constants.CODE_INFOTABLE:
						return InfoTablePrimitive.convertFromObject(data);
					case Constants.CODE_LOCATION:
						return LocationPrimitive.convertFromObject(data);
					case Constants.CODE_XML:
						return XMLPrimitive.convertFromObject(data);
					case Constants.CODE_VARIANT:
						return VariantPrimitive.convertFromObject(data);
					case Constants.CODE_JSON:
					case Constants.CODE_QUERY:
						return JSONPrimitive.convertFromObject(data);
					case Constants.CODE_TAGS:
						// TAGS has its own converter here, unlike GetDefault, which gives TAGS a
						// StringPrimitive.
						return TagCollectionPrimitive.convertFromObject(data);
					case Constants.CODE_PASSWORD:
						return PasswordPrimitive.convertFromObject(data);
					case Constants.CODE_GUID:
						return GUIDPrimitive.convertFromObject(data);
					default:
						// STRING, TEXT, HTML, SCHEDULE, the link types, the name types and NOTHING
						// are all converted as strings.
						return StringPrimitive.convertFromObject(data);
				}
			}
			catch (Exception) {
				// generateConversionException always throws, so a failure leaves this method as an
				// exception and does not fall through to the return below; the original
				// exception's type and details are not carried into the new one.
				generateConversionException(data, coreTypeID);
			}
			return null;
		}

		/// <summary>
		/// Reads the one-byte code written by WritePrimitiveToStream and then lets the matching
		/// primitive class read its payload from the same stream, so the byte must come first and
		/// the readers must consume exactly what the writers produced. Every exception, including a
		/// bad code or a truncated stream, is rethrown as a plain Exception carrying only the
		/// original message.
		/// </summary>
		public static IPrimitiveType ReadPrimitiveFromStream(Stream dis) {
			try {
                // Mapping the byte through fromCode and back with code() checks it: a known code
                // comes back unchanged, while an unknown code makes fromCode return null and
                // code() throw, which the catch below reports as a read failure.
                byte baseTypeCode = fromCode(new NetworkBinaryReader(dis).ReadByte()).code();
                switch (baseTypeCode)
				{
					case Constants.CODE_NUMBER:
						return NumberPrimitive.readFromStream(dis);
					case Constants.CODE_INTEGER:
						return IntegerPrimitive.readFromStream(dis);
					case Constants.CODE_LONG:
						return LongPrimitive.readFromStream(dis);
					case Constants.CODE_BOOLEAN:
						return BooleanPrimitive.readFromStream(dis);
					case Constants.CODE_DATETIME:
						return DatetimePrimitive.readFromStream(dis);
					case Constants.CODE_IMAGE:
						return ImagePrimitive.readFromStream(dis);
					case Constants.CODE_BLOB:
						return BlobPrimitive.readFromStream(dis);
					case Constants.CODE_TIMESPAN:
						return TimespanPrimitive.readFromStream(dis);
					case Constants.CODE_INFOTABLE:
						return InfoTablePrimitive.readFromStream(dis);
					case Constants.CODE_LOCATION:
						return LocationPrimitive.readFromStream(dis);
					case Constants.CODE_XML:
						return XMLPrimitive.readFromStream(dis);
					case Constants.CODE_VARIANT:
						return VariantPrimitive.readFromStream(dis);
					case Constants.CODE_JSON:
					case Constants.CODE_QUERY:
						return JSONPrimitive.readFromStream(dis);
					case Constants.CODE_TAGS:
						return TagCollectionPrimitive.readFromStream(dis);
					case Constants.CODE_PASSWORD:
						return PasswordPrimitive.readFromStream(dis);
					case Constants.CODE_GUID:
						return GUIDPrimitive.readFromStream(dis);
					default:
                        // Code 255 (NOTHING) stands for an absent value, so null is returned and
                        // no payload is read; every other unmatched code such as TEXT or HTML is
                        // read as a string payload.
                        if (baseTypeCode != Constants.CODE_NOTHING)
						    return StringPrimitive.readFromStream(dis);
                        else
						    return null;
				}
			}
			catch (Exception e) {
				// The new exception keeps only the message text; the original exception type and
				// stack trace are not attached.
				throw new Exception("Unable to read primitive value from stream : " + e.Message);
			}
		}

		public static void WritePrimitiveToStream(Stream dos, IPrimitiveType value) {
			// The code byte goes first, then the value writes its own payload; a value whose base
			// type is TEXT writes 15, which the reader maps back to
			// StringPrimitive.readFromStream, and a null value throws NullReferenceException
			// before anything is written.
			new NetworkBinaryWriter(dos).Write(value.getBaseType().code());
			value.writeToStream(dos);
		}

		/// <summary>
		/// Dispatches an XML element to the matching primitive's convertFromXML with the same
		/// grouping as ConvertToPrimitive: JSON and QUERY share one parser and unmatched codes
		/// parse as strings. It has no null check and no early return for primitives, and a failure
		/// is reported with the element's own type name as the source.
		/// </summary>
		public static IPrimitiveType ConvertXMLToPrimitive(XmlElement data, BaseTypes coreTypeID) {
			try {
				switch (coreTypeID.code()) {
					case Constants.CODE_NUMBER:
						return NumberPrimitive.convertFromXML(data);

					case Constants.CODE_INTEGER:
						return IntegerPrimitive.convertFromXML(data);

					case Constants.CODE_LONG:
						return LongPrimitive.convertFromXML(data);

					case Constants.CODE_BOOLEAN:
						return BooleanPrimitive.convertFromXML(data);

					case Constants.CODE_DATETIME:
						return DatetimePrimitive.convertFromXML(data);

					case Constants.CODE_IMAGE:
						return ImagePrimitive.convertFromXML(data);

					case Constants.CODE_BLOB:
						return BlobPrimitive.convertFromXML(data);

					case Constants.CODE_TIMESPAN:
						return TimespanPrimitive.convertFromXML(data);

					case Constants.CODE_INFOTABLE:
						return InfoTablePrimitive.convertFromXML(data);

					case Constants.CODE_LOCATION:
						return LocationPrimitive.convertFromXML(data);

					case Constants.CODE_VARIANT:
						return VariantPrimitive.convertFromXML(data);

					case Constants.CODE_XML:
						return XMLPrimitive.convertFromXML(data);

					case Constants.CODE_JSON:
					case Constants.CODE_QUERY:
						return JSONPrimitive.convertFromXML(data);

					case Constants.CODE_TAGS:
						return TagCollectionPrimitive.convertFromXML(data);

					case Constants.CODE_PASSWORD:
						return PasswordPrimitive.convertFromXML(data);

					case Constants.CODE_GUID:
						return GUIDPrimitive.convertFromXML(data);

					default:
						return StringPrimitive.convertFromXML(data);
				}
			}
			catch (Exception) {
				generateConversionException(data, coreTypeID);
			}
			return null;
		}

        /// <summary>
        /// Never returns normally: it always throws, with a message such as "Unable To Convert From
        /// String to NUMBER" when a string fails to convert to NUMBER. The source name comes from
        /// data.GetType(), so data must be non-null to reach the throw with this message.
        /// </summary>
        public static void generateConversionException(object data, BaseTypes baseType)
        {
            StringBuilder sb = new StringBuilder(CONVERSION_EXCEPTION);
			sb.Append(data.GetType().Name);
			sb.Append(" to ");
			sb.Append(baseType.name());
			throw new Exception(sb.ToString());
        }

		/// <summary>
		/// Each test is exact type equality, so derived types and nullable types such as int? do
		/// not match any of them; a JArray, which is neither JToken itself nor a .NET array, falls
		/// through to NOTHING. A null type passes every equality test as false and then throws at
		/// t.IsArray.
		/// </summary>
		public static BaseTypes fromDotNetType(Type t) {
			if (t == typeof(System.String))
				return STRING;
			if (t == typeof(System.Int32))
				return INTEGER;
			if (t == typeof(System.Double))
				return NUMBER;
            if (t == typeof(System.Single))
                return NUMBER;
            // Int16 maps to NUMBER, while the other small integer types below, Byte, Char, UInt16
            // and UInt32, map to INTEGER.
            if (t == typeof(System.Int16))
				return NUMBER;
			if (t == typeof(System.Decimal))
				return NUMBER;
			if (t == typeof(System.DateTime))
				return DATETIME;
			if (t == typeof(System.Boolean))
				return BOOLEAN;
			if (t == typeof(System.Int64))
				return LONG;
			if (t == typeof(System.Byte))
				return INTEGER;
			if (t == typeof(System.Char))
				return INTEGER;
			if (t == typeof(System.UInt16))
				return INTEGER;
			if (t == typeof(System.UInt32))
				return INTEGER;
			// UInt64 maps to LONG in the same way as Int64, even though its upper range is wider
			// than a signed 64-bit value.
			if (t == typeof(System.UInt64))
				return LONG;
			// This check must stay ahead of the IsArray test, or byte arrays would be classed as
			// INFOTABLE instead of BLOB.
			if (t == typeof(Byte[]))
				return BLOB;
			if (t == typeof(JObject))
				return JSON;
            if (t == typeof(JToken))
                return JSON;
			if (t == typeof(XmlDocument))
				return XML;
			if (t == typeof(XmlElement))
				return XML;
			if (t == typeof(Location))
				return LOCATION;
			if (t == typeof(Guid))
				return GUID;
			// Any other array type, whatever its element type, maps to INFOTABLE; types not
			// covered above give NOTHING instead of null.
			if (t.IsArray)
				return INFOTABLE;
			return NOTHING;
		}
	}
}
