namespace calnera.objectstore.features
{
	/// <summary>
	/// Factory to create persistent feature descriptor.
	/// The "persistent features" are a collection of feature values which have been calculated in another process and are read from the ObjectStore.
	/// The factory is able to create an feature description with an specific number of values with different data types and units.
	/// </summary>
	public class PersistentFeatureDescriptorFactory : FeatureDescriptorFactory<GenericFeature>
	{
        /// <summary>
        /// This id is also stored as each descriptor's FactoryID, so changing it affects lookup of
        /// stored features.
        /// </summary>
        public const string Id = "calnera.objectstore.features.persistent.2";
        
		public PersistentFeatureDescriptorFactory() : base(Id, "Persistent")
		{
		}
		
		public override string Description => "Persistent Feature values";

		public override ICustomFeatureDescriptor<GenericFeature> CreateFromJson(string featureId, string name, string parameter, string version)
		{
			// Without a parameter, the value layout is unknown, so no descriptor is created.
			if (string.IsNullOrEmpty(parameter))
			{
				return null;
			}

			PersistentFeatureParameter par = PersistentFeatureParameter.FromJSON(parameter);
			// The id and name passed in override any values read from the JSON.
			par.Identifier = featureId;
			par.Name = name;
			return new PersistentFeatureDescriptor(par);
		}

		public override ICustomFeatureDescriptor<GenericFeature> CreateFromObject(string featureId, string name, object parameter)
		{
			if (parameter is PersistentFeatureParameter persistentFeatureParameter)
			{
				// The caller's parameter object is changed in place before it is wrapped.
				persistentFeatureParameter.Identifier = featureId;
				persistentFeatureParameter.Name = name;
				return new PersistentFeatureDescriptor(persistentFeatureParameter);
			}

			return null;
		}
	}

	public record PersistentFeatureParameterValue
	{
		public string FeatureDescriptorId { get; set; }
		public string FeatureDescriptorName { get; set; }
		public string FeatureMemberName { get; set; }
		public string FeatureMemberDescription { get; set; }
		public string Unit { get; set; }
		public ValueDataType DataType { get; set; }
	}
}
