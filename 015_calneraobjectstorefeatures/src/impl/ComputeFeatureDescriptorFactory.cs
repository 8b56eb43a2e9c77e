/*
 * Creates compute feature descriptors from stored JSON or from a parameter object, under a fixed
 * factory id. Both paths end in CreateDescriptor. It resolves the two source features through the
 * global FeatureRegistry and checks each value index before building the descriptor. Any failure
 * returns null instead of throwing, so callers must handle a missing descriptor.
 */
using calnera.ImageAbstraction;
using System;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objectstore.features.impl
{
    public class ComputeFeatureDescriptorFactory : FeatureDescriptorFactory<DoubleValueFeature>
    {
        /// <summary>
        /// Also returned as FactoryID by ComputeFeatureDescriptor, which links saved parameters
        /// back to this factory.
        /// </summary>
        public const string ID = "calnera.objectstore.features.compute";

        public ComputeFeatureDescriptorFactory() : base(ID, "Compute")
        {

        }

        public override string Description => "Derived value (product, ratio) from 2 existing feature values";

        public override ICustomFeatureDescriptor<DoubleValueFeature> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            // The version is passed on so parameters saved under "3.0" get translated; unreadable
            // JSON gives null.
            var computeParameter = ComputeFeatureParameter.FromJSON(parameter, version);
            if (computeParameter == null)
                return null;

            return CreateDescriptor(featureId, name, computeParameter);
        }

        public override ICustomFeatureDescriptor<DoubleValueFeature> CreateFromObject(string featureId, string name, Object parameter)
        {
            // A null argument or any other parameter type gives null.
            var otherParameter = parameter as ComputeFeatureParameter;
            if (otherParameter == null)
                return null;

            return CreateDescriptor(featureId, name, otherParameter);
        }

        public ICustomFeatureDescriptor<DoubleValueFeature> CreateDescriptor(string featureId, string name, ComputeFeatureParameter parameter)
        {
            // Check if the feature is in the registry
            var featureDescriptorA = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureA);
            if (featureDescriptorA == null)
                return null;

            // check if value is within range and numeric
            if (parameter.ValueA < 0 || parameter.ValueA >= featureDescriptorA.ValueCount)
                return null;

            // Reached only with an index from 0 to ValueCount - 1, e.g. 0 to 2 when ValueCount is
            // 3. Non-numeric members are rejected because the value is later read as a double.
            if (!featureDescriptorA.GetValueType(parameter.ValueA).IsNumeric())
                return null;

            // Check if the feature is in the registry
            var featureDescriptorB = FeatureRegistry.Instance.GetFeatureDescriptor(parameter.FeatureB);
            if (featureDescriptorB == null)
                return null;

            // check if value is within range and numeric
            if (parameter.ValueB < 0 || parameter.ValueB >= featureDescriptorB.ValueCount)
                return null;

            if (!featureDescriptorB.GetValueType(parameter.ValueB).IsNumeric())
                return null;

            // The operation type is not checked here; an unknown value makes the constructor
            // throw.
            return new ComputeFeatureDescriptor(featureId, name, featureDescriptorA, parameter.ValueA, featureDescriptorB, parameter.ValueB, parameter.Type);
        }
    }
}
