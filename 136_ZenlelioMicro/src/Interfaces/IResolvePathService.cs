namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Describes a service which can resolve a path from a given root
/// </summary>
public interface IResolvePathService : IService
{
    /// <summary>
    /// Navigates the given path until the itemfound, than return it. If object was not found, the last object found is returned.
    /// </summary>
    /// <param name="root">The root object where the navigation starts (e.g. the top tree item collection)</param>
    /// <param name="path">The path, e.g. @"\Image_(8)\Zenlelio.Micro.Document.ImageDocument\Metadata\Zenlelio.Micro.Document.MetadataDocument\Metadata\Zenlelio.Micro.Document.InformationApplicationMetadata\Tracks\Dimension: ScanDirection 0"</param>
    /// <returns>the object found or the last object found if none was found</returns>
    object ResolvePath(object root, string path);
}
