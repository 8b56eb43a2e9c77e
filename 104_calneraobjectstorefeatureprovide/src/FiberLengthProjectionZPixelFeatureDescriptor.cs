using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider;

/// <summary>
/// This is a simple wrapping of the feature FiberLength
/// </summary>
[GenerateIndexAccessor]
public partial record FiberLengthProjectionZPixelFeature : IFeature
{
    /// <summary>
    /// Measured length of the fiber
    /// </summary>
    [UnitlessFeatureMember("FiberLength", 0, ValueDataType.Double)]
    public double FiberLength { get; init; }


    /// <summary>
    /// Width of the fiber
    /// </summary>
    [UnitlessFeatureMember("FiberWidth", 1, ValueDataType.Double)]
    public double FiberWidth { get; init; }
}

/// <summary>
/// This is a base implementation of a FiberLengthProjectionZPixelFeature with custom parameters.
/// </summary>
public class FiberLengthProjectionZPixelFeatureDescriptor : FeatureDescriptor<FiberLengthProjectionZPixelFeature>, ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature>, IDependentFeatureDescriptor<FiberLengthProjectionZPixelFeature>
{
    /// <summary>
    /// Stays null when only the two-argument constructor is used, and then every member that reads
    /// it throws.
    /// </summary>
    private FiberLengthProjectionZParameter m_parameter;

    /// <summary>
    /// Initializes a new instance of the FiberLengthProjectionZPixelFeatureDescriptor class.
    /// </summary>
    /// <param name="id">Feature descriptor ID</param>
    /// <param name="name">Name of feature</param>
    public FiberLengthProjectionZPixelFeatureDescriptor(string id, string name) : base(id, name)
    {
        // Lists this feature under the advanced category only.
        Categories = new[] { "Advanced" };
    }

    /// <summary>
    /// Initializes a new instance of the FiberLengthProjectionZPixelFeatureDescriptor class.
    /// </summary>
    /// <param name="featureId">Feature descriptor ID</param>
    /// <param name="name">Feature name</param>
    /// <param name="parameter">Variant specific parameter</param>
    public FiberLengthProjectionZPixelFeatureDescriptor(string featureId, string name, FiberLengthProjectionZParameter parameter)
        : this(featureId, name)
    {
        m_parameter = parameter;
    }

    #region IFeatureDescriptor implementation
    /// <summary>Gets the feature factory ID.</summary>
    public string FactoryID => FiberLengthProjectionZPixelFeatureDescriptorFactory.ID;

    /// <summary>Feature Group</summary>
    public override string Group => FeatureDescriptorGroup.Segments;

    /// <summary>Gets whether this feature can be renamed by the user.</summary>
    /// <value>
    ///   <c>true</c> if this feature can be renamed; otherwise, <c>false</c>.
    /// </value>
    public bool CanRename => m_parameter.CanRename;
    #endregion

    #region IDependentFeatureDescriptor implementation
    /// <summary>
    /// Feature IDs only; the area and perimeter may come from the same descriptor, and then the ID
    /// is listed twice.
    /// </summary>
    string[] IDependentFeatureDescriptor<FiberLengthProjectionZPixelFeature>.Dependencies => new[] { m_parameter.FeatureArea, m_parameter.FeaturePerimeter };

