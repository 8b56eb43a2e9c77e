/*
 * Reads tracks from the document's object store and turns them into the data that drift correction
 * needs. Each TrackProvider call opens its own command or store session from a factory chosen by
 * the document and the analysis flag, and disposes it before returning. Most checks accept a track
 * only when its layout has exactly one section. LoadTrackData reduces each child object of a track
 * to a StackCoordinate, giving the point path that the shift calculations walk.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using imagecore.interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.data.transformation.geometry
{
	public class TrackItem
	{
		public long Id;
		public string Name;

		public override string ToString()
		{
			return Name;
		}
	}

	public struct StackCoordinate
	{
		/// <summary>
		/// Reduces the bounding box to its centre with integer division, so X1 = 3 and X2 = 8 give
		/// X = 5. Time uses the start T1, not a midpoint.
		/// </summary>
		public StackCoordinate(objectstore.StorageObject storageObject)
		{
			objectstore.ObjectBounds bounds = storageObject.Bounds;

			X = (bounds.X1 + bounds.X2) / 2;
			Y = (bounds.Y1 + bounds.Y2) / 2;
			Z = (bounds.Z1 + bounds.Z2) / 2;
			T = bounds.T1;

			Id = storageObject.Id;
		}

		public int X;
		public int Y;
		public int Z;
		public int T;
		public long Id;
	}

	public class TrackStackData
	{
		public long TrackId;
		public StackCoordinate[] StackCoordinates;
	}

	public class TrackProvider : IDisposable
	{
		private objectstore.IObjectStoreFactory m_storeFactory;

		public TrackProvider(browser.Document document, bool useAnalysisProvider)
		{
			m_storeFactory = document.GetObjectStoreFactory(useAnalysisProvider);
		}

		public void Dispose()
		{
			// Only drops the factory reference, so any call made after Dispose dereferences a null
			// factory.
			m_storeFactory = null;
		}

		public TrackItem GetTrackItem(long trackId)
		{
			using (var commands = m_storeFactory.CreateCommands())
			{
				objectstore.TrackObject track = commands.GetObject(trackId) as objectstore.TrackObject;

				if (track != null)
				{
					// The layout is fetched separately and attached so the section check below can
					// read it.
					track.Layout = commands.GetTrackLayout(trackId);
				}

				if (track == null || track.Layout == null || track.Layout.Sections.Count != 1)
				{
					return null;
				}

				return new TrackItem()
				{
					Id = trackId,
					Name = track.Name
				};
			}
		}

		public TrackStackData LoadTrackData(long trackId)
		{
			using (var store = m_storeFactory.CreateCommands())
			{
				// Ordering by T1 makes index 0 the earliest point, which the shift code uses as
				// its reference. A track with no children yields an empty array, not null.
				var orderedChildren = store.GetChildrenIds(trackId).Select(store.GetObject).OrderBy(obj => obj.Bounds.T1);

				var coords = new List<StackCoordinate>();

				foreach (var child in orderedChildren)
				{
					coords.Add(new StackCoordinate(child));
				}

				return new TrackStackData()
				{
					TrackId = trackId,
					StackCoordinates = coords.ToArray()
				};
			}
		}

		public long GetFirstValidTrack(long[] objects)
		{
			using (var store = m_storeFactory.CreateStore())
			{
				objectstore.Selection selection = new objectstore.Selection();

				selection.SetParts(objectstore.ObjectParts.TrackLayout);

				// Only the first 64 ids are examined. The first loaded track with a single-section
				// layout wins, and 0 means none was found.
				selection.SetIdRange(objects.Take(64));

				var tracks = objectstore.ObjectStoreHelper.LoadTracks(store, selection, true);

				foreach (var track in tracks)
				{
					if (track.TrackLayout != null && track.TrackLayout.Sections != null && track.TrackLayout.Sections.Count == 1)
					{
						return track.Id;
					}
				}
			}

			return 0;
		}

		public bool IsLinearTrack(long trackId)
		{
			using (var commands = m_storeFactory.CreateCommands())
			{
				objectstore.TrackObject track = commands.GetObject(trackId) as objectstore.TrackObject;

				if (track != null)
				{
					track.Layout = commands.GetTrackLayout(trackId);
				}

				if (track == null || track.Layout == null || track.Layout.Sections == null || track.Layout.Sections.Count != 1)
				{
					return false;
				}

				return true;
			}
		}

		public TrackItem[] GetTrackItems(IImage5D image)
		{
			using (var commands = m_storeFactory.CreateCommands())
			{
				objectstore.ScopeID scopeId = commands.GetScopeID(image);

				objectstore.Selection selection = new objectstore.Selection();
				selection.SetScope(scopeId);
				// Restricts the load to one object type within the image's scope, and loads names
				// and layouts so the filter and the items can use them.
				selection.ObjectTypes = new int[] { 40 };
				selection.SetParts(objectstore.ObjectParts.Name | objectstore.ObjectParts.TrackLayout);

				var trackInfos = objectstore.ObjectStoreHelper.LoadObjects(commands.Store, selection);

				var trackItems = new List<TrackItem>();

				foreach (var trackInfo in trackInfos)
				{
					if (trackInfo.TrackLayout != null && trackInfo.TrackLayout.Sections != null && trackInfo.TrackLayout.Sections.Count == 1)
					{
						trackItems.Add(new TrackItem()
						{
							Id = trackInfo.Id,
							Name = trackInfo.Name
						});

						// Stops once 10101 items are collected, which caps the size of the result.
						if (trackItems.Count >= 10101)
						{
							break;
						}
					}
				}

				return trackItems.ToArray();
			}
		}

		public bool IsValidTrack(long trackId, IImage5D image)
		{
			using (var commands = m_storeFactory.CreateCommands())
			{
				objectstore.ScopeID scopeId = commands.GetScopeID(image);

				objectstore.TrackObject track = commands.GetObject(trackId) as objectstore.TrackObject;

				if (track != null)
				{
					track.Layout = commands.GetTrackLayout(trackId);
				}

				// The track must also lie within the image's scope.
				if (track == null || track.Layout == null || track.Layout.Sections.Count != 1 || track.ScopeID != scopeId)
				{
					return false;
				}

				return true;
			}
		}
	}
}
