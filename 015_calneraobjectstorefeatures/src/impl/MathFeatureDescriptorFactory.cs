/*
 * Builds formula feature descriptors from a JSON string or an existing MathFeatureParameter. It
 * returns null whenever the input cannot be turned into a complete descriptor.
 */
using System;
using System.Linq;

namespace calnera.objectstore.features.impl
{
    public class MathFeatureDescriptorFactory : FeatureDescriptorFactory<DoubleValueFeature>
    {
		/// <summary>
		/// Matches the id given to the base constructor; MathFeatureDescriptor reports it as its
		/// factory id.
		/// </summary>
		public const string ID = "calnera.objectstore.features.math";

		public MathFeatureDescriptorFactory() : base("calnera.objectstore.features.math", "Formula-based") { }

		public override string Description => "Derived value from existing feature values based on a formula";

		public override ICustomFeatureDescriptor<DoubleValueFeature> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            var p = MathFeatureParameter.FromJSON(parameter, version);
            if (p is null)
            {
                return null;
            }
            return CreateDescriptor(featureId, name, p);
		}

		public override ICustomFeatureDescriptor<DoubleValueFeature> CreateFromObject(string featureId, string name, object parameter)
		{
            var p = parameter as MathFeatureParameter;
            if (p is null)
            {
                return null;
            }
            return CreateDescriptor(featureId, name, p);
		}

        /// <summary>
        /// Each reference is resolved through FeatureRegistry by descriptor id, and its member is
        /// then found by name to get the member index. Order is kept, so each parameter name stays
        /// paired with its member. If any referenced descriptor or member is missing, the whole
        /// descriptor is rejected with null rather than built with a gap.
        /// </summary>
        public ICustomFeatureDescriptor<DoubleValueFeature> CreateDescriptor(string featureId, string name, MathFeatureParameter parameter)
        {
            var features = parameter.Features.Select(feat =>
            {
                var fd = FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureDescriptorId);
                if (fd is null)
                {
                    return null;
                }
                var memberInfo = fd.GetFeatureMemberInfos().FirstOrDefault(fmi => fmi.Name == feat.FeatureMemberName);
                if (memberInfo is null)
                {
                    return null;
                }
                return new MathFeatureDescriptorWithIndex<IFeature>(feat.Parameter, fd, memberInfo.Index);
            }).ToArray();

            if (features.Any(p => p == null))
            {
                return null;
            }

            return new MathFeatureDescriptor(featureId, name, parameter.Formula, parameter.DimensionLength, parameter.DimensionTime, features);
        }
    }
}