    IEnumerable<(IFeatureDescriptor<IFeature>, string)> IDependentFeatureDescriptor<FiberLengthProjectionZPixelFeature>.MemberDependencies
    {
        get
        {
            // A descriptor that is not registered is skipped silently, so fewer member
            // dependencies are reported.
            var descArea = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);
            if (descArea != null)
            {
                var areaID = descArea.GetMemberName(m_parameter.ValueArea);
                yield return (descArea, areaID);
            }

            var descPerimeter = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);
            if (descPerimeter != null)
            {
                var perimeterID = descPerimeter.GetMemberName(m_parameter.ValuePerimeter);
                yield return (descPerimeter, perimeterID);
            }
        }
    }

    /// <summary>
    /// The explicit interface implementation forwards to the public override so both call paths
    /// behave the same.
    /// </summary>
    FiberLengthProjectionZPixelFeature IFeatureDescriptor<FiberLengthProjectionZPixelFeature>.CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        return CreateInstance(context, objectId, token);
    }
    #endregion

    #region IFeatureDescriptor implementation

    /// <summary>Which parts of feature container are required to calculate features of this feature descriptor. This allows optimization to not calculate BBox, Center of mass, pixel and voxel count if not needed, for examples.</summary>
    /// <returns>The feature container parts, which are required for calculation of this feature (ie. ObjectParts.Statistic).</returns>
    public override ObjectParts GetRequiredParts() => ObjectParts.Geometries;

    /// <summary>Whether this feature is supported for the passed object type id.</summary>
    /// <param name="objectTypeID">Object type id of object to ask.</param>
    /// <returns>A value indicating whether this feature is supported.</returns>
    public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == (byte)KnownObjectType.Voxel ? true : false;

    #endregion

    #region IDependentFeatureDescriptor implementation
    /// <summary>Whether to has a dependency to the specified feature.</summary>
    /// <param name="featureId">Feature descriptor ID.</param>
    /// <returns>True, if depends on the specified feature.</returns>
    bool IDependentFeatureDescriptor<FiberLengthProjectionZPixelFeature>.DependsOn(string featureId)
    {
        // Matches the feature ID exactly; the selected value indices are not considered.
        return m_parameter.FeatureArea == featureId || m_parameter.FeaturePerimeter == featureId;
    }
    #endregion

    #region ICustomFeatureDescriptor implementation
    /// <summary>Gets the feature parameter.</summary>
    /// <value>The parameter.</value>
    CustomFeatureParameter ICustomFeatureDescriptor<FiberLengthProjectionZPixelFeature>.Parameter => m_parameter;

    /// <summary>Renames this descriptor to the specified name.</summary>
    /// <param name="name">Name</param>
    public void Rename(string name)
    {
        Name = name;
    }
    #endregion

    #region Feature Calculation
    /// <summary>Creates a new feature instance.</summary>
    /// <param name="context">Feature context, which can access the object data.</param>
    /// <param name="objectId">Id of analysis object to access.</param>
    /// <param name="token">Cancellation token, which should be checked for cancelation, if calculation is time consuming.</param>
    /// <returns>Calculated feature instance or null in case of any error.</returns>
    public override FiberLengthProjectionZPixelFeature? CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
    {
        var areaFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeatureArea);
        // Rejects a value index outside the descriptor's value range before calculation, so
        // GetDoubleValue is never given a bad index.
        if (areaFeatureDescriptor == null || m_parameter.ValueArea < 0 || m_parameter.ValueArea >= areaFeatureDescriptor.ValueCount)
            return null;

        var perimeterFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(m_parameter.FeaturePerimeter);
        if (perimeterFeatureDescriptor == null || m_parameter.ValuePerimeter < 0 || m_parameter.ValuePerimeter >= perimeterFeatureDescriptor.ValueCount)
            return null;


        var area = areaFeatureDescriptor.CreateInstance(context, objectId, token);
        // Cancellation is reported as null, just like a failure.
        if (token.IsCancellationRequested || area == null)
            return null;

        // When both values come from one descriptor, the instance is reused rather than calculated
        // twice.
        var perimeter = areaFeatureDescriptor == perimeterFeatureDescriptor
            ? area
            : perimeterFeatureDescriptor.CreateInstance(context, objectId, token);

        if (token.IsCancellationRequested || perimeter == null)
            return null;

        // Length and width come only from the two selected scalar values, with no other geometry.
        // Their units follow the selected features.
        FiberLengthProjectionZFeatureDescriptor.CalculateFiberSize(area.GetDoubleValue(m_parameter.ValueArea), perimeter.GetDoubleValue(m_parameter.ValuePerimeter),
            out var fiberLength, out var fiberWidth);
        return new FiberLengthProjectionZPixelFeature
        {
            FiberLength = fiberLength,
            FiberWidth = fiberWidth
        };
    }
    #endregion
}
