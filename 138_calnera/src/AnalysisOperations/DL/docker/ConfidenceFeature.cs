/*
 * Defines a one-value double feature for mean confidence, registers it with the global
 * FeatureRegistry under a given id on first request, and recognises descriptors with the same
 * value layout.
 */
#region using

using calnera.objectstore.features;

using System.Linq;

#endregion using

namespace AnalysisOperations.DL.docker
{
	class ConfidenceFeature
	{
		public const int ValueIndex_Confidence = 0;

		public const string FeatureName = "Mean Confidence";
		public const string FeatureId = "calnera.analysis.features.docker.mean-confidence";

		public static bool IsConfidenceFeature(IFeatureDescriptor<IFeature> featureDescriptor)
		{
			if (featureDescriptor is null)
				return false;

			if (featureDescriptor is not StoredFeatureDescriptor storedFeatureDescriptor)
				return false;

			var actualValues = storedFeatureDescriptor.Parameter.Values;
			var expectedValues = CreateParameterValues();

			if (actualValues.Length != expectedValues.Length)
				return false;

			// Matching is by value layout, not by id: each value must equal the expected one in
			// name, data type and unit, position by position.
			return Enumerable.Range(0, actualValues.Length)
				.All((index) => HasSameDefinition(actualValues[index], expectedValues[index]));
		}

		public static StoredFeatureDescriptor CreateFeature(string id)
		{
			var featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(id);

			// An existing registration under the id is reused; if it is not a
			// StoredFeatureDescriptor, the as-cast yields null.
			if (featureDescriptor is not null)
				return featureDescriptor as StoredFeatureDescriptor;

			var customFeatureDescriptor = new StoredFeatureDescriptor(new StoredFeatureParameter()
			{
				Identifier = id,
				Name = FeatureName,
				Values = CreateParameterValues()
			});

			// Once registered, later calls with this id return through the branch above.
			FeatureRegistry.Instance.AddCustomFeature(customFeatureDescriptor);

			return customFeatureDescriptor;
		}

		private static StoredFeatureParameterValue[] CreateParameterValues()
		{
			return new StoredFeatureParameterValue[]
			{
				new StoredFeatureParameterValue()
				{
					Name = "Weigthed Mean",
					DataType = ValueDataType.Double,
					Unit = default
				}
			};
		}

		private static bool HasSameDefinition(
			StoredFeatureParameterValue a,
			StoredFeatureParameterValue b)
		{
			return (a.Name == b.Name) && (a.DataType == b.DataType) && (a.Unit == b.Unit);
		}
	}
}
