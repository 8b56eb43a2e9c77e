/*
 * Wraps an object's storage record with a copy of its bounds whose X, Y and Z upper limits are
 * raised by one. Id and Name read through to the storage record.
 */
using calnera.objectstore;


namespace calnera.analysisoperations.distance.details;

class DistanceObject
{
    public DistanceObject(ObjectInfo info)
    {
        this.StorageObject = info.ToStorageObject();
        this.Bounds = new ObjectBounds
        {
            X1 = info.Bounds.X1,
            X2 = info.Bounds.X2 + 1,
            Y1 = info.Bounds.Y1,
            Y2 = info.Bounds.Y2 + 1,
            Z1 = info.Bounds.Z1,
            Z2 = info.Bounds.Z2 + 1,
            T1 = info.Bounds.T1,
            T2 = info.Bounds.T2
        };
    }

    public StorageObject StorageObject { get; }

    public ObjectBounds Bounds {get; }

    public long Id => this.StorageObject.Id;

    public string Name => this.StorageObject.Name;
}
