using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

using calnera.analysisoperations.tracking.model;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.units;

namespace calnera.analysisoperations.tracking.objectIO
{
	/// <summary>
	/// Resolves a feature id to its registered descriptor once, so per-object loading skips the
	/// lookup.
	/// </summary>
	internal class FeatureValueDescriptorReference
	{
		public IFeatureDescriptor<IFeature> Feature;
		public int ValueIndex;

		public FeatureValueDescriptorReference(FeatureValueReference reference)
		{
			Feature = FeatureRegistry.Instance.GetFeatureDescriptor(reference.FeatureId);
			ValueIndex = reference.ValueIndex;
		}
	}

	/// <summary>
	/// Helper class for reading tracking information from the database to process tracks.
	/// </summary>
	internal class GatherTrackEntryHelper : IDisposable
	{
		/// <summary>
		/// All loaded nodes keyed by object id; placeholder nodes use negative keys from
		/// m_nextInvalidId.
		/// </summary>
		Dictionary<long, TrackEntry> Entries { get; } = new();

		long m_nextInvalidId;

		/// <summary>
		/// Gets a dictionary of all entries (nodes that don't have children) by their respective frame index
		/// </summary>
		public Dictionary<int, HashSet<TrackEntry>> EntriesByFrame
		{
			get
			{
				return Entries.Values
					.Where(entry => !entry.HasChildren)
					.GroupBy(entry => entry.Data.Frame)
					.ToDictionary(group => group.Key, group => new HashSet<TrackEntry>(group));
			}
		}

		public IFeatureContext? Context { get; set; }
		public IImage5D? Scope { get; set; }
		public CancellationToken CancelToken { get; set; } = CancellationToken.None;

		public IFeatureDescriptor<CenterFeature>? CentroidFeature { get; set; }

		public FeatureValueDescriptorReference[]? Features { get; set; }

		public void Dispose()
		{
			if(Context != null)
			{
				Context.Dispose();
				Context = null;
			}
		}

		/// <summary>
		/// Clusters and segments become single nodes; tracks also link their children. Other types
		/// are ignored.
		/// </summary>
		public void LoadEntry(StorageObject obj)
		{
			switch(obj.NumericTypeId)
			{
				case NumericObjectTypes.Cluster:
				case NumericObjectTypes.Segment:
					LoadSegment(obj);
					break;

				case NumericObjectTypes.Track:
					LoadTrack(obj as TrackObject);
					break;
			}
		}

		void LoadSegment(StorageObject obj)
		{
			// NOTE: This is needed when we load a segment that has not been loaded as a child of a track object.
			if(Entries.ContainsKey(obj.Id))
				return;

			if(LoadSegmentInternal(obj, true) is TrackEntry entry)
			{
				Entries[entry.Id] = entry;
			}
		}

