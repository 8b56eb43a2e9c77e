/*
 * Creates group statistics descriptors from saved JSON or from a parameter object, both through
 * CreateDescriptor. That method resolves the base feature through the global FeatureRegistry and
 * requires the chosen value index to exist and be numeric. Any failed step returns null, so
 * callers must handle a missing descriptor.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features.impl
{
    public class GroupStatisticsFeatureDescriptorFactory : FeatureDescriptorFactory<GroupStatisticsFeature>
    {
        /// <summary>
        /// Also returned as FactoryID by GroupStatisticsFeatureDescriptor.
        /// </summary>
        public const string ID = "calnera.objectstore.features.groupstatistics";

        public GroupStatisticsFeatureDescriptorFactory():base(ID, "Group Statistics")
        {

        }

        public override string Category => "Tracks, Groups";
        public override string Description => "Statistics (Min, Max, Mean) over a base feature for specific objects in tracks or groups";

        public override ICustomFeatureDescriptor<GroupStatisticsFeature> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            // Null when the JSON cannot be read.
            var componentParameter = GroupStatisticsFeatureParameter.FromJSON(parameter, version);
            if (componentParameter == null)
                return null;

            return CreateDescriptor(featureId, name, componentParameter);
        }

        public override ICustomFeatureDescriptor<GroupStatisticsFeature> CreateFromObject(string featureId, string name, Object parameter)
        {
            // A null or wrongly typed argument gives null.
            var otherParameter = parameter as GroupStatisticsFeatureParameter;
            if (otherParameter == null)
                return null;

            return CreateDescriptor(featureId, name, otherParameter);
        }

        public ICustomFeatureDescriptor<GroupStatisticsFeature> CreateDescriptor(string featureId, string name, GroupStatisticsFeatureParameter parameter)
        {
            // Check if the feature is in the registry
            var featureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureId);
            if (featureDescriptor == null)
                return null;

            // check if value is within range
            var valueIndex = parameter.Value;
            // Example: a base feature with ValueCount 4 accepts indexes 0 to 3.
            if (valueIndex < 0 || valueIndex >= featureDescriptor.ValueCount)
                return null;

            // only allow numeric values!
            var valueType = featureDescriptor.GetValueType(valueIndex);
            if (!valueType.IsNumeric())
                return null;

            // Tag, Subgroups and ObjectType are not checked here; they travel on inside the
            // parameter.
            return new GroupStatisticsFeatureDescriptor(featureId, name, featureDescriptor, parameter);
        }
    }
}
