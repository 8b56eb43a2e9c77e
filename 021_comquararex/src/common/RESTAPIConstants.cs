/*
 * Defines the fixed strings, numbers and header names for building and parsing the REST and
 * WebSocket API, plus small helpers that use them. Three nested classes model closed sets of
 * values as fixed static instances: Method for request kinds with byte codes, Characteristic for
 * entity characteristics, and StatusCode for named statuses with a short and a byte code. Each of
 * these has a values iterator, and its lookups by code or name scan that iterator in order. The
 * static helpers reject bad response strings and relative paths by throwing
 * InvalidRequestException with STATUS_FORBIDDEN, match content and accept types against the
 * supported lists, and build or split URLs under "/Quararex/". All state is static, and the two
 * HashSets are filled once in the static constructor after every field initializer has run.
 */
using System;
using System.Text;
using com.quararex.common.exceptions;
using System.Collections.Generic;

namespace com.quararex.common
{
	/// <summary>
	/// RESTAPIConstants provides a set of utilities functions to encapsulate the use of the QuaraRex REST API
	/// </summary>
	public class RESTAPIConstants
	{
		public static readonly string UTF8_ENCODING = "UTF-8"; //$NON-NLS-1$


		public static readonly string PROTOCOL_HTTP = "http"; //$NON-NLS-1$

		public static readonly string PROTOCOL_HTTPS = "https"; //$NON-NLS-1$

		public static readonly string PROTOCOL_FTP = "ftp"; //$NON-NLS-1$

		public static readonly string PROTOCOL_SFTP = "sftp"; //$NON-NLS-1$

		public static readonly string PROTOCOL_WS = "ws"; //$NON-NLS-1$

		public static readonly string PROTOCOL_WSS = "wss"; //$NON-NLS-1$

		public static readonly string WEBAPP_NAME = "Quararex"; //$NON-NLS-1$

		public static readonly string WEBAPP_PATH_DELIMITER = "/"; //$NON-NLS-1$

		public static readonly string WEBAPP_SCHEME_DELIMITER = "//"; //$NON-NLS-1$

		public static readonly string QUERY_DELIMITER = "?"; //$NON-NLS-1$

		public static readonly string PARAMETER_DELIMITER = "&"; //$NON-NLS-1$

		public static readonly string PARAMETER_VALUE_DELIMITER = "="; //$NON-NLS-1$
		
		public static readonly string WEBSOCKET_API_ENDPOINT = "WS"; //$NON-NLS-1$

		/// <summary>
		/// Static readonly fields are initialised in textual order, so the delimiter, WEBAPP_NAME
		/// and WEBSOCKET_API_ENDPOINT must stay declared above this line. If they move below it,
		/// this reads null parts and yields "/WS" or worse instead of "/Quararex/WS".
		/// </summary>
		public static readonly string WEBSOCKET_RELATIVE_URI = WEBAPP_PATH_DELIMITER + WEBAPP_NAME + WEBAPP_PATH_DELIMITER + WEBSOCKET_API_ENDPOINT; //$NON-NLS-1$
		
		public static readonly string FORM_LOGIN_SERVLET = "FormLogin"; //$NON-NLS-1$

		public static readonly string PARAM_METHOD = "method"; //$NON-NLS-1$

		public static readonly string PARAM_MAXITEMS = "maxItems"; //$NON-NLS-1$

		public static readonly string PARAM_SEARCHTAGS = "searchTags"; //$NON-NLS-1$
		
		public static readonly string PARAM_SEARCHASPECTS = "searchAspects"; //$NON-NLS-1$
		
		public static readonly string PARAM_NAMEMASK = "nameMask"; //$NON-NLS-1$
		
		public static readonly string PARAM_METADATA = "metadata"; //$NON-NLS-1$
		
		public static readonly string PARAM_ENTITYTYPE = "entityType"; //$NON-NLS-1$
		
		public static readonly string PARAM_ENTITYNAME = "entityName"; //$NON-NLS-1$

		public static readonly string PARAM_THINGNAME = "Thing"; //$NON-NLS-1$

		public static readonly string PARAM_CHARACTERISTIC = "characteristic"; //$NON-NLS-1$
		
		public static readonly string PARAM_TARGET = "target"; //$NON-NLS-1$
		
		public static readonly string PARAM_APIMETHOD = "apiMethod"; //$NON-NLS-1$

		public static readonly string PARAM_WITHPERMISSIONS = "withPermissions"; //$NON-NLS-1$
		
		public static readonly string PARAM_POSTPARAMETER = "postParameter"; //$NON-NLS-1$

		public static readonly string LOCALHOST_STRING = "localhost"; //$NON-NLS-1$

		public static readonly string LOCALHOST_IPV4 = "127.0.0.1"; //$NON-NLS-1$

		public static readonly int SESSION_FOREVER = -1;

		public static readonly int SESSION_DEFAULT_TIMEOUT = 30;

		public static readonly string QUARAREX_SESSIONID = "QuaraRex_SessionID"; //$NON-NLS-1$

		public static readonly string QUARAREX_JSESSIONID = "JSESSIONID"; //$NON-NLS-1$

