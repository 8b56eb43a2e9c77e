/*
 * Implements IMeshCache without storing anything. Mutating calls only write debug log lines or do
 * nothing, and Get returns null. EntriesForId returns an empty array, so ContainsAny is false and
 * Empty is true. ReadVersion is null, and the three settable properties read as 0 and discard
 * writes.
 */
using System;
using System.Collections.Generic;
using calnera.objectstore.meshing.Service;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.meshing.Cache;

internal class NullMeshCache : IMeshCache
{
  public Version ReadVersion
  {
    get { return null; }
  }

  private static readonly ILogger Log =
    Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(NullMeshCache));

  public void Put(long id, SurfaceQuality quality, TriangleMesh mesh)
  {
    Log.Debug($"Put for Id:{id} Quality:{quality}");
  }

  public MeshEntry Get(long id, SurfaceQuality quality = SurfaceQuality.Default)
  {
    Log.Debug($"Get for Id:{id} Quality:{quality}");
    return null;
  }

  public MeshEntryInfo[] EntriesForId(long id)
  {
    return Array.Empty<MeshEntryInfo>();
  }

  public bool ContainsAny(long id)
  {
    return EntriesForId(id).Length != 0;
  }

  public void Remove(long id, SurfaceQuality quality)
  {
    Log.Debug($"Remove for Id:{id} Quality:{quality}");
  }

  public void RemoveAll(IEnumerable<long> ids)
  {
    // Joins every id into one message, enumerating the sequence once.
    Log.Debug($"RemoveAll for Ids: {string.Join(",", ids)}");
  }

  public void Clear()
  {
    Log.Debug("Clear");
  }

  public void LiveClear()
  {
    Log.Debug("LiveClear");
  }

  public void Save()
  {
    Log.Debug("Save");
  }

  public bool Empty
  {
    get { return true; }
  }

  public long Revision
  {
    get { return 0; }
    set { }
  }

  public float ErrorToleranceFactor
  {
    get { return 0; }
    set { }
  }

  public int LiveSurfaceSmoothingIterations
  {
    get { return 0; }
    set { }
  }

  public void Shutdown(long lastRevision, float lastEtf, int lastLssi)
  {
    Log.Debug("Shutdown");
  }

  /// <summary>
  /// PushTemp and Close do nothing, not even log.
  /// </summary>
  public void PushTemp(long[] ids)
  {
  }

  public void Close(bool deleteOnClose)
  {
  }

  public void Put(MeshEntry entry)
  {
    // Unpacks the entry into the three-argument Put, which only logs; a null entry throws
    // NullReferenceException here.
    Put(entry.Id, entry.Quality, entry.Mesh);
  }
}
