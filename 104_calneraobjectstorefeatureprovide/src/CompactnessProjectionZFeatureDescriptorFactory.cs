/*
 * Builds compactness descriptors in three ways: from a JSON parameter string, from a parameter
 * object, or as four built-in defaults that each pair a feature ID and display name with a preset
 * parameter. Every path ends in a CompactnessProjectionZFeatureDescriptor holding the parameter,
 * which later names the area and perimeter features that descriptor reads.
 * GenerateFactoryDescriptorInfo maps each DescriptorType to its ID, name and parameter, and
 * CreateDefaultInstances calls it once per type.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

public class CompactnessProjectionZFeatureDescriptorFactory : FeatureDescriptorFactory<CompactnessProjectionZFeature>
{
    /// <summary>
    /// Factory ID; every descriptor made here returns it from its FactoryID property.
    /// </summary>
    public const string ID = "calnera.analysis.features.compactness";

    /// <inheritdoc/>
    public CompactnessProjectionZFeatureDescriptorFactory()
        : base(ID, "Compactness Projection (XY/Z)")
    {
    }

    public override string Category => "Segments";

    public override string Description => "Compactness Projection (XY/Z) based on a specific area and perimeter feature";

    /// <inheritdoc/>
    public override ICustomFeatureDescriptor<CompactnessProjectionZFeature>? CreateFromJson(string featureId, string name, string parameter, string version)
    {
        // A null result from parsing yields no descriptor; the version argument is not used.
        var p = CompactnessProjectionZParameter.FromJSON(parameter);
        return p == null ? null : CreateDescriptor(featureId, name, p);
    }

    /// <inheritdoc/>
    public override ICustomFeatureDescriptor<CompactnessProjectionZFeature>? CreateFromObject(string featureId, string name, object parameter)
    {
        // Any object that is not a CompactnessProjectionZParameter, including null, yields null.
        return parameter is not CompactnessProjectionZParameter p ? null : CreateDescriptor(featureId, name, p);
    }

    /// <summary>
    /// Shared by both Create paths; it wraps the parameter without checking it.
    /// </summary>
    public ICustomFeatureDescriptor<CompactnessProjectionZFeature>? CreateDescriptor(
        string featureId,
        string name,
        CompactnessProjectionZParameter parsedParameter)
    {
        return new CompactnessProjectionZFeatureDescriptor(featureId, name, parsedParameter);
    }

    /// <inheritdoc/>
    public override IEnumerable<ICustomFeatureDescriptor<CompactnessProjectionZFeature>> CreateDefaultInstances()
    {
        // Yields lazily in enum order; the two Crofton variants also get category tags, and the
        // filled-holes one gets both "Advanced" and "WithoutHoles".
        var infoVoxel = GenerateFactoryDescriptorInfo(DescriptorType.Voxel);
        yield return new CompactnessProjectionZFeatureDescriptor(infoVoxel.Item1, infoVoxel.Item2, infoVoxel.Item3);

        var infoMesh = GenerateFactoryDescriptorInfo(DescriptorType.Mesh);
        yield return new CompactnessProjectionZFeatureDescriptor(infoMesh.Item1, infoMesh.Item2, infoMesh.Item3);

        var infoCrofton = GenerateFactoryDescriptorInfo(DescriptorType.Crofton);
        yield return new CompactnessProjectionZFeatureDescriptor(infoCrofton.Item1, infoCrofton.Item2, infoCrofton.Item3) { Categories = ["Advanced"] };
        
        var infoCroftonFilled = GenerateFactoryDescriptorInfo(DescriptorType.CroftonFilledHoles);
        yield return new CompactnessProjectionZFeatureDescriptor(infoCroftonFilled.Item1, infoCroftonFilled.Item2, infoCroftonFilled.Item3) { Categories = ["Advanced", "WithoutHoles"] };
    }

    public enum DescriptorType
    {
        Voxel,
        Mesh,
        Crofton,
        CroftonFilledHoles,
    }

    /// <summary>
    /// Returns the feature ID, display name and preset parameter as a tuple, which callers read as
    /// Item1 to Item3.
    /// </summary>
    public static (string, string, CompactnessProjectionZParameter) GenerateFactoryDescriptorInfo(DescriptorType descriptorType)
    {
        switch (descriptorType)
        {
            case DescriptorType.Voxel:
                return ("calnera.analysis.features.compactness.voxel", "Compactness Projection (XY/Z, Voxel)", CompactnessProjectionZParameter.CreateForVoxel());
            case DescriptorType.Mesh:
                return ("calnera.analysis.features.compactness.mesh", "Compactness Projection (XY/Z, Mesh)", CompactnessProjectionZParameter.CreateForMesh());
            case DescriptorType.Crofton:
                return ("calnera.analysis.features.compactness.crofton", "Compactness Projection (XY/Z, Crofton)", CompactnessProjectionZParameter.CreateForCrofton());
            case DescriptorType.CroftonFilledHoles:
                return ("calnera.analysis.features.compactness.crofton-without-holes","Compactness Projection (XY/Z, Filled Holes, Crofton)", CompactnessProjectionZParameter.CreateForCroftonWithoutHoles());

            // Values outside the four defined members, such as a cast integer, throw.
            default:
                throw new ArgumentOutOfRangeException(nameof(descriptorType), descriptorType, null);
        }
    }
}
