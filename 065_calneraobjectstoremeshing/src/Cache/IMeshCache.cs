/*
 * Declares a cache that stores and removes meshes by object id and SurfaceQuality, lists entry
 * info per id, and clears its contents offline or live. It also holds a revision and two meshing
 * settings, and Shutdown takes one value of each.
 */
using System.Collections.Generic;
using System;
using calnera.objectstore.meshing.Service;

namespace calnera.objectstore.meshing.Cache 
{
  internal interface IMeshCache 
  {
    void Put(MeshEntry entry);
    MeshEntry Get(long id, SurfaceQuality quality = SurfaceQuality.Default);
    MeshEntryInfo[] EntriesForId(long id);
    bool ContainsAny(long id);
    void Remove(long id, SurfaceQuality quality);
    void RemoveAll(IEnumerable<long> ids);
    void Clear();
    void LiveClear();
    void Save();

    bool Empty { get; }

    Version ReadVersion { get; }

    long Revision { get; set; }

    float ErrorToleranceFactor { get; set; }

    int LiveSurfaceSmoothingIterations { get; set; }        

    void Shutdown(long lastRevision, float lastEtf, int lastLssi);

    void PushTemp(long[] ids);
    void Close(bool deleteOnClose);
  }
}
