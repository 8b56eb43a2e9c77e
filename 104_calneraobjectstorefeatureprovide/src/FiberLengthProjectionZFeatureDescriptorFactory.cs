/*
 * Builds fiber-length-projection descriptors in three ways: from a JSON string, from a parameter
 * object, or as two defaults whose parameters come from
 * FiberLengthProjectionZParameter.CreateForVoxel and CreateForMesh. Each path ends in a
 * FiberLengthProjectionZFeatureDescriptor holding the parameter. When a parse fails or the
 * parameter has the wrong type, the caller gets null instead of a descriptor.
 */
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace calnera.objectstore.featureprovider
{
    public class FiberLengthProjectionZFeatureDescriptorFactory :
        FeatureDescriptorFactory<FiberLengthProjectionZFeature>
    {
        public const string ID = "calnera.analysis.features.fiber-length-projected";

        public FiberLengthProjectionZFeatureDescriptorFactory()
            : base(ID, "Fiber Length Projection (XY/Z)")
        {
        }

        public override string Category => "Segments";

        public override string Description => "Fiber Length Projection (XY/Z) based on a specific area and perimeter feature";

        public override ICustomFeatureDescriptor<FiberLengthProjectionZFeature> CreateFromJson(string featureId, string name, string parameter, string version)
        {
            // A null result from FromJSON is passed back as null.
            var parsedParameter = FiberLengthProjectionZParameter.FromJSON(parameter);

            if (parsedParameter == null)
                return null;

            return CreateDescriptor(featureId, name, parsedParameter);
        }

        public override ICustomFeatureDescriptor<FiberLengthProjectionZFeature> CreateFromObject(string featureId, string name, object parameter)
        {
            // The as-cast gives null for a null argument or any other type, which also returns
            // null.
            var parsedParameter = parameter as FiberLengthProjectionZParameter;

            if (parsedParameter == null)
                return null;

            return CreateDescriptor(featureId, name, parsedParameter);
        }

        public ICustomFeatureDescriptor<FiberLengthProjectionZFeature> CreateDescriptor(string featureId, string name, FiberLengthProjectionZParameter parsedParameter)
        {
            return new FiberLengthProjectionZFeatureDescriptor(featureId, name, parsedParameter);
        }

        /// <summary>
        /// Yields lazily: the voxel descriptor comes first, then the mesh one, and each parameter
        /// is created only when the sequence reaches it.
        /// </summary>
        public override IEnumerable<ICustomFeatureDescriptor<FiberLengthProjectionZFeature>> CreateDefaultInstances()
        {
            // voxel based descriptor
            {
                var (id, name, parameter) = GenerateFactoryDescriptorInfo(DescriptorType.Voxel);
                yield return new FiberLengthProjectionZFeatureDescriptor(id, name, parameter);
            }

            // mesh based descriptor
            {
                var (id, name, parameter) = GenerateFactoryDescriptorInfo(DescriptorType.Mesh);
                yield return new FiberLengthProjectionZFeatureDescriptor(id, name, parameter);
            }
        }

        /// <summary>
        /// Selects which default descriptor GenerateFactoryDescriptorInfo builds. The numeric
        /// values are set explicitly.
        /// </summary>
        public enum DescriptorType
        {
            Voxel = 0,
            Mesh = 1
        }

        /// <summary>
        /// Derives ID and display name from the factory ID with a .voxel or .mesh suffix, so the
        /// two defaults never share an ID. Any other value, e.g. (DescriptorType)2, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static (string id, string name, FiberLengthProjectionZParameter parameter) GenerateFactoryDescriptorInfo(DescriptorType descriptorType)
        {
            return descriptorType switch
            {
                DescriptorType.Voxel => ($"{ID}.voxel", $"Fiber Length Projection (XY/Z, Voxel)", FiberLengthProjectionZParameter.CreateForVoxel()),
                DescriptorType.Mesh => ($"{ID}.mesh", $"Fiber Length Projection (XY/Z, Mesh)", FiberLengthProjectionZParameter.CreateForMesh()),
                _ => throw new ArgumentOutOfRangeException(nameof(descriptorType), descriptorType, null),
            };
        }
    }
}
