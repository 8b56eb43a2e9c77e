/*
 * Exposes an object's name as a feature with one string member at index 0. The descriptor reads
 * the name from the feature context.
 */
using System.Runtime.CompilerServices;

namespace calnera.objectstore.features;

[GenerateIndexAccessor]
public record NameFeature : IFeature
{
    [UnitlessFeatureMember(nameof(Name), 0, ValueDataType.String)]
    public string Name { get; init; } = "";


    /// <summary>
    /// There are no numeric members, so every index throws, including 0.
    /// </summary>
    public long? GetInt64Value(int index) => index switch
    {
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
    public double GetDoubleValue(int index) => index switch
    {
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
    public string GetStringValue(int index) => index switch
    {
        0 => Name,
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
}

public class NameFeatureDescriptor : FeatureDescriptor<NameFeature>
{
    public const string ID = "calnera.analysis.features.name";

    public NameFeatureDescriptor() : base(ID, "Name") { }

    public override string Group => "Attributes";

    public override NameFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var obj = context.GetObject(objectId);

        // An id with no object in the context yields no feature, not a feature with an empty name.
        if (obj == null)
        {
            return null;
        }

        return new NameFeature { Name = obj.Name };
    }

    public override ObjectParts GetRequiredParts() => ObjectParts.None;
}
