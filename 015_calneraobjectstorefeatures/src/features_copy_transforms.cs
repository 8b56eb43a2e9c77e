/*
 * Transforms applied to an object before it is inserted through a target updater: both move the
 * object with ObjectTranslationHelper, and the second also attaches a named tag found or created
 * in the object's scope.
 */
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
    private ScopeID m_copyTagScopeID;

    void IObjectTransform.Apply(ObjectStoreUpdater objectStoreUpdater, StorageObject storageObject)
    {
        ObjectTranslationHelper.Apply(Translation, storageObject);
        
        // A null or empty Tag leaves only the translation.
        if (!string.IsNullOrEmpty(Tag))
        {
            // Looked up or created in the scope of the object, then reused for later objects in
            // the same scope.
            if (m_copyTag == null || m_copyTagScopeID != storageObject.ScopeID)
            {
                // A change of scope between consecutive objects triggers a new lookup, even back
                // to a scope seen earlier.
                m_copyTag = objectStoreUpdater.Commands.FindCreateTag(Tag, storageObject.ScopeID);
                m_copyTagScopeID = storageObject.ScopeID;
            }
            ObjectTagsTransform.AddTag(storageObject, m_copyTag);
        }
    }
}
