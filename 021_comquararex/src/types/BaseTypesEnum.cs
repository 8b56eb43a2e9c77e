namespace com.quararex.types
{
	/// <summary>The base type codes (BaseTypes.Constants.CODE_*) as an enum, for switch statements.</summary>
	public enum BaseTypesEnum
	{
		STRING = BaseTypes.Constants.CODE_STRING,
		NUMBER = BaseTypes.Constants.CODE_NUMBER,
		BOOLEAN = BaseTypes.Constants.CODE_BOOLEAN,
		DATETIME = BaseTypes.Constants.CODE_DATETIME,
		TIMESPAN = BaseTypes.Constants.CODE_TIMESPAN,
		INFOTABLE = BaseTypes.Constants.CODE_INFOTABLE,
		LOCATION = BaseTypes.Constants.CODE_LOCATION,
		XML = BaseTypes.Constants.CODE_XML,
		JSON = BaseTypes.Constants.CODE_JSON,
		QUERY = BaseTypes.Constants.CODE_QUERY,
		IMAGE = BaseTypes.Constants.CODE_IMAGE,
		HYPERLINK = BaseTypes.Constants.CODE_HYPERLINK,
		IMAGELINK = BaseTypes.Constants.CODE_IMAGELINK,
		PASSWORD = BaseTypes.Constants.CODE_PASSWORD,
		HTML = BaseTypes.Constants.CODE_HTML,
		TEXT = BaseTypes.Constants.CODE_TEXT,
		TAGS = BaseTypes.Constants.CODE_TAGS,
		SCHEDULE = BaseTypes.Constants.CODE_SCHEDULE,
		VARIANT = BaseTypes.Constants.CODE_VARIANT,
		GUID = BaseTypes.Constants.CODE_GUID,
		BLOB = BaseTypes.Constants.CODE_BLOB,
		INTEGER = BaseTypes.Constants.CODE_INTEGER,
		LONG = BaseTypes.Constants.CODE_LONG,
		NOTHING = BaseTypes.Constants.CODE_NOTHING
	}
}
