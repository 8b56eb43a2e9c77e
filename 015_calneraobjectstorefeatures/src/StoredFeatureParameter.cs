/*
 * A serializable description of a stored feature: its identifier, its name, and a name, unit and
 * data type for each value. It converts to and from JSON. It also becomes a DbFeature whose value
 * identifiers come from the feature identifier and each value's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace calnera.objectstore.features;

public record StoredFeatureParameter : CustomFeatureParameter
{
	public string Identifier { get; set; }
	public string Name { get; set; }
	public StoredFeatureParameterValue[] Values { get; set; }

	public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
	{
		// Mapping has no effect; the same instance is returned.
		return this;
	}

	public static StoredFeatureParameter FromJSON(string json)
	{
		try
		{
			return JsonConvert.DeserializeObject<StoredFeatureParameter>(json);
		}
		catch (Exception)
		{
			// Any deserialization failure yields null instead of an exception.
			return null;
		}
	}

	public DbFeature AsDbFeature()
	{
		DbFeature dbFeature = new DbFeature()
		{
			FactoryId = "calnera.objectstore.features.stored",
			Identifier = Identifier,
			Name = Name,
			Parameter = ToJSON(),
		};
		var values = new List<DbFeatureValueInfo>(
					Values.Select((value, index) => new DbFeatureValueInfo()
					{
						Identifier = GetValueIdentifier(Identifier, index),
						Name = value.Name,
						Unit = value.Unit,
						FeatureValueType = ValueDataTypeUtil.GetDbValueType(value.DataType)
					}));
		dbFeature.Values = values;

		return dbFeature;
	}

	/// <summary>
	/// For example, identifier "area" and index 2 give "area.2".
	/// </summary>
	public static string GetValueIdentifier(string featureIdentifier, int valueIndex)
	{
		return $"{featureIdentifier}.{valueIndex}";
	}
}
