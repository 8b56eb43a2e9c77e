using System.Collections.Frozen;

namespace calnera.objectstore;

/// <summary>
/// Process-wide switches; null means the current default behavior, a version string selects older
/// behavior.
/// </summary>
public static class BehaviorSettings
{
    public const string TRACEREGIONMASKBUILDER_GETPOINTS4_5    = "4.5";
    public const string FEATUREPROVIDER_ORIENTEDBOUNDINGBOX4_5 = "4.5";

    public static string? TraceRegionMaskBuilder_GetPoints
    {
        get;
        set;
    }

    public static string? FeatureProvider_OrientedBoundingBox
    {
        get;
        set;
    }

    /// <summary>
    /// Resets all behaviors to their defaults using the central list of overridden behaviors.
    /// </summary>
    /// <param name="behaviors">Name (key) / value pairs. Name without the prefix "BehaviorSettings:" and individual for each library.</param>
    public static void ResetBehaviors(IDictionary<string, string> behaviors)
    {
        // Every switch absent from the dictionary is reset to null, not left at its previous
        // value.
        TraceRegionMaskBuilder_GetPoints = GetBehaviorValue(behaviors, nameof(TraceRegionMaskBuilder_GetPoints));
        FeatureProvider_OrientedBoundingBox = GetBehaviorValue(behaviors, nameof(FeatureProvider_OrientedBoundingBox));
    }

    internal static string? GetBehaviorValue(IDictionary<string, string> behaviors, string behaviorName = "")
    {
        if (behaviors.TryGetValue(behaviorName, out var value))
        {
            return value;
        }

        return null;
    }
}
