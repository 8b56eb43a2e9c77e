/*
 * Provides custom feature storage that returns an empty sequence and discards any features it is
 * given.
 */
namespace calnera.objectstore.features;

/// <summary>
/// Empty <see cref="ICustomFeatureStorage"/> implementation.
/// </summary>
public class NullFeatureStorage : ICustomFeatureStorage
{
    public IEnumerable<CustomFeatureDefinition> GetCustomFeatures()
    {
        return Enumerable.Empty<CustomFeatureDefinition>();
    }

    public void SetCustomFeatures(IEnumerable<CustomFeatureDefinition> customFeatures)
    {
    }
}
