/*
 * Declares selection-driven queries: counting and loading objects, optionally across all frames,
 * finding object ids and free spots, and finding parents by type, optional name filter and tags.
 */
using System.Collections.Generic;

namespace calnera.objectstore;

public interface IQueryableObjectStore
{

    int CountObjects(Selection selection, bool allFrames);
    IEnumerable<long> FindObjectIds(FindObjectIdSelection selection);
    IEnumerable<FreeSpot> FindFreeSpots(FindFreeSpotSelection selection);
    IEnumerable<ParentObject> FindParents(long[] objectIds, int parentType, string? parentNameFilter, string[] parentTags);
    IEnumerable<ObjectInfo> LoadObjects(Selection selection, bool allFrames);
}
