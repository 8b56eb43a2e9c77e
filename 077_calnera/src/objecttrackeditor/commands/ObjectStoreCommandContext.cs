/*
 * Carries what the track editor commands need to reach the object store: the document, the image
 * by id, its scope in the chosen store and whether the analysis store is used. The scope id is
 * resolved once at construction, while the factory and the image are looked up again on each call.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objecttrackeditor.commands;

public class ObjectStoreCommandContext
{
    public ObjectStoreCommandContext(Document document, IImage5D image, bool useAnalysis)
    {
        Document = document;
        ImageID = image.Id;
        ScopeId = document.GetObjectStoreFactory(useAnalysis).GetScopeID(image);    
        UseAnalysis = useAnalysis;
    }

    public Document Document { get; }
    public string ImageID { get; }
    public ScopeID ScopeId { get;  }
    public bool UseAnalysis { get; }

    public IObjectStoreFactory GetFactory()
    {
        // Without a document there is no store to resolve, so null is returned.
        if (Document == null)
            return null;
        return DocumentObjectStore.GetStore(Document, UseAnalysis);
    }

    public IImage5D GetImage()
    {
        return Document.ImageContainer.GetImage(ImageID);
    }

    /// <summary>
    /// Both raise methods do nothing without a document; this one also ignores a null object and
    /// reports the object by its Id.
    /// </summary>
    public void RasieChanged(ObjectChangeType change, StorageObject storageObject)
    {
        if (Document == null || storageObject == null)
            return;

        ObjectEventArgs eventInfo = new ObjectEventArgs(change, storageObject.Id, UseAnalysis);
        Document.RaiseObjectChanged(eventInfo);
    }

    public void RaiseChanged(ObjectChangeType change, long instanceId)
    {
        if (Document == null)
            return;

        ObjectEventArgs eventInfo = new ObjectEventArgs(change, instanceId, UseAnalysis);
        Document.RaiseObjectChanged(eventInfo);
    }
}
