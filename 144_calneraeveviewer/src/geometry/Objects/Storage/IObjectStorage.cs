/*
 * Contract for the store of segments, measurements, tracks and traces, which can be looked up by
 * object id or by geometry id. Callers get ids per time point, fetch representations, add or
 * remove entries together with their GeometryInstance and Track3D lists, apply update actions to
 * selected entries or to all of them, and read statistics for diagnostics.
 */
using System;
using System.Collections.Generic;
using calnera.eve;

namespace calnera.eveviewer.geometry.Objects.Storage
{
	internal interface IObjectStorage
	{
		/// <summary>
		/// Three separate flags choose which kinds of ids are returned, and includeTrackSegments is
		/// a fourth switch that acts apart from tracks.
		/// </summary>
		List<long> GetObjectIdsForTimepoint(long timepoint, bool segments, bool measurements, bool tracks, bool includeTrackSegments);
		ObjectRepresentation GetObject(long objectId);
		ObjectRepresentation GetObjectForGeometry(int geoId);
		TrackRepresentation GetTrackForGeometry(int geoId);
		TraceRepresentation GetTrace(long objId);
		GeometryInstance GetSurfaceForObject(long objId);
		List<HashSet<long>> GetBatchedTracksIdsWithSegments();
		List<HashSet<long>> GetBatchedNonTrackIds();
		IEnumerable<ObjectRepresentation> GetObjectRepresentationsForIds(IEnumerable<long> objectIds);
		ObjectStorageState GetObjectStorageState(int currentT);
		/// <summary>
		/// The cache info dialog sums and sorts the per-time-point and per-time-range lists in the
		/// returned statistics.
		/// </summary>
		ObjectStorageStatistics GetObjectCacheFullInfo();
		/// <summary>
		/// Fills the three collections passed in by the caller rather than returning new ones.
		/// </summary>
		void FindAll(IEnumerable<long> ids, ICollection<long> segments, ICollection<long> measurements, ICollection<long> tracks);
		List<ObjectRepresentation> FindSegments(Func<ObjectRepresentation, bool> predicate);
		List<TraceRepresentation> FindTraces(Func<TraceRepresentation, bool> predicate);
		IEnumerable<TrackRepresentation> AddTracks(IEnumerable<TrackRepresentation> trackReps);
		void AddMeasurements(IEnumerable<MeasurementRepresentation> measurements, ICollection<GeometryInstance> geometries);
		void AddSegments(IEnumerable<ObjectRepresentation> segments, ICollection<GeometryInstance> geometries);
		void RemoveAll(List<GeometryInstance> geometries, List<Track3D> tracks);
		void RemoveAll(long[] ids, List<GeometryInstance> geometries, List<Track3D> tracks);
		/// <summary>
		/// Passing ids as null, the default, leaves the choice of entries to the implementation.
		/// </summary>
		void UpdateAll(Action<ObjectRepresentation> objectAction, Action<MeasurementRepresentation> measureAction, Action<TrackRepresentation> trackAction, IEnumerable<long> ids = null);
		void UpdateSegments(IEnumerable<long> ids, Action<int, ObjectRepresentation> action);
		void UpdateGeometryMappings(Dictionary<int, ObjectRepresentation> added, List<GeometryInstance> removed);
		void UpdateAllTraces(Action<TraceRepresentation> action);
		bool HasTraces();
		IEnumerable<ObjectRepresentation> Where(Func<ObjectRepresentation, bool> predicate);
	}
}