		/// <summary>
		/// Position is in micrometres: bounds centre by default, replaced by the centroid feature
		/// when all three coordinates are valid.
		/// </summary>
		TrackEntry? LoadSegmentInternal(StorageObject? obj, bool setCurrent)
		{
			if(obj == null || obj.Bounds == null) return null;

			var pixelSize = Scope == null ? PixelSize.Default : Scope.PixelSize;

			// Use bounds center if no feature is provided
			Point3DF center = new Point3DF(
				Length.Micrometers(0.5 * pixelSize.X * (obj.Bounds.X1 + obj.Bounds.X2)).Value,
				Length.Micrometers(0.5 * pixelSize.Y * (obj.Bounds.Y1 + obj.Bounds.Y2)).Value,
				Length.Micrometers(0.5 * pixelSize.Z * (obj.Bounds.Z1 + obj.Bounds.Z2)).Value);

			// HACK: Need to use doubles to allow values NaN
			double[]? featureValues = null;
			// Without a feature context FeatureValues stays null, so feature similarity measures
			// cannot be used.
			if(Context != null)
			{
				// Track children are loaded without changing the context's current object.
				if(setCurrent)
					Context.SetCurrentObject(obj);

				if(CentroidFeature != null)
				{
					var centroidFeature = CentroidFeature.CreateInstance(Context, obj.Id, CancelToken);
					if(centroidFeature != null)
					{
						double pixelX = centroidFeature.PixelX,
							   pixelY = centroidFeature.PixelY,
							   pixelZ = centroidFeature.PixelZ;

						if(!double.IsNaN(pixelX) && !double.IsNaN(pixelY) && !double.IsNaN(pixelZ))
						{
							center.X = Length.Micrometers(pixelSize.X * pixelX).Value;
							center.Y = Length.Micrometers(pixelSize.Y * pixelY).Value;
							center.Z = Length.Micrometers(pixelSize.Z * pixelZ).Value;
						}
					}
				}

				// A missing descriptor or instance leaves that value at 0.
				if(Features != null)
				{
					featureValues = new double[Features.Length];
					for(int i = 0; i < Features.Length; ++i)
					{
						var reference = Features[i];

						if(reference.Feature != null)
						{
							var feature = reference.Feature.CreateInstance(Context, obj.Id, CancelToken);
							if(feature != null)
								featureValues[i] = feature.GetDoubleValue(reference.ValueIndex);
						}
					}
				}
			}

			// Without a scope, time is the frame index instead of seconds.
			double t = Scope == null ? obj.Bounds.T1 : Scope.GetTime(obj.Bounds.T1).TotalSeconds;
			return new TrackEntry
			{
				Id = obj.Id,
				Data = new FeatureTrackNodeData
				{
					Frame = obj.Bounds.T1,
					T = t,
					X = center.X,
					Y = center.Y,
					Z = center.Z,
					FeatureValues = featureValues
				}
			};
		}

		/// <summary>
		/// Rebuilds parent-child links from sections, each a chain of consecutive spots, and from
		/// connections, which join the last spot of one section to the first of another.
		/// </summary>
		void LoadTrack(TrackObject? track)
		{
			if(track?.Layout?.Sections == null) return;

			// Need to load all children to find non-connected parents from previous frame that have been lost
			if(track.Children != null)
			{
				foreach(var child in track.Children)
				{
					if(!Entries.ContainsKey(child.Id))
					{
						var entry = LoadSegmentInternal(child, false);
						if(entry == null)
							continue;

						Entries[entry.Id] = entry;
					}
				}
			}

			Dictionary<TrackSpot, TrackEntry> spotsToEntries = new Dictionary<TrackSpot, TrackEntry>();

			// Go through each section in the track, use all spots that have valid objects
			foreach(var section in track.Layout.Sections.Where(section => section.Spots.Length > 0))
			{
				TrackEntry? previousEntry = null;
				foreach(var spot in section.Spots)
				{
					if(spot.Id == 0 || !Entries.TryGetValue(spot.Id, out TrackEntry? entry))
					{
						// No object (neither upfront nor during read process) => create an independent track entry
						// Technically, this should never occur, since tracks are always built based on segments as spots
						// So it can only happen in an invalid track data in the database (e.g. deleted spot objects before track isn't updated)
						double t = Scope == null ? spot.T : Scope.GetTime(spot.T).TotalSeconds;
						entry = new TrackEntry
						{
							Id = spot.Id,
							Data = new FeatureTrackNodeData
							{
								Frame = spot.T,
								T = t,
								X = spot.X,
								Y = spot.Y,
								Z = spot.Z,
								FeatureValues = Features == null ? null : Enumerable.Range(0, Features.Length).Select(i => double.NaN).ToArray()
							}
						};

						// Create new ID for entry to avoid ID collision
						Entries[m_nextInvalidId--] = entry;
					}

					// Add to mapping dictionary to retrieve trackentry for connection later
					spotsToEntries[spot] = entry;

					// If no previous entry is available, this is a root node (e.g. previous frame contains some non-connected parent node)
					// If so, don't try to connect, just continue processing
					if(previousEntry != null)
					{
						previousEntry.Connect(entry);
					}

					previousEntry = entry;
				}
			}

			// Go through track connections
			if(track.Layout.Connections != null)
			{
				foreach(var connection in track.Layout.Connections)
				{
					if(spotsToEntries.TryGetValue(connection.From.Spots.Last(), out TrackEntry? fromEntry) &&
						spotsToEntries.TryGetValue(connection.To.Spots[0], out TrackEntry? toEntry))
					{
						fromEntry.Connect(toEntry);
					}
				}
			}
		}
	}
}
