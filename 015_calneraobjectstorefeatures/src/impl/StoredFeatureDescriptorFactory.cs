/*
 * Builds descriptors for stored features, either from a JSON parameter string or from a
 * StoredFeatureParameter object. Both entry points return null when no parameter can be obtained,
 * and otherwise they go through CreateDescriptor.
 */
using Newtonsoft.Json;

using units = calnera.units.dimensions;

namespace calnera.objectstore.features.impl;

public class StoredFeatureDescriptorFactory : FeatureDescriptorFactory<StoredFeature>
{
	public new const string ID = "calnera.objectstore.features.stored";

	public StoredFeatureDescriptorFactory() : base(ID, "Stored") { }

	public override string Description => "Stored feature values";

	public override ICustomFeatureDescriptor<StoredFeature>? CreateFromJson(string featureId, string name, string? parameter, string? version)
	{
		if(StoredFeatureParameter.FromJSON(parameter) is not { } op)
			return null;

		return CreateDescriptor(featureId, name, op);
	}

	public override ICustomFeatureDescriptor<StoredFeature>? CreateFromObject(string featureId, string name, object? parameter)
	{
		if(parameter is not StoredFeatureParameter op)
			return null;

		return CreateDescriptor(featureId, name, op);
	}

	/// <summary>
	/// Only the parameter reaches the StoredFeatureDescriptor; featureId and name are accepted but
	/// not passed on.
	/// </summary>
	public ICustomFeatureDescriptor<StoredFeature> CreateDescriptor(string featureId, string name, StoredFeatureParameter parameter)
		=> new StoredFeatureDescriptor(parameter);
}
