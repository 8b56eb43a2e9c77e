/*
 * Keeps the tracks of one image's object-store scope and a synthetic track holding the image's
 * free spots, and serves the free spots of the current frame as grid view rows. ReloadData runs on
 * the UI thread and either reads track ids and names directly or schedules a background job that
 * loads and sorts them by a feature, handing the list to OnDataLoaded. Track sections are loaded
 * lazily by LoadTrackObject when GetTrack or Items finds them null, and each load records the
 * center type and channel it found. Items caches its rows in m_bufferedCollection, and changes to
 * frame, active spot, center settings, styles or the free spot track clear that cache and raise
 * ItemsChanged. SetDocument attaches document and style engine events, and Dispose detaches them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser;

using calnera.gridview;
using calnera.gridview.data;
using calnera.trackeditor;

using calnera.visionui;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.styles;
using calnera.objecttrackeditor.commands;
using ObjectInfo = calnera.objectstore.ObjectInfo;
using Selection = calnera.objectstore.Selection;
using calnera.objectstoreui.data;
using calnera.objectstoreui.dialog;
using calnera.objecttrackeditor.dialog;
using calnera.objecttrackeditor.util;
using calnera.units;
using Microsoft.Extensions.Logging;

namespace calnera.objecttrackeditor.trackeditormodel
{
	/// <summary>
	/// This class holds the tracks of an image for the track editor
	/// and the free spots of the current frame.
	/// </summary>
	internal class ObjectTrackEditorModel : TrackEditorModel, IDisposable, IGridViewModel
	{
		/// <summary>
		/// Job family given to every sorted load job, so ReloadData can cancel all pending loads
		/// with cancelFamily before starting a new one.
		/// </summary>
		private readonly object m_jobFamily = new object();
		private readonly SelfConflictRule m_loadObjectsRule = new SelfConflictRule();
		private IObjectStoreFactory m_factory;
		private Document m_document;
		private IImage5D m_image ;
		private ObjectViewSettings m_objectSettings;
		private IObjectStyleEngine m_objectStyles;
		/// <summary>
		/// While null, LoadFreeSpots returns no sections, so the free spot track stays empty.
		/// </summary>
		private FreeSpotSelection m_freeSpotSelection = null;
		/// <summary>
		/// The channel only matters for CenterOfIntensity, and SetDocument and OnStructureChange
		/// move it back into the image's channel range.
		/// </summary>
		private TrackCenterType m_centerType = TrackCenterType.CenterOfGeometry;
		private int m_centerChannel = 0;
		/// <summary>
		/// True only while LoadTrackObject runs, so that assigning sections to the free spot track
		/// does not clear the cache and notify listeners.
		/// </summary>
		private bool m_loading = false;
		/// <summary>
		/// Once set, ReloadData returns at once, so late document events cannot start loads on a
		/// disposed model.
		/// </summary>
		private bool m_disposed = false;

		private int m_currentFrame = 0;
		/// <summary>
		/// Cached result of Items; null means the rows are rebuilt on the next read.
		/// </summary>
		private IGridViewItemCollection m_bufferedCollection = null;

		private FreeSpotTrack m_freeSpotTrack;

		public ObjectTrackEditorModel()
		{
			m_tracks = new List<Track>();
			EditSupport = new ObjectTrackEditSupport(this);

			m_freeSpotTrack = new FreeSpotTrack();
			// Any change to the free spot track must invalidate the cached grid rows.
			m_freeSpotTrack.TrackChanged += OnFreeSpotTrackChanged;
		}

		/// <summary>
		/// Passing null to both attach methods unsubscribes every document and style handler, so
		/// the disposed model stops reacting to events.
		/// </summary>
		public void Dispose()
		{
			m_disposed = true;
			attachToDocument(null);
			attachToObjectStyles(null);
		}

		#region Data access

		public override Document Document
		{
			get { return m_document; }
		}

		public override IImage5D Image
		{
			get { return m_image; }
		}

		public override TrackCenterType CenterType
		{
			get { return m_centerType; }
		}

		public override int CenterChannel
		{
			get { return m_centerChannel; } 
		}

		public bool AutoUnifyTypeOnConnect { get; set; } = false;

		/// <summary>
		/// The product exceeds 1 when the loaded tracks used more than one center type or more than
		/// one channel; for example 1 type and 2 channels gives 2. With nothing loaded both sets
		/// are empty and the result is false.
		/// </summary>
		public bool MultipleCenterTypesDetected()
		{
			return m_loadedCenterChannels.Count * m_loadedCenterTypes.Count > 1;
		}

		public override int CurrentFrame
		{
			get { return m_currentFrame; }
			set
			{
				// Only a real change clears the cache, because Items lists the free spots of this
				// frame only.
				if (m_currentFrame != value)
				{
					m_currentFrame = value;
					m_bufferedCollection = null;

					NotifyItemsChanged();
				}
			}
		}

		private TrackEditorPosition m_selectedSectionSpot;
		/// <summary>
		/// This property holds the 'active' spot.
		/// </summary>
		public override TrackEditorPosition ActiveSpot
		{
			get { return m_selectedSectionSpot; }
			set
			{
				// The comparison is by reference, so a new position with the same content still
				// counts as a change. The cache is cleared because the grid distances are measured
				// from this spot.
				if (!ReferenceEquals(m_selectedSectionSpot, value))
				{
					m_selectedSectionSpot = value;
					m_bufferedCollection = null;

					NotifyItemsChanged();
					RaiseSelectionChanged();
					RaiseSectionSpotSelectionChanged();
				}
			}
		}

		public override bool UseAnalysis
		{
			get { return m_objectSettings.UseAnalysis; }
		}

		public override string[] FilterTags
		{
			// Null when no primary filter settings exist.
			get { return m_objectSettings.Primary?.Tags; }
		}

		/// <summary>
		/// Stays an empty collection, and nothing in this class fills it.
		/// </summary>
		private IGridViewItemCollection m_summaryItems = new GridViewItemCollection();
		/// <summary>
		/// Both sets are filled by LoadTrackObject and cleared at the start of each ReloadData.
		/// </summary>
		private ISet<TrackCenterType> m_loadedCenterTypes = new HashSet<TrackCenterType>();
		private ISet<int> m_loadedCenterChannels = new HashSet<int>();

		public FreeSpotSelection FreeSpotSelection
		{
			get { return m_freeSpotSelection; }
			// Every assignment reloads the free spots, even when the same selection is set again.
			set
			{
				m_freeSpotSelection = value;
				ReloadFreeSpotData();
			}
		}

		#endregion

		#region Events

		public event EventHandler DataLoaded;

		public event EventHandler ItemsChanged;
		public bool IgnoreAnnotationEvents { get; set; }

		/// <summary>
		/// Subscriptions are accepted and dropped, so this event is never raised; SummaryItems
		/// never changes.
		/// </summary>
		event EventHandler IGridViewModel.SummaryItemsChanged
		{
			add { }
			remove { }
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Events are attached before the settings are stored, and the store factory is created
		/// only after the center check, just before the reload. An intensity center is kept only if
		/// its channel lies in [0, SizeC); for example channel 3 on a 3-channel image falls back to
		/// CenterOfGeometry. settings must be non-null because UseAnalysis is read from it.
		/// </summary>
		public void SetDocument(Document document,
			IImage5D image,
			ObjectViewSettings settings,
			IObjectStyleEngine objectStyles)
		{
			attachToDocument(document);
			attachToObjectStyles(objectStyles);
			m_image = image;
			m_objectSettings = settings;
			
			if (m_centerType == TrackCenterType.CenterOfIntensity && (image == null || m_centerChannel < 0 || m_centerChannel >= image.Bounds.SizeC))
			{
				m_centerType = TrackCenterType.CenterOfGeometry;
			}

			m_factory = DocumentObjectStore.GetStore(document, m_objectSettings.UseAnalysis);

			ReloadData();
		}

		/// <summary>
		/// The model reloads only when the analysis flag or the primary tag settings differ. Any
		/// other change in settings is not stored. SetDocument must have run first, because the old
		/// settings are dereferenced.
		/// </summary>
		public void UpdateSettings(ObjectViewSettings settings)
		{
			if (m_objectSettings.UseAnalysis != settings.UseAnalysis ||
				!ObjectFilterSettings.SameTagSettings(m_objectSettings.Primary, settings.Primary))
			{
				m_objectSettings = settings;
				m_factory = DocumentObjectStore.GetStore(Document, m_objectSettings.UseAnalysis);

				ReloadData();
			}
		}

		#endregion

		#region Center calculations

		/// <summary>
		/// Only the free spot track's spots are recomputed here. If its sections are not loaded
		/// yet, only the fields change and no notification is raised.
		/// </summary>
		internal void SetCenterCalculation(TrackCenterType centerType, int centerChannel)
		{
			if (CenterType == centerType && CenterChannel == centerChannel)
			{
				return;
			}

			m_centerType = centerType;
			m_centerChannel = centerChannel;

			if (m_freeSpotTrack?.Sections != null)
			{
				TrackSpotCenterCalculationJob.UpdateSpotCenters(Document, Image, UseAnalysis, CenterType, CenterChannel, m_freeSpotTrack.Sections.SelectMany(section => section.Spots), true);

				m_bufferedCollection = null;

				NotifyItemsChanged();
				NotifyModelChanged();
			}
		}

		internal void RefreshCenterCalculation()
		{
			// The store edits made by UpdateCenters raise object events, and without this flag
			// each one would trigger a full ReloadData.
			IgnoreAnnotationEvents = true;

			TrackEditChanges changes = new TrackEditChanges(new ObjectStoreCommandContext(Document, Image, UseAnalysis));

			// Only tracks whose loaded center settings differ from the model's settings are
			// recomputed.
			long[] trackIds = m_tracks.Where(track => track.CenterType != CenterType || !(track.CenterChannel == CenterChannel)).Select(track => track.Id).ToArray();

			TracksCenterCalculationJob.UpdateCenters(changes, trackIds, CenterType, CenterChannel, TracksCenterCalculationJob.UpdateType.Unify);

			if (changes.HasChanges)
			{
				// no proper way to update the tracks, do a full reload
				ReloadData();
			}

			IgnoreAnnotationEvents = false;
		}

		#endregion

		#region Free spot track stuff

		private void OnFreeSpotTrackChanged(object sender, EventArgs args)
		{
			// The existing comment covers the reason. LoadTrackObject raises the needed
			// notifications itself.
			if (m_loading)
			{
				// no event spam when loading
				return;
			}

			m_bufferedCollection = null;

			NotifyItemsChanged();
			NotifyModelChanged();
		}

		/// <summary>
		/// Setting Sections to null on the UI thread makes the next Items or GetTrack read reload
		/// the free spots through LoadTrackObject.
		/// </summary>
		public void ReloadFreeSpotData()
		{
			BrowserUI.RunUI(() =>
			{
				m_freeSpotTrack.Sections = null;
			});
		}
		#endregion

		#region Loading

		/// <summary>
		/// Pending sorted jobs are cancelled first, so a stale job cannot overwrite a newer result.
		/// When a primary sort feature is set, loading moves to a background job, and the current
		/// tracks stay in place until OnDataLoaded replaces them.
		/// </summary>
		public void ReloadData()
		{
			if (m_disposed)
			{
				return;
			}

			BrowserUI.RunUI(() =>
			{
				Browser.JobManager.cancelFamily(m_jobFamily);

				m_loadedCenterTypes.Clear();
				m_loadedCenterChannels.Clear();

				SortFeatureSetting setting = DialogSortSettings.PrimaryOrderSetting;
				if (!string.IsNullOrEmpty(setting.FeatureId))
				{
					ReloadDataSorted(setting);
					return;
				}

				m_tracks.Clear();
				// The field is cleared directly rather than through ActiveSpot, so no selection
				// events are raised here.
				m_selectedSectionSpot = null;
				m_freeSpotTrack.Sections = null;

				IObjectStore objectStore = GetObjectStore();
				// With no store or image the list stays empty, but listeners are still notified so
				// that views clear.
				if (objectStore == null || Image == null)
				{
					NotifyItemsChanged();
					NotifyModelChanged();
					NotifyDataLoaded();
					return;
				}

				// GetObjectStore creates a new store on each call, so each caller disposes its
				// own.
				using (objectStore)
				{
					ScopeID scopeId = objectStore.GetScopeID(Image);

					ObjectFilterSettings filterSettings = m_objectSettings.Primary;

					Selection selection = new Selection();
					selection.SetScope(scopeId);
					selection.ObjectTypes = new[] { ObjectTypes.Track };
					selection.SetParts(ObjectParts.TrackLayout);
					if (filterSettings != null)
					{
						selection.SetTags(filterSettings.Tags);
						selection.TagMode = filterSettings.AllTags ? TagSelectionMode.HasAll : TagSelectionMode.HasAny;
					}

					// Only id and name are read, and sections are left null so that GetTrack loads
					// each track on first access.
					var identifiableTracks = objectStore.LoadObjects(selection).Select(obj => new { obj.Id, obj.Name });
					foreach (var track in identifiableTracks)
					{
						Track t = new Track(track.Id);
						t.Text = track.Name;
						m_tracks.Add(t);
					}
				}

				NotifyItemsChanged();
				NotifyModelChanged();
				NotifyDataLoaded();
			});
		}

		internal void ReloadDataSorted(SortFeatureSetting settings)
		{
			// LoadDataSorted runs inside the job with its progress monitor, and the resulting list
			// is passed to OnDataLoaded.
			var job = new UIDocumentJob<List<Track>>(monitor => LoadDataSorted(settings, monitor), OnDataLoaded, Document, m_jobFamily, m_loadObjectsRule)
			{
				Name = "Track editor, loading tracks"
			};

			Browser.JobManager.schedule(job);
		}

		/// <summary>
		/// Returns null when there is no store or image, or when the job is cancelled. An unknown
		/// or unsortable feature leaves the tracks in store order.
		/// </summary>
		internal List<Track> LoadDataSorted(SortFeatureSetting setting, IProgressMonitor monitor)
		{
			IObjectStore objectStore = GetObjectStore();
			if (objectStore == null || Image == null)
			{
				return null;
			}

			List<Track> result = new List<Track>();

			using (objectStore)
			{
				ScopeID scopeId = objectStore.GetScopeID(Image);

				ObjectFilterSettings filterSettings = m_objectSettings.Primary;

				Selection selection = new Selection();
				selection.SetScope(scopeId);
				selection.ObjectTypes = new[] { ObjectTypes.Track };
				selection.SetParts(ObjectParts.TrackLayout);
				if (filterSettings != null)
				{
					selection.SetTags(filterSettings.Tags);
					selection.TagMode = filterSettings.AllTags ? TagSelectionMode.HasAll : TagSelectionMode.HasAny;
				}

				var identifiableTracks = objectStore.LoadObjects(selection).Select(obj => new { obj.Id, obj.Name });
				foreach (var track in identifiableTracks)
				{
					Track t = new Track(track.Id);
					t.Text = track.Name;
					result.Add(t);

					if (monitor.IsCanceled)
					{
						return null;
					}
				}
			}

			IFeatureDescriptor<IFeature> desc = FeatureRegistry.Instance.GetFeatureDescriptor(setting.FeatureId);
			if (desc == null)
			{
				return result;
			}

			ISortableFeatureDescriptor sortableDesc = desc as ISortableFeatureDescriptor;
			if (sortableDesc == null) 
			{
				return result;
			}


			// Each track's feature is computed once and keyed by id, so the comparer reads stored
			// values during the sort.
			Dictionary<long, IFeature> features = new Dictionary<long, IFeature>();
			using (var context = FeatureContextFactory.ForDocument(Document,  m_objectSettings.UseAnalysis, desc))
			{
				foreach (Track track in result)
				{
					features[track.Id] = desc.CreateInstance(context, track.Id, monitor.Token);
					if (monitor.IsCanceled)
					{
						return null;
					}
				}
			}

			// OrderBy and OrderByDescending are stable, so tracks with equal feature values keep
			// their store order.
			IComparer<IFeature> comparer = sortableDesc.GetComparer(setting.FeatureValue);
			if (setting.Direction == SortDirection.Ascending)
			{
				result = result.OrderBy(x => features[x.Id], comparer).ToList();
			}
			else
			{
				result = result.OrderByDescending(x => features[x.Id], comparer).ToList();
			}

			return result;
		}

		/// <summary>
		/// A null list, from a cancelled or empty load, leaves the model with no tracks but still
		/// raises all three notifications.
		/// </summary>
		internal void OnDataLoaded(List<Track> tracks)
		{
			m_tracks.Clear();
			m_selectedSectionSpot = null;
			m_freeSpotTrack.Sections = null;

			if (tracks != null)
			{
				m_tracks.AddRange(tracks);
			}

			NotifyItemsChanged();
			NotifyModelChanged();
			NotifyDataLoaded();
		}

		/// <summary>
		/// Array.BinarySearch needs trackIds sorted ascending, such as {3, 7, 9}. The result is the
		/// index of the first track in model order whose id is in the array, or -1 if none is.
		/// </summary>
		public int FirstIndexOfAny(long[] trackIds)
		{
			for (int i = 0; i < m_tracks.Count; ++i)
			{
				long trackId = m_tracks[i].Id;
				if (Array.BinarySearch(trackIds, trackId) >= 0)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Only tracks whose sections are loaded and non-empty are searched. A track id match
		/// returns a track-only position before any of that track's spots are checked, and a spot
		/// match also carries its section and frame.
		/// </summary>
		public TrackEditorPosition FirstPositionOfTrackOrSpot(ISet<long> selection)
		{
			foreach (Track track in m_tracks)
			{
				if (track.Sections != null && track.Sections.Length != 0)
				{
					if (selection.Contains(track.Id))
					{
						return new TrackEditorPosition {Track = track};
					}
					else
					{
						foreach (Section section in track.Sections)
						{
							Spot spot = section.Spots.FirstOrDefault(spt => selection.Contains(spt.Id));
							if (spot != null)
							{
								return new TrackEditorPosition {Track = track, Section = section, ClosestSection = section, Spot = spot, Frame = spot.Frame};
							}
						}
					}
				}
			}

			return null;
		}
		#endregion

		#region Tracks

		public override int TrackCount
		{
			get { return m_tracks.Count; }
		}

		public override int FrameCount
		{
			get
			{
				return (Image != null) ? Image.Bounds.SizeT : 0;
			}
		}
		public override Track GetTrack(int index)
		{
			// An out-of-range index is logged and answered with null instead of throwing.
			if (index < 0 || index >= m_tracks.Count)
			{
				LogManager.GetLogger(typeof (TrackEditorModel)).Error($"Index ({index}) was out of bounds [0 .. {m_tracks.Count})");
				return null;
			}

			Track track = m_tracks[index];
			if (track.Sections == null)
			{
				// do yielded loading 
				LoadTrackObject(track);
			}

			return track;
		}

		public override int IndexOfTrack(Track track)
		{
			return m_tracks.IndexOf(track);
		}

		private readonly List<Track> m_tracks;

		public override FreeSpotTrack FreeSpotTrack
		{
			get { return m_freeSpotTrack; }
		}

		public override string GetName(long id)
		{
			// Returns null before SetDocument, while no store factory exists.
			IObjectStore objectStore = GetObjectStore();
			if (objectStore == null)
			{
				return null;
			}
			
			using (objectStore)
			{
				using (var commands = objectStore.CreateCommands())
				{
					return commands.GetObject(id).Name;
				}
			}
		}
		#endregion

		#region Grid view data

		/// <summary>
		/// This holds the free spots of the current time point, sorted by their distance
		/// to the active spot if there is one.
		/// </summary>
		public IGridViewItemCollection Items
		{
			// With no active spot every distance stays NaN and the order is the store's. Without
			// an image the pixel size is 1, so distances are in pixels. For example spot (10,5,0),
			// active position (7,1,0) and pixel size (0.5,0.5,1) give dx=1.5 and dy=2, so the
			// distance is 2.5.
			get
			{
				if (m_bufferedCollection != null)
				{
					return m_bufferedCollection;
				}

				if (FreeSpotTrack == null)
				{
					return new GridViewItemCollection();
				}
				
				if (FreeSpotTrack.Sections == null)
				{
					// Every path of LoadTrackObject for a non-null track assigns Sections, so the
					// Length check below is reached with an array.
					LoadTrackObject(FreeSpotTrack);
				}

				if (FreeSpotTrack.Sections.Length == 0)
				{
					// An empty result is not cached and is rebuilt on every read.
					return new GridViewItemCollection();
				}

				var px = (Image == null)
					? new PixelSize(1.0, 1.0, 1.0)
					: Image.PixelSize;


				Point3DD? position = m_selectedSectionSpot?.GetClosestPosition();

				List<FreeSpotGridViewData> spots = new List<FreeSpotGridViewData>();

				bool invalidName = false;

				foreach (Spot spot in FreeSpotTrack.GetSpots(CurrentFrame))
				{
					double distance = double.NaN;

					if (position != null)
					{
						double dx = (spot.X - position.Value.X) * px.X;
						double dy = (spot.Y - position.Value.Y) * px.Y;
						double dz = (spot.Z - position.Value.Z) * px.Z;

						distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
					}

					spots.Add(new FreeSpotGridViewData() {Spot = spot, Distance = distance});

					invalidName = (invalidName || spot.Name == null);
				}

				// Missing names are fetched in one command session and written into the Spot
				// objects, so later reads already have them.
				if (invalidName)
				{
					IObjectStore objectStore = GetObjectStore();
					if (objectStore != null)
					{
						using (objectStore)
						{
							using (IObjectStoreCommands commands = objectStore.CreateCommands())
							{
								foreach (FreeSpotGridViewData gridData in spots)
								{
									if (gridData.Spot.Name == null)
									{
										StorageObject obj = commands.GetObject(gridData.Spot.Id);
										gridData.Spot.Name = obj.Name;
									}
								}
							}
						}
					}
				}

				if (position != null)
				{
					// Sorting happens only when a position exists, because then every distance is
					// a number and CompareTo gives a consistent order.
					spots.Sort();
				}

				// A spot the style engine returns no color for gets StyleColor.Invalid.
				IDictionary<long, StyleColor> colors = GetColors(null, spots.Select(spot => spot.Spot.Id).ToArray());
				foreach (FreeSpotGridViewData data in spots)
				{
					StyleColor color;
					if (colors.TryGetValue(data.Spot.Id, out color))
					{
						data.Color = color;
					}
					else
					{
						data.Color = StyleColor.Invalid;
					}
				}		

				m_bufferedCollection = new GridViewItemCollection(spots);
				return m_bufferedCollection;
			}
		}

		public IGridViewItemCollection SummaryItems
		{
			get
			{
				// summary is only for barchart
				return m_summaryItems;
			}
		}

		public string NoContentMessage
		{
			get { return "No free spots on current time point."; }
		}

		public bool ShowBarchart
		{
			get { return false; }
		}

		public bool ShowComparisonBarchart
		{
			get { return false; }
		}

		internal class FreeSpotGridViewData : IComparable<FreeSpotGridViewData>
		{
			public Spot Spot;

			public StyleColor Color;

			public double Distance;

			/// <summary>
			/// Orders by ascending distance. NaN compares equal to everything, which is why Items
			/// sorts only when distances are computed.
			/// </summary>
			public int CompareTo(FreeSpotGridViewData other)
			{
				if (Distance < other.Distance)
				{
					return -1;
				}
				else if (Distance > other.Distance)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Rows that are not free spot data are skipped. A color column gets the color string, a
		/// name feature column gets the spot name, and every other feature column gets the distance
		/// passed through Length.Micrometers. Other column kinds get no content.
		/// </summary>
		public void GetContent(GridViewRow row, GridViewColumn[] columns)
		{
			FreeSpotGridViewData gridViewData = row.RowItem as FreeSpotGridViewData;
			if (gridViewData == null)
			{
				return;
			}

			foreach (GridViewColumn col in columns)
			{
				ColorAndActionColumn color = col as ColorAndActionColumn;
				if (color != null)
				{
					row.SetContent(color.Id, gridViewData.Color.StringValue);
				}
				else
				{
					FeatureColumn featureCol = col as FeatureColumn;
					if (featureCol != null)
					{
						if (featureCol.Feature is NameFeatureDescriptor)
						{
							row.SetContent(col.Id, gridViewData.Spot.Name);
						}
						else
						{
							row.SetContent(col.Id, Length.Micrometers(gridViewData.Distance).Value);
						}
					}
				}
			}
		}

		#endregion

		#region Update model (track editor specialized)

		/// <summary>
		/// The new track goes directly after its ancestor, or at the end when there is none. An
		/// ancestor missing from the list gives IndexOf -1, so the track is inserted at position 0.
		/// </summary>
		internal void InsertTrack(Track newTrack, Track ancestor)
		{
			int position = m_tracks.Count;
			if (ancestor != null)
			{
				position = m_tracks.IndexOf(ancestor) + 1;
			}
			m_tracks.Insert(position, newTrack);
		}

		/// <summary>
		/// Unknown ids are ignored and only the first track with each id is removed. No event is
		/// raised here.
		/// </summary>
		internal void RemoveTracks(IEnumerable<long> trackIds)
		{
			foreach (long id in trackIds)
			{
				long trackId = id; //bug in mono, cannot capture for each
				int index = m_tracks.FindIndex(x => x.Id == trackId);
				if (index >= 0)
				{
					m_tracks.RemoveAt(index);
				}
			}
		}

		#endregion


		/// <summary>
		/// Goes through the base class OnModelChanged, unlike the two events declared here.
		/// </summary>
		internal void NotifyModelChanged()
		{
			OnModelChanged(EventArgs.Empty);
		}

		internal void NotifyItemsChanged()
		{
			var handler = ItemsChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		internal void NotifyDataLoaded()
		{
			var handler = DataLoaded;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A null track returns at once. Without a store the track gets empty, laid-out sections.
		/// The free spot track takes the model's center settings and returns before the center sets
		/// are updated. Other tracks load their layout and children in one selection. The finally
		/// block resets m_loading on every path.
		/// </summary>
		internal void LoadTrackObject(Track trackModel)
		{
			m_loading = true;

			try
			{
				if (trackModel == null)
				{
					return;
				}

				IObjectStore objectStore = GetObjectStore();
				if (objectStore == null)
				{
					trackModel.Sections = new Section[0];
					TrackSectionLayouter.PerformLayout(trackModel, trackModel.Sections);
					return;
				}

				ObjectInfo track;
				if (trackModel.IsFreeSpotTrack)
				{
					trackModel.CenterType = m_centerType;
					trackModel.CenterChannel = m_centerChannel;

					using (objectStore)
					{
						// free spots  
						trackModel.Sections = LoadFreeSpots(objectStore);
					}

					TrackSectionLayouter.PerformLayout(trackModel, trackModel.Sections);
					return;
				}
				else
				{
					using (objectStore)
					{
						Selection s = new Selection();
						s.SetId(trackModel.Id);
						s.SetParts(ObjectParts.TrackLayout | ObjectParts.Children);
						track = objectStore.LoadTracks(s, false).FirstOrDefault();
					}


					// convert to track model
					FillTrackModel(trackModel, track);

					TrackSectionLayouter.PerformLayout(trackModel, trackModel.Sections);
				}

				// SetCenterCalculation runs while m_loading is still true, but it raises its own
				// notifications.
				if (m_loadedCenterChannels.Count == 0)
				{ 
					// make sure that loaded center channel and center channel of model are the same (= do not raise the estimated count)
					SetCenterCalculation(trackModel.CenterType, trackModel.CenterChannel);
				}

				m_loadedCenterTypes.Add(trackModel.CenterType);
				m_loadedCenterChannels.Add(trackModel.CenterChannel);
			}
			finally
			{
				m_loading = false;
			}
		}

		/// <summary>
		/// A missing or empty layout gives empty sections and leaves the track's center settings
		/// unchanged. Spot names come from the track's children, and a spot with no child entry is
		/// named "Spot at " plus its frame, for example "Spot at 4". Spots in each section are
		/// ordered by frame.
		/// </summary>
		public static void FillTrackModel(Track trackModel, ObjectInfo track)
		{
			if (track?.TrackLayout?.Sections == null || track.TrackLayout.Sections.Count == 0)
			{
				trackModel.Sections = new Section[0];
				TrackSectionLayouter.PerformLayout(trackModel, trackModel.Sections);
				return;
			}

			Dictionary<long, string> objectNames = null;
			if (track.Children != null)
			{
				objectNames = new Dictionary<long, string>();
				foreach (ObjectInfo spotInfo in track.Children)
				{
					objectNames[spotInfo.Id] = spotInfo.Name;
				}
			}

			trackModel.CenterType = track.TrackLayout.CenterType;
			trackModel.CenterChannel = track.TrackLayout.CenterChannel;
			trackModel.Sections = track.TrackLayout.Sections.Select(delegate(TrackSection sectionInfo)
			{
				Section section = new Section(sectionInfo.Id);
				section.Spots = sectionInfo.Spots.Select(delegate(TrackSpot spot)
				{
					string name;
					if (objectNames != null && objectNames.TryGetValue(spot.Id, out name))
					{
						return new Spot(spot.Id, spot.T, name, spot.X, spot.Y, spot.Z); 
					}
					else
					{
						return new Spot(spot.Id, spot.T, "Spot at " + spot.T, spot.X, spot.Y, spot.Z);
					}
				}).OrderBy(s => s.Frame).ToArray();

				return section;
			}).ToArray();

			// Each connection links two sections both ways, as a branch of the source and a merge
			// of the target. Connections naming an unknown section are skipped.
			if (track.TrackLayout.Connections != null)
			{
				foreach (var connInfo in track.TrackLayout.Connections)
				{
					Section from = trackModel.Sections.FirstOrDefault(x => x.Id == connInfo.From.Id);
					Section to = trackModel.Sections.FirstOrDefault(x => x.Id == connInfo.To.Id);
					if (from != null && to != null)
					{
						from.Branches = from.Branches.Add(to);
						to.Merges = to.Merges.Add(from);
					}
				}
			}
		}

		/// <summary>
		/// Returns null until SetDocument or UpdateSettings creates the factory. Otherwise it
		/// returns a new store that the caller must dispose.
		/// </summary>
		private IObjectStore GetObjectStore()
		{
			if (m_factory == null)
			{
				return null;
			}
			
			return m_factory.CreateStore();
		}

		/// <summary>
		/// Marker selects markers only, any other type selects objects only, and no type selects
		/// both. Tags are deduplicated before the query.
		/// </summary>
		private Section[] LoadFreeSpots(IObjectStore objectStore)
		{
			if (FreeSpotSelection == null || Image == null)
			{
				return new Section[0];
			}

			FindFreeSpotSelection selection = new FindFreeSpotSelection();
			if (FreeSpotSelection.ObjectType.HasValue)
			{
				if (FreeSpotSelection.ObjectType.Value == ObjectTypes.Marker)
				{
					selection.ObjectTypes = new[] {ObjectTypes.Marker};
				}
				else
				{
					selection.ObjectTypes = new[] {ObjectTypes.Object};
				}
			}
			else
			{
				selection.ObjectTypes = new[] {ObjectTypes.Marker, ObjectTypes.Object};
			}
			selection.ScopeId = objectStore.GetScopeID(Image);
			
			if (FreeSpotSelection.Tags != null && FreeSpotSelection.Tags.Length > 0)
			{
				selection.Tags = FreeSpotSelection.Tags.Distinct().ToArray();
				selection.TagMode = FreeSpotSelection.AllTags
					? TagSelectionMode.HasAll
					: TagSelectionMode.HasAny;
			}

			IEnumerable<FreeSpot> spots = objectStore.FindFreeSpots(selection);

			List<Section> result = new List<Section>();
			// Each free spot is placed at the middle of its bounds; for example X1=10 and X2=20
			// give X=15.
			foreach (var freeSpot in spots.Select(x => new {x.Id, x.Bounds.T1, x.Name, X = (x.Bounds.X1 + x.Bounds.X2)/2, Y = (x.Bounds.Y1 + x.Bounds.Y2)/2, Z = (x.Bounds.Z1 + x.Bounds.Z2)/2}))
			{
				Spot spot = new Spot(freeSpot.Id, freeSpot.T1, freeSpot.Name, freeSpot.X, freeSpot.Y, freeSpot.Z);
				// Each free spot gets its own section with id -1 that holds just that one spot.
				Section section = new Section(-1);
				section.Spots = new[] {spot};

				result.Add(section);
			}

			// For CenterOfBoundingBox the midpoint above already is the center, so recomputation
			// is skipped.
			if (CenterType != TrackCenterType.CenterOfBoundingBox)
			{
				TrackSpotCenterCalculationJob.UpdateSpotCenters(Document, Image, UseAnalysis, CenterType, CenterChannel, result.SelectMany(section => section.Spots), false);
			}

			return result.ToArray();
		}

		#region Document event

		/// <summary>
		/// The old document is unsubscribed before the new one is subscribed, so handlers are never
		/// attached twice. The same reference does nothing.
		/// </summary>
		private void attachToDocument(Document document)
		{
			if (m_document == document)
			{
				return;
			}

			if (m_document != null)
			{
				m_document.StructureChanged -= OnStructureChange;
				m_document.ObjectChanged -= OnAnnotationChange;
			}

			m_document = document;

			if (m_document != null)
			{
				m_document.StructureChanged += OnStructureChange;
				m_document.ObjectChanged += OnAnnotationChange;
			}
		}

		/// <summary>
		/// Keeps an intensity center valid after the document structure changes. No image or no
		/// channels falls back to geometry with channel 0, and a channel past the end is clamped to
		/// the last one; for example channel 4 on a 3-channel image becomes channel 2.
		/// </summary>
		private void OnStructureChange(object sender, DocumentStructureChangedEventArgs e)
		{
			if (CenterType == TrackCenterType.CenterOfIntensity)
			{
				if (Image == null || Image.Bounds.SizeC == 0)
				{
					SetCenterCalculation(TrackCenterType.CenterOfGeometry, 0);
				}
				else if (CenterChannel >= Image.Bounds.SizeC)
				{
					SetCenterCalculation(TrackCenterType.CenterOfIntensity, Image.Bounds.SizeC-1);
				}
			}
		}

		#endregion

		#region Object style events

		/// <summary>
		/// Works like attachToDocument. StylesChanged and StylesCached share one handler.
		/// </summary>
		private void attachToObjectStyles(IObjectStyleEngine objectStyles)
		{
			if (m_objectStyles == objectStyles)
			{
				return;
			}

			if (m_objectStyles != null)
			{
				m_objectStyles.StylesChanged -= OnStylesChanged;
				m_objectStyles.StylesCached -= OnStylesChanged;
			}
			m_objectStyles = objectStyles;
			if (m_objectStyles != null)
			{
				m_objectStyles.StylesChanged += OnStylesChanged;
				m_objectStyles.StylesCached += OnStylesChanged;
			}
		}

		/// <summary>
		/// Every object change in the document triggers a full reload unless the flag is set.
		/// </summary>
		private void OnAnnotationChange(object sender, ObjectEventArgs args)
		{
			if (IgnoreAnnotationEvents)
			{
				return;
			}

			ReloadData();
		}

		private void OnStylesChanged(object sender, ObjectStyleEventArgs e)
		{
			// The handler runs on the UI thread, and it clears the cache so that colors are read
			// again.
			BrowserUI.RunUI(delegate
			{
				m_bufferedCollection = null;

				NotifyItemsChanged();
				NotifyModelChanged();
			});
		}

		/// <summary>
		/// Without a style engine the result is empty. Null id arrays count as empty, and tracks
		/// and spots are looked up in one call. A null style yields the color of a default
		/// ObjectStyle, and ids missing from the map are left out of the result.
		/// </summary>
		public override IDictionary<long, StyleColor> GetColors(long[] trackIds, long[] spotIds)
		{
			if (m_objectStyles == null)
			{
				return new Dictionary<long, StyleColor>();
			}

			if (trackIds == null)
			{
				trackIds = new long[0];
			}
			if (spotIds == null)
			{
				spotIds = new long[0];
			}

			IObjectStyleMap dict;
			m_objectStyles.TryGetStyles(trackIds.Concat(spotIds), out dict);
			return dict.ToDictionary(style => style.Key, style => (style.Value ?? new ObjectStyle()).Color);
		}
	#endregion
	}
}
