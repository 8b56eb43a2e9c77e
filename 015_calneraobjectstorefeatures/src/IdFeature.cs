/*
 * Exposes an object's id as a feature with a single member, and supplies the descriptor that
 * builds it. The descriptor takes Id directly from the objectId it is given. The index accessors
 * return that value at index 0 as a long, a double or an invariant-culture string, and any other
 * index throws ArgumentOutOfRangeException.
 */
using System.Globalization;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.features;

[GenerateIndexAccessor]
public record IdFeature : IFeature
{
    /// <summary>
    /// Passed both to the member attribute and to the descriptor's base constructor, so both use
    /// the same member name.
    /// </summary>
    public const string IdMemberName = nameof(Id);

    [UnitlessFeatureMember(IdMemberName, 0, ValueDataType.Id)]
    public long Id { get; init; }

    public override string ToString() => Id.ToString();


    public long? GetInt64Value(int index) => index switch
    {
        0 => Id,
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
    public double GetDoubleValue(int index) => index switch
    {
        0 => Id,
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
    /// <summary>
    /// Uses the invariant culture so the text does not depend on the thread culture.
    /// </summary>
    public string GetStringValue(int index) => index switch
    {
        0 => Id.ToString(CultureInfo.InvariantCulture),
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
}

public class IdFeatureDescriptor : FeatureDescriptor<IdFeature>
{
    public const string ID = "id";


    public IdFeatureDescriptor() : base(ID, IdFeature.IdMemberName) { }

    public override string Group => "Attributes";

    /// <summary>
    /// Reads nothing from context and needs no object parts, so it returns a feature for any id it
    /// is given.
    /// </summary>
    public override IdFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token) => new() { Id = objectId };

    public override ObjectParts GetRequiredParts() => ObjectParts.None;
}
