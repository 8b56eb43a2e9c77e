using Newtonsoft.Json;

namespace calnera.objectstore.features.aggregation.json;

/// <summary>
/// A plain record, so two ranges with equal values compare equal.
/// </summary>
public record GradientRange
{
    /// <summary>
    /// A new instance is built on every access, so callers can change the returned object without
    /// affecting later callers. With Auto true, the 0 and 1 bounds are only used if automatic mode
    /// is switched off.
    /// </summary>
    public static GradientRange Default => new()
    {
        UseAutomatic = true,
        Min = 0.0,
        Max = 1.0,
    };

    /// <summary>
    /// Min value for the gradient. Is ignored, if "UseAutomatic" is true.
    /// </summary>
    public double Min { get; set; }

    /// <summary>
    /// Max value for the gradient. Is ignored, if "UseAutomatic" is true.
    /// </summary>
    public double Max { get; set; }

    /// <summary>
    /// If true, the gradient will use the automatically calculated min and max.
    /// </summary>
    [JsonProperty("Auto")]
    public bool UseAutomatic { get; set; }
}
