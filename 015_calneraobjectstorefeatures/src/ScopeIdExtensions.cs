/*
 * Adds extensions that resolve images from scope ids and scope ids from images. The factory and
 * store overloads open a commands object and dispose it after the call. The commands overloads
 * build the result only from the image container or the image's numeric id.
 */
using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

public static class ScopeIDExtensions
{
    public static IImage5D GetImage(this IObjectStoreFactory factory, IImageContainer imageContainer, ScopeID scopeId)
    {
        using IObjectStoreCommands commands = factory.CreateCommands();
        return commands.GetImage(imageContainer, scopeId);
    }

    public static IImage5D GetImage(this IObjectStore store, IImageContainer imageContainer, ScopeID scopeId)
    {
        using IObjectStoreCommands commands = store.CreateCommands();
        return commands.GetImage(imageContainer, scopeId);
    }

    public static IImage5D GetImage(this IObjectStoreCommands commands, IImageContainer imageContainer, StorageObject storageObject)
    {
        // Returns null for a missing object instead of reading its ScopeID.
        if (storageObject == null) return null;
        return commands.GetImage(imageContainer, storageObject.ScopeID);
    }

    public static IImage5D GetImage(this IObjectStoreCommands commands, IImageContainer imageContainer, ScopeID scopeId)
    {
        return imageContainer.GetImage(scopeId.Value);
    }

    public static ScopeID GetScopeID(this IObjectStoreFactory factory, IImage5D image)
    {
        using IObjectStoreCommands commands = factory.CreateCommands();
        return commands.GetScopeID(image);
    }

    public static ScopeID GetScopeID(this IObjectStore store, IImage5D image)
    {
        using IObjectStoreCommands commands = store.CreateCommands();
        return commands.GetScopeID(image);
    }

    public static ScopeID GetScopeID(this IObjectStoreCommands commands, IImage5D image)
    {
        // Wraps the image's NumericId, which is the inverse of the scopeId.Value lookup in the
        // image container.
        return new ScopeID(image.NumericId);
    }
}
