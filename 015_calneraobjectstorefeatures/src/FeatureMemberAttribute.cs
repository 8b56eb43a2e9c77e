using calnera.units;

namespace calnera.objectstore.features;

/// <summary>
/// Base class for member access metadata attributes.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public abstract class FeatureMemberAttribute : Attribute
{
    /// <summary>
    /// Create a new instance of <see cref="FeatureMemberAttribute"/>.
    /// </summary>
    /// <param name="description">A human readable description of the features value.</param>
    protected FeatureMemberAttribute(string description, int index, ValueDataType valueDataType, MeasureInfo measureInfo)
    {
        // The values are fixed at construction. Subclasses set ValueDataType and MeasureInfo
        // according to the kind of measurement, so only description and index differ per property.
        Description = description;
        Index = index;
        ValueDataType = valueDataType;
        MeasureInfo = measureInfo;
    }

    /// <summary>
    /// The human readable description of the features value.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// The measureinfo
    /// </summary>
    public MeasureInfo MeasureInfo { get; }

    /// <summary>
    /// The value data type of the value.
    /// </summary>
    public ValueDataType ValueDataType { get; }

    /// <summary>
    /// The index in the feature value map.
    /// </summary>
    public int Index { get; }
}
