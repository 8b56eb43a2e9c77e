/*
 * Builds descriptors for the is-frame-touched feature from either a JSON string or an already
 * typed parameter object. Both routes end in CreateDescriptor, which derives the feature id and
 * display name from the parameter's frame tag and planewise flag, so equal parameters always yield
 * equal ids.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider
{
	public class IsFrameTouchedFeatureDescriptorFactory : FeatureDescriptorFactory<IsFrameTouchedFeature>
	{
		public const string ID = "calnera.analysis.features.is-frame-touched";

		public IsFrameTouchedFeatureDescriptorFactory() : base(IsFrameTouchedFeatureDescriptorFactory.ID, "Is Frame Touched")
		{
		}

		public override string Category => "Common";

		public override string Description => "Returns whether an object touches a frame defined by the objects with a given tag.";

		/// <inheritdoc/>
		public override ICustomFeatureDescriptor<IsFrameTouchedFeature>? CreateFromJson(string featureId, string name, string parameter, string version)
		{
			// FromJSON catches any deserialization exception and returns null, so malformed JSON
			// ends as a null descriptor rather than a thrown error; the version argument is never
			// read.
			var jsonParameter = IsFrameTouchedFeatureParameter.FromJSON(parameter);
			if (jsonParameter == null)
				return null;
			return CreateDescriptor(featureId, name, jsonParameter);
		}

		/// <inheritdoc/>
		public override ICustomFeatureDescriptor<IsFrameTouchedFeature>? CreateFromObject(string featureId, string name, object parameter)
		{
			// A null argument or an object of any other type makes the cast yield null, and the
			// method returns null.
			var typeCastedParameter = parameter as IsFrameTouchedFeatureParameter;
			if (typeCastedParameter == null)
				return null;
			return CreateDescriptor(featureId, name, typeCastedParameter);
		}

		// Generate Descriptor Information
		public static string GetFeatureId(IsFrameTouchedFeatureParameter parameter)
		{
			var tag = parameter.FrameTag;
			var dim = parameter.PerformPlanewise ? "2D" : "3D";
			// For example, tag "Border" with PerformPlanewise true gives
			// "calnera.analysis.features.is-frame-touched [Border,2D]"; with false it ends in
			// "[Border,3D]".
			return $"{ID} [{tag},{dim}]";
		}

		public static string GetFeatureName(IsFrameTouchedFeatureParameter parameter)
		{
			if (parameter.PerformPlanewise)
				return $"Is Frame Touched ({parameter.FrameTag}, 2D)";
			else
				return $"Is Frame Touched ({parameter.FrameTag})";
		}

		public static (string featureId, string name, IsFrameTouchedFeatureParameter parameter) GenerateFactoryDescriptorInfo(IsFrameTouchedFeatureParameter parameter) => (GetFeatureId(parameter), GetFeatureName(parameter), parameter);

		public ICustomFeatureDescriptor<IsFrameTouchedFeature>? CreateDescriptor(string featureId, string name, IsFrameTouchedFeatureParameter parameter)
		{
			// The featureId and name passed in are overwritten, so the descriptor always carries
			// the values derived from the parameter, whatever the caller supplied.
			featureId = GetFeatureId(parameter);
			name = GetFeatureName(parameter);
			return new IsFrameTouchedFeatureDescriptor(featureId, name, parameter);
		}
	}
}
