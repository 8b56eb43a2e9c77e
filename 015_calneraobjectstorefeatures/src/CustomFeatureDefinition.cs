namespace calnera.objectstore.features;

/// <summary>
/// Models a custom object feature definition.
/// </summary>
public class CustomFeatureDefinition
{
    /// <summary>
    /// Represents the feature id.
    /// </summary>
    public string FeatureId { get; set; }

    /// <summary>
    /// Represents the factory id.
    /// </summary>
    public string FactoryId { get; set; }

    /// <summary>
    /// Represents the name of the feature.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Represents the feature parameter.
    /// </summary>
    public string Parameter { get; set; }

    /// <summary>
    /// Represents the version.
    /// </summary>
    public string Version { get; set; }
}