		public static readonly string HEADER_AUTHENTICATE_CHALLENGE = "WWW-Authenticate"; //$NON-NLS-1$

		public static readonly string HEADER_AUTHORIZATION = "Authorization"; //$NON-NLS-1$
		
		public static readonly string HEADER_X_FORWARDED_FOR1 = "x-forwarded-for"; //$NON-NLS-1$
		
		public static readonly string HEADER_X_FORWARDED_FOR2 = "X_FORWARDED_FOR"; //$NON-NLS-1$
		
		public static readonly string PARAM_AUTHTYPE = "authType"; //$NON-NLS-1$

		public static readonly string PARAM_USERID = "userid"; //$NON-NLS-1$

		public static readonly string PARAM_PASSWORD = "password"; //$NON-NLS-1$

		public static readonly string PARAM_PASSWORD_CALLBACK = "passwordCallback"; //$NON-NLS-1$

		public static readonly string PARAM_APPKEY = "appKey"; //$NON-NLS-1$

		public static readonly string PARAM_APPKEY_CALLBACK = "appKeyCallback"; //$NON-NLS-1$

		public static readonly string PARAM_USE_SESSION = "x-quararex-session"; //$NON-NLS-1$

		public static readonly string PARAM_IF_MODIFIED_SINCE = "If-Modified-Since"; //$NON-NLS-1$

		public static readonly string PARAM_IF_UNMODIFIED_SINCE = "If-Unmodified-Since"; //$NON-NLS-1$

		public static readonly string PARAM_LAST_MODIFIED = "Last-Modified"; //$NON-NLS-1$

		public static readonly string PARAM_EXPIRES = "Expires"; //$NON-NLS-1$
		
		public static readonly string ACTION_LOGIN = "action-login"; //$NON-NLS-1$

		public static readonly string ACTION_CHANGE_PASSWORD = "action-change-password"; //$NON-NLS-1$
		
		public static readonly string ACTION_LOGOUT = "Services/Logout"; //$NON-NLS-1$
		
		public static readonly string QUARAREX_LOGIN_PAGE = "QuararexLogin.jsp"; //$NON-NLS-1$

		public static readonly string QUARAREX_MAIN_PAGE = "QuararexMain.html"; //$NON-NLS-1$

		public static readonly string QUARAREX_CHANGEPASSWORD_PAGE = "QuararexChangePassword.jsp"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_USERNAME = "quararex-form-userid"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_PASSWORD = "quararex-form-password"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_CURRENT_PASSWORD = "quararex-form-current-password"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_NEW_PASSWORD = "quararex-form-new-password"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_NEW_PASSWORD_CONFIRM = "quararex-form-new-password-confirm"; //$NON-NLS-1$

		public static readonly string QUARAREX_FORM_ORIGINAL_URI_FIELD = "originalURI"; //$NON-NLS-1$

		public static readonly string QUARAREX_LOGIN_ERROR_MESSAGE = "loginErrorMessage"; //$NON-NLS-1$

		public static readonly string QUARAREX_PASSWORD_CHANGE_MESSAGE = "changePasswordResponseMessage"; //$NON-NLS-1$
		
		public static readonly string MESSAGE_FIELD_NAME = "message"; //$NON-NLS-1$
		
		public static readonly string SUCCESS_MESSAGE = "Success"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_XML = "text/xml"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_HTML = "text/html"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_ATOM = "application/atom+xml"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_RSS = "application/rss+xml"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_JSON = "application/json"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_CSV = "text/csv"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_FORMENCODED = "application/x-www-form-urlencoded"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_SVG = "image/svg+xml"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_PNG = "image/png"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_ZIP = "application/zip"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_JPG = "image/jpeg"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_GIF = "image/gif"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_BMP = "image/bmp"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_PDF = "application/pdf"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_UNKNOWNIMAGE = "image/unknown"; //$NON-NLS-1$

		public static readonly string MIME_TYPE_BINARY = "application/binary"; //$NON-NLS-1$
		
		public static readonly string MIME_TYPE_TEXT = "text/plain"; //$NON-NLS-1$

		/// <summary>
		/// This copies MIME_TYPE_HTML at initialisation, so it only works while that field is
		/// declared earlier in the class. DEFAULT_ACCEPT_TYPE below depends on the same order.
		/// </summary>
		public static readonly string DEFAULT_CONTENT_TYPE = MIME_TYPE_HTML;
		
		/// <summary>
		/// getSupportedContentType scans this array and matches ignoring case, then returns the
		/// entry itself rather than the caller's spelling. The array lists form-encoded data but
		/// not CSV. SUPPORTED_ACCEPT_TYPES lists CSV but not form-encoded data, so the two checks
		/// accept different types.
		/// </summary>
		public static readonly string[] SUPPORTED_CONTENT_TYPES = {MIME_TYPE_HTML, MIME_TYPE_FORMENCODED, MIME_TYPE_XML, MIME_TYPE_JSON, MIME_TYPE_BINARY};
		
		public static readonly string DEFAULT_ACCEPT_TYPE = MIME_TYPE_HTML;

		/// <summary>
		/// Starts empty and the static constructor adds five types to it. The HashSet uses the
		/// default case-sensitive comparer, which is why getSupportedAcceptType lowercases its
		/// input before the lookup.
		/// </summary>
		public static HashSet<string> SUPPORTED_ACCEPT_TYPES = new HashSet<string>();

