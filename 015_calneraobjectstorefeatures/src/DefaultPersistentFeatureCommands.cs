/*
 * Adapts an IObjectStoreCommands instance to the persistent-feature command interfaces, passing
 * each call straight through to that store object. Identifiers, feature IDs and byte values go
 * through unchanged, and only tag data is turned into JSON first. EnsurePersistentFeatureId fills
 * a feature's ID from the store on first use, and the extension method registers a feature from a
 * full definition.
 */
using calnera.objectstore.aggregation;

using calnera.ImageAbstraction;

using System.Collections.Immutable;

namespace calnera.objectstore.features;

public class DefaultPersistentFeatureCommands : IPersistentFeatureCommands
{
    public DefaultPersistentFeatureCommands( IObjectStoreCommands commands )
    {
        // A null store is rejected here, so every later call can use Commands without checking it.
        Commands = commands ?? throw new ArgumentNullException( nameof( commands ) );
    }

    public IObjectStoreCommands Commands { get; }

    public bool Delete( string oldIdentifier )
    {
        return Commands.RemovePersistentFeature( oldIdentifier );
    }

    public void EnsurePersistentFeatureId( PersistentFeatureInfo featureInfo )
    {
        // An ID that is already set is kept, so calling this again costs no store round trip and
        // never replaces an assigned ID.
        if ( !featureInfo.ID.HasValue )
        {
            featureInfo.ID = Commands.GetOrCreatePersistentFeature(
                featureInfo.Descriptor
            );
        }
    }

    public PersistentFeatureDefinition TryGetPersistentFeature( string identifier )
    {
        return Commands.GetPersistentFeature( identifier );
    }

    public IEnumerable<PersistentFeatureDefinition> GetPersistentFeatureDefinitions()
    {
        return Commands.GetPersistentFeatureDefinitions();
    }

    public void UpdateTagData( long tagId, TagData tagData )
    {
        Commands.UpdateTagData( tagId, tagData.ToJson() );
    }

    public void SavePersistentValue( long objectId, long featureId, byte[] value )
    {
        Commands.SavePersistentValue( objectId, featureId, value );
    }

    /// <summary>
    /// The general interface's Delete returns nothing, so the store's removal result is dropped
    /// here.
    /// </summary>
    void IPersistentFeatureGeneralCommands.Delete( string identifier )
    {
        Delete( identifier );
    }

    public byte[] GetPersistentValue( long objectId, long featureId )
    {
        return Commands.GetPersistentValue( objectId, featureId );
    }
}

public static class DefaultPersistentFeatureCommandsExtensions
{
    public static long GetOrCreatePersistentFeature(
        this DefaultPersistentFeatureCommands self,
        PersistentFeatureDefinition definition
    )
    {
        return self.Commands.GetOrCreatePersistentFeature(
            definition.Identifier,
            definition.FactoryId,
            definition.Parameter
        );
    }
}
