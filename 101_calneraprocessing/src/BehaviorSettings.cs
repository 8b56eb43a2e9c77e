namespace calnera.processing;

/// <summary>
/// Implementation-behaviors of Processing Filters/Evaluators
/// </summary>
public static class BehaviorSettings
{
    #region Constants/Fields

    /// <summary>
    /// The value of HistogramThresholder_ComputeQuantile that selects the behavior tagged "4.3".
    /// </summary>
    public const string HISTOGRAMTHRESHOLDER_COMPUTEQUANTILE_4_3 = "4.3";

    #endregion

    /// <summary>
    /// Null means that behavior was absent from the last ResetBehaviors call.
    /// </summary>
    public static string? HistogramThresholder_ComputeQuantile { get; set; }


    /// <summary>
    /// Set all behaviors to current values
    /// </summary>
    /// <param name="behaviors">The behaviors.</param>
    public static void ResetBehaviors(IDictionary<string, string> behaviors)
    {
        // Every behavior is overwritten on each call, so a key missing from the dictionary clears
        // any earlier value to null.
        HistogramThresholder_ComputeQuantile = GetBehaviorValue(behaviors, "HistogramThresholder_ComputeQuantile");
    }

    /// <summary>
    /// Returns null for a missing name instead of throwing.
    /// </summary>
    internal static string? GetBehaviorValue(IDictionary<string, string> behaviors, string behaviorName = "") =>
        !behaviors.TryGetValue(behaviorName, out var behaviorValue) ? null : behaviorValue;
}
