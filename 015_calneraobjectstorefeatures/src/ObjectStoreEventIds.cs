using Microsoft.Extensions.Logging;

namespace calnera.objectstore.features;

/// <summary>
/// Event ids for ObjectStore feature logging. Each name is the prefix plus a number, and that
/// number plus Offset becomes the numeric event id.
/// </summary>
public static class ObjectStoreEventIds
{
    /// <summary>
    /// Prefix literal used for all ObjectStore feature events
    /// </summary>
    public const string Prefix = "AOS";

    /// <summary>
    /// Each access builds a new EventId, and all of them go through Get, so every name here must
    /// start with Prefix and be followed by digits only.
    /// </summary>
    public static EventId Features_GeometryToLarge => Get("AOS1001");
    public static EventId Features_ObjectToLarge => Get("AOS1002");
    public static EventId Features_ProcessorHandlerNotFound => Get("AOS1003");
    public static EventId Features_ProcessorNotFound => Get("AOS1004");
    public static EventId Features_LoadFeatureFailed => Get("AOS1005");

    /// <summary>
    /// Use as a event id offset for all events in the ObjectStore
    /// </summary>
    public const int Offset = 20000000;

    /// <summary>
    /// Example: "AOS1003" loses the three prefix characters to give 1003, and 1003 + 20000000 =
    /// 20001003. A name whose remaining part is not an integer makes Int32.Parse throw.
    /// </summary>
    private static EventId Get(string name)
    {
        var prefix = name[Prefix.Length..];
        return new EventId(Int32.Parse(prefix) + Offset, name);
    }
}
