/*
 * Creates object-count descriptors from JSON or from an ObjCountFeatureParameter, listed under the
 * "Tracks, Groups" category.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.objectstore.features.impl
{
    public class ObjCountFeatureDescriptorFactory : FeatureDescriptorFactory<ObjCountFeature>
    {
        /// <summary>
        /// Repeated in the base constructor call; ObjCountFeatureDescriptor reports it as its
        /// factory id.
        /// </summary>
        public const string ID = "calnera.objectstore.features.child";

        public ObjCountFeatureDescriptorFactory() : base("calnera.objectstore.features.child", "Object Count") { }

		public override string Category => "Tracks, Groups";

		public override string Description => "Count specific objects in tracks or groups";

		/// <summary>
		/// JSON that cannot be parsed yields null rather than a descriptor.
		/// </summary>
		public override ICustomFeatureDescriptor<ObjCountFeature> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            var p = ObjCountFeatureParameter.FromJSON(parameter);
            if (p is null)
            {
                return null;
            }
            return CreateDescriptor(featureId, name, p);
        }

        /// <summary>
        /// A parameter of any other type, or null, yields null.
        /// </summary>
        public override ICustomFeatureDescriptor<ObjCountFeature> CreateFromObject(string featureId, string name, object parameter)
        {
            var p = parameter as ObjCountFeatureParameter;
            if (p is null)
            {
                return null;
            }
            return CreateDescriptor(featureId, name, p);
        }

        /// <summary>
        /// No validation happens here; a null parameter is replaced with defaults by the
        /// descriptor's constructor.
        /// </summary>
        public ICustomFeatureDescriptor<ObjCountFeature> CreateDescriptor(string featureId, string name, ObjCountFeatureParameter parameter)
        {
            return new ObjCountFeatureDescriptor(featureId, name, parameter);
        }
    }
}
