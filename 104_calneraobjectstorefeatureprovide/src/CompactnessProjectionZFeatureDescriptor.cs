/*
 * Describes the compactness feature for one object type and computes it from three other
 * registered features. Value 1 of the convex projected properties feature is read as the convex
 * perimeter, and the parameter names an area feature and a perimeter feature together with their
 * value indices. CreateInstance looks up all three descriptors in FeatureRegistry.Instance, checks
 * the requested value indices, and asks each descriptor for its feature instance for the same
 * object. It then combines the results into roundness, convexity and equivalent diameter. The
 * dependency members report the same three feature IDs and the value members read from them.
 */
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstore.featureprovider;

public class CompactnessProjectionZFeatureDescriptor : FeatureDescriptor<CompactnessProjectionZFeature>, ICustomFeatureDescriptor<CompactnessProjectionZFeature>, IDependentFeatureDescriptor<CompactnessProjectionZFeature>
{
    /// <summary>
    /// Index of the value read from the convex projected properties feature; both
    /// MemberDependencies and CreateInstance use it.
    /// </summary>
    private const int ConvexPerimeterValue = 1;
    /// <summary>
    /// Set only by the three-argument constructor; members that read it use the null-forgiving
    /// operator and assume it was supplied.
    /// </summary>
    private CompactnessProjectionZParameter? m_parameter;

    public CompactnessProjectionZFeatureDescriptor(string featureId, string name, CompactnessProjectionZParameter parameter)
        : this(featureId, name)
    {
        m_parameter = parameter;
    }

    public CompactnessProjectionZFeatureDescriptor(string id, string name)
        : base(id, name)
    {
    }

    /// <inheritdoc/>
    public override string Group => "Segments";

    /// <inheritdoc/>
    public string FactoryID => CompactnessProjectionZFeatureDescriptorFactory.ID;

    /// <inheritdoc/>
    CompactnessProjectionZFeature? IFeatureDescriptor<CompactnessProjectionZFeature>.CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        => CreateInstance(context, objectId, token);

    /// <inheritdoc/>
    public override ObjectParts GetRequiredParts() => ObjectParts.Header | ObjectParts.Geometries;

    /// <inheritdoc/>
    public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == 30;

    /// <inheritdoc/>
    public bool CanRename => m_parameter!.CanRename;

    /// <inheritdoc/>
    string[] IDependentFeatureDescriptor<CompactnessProjectionZFeature>.Dependencies => 
        [
            "calnera.analysis.features.convex-projected-properties",
            m_parameter!.FeatureArea, 
            m_parameter!.FeaturePerimeter, 
        ];

    /// <inheritdoc/>
    IEnumerable<(IFeatureDescriptor<IFeature>, string)> IDependentFeatureDescriptor<CompactnessProjectionZFeature>.MemberDependencies
    {
        get
        {
            // Descriptors missing from the registry are skipped, so the sequence can hold fewer
            // than three entries.
            var qFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.convex-projected-properties");
            if (qFeatureDescriptor is not null)
                yield return (qFeatureDescriptor, qFeatureDescriptor.GetMemberName(ConvexPerimeterValue));

            var areaFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter!.FeatureArea);
            if (areaFeatureDescriptor is not null)
                yield return (areaFeatureDescriptor, areaFeatureDescriptor.GetMemberName(m_parameter!.ValueArea));

            var perimeterFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter!.FeaturePerimeter);
            if (perimeterFeatureDescriptor is not null)
                yield return (perimeterFeatureDescriptor, perimeterFeatureDescriptor.GetMemberName(m_parameter!.ValuePerimeter));
        }
    }

    /// <inheritdoc/>
    bool IDependentFeatureDescriptor<CompactnessProjectionZFeature>.DependsOn(string featureId) => 
        "calnera.analysis.features.convex-projected-properties" == featureId
        || m_parameter!.FeatureArea == featureId
        || m_parameter!.FeaturePerimeter == featureId;

    /// <inheritdoc/>
    CustomFeatureParameter ICustomFeatureDescriptor<CompactnessProjectionZFeature>.Parameter => m_parameter!;

    /// <inheritdoc/>
    public void Rename(string name)
    {
        Name = name;
    }

    /// <inheritdoc/>
    public override CompactnessProjectionZFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var convexDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.convex-projected-properties");
        // The convex feature needs at least two values so that index 1 exists; otherwise no
        // feature is produced.
        if (convexDescriptor is null || convexDescriptor.ValueCount <= ConvexPerimeterValue)
            return null;

        var featureAreaDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter!.FeatureArea);
        // The area value index must lie in [0, ValueCount); for a descriptor with three values,
        // indices 0 to 2 pass and 3 returns null.
        if (featureAreaDescriptor is null || m_parameter!.ValueArea < 0 || m_parameter!.ValueArea >= featureAreaDescriptor.ValueCount)
            return null;

        var featurePerimeterDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter!.FeaturePerimeter);
        if (featurePerimeterDescriptor is null || m_parameter!.ValuePerimeter < 0 || m_parameter!.ValuePerimeter >= featurePerimeterDescriptor.ValueCount)
            return null;

        // Each dependency is computed for the same object, and a cancelled token or a null result
        // at any step ends with null.
        var qFeature = convexDescriptor.CreateInstance(context, objectId, token);
        if (token.IsCancellationRequested || (qFeature is null))
            return null;

        var areaFeature = featureAreaDescriptor.CreateInstance(context, objectId, token);
        if (token.IsCancellationRequested || areaFeature is null)
            return null;

        // When area and perimeter come from the same descriptor, its instance is reused rather
        // than computed twice.
        var perimeterFeature = featureAreaDescriptor == featurePerimeterDescriptor
                             ? areaFeature
                             : featurePerimeterDescriptor.CreateInstance(context, objectId, token);
        if (token.IsCancellationRequested || perimeterFeature is null)
            return null;

        // Convex perimeter and perimeter are scaled by 1e6 and area by 1e12, so all three are in
        // micrometre units before they are combined.
        var q = qFeature.GetDoubleValue(ConvexPerimeterValue) * 1e6;
        var area = areaFeature.GetDoubleValue(m_parameter.ValueArea) * 1e12; // m^2 -> µm^2
        var perimeter = perimeterFeature.GetDoubleValue(m_parameter.ValuePerimeter) * 1e6; // m -> µm

        // For a circle of radius r, area is πr² and the convex perimeter is 2πr, so roundness
        // 4π·πr²/(2πr)² is 1, and with an equal perimeter convexity is also 1. Diameter is that of
        // a circle with the same area, so 100 µm² gives about 11.28 µm.
        return new CompactnessProjectionZFeature
        {
            RoundnessConvex = 4 * Math.PI * area / (q * q),
            Convexity = q / perimeter,
            Diameter = Length.Micrometers(Math.Sqrt(4 * area / Math.PI)).Value, // µm
        };
    }
}
