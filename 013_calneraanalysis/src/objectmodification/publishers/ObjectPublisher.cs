/*
 * Declares a publisher contract: Initialize and Finish, registration of original objects with 3D
 * region masks, and Publish with a modified-only flag.
 */
using calnera.analysis.core;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using System.Threading;

namespace calnera.analysis.objectmodification.publishers;

public interface ObjectPublisher
{
    void Initialize();

    void RegisterOriginalObject(StorageObject segment, RegionMask3D mask);

    void Publish(StorageObject segment, RegionMask3D mask, bool OnlyModifiedObjects, CancellationToken cancellation);

    void Finish();
}
