using calnera.units;

namespace calnera.objectstore.features;

/// <summary>
/// Metadata about the features accessors.
/// </summary>
public record FeatureMemberInfo
{
    /// <summary>
    /// Creates a instance of <see cref="FeatureMemberInfo"/>.
    /// </summary>
    /// <param name="propertyName">The name of the property to use.</param>
    /// <param name="attribute">The attribute with metadata.</param>
    /// <returns>The metadata info.</returns>
    /// <exception cref="ArgumentNullException">When the attribute is null.</exception>
    public static FeatureMemberInfo CreateFromAttribute(string propertyName, FeatureMemberAttribute attribute)
    {
        // A null property name is allowed; only the attribute is required.
        if (attribute == null) throw new ArgumentNullException(nameof(attribute));

        // Copies the attribute's metadata into a record, so it can be compared by value and used
        // without reflection on the attribute.
        return new FeatureMemberInfo
               {
                   Name = propertyName,
                   Description = attribute.Description,
                   MeasureInfo = attribute.MeasureInfo,
                   ValueDataType = attribute.ValueDataType,
                   Index = attribute.Index,
               };
    }

    /// <summary>
    /// Initialize a new instance of <see cref="FeatureMemberInfo"/>.
    /// </summary>
    public FeatureMemberInfo() { }

    /// <summary>
    /// The name of the property.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// The measure info.
    /// </summary>
    public MeasureInfo MeasureInfo { get; init; }

    /// <summary>
    /// The value data type.
    /// </summary>
    public ValueDataType ValueDataType { get; init; }

    /// <summary>
    /// The description.
    /// </summary>
    public string Description { get; init; }

    /// <summary>
    /// The index.
    /// </summary>
    public int Index { get; init; }
}
