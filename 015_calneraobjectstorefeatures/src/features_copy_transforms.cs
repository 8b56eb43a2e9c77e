namespace calnera.objectstore.features;

public class ObjectTranslationTransform : IObjectTransform
{
    public ObjectTranslation? Translation;

    void IObjectTransform.Apply(ObjectStoreUpdater objectStoreUpdater, StorageObject storageObject)
    {
        ObjectTranslationHelper.Apply(Translation, storageObject);
    }
}

public class ObjectTranslationWithTagTransform : IObjectTransform
{
    public ObjectTranslation? Translation;
    public string? Tag;
    private ObjectTag? m_copyTag;

    void IObjectTransform.Apply(ObjectStoreUpdater objectStoreUpdater, StorageObject storageObject)
    {
        ObjectTranslationHelper.Apply(Translation, storageObject);
        
        if (!string.IsNullOrEmpty(Tag))
        {
            // Looked up or created once, at the scope of the first object, then reused for all
            // later objects.
            m_copyTag ??= objectStoreUpdater.Commands.FindCreateTag(Tag, storageObject.ScopeID);
            ObjectTagsTransform.AddTag(storageObject, m_copyTag);
        }
    }
}
