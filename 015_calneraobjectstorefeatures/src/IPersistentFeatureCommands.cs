namespace calnera.objectstore.features;

/// <summary>
/// Commands on persistent features of a store: definitions, and values written and read.
/// </summary>
public interface IPersistentFeatureCommands : IPersistentFeatureGeneralCommands, IPersistentFeatureValueCommands, IReadPersistentFeatureValueCommands
{
}
