/*
 * Holds the loaded scene objects in memory in three maps keyed by object id (segments, which
 * include traces, then measurements, then tracks), plus a reverse map from geometry instance ids
 * back to the owning segment or measurement. Callers register objects through AddSegments,
 * AddMeasurements and AddTracks, which report the geometries they bring, and drop them through the
 * RemoveAll overloads, which fill caller-supplied lists with the geometries and track geometries
 * that were detached. Queries filter ids by timepoint, split ids by kind, cut them into batches,
 * or resolve a picked geometry back to its object. Almost every member takes the single lock
 * m_syncRoot. The three ...ForIds enumerators do not take it and are lazy, so they read the maps
 * only while being iterated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using calnera.eve;
using calnera.eve.Rendering.Geometry;

namespace calnera.eveviewer.geometry.Objects.Storage
{
    internal class ObjectStorage : IObjectStorage
    {
        /// <summary>
        /// Traces are counted once, as part of the segment map. The three counts are read without
        /// taking the lock.
        /// </summary>
        public int ObjectCount => m_objectRepresentations.Count + m_trackRepresentations.Count +
                                  m_measurementRepresentations.Count;

        /// <summary>
        /// Joins segment ids and then measurement ids, in dictionary order, and cuts them into sets
        /// of at most 1000. For example, 2500 ids give Ceiling(2.5) = 3 sets of 1000, 1000 and 500.
        /// An empty store gives an empty list.
        /// </summary>
        public List<HashSet<long>> GetBatchedNonTrackIds()
        {
            lock (m_syncRoot)
            {
                var batchedIds = new List<HashSet<long>>();
                var ids = m_objectRepresentations.Select(obj => obj.Key).ToList();
                ids.AddRange(m_measurementRepresentations.Select(obj => obj.Key).ToList());
                var numBatches = Math.Ceiling(ids.Count / 1000.0f);

                for (int ii = 0; ii < numBatches; ii++)
                {
                    var segmentIds = ids.Skip(ii * 1000).Take(1000);
                    batchedIds.Add(new HashSet<long>(segmentIds));
                }

                return batchedIds;
            }
        }

        /// <summary>
        /// Cuts tracks into groups of 100. Each set holds the group's track ids plus all their
        /// segment ids, so a set can be larger than 100. A segment id shared by tracks in the same
        /// group appears once, because the set is a HashSet. For example, 250 tracks give 3 groups
        /// of 100, 100 and 50 tracks.
        /// </summary>
        public List<HashSet<long>> GetBatchedTracksIdsWithSegments()
        {
            lock (m_syncRoot)
            {
                var batchedIds = new List<HashSet<long>>();
                var tracks = m_trackRepresentations.Select(kvp => kvp.Value).ToList();
                var numBatches = Math.Ceiling(tracks.Count / 100.0f);

                for (int ii = 0; ii < numBatches; ii++)
                {
                    var trackIds = new List<long>();
                    var trackList = tracks.Skip(ii * 100).Take(100);
                    trackIds.AddRange(trackList.Select(t => t.ObjectId));
                    // trackList is a lazy Skip/Take, so it is enumerated twice: once for track ids
                    // and once for their segment ids.
                    trackIds.AddRange(trackList.SelectMany(t => t.SegmentIds));
                    batchedIds.Add(new HashSet<long>(trackIds));
                }

                return batchedIds;
            }
        }

        /// <summary>
        /// Segments and measurements are kept when T1 &lt;= timepoint &lt;= T2. Tracks are not
        /// filtered by time: every stored track id is returned when tracks is true. The result is
        /// ordered as measurements first, then segments, then tracks.
        /// </summary>
        public List<long> GetObjectIdsForTimepoint(long timepoint, bool segments, bool measurements, bool tracks, bool includeTrackSegments)
        {
            var result = new List<long>();
            lock (m_syncRoot)
            {
                var measurementIds = new List<long>();
                var segmentIds = new List<long>();
                var trackPairs = new List<KeyValuePair<long, TrackRepresentation>>();
                var trackSegmentIds = new List<long>();

                if (tracks)
                {
                    trackPairs = m_trackRepresentations.ToList();
                }

                // trackPairs is still empty unless tracks is true, so track segments are only
                // added when both flags are set. These ids come from the tracks themselves and are
                // not checked against the segment map or the timepoint.
                if (includeTrackSegments)
                {
                    trackSegmentIds =
                        trackPairs.SelectMany((KeyValuePair<long, TrackRepresentation> t) => t.Value.SegmentIds)
                            .ToList();
                }

                if (segments)
                {
                    // For example, a segment with T1 = 3 and T2 = 5 is kept for timepoints 3, 4
                    // and 5. It is dropped at 2 and at 6.
                    segmentIds = m_objectRepresentations.Where((KeyValuePair<long, ObjectRepresentation> obj) =>
                            obj.Value.T1 <= timepoint && !(obj.Value.T2 < timepoint))
                        .Select((KeyValuePair<long, ObjectRepresentation> pair) => pair.Key).ToList();
                }

                if (measurements)
                {
                    measurementIds = m_measurementRepresentations.Where((KeyValuePair<long, MeasurementRepresentation> obj) =>
                            obj.Value.T1 <= timepoint && !(obj.Value.T2 < timepoint))
                        .Select((KeyValuePair<long, MeasurementRepresentation> pair) => pair.Key).ToList();
                }

                result.AddRange(measurementIds);
                // Union removes ids that are both visible segments and track segments. It keeps
                // the first-seen order, so visible segments come before any extra track segments.
                result.AddRange(segmentIds.Union(trackSegmentIds));
                // add tracks last, because we need the segments with hashIds
                result.AddRange(trackPairs.Select((KeyValuePair<long, TrackRepresentation> pair) => pair.Key));
            }
            return result;
        }

        /// <summary>
        /// Returns ids without any time filter, in the order segments, then measurements, then
        /// tracks.
        /// </summary>
        public List<long> GetObjectIds(bool segments, bool measurements, bool tracks)
        {
            var result = new List<long>();
            lock (m_syncRoot)
            {
                if (segments)
                {
                    result.AddRange(m_objectRepresentations.Keys);
                }
                if (measurements)
                {
                    result.AddRange(m_measurementRepresentations.Keys);
                }
                if (tracks)
                {
                    result.AddRange(m_trackRepresentations.Keys);
                }
            }
            return result;
        }

        /// <summary>
        /// Scans every segment and compares ObjectId instead of looking up the key. Returns null
        /// when no segment matches or when the match has no surface.
        /// </summary>
        public GeometryInstance GetSurfaceForObject(long objId)
        {
            lock (m_syncRoot)
            {
                ObjectRepresentation objRep = m_objectRepresentations.Values.FirstOrDefault((ObjectRepresentation obj) => obj.ObjectId == objId);
                if (objRep == null || objRep.Surface == null)
                {
                    return null;
                }
                return objRep.Surface;
            }
        }

        /// <summary>
        /// Reads the reverse map and returns null when the id is not mapped. Only geometries
        /// registered by AddSegments, AddMeasurements or UpdateGeometryMappings can be found, so
        /// this may return a MeasurementRepresentation.
        /// </summary>
        public ObjectRepresentation GetObjectForGeometry(int geoId)
        {
            lock (m_syncRoot)
            {
                ObjectRepresentation value;
                m_geometryObjectMapping.TryGetValue(geoId, out value);
                return value;
            }
        }

        /// <summary>
        /// Tracks are not in the reverse map, so this scans every track and matches
        /// TrackGeometry.GeometryId. It returns null when nothing matches.
        /// </summary>
        public TrackRepresentation GetTrackForGeometry(int geoId)
        {
            lock (m_syncRoot)
            {
                return m_trackRepresentations.Values.FirstOrDefault((TrackRepresentation track) =>
                    track.TrackGeometry.GeometryId == geoId);
            }
        }

        /// <summary>
        /// Sorts each id into the first kind that holds it, checking segment, then measurement,
        /// then track. Unknown ids are dropped. An id repeated in the input is added again each
        /// time.
        /// </summary>
        public void FindAll(IEnumerable<long> ids, ICollection<long> segments, ICollection<long> measurements, ICollection<long> tracks)
        {
            lock (m_syncRoot)
            {
                foreach (var id in ids)
                {
                    if (m_objectRepresentations.TryGetValue(id, out ObjectRepresentation segment))
                    {
                        segments.Add(id);
                    }
                    else if (m_measurementRepresentations.TryGetValue(id, out MeasurementRepresentation measure))
                    {
                        measurements.Add(id);
                    }
                    else if (m_trackRepresentations.TryGetValue(id, out TrackRepresentation track))
                    {
                        tracks.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// This and the next two enumerators run lazily and without the lock, skipping ids that are
        /// not stored. UpdateAll turns them into lists while it holds the lock.
        /// </summary>
        public IEnumerable<ObjectRepresentation> GetObjectRepresentationsForIds(IEnumerable<long> objectIds)
        {
            foreach (var oId in objectIds)
            {
                if (m_objectRepresentations.TryGetValue(oId, out ObjectRepresentation objectRep))
                {
                    yield return objectRep;
                }
            }
        }

        public IEnumerable<MeasurementRepresentation> MeasurementRepresentationsForIds(IEnumerable<long> objectIds)
        {
            foreach (var oId in objectIds)
            {
                if (m_measurementRepresentations.TryGetValue(oId, out MeasurementRepresentation objectRep))
                {
                    yield return objectRep;
                }
            }
        }

        public IEnumerable<TrackRepresentation> TrackRepresentationsForIds(IEnumerable<long> objectIds)
        {
            foreach (var oId in objectIds)
            {
                if (m_trackRepresentations.TryGetValue(oId, out TrackRepresentation objectRep))
                {
                    yield return objectRep;
                }
            }
        }

        /// <summary>
        /// Runs the predicate under the lock and returns a copied list, so later changes to the
        /// store do not affect the result.
        /// </summary>
        public List<ObjectRepresentation> FindSegments(Func<ObjectRepresentation, bool> predicate)
        {
            lock (m_syncRoot)
            {
                return m_objectRepresentations.Values.Where(predicate).ToList();
            }
        }

        /// <summary>
        /// Behaves the same as FindSegments, but is typed as IEnumerable.
        /// </summary>
        public IEnumerable<ObjectRepresentation> Where(Func<ObjectRepresentation, bool> predicate)
        {
            lock (m_syncRoot)
            {
                return m_objectRepresentations.Values.Where(predicate).ToList();
            }
        }

        public bool HasTraces()
        {
            lock (m_syncRoot)
            {
                return m_traceIds.Any();
            }
        }

        /// <summary>
        /// Looks up each trace id with the segment map's indexer, which throws KeyNotFoundException
        /// if the id is missing. m_traceIds must therefore stay a subset of the segment keys.
        /// AddSegments, InternalRemoveSegment and RemoveAll keep it in step.
        /// </summary>
        public List<TraceRepresentation> FindTraces(Func<TraceRepresentation, bool> predicate)
        {
            lock (m_syncRoot)
            {
                return m_traceIds.Select((id) => m_objectRepresentations[id] as TraceRepresentation)
                    .Where(predicate)
                    .ToList();
            }
        }

        /// <summary>
        /// Groups segments and measurements by start time T1 only, and tracks by their (T1, T2)
        /// pair. For example, three segments with T1 = 0 and one with T1 = 4 give two entries, with
        /// counts 3 and 1.
        /// </summary>
        public ObjectStorageStatistics GetObjectCacheFullInfo()
        {
            lock (m_syncRoot)
            {
                return new ObjectStorageStatistics
                {
                    SegmentCountPerTimepoint = m_objectRepresentations.Values.GroupBy(objRep => objRep.T1).Select(group =>
                        new TimePointInfo
                        {
                            T1 = group.Key,
                            ObjectCount = group.Count()
                        }
                    ).ToList(),

                    MeasurementCountPerTimepoint = m_measurementRepresentations.Values.GroupBy(objRep => objRep.T1).Select(group =>
                        new TimePointInfo
                        {
                            T1 = group.Key,
                            ObjectCount = group.Count(),
                        }).ToList(),

                    TrackCountPerTimeRange = m_trackRepresentations.Values.GroupBy(trackRep => (trackRep.T1, trackRep.T2)).Select(group =>
                        new TimeRangeInfo
                        {
                            T1 = group.Key.T1,
                            T2 = group.Key.T2,
                            ObjectCount = group.Count()
                        }
                    ).ToList()
                };
            }
        }

        /// <summary>
        /// When ids is null, every stored object is used. Otherwise each id is looked up in all
        /// three maps and missing ids are skipped. A null action skips that kind. The lock is held
        /// for the whole call.
        /// </summary>
        public void UpdateAll(Action<ObjectRepresentation> objectAction, Action<MeasurementRepresentation> measureAction, Action<TrackRepresentation> trackAction, IEnumerable<long> ids = null)
        {
            lock (m_syncRoot)
            {
                var objectRepresentations = new List<ObjectRepresentation>();
                var measurementRepresentations = new List<MeasurementRepresentation>();
                var trackRepresentations = new List<TrackRepresentation>();

                if (ids != null)
                {
                    objectRepresentations = GetObjectRepresentationsForIds(ids).ToList();
                    measurementRepresentations = MeasurementRepresentationsForIds(ids).ToList();
                    trackRepresentations = TrackRepresentationsForIds(ids).ToList();
                }
                else
                {
                    objectRepresentations = m_objectRepresentations.Values.ToList();
                    measurementRepresentations = m_measurementRepresentations.Values.ToList();
                    trackRepresentations = m_trackRepresentations.Values.ToList();
                }

                if (objectAction != null)
                {
                    // Segments are processed concurrently by Parallel.ForEach, so objectAction may
                    // run on several items at once from worker threads. Those threads cannot enter
                    // m_syncRoot while the caller holds it, so objectAction must not call this
                    // storage's locked members. Measurements and tracks run one after another on
                    // the calling thread.
                    Parallel.ForEach(objectRepresentations, (objRep) =>
                    {
                        objectAction(objRep);
                    });
                }

                if (measureAction != null)
                {
                    foreach (var measureRep in measurementRepresentations)
                    {
                        measureAction(measureRep);
                    }
                }

                if (trackAction != null)
                {
                    foreach (var track in trackRepresentations)
                    {
                        trackAction(track);
                    }
                }
            }
        }

        /// <summary>
        /// counter is the position in ids and also advances for ids that are not stored, so action
        /// receives the input index. For example, ids [7, 99, 12] with 99 missing give action(0,
        /// seg7) and action(2, seg12).
        /// </summary>
        public void UpdateSegments(IEnumerable<long> ids, Action<int, ObjectRepresentation> action)
        {
            lock (m_syncRoot)
            {
                var counter = 0;
                foreach (var id in ids)
                {
                    if (m_objectRepresentations.TryGetValue(id, out ObjectRepresentation objRep))
                    {
                        action(counter, objRep);
                    }
                    counter++;
                }
            }
        }

        /// <summary>
        /// Uses the same indexer lookup as FindTraces, so the same subset rule applies.
        /// </summary>
        public void UpdateAllTraces(Action<TraceRepresentation> action)
        {
            lock (m_syncRoot)
            {
                foreach (var obj in m_traceIds.Select((id) => m_objectRepresentations[id] as TraceRepresentation))
                {
                    action(obj);
                }
            }
        }

        /// <summary>
        /// Removals are applied before additions. A geometry id that appears in both lists
        /// therefore ends up mapped to its added object. Either argument may be null.
        /// </summary>
        public void UpdateGeometryMappings(Dictionary<int, ObjectRepresentation> added, List<GeometryInstance> removed)
        {
            lock (m_syncRoot)
            {
                if (removed != null)
                {
                    foreach (var geometry in removed)
                    {
                        m_geometryObjectMapping.Remove(geometry.InstanceId);
                    }
                }
                if (added != null)
                {
                    foreach ((int geoId, ObjectRepresentation obj) in added)
                    {
                        m_geometryObjectMapping[geoId] = obj;
                    }
                }
            }
        }

        /// <summary>
        /// Empties every map. Each segment and measurement geometry is appended to geometries and
        /// each track geometry to tracks. The lists are appended to, not cleared first.
        /// </summary>
        public void RemoveAll(List<GeometryInstance> geometries, List<Track3D> tracks)
        {
            lock (m_syncRoot)
            {
                foreach (var obj in m_objectRepresentations.Values)
                {
                    geometries.AddRange(obj.GetGeometies());
                }

                m_objectRepresentations.Clear();
                m_traceIds.Clear();

                foreach (var measurement in m_measurementRepresentations.Values)
                {
                    geometries.AddRange(measurement.GetGeometies());
                }

                m_measurementRepresentations.Clear();

                tracks.AddRange(m_trackRepresentations.Values.Select((track) => track.TrackGeometry));
                m_trackRepresentations.Clear();

                m_geometryObjectMapping.Clear();
            }
        }

        /// <summary>
        /// For each id, removal stops at the first kind that holds it, in the order segment,
        /// measurement, track. Ids that are not stored are ignored. isSegment here means that
        /// something was already removed.
        /// </summary>
        public void RemoveAll(long[] ids, List<GeometryInstance> geometries, List<Track3D> tracks)
        {
            lock (m_syncRoot)
            {
                foreach (var id in ids)
                {
                    var isSegment = InternalRemoveSegment(id, geometries);
                    if (!isSegment)
                    {
                        isSegment = InternalRemoveMeasurement(id, geometries);
                    }
                    if (!isSegment)
                    {
                        InternalRemoveTrack(id, tracks);
                    }
                }
            }
        }

        /// <summary>
        /// Stores each segment by ObjectId, overwriting any entry with the same id, and skips
        /// nulls. All of its geometries go to the output collection, but only some are entered in
        /// the reverse map.
        /// </summary>
        public void AddSegments(IEnumerable<ObjectRepresentation> segments, ICollection<GeometryInstance> geometries)
        {
            lock (m_syncRoot)
            {
                foreach (var segment in segments)
                {
                    if (segment == null) {
                        continue;
                    }
                    m_objectRepresentations[segment.ObjectId] = segment;
                    if (segment is TraceRepresentation trace)
                    {
                        m_traceIds.Add(segment.ObjectId);
                    }
                    var allIds = segment.GetGeometies();
                    IEnumerable<GeometryInstance> ids;
                    // For ObjectType 20, 10 or 11, every geometry is mapped back to the segment.
                    // For any other type, only geometries whose GeometryReference is Custom are
                    // mapped.
                    if (segment.ObjectType == 20 || segment.ObjectType == 10 || segment.ObjectType == 11)
                    {
                        ids = allIds;
                    }
                    else
                    {
                        ids = allIds.Where((g) => g.GeometryReference.GeometryType == calnera.eve.Rendering.Geometry.GeometryType.Custom);
                    }
                    foreach (var geometry in allIds)
                    {
                        geometries.Add(geometry);
                    }
                    foreach (var geometry in ids)
                    {
                        m_geometryObjectMapping[geometry.InstanceId] = segment;
                    }
                }
            }
        }

        /// <summary>
        /// Stores each measurement by ObjectId, overwriting any existing entry, and skips nulls.
        /// Every geometry is mapped and reported. Because measurements go into a map of
        /// ObjectRepresentation, MeasurementRepresentation must derive from it.
        /// </summary>
        public void AddMeasurements(IEnumerable<MeasurementRepresentation> measurements, ICollection<GeometryInstance> geometries)
        {
            lock (m_syncRoot)
            {
                foreach (var measurement in measurements)
                {
                    if (measurement == null)
                    {
                        continue;
                    }
                    m_measurementRepresentations[measurement.ObjectId] = measurement;
                    var allIds = measurement.GetGeometies();
                    foreach (var geometry in allIds)
                    {
                        // A geometry id that is already mapped gets overwritten. The clash is
                        // logged only at Debug, and IsEnabled is checked first so the lookup and
                        // string formatting are skipped otherwise.
                        if (Log.IsEnabled(LogLevel.Debug) && m_geometryObjectMapping.ContainsKey(geometry.InstanceId))
                        {
                            Log.Debug($"Geometry instance {geometry.InstanceId} already mapped to object {m_geometryObjectMapping[geometry.InstanceId].ObjectId}");
                        }
                        m_geometryObjectMapping[geometry.InstanceId] = measurement;
                        geometries.Add(geometry);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike segments and measurements, a track whose ObjectId is already stored is ignored
        /// rather than replacing the old one. Only newly stored tracks are returned, in input
        /// order, and null entries are skipped.
        /// </summary>
        public IEnumerable<TrackRepresentation> AddTracks(IEnumerable<TrackRepresentation> trackReps)
        {
            List<TrackRepresentation> added = new List<TrackRepresentation>();
            lock (m_syncRoot)
            {
                foreach (var track in trackReps)
                {
                    if (track == null)
                    {
                        continue;
                    }
                    if (!m_trackRepresentations.ContainsKey(track.ObjectId))
                    {
                        m_trackRepresentations[track.ObjectId] = track;
                        added.Add(track);
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Collects all ids into one set, so an id held by more than one map appears once. currentT
        /// is passed through unchanged.
        /// </summary>
        public ObjectStorageState GetObjectStorageState(int currentT)
        {
            lock (m_syncRoot)
            {
                var objIds = new HashSet<long>(m_objectRepresentations.Keys);
                objIds.UnionWith(m_measurementRepresentations.Keys);
                objIds.UnionWith(m_trackRepresentations.Keys);

                return new ObjectStorageState
                {
                    Loaded = objIds,
                    CurrentT = currentT
                };
            }
        }

        /// <summary>
        /// The caller must hold m_syncRoot. Returns false when the id is not a segment. Otherwise
        /// it drops the trace id as well as the reverse mapping of each geometry, and reports each
        /// geometry as removed.
        /// </summary>
        private bool InternalRemoveSegment(long id, List<GeometryInstance> removedGeometries)
        {
            if (!m_objectRepresentations.TryGetValue(id, out ObjectRepresentation segment))
            {
                return false;
            }
            m_objectRepresentations.Remove(id);

            if (segment is TraceRepresentation trace)
            {
                m_traceIds.Remove(id);
            }

            foreach (var geometry in segment.GetGeometies())
            {
                removedGeometries.Add(geometry);
                m_geometryObjectMapping.Remove(geometry.InstanceId);
            }

            return true;
        }

        /// <summary>
        /// The caller must hold m_syncRoot. Returns false when the id is not a measurement, so
        /// RemoveAll can go on to try tracks.
        /// </summary>
        private bool InternalRemoveMeasurement(long id, List<GeometryInstance> removedGeometries)
        {
            if (!m_measurementRepresentations.TryGetValue(id, out MeasurementRepresentation measure))
            {
                return false;
            }
            m_measurementRepresentations.Remove(id);

            foreach (var geometry in measure.GetGeometies())
            {
                removedGeometries.Add(geometry);
                m_geometryObjectMapping.Remove(geometry.InstanceId);
            }

            return true;
        }

        /// <summary>
        /// The caller must hold m_syncRoot. Only the track's geometry is reported, since tracks
        /// have no entries in the reverse map.
        /// </summary>
        private bool InternalRemoveTrack(long id, List<Track3D> tracks)
        {
            if (!m_trackRepresentations.TryGetValue(id, out TrackRepresentation track))
            {
                return false;
            }
            m_trackRepresentations.Remove(id);

            tracks.Add(track.TrackGeometry);
            return true;
        }

        /// <summary>
        /// Returns null both when the id is absent and when the stored segment is not a
        /// TraceRepresentation.
        /// </summary>
        public TraceRepresentation GetTrace(long objId)
        {
            lock (m_syncRoot)
            {
                m_objectRepresentations.TryGetValue(objId, out ObjectRepresentation objRep);
                if (objRep is TraceRepresentation obj)
                {
                    return obj;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns null when no segment has this id. Measurements and tracks are not searched.
        /// </summary>
        public ObjectRepresentation GetObject(long objectId)
        {
            lock (m_syncRoot)
            {
                m_objectRepresentations.TryGetValue(objectId, out ObjectRepresentation result);
                return result;
            }
        }

        /// <summary>
        /// Segments keyed by ObjectId. Traces are stored here too, and their ids are also kept in
        /// m_traceIds.
        /// </summary>
        private Dictionary<long, ObjectRepresentation> m_objectRepresentations = new Dictionary<long, ObjectRepresentation>();
        private HashSet<long> m_traceIds = new HashSet<long>();
        private Dictionary<long, MeasurementRepresentation> m_measurementRepresentations = new Dictionary<long, MeasurementRepresentation>();
        private Dictionary<long, TrackRepresentation> m_trackRepresentations = new Dictionary<long, TrackRepresentation>();
        /// <summary>
        /// Maps GeometryInstance.InstanceId to the segment or measurement that owns the geometry.
        /// Track geometries are never added here.
        /// </summary>
        private Dictionary<int, ObjectRepresentation> m_geometryObjectMapping = new Dictionary<int, ObjectRepresentation>();

        /// <summary>
        /// The single lock that guards all five collections above.
        /// </summary>
        private readonly object m_syncRoot = new();
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ObjectStorage));
    }


}
