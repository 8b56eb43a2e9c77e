using System.Collections.Generic;

namespace com.quararex.relationships
{
	/// <summary>Holds the relationship and entity type lists (imported with using static).</summary>
	public static class RelationshipTypes
	{
	/// <summary>
	/// The names of the relationships between platform entities, used as XML element names of
	/// metadata (Java-enum style: name(), valueOf()).
	/// </summary>
	public sealed class QuararexRelationshipTypes
	{
		public static readonly QuararexRelationshipTypes Unknown = new QuararexRelationshipTypes("Unknown");
		public static readonly QuararexRelationshipTypes Thing = new QuararexRelationshipTypes("Thing");
		public static readonly QuararexRelationshipTypes DataShape = new QuararexRelationshipTypes("DataShape");
		public static readonly QuararexRelationshipTypes DataTableEntry = new QuararexRelationshipTypes("DataTableEntry");
		public static readonly QuararexRelationshipTypes StreamEntry = new QuararexRelationshipTypes("StreamEntry");
		public static readonly QuararexRelationshipTypes EventData = new QuararexRelationshipTypes("EventData");
		public static readonly QuararexRelationshipTypes ConfigurationTable = new QuararexRelationshipTypes("ConfigurationTable");
		public static readonly QuararexRelationshipTypes ConfigurationTables = new QuararexRelationshipTypes("ConfigurationTables");
		public static readonly QuararexRelationshipTypes EventDefinition = new QuararexRelationshipTypes("EventDefinition");
		public static readonly QuararexRelationshipTypes EventDefinitions = new QuararexRelationshipTypes("EventDefinitions");
		public static readonly QuararexRelationshipTypes FieldDefinition = new QuararexRelationshipTypes("FieldDefinition");
		public static readonly QuararexRelationshipTypes FieldDefinitions = new QuararexRelationshipTypes("FieldDefinitions");
		public static readonly QuararexRelationshipTypes PropertyDefinition = new QuararexRelationshipTypes("PropertyDefinition");
		public static readonly QuararexRelationshipTypes PropertyDefinitions = new QuararexRelationshipTypes("PropertyDefinitions");
		public static readonly QuararexRelationshipTypes ServiceDefinition = new QuararexRelationshipTypes("ServiceDefinition");
		public static readonly QuararexRelationshipTypes ServiceDefinitions = new QuararexRelationshipTypes("ServiceDefinitions");
		public static readonly QuararexRelationshipTypes ServiceMapping = new QuararexRelationshipTypes("ServiceMapping");
		public static readonly QuararexRelationshipTypes ServiceMappings = new QuararexRelationshipTypes("ServiceMappings");
		public static readonly QuararexRelationshipTypes ParameterDefinitions = new QuararexRelationshipTypes("ParameterDefinitions");
		public static readonly QuararexRelationshipTypes ResultType = new QuararexRelationshipTypes("ResultType");
		public static readonly QuararexRelationshipTypes Inputs = new QuararexRelationshipTypes("Inputs");
		public static readonly QuararexRelationshipTypes Outputs = new QuararexRelationshipTypes("Outputs");

		public static IEnumerable<QuararexRelationshipTypes> values
		{
			get
			{
				yield return Unknown; yield return Thing; yield return DataShape; yield return DataTableEntry;
				yield return StreamEntry; yield return EventData; yield return ConfigurationTable; yield return ConfigurationTables;
				yield return EventDefinition; yield return EventDefinitions; yield return FieldDefinition; yield return FieldDefinitions;
				yield return PropertyDefinition; yield return PropertyDefinitions; yield return ServiceDefinition; yield return ServiceDefinitions;
				yield return ServiceMapping; yield return ServiceMappings; yield return ParameterDefinitions; yield return ResultType;
				yield return Inputs; yield return Outputs;
			}
		}

		private readonly string _name;

		private QuararexRelationshipTypes(string name)
		{
			_name = name;
		}

		public string name() => _name;

		public override string ToString() => _name;

		/// <summary>Exact name match; an unknown name gives Unknown.</summary>
		public static QuararexRelationshipTypes valueOf(string name)
		{
			foreach (var v in values)
				if (v._name == name) return v;
			return Unknown;
		}
	}

	/// <summary>
	/// The entity kinds of the platform. The code is the entity type number the native SDK takes
	/// (twCSdk entity type enum).
	/// </summary>
	public sealed class QuararexEntityTypes
	{
		public static readonly QuararexEntityTypes Unknown = new QuararexEntityTypes(0, "Unknown");
		public static readonly QuararexEntityTypes Things = new QuararexEntityTypes(1, "Things");
		public static readonly QuararexEntityTypes ThingShapes = new QuararexEntityTypes(2, "ThingShapes");
		public static readonly QuararexEntityTypes ThingTemplates = new QuararexEntityTypes(3, "ThingTemplates");
		public static readonly QuararexEntityTypes DataShapes = new QuararexEntityTypes(4, "DataShapes");
		public static readonly QuararexEntityTypes Subsystems = new QuararexEntityTypes(5, "Subsystems");
		public static readonly QuararexEntityTypes Resources = new QuararexEntityTypes(6, "Resources");

		public static IEnumerable<QuararexEntityTypes> values
		{
			get
			{
				yield return Unknown; yield return Things; yield return ThingShapes; yield return ThingTemplates;
				yield return DataShapes; yield return Subsystems; yield return Resources;
			}
		}

		private readonly byte _code;
		private readonly string _name;

		private QuararexEntityTypes(byte code, string name)
		{
			_code = code;
			_name = name;
		}

		public byte code() => _code;

		public string name() => _name;

		public override string ToString() => _name;

		public static QuararexEntityTypes valueOf(string name)
		{
			foreach (var v in values)
				if (v._name == name) return v;
			return Unknown;
		}
	}
	}
}
