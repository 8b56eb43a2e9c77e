using System;
using System.Collections.Generic;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

/// <summary>
/// Factoy for creating FiberLengthProjectionZPixelFeatureDescriptor objects
/// </summary>
public class FiberLengthProjectionZPixelFeatureDescriptorFactory : FeatureDescriptorFactory<FiberLengthProjectionZPixelFeature>
{
    /// <summary>Descriptor types corresponding to voxel or mesh-based features.</summary>
    public enum DescriptorType
    {
        /// <summary>Voxel feature descriptors.</summary>
        Voxel,
        /// <summary>Mesh-based feature descriptors.</summary>
        Mesh
    }

    /// <summary>Feature ID</summary>
    public const string ID = "calnera.analysis.features.fiber-length-projected-pixel";

    /// <summary>
    /// Initializes a new instance of the FiberLengthProjectionZPixelFeatureDescriptorFactory class.
    /// </summary>
    public FiberLengthProjectionZPixelFeatureDescriptorFactory() : base(ID, "Fiber Length Projection (XY/Z, Pixel)")
    {
    }

    /// <summary>Gets the feature category.</summary>
    /// <value>The feature category.</value>
    public override string Category => FeatureDescriptorGroup.Segments;

    /// <summary>Creates the default instances.</summary>
    /// <returns>List of default fiber length feature descriptors.</returns>
    public override IEnumerable<ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature>> CreateDefaultInstances()
    {
        // Two default descriptors are produced, voxel and mesh, each with its own fixed ID and
        // parameter set.
        var infoVoxel = GenerateFactoryDescriptorInfo(DescriptorType.Voxel);
        yield return new FiberLengthProjectionZPixelFeatureDescriptor(infoVoxel.FeatureId, infoVoxel.Name, infoVoxel.Parameter);
        var infoMesh = GenerateFactoryDescriptorInfo(DescriptorType.Mesh);
        yield return new FiberLengthProjectionZPixelFeatureDescriptor(infoMesh.FeatureId, infoMesh.Name, infoMesh.Parameter);
    }

    /// <summary>Creates a new descriptor instance from a JSON formatted parameter.</summary>
    /// <param name="featureId">Feature descriptor ID.</param>
    /// <param name="name">Feature descriptor name.</param>
    /// <param name="parameter">Variant spceific parameter, which is JSON formatted.</param>
    /// <param name="version">Version of parameter format</param>
    /// <returns>Feature descriptor of this factoy.</returns>
    public override ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature>? CreateFromJson(string featureId, string name,
        string parameter, string version)
    {
        // Invalid JSON gives null from FromJSON, and then no descriptor is created. The version
        // argument is not consulted.
        var parsedParameter = FiberLengthProjectionZParameter.FromJSON(parameter);
        if (parsedParameter == null)
            return null;

        return CreateDescriptor(featureId, name, parsedParameter);

    }
    /// <summary>Creates a new descriptor instance from a passed parameter.</summary>
    /// <param name="name">Feature descriptor name.</param>
    /// <param name="parameter">Variant spceific parameter.</param>
    /// <param name="featureId">Feature descriptor ID.</param>
    /// <returns>Feature descriptor of this factoy.</returns>
    public override ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature>? CreateFromObject(string featureId, string name,
        object parameter)
    {
        // Any other parameter type, including null, gives null instead of throwing.
        if (parameter is not FiberLengthProjectionZParameter parsedParameter)
            return null;

        return CreateDescriptor(featureId, name, parsedParameter);
    }

    /// <summary>Creats a feature descriptor from the args.</summary>
    /// <param name="featureId">The feature identifier.</param>
    /// <param name="name">The name.</param>
    /// <param name="parsedParameter">The parameter.</param>
    /// <returns></returns>
    public ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature> CreateDescriptor(string featureId, string name,
        FiberLengthProjectionZParameter parsedParameter)
    {
        return new FiberLengthProjectionZPixelFeatureDescriptor(featureId, name, parsedParameter);
    }

    #region Description

    /// <summary>Gets the feature factory description.</summary>
    /// <value>The feature factory description.</value>
    public override string Description => "Fiber Length Projection (XY/Z, Pixel) based on a specific area and perimeter feature";

    /// <summary>Generate featureID, name and parameter for a factory-based feature descriptor</summary>
    /// <param name="descriptorType" >Voxel or mesh descriptor type.</param>
    public static (string FeatureId, string Name, FiberLengthProjectionZParameter Parameter) GenerateFactoryDescriptorInfo(DescriptorType descriptorType) => descriptorType switch
    {
        DescriptorType.Voxel => (
                                    "calnera.analysis.features.fiber-length-projected-pixel.voxel",
                                    "Fiber Length Projection (XY/Z, Pixel, Voxel)",
                                    FiberLengthProjectionZParameter.CreateForVoxelPixel()
                                ),
        DescriptorType.Mesh => (
                                    "calnera.analysis.features.fiber-length-projected-pixel.mesh",
                                    "Fiber Length Projection (XY/Z, Pixel, Mesh)",
                                    FiberLengthProjectionZParameter.CreateForMeshPixel()
                                ),
        _ => throw new ArgumentOutOfRangeException(nameof(descriptorType), descriptorType, null),
    };
    #endregion
}
