using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.features;
using calnera.objectstore.commands;
using imagecore.license;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace calnera.ObjectLabelImageConversion
{
  /// <summary>
  /// Main class for importing image regions.
  /// </summary>
  public class Importer
  {
    /// <summary>
    /// Only the document is retained; the region mask cache receives the raw factory argument and
    /// falls back to the document factory on its own when that is null.
    /// </summary>
    private readonly Document m_document;
    private readonly IObjectStoreFactory m_objectStoreFactory;
    private readonly RegionMaskCache m_regionMaskCache;

    /// <summary>Creates a new instance.</summary>
    public Importer(Document document)
        : this(document, null, false)
    { }

    /// <summary>Creates a new instance with user db factory.</summary>
    /// <param name="document">An calnera Browser document.</param>
    /// <param name="objectStoreFactory">An object storage or db system of the user generated objects. The same source or db from which
    /// the user regions are created. If null writes to document default source.</param>
    public Importer(Document document, IObjectStoreFactory objectStoreFactory, bool createTimestampTag)
    {
      LicenseHelper.ValidateFeature(FeatureHelper.Feature.ImageCoreSharp);

      m_document = document;
      m_objectStoreFactory = objectStoreFactory ?? m_document.GetObjectStoreFactory();
      // Passes the original objectStoreFactory, not m_objectStoreFactory, so a null argument stays
      // null inside the cache.
      m_regionMaskCache = new RegionMaskCache(document, objectStoreFactory, createTimestampTag);
    }

    /// <summary>Underlying object store (db) factory.</summary>
    public IObjectStoreFactory ObjectStoreFactory
    {
      get { return m_objectStoreFactory; }
    }

    /// <summary>Imports a tile of label values from a region into the region mask cache.</summary> 
    /// <param name="scopeId">Scope ID of import channel</param>
    /// <param name="timePoint">Time point of import channel</param>      
    /// <param name="plane">Plane for the Z coordinate.</param>
    /// <param name="channel">Channel for region segmentation.</param>
    /// <param name="region">Region for segmentation.</param>
    /// <param name="buffer">Buffer with segmetation information.</param>
    public unsafe void ImportTile(ScopeID scopeId,
                                  int timePoint,
                                  int plane,
                                  int channel,
                                  Rectangle region,
                                  IntPtr buffer)
    {
      // The buffer is read as one uint label per pixel, row by row, with exactly region.Width
      // values per row and no padding.
      uint* buf = (uint*)buffer;

      foreach (var pair in ExtractRegionMasks(region, buf))
      {
        m_regionMaskCache.AddRegion(pair.Key, pair.Value, scopeId, timePoint, plane, channel);
      }
    }

    /// <summary>
    /// Splits a 2d image buffer in calnera segmentation regions.
    /// The buffer contains values for the different segmentation results. Same
    /// segmentaiton results exist only in one region even when separated in the buffer,
    /// e.g. 0, 128, 0, ... 0, 128, 0. (Two separate regions with segmentation result 128)
    /// </summary>
    /// <param name="region">Region of the channel.</param>
    /// <param name="buffer">Segmentation result buffer.</param>
    /// <return>Dictionary of labels (uint) and corresponding RegionMaskBuilder object instances</return>
    protected internal unsafe Dictionary<uint, RegionMaskBuilder> ExtractRegionMasks(Rectangle region, uint* buffer)
    {
      // One builder per label for the whole tile, so two separate blobs with the same label end up
      // in one mask.
      var builders = new Dictionary<uint, RegionMaskBuilder>();

      // index runs over the whole buffer and is never reset per row; firstX and lastX are reset
      // through last starting at 0 on each row.
      int index = 0;
      int firstX = 0;
      int lastX = 0;

      for (int y = region.Top; y < region.Bottom; y++)
      {
        // Starting each row with 0 makes the first nonzero pixel open a run without closing a run
        // from the previous row.
        uint last = 0;

        for (int x = region.Left; x < region.Right; x++)
        {
          uint value = buffer[index++];
          bool endSegment = value != last;

          if (endSegment)
          {
            // Label 0 is background and never produces a scanline.
            if (last != 0)
            {
              RegionMaskBuilder regionMaskBuilder;
              if (!builders.TryGetValue(last, out regionMaskBuilder))
              {
                regionMaskBuilder = new RegionMaskBuilder();
                builders[last] = regionMaskBuilder;
              }

              // A run covers firstX..lastX inclusive; for labels 0,5,5,0 at x = 10..13 this adds a
              // run X1 = 11, X2 = 12.
              regionMaskBuilder.Add(y, new ScanlineItem() { X1 = firstX, X2 = lastX });
            }

            firstX = x;
          }

          lastX = x;
          last = value;
        }

        // Closes a run that reaches the right edge of the region, since no label change follows it
        // inside the row.
        if (last != 0)
        {
          RegionMaskBuilder regionMaskBuilder;
          if (!builders.TryGetValue(last, out regionMaskBuilder))
          {
            regionMaskBuilder = new RegionMaskBuilder();
            builders[last] = regionMaskBuilder;
          }

          regionMaskBuilder.Add(y, new ScanlineItem() { X1 = firstX, X2 = lastX });
        }
      }

      return builders;
    }

    /// <summary> Writes all entries in the cache to the db. </summary>
    /// <param name="monitor"> Objectmatics progress monitor. </param>
    public void Finish(IProgressMonitor monitor)
    {
      // Half the work goes to writing the cache and half to splitting; each sub monitor ignores
      // its own BeginTask total.
      monitor.BeginTask(100);

      if (!monitor.IsCanceled)
      {
        m_regionMaskCache.Clear(new SubProgressMonitor(monitor,
                                                      monitor.TotalWork / 2,
                                                      SubProgressMonitorStyles.None));
      }

      // Set the newly created object IDs. They are normalized below, but if the monitor cacncels we at least have the created ones
      CreatedObjectIds = m_regionMaskCache.ObjectIds;

      // Splitting runs only if writing was not cancelled, because it needs the object ids that
      // were written.
      if (!monitor.IsCanceled)
      {
        CreatedObjectIds = NormalizeSegments(new SubProgressMonitor(monitor,
                                                                    monitor.TotalWork / 2,
                                                                    SubProgressMonitorStyles.None),
                                              m_regionMaskCache.ObjectIds);
      }

      monitor.Done();
    }

    /// <summary>
    /// Loop through all created objects and check whether they consist of more than one component.
    /// If yes, create one object for each component and remove the original one.
    /// </summary>
    /// <param name="monitor"> THe current monitor. This task is part of Finish.</param>
    /// <param name="objectIds"> List of all object ids that have been created.</param>
    /// <returns> The new list of object ids, after normalizing the segments.</returns>
    private IEnumerable<long> NormalizeSegments(IProgressMonitor monitor, IEnumerable<long> objectIds)
    {
      // Count current number of objects, as this number may increase later. Otherwise the progress monitor tasks doesn't finish.
      monitor.BeginTask("Splitting objects into components", objectIds.Count());

      var removedObjectIds = new ConcurrentBag<long>();
      var newObjectIds = new ConcurrentBag<long>();
      // Reads run in parallel on per-thread commands, while every delete and insert is serialized
      // through this lock.
      var dbSync = new Object();
      Parallel.ForEach(objectIds,
                      // Limit the number of threads to the number of processors.
                      new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                      // Use a db command per thread by overriding default constructor
                      () => m_objectStoreFactory.CreateCommands(),
                      (id, state, commands) =>
                      {
                        try
                        {
                          var obj = commands.GetObject(id);
                          // An id that no longer resolves still counts as one unit of work so
                          // progress reaches its total.
                          if (obj == null)
                          {
                            monitor.Worked();
                            return commands;
                          }

                          obj.Geometries = commands.GetGeometry(id).ToList();

                          obj.Tags = commands.GetTags(id).ToList();
                          // Split components are computed before the cancel check, so a cancel
                          // here never leaves an object half replaced.
                          var components = RegionMaskOperations3D.ExtractConnectedComponents(obj.GetRegionMask(), true, monitor.Token);

                          // Normalize one component only if it really consists of more than one component.
                          monitor.Worked();
                          if (monitor.IsCanceled)
                          {
                            // Break stops new iterations; objects already split stay split.
                            state.Break();
                            return commands;
                          }

                          // A single component keeps its original object and id.
                          if (components.Length < 2)
                          {
                            return commands;
                          }

                          // Making the db modifications one thread at a time.
                          lock (dbSync)
                          {
                            commands.DeleteObject(id);
                            removedObjectIds.Add(id);
                            foreach (var component in components)
                            {
                              // Id 0 makes InsertObject create a new row; the same obj instance is
                              // reused for every component, carrying over tags and other fields.
                              obj.Id = 0;
                              obj.Geometries = component.RegionMasks
                                                        .Select(pair => new RegionMaskGeometry(pair.Value, pair.Key))
                                                        .ToArray();

                              // Bounds must follow the new geometries before insert, or the stored
                              // bounds would still cover the whole original object.
                              obj.UpdateBounds();

                              long newId = commands.InsertObject(obj);
                              newObjectIds.Add(newId);

                              commands.BulkInsertGeometry(newId, obj.Geometries, false);

                              // Tags
                              foreach (var tag in obj.Tags)
                              {
                                commands.AddTag(new[] { newId }, tag.Id);
                              }
                            }
                          }
                        }
                        catch (Exception ex)
                        {
                          // A failure only logs; the object keeps whatever state it reached, and
                          // the loop goes on with the next id.
                          LogManager.GetLogger(typeof(Importer)).LogError(ex, "Error while splitting object into components.");
                        }

                        return commands;
                      },
                      (commands) => commands.Dispose());
      monitor.Done();

      // Because objects have been removed, somebody may be waiting for this signal and something has to update on this. E.g. smart selection in eye.
      m_document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.ObjectMerge, new long[0], false));

      // Keeps unsplit ids, drops replaced ones and adds component ids.
      return objectIds.Except(removedObjectIds).Union(newObjectIds);
    }

    /// <summary> Newly created object ids. SDKs may get most of them from the channel tag name from ChannelNameMap. </summary>
    public IEnumerable<long> CreatedObjectIds { get; private set; }

    /// <summary>Maps channel identifier to channel name</summary>
    public IDictionary<ChannelIdentifier, String> ChannelNameMap
    {
      get { return m_regionMaskCache.ChannelNames; }
    }
  }

  /// <summary>
  /// Cache for region masks. The entries of the cache become part of one shape stored in the db.
  /// </summary>
  class RegionMaskCache
  {
    private Document m_document;
    private IObjectStoreFactory m_objectStoreFactory;
    private readonly string m_timeStampTag;

    /// <summary>
    /// Map from (scope, time, channel, label) to object id.
    /// </summary>
    private readonly Dictionary<CacheEntryId, long> m_idMap = new Dictionary<CacheEntryId, long>();

    /// <summary>
    /// Map from channel to channel name
    /// </summary>
    public IDictionary<ChannelIdentifier, String> ChannelNames { get; } = new Dictionary<ChannelIdentifier, String>();

    /// <summary>
    /// Identity of a stored object: plane is left out, so all planes of one label become one
    /// object.
    /// </summary>
    private record CacheEntryId(ScopeID ScopeId, int TimePoint, int Channel, uint Label);

    private record CacheEntry
    {
      public uint Label { get; init; }
      public int Channel { get; init; }
      public long ObjectId { get; set; }
      public RegionMask RegionMask { get; set; }
      public int TimePoint { get; init; }
      public int Plane { get; init; }
      public required ScopeID ScopeId { get; init; }
    }

    /// <summary>
    /// Most recently touched entries sit at the front; the back is flushed first.
    /// </summary>
    private readonly LinkedList<CacheEntry> m_cache = new LinkedList<CacheEntry>();

    /// <summary>Default ctor.</summary>
    /// <param name="document">Document the objects are imported into.</param>
    /// <param name="createTimestampTag"> <code>true</code> to create a time stamp tag for the imported objects, <code>false</code> otherwise.</param>
    public RegionMaskCache(Document document, IObjectStoreFactory objectStoreFactory, bool createTimestampTag = false)
    {
      m_document = document;
      m_objectStoreFactory = objectStoreFactory;
      // The timestamp is fixed when the cache is built, so all objects of one import share the
      // same tag.
      m_timeStampTag = createTimestampTag ? $"Imported: {DateTime.Now:s}" : null;
    }

    /// <summary>
    /// Adds the region mask into the cache.
    /// If the region mask has already entries in the cache, they'll be merged together.
    /// If the cache is full, the last entry will be moved out of the cache and moved into the db.
    /// </summary>
    /// <param name="label">Segmentation label.</param>
    /// <param name="regionMaskBuilder">Segmentation region mask.</param>
    /// <param name="scopeId">Scope ID of imported channel.</param>
    /// <param name="timePoint">Time point of imported channel.</param>
    /// <param name="plane">Plane for segmentation region.</param>
    /// <param name="channel">Channel for region segmentation.</param>
    public void AddRegion(uint label, RegionMaskBuilder regionMaskBuilder, ScopeID scopeId, int timePoint, int plane, int channel)
    {
      CacheEntry newEntry;
      // Lookup matches plane and scope, and is a linear scan over up to about 20000 entries
      // per tile label.
      var existingEntry = m_cache.Nodes().FirstOrDefault(n => n.Value.Label == label && n.Value.Plane == plane && n.Value.TimePoint == timePoint && n.Value.Channel == channel && n.Value.ScopeId == scopeId);

      if (existingEntry == null)
      {
        newEntry = new CacheEntry()
        {
          Label = label,
          RegionMask = regionMaskBuilder.GetRegionMask(),
          TimePoint = timePoint,
          Plane = plane,
          ScopeId = scopeId,
          Channel = channel
        };
      }
      else
      {
        newEntry = existingEntry.Value;
        // The merged entry is moved to the front so it is flushed last.
        m_cache.Remove(existingEntry);
        newEntry.RegionMask = RegionMaskOperations.Union(newEntry.RegionMask, regionMaskBuilder.GetRegionMask());
      }

      AddEntry(newEntry);
    }

    /// <summary>
    /// Writes all entries in the cache to the db.
    /// </summary>
    /// <param name="monitor"> Objectmatics progress monitor. </param>
    public void Clear(IProgressMonitor monitor)
    {
      monitor.BeginTask("Creating objects", m_cache.Count);
      while (m_cache.Any())
      {
        if (monitor.IsCanceled)
        {
          // On cancel, entries not yet flushed are dropped without being written.
          m_cache.Clear();
          return;
        }
        RemoveLastEntry();
        monitor.Worked();
      }

      monitor.Done();
    }

    /// <summary> A list of all created object Ids.</summary>
    public IEnumerable<long> ObjectIds
    {
      get
      {
        return m_idMap.Values;
      }
    }

    /// <summary>Adds one entry to the cache.</summary>
    /// <param name="entry">Entry to be added.</param>
    private void AddEntry(CacheEntry entry)
    {
      MakeCacheSpaceFor(entry);

      m_cache.AddFirst(entry);
    }

    /// <summary>Makes sure the cache has space for the entry by writing the last entry to the db if neccessary.</summary>
    /// <param name="entry">Entry to be added.</param>
    private void MakeCacheSpaceFor(CacheEntry entry)
    {
      // Flushing starts only once the cache holds more than 20000 entries, so it may hold up to
      // 20001 before the new entry is added.
      while (m_cache.Count > 20000)
      {
        RemoveLastEntry();
      }
    }

    /// <summary>Removes the last entry from the cache and writes it to db.</summary>
    private void RemoveLastEntry()
    {
      // The entry is unlinked before UpdateDB, so the scan below never finds it again.
      var lastEntry = m_cache.Last();
      m_cache.RemoveLast();
      UpdateDB(lastEntry);
    }

    /// <summary>
    /// Adds an entry to the db and removes it from the cache.
    /// </summary>
    /// <param name="entry">Entry to be removed.</param>
    private void UpdateDB(CacheEntry entry)
    {
      using (IObjectStore db = (m_objectStoreFactory ?? m_document.GetObjectStoreFactory()).CreateStore())
      {
        // Collect all entries which belong to the same segmentation and remove them from the cache.        
        var node = m_cache.First;
        var entries = new List<CacheEntry>() { entry };
        while (node != null)
        {
          var value = node.Value;
          if (value.Label == entry.Label && value.TimePoint == entry.TimePoint && value.Channel == entry.Channel && value.ScopeId == entry.ScopeId)
          {
            entries.Add(value);
            var oldNode = node;
            node = node.Next;
            m_cache.Remove(oldNode);
          }
          else
          {
            node = node.Next;
          }
        }

        // Update db
        var cacheEntryId = new CacheEntryId(entry.ScopeId, entry.TimePoint, entry.Channel, entry.Label);

        // check whether we can update object in db, or need to create a new one
        if (entry.ObjectId == 0 && m_idMap.TryGetValue(cacheEntryId, out var objectId))
        {
          entry.ObjectId = objectId;
        }

        if (entry.ObjectId != 0)
        {
          var storageObject = db.FindObject(entry.ObjectId, true);
          if (storageObject != null)
          {
            var geometries = storageObject.Geometries;
            foreach (var e in entries)
            {
              var regionMask = e.RegionMask;
              // A geometry whose Z range holds this plane is merged with the new mask; otherwise a
              // new per-plane geometry is added.
              var geom = geometries.FirstOrDefault(g => g.Bounds.Z1 <= e.Plane && g.Bounds.Z2 >= e.Plane);
              if (geom != null)
              {
                geometries.Remove(geom);
                regionMask = RegionMaskOperations.Union(geom.GetRegionMask(), e.RegionMask);
              }
              geometries.Add(new RegionMaskGeometry(regionMask, e.Plane));
            }

            var command = new EditSegmentCommand(m_document, entry.ObjectId, geometries);
            command.SetFactory(m_objectStoreFactory);
            command.PutIntoHistory = false;
            Browser.ExecuteCommand(command);

            // The object was updated; without this return a second object would be created.
            return;
          }
        }

        // create new object if there is nothing to be updated

        // Build tags.
        var tags = new string[] { m_timeStampTag, GetTagForChannel(entry.ScopeId, entry.Channel) };

        // Create shape for the cached regions, which is a union of all changes made in exportTile. If there is no existing shape with a matching time point in db, create one.
        var geometriesCreate = entries.Select(e => new RegionMaskGeometry(e.RegionMask, e.Plane)).ToArray();

        var createSegmentCommand = new CreateSegmentCommand(m_document, geometriesCreate, entry.TimePoint);
        createSegmentCommand.SetFactory(m_objectStoreFactory);
        createSegmentCommand.FilterTags = tags.Where(t => !String.IsNullOrEmpty(t)).ToArray();
        createSegmentCommand.SetScope(entry.ScopeId);
        createSegmentCommand.PutIntoHistory = false;
        Browser.ExecuteCommand(createSegmentCommand);

        // Cache new object id
        m_idMap[cacheEntryId] = createSegmentCommand.CreatedObjectId;
      }
    }

    private string GetTagForChannel(ScopeID scopeId, int channel)
    {
      var id = new ChannelIdentifier(scopeId, channel);
      if (!ChannelNames.TryGetValue(id, out var tag))
      {
        return null;
      }

      return tag;
    }
  }

    internal static class LinkedListExtensions
    {
        /// <summary>
        /// Yields nodes rather than values so callers can remove the node they found.
        /// </summary>
        public static IEnumerable<LinkedListNode<T>> Nodes<T>(this LinkedList<T> list)
        {
            var node = list.First;
            while (node != null)
            {
                yield return node;
                node = node.Next;
            }
        }
    }
}
