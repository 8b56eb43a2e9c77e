/*
 * Defines a registry feature holding one double named Probability, under identifiers prefixed
 * oc.probability. CreateFeature reuses the registry's descriptor for a suffix or builds and
 * registers one, while IsFeature recognizes descriptors by their parameter values, not their
 * identifier.
 */
using System.Linq;
using calnera.objectstore.features;

namespace calnera.machinelearning.core.oc;

public static class ProbabilityFeature
{
    public static readonly string Id = "oc.probability";
    public static readonly string FeatureName = "Probability";
    public const int ValueIndex_Probability = 0;

    public static bool IsFeature(IFeatureDescriptor<IFeature> featureDescriptor)
    {
        if (featureDescriptor == null)
        {
            return false;
        }
        if (featureDescriptor is not StoredFeatureDescriptor storedDescriptor)
        {
            return false;
        }
        StoredFeatureParameterValue[] actualValues = storedDescriptor.Parameter.Values;
        StoredFeatureParameterValue[] expectedValues = CreateParameterValues();
        if (actualValues.Length != expectedValues.Length)
        {
            return false;
        }
        // Compared position by position on name, data type and unit; identifier and display name
        // are ignored, so any stored descriptor with one matching Probability value counts.
        return Enumerable.Range(0, actualValues.Length).All(index => IsSame(actualValues[index], expectedValues[index]));
    }
    public static StoredFeatureDescriptor CreateFeature(string id)
    {
        // For suffix abc the id is oc.probability.abc and the name Probability_abc; a repeat call
        // returns the registered descriptor.
        var existingFeature = FeatureRegistry.Instance.GetFeatureDescriptor($"{Id}.{id}");
        if (existingFeature != null)
        {
            // A non-stored descriptor already under that id yields null here instead of a new
            // registration.
            return existingFeature as StoredFeatureDescriptor;
        }
       
        StoredFeatureDescriptor storedDescriptor = new StoredFeatureDescriptor(new StoredFeatureParameter
        {
            Identifier = $"{Id}.{id}",
            Name = $"{FeatureName}_{id}",
            Values = CreateParameterValues(),
        });
        FeatureRegistry.Instance.AddCustomFeature(storedDescriptor);
        return storedDescriptor;
    }

    private static StoredFeatureParameterValue[] CreateParameterValues()
    {
        return new StoredFeatureParameterValue[]
        {
            new StoredFeatureParameterValue { Name = "Probability", DataType = ValueDataType.Double },
        };
    }

    private static bool IsSame(StoredFeatureParameterValue a, StoredFeatureParameterValue b)
    {
        return a.Name == b.Name && a.DataType == b.DataType && a.Unit == b.Unit;
    }
}
