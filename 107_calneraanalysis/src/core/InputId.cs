/*
 * Identifies a pipeline input by id plus a pixel-type component, defaulting to Value, with record
 * equality over both. It offers list comparison helpers, conversions from identifier types and
 * JSON round-tripping of id arrays.
 */
using calnera.analysis.xml;
using calnera.ImageAbstraction;
using Newtonsoft.Json;

namespace calnera.analysis.core;


[JsonConverter(typeof(InputIdJsonConverter))]
public record InputId
{
    public InputId(string id, IPixelTypeComponent? component = null)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Component = component ?? PixelTypeComponent.Value;
    }

    public string Id { get; }
    public IPixelTypeComponent Component { get; }

    /// <summary>
    /// Prints only Id, so ids that differ only in component print the same.
    /// </summary>
    public override string ToString()
    {
        return Id;
    }

    public static bool AreEqual(IEnumerable<InputId>? first, IEnumerable<InputId>? second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;

        return first.SequenceEqual(second);
    }

    /// <summary>
    /// Both lists are sorted by Id, then by component short name, so the same ids in any order
    /// compare equal; null elements sort as if their keys were empty.
    /// </summary>
    public static bool AreEqualIgnoreOrder(IEnumerable<InputId>? first, IEnumerable<InputId>? second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;

        return Ordered(first).SequenceEqual(Ordered(second));
    }

    private static IEnumerable<InputId> Ordered(IEnumerable<InputId> inputs)
    {
        return inputs.OrderBy(x => x?.Id ?? string.Empty)
                     .ThenBy(x => x?.Component?.ShortName ?? string.Empty);
    }

    public static implicit operator InputId?(InputIdentifier? identifier)
    {
        // No component is carried over, so the result always uses the default Value component.
        return identifier != null ? new InputId(identifier.Id) : null;
    }

    public static implicit operator InputId?(ChannelIdentifierWithComponent identifier)
    {
        return identifier != null ? new InputId(identifier.Channel.Id, identifier.Component) : null;
    }

    public static string SaveAsString(InputId[] channel)
    {
        return JsonConvert.SerializeObject(channel);
    }

    public static string? SaveAsString(InputId channel)
    {
        if (channel == null)
            return null;
        return SaveAsString([channel]);
    }

    /// <summary>
    /// Malformed JSON yields null instead of an exception.
    /// </summary>
    public static InputId[]? LoadFromString(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<InputId[]>(json);
        }
        catch
        {
            return null;
        }
    }
}