		/// <summary>
		/// The static constructor adds six types to it, and isImageType reads it. PDF is counted
		/// here alongside the image formats. It compares with case, like the accept set.
		/// </summary>
		public static HashSet<string> SUPPORTED_IMAGE_TYPES = new HashSet<string>();

		public static readonly string CONTENT_TYPE = "Content-Type"; //$NON-NLS-1$

		public static readonly string CONTENT_LENGTH = "Content-Length"; //$NON-NLS-1$

		public static readonly string ACCEPT_HEADER = "Accept"; //$NON-NLS-1$

		public static readonly int DEFAULT_ITEM_COUNT = 500;

		public static readonly int DEFAULT_SEARCH_ITEM_COUNT = 100000;
		
		public static readonly int DEFAULT_FEED_ITEM_COUNT = 20;
		
		public static readonly int DEFAULT_TIMEOUT = 60;
		
		// Characteristic Names
		public static readonly string SERVICES_CHARACTERISTIC = "Services"; //$NON-NLS-1$

		public static readonly string PROPERTIES_CHARACTERISTIC = "Properties"; //$NON-NLS-1$
		
		public static readonly string PROPERTIESVTQ_CHARACTERISTIC = "PropertiesVTQ"; //$NON-NLS-1$
		
		public static readonly string EVENTS_CHARACTERISTIC = "Events"; //$NON-NLS-1$
		
		public static readonly string AVATAR_CHARACTERISTIC = "Avatar"; //$NON-NLS-1$
		
		public static readonly string METADATA_CHARACTERISTIC = "Metadata"; //$NON-NLS-1$
		
		public static readonly string METADATAWITHPERMISSIONS_CHARACTERISTIC = "MetadataWithPermissions"; //$NON-NLS-1$
		
		public static readonly string INSTANCEMETADATA_CHARACTERISTIC = "InstanceMetadata"; //$NON-NLS-1$
		
		public static readonly string INSTANCEMETADATAWITHPERMISSIONS_CHARACTERISTIC = "InstanceMetadataWithPermissions"; //$NON-NLS-1$
		
		public static readonly string FUNCTIONDEFINITIONS_CHARACTERISTIC = "FunctionDefinitions"; //$NON-NLS-1$
		
		public static readonly string IMPLEMENTINGTHINGS_CHARACTERISTIC = "ImplementingThings"; //$NON-NLS-1$
		
		public static readonly string IMPLEMENTINGTHINGSWITHDATA_CHARACTERISTIC = "ImplementingThingsWithData"; //$NON-NLS-1$
		
		public static readonly string SUMMARY_CHARACTERISTIC = "Summary"; //$NON-NLS-1$

		public static readonly string DESIGNTIMEPERMISSIONCHECK_CHARACTERISTIC = "DesignTimePermissionCheck"; //$NON-NLS-1$

		public static readonly string VISIBILITYPERMISSIONCHECK_CHARACTERISTIC = "VisibilityPermissionCheck"; //$NON-NLS-1$

		/// <summary>
		/// checkPath looks for this two-character string anywhere in a value, not only as a whole
		/// path segment.
		/// </summary>
		public static readonly string RELATIVE_PATH_STRING = ".."; //$NON-NLS-1$

		public static readonly string TRACE_PARAMETER = "__trace__"; //$NON-NLS-1$

		/// <summary>
		/// These three characters are the ones checkResponseString refuses in a value.
		/// </summary>
		public static readonly char NL_CHARACTER = '\n'; //$NON-NLS-1$

		public static readonly char CR_CHARACTER = '\r'; //$NON-NLS-1$

		public static readonly char HTML_TAG_START_CHARACTER = '<'; //$NON-NLS-1$

		/// <summary>
		/// True for codes 1 through 20, which covers GET, PUT, POST, DELETE, BINDREQUEST,
		/// UNBINDREQUEST and AUTHREQUEST. UNKNOWN (0) and CLEARAUTHREQUEST (21) fall outside this
		/// range. So isRequest(20) is true but isRequest(21) is false.
		/// </summary>
		public static bool isRequest(byte code)
		{
		    return ((code > 0) && (code <= 20));
		}
		
