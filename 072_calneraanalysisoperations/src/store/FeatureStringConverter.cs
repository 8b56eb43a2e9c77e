/*
 * Converts feature value references to names and back through the global feature registry, for the
 * export operation's scriptable string properties. A feature with several values is named as its
 * name, a dot, then the value's name.
 */
#region Using Directives

using System.Linq;
using calnera.objectstore.features;

#endregion

namespace calnera.analysisoperations.store
{
    internal static class FeatureStringConverter
    {
        public static string[] FeaturesToString(FeatureValueReference[] features)
        {
            if (features == null)
                return [];

            // Unregistered features become null and are dropped, so the output can be shorter than
            // the input.
            return features.Select(FeatureToString).Where(str => str != null).ToArray();
        }

        public static FeatureValueReference[] StringToFeatures(string[] stringArray)
        {
            if (stringArray == null)
                return [];

            // Only null strings are filtered here; an unknown name throws from StringToFeature.
            return stringArray.Select(StringToFeature).Where(f => f != null).ToArray();
        }

        public static string FeatureToString(FeatureValueReference feature)
        {
            if (feature == null)
                return null;

            var desc = FeatureRegistry.Instance.GetFeatureDescriptor(feature.FeatureId);
            if (desc == null)
                return null;

            // Example: a descriptor named X with three values and index 1 gives X, a dot, then the
            // name of value 1. A single-valued feature uses only its name.
            if (desc.ValueCount > 1)
                return string.Format("{0}.{1}", desc.Name, desc.GetValueName(feature.ValueIndex));
            return desc.Name;
        }

        public static FeatureValueReference StringToFeature(string value)
        {
            if (value == null)
                return null;

            int valueIdx;
            var desc = FeatureRegistry.Instance.FindFeatureByName(value, out valueIdx);
            // A negative value index is rejected like an unknown name.
            if (desc == null || valueIdx < 0)
                throw new System.ArgumentException("Unknown feature: " + value);

            return new FeatureValueReference(desc.Id, valueIdx);
        }
    }
}
