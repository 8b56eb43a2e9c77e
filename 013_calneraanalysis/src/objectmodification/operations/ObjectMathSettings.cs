/*
 * Holds the JSON-serialized settings of an object math modification. CreateDefault returns
 * subtraction with full connectivity, no restriction to overlapping objects and no restriction to
 * modified objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Reflection;

namespace calnera.analysis.objectmodification.operations
{
	[Obfuscation(Exclude = true, ApplyToMembers = true)]
	public class ObjectMathSettings
	{
		/// <summary>
		/// StringEnumConverter writes the modification as its enum name rather than its number, so
		/// the saved JSON keeps the name.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public ObjectMathModification Modification;

		public bool MergeOnlyOverlappingObjects;

		public bool UseFullConnectivity;

		public bool OnlyModifiedObjects;

		public string ObjectNamePattern;

		public static ObjectMathSettings CreateDefault()
		{
			return new ObjectMathSettings
			{
				Modification = ObjectMathModification.Subtract,
				MergeOnlyOverlappingObjects = false,
				UseFullConnectivity = true,
				OnlyModifiedObjects = false,
				ObjectNamePattern = "$n ($o)"
			};
		}
	}
}