		/// <summary>
		/// This is the plain negation of isRequest. Code 0 and every code from 21 to 255 count as
		/// responses, whether or not any Method uses that code.
		/// </summary>
		public static bool isResponse(byte code) 
		{
		    return !isRequest(code);
		}
		/// <summary>
		/// Runs once, before the class is first used and after every static field initializer. The
		/// MIME constants it adds are therefore already set, and any reader of the two sets sees
		/// them filled.
		/// </summary>
		static RESTAPIConstants()
		{
		    SUPPORTED_ACCEPT_TYPES.Add(MIME_TYPE_HTML);
			SUPPORTED_ACCEPT_TYPES.Add(MIME_TYPE_XML);
			SUPPORTED_ACCEPT_TYPES.Add(MIME_TYPE_JSON);
			SUPPORTED_ACCEPT_TYPES.Add(MIME_TYPE_CSV);
			SUPPORTED_ACCEPT_TYPES.Add(MIME_TYPE_BINARY);

			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_SVG);
			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_PNG);
			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_GIF);
			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_BMP);
			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_JPG);
			SUPPORTED_IMAGE_TYPES.Add(MIME_TYPE_PDF);	
		}

		/// <summary>
		/// Throws InvalidRequestException with STATUS_FORBIDDEN if the value contains a line feed,
		/// a carriage return or '&lt;'. Null and empty strings pass. For example, "ok" returns,
		/// while "a&lt;b" throws. Nothing is stripped or escaped: the caller either keeps the value
		/// unchanged or gets the exception.
		/// </summary>
		public static void checkResponseString(string value)
		{
		    if (value == null)
		    {
		    	return;
		    }
			if (value.IndexOf(NL_CHARACTER) >= 0 || value.IndexOf(CR_CHARACTER) >= 0 || value.IndexOf(HTML_TAG_START_CHARACTER) >= 0)
			{
				throw new InvalidRequestException(
						"Illegal Content", RESTAPIConstants.StatusCode.STATUS_FORBIDDEN); //$NON-NLS-1$
			}
		}

		/// <summary>
		/// Any occurrence of ".." is refused, so "a/../b" throws and so does "file..txt". The
		/// exception is InvalidRequestException with STATUS_FORBIDDEN. A null value returns without
		/// a check.
		/// </summary>
		public static void checkPath(string value)
		{
		    if (value == null)
		    {
		    	return;
		    }
			if (value.IndexOf(RELATIVE_PATH_STRING) >= 0)
			{
				throw new InvalidRequestException(
						"Illegal Path - Relative URLs not permitted", RESTAPIConstants.StatusCode.STATUS_FORBIDDEN); //$NON-NLS-1$
			}
		}
		
		/// <summary>
		/// A closed set of request kinds, each a single static instance with a byte code and a
		/// name. The constructor is private, so no other instances exist and callers can compare
		/// Method values with ==. The codes are 0 to 4, 10, 11, 20 and 21. The range checks in
		/// isAPIRequest and RESTAPIConstants.isRequest depend on those numbers.
		/// </summary>
		public class Method
		{
			/// <summary>
			/// Code 0 is the fallback that valueOf returns for names it does not match. fromCode(0)
			/// also returns it.
			/// </summary>
			public static readonly Method UNKNOWN = new Method((byte)0, Constants.UNKNOWN_NAME);
			public static readonly Method GET = new Method((byte)1, Constants.GET_NAME);
			public static readonly Method PUT = new Method((byte)2, Constants.PUT_NAME);
			public static readonly Method POST = new Method((byte)3, Constants.POST_NAME);
			public static readonly Method DELETE = new Method((byte)4, Constants.DELETE_NAME);
			public static readonly Method BINDREQUEST = new Method((byte)10, Constants.BINDREQUEST_NAME);
			public static readonly Method UNBINDREQUEST = new Method((byte)11, Constants.UNBINDREQUEST_NAME);
			public static readonly Method AUTHREQUEST = new Method((byte)20, Constants.AUTHREQUEST_NAME);
			public static readonly Method CLEARAUTHREQUEST = new Method((byte)21, Constants.CLEARAUTHREQUEST_NAME);
			
			/// <summary>
			/// The names are const rather than static readonly because valueOf uses them as switch
			/// case labels, and case labels must be compile-time constants.
			/// </summary>
			private static class Constants
			{
				public const string UNKNOWN_NAME = "UNKNOWN"; //$NON-NLS-1$
				public const string GET_NAME = "GET"; //$NON-NLS-1$
				public const string PUT_NAME = "PUT"; //$NON-NLS-1$
				public const string POST_NAME = "POST"; //$NON-NLS-1$
				public const string DELETE_NAME = "DELETE"; //$NON-NLS-1$
				public const string BINDREQUEST_NAME = "BINDREQUEST"; //$NON-NLS-1$
				public const string UNBINDREQUEST_NAME = "UNBINDREQUEST"; //$NON-NLS-1$
				public const string AUTHREQUEST_NAME = "AUTHREQUEST"; //$NON-NLS-1$
				public const string CLEARAUTHREQUEST_NAME = "CLEARAUTHREQUEST"; //$NON-NLS-1$
			}
				
			/// <summary>
			/// Each read starts a new iterator that yields the instances in this fixed order.
			/// fromCode returns the first instance whose code matches.
			/// </summary>
			public static IEnumerable<Method> values
			{
				get
				{
					yield return UNKNOWN;
					yield return GET;
					yield return PUT;
					yield return POST;
					yield return DELETE;
					yield return BINDREQUEST;
					yield return UNBINDREQUEST;
					yield return AUTHREQUEST;
					yield return CLEARAUTHREQUEST;
				}
			}
			
			private byte _code;

			private string _name = ""; //$NON-NLS-1$
			
			private Method(byte code, string name)
			{
				_code = code;
				_name = name;
			}

			public byte code()
			{
				return _code;
			}

			public string name()
			{
				return _name;
			}

			/// <summary>
			/// Matches the exact name, with case, so "GET" gives GET but "get" gives UNKNOWN. Any
			/// unlisted name also gives UNKNOWN, and so does null, because a null string matches no
			/// constant case label. getMethod uppercases its input before calling this.
			/// </summary>
			public static Method valueOf(string name)
			{
				// UNKNOWN is preset because the switch has no default branch. A name that matches
				// no case falls through and still returns a value.
				Method retVal = RESTAPIConstants.Method.UNKNOWN;
				switch (name)
				{
				case Constants.UNKNOWN_NAME:
					retVal = UNKNOWN;
					break;
				case Constants.GET_NAME:
					retVal = GET;
					break;
				case Constants.PUT_NAME:
					retVal = PUT;
					break;
				case Constants.POST_NAME:
					retVal = POST;
					break;
				case Constants.DELETE_NAME:
					retVal = DELETE;
					break;
				case Constants.BINDREQUEST_NAME:
					retVal = BINDREQUEST;
					break;
				case Constants.UNBINDREQUEST_NAME:
					retVal = UNBINDREQUEST;
					break;
				case Constants.AUTHREQUEST_NAME:
					retVal = AUTHREQUEST;
					break;
				case Constants.CLEARAUTHREQUEST_NAME:
					retVal = CLEARAUTHREQUEST;
					break;
				}
				return retVal;
			}

			/// <summary>
			/// Relies on GET to DELETE holding the contiguous codes 1 to 4. A Method added with a
			/// code in that range would also count as an API request.
			/// </summary>
			public bool isAPIRequest()
			{
				return ((_code >= GET.code()) && (_code <= DELETE.code()));
			}

			/// <summary>
			/// True for either of the two binding kinds, codes 10 and 11.
			/// </summary>
			public bool isBindRequest()
			{
				return (_code == BINDREQUEST.code() || _code == UNBINDREQUEST.code());
			}

			public bool isAuthRequest()
			{
				return (_code == AUTHREQUEST.code());
			}

			public bool isClearAuthRequest()
			{
				return (_code == CLEARAUTHREQUEST.code());
			}

			/// <summary>
			/// Scans values in order. For a code that no instance uses, such as 5 or 12, it returns
			/// null, not UNKNOWN.
			/// </summary>
			public static Method fromCode(byte code)
			{
				foreach (var s in values)
				{
					if (s.code() == code)
					{
						return s;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// A closed set of entity characteristics, built the same way as Method: fixed static
		/// instances, a private constructor, a byte code and a name.
		/// </summary>
		public class Characteristic
		{
			private static class Constants
			{
				public const string Unknown_Name = "Unknown"; //$NON-NLS-1$
				public const string Custom_Name = "Custom"; //$NON-NLS-1$
				public const string Properties_Name = "Properties"; //$NON-NLS-1$
				public const string Services_Name = "Services"; //$NON-NLS-1$
				public const string Events_Name = "Events"; //$NON-NLS-1$
				public const string PropertiesVTQ_Name = "PropertiesVTQ"; //$NON-NLS-1$
			}

			/// <summary>
			/// Unknown takes 255 because Custom already holds 0.
			/// </summary>
			public static readonly Characteristic Unknown = new Characteristic(255, Constants.Unknown_Name);
			public static readonly Characteristic Custom = new Characteristic(0, Constants.Custom_Name);
			public static readonly Characteristic Properties = new Characteristic(1, Constants.Properties_Name);
			public static readonly Characteristic Services = new Characteristic(2, Constants.Services_Name);
			public static readonly Characteristic Events = new Characteristic(3, Constants.Events_Name);
			public static readonly Characteristic PropertiesVTQ = new Characteristic(4, Constants.PropertiesVTQ_Name);
				
			public static IEnumerable<Characteristic> values
			{
				get
				{
					yield return Unknown;
					yield return Custom;
					yield return Properties;
					yield return Services;
					yield return Events;
					yield return PropertiesVTQ;
				}
			}
			
			private byte _code;

			private string _name = ""; //$NON-NLS-1$

			private Characteristic(byte code, string name)
			{
				_code = code;
				_name = name;
			}

			public byte code()
			{
				return _code;
			}

			public string name()
			{
				return _name;
			}

			/// <summary>
			/// Matches with case, like Method.valueOf. "properties", an unlisted name and null all
			/// give Unknown.
			/// </summary>
			public static Characteristic valueOf(string name)
			{
				Characteristic retVal =  RESTAPIConstants.Characteristic.Unknown;
				switch (name)
				{
				case Constants.Unknown_Name:
					{
						retVal = Unknown;
						break;
					}
				case Constants.Custom_Name:
					{
						retVal = Custom;
						break;
					}
				case Constants.Properties_Name:
					{
						retVal = Properties;
						break;
					}
				case Constants.Services_Name:
					{
						retVal = Services;
						break;
					}
				case Constants.Events_Name:
					{
						retVal = Events;
						break;
					}
				case Constants.PropertiesVTQ_Name:
					{
						retVal = PropertiesVTQ;
						break;
					}
				}
				return retVal;
			}

			/// <summary>
			/// Unlike Method.fromCode, an unmatched code yields Unknown rather than null. For
			/// example, fromCode(9) returns Unknown, so callers never get null from here.
			/// </summary>
			public static Characteristic fromCode(byte code)
			{
				foreach (var s in values)
				{
					if (s.code() == code)
					{
						return s;
					}
				}

				return Characteristic.Unknown;
			}
		}

		/// <summary>
		/// Pairs each named status with a short code and a byte code, and can look the status up
		/// from either one. The instances are fixed statics behind a private constructor, and both
		/// lookups scan values in order.
		/// </summary>
		public class StatusCode
		{	
			/// <summary>
			/// Also holds 700 to 704, which lie outside the standard HTTP classes. A short fits
			/// every value listed.
			/// </summary>
			private short _httpCode;

			private byte _binaryCode;

			private string _name;
			
			public static readonly StatusCode STATUS_SUCCESS = new StatusCode((short)200, (byte)0x40, "STATUS_SUCCESS"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_CREATED = new StatusCode((short)201, (byte)0x41, "STATUS_CREATED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_ACCEPTED = new StatusCode((short)202, (byte)0x42, "STATUS_ACCEPTED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_NO_CONTENT = new StatusCode((short)204, (byte)0x44, "STATUS_NO_CONTENT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_PARTIAL_CONTENT = new StatusCode((short)206, (byte)0x46, "STATUS_PARTIAL_CONTENT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_MULTIPLE_CHOICES = new StatusCode((short)300, (byte)0x60, "STATUS_MULTIPLE_CHOICES"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_MOVED_PERMANENTLY = new StatusCode((short)301, (byte)0x61, "STATUS_MOVED_PERMANENTLY"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_FOUND = new StatusCode((short)302, (byte)0x62, "STATUS_FOUND"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_SEE_OTHER = new StatusCode((short)303, (byte)0x63, "STATUS_SEE_OTHER"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_NOT_MODIFIED = new StatusCode((short)304, (byte)0x64, "STATUS_NOT_MODIFIED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_USE_PROXY = new StatusCode((short)305, (byte)0x65, "STATUS_USE_PROXY"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_TEMPORARY_REDIRECT = new StatusCode((short)307, (byte)0x67, "STATUS_TEMPORARY_REDIRECT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_BAD_REQUEST = new StatusCode((short)400, (byte)0x80, "STATUS_BAD_REQUEST"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_UNAUTHORIZED = new StatusCode((short)401, (byte)0x81, "STATUS_UNAUTHORIZED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_PAYMENT_REQUIRED = new StatusCode((short)402, (byte)0x82, "STATUS_PAYMENT_REQUIRED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_FORBIDDEN = new StatusCode((short)403, (byte)0x83, "STATUS_FORBIDDEN"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_NOT_FOUND = new StatusCode((short)404, (byte)0x84, "STATUS_NOT_FOUND"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_METHOD_NOT_ALLOWED = new StatusCode((short)405, (byte)0x85, "STATUS_METHOD_NOT_ALLOWED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_NOT_ACCEPTABLE = new StatusCode((short)406, (byte)0x86, "STATUS_NOT_ACCEPTABLE"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_REQUEST_TIMEOUT = new StatusCode((short)408, (byte)0x88, "STATUS_REQUEST_TIMEOUT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_CONFLICT = new StatusCode((short)409, (byte)0x89, "STATUS_CONFLICT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_I_AM_A_TEAPOT = new StatusCode((short)418, (byte)0x92, "STATUS_I_AM_A_TEAPOT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_I_AM_BUZZED = new StatusCode((short)420, (byte)0x94, "STATUS_I_AM_BUZZED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_INTERNAL_ERROR = new StatusCode((short)500, (byte)0xa0, "STATUS_INTERNAL_ERROR"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_INVALID_SESSION = new StatusCode((short)501, (byte)0xa1, "STATUS_INVALID_SESSION"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_BAD_GATEWAY = new StatusCode((short)502, (byte)0xa2, "STATUS_BAD_GATEWAY"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_SERVICE_UNAVAILABLE = new StatusCode((short)503, (byte)0xa3, "STATUS_SERVICE_UNAVAILABLE"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_GATEWAY_TIMEOUT = new StatusCode((short)504, (byte)0xa4, "STATUS_GATEWAY_TIMEOUT"); //$NON-NLS-1$
			/// <summary>
			/// This shares 501 and 0xa1 with STATUS_INVALID_SESSION. That entry comes first in
			/// values, so fromHttpCode(501) and fromBinaryCode(0xa1) both return
			/// STATUS_INVALID_SESSION, never this one.
			/// </summary>
			public static readonly StatusCode STATUS_NOT_IMPLEMENTED = new StatusCode((short)501, (byte)0xa1, "STATUS_NOT_IMPLEMENTED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_COMM_ERROR = new StatusCode((short)700, (byte)0xe0, "STATUS_COMM_ERROR"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_SERVER_REFUSED =  new StatusCode((short)701, (byte)0xe1, "STATUS_SERVER_REFUSED"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_SERVER_UNAVAILABLE = new StatusCode((short)702, (byte)0xe2, "STATUS_SERVER_UNAVAILABLE"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_COMM_TIMEOUT = new StatusCode((short)703, (byte)0xe3, "STATUS_COMM_TIMEOUT"); //$NON-NLS-1$
			public static readonly StatusCode STATUS_INVALID_PROTOCOL_VERSION = new StatusCode((short)704, (byte)0xe4, "STATUS_INVALID_PROTOCOL_VERSION"); //$NON-NLS-1$

			private static class Constants
			{
				public const string Unknown_Name = "Unknown"; //$NON-NLS-1$
				public const string Custom_Name = "Custom"; //$NON-NLS-1$
				public const string Properties_Name = "Properties"; //$NON-NLS-1$
				public const string Services_Name = "Services"; //$NON-NLS-1$
				public const string Events_Name = "Events"; //$NON-NLS-1$
				public const string PropertiesVTQ_Name = "PropertiesVTQ"; //$NON-NLS-1$
			}

			/// <summary>
			/// Both lookups scan this fixed order and return the first match. The order therefore
			/// decides the result whenever two entries share a code.
			/// </summary>
			public static IEnumerable<StatusCode> values
			{
				get
				{
					yield return STATUS_SUCCESS;
					yield return STATUS_CREATED;
					yield return STATUS_ACCEPTED;
					yield return STATUS_NO_CONTENT;
					yield return STATUS_PARTIAL_CONTENT;
					yield return STATUS_MULTIPLE_CHOICES;
					yield return STATUS_MOVED_PERMANENTLY;
					yield return STATUS_FOUND;
					yield return STATUS_SEE_OTHER;
					yield return STATUS_NOT_MODIFIED;
					yield return STATUS_USE_PROXY;
					yield return STATUS_TEMPORARY_REDIRECT;
					yield return STATUS_BAD_REQUEST;
					yield return STATUS_UNAUTHORIZED;
					yield return STATUS_PAYMENT_REQUIRED;
					yield return STATUS_FORBIDDEN;
					yield return STATUS_NOT_FOUND;
					yield return STATUS_METHOD_NOT_ALLOWED;
					yield return STATUS_NOT_ACCEPTABLE;
					yield return STATUS_REQUEST_TIMEOUT;
					yield return STATUS_CONFLICT;
					yield return STATUS_I_AM_A_TEAPOT;
					yield return STATUS_I_AM_BUZZED;
					yield return STATUS_INTERNAL_ERROR;
					yield return STATUS_INVALID_SESSION;
					yield return STATUS_BAD_GATEWAY;
					yield return STATUS_SERVICE_UNAVAILABLE;
					yield return STATUS_GATEWAY_TIMEOUT;
					yield return STATUS_NOT_IMPLEMENTED;
					yield return STATUS_COMM_ERROR;
					yield return STATUS_SERVER_REFUSED;
					yield return STATUS_SERVER_UNAVAILABLE;
					yield return STATUS_COMM_TIMEOUT;
					yield return STATUS_INVALID_PROTOCOL_VERSION;
				}
			}
			
			private StatusCode(short httpCode, byte binaryCode, string name)
			{
				_httpCode = httpCode;
				_binaryCode = binaryCode;
				_name = name;
			}

			public short httpCode()
			{
				return _httpCode;
			}

			public byte binaryCode()
			{
				return _binaryCode;
			}

			public string name()
			{
				return _name;
			}

			/// <summary>
			/// A linear scan of values. A code with no entry, such as 203 or 999, gives null.
			/// </summary>
			public static StatusCode fromHttpCode(short code)
			{
				foreach (var s in values)
				{
					if (s.httpCode() == code)
					{
						return s;
					}
				}
				return null;
			}

			/// <summary>
			/// The same scan, keyed on the byte code. An unlisted byte such as 0x43 gives null.
			/// </summary>
			public static StatusCode fromBinaryCode(byte code)
			{
				foreach (var s in values)
				{
					if (s.binaryCode() == code)
					{
						return s;
					}
				}
				return null;
			}

			/// <summary>
			/// Counts 400 and above as errors, including the 700 to 704 values. Redirects such as
			/// 304 are not errors here, unlike the static isError(int).
			/// </summary>
			public bool isError()
			{
				return _httpCode >= 400;
			}
		}

		/// <summary>
		/// Only 2xx codes are OK: 200 and 299 pass, 199 and 300 do not.
		/// </summary>
		public static bool isOK(int statusCode)
		{
			return statusCode >= 200 && statusCode < 300;
		}
		
		/// <summary>
		/// Any code outside 200 to 299 is an error, so 304 and 101 give true here. By contrast,
		/// StatusCode.isError gives false for STATUS_NOT_MODIFIED.
		/// </summary>
		public static bool isError(int statusCode)
		{
			return !(isOK(statusCode));
		}

		public enum FunctionType
		{
			NONE,
			LIST,
			QUERY,
			WRITE,
			CREATE,
			READ,
			UPDATE,
			DELETE,
			INVOKE
		}
		
		/// <summary>
		/// Looks the byte up with Method.fromCode and reads its name, so 1 gives "GET" and 0 gives
		/// "UNKNOWN". For a code with no Method, such as 5, fromCode returns null and the name()
		/// call throws NullReferenceException.
		/// </summary>
		public static string getMethodName(byte method)
		{
			return RESTAPIConstants.Method.fromCode(method).name();
		}

		/// <summary>
		/// Compares ignoring case and returns the canonical entry, so "Application/JSON" gives
		/// "application/json". Only the whole string can match, so a value with parameters such as
		/// "text/html; charset=utf-8" gives null. A null type throws on the Equals call.
		/// </summary>
		public static string getSupportedContentType(string type)
		{
			for (int i = 0; i < SUPPORTED_CONTENT_TYPES.Length; i++)
			{
				if (type.Equals(SUPPORTED_CONTENT_TYPES[i], System.StringComparison.OrdinalIgnoreCase))
				{
					return SUPPORTED_CONTENT_TYPES[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Lowercases before the lookup because the set compares with case. So "Image/PNG" counts
		/// as an image type. A null type throws.
		/// </summary>
		public static bool isImageType(string type)
		{
			return SUPPORTED_IMAGE_TYPES.Contains(type.ToLower());
		}

		/// <summary>
		/// Returns the lowercased input when the set contains it, so "Text/CSV" gives "text/csv".
		/// Only an exact full match counts, so a list such as "text/html, application/json" gives
		/// null. A null type throws on ToLower.
		/// </summary>
		public static string getSupportedAcceptType(string type)
		{
			var s = type.ToLower();
			if (SUPPORTED_ACCEPT_TYPES.Contains(s))
			{
				return s;
			}
			return null;
		}

		/// <summary>
		/// Uppercases the name before Method.valueOf, so "post" and "Post" both map to POST.
		/// Unrecognised names map to UNKNOWN, and a null method throws on ToUpper.
		/// </summary>
		public static RESTAPIConstants.Method getMethod(string method)
		{
			return RESTAPIConstants.Method.valueOf(method.ToUpper());
		}

		/// <summary>
		/// The result always ends with "/". A null servletName gives "/Quararex/", and "Services"
		/// gives "/Quararex/Services/".
		/// </summary>
		public static string buildBaseURL(string servletName)
		{
			var url = new StringBuilder();
			url.Append(WEBAPP_PATH_DELIMITER);
			url.Append(WEBAPP_NAME);
			url.Append(WEBAPP_PATH_DELIMITER);
			// A null servletName skips both the name and its delimiter. The slash after the web
			// app name is then the only trailing slash.
			if (servletName != null)
			{
				url.Append(servletName);
				url.Append(WEBAPP_PATH_DELIMITER);
			}
			return url.ToString();
		}
		
		public static string[] splitURI(string uri)
		{
			// A leading slash produces an empty first element. "/Quararex/Things" splits into ["",
			// "Quararex", "Things"], and a trailing slash adds an empty last element.
			return uri.Split(WEBAPP_PATH_DELIMITER.ToCharArray());
		}

		/// <summary>
		/// Only one trailing slash is trimmed. The cut starts after the first occurrence of
		/// servletName, so a servlet name that also appears earlier in the path moves the cut. For
		/// "/Quararex/Things/Pump1/" with "Things", the remainder is "/Pump1", which splits into
		/// ["", "Pump1"]. The first element is always empty when the remainder starts with "/".
		/// </summary>
		public static string[] splitURL(string requestURI, string servletName)
		{
		    // Only one trailing slash is removed, so "/Quararex/Things//" keeps one. If
		    // servletName does not occur in requestURI, IndexOf returns -1 and the cut starts at
		    // servletName.Length - 1. For an absent "Things", the cut starts at index 5, and
		    // Substring throws if that index is past the end.
		    if (requestURI.EndsWith(WEBAPP_PATH_DELIMITER))
		    {
		    	requestURI = requestURI.Substring(0, requestURI.Length - 1);
		    }
			// find the servlet name, skip past it, then split the rest of the url
		    var pathInfoArray = requestURI.Substring(requestURI.IndexOf(servletName) + servletName.Length).Split(WEBAPP_PATH_DELIMITER.ToCharArray());
		    return pathInfoArray;
		}

		/// <summary>
		/// Each segment is appended only if every earlier one is non-null. A null entityName
		/// therefore drops characteristic and target even when they are set. ("Things", "Pump1",
		/// "Properties", null) gives "/Quararex/Things/Pump1/Properties", with no trailing slash,
		/// unlike buildBaseURL.
		/// </summary>
		public static string createURI(string entityType, string entityName, string characteristic, string target)
		{
            StringBuilder resource = new StringBuilder();
            resource.Append(WEBAPP_PATH_DELIMITER);
            resource.Append(WEBAPP_NAME);
            resource.Append(WEBAPP_PATH_DELIMITER);
            // StringBuilder.Append adds nothing for a null string, so a null entityType leaves
            // just "/Quararex/" before any later segments. For example, with entityName "Pump1"
            // the result is "/Quararex//Pump1".
            resource.Append(entityType);
            if (entityName != null)
            {
                resource.Append(WEBAPP_PATH_DELIMITER);
                resource.Append(entityName);
                if (characteristic != null)
                {
                    resource.Append(WEBAPP_PATH_DELIMITER);
                    resource.Append(characteristic);
                    if (target != null)
                    {
                        resource.Append(WEBAPP_PATH_DELIMITER);
                        resource.Append(target);
                    }
                }
            }
			return resource.ToString();
		}
    }
}
