/*
 * Links segmented objects over time into tracks. Segments come from the "Volumes" input, and
 * existing tracks can optionally be continued from the "Starts" input. For each pair of frames, a
 * weighted compound similarity measure scores candidate links, and a matching strategy picked from
 * the fusion and division settings connects them. Finished tracks go to the first output, and the
 * linked segments are tagged in the second. All settings live in one SegmentTrackerSettings object
 * behind change-notifying properties. RunCore relies on the tag identifiers and output extents
 * that Configure builds, so Configure runs first.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.impl;
// using calnera.analysis.util; (no such namespace; nothing of it is used)
using calnera.analysisoperations.tracking.matchings;
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.objectIO;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysisoperations.util;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
using calnera.objectstore.featureprovider.graph;
using calnera.objectstore.geometry;
using calnera.units;
using Newtonsoft.Json;
using System.Xml;
using System.Drawing;

namespace calnera.analysisoperations.tracking
{
	public abstract class SegmentTrackerOperationBase : ObjectSourceOperationBase, IFeatureValueReferenceOperation, IFeatureOperation
	{
		public const string Id = "calnera.analysis.tracking.Tracking";

		/// <summary>
		/// Backs every property below. LoadJsonSettings replaces the whole object, and SaveSettings
		/// writes it out as JSON, so any new setting must be a member of SegmentTrackerSettings to
		/// persist.
		/// </summary>
		protected SegmentTrackerSettings m_settings;

		/// <summary>
		/// Configure sets this only when both fusions and divisions are allowed; otherwise it stays
		/// null. It is passed to the many-to-many matchings as their CloneTag.
		/// </summary>
		private ObjectTagIdentifier m_cloneObjectsTag;

		/// <summary>
		/// Built by Configure. RunCore attaches this tag to every segment id belonging to a kept
		/// track.
		/// </summary>
		private ObjectTagIdentifier m_trackedObjectsTag;

		/// <summary>
		/// Built by Configure. RunCore uses it only when DeleteZeroTracks is on, to tag segments
		/// that ended up alone in a track.
		/// </summary>
		private ObjectTagIdentifier m_notTrackedObjectsTag;

		public MotionType MotionType
		{
			get { return this.m_settings.MotionType; }
			// Like the other setters here, this writes through to m_settings and raises
			// PropertyChanged only when the value actually differs.
			set { if (this.MotionType != value) { this.m_settings.MotionType = value; this.OnPropertyChanged("MotionType"); } }
		}

		[Scriptable(Name = "Motion type")]
		public string MotionName { get { return this.MotionType.LongName(); } set { MotionType = MotionTypeExtensions.FromLongName(value); } }

		public double MaxDistanceValue
		{
			get { return this.m_settings.MaxDistance; }
			// Routes through MaxDistance, treating the number as meters, so the comparison and the
			// notification are done in one place.
			set { MaxDistance = Length.Meters(value); }

		}
		[Scriptable(Name = "Max. distance")]
		public UnitValue MaxnDistancehUnitValue
		{
			get { return MaxDistance.AsUnitValue(); }
			// Only NumericBaseValue is used and it is passed in as meters; any unit carried by the
			// UnitValue is not checked here.
			set { MaxDistance = Length.Meters(value.NumericBaseValue); }
		}

		public Length MaxDistance
		{
			get { return Length.Meters(this.m_settings.MaxDistance); }
			set
			{
				// Compares the raw stored number with value.Value, so setting an equal length
				// raises no notification.
				if (this.MaxDistanceValue != value.Value)
				{
					this.m_settings.MaxDistance = value.Value;
					OnPropertyChanged("MaxDistance");
				}
			}
		}

		[Scriptable(Name = "Compute Max. distance")]
		public bool ComputeMaxDistance
		{
			get { return this.m_settings.ComputeMaxDistance; }
			set { if (ComputeMaxDistance != value) { this.m_settings.ComputeMaxDistance = value; this.OnPropertyChanged("ComputeMaxDistance"); } }
		}

		[Scriptable(Name = "Max. angle")]
		public double MaxAngle
		{
			get { return this.m_settings.MaxAngle; }
			set { if (MaxAngle != value) { this.m_settings.MaxAngle = value; this.OnPropertyChanged("MaxAngle"); } }
		}

		[Scriptable(Name = "Number of time points")]
		public int MaxTimePoints
		{
			get { return this.m_settings.MaxTimePoints; }
			set { if (MaxTimePoints != value) { this.m_settings.MaxTimePoints = value; this.OnPropertyChanged("MaxTimePoints"); } }
		}

		[Scriptable(Name = "Allow Fusions")]
		public bool AllowFusions
		{
			get
			{
				return this.m_settings.AllowFusions;
			}
			set
			{
				if (AllowFusions != value)
				{
					this.m_settings.AllowFusions = value;
					this.OnPropertyChanged("AllowFusions");
					// Configure only creates the clone output tag when fusions and divisions are
					// both enabled, so toggling this changes the operation's outputs and the
					// pipeline must be told.
					Pipeline?.NotifyOperationOutputsChanged(Adapter);
				}
			}
		}

		[Scriptable(Name = "Allow Divisions")]
		public bool AllowDivisions
		{
			get
			{
				return this.m_settings.AllowDivisions;
			}
			set
			{
				if (AllowDivisions != value)
				{
					this.m_settings.AllowDivisions = value;
					this.OnPropertyChanged("AllowDivisions");
					// Same reason as AllowFusions: this flag decides whether the clone tag exists.
					Pipeline?.NotifyOperationOutputsChanged(Adapter);
				}
			}
		}

		[Scriptable(Name = "Min. time for fusion")]
		public int MinFusionTime
		{
			get { return this.m_settings.MinFusionTime; }
			set
			{
				if (MinFusionTime != value)
				{
					this.m_settings.MinFusionTime = value;
					this.OnPropertyChanged("MinFusionTime");
				}
			}
		}

		[Scriptable(Name = "Limit Fusions")]
		public bool LimitFusions
		{
			get { return this.m_settings.LimitFusions; }
			set { if (LimitFusions != value) { this.m_settings.LimitFusions = value; this.OnPropertyChanged("LimitFusions"); } }
		}

		[Scriptable(Name = "Max. Fusions")]
		public int MaxFusions
		{
			get { return this.m_settings.MaxFusions; }
			set { if (MaxFusions != value) { this.m_settings.MaxFusions = value; this.OnPropertyChanged("MaxFusions"); } }
		}

		[Scriptable(Name = "Limit Divisions")]
		public bool LimitDivisions
		{
			get { return this.m_settings.LimitDivisions; }
			set { if (LimitDivisions != value) { this.m_settings.LimitDivisions = value; this.OnPropertyChanged("LimitDivisions"); } }
		}

		[Scriptable(Name = "Max. Divisions")]
		public int MaxDivisions
		{
			get { return this.m_settings.MaxDivisions; }
			set { if (MaxDivisions != value) { this.m_settings.MaxDivisions = value; this.OnPropertyChanged("MaxDivisions"); } }
		}

		[Scriptable(Name = "Max. time gap")]
		public int MaxTimeGap
		{
			get { return this.m_settings.MaxTimeGap; }
			set { if (MaxTimeGap != value) { this.m_settings.MaxTimeGap = value; this.OnPropertyChanged("MaxTimeGap"); } }
		}

		[Scriptable(Name = "Delete Zero tracks")]
		public bool DeleteZeroTracks
		{
			get { return this.m_settings.DeleteZeroTracks; }
			set { if (DeleteZeroTracks != value) { this.m_settings.DeleteZeroTracks = value; this.OnPropertyChanged("DeleteZeroTracks"); } }
		}

		[Scriptable]
		public CentroidStyle Centroid
		{
			get { return this.m_settings.Centroid; }
			set { if (Centroid != value) { this.m_settings.Centroid = value; this.OnPropertyChanged("Centroid"); } }
		}

		[Scriptable]
		public int Channel
		{
			get { return this.m_settings.Channel; }
			set { if (Channel != value) { this.m_settings.Channel = value; this.OnPropertyChanged("Channel"); } }
		}

		public bool UseBoundingBoxForFeatures
		{
			get { return this.m_settings.UseBoundingBoxForFeatures; }
			set { if (UseBoundingBoxForFeatures != value) { this.m_settings.UseBoundingBoxForFeatures = value; this.OnPropertyChanged("UseBoundingBoxForFeatures"); } }
		}

		[Scriptable(Name = "Weighting")]
		public SimilarityFeatureReference[] SimilarityFeatures
		{
			get { return this.m_settings.SimilarityFeatures; }
			// Array equality is by reference. Assigning a new array raises the notification, but
			// editing entries of the current array does not; FeatureUpdated covers that case.
			set { if (SimilarityFeatures != value) { this.m_settings.SimilarityFeatures = value; OnPropertyChanged("SimilarityFeatures"); } }
		}

		/// <summary>
		/// For callers that changed SimilarityFeatures entries in place and need listeners to
		/// refresh.
		/// </summary>
		public void FeatureUpdated()
		{
			this.OnPropertyChanged("SimilarityFeatures");
		}

		protected override ObjectOperationType OperationType
		{
			get
			{
				return ObjectOperationType.Custom;
			}
		}

		/// <summary>
		/// Raised only when RunCore reaches its end; error, warning and cancel returns skip it.
		/// </summary>
		public event EventHandler<TrackingDoneEventArgs> TrackingDone;

		protected SegmentTrackerOperationBase(OperationDescriptor descriptor)
			: base(descriptor)
		{
			// Port 0 ("Volumes") must be connected. Port 1 ("Starts") is optional, and it also
			// accepts type 40, the type Configure assigns to the track output.
			this.CreateInputPort("Volumes", StorageType.Multiple);
			var tracks = this.CreateInputPort("Starts", StorageType.Multiple);
			tracks.MustBeConnected = false;
			InputPorts[0].SupportedObjectTypes = new int[] { 30, 10 };
			InputPorts[1].SupportedObjectTypes = new int[] { 30, 10, 40 };

			this.CreateOutputPort("Tracks", StorageType.Multiple);
			this.CreateOutputPort("Segments", StorageType.Multiple);
			

			this.m_settings = SegmentTrackerSettings.CreateDefault();
		}

		/// <summary>
		/// Yields the centroid feature id for the chosen CentroidStyle (for Intensity it is
		/// channel-specific), then every similarity feature id. Any other style yields no centroid
		/// id, and duplicates are not removed.
		/// </summary>
		public IEnumerable<string> GetFeatureIds()
		{
			switch (this.m_settings.Centroid)
			{
				case CentroidStyle.Geometric:
					yield return "calnera.analysis.features.geometric-centroid";
					break;
				case CentroidStyle.Intensity:
					string feat = KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", this.Channel);
					yield return feat;
					break;
			}

			if (this.SimilarityFeatures != null)
			{
				foreach (var feat in this.SimilarityFeatures)
				{
					yield return feat.FeatureId;
				}
			}
		}

		/// <summary>
		/// For the centroid, the feature's value indices 3, 4 and 5 are referenced; RunCore reads
		/// the same indices of the location feature as X, Y and Z. Similarity feature references
		/// are yielded as they are.
		/// </summary>
		public IEnumerable<FeatureValueReference> GetFeatureReferences()
		{
			switch (this.m_settings.Centroid)
			{
				case CentroidStyle.Geometric:
					yield return new FeatureValueReference("calnera.analysis.features.geometric-centroid", 3);
					yield return new FeatureValueReference("calnera.analysis.features.geometric-centroid", 4);
					yield return new FeatureValueReference("calnera.analysis.features.geometric-centroid", 5);
					break;
				case CentroidStyle.Intensity:
					string feat = KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", this.Channel);
					yield return new FeatureValueReference(feat, 3);
					yield return new FeatureValueReference(feat, 4);
					yield return new FeatureValueReference(feat, 5);
					break;
			}

			if (this.SimilarityFeatures != null)
			{
				foreach (var feat in this.SimilarityFeatures)
				{
					yield return feat;
				}
			}
		}

		/// <summary>
		/// Applies a feature-id remapping. For an intensity centroid, the channel is taken from the
		/// remapped descriptor when that descriptor is a channel center feature. Similarity entries
		/// are renamed in place. "Channel" is announced even when nothing changed, while no
		/// SimilarityFeatures notification is raised.
		/// </summary>
		void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
		{
			if (this.m_settings.Centroid == CentroidStyle.Intensity)
			{
				string centerFeature = KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", this.m_settings.Channel);
				if (featureMapping.TryGetValue(centerFeature, out string centerFeatureNew))
				{
					if (FeatureRegistry.Instance.GetFeatureDescriptor(centerFeatureNew) is IChannelFeatureDescriptor<CenterFeature> fd)
					{
						this.m_settings.Channel = fd.Channel;
					}
				}
			}
			
			if (this.SimilarityFeatures != null)
			{
				foreach (var feat in this.SimilarityFeatures)
				{
					if (featureMapping.TryGetValue(feat.FeatureId, out string featureNew))
					{
						feat.FeatureId = featureNew;
					}
				}
			}

			OnPropertyChanged("Channel");
		}

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			// The settings object is replaced entirely, with CreateDefault supplied as the
			// fallback factory. The name pattern is copied into the base field that the rest of
			// the operation uses.
			this.m_settings = this.LoadJsonSettings<SegmentTrackerSettings>(json, errorHandler, SegmentTrackerSettings.CreateDefault);
			this.m_objectNamePattern = this.m_settings.ObjectNamePattern;
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			// Copies the base name pattern back before serializing, so it round-trips with
			// LoadJsonSettings.
			this.m_settings.ObjectNamePattern = this.m_objectNamePattern;
			element.InnerText = JsonConvert.SerializeObject(this.m_settings);
		}

		/// <summary>
		/// Keeps output names in step with a renamed operation. The first output port is keyed by
		/// the plain name, and the last port by the three derived segment names. The pipeline is
		/// notified only if either port reports a change.
		/// </summary>
		protected override void OnNameChanged(string oldValue, string newValue)
		{
			bool changed = false;
			OutputPort tracks = this.OutputPorts.FirstOrDefault();
			if (tracks != null)
			{
				var outputs = new Dictionary<string, string>() { { oldValue, newValue } };
				changed |= tracks.UpdateOutputs(outputs);
			}

			OutputPort segments = this.OutputPorts.LastOrDefault();
			if (segments != null)
			{
				var outputs = new Dictionary<string, string>() { { TrackedObjectsName(oldValue), TrackedObjectsName(newValue) },
					{ NotTrackedObjectsName(oldValue), NotTrackedObjectsName(newValue) },
					{ ClonedObjectsName(oldValue), ClonedObjectsName(newValue) }};
				changed |= segments.UpdateOutputs(outputs);
			}

			if (changed)
			{
				Pipeline?.NotifyOperationOutputsChanged(Adapter);
			}
		}

		/// <summary>
		/// These three name builders must produce the same strings that Configure uses for the
		/// tags, or OnNameChanged would miss them.
		/// </summary>
		private string TrackedObjectsName(string name)
		{
			return name + " - " + calnera.objectstore.KnownObjectTags.TrackedSegments;
		}

		private string NotTrackedObjectsName(string name)
		{
			return name + " - Non-" + calnera.objectstore.KnownObjectTags.TrackedSegments;
		}

		private string ClonedObjectsName(string name)
		{
			return name + " - Clones";
		}

		public override OperationResult Configure()
		{
			OperationResult result = base.Configure();
			if (result.IsError)
			{
				return result;
			}

			// Cleared first so a clone tag from an earlier configuration cannot survive after
			// fusions or divisions are turned off.
			this.m_cloneObjectsTag = null;
			this.m_trackedObjectsTag = null;
			this.m_notTrackedObjectsTag = null;


			var tags = new ObjectTagIdentifierBuilder(this.OutputPorts[0], true);
			// The track output gets one tag named after the operation, limited to object type 40.
			// RunCore later adds every track under the first tag of this port.
			tags.AddNew(this.Adapter.Name, new int[] { 40 }, SourceColorModes, ColorMode.RANDOM, Color.Cyan, false, true);
			this.OutputPorts[0].Extent.ObjectTags = tags.ToArray();

			tags = new ObjectTagIdentifierBuilder(this.OutputPorts[1], true);

			// Index 1 reads the object types of input port 1 ("Starts"); with no tags there,
			// GetOutputObjectTypes returns all types.
			int[] previousObjTypes = this.GetOutputObjectTypes(1);

			this.m_trackedObjectsTag = tags.AddNew(this.TrackedObjectsName(this.Adapter.Name), previousObjTypes, TrackingColorModes, ColorMode.TRACK, Color.Cyan, true, true);
			this.m_notTrackedObjectsTag = tags.AddNew(this.NotTrackedObjectsName(this.Adapter.Name), previousObjTypes, ModificationColorModes, default(ColorMode), Color.Cyan, true, false);
			if (this.m_settings.AllowFusions && this.m_settings.AllowDivisions)
			{
				this.m_cloneObjectsTag = tags.AddNew(this.ClonedObjectsName(this.Adapter.Name), previousObjTypes, TrackingColorModes, ColorMode.TRACK, Color.Cyan, false, true);
			}

			// The second output starts from a copy of the first port's extent, and then its own
			// tag list replaces the copied tags.
			this.OutputPorts[1].Extent = this.OutputPorts[0].Extent.Clone();
			this.OutputPorts[1].Extent.ObjectTags = tags.ToArray();

			// Tags are already built when these checks run, so an error here still leaves the
			// outputs described. The limit is checked even when fusions are off: with LimitFusions
			// on, MaxFusions = 1 fails and 2 passes.
			if (this.LimitFusions && this.MaxFusions < 2)
			{
				return OperationResult.Error($"Maximum number of fusions has to be higher than 1.");
			}

			if (this.LimitDivisions && this.MaxDivisions < 2)
			{
				return OperationResult.Error($"Maximum number of divisions has to be higher than 1." );
			}

			if (this.Centroid == CentroidStyle.Intensity)
			{
				string centerFeature = KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", Channel);
				var fd = FeatureRegistry.Instance.GetFeatureDescriptor(centerFeature);
				if (fd == null)
				{
					// The channel is shown one-based; Channel 0 is reported as channel 1.
					return OperationResult.Error($"Center of Mass (Intensity) Feature for channel  {Channel + 1} is missing.");
				}
			}

			// The first invalid similarity entry stops the checks. The value index must be inside
			// [0, ValueCount), and MaxDeviation and Weight must not be negative.
			if (SimilarityFeatures != null)
			{
				foreach (var feat in this.SimilarityFeatures)
				{
					var fd = FeatureRegistry.Instance.GetFeatureDescriptor(feat.FeatureId);
					if (fd == null)
					{
						return OperationResult.Error($"Feature missing.");
					}
					else if (feat.ValueIndex < 0 || feat.ValueIndex >= fd.ValueCount)
					{
						return OperationResult.Error($"Value index {feat.ValueIndex} outside of range for Feature {feat.FeatureId} is missing.");
					}
					else if (feat.MaxDeviation < 0)
					{
						return OperationResult.Error($"Max value for Feature {feat.FeatureId} has to be larger than 0.");
					}
					else if (feat.Weight < 0)
					{
						return OperationResult.Error($"Weight for Feature {feat.FeatureId} has to be larger than or equal to 0.");
					}
				}
			}

			var trackInputPort = GetPrimaryInputPort();
			if (trackInputPort.IsConnected)
			{
				// A single time point is only a warning, so configuration still succeeds.
				if (trackInputPort.Extent.CroppedBounds.SizeT <= 1)
				{
					return OperationResult.Warning("Tracking requires segments from at least two or more time points.");
				}
			}

			return result;
		}

		/// <summary>
		/// Both storages are created from the extents Configure set, so Configure has to run first.
		/// </summary>
		public override void CreateOutputStorages()
		{
			OutputPort trackOutput = this.OutputPorts[0];
			var trackStorage = StorageFactory.CreateObjectStorage(this.Adapter, null, trackOutput.Extent);
			trackOutput.Storage = trackStorage;

			OutputPort volumeOutput = this.OutputPorts[1];
			var volumeStorage = StorageFactory.CreateObjectStorage(this.Adapter, null, volumeOutput.Extent);
			volumeOutput.Storage = volumeStorage;
		}

		public void InitMaxDistance(IImage5D image)
		{
			// Only the X pixel size is used; the Y and Z sizes do not affect the default.
			double mpp = image.PixelSize.X;

			m_settings.MaxDistance = Length.Micrometers(util.DistanceUtil.GetDefaultDistance(mpp)).Value;
		}

		/// <summary>
		/// Sets MaxDistance to a tenth of the longer physical side of the image plane. Example:
		/// 1000 × 800 px at 0.5 per pixel gives 500 and 400, so the result is 50, passed on as
		/// micrometers.
		/// </summary>
		private void FindAutomaticMaxDistance(IImage5D image)
		{
			var bounds2D = image.Bounds.Bounds2D;
			PixelSize pixSize = image.PixelSize;
			double xSize = pixSize.X * bounds2D.Width;
			double ySize = pixSize.Y * bounds2D.Height;

			double result;
			if (xSize > ySize)
			{
				result = xSize / 10;
			}
			else
			{
				result = ySize / 10;
			}

			m_settings.MaxDistance = Length.Micrometers(result).Value;
		}

		protected override OperationResult RunCore(IProgressMonitor monitor)
		{
			if (monitor == null)
			{
				monitor = new NullProgressMonitor();
			}

			ObjectStorage inputSegments = this.GetInputStorage<ObjectStorage>(0);
			ObjectStorage inputTracks = this.GetInputStorage<ObjectStorage>(1);

			ObjectStorage outputTracks = this.GetOutputStorage<ObjectStorage>(0);
			ObjectStorage outputSegments = this.GetOutputStorage<ObjectStorage>(1);

			// Deciding factor for the whole run: with "Starts" connected, existing tracks are
			// extended; without it, tracks are built from scratch.
			bool providerTracksPort = inputTracks != null;

			if (inputSegments == null || outputTracks == null)
			{
				return OperationResult.Error("Improper storage configuration.");
			}
			else if (inputSegments.Count == 0)
			{
				return OperationResult.Warning("There are no volumes available to create tracks.");
			}
			else if (providerTracksPort && inputTracks.Count == 0)
			{
				return OperationResult.Warning("There are no volumes or tracks to continue.");
			}

			// Each Begin has a matching End in the finally block, which runs on every return from
			// inside the try.
			AnalysisCore.Site.BeginObjectUpdate(outputTracks.Document, true);
			AnalysisCore.Site.BeginObjectUpdate(outputSegments.Document, true);
			try
			{
				Bounds4D inputBounds0 = this.InputPorts[0].Extent.CroppedBounds;
				int frames0 = inputBounds0.SizeT;
				int frameGap = this.MaxTimeGap;
				// Progress budget: three units for each frame transition (similarity, matching,
				// bookkeeping) plus fixed units for loading and the final stages. Example: 10
				// frames gives 9 × 3 + 6 = 33, or 34 with the bounding-box option.
				int steps = (frames0 - 1) * 3 + 3 + 2 + 1;
				if (this.UseBoundingBoxForFeatures)
					steps++;

				monitor.BeginTask("Tracking", steps);

				// This overwrites the stored MaxDistance, so the computed value persists in the
				// settings and is saved with them.
				if (this.m_settings.ComputeMaxDistance)
				{
					this.FindAutomaticMaxDistance(inputSegments.Scope);
				}

				var similarityMeasures = new Dictionary<ISimilarityMeasure, double>();

				// Every motion type includes the max-distance measure with weight 1. Conal angle
				// also converts degrees to radians: 30° becomes π/6 ≈ 0.524. Any other motion type
				// throws.
				switch (this.MotionType)
				{
					case MotionType.BrownianMotion:
						similarityMeasures[new MaxDistanceBasedSimilarityMeasure()
						{
							MaximumDistance = this.MaxDistanceValue
						}] = 1;
						break;
					case MotionType.ConalAngle:
						similarityMeasures[new MaxDistanceBasedSimilarityMeasure()
						{
							MaximumDistance = this.MaxDistanceValue
						}] = 1;
						similarityMeasures[new ConalAngleSimilarityMeasure()
						{
							MaximumDistance = this.MaxDistanceValue,
							MaximumAngle = Math.PI * this.MaxAngle / 180d,
							NumberOfTimePoints = this.MaxTimePoints
						}] = 1;
						break;
					case MotionType.LinearRegression:
						similarityMeasures[new MaxDistanceBasedSimilarityMeasure()
						{
							MaximumDistance = this.MaxDistanceValue
						}] = 1;
						similarityMeasures[new LinearRegressionSimilarityMeasure()
						{
							MaximumDistance = this.MaxDistanceValue,
							NumberOfTimePoints = this.MaxTimePoints
						}] = 1;
						break;
					default:
						throw new NotImplementedException($"MotionType {this.MotionType.ToString()} not implemented");
				}

				if (this.SimilarityFeatures != null)
				{
					// FeatureIndex is the entry's position in SimilarityFeatures. LoadTrackEntries
					// loads helper.Features in the same order, so the arrays must not be reordered
					// between the two.
					for (int i = 0; i < this.SimilarityFeatures.Length; i++)
					{
						var featSim = this.SimilarityFeatures[i];
						similarityMeasures[new FeatureSimilarityMeasure()
						{
							FeatureIndex = i,
							MaximumDeviation = featSim.MaxDeviation,
							Relative = featSim.Relative
						}] = featSim.Weight;
					}
				}


				SimilarityMatrix similarityMatrix = new SimilarityMatrix()
				{
					SimilarityMeasure = new CompoundSimilarityMeasure()
					{
						MeasureWeightDictionary = similarityMeasures
					}
				};

				// Fusions and divisions both on gives many-to-many, restricted if either limit is
				// set, with an unset limit meaning int.MaxValue. Fusions only gives many-to-one,
				// divisions only gives one-to-many, and neither gives one-to-one. Only the
				// many-to-many variants clone objects.
				IMatching matching;
				if (this.AllowFusions)
				{
					if (this.AllowDivisions)
					{
						if (this.LimitFusions || this.LimitDivisions)
						{
							matching = new RestrictedManyToManyMatching()
							{
								MinimumMergeTime = this.MinFusionTime,
								MaxMerges = this.LimitFusions ? this.MaxFusions : int.MaxValue,
								MaxSplits = this.LimitDivisions ? this.MaxDivisions : int.MaxValue,
								CloneObjectTransform = new DefaultObjectTransform(this),
								CloneTag = this.m_cloneObjectsTag
							};
						}
						else
						{
							matching = new ManyToManyMatching()
							{
								MinimumMergeTime = this.MinFusionTime,
								CloneObjectTransform = new DefaultObjectTransform(this),
								CloneTag = this.m_cloneObjectsTag
							};
						}
					}
					else if (this.LimitFusions)
					{
						matching = new RestrictedManyToOneMatching()
						{
							MaxMerges = this.MaxFusions
						};
					}
					else
					{
						matching = new ManyToOneMatching();
					}
				}
				else if (this.AllowDivisions)
				{
					if (this.LimitDivisions)
					{
						matching = new RestrictedOneToManyMatching()
						{
							MaxSplits = this.MaxDivisions
						};
					}
					else
					{
						matching = new OneToManyMatching();
					}
				}
				else
				{
					matching = new OneToOneMatching();
				}

				// Segments are keyed by frame. This load consumes one progress unit through the
				// sub-monitor.
				Dictionary<int, HashSet<TrackEntry>> allTracksFrame = LoadTrackEntries(inputSegments, this.InputPorts[0].GetObjectTags(), false, new SubProgressMonitor(monitor, 1));

				if (monitor.IsCanceled)
				{
					return OperationResult.Canceled();
				}

				Dictionary<int, HashSet<TrackEntry>> providedTracksFrame;
#pragma warning disable IDE0079 // Remove unnecessary suppression
#pragma warning disable S1643 // Strings should not be concatenated using '+' in a loop
				if (providerTracksPort)
				{
					// Existing tracks are loaded with children and attributes. Segment entries
					// equal to entries of a provided track are removed from their frame, so
					// already-tracked segments are not offered for matching again.
					providedTracksFrame = LoadTrackEntries(inputTracks, this.InputPorts[1].GetObjectTags(), true, new SubProgressMonitor(monitor, 1));
					foreach (var frameTracks in providedTracksFrame)
					{
						if (allTracksFrame.TryGetValue(frameTracks.Key, out var frameEntries))
						{
							frameEntries.RemoveWhere(entry => frameTracks.Value.Contains(entry));
						}
					}
				}
				else
				{
					providedTracksFrame = allTracksFrame;
					monitor.Worked();
				}
#pragma warning restore S1643
#pragma warning restore IDE0079

				// Matching starts from the entries at the first cropped frame T1, or from an empty
				// set if that frame has none.
				if (!providedTracksFrame.TryGetValue(this.InputPorts[0].Extent.CroppedBounds.T1, out var previous))
				{
					previous = new HashSet<TrackEntry>();
				}

				// With provided tracks, the list holds the distinct roots of all provided entries.
				// Otherwise it starts with the first frame's entries, and the loop appends each
				// later entry that received no parent.
				var allTracks = providerTracksPort ? new List<TrackEntry>(providedTracksFrame.Values.SelectMany<HashSet<TrackEntry>, TrackEntry>(list => list).SelectMany(entry => entry.GetRoots()).Distinct()) : new List<TrackEntry>(previous);

				// On cancel the loop only breaks; OptimizeTracks still runs, and the cancel is
				// returned after the track conversion.
				for (int frame = this.InputPorts[0].Extent.CroppedBounds.T1 + 1; frame <= this.InputPorts[0].Extent.CroppedBounds.T2; frame++)
				{
					if (!allTracksFrame.TryGetValue(frame, out var current))
					{
						current = new HashSet<TrackEntry>();
					}

					similarityMatrix.CalculateSimilarities(previous, current, monitor);
					monitor.Worked();
					if (monitor.IsCanceled)
					{
						break;
					}

					matching.ConnectTracks(similarityMatrix, previous, current, monitor);
					monitor.Worked();
					if (monitor.IsCanceled)
					{
						break;
					}

					if (!providerTracksPort)
					{
						allTracks.AddRange(current.Where(entry => !entry.HasParents));
					}

					// Unlinked earlier entries stay candidates while they are within the time gap.
					// Example: with MaxTimeGap 2, an entry from frame 5 can still be linked at
					// frame 7 but is dropped at frame 8. Entries that already have children leave
					// the set.
					previous = new HashSet<TrackEntry>(previous.Where(track => !track.HasChildren && (frame - track.Data.Frame <= frameGap)));

					// After that, provided entries for this frame and current entries that got a
					// parent become candidates for the next frame.
					if (providedTracksFrame.TryGetValue(frame, out var frameProvidedTracks))
					{
						previous.UnionWith(frameProvidedTracks);
					}

					previous.UnionWith(current.Where(entry => entry.HasParents));
					monitor.Worked();
					if (monitor.IsCanceled)
					{
						break;
					}
				}

				matching.OptimizeTracks(inputSegments, outputTracks, outputSegments, similarityMatrix, allTracks, monitor);

				PixelSize pxSize = outputSegments.Extent.PixelSize;

				// A with-expression produces a copy, so the output extent's own pixel size stays
				// unchanged while each axis is scaled by 1e-6 for the conversion.
				pxSize = pxSize with { X = pxSize.X * 1e-6 };
				pxSize = pxSize with { Y = pxSize.Y * 1e-6 };
				pxSize = pxSize with { Z = pxSize.Z * 1e-6 };

				// The cast relies on CentroidStyle and TrackCenterType sharing numeric values.
				var tracks = TrackGraphLoader.Convert((TrackCenterType)this.Centroid, this.Channel, pxSize, allTracks, monitor.Token).ToList();
				monitor.Worked();
				if (monitor.IsCanceled)
				{
					return OperationResult.Canceled();
				}

				// For non-geometric centroids, each spot is repositioned from values 3, 4 and 5 of
				// the location feature, and the layout is switched to geometric centers on channel
				// 0. Spots whose feature is null keep their old coordinates. Bounds and geometry
				// are then recomputed from the new spots.
				if (this.UseBoundingBoxForFeatures && this.Centroid != CentroidStyle.Geometric)
				{
					// Feature Location is required
					var locationDesc = calnera.objectstore.features.FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.location");

					using (var context = calnera.objectstore.features.FeatureContextFactory.ForDocument(inputSegments.Document, true, locationDesc))
					{
						foreach (var track in tracks)
						{
							track.Layout.CenterType = TrackCenterType.CenterOfGeometry;
							track.Layout.CenterChannel = 0;

							foreach (var section in track.Layout.Sections)
							{
								for (int i = 0; i < section.Spots.Length; i++)
								{
									var feature = locationDesc.CreateInstance(context, section.Spots[i].Id, monitor.Token);
									if (feature != null)
									{ 
										section.Spots[i] = new TrackSpot()
										{
											Id = section.Spots[i].Id,
											X = feature.GetDoubleValue(3),
											Y = feature.GetDoubleValue(4),
											Z = feature.GetDoubleValue(5),
											T = section.Spots[i].T
										};
									}
								}
							}

							track.Bounds = track.Layout.GetBounds();
							track.Geometries = new List<Geometry>() { new BoundingBoxGeometry(track.Bounds) };
							// Reports one progress unit per track, while the step budget adds only
							// one unit for this whole option.
							monitor.Worked();
						}
					}
				}

				using (var commands = AnalysisCore.Site.GetObjectStoreFactory(inputSegments.Document, true).CreateCommands())
				{
					if (m_settings.DeleteZeroTracks)
					{
						if (this.m_notTrackedObjectsTag != null)
						{
							// A track with exactly one child links a single segment; that segment
							// receives the non-tracked tag.
							var ids = tracks.Where(track => track.Children.Count == 1).Select(track => track.Children.First().Id).ToArray();

							if (ids.Any())
							{
								string key = m_notTrackedObjectsTag.Name;
								// A tag id of 0 from FindCreateTag means no tag exists yet, so one
								// is inserted in the output track scope. The same pattern is used
								// for the tracked tag.
								long tagId = commands.FindCreateTag(key, outputTracks.ScopeID).Id;

								if (tagId == 0)
								{
									tagId = commands.InsertTag(key, outputTracks.ScopeID);
								}

								commands.AddTag(ids, tagId);
								outputSegments.AddManaged(ids);
							}
						}

						// Keeps only tracks with more than one child, so tracks with zero children
						// are dropped as well.
						tracks = tracks.Where(track => track.Children.Count > 1).ToList();
					}

					monitor.Worked();
					if (monitor.IsCanceled)
					{
						return OperationResult.Canceled();
					}

					if (this.m_trackedObjectsTag != null)
					{
						// Segment ids are de-duplicated because fusions and divisions can share a
						// segment between several tracks. When DeleteZeroTracks is off,
						// single-segment tracks are tagged as tracked too.
						var ids = tracks.SelectMany(track => track.Children.Select(entry => entry.Id)).Distinct().ToArray();

						if (ids.Any())
						{
							string key = m_trackedObjectsTag.Name;
							long tagId = commands.FindCreateTag(key, outputTracks.ScopeID).Id;

							if (tagId == 0)
							{
								tagId = commands.InsertTag(key, outputTracks.ScopeID);
							}

							commands.AddTag(ids, tagId);
							outputSegments.AddManaged(ids);
						}
					}
				}

				monitor.Worked();
				if (monitor.IsCanceled)
				{
					return OperationResult.Canceled();
				}

				// Tracks are stored under the first tag of the track output, which Configure named
				// after the operation. Finish is called after the last Add.
				var helper = new ObjectStoragePagedHelper(outputTracks.Add, outputTracks.Extent.ObjectTags.First());
				foreach (var track in tracks)
				{
					helper.Add(track);
				}
				helper.Finish();
			}
			finally
			{

				AnalysisCore.Site.EndObjectUpdate(outputTracks.Document, true);
				AnalysisCore.Site.EndObjectUpdate(outputSegments.Document, true);
			}

			monitor.Done();

			// Listeners see the results only after both object updates have ended.
			this.TrackingDone?.Invoke(this, new TrackingDoneEventArgs(this));
			return OperationResult.Ok();
		}

		/// <summary>
		/// Collects track entries per frame from objects carrying the given tags. Contours are
		/// always loaded, and existing tracks also load children and attributes. A feature context
		/// is opened only when there is a centroid or similarity feature to compute, and the parts
		/// each feature needs are added to the selection. The returned dictionary is taken before
		/// the helper is disposed.
		/// </summary>
		private Dictionary<int, HashSet<TrackEntry>> LoadTrackEntries(ObjectStorage storage, string[] tags, bool loadTracks, IProgressMonitor monitor)
		{
			var selection = new Selection();
			selection.SetTags(tags);
			selection.SetParts(ObjectParts.Contour);
			if (loadTracks)
			{
				selection.SetParts(selection.Parts | ObjectParts.Children | ObjectParts.Attributes);
			}

			using (var helper = new GatherTrackEntryHelper())
			{
				helper.Scope = storage.Scope;

				switch (this.Centroid)
				{
					case CentroidStyle.Geometric:
						// Any other CentroidStyle leaves CentroidFeature unset, so entries get no
						// centroid from here.
						helper.CentroidFeature = FeatureRegistry.Instance.GetFeatureDescriptor<CenterFeature>("calnera.analysis.features.geometric-centroid");
						break;
					case CentroidStyle.Intensity:
						string feat = KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", this.Channel);
						helper.CentroidFeature = FeatureRegistry.Instance.GetFeatureDescriptor<CenterFeature>(feat);
						break;
				}

				if (SimilarityFeatures != null)
				{
					// This keeps the order of SimilarityFeatures, which
					// FeatureSimilarityMeasure.FeatureIndex depends on.
					helper.Features = this.SimilarityFeatures.Select<SimilarityFeatureReference, FeatureValueDescriptorReference>((feat) => new FeatureValueDescriptorReference(feat)).ToArray();
				}

				if (helper.CentroidFeature != null || helper.Features != null)
				{
					// The set merges a descriptor used both as the centroid and as a similarity
					// feature, so the context and the selection parts list it once.
					var descSet = new HashSet<IFeatureDescriptor<IFeature>>();
					if (helper.CentroidFeature != null)
					{
						descSet.Add(helper.CentroidFeature);
					}

					if (helper.Features != null)
					{
						descSet.UnionWith(helper.Features.Select(feat => feat.Feature));
					}

					helper.Context = FeatureContextFactory.ForDocument(storage.Document, true, descSet.ToArray());
					helper.Context.SetScope(storage.Scope);

					var parts = selection.Parts;
					foreach (var featDesc in descSet)
					{
						parts |= featDesc.GetRequiredParts();
					}
					selection.SetParts(parts);
				}

				// LoadEntry is called for each selected object, and the helper groups the results
				// by frame.
				storage.PerformActionOnObjects(monitor, selection, helper.LoadEntry, "Loading segment centers", 1);
				return helper.EntriesByFrame;
			}
		}

		/// <summary>
		/// The index selects an input port, not an output port. Untagged ports return all object
		/// types; otherwise the result is the distinct union of the types of the port's resolved
		/// tags, with unresolved tags skipped.
		/// </summary>
		protected override int[] GetOutputObjectTypes(int index = 0)
		{
			if (this.InputPorts[index].ObjectTags == null || this.InputPorts[index].ObjectTags.Length == 0)
			{
				return ObjectTypes.GetAll();
			}

			return calnera.analysis.core.StorageFactory.GetObjectTagIdentifiers(this.InputPorts[index], this.InputPorts[index].ObjectTags).Where(objTag => objTag != null).SelectMany(objTag => objTag.ObjectTypes).Distinct().ToArray();
		}
	}
}
