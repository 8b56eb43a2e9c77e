using System;
using System.Collections.Generic;
using com.quararex.types;

namespace com.quararex.types.constants
{
	/// <summary>
	/// The aspect names of property, field, service and event definitions, with the base type of
	/// each. In XML an aspect is an attribute "aspect.&lt;name&gt;".
	/// </summary>
	public static class Aspects
	{
		public const string ASPECT_PREFIX = "aspect";
		public const char QUALIFIER_SEPARATOR = '.';

		public const string ASPECT_CACHETIME = "cacheTime";
		public const string ASPECT_DATACHANGETHRESHOLD = "dataChangeThreshold";
		public const string ASPECT_DATACHANGETYPE = "dataChangeType";
		public const string ASPECT_DATASHAPE = "dataShape";
		public const string ASPECT_DEFAULTVALUE = "defaultValue";
		public const string ASPECT_EXPRESSION = "expression";
		public const string ASPECT_ISADMIN = "isAdmin";
		public const string ASPECT_ISALLOWOVERRIDE = "isAllowOverride";
		public const string ASPECT_ISASYNC = "isAsync";
		public const string ASPECT_ISBUILTIN = "isBuiltIn";
		public const string ASPECT_ISDATATABLEENTRY = "isDataTableEntry";
		public const string ASPECT_ISDELETED = "isDeleted";
		public const string ASPECT_ISEDITABLE = "isEditable";
		public const string ASPECT_ISENTITYDATASHAPE = "isEntityDataShape";
		public const string ASPECT_ISFOLDED = "isFolded";
		public const string ASPECT_ISHIDDEN = "isHidden";
		public const string ASPECT_ISNULLABLE = "isNullable";
		public const string ASPECT_ISPERSISTENT = "isPersistent";
		public const string ASPECT_ISPRIMARYKEY = "isPrimaryKey";
		public const string ASPECT_ISREADONLY = "isReadOnly";
		public const string ASPECT_ISREMOTE = "isRemote";
		public const string ASPECT_ISREQUIRED = "isRequired";
		public const string ASPECT_ISSTREAMENTRY = "isStreamEntry";
		public const string ASPECT_ISUSER = "isUser";
		public const string ASPECT_MINIMUMVALUE = "minimumValue";
		public const string ASPECT_MAXIMUMVALUE = "maximumValue";

		/// <summary>Every known aspect and its base type; null means the type of the owning field.</summary>
		public static readonly Dictionary<string, BaseTypes> ALL_ASPECTS = new Dictionary<string, BaseTypes>
		{
			{ ASPECT_CACHETIME, BaseTypes.NUMBER },
			{ ASPECT_DATACHANGETHRESHOLD, BaseTypes.NUMBER },
			{ ASPECT_DATACHANGETYPE, BaseTypes.STRING },
			{ ASPECT_DATASHAPE, BaseTypes.DATASHAPENAME },
			{ ASPECT_DEFAULTVALUE, null },
			{ ASPECT_EXPRESSION, BaseTypes.STRING },
			{ ASPECT_ISADMIN, BaseTypes.BOOLEAN },
			{ ASPECT_ISALLOWOVERRIDE, BaseTypes.BOOLEAN },
			{ ASPECT_ISASYNC, BaseTypes.BOOLEAN },
			{ ASPECT_ISBUILTIN, BaseTypes.BOOLEAN },
			{ ASPECT_ISDATATABLEENTRY, BaseTypes.BOOLEAN },
			{ ASPECT_ISDELETED, BaseTypes.BOOLEAN },
			{ ASPECT_ISEDITABLE, BaseTypes.BOOLEAN },
			{ ASPECT_ISENTITYDATASHAPE, BaseTypes.BOOLEAN },
			{ ASPECT_ISFOLDED, BaseTypes.BOOLEAN },
			{ ASPECT_ISHIDDEN, BaseTypes.BOOLEAN },
			{ ASPECT_ISNULLABLE, BaseTypes.BOOLEAN },
			{ ASPECT_ISPERSISTENT, BaseTypes.BOOLEAN },
			{ ASPECT_ISPRIMARYKEY, BaseTypes.BOOLEAN },
			{ ASPECT_ISREADONLY, BaseTypes.BOOLEAN },
			{ ASPECT_ISREMOTE, BaseTypes.BOOLEAN },
			{ ASPECT_ISREQUIRED, BaseTypes.BOOLEAN },
			{ ASPECT_ISSTREAMENTRY, BaseTypes.BOOLEAN },
			{ ASPECT_ISUSER, BaseTypes.BOOLEAN },
			{ ASPECT_MINIMUMVALUE, null },
			{ ASPECT_MAXIMUMVALUE, null },
		};

		/// <summary>True for aspects whose value has the base type of the field they belong to.</summary>
		public static bool isTypeSpecific(string aspectName)
		{
			return ALL_ASPECTS.TryGetValue(aspectName, out var type) && type == null;
		}

		/// <summary>The base type of a known aspect; unknown or type-specific aspects are strings.</summary>
		public static BaseTypes getAspectType(string aspectName)
		{
			return ALL_ASPECTS.TryGetValue(aspectName, out var type) && type != null ? type : BaseTypes.STRING;
		}

		public static string createQualifiedName(string prefix, string name)
		{
			return prefix + QUALIFIER_SEPARATOR + name;
		}

		/// <summary>Splits "prefix.name" at the first separator; a name without one gives an empty prefix.</summary>
		public static string[] splitQualifiedName(string qualifiedName)
		{
			int index = qualifiedName.IndexOf(QUALIFIER_SEPARATOR);
			if (index < 0)
				return new[] { string.Empty, qualifiedName };
			return new[] { qualifiedName.Substring(0, index), qualifiedName.Substring(index + 1) };
		}
	}
}
