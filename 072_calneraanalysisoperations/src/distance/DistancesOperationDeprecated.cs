/*
 * Filters subject objects by their minimum distance to reference objects, frame by frame, and
 * writes the matching subjects, or groups of them, to the output object storage. Each frame runs
 * in order: LoadObjects reads references and subjects into a DistanceMatrixCalculator, Calculate
 * builds a sparse reference-by-subject matrix of in-range distances, and the matrix is then stored
 * as plain subjects or as one group per reference. When enabled, the closest distance and closest
 * reference id are also written as a stored feature, and the matrix is compacted into named rows
 * and columns for a file export. The ids of feature values and the group names created in a run
 * are kept in fields, so that Reset can remove them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using calnera.analysisoperations.coloc;
using calnera.units;

using calnera.ImageAbstraction;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;

using calnera.analysis.impl;

using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.coloc;
using calnera.objectstore.math;

using calnera.ImageAbstraction;
using ExcelExport;
using calnera.analysisoperations.filter;
using calnera.analysisoperations.distance.details;
using Newtonsoft.Json;
using SelectionBounds = calnera.objectstore.SelectionBounds;

namespace calnera.analysisoperations.distance
{
	[Operation("calnera.analysis.volume.DistanceFilter", Name = "Distances", CategoryId = "operation.category.volume", IsDeprecatedOperation = true, HelpId = 1059)]
	public class DistancesOperationDeprecated : ObjectSourceOperationBase, IFeatureProviderOperation, IFeatureOperation, IDeprecatedOperation
	{
		/// <summary>
		/// Same value as the Operation attribute id on the class.
		/// </summary>
		public const string DeprecatedId = "calnera.analysis.volume.DistanceFilter";

		/// <summary>
		/// All user settings live here; the properties below read and write it, and it is what
		/// SaveSettings serializes and LoadJsonSettings replaces.
		/// </summary>
		private DistancesDeprecatedSettings m_settings;

		/// <summary>
		/// Created in RunCore only when grouping is on; it hands out the group names, and
		/// InternalReset reads it back to know which group tags to remove.
		/// </summary>
		private DistanceGroupingInfo m_groupInfo;

		/// <summary>
		/// Set in RunCore only when StoreFeature is on; a null value means no feature values are
		/// written in this run.
		/// </summary>
		private IFeatureDescriptor<IFeature> m_distanceFeature;

		/// <summary>
		/// Collects the subject ids that received feature values over all frames of a run, so
		/// InternalReset can delete exactly those values.
		/// </summary>
		private List<long> m_distanceIds;

		[Scriptable(Name = "FilterMode")]
		public ComparisonMode DistanceFilterMode
		{
			get
			{
				return m_settings.FilterMode;
			}
			set
			{
				if (m_settings.FilterMode != value)
				{
					m_settings.FilterMode = value;
					this.OnPropertyChanged("DistanceFilterMode");
				}
			}
		}

		/// <summary>
		/// Scripted form of MinDistance; the numeric base value is taken as meters and goes through
		/// the MinDistance setter, so change notification is raised only on a real change.
		/// </summary>
		[Scriptable("MinDistance")]
		public UnitValue MinDistancehUnitValue
		{
			get
			{
				return MinDistance.AsUnitValue();
			}
			set
			{
				MinDistance = Length.Meters(value.NumericBaseValue);
			}
		}

		/// <summary>
		/// Stored in the settings as a plain double in meters; the setter compares raw values and
		/// raises PropertyChanged only when the value differs.
		/// </summary>
		public Length MinDistance
		{
			get
			{
				return Length.Meters(m_settings.MinDistance);
			}
			set
			{
				double value2 = value.Value;
				if (value2 != m_settings.MinDistance)
				{
					m_settings.MinDistance = value2;
					this.OnPropertyChanged("MinDistance");
				}
			}
		}

		/// <summary>
		/// Scripted form of MaxDistance; the base value is taken as meters, as for the minimum.
		/// </summary>
		[Scriptable("MaxDistance")]
		public UnitValue MaxnDistancehUnitValue
		{
			get
			{
				return MaxDistance.AsUnitValue();
			}
			set
			{
				MaxDistance = Length.Meters(value.NumericBaseValue);
			}
		}

		public Length MaxDistance
		{
			get
			{
				return Length.Meters(m_settings.MaxDistance);
			}
			set
			{
				double value2 = value.Value;
				if (value2 != m_settings.MaxDistance)
				{
					m_settings.MaxDistance = value2;
					this.OnPropertyChanged("MaxDistance");
				}
			}
		}

		/// <summary>
		/// Both values are written before either event is raised, so a listener reacting to
		/// MinDistance already sees the new MaxDistance as well.
		/// </summary>
		public void SetMinMaxDistance(Length minDistance, Length maxDistance)
		{
			bool flag = !(m_settings.MinDistance == minDistance.Value);
			m_settings.MinDistance = minDistance.Value;
			bool maxDistanceChanged = !(m_settings.MaxDistance == maxDistance.Value);
			m_settings.MaxDistance = maxDistance.Value;
			if (flag)
			{
				this.OnPropertyChanged("MinDistance");
			}
			if (maxDistanceChanged)
			{
				this.OnPropertyChanged("MaxDistance");
			}
		}

		[Scriptable]
		public bool LimitToClosestReference
		{
			get
			{
				return m_settings.LimitToClosest;
			}
			set
			{
				if (LimitToClosestReference != value)
				{
					m_settings.LimitToClosest = value;
					this.OnPropertyChanged("LimitToClosestReference");
				}
			}
		}

		[Scriptable]
		public bool AddReferenceToGroup
		{
			get
			{
				return m_settings.AddReferenceToGroup;
			}
			set
			{
				if (AddReferenceToGroup != value)
				{
					m_settings.AddReferenceToGroup = value;
					this.OnPropertyChanged("AddReferenceToGroup");
				}
			}
		}
		
		[Scriptable]
		public string SubjectShape
		{
			get
			{
				return m_settings.SubjectShape;
			}
			set
			{
				if (m_settings.SubjectShape != value)
				{
					m_settings.SubjectShape = value;
					this.OnPropertyChanged("SubjectShape");
				}
			}
		}

		[Scriptable]
		public string ReferenceShape
		{
			get
			{
				return m_settings.ReferenceShape;
			}
			set
			{
				if (m_settings.ReferenceShape != value)
				{
					m_settings.ReferenceShape = value;
					this.OnPropertyChanged("ReferenceShape");
				}
			}
		}

		/// <summary>
		/// Reads the first tag connected to port 0; setting the same InputId again leaves the
		/// connection untouched.
		/// </summary>
		[Scriptable]
		public InputId Subjects
		{
			get
			{
				return InputPorts[0].ObjectTags?.FirstOrDefault();
			}
			set
			{
				if (value == Subjects)
				{
					return;
				}
				InputPorts[0].SetConnection(value);
			}
		}

		/// <summary>
		/// Same as Subjects, but for port 1.
		/// </summary>
		[Scriptable]
		public InputId References
		{
			get
			{
				return InputPorts[1].ObjectTags?.FirstOrDefault();
			}
			set
			{
				if (value == References)
				{
					return;
				}
				InputPorts[1].SetConnection(value);
			}
		}

		[Scriptable]
		public bool IsGroupingEnabled
		{
			get
			{
				return m_settings.CreateGroups;
			}
			set
			{
				if (value != m_settings.CreateGroups)
				{
					m_settings.CreateGroups = value;
					this.OnPropertyChanged("IsGroupingEnabled");
				}
			}
		}

		[Scriptable]
		public bool ExportMatrix
		{
			get
			{
				return m_settings.ExportMatrix;
			}
			set
			{
				if (value != m_settings.ExportMatrix)
				{
					m_settings.ExportMatrix = value;
					this.OnPropertyChanged("ExportMatrix");
				}
			}
		}

		[Scriptable]
		[BatchAnalysis]
		public string FilePath
		{
			get
			{
				return m_settings.FilePath;
			}
			set
			{
				if (value != m_settings.FilePath)
				{
					m_settings.FilePath = value;
					this.OnPropertyChanged("FilePath");
				}
			}
		}

		[Scriptable]
		public bool StoreFeature
		{
			get
			{
				return m_settings.StoreFeature;
			}
			set
			{
				if (m_settings.StoreFeature != value)
				{
					m_settings.StoreFeature = value;
					this.OnPropertyChanged("StoreFeature");
				}
			}
		}

		[Scriptable]
		public SubjectReferenceRelation Relation
		{
			get
			{
				return m_settings.Relation;
			}
			set
			{
				if (m_settings.Relation != value)
				{
					m_settings.Relation = value;
					this.OnPropertyChanged("Relation");
				}    
			}
		}
		
		bool IDeprecatedOperation.IsDeprecated => true;

		bool IDeprecatedOperation.IsUnsupported => false;
		
		/// <summary>
		/// Port 0 takes the subjects and port 1 the references; RunCore and GetOutputObjectTypes
		/// rely on these indices.
		/// </summary>
		public DistancesOperationDeprecated(OperationDescriptor descriptor)
			: base(descriptor)
		{
			CreateInputPort("Subjects", StorageType.Objects);
			CreateInputPort("References", StorageType.Objects);
			CreateOutputPort("Result", StorageType.Objects);
			InputPorts[0].SupportedObjectTypes = new int[] { 10, 20, 30 };
			InputPorts[1].SupportedObjectTypes = new int[] { 10, 20, 30 };
			m_objectNamePattern = "$n";
			m_settings = new DistancesDeprecatedSettings();
		}

		/// <summary>
		/// Yields at most one id, and nothing while no feature id has been assigned yet; RunCore
		/// assigns one on its first run with StoreFeature on.
		/// </summary>
		IEnumerable<string> IFeatureOperation.GetFeatureIds()
		{
			if (!string.IsNullOrEmpty(m_settings.FeatureId))
			{
				yield return m_settings.FeatureId;
			}
		}

		void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
		{
		}
		
		public override bool SupportsObjectNamePattern()
		{
			return false;
		}

		protected override ObjectOperationType OperationType => ObjectOperationType.ObjectModification;

		public override void CreateOutputStorages()
		{
			base.CreateOutputStorages();
		}

		/// <summary>
		/// The factory supplies fresh default settings, used as the fallback when the JSON cannot
		/// be used.
		/// </summary>
		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			m_settings = LoadJsonSettings<DistancesDeprecatedSettings>(json, errorHandler, () => new DistancesDeprecatedSettings());
		}

		/// <summary>
		/// The whole settings object is written as JSON text into the element, which is the form
		/// LoadJsonSettings reads back.
		/// </summary>
		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			element.InnerText = JsonConvert.SerializeObject(m_settings);
		}

		public void UpdateDefaultSettings(InputId input1, InputId input2)
		{
			Subjects = input1;
			References = input2;
		}

		/// <summary>
		/// Errors from the base check are passed on as they are; a range mode whose maximum is
		/// below its minimum yields a warning; any result that is still OK is turned into the
		/// deprecation warning.
		/// </summary>
		public override OperationResult Configure()
		{
			OperationResult operationResult = base.Configure();
			if (operationResult.Severity >= OperationResultSeverity.Error)
			{
				return operationResult;
			}
			if ((DistanceFilterMode == ComparisonMode.InRange || DistanceFilterMode == ComparisonMode.NotInRange) && MaxDistance < MinDistance)
			{
				return OperationResult.Warning("Minimum distance has to be less than maximum distance");
			}
			if (operationResult.IsOk)
			{
				operationResult = OperationResult.Warning(calnera.analysis.core.Operation.DeprecatedWarning);
			}
			return operationResult;
		}

		/// <summary>
		/// Validates the three storages, resolves the comparison bounds and the feature descriptor,
		/// then processes each frame of the cropped extent inside one object-update bracket, and
		/// finally runs the export if one was requested.
		/// </summary>
		protected override OperationResult RunCore(IProgressMonitor monitor)
		{
			var subjectStorage = GetInputStorage<ObjectStorage>(0);
			var referenceStorage = GetInputStorage<ObjectStorage>(1);
			var output = GetOutputStorage<ObjectStorage>(0);
			if (subjectStorage == null)
			{
				return OperationResult.Error("Subjects are invalid");
			}
			if (referenceStorage == null)
			{
				return OperationResult.Error("References are invalid");
			}
			if (output == null)
			{
				return OperationResult.Error("Invalid output configuration");
			}

			string[] subjectTags = InputPorts[0].GetObjectTags();
			string[] referenceTags = InputPorts[1].GetObjectTags();

			// Subjects are loaded on their own unless both ports read the same storage with the
			// same tags (order ignored) and the same shape; in that case LoadObjects reuses the
			// reference list as the subject list.
			bool flag = !ReferenceEquals(subjectStorage, referenceStorage) || !ObjectTagIdentifier.AreEqualIgnoreOrder(subjectTags, referenceTags) || m_settings.SubjectShape != m_settings.ReferenceShape;
			Extent extent = GetPrimaryInputPort().Extent;
			PixelSize pixelSize = subjectStorage.Scope.PixelSize;
			_ = referenceStorage.Scope.PixelSize;
			// Half of the smallest pixel size, in micrometers, widens or narrows the bounds below;
			// for example a smallest pixel size of 0.4 gives 0.2 µm.
			Length dim = Length.Micrometers(0.5 * pixelSize.Minimum);
			DistanceGeometryLoader distanceGeometryLoader = new DistanceGeometryLoader(m_settings.SubjectShape, subjectStorage.Scope.PixelSize);
			DistanceGeometryLoader distanceGeometryLoader2 = new DistanceGeometryLoader(m_settings.ReferenceShape, referenceStorage.Scope.PixelSize);

			Length lowerBound = Length.NegativeInfinity;
			Length upperBound = Length.Infinity;
			bool inRange = true;

			// Turns the mode into an interval for the measure. With MaxDistance 5 µm and a 0.2 µm
			// margin, LessThan gives an upper bound of 4.8 µm, LessEqualThan 5.2 µm, and EqualTo
			// the interval 4.8 to 5.2 µm; NotInRange uses the same interval as InRange but flips
			// inRange so values outside it match. A mode not listed keeps the unbounded interval.
			ComparisonMode comparison = DistanceFilterMode;
			switch (comparison)
			{
				case ComparisonMode.LessThan:
					upperBound = MaxDistance - dim;
					break;
				case ComparisonMode.LessEqualThan:
					upperBound = MaxDistance + dim;
					break;
				case ComparisonMode.EqualTo:
					lowerBound = MaxDistance - dim;
					upperBound = MaxDistance + dim;
					break;
				case ComparisonMode.GreaterEqualThan:
					lowerBound = MaxDistance - dim;
					break;
				case ComparisonMode.GreatherThan:
					lowerBound = MaxDistance + dim;
					break;
				case ComparisonMode.InRange:
					lowerBound = MinDistance - dim;
					upperBound = MaxDistance + dim;
					break;
				case ComparisonMode.NotInRange:
					lowerBound = MinDistance - dim;
					upperBound = MaxDistance + dim;
					inRange = false;
					break;
			}

			MinimumHausdorffDistanceMeasure measure = new MinimumHausdorffDistanceMeasure(lowerBound, upperBound, inRange);
			// Export needs both the flag and a non-empty path; names are loaded whenever export or
			// grouping will need them for rows, columns or group names.
			bool doExport = m_settings.ExportMatrix && !string.IsNullOrEmpty(m_settings.FilePath);
			bool addNames = doExport || IsGroupingEnabled;

			m_distanceFeature = null;
			m_distanceIds = new List<long>();
			// Resolves the feature id: with none set, a registered feature whose name equals this
			// operation's name is reused, otherwise a new GUID is taken. The id is written into
			// the settings, so later runs and GetFeatureIds see the same id.
			if (m_settings.StoreFeature)
			{
				if (string.IsNullOrEmpty(m_settings.FeatureId))
				{
					IFeatureDescriptor<IFeature> featureDescriptor = FeatureRegistry.Instance.Features.FirstOrDefault((IFeatureDescriptor<IFeature> x) =>
						x.Name == Name);
					m_settings.FeatureId = featureDescriptor?.Id ?? Guid.NewGuid().ToString();
				}
				// A missing descriptor is created; an existing one of another kind stops the run
				// with an error, and one with a different name is renamed to the operation's name.
				var fd = FeatureRegistry.Instance.GetFeatureDescriptor(m_settings.FeatureId);
				if (fd == null)
				{
					fd = DistanceFeature.CreateFeature(m_settings.FeatureId, Name);
				}
				else if (!DistanceFeature.IsDistanceFeature(fd))
				{
					return OperationResult.Error("A Feature with the id '" + m_settings.FeatureId + "' exists but is not a distance feature.");
				}
				if (fd.Name != Name)
				{
					FeatureRegistry.Instance.RenameCustomFeature(fd as ICustomFeatureDescriptor<IFeature>, Name);
				}
				m_distanceFeature = fd;
			}
			// The reference loader is passed first and the subject loader second; LoadObjects
			// reads them back through ReferenceGeometryLoader and SubjectGeometryLoader.
			DistanceMatrixCalculator distanceMatrixCalculator = new DistanceMatrixCalculator(measure,  distanceGeometryLoader2, distanceGeometryLoader, m_settings.Relation);
			// These calculator options are only set when no matrix export is requested. Without
			// grouping each subject is limited to its closest target; with grouping that limit
			// follows LimitToClosestReference.
			if (!ExportMatrix)
			{
				distanceMatrixCalculator.BackupForReferences = IsGroupingEnabled;
				distanceMatrixCalculator.LimitToClosestTarget = LimitToClosestReference || !IsGroupingEnabled;
			}
			DataSource dataSource = null;
			if (doExport)
			{
				dataSource = new DataSource();
			}
			if (IsGroupingEnabled)
			{
				// Group names are based on the name of the first tag connected to the references
				// port.
				m_groupInfo = new DistanceGroupingInfo(InputPorts[1].GetObjectTagIdentifiers().First().Name);
			}

			AnalysisCore.Site.BeginObjectUpdate(output.Document, useAnalysis: true);
			try
			{
				IObjectStoreFactory objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(referenceStorage.Document, useAnalysis: true);
				IObjectStoreFactory objectStoreFactory2 = AnalysisCore.Site.GetObjectStoreFactory(subjectStorage.Document, useAnalysis: true);
				// One progress unit per frame, plus the same number again for the export when
				// exporting; each frame splits its unit into 0.1 for loading, 0.6 for calculation
				// and 0.3 for storing.
				int num = ((!doExport) ? 0 : extent.CroppedBounds.SizeT);
				monitor.BeginTask("Colocalize object sets", extent.CroppedBounds.SizeT + num);
				try
				{
					// T2 is inclusive, so a single-frame extent still runs once.
					for (int i = extent.CroppedBounds.T1; i <= extent.CroppedBounds.T2; i++)
					{
						if (monitor.IsCanceled)
						{
							break;
						}
						try
						{
							// Reference and subject storages are passed in the order LoadObjects
							// declares them, with the loadSubjects flag computed above.
							LoadObjects(distanceMatrixCalculator, referenceStorage, referenceTags, subjectStorage, subjectTags,  flag, extent, i, addNames, new SubProgressMonitor(monitor, 0.1));
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}
							ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix = distanceMatrixCalculator.Calculate(new SubProgressMonitor(monitor, 0.6), objectStoreFactory2, objectStoreFactory);
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}
							if (IsGroupingEnabled)
							{
								StoreSubjectsWithinDistanceGrouped(colocMatrix, output, new SubProgressMonitor(monitor, 0.3));
							}
							else
							{
								StoreSubjectsWithinDistance(colocMatrix, output, new SubProgressMonitor(monitor, 0.3));
							}
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}
							// Returned subject ids accumulate across frames for removal on Reset.
							if (m_distanceFeature != null)
							{
								IEnumerable<long> enumerable = StoreFeatureValues(colocMatrix, output.Document, true);
								m_distanceIds.AddRange(enumerable);
							}
							if (monitor.IsCanceled)
							{
								return OperationResult.Canceled();
							}
							if (doExport)
							{
								// The compact matrix is built from the full matrix, even when
								// grouping used a reduced copy internally.
								dataSource.Items.Add(new CompactDistanceDataPage(i, Compact(colocMatrix)));
							}
						}
						finally
						{
							// Releases the per-frame data of the calculator even when the frame
							// returned early or threw, so the next frame starts from a fresh
							// Initialize.
							distanceMatrixCalculator.Release();
						}
					}
					if (monitor.IsCanceled)
					{
						return OperationResult.Canceled();
					}
					if (doExport)
					{
						var settings = new ExportSettings();
						settings.DataSource = dataSource;
						settings.Filename =	this.m_settings.FilePath;
						// The export format is chosen from the file name, so the path's extension
						// decides the output type.
						settings.Format = ExportSettings.GetFormatFromFilename(settings.Filename);
						try
						{
							ExportRunner exportRunner = new ExportRunner(settings);
							exportRunner.Run(new SubProgressMonitor(monitor, num));
						}
						catch (Exception innerException)
						{
							return OperationResult.Error("Export failed.", innerException);
						}
					}
					return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
				}
				catch (Exception innerException2)
				{
					// Any other exception during the frame loop or export setup ends the run with
					// an error carrying it, while the finally blocks still close the monitor and
					// the object update.
					return OperationResult.Error("An unexpected error occur during colocalization", innerException2);
				}
				finally
				{
					monitor.Done();
				}
			}
			finally
			{
				AnalysisCore.Site.EndObjectUpdate(output.Document, useAnalysis: true);
			}
		}

		/// <summary>
		/// InternalReset runs before the fields are cleared because it needs the feature, the
		/// stored ids and the group info from the last run; with revertChanges false they are
		/// simply forgotten.
		/// </summary>
		public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
		{
			if (revertChanges)
			{
				InternalReset();
			}
			m_distanceIds = null;
			m_distanceFeature = null;
			m_groupInfo = null;
			base.Reset(revertChanges, saveChanges, monitor);
		}

		/// <summary>
		/// Undoes a run on the output storage: first the two stored feature values for each
		/// recorded subject id, then the group tags created by the grouping. Nothing happens
		/// without an output storage.
		/// </summary>
		private void InternalReset()
		{
			ObjectStorage outputStorage = GetOutputStorage<ObjectStorage>(0);
			if (outputStorage == null)
			{
				return;
			}
			if (m_distanceFeature != null && m_distanceIds != null)
			{
				using (IObjectStoreCommands objectStoreCommands = AnalysisCore.Site.GetObjectStoreFactory(outputStorage.Document, useAnalysis: true).CreateCommands())
				{
					StoredFeatureHelper storedFeatureHelper = new StoredFeatureHelper(objectStoreCommands, m_distanceFeature.Id);
					// Index 1 holds the closest reference id and index 0 the closest distance, as
					// written by StoreFeatureValues.
					storedFeatureHelper.RemoveFeatureValue(1, m_distanceIds);
					storedFeatureHelper.RemoveFeatureValue(0, m_distanceIds);
				}
			}
			if (m_groupInfo != null)
			{
				List<ObjectTag> list = new List<ObjectTag>();
				// Rebuilds the group tags by asking the group info for its name at each index,
				// scoped to the output storage.
				for (int i = 0; i < m_groupInfo.Count; i++)
				{
					string groupName = m_groupInfo.GetGroupName(i);
					ObjectTag item = new ObjectTag
					{
						Name = groupName,
						ScopeID = outputStorage.ScopeID
					};
					list.Add(item);
				}
				outputStorage.LoadTagIds(list);
				AnalysisCore.Site.BeginObjectUpdate(outputStorage.Document, useAnalysis: true);
				try
				{
					Selection selection = new Selection();
					selection.SetTags(new[] { outputStorage.Extent.ObjectTags.First().Name });
					TagRemovalHelper tagRemovalHelper = new TagRemovalHelper();
					tagRemovalHelper.TagsToRemove = list;
					tagRemovalHelper.Storage = outputStorage;
					// Removes those group tags from every object carrying the output's first tag,
					// inside an object-update bracket that is always closed.
					outputStorage.PerformActionOnObjects(null, selection, tagRemovalHelper.RemoveTags, null, 1);
					tagRemovalHelper.Finish();
				}
				finally
				{
					AnalysisCore.Site.EndObjectUpdate(outputStorage.Document, useAnalysis: true);
				}
			}
		}

		/// <summary>
		/// Builds the reference and subject lists for one frame and initializes the calculator with
		/// them. Name parts are added only when withNames is set, and bounds are always loaded next
		/// to the parts the geometry loaders need.
		/// </summary>
		private void LoadObjects(DistanceMatrixCalculator calculator, ObjectStorage referenceStorage, string[] referenceTags, ObjectStorage subjectStorage, string[] subjectTags, bool loadSubjects, Extent extent, int frame, bool withNames, IProgressMonitor monitor)
		{
			monitor.BeginTask("Prepare distance calculation", 2.0);
			Selection selection = extent.ToSelection();
			SelectionBounds bounds = selection.Bounds;
			SelectionBounds bounds2 = selection.Bounds;
			int? t = (bounds.T1 = (bounds2.T2 = frame));
			IObjectStoreFactory objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(referenceStorage.Document, useAnalysis: true);
			List<ReferenceObject> references;
			using (IObjectStoreCommands objectStoreCommands = objectStoreFactory.CreateCommands())
			{
				ObjectParts objectParts = (withNames ? (ObjectParts.Name | calculator.ReferenceGeometryLoader.RequiredObjectParts) : calculator.ReferenceGeometryLoader.RequiredObjectParts);
				selection.SetParts(objectParts | ObjectParts.Bounds);
				selection.SetScope(referenceStorage.ScopeID);
				selection.SetTags(referenceTags);
				IEnumerable<ObjectInfo> objects = ObjectStoreHelper.LoadObjects(objectStoreCommands.Store, selection);

				// For the sibling relation only references with at least one parent are kept, and
				// their parent ids are attached; the index is assigned after filtering, so the
				// kept references are numbered 0, 1, 2 without gaps.
				if (m_settings.Relation == SubjectReferenceRelation.Sibling)
				{
					references = objects.Select(info =>
					{
						return (Info:info, ParentIds: objectStoreCommands.GetParentIds(info.Id).ToArray());
					}).Where(tmp =>
					{
						return tmp.ParentIds.Length != 0;
					}).Select((item, index) =>
					{
						return new ReferenceObject(item.Info, index){ParentIds = item.ParentIds};
					}).ToList();
				}
				else
				{
					references =objects.Select((objectInfo, index) =>
					{
						return new ReferenceObject(objectInfo, index);
					}).ToList();
				}
			}

			// The selection is reused with the subject scope, tags and parts, so it keeps the
			// frame bounds set above.
			List<DistanceObject> subjects;
			if (loadSubjects)
			{
				ObjectParts objectParts2 = (withNames ? (ObjectParts.Name | calculator.SubjectGeometryLoader.RequiredObjectParts) : calculator.SubjectGeometryLoader.RequiredObjectParts);
				selection.SetParts(objectParts2 | ObjectParts.Bounds);
				selection.SetScope(subjectStorage.ScopeID);
				selection.SetTags(subjectTags);
				IObjectStoreFactory objectStoreFactory2 = AnalysisCore.Site.GetObjectStoreFactory(subjectStorage.Document, useAnalysis: true);
				using (IObjectStoreCommands objectStoreCommands2 = objectStoreFactory2.CreateCommands())
				{
					subjects = ((IEnumerable<ObjectInfo>)ObjectStoreHelper.LoadObjects(objectStoreCommands2.Store, selection)).Select((objectInfo) =>
					{
						return new DistanceObject(objectInfo);
					}).ToList();
				}
			}
			else
			{
				// References are reused as subjects when both sides are the same set; this copies
				// the list, not the objects.
				subjects = references.ToList<DistanceObject>();
			}

			calculator.Initialize(references, subjects);
		}

		/// <summary>
		/// Collects every subject that has at least one in-range reference and adds it to the
		/// output as an update; cancellation stops the scan but still stores what was collected.
		/// </summary>
		private void StoreSubjectsWithinDistance(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, ObjectStorage output, IProgressMonitor monitor)
		{
			int subjectCount = colocMatrix.SubjectCount;
			monitor.BeginTask("Store filtered entities", subjectCount);
			List<DistanceObject> list = new List<DistanceObject>();
			for (int i = 0; i < subjectCount; i++)
			{
				if (monitor.IsCanceled)
				{
					break;
				}
				if (colocMatrix.HasValuesForSubject(i))
				{
					list.Add(colocMatrix.GetSubject(i));
				}
				monitor.Worked();
			}
			AddToOutput(output, list.Select((DistanceObject x) => x.StorageObject), null);
		}


		/// <summary>
		/// Creates one group per reference that has in-range subjects, named by the next group name
		/// and the reference name, e.g. "Group 1 - Cell 7" if those names come back. Subjects, and
		/// optionally the reference itself, become children of the group.
		/// </summary>
		private void StoreSubjectsWithinDistanceGrouped(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, ObjectStorage output, IProgressMonitor monitor)
		{
			int referenceCount = colocMatrix.ReferenceCount;
			int subjectCount = colocMatrix.SubjectCount;
			// Only with export and closest-reference limiting both on is the matrix reduced here
			// to one reference per subject, since in that case the calculator options were not set
			// in RunCore; the extra subject count feeds the progress used by that step.
			if (ExportMatrix && LimitToClosestReference)
			{
				monitor.BeginTask("Group colocalized entities", referenceCount + subjectCount);
				colocMatrix = ExtractClosestReferences(colocMatrix, monitor);
			}
			else
			{
				monitor.BeginTask("Group colocalized entities", referenceCount);
			}
			// Keyed by object id, so a subject that falls into several groups is updated in the
			// output only once.
			Dictionary<long, StorageObject> dictionary = new Dictionary<long, StorageObject>();
			List<StorageObject> list = new List<StorageObject>();
			string text = "{0} - {1}";
			for (int i = 0; i < referenceCount; i++)
			{
				if (monitor.IsCanceled)
				{
					return;
				}
				IEnumerable<KeyValuePair<int, DistanceInRange>> referenceValues = colocMatrix.GetReferenceValues(i);
				// References without subjects create no group and use no group name.
				if (!referenceValues.Any())
				{
					monitor.Worked();
					continue;
				}
				ReferenceObject reference = colocMatrix.GetReference(i);
				GroupObject groupObject = new GroupObject();
				groupObject.Name = string.Format(text, m_groupInfo.GetNextGroupName(), reference.Name);
				groupObject.Tags = new HashSet<ObjectTag>();
				groupObject.Children = new List<StorageObject>();
				if (AddReferenceToGroup)
				{
					dictionary[reference.Id] = reference.StorageObject;
					groupObject.Children.Add(reference.StorageObject);
				}
				foreach (KeyValuePair<int, DistanceInRange> item in referenceValues)
				{
					DistanceObject subject = colocMatrix.GetSubject(item.Key);
					dictionary[subject.Id] = subject.StorageObject;
					groupObject.Children.Add(subject.StorageObject);
				}
				list.Add(groupObject);
				monitor.Worked();
			}
			// Member objects are passed for update and the groups for adding.
			AddToOutput(output, dictionary.Values, list);
		}

		/// <summary>
		/// Objects already in the storage are skipped in both passes; the paged helpers write in
		/// batches under the storage's first object tag and must be finished to flush their last
		/// batch.
		/// </summary>
		private void AddToOutput(ObjectStorage storage, IEnumerable<StorageObject> objectsToUpdate, ICollection<StorageObject> objectsToAdd)
		{
			if (objectsToUpdate != null && objectsToUpdate.Any())
			{
				ObjectStoragePagedHelper objectStoragePagedHelper = new ObjectStoragePagedHelper(storage.Update, storage.Extent.ObjectTags.First());
				foreach (StorageObject item in objectsToUpdate)
				{
					if (!storage.Contains(item.Id))
					{
						objectStoragePagedHelper.Add(item);
					}
				}
				objectStoragePagedHelper.Finish();
			}
			if (objectsToAdd != null && objectsToAdd.Count > 0)
			{
				ObjectStoragePagedHelper objectStoragePagedHelper2 = new ObjectStoragePagedHelper(storage.Add, storage.Extent.ObjectTags.First());
				foreach (StorageObject item2 in objectsToAdd)
				{
					if (!storage.Contains(item2.Id))
					{
						objectStoragePagedHelper2.Add(item2);
					}
				}
				objectStoragePagedHelper2.Finish();
			}
		}

		/// <summary>
		/// For each subject with at least one in-range reference, stores the smallest distance at
		/// index 0 and the id of that reference at index 1, and returns the ids of those subjects.
		/// The strict comparison keeps the first reference on a tie; without an object store
		/// factory nothing is written and an empty sequence is returned.
		/// </summary>
		private IEnumerable<long> StoreFeatureValues(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, IDocument document, bool useAnalysisStore)
		{
			IObjectStoreFactory objectStoreFactory = AnalysisCore.Site.GetObjectStoreFactory(document, useAnalysisStore);
			if (objectStoreFactory == null)
			{
				return Enumerable.Empty<long>();
			}
			using (IObjectStoreCommands objectStoreCommands = objectStoreFactory.CreateCommands())
			{
				// The descriptor is rebuilt from the resolved feature and added to the document
				// before any value is written.
				StoredFeatureDescriptor storedFeatureDescriptor = DistanceFeature.CreateFeature(m_distanceFeature.Id, m_distanceFeature.Name);
				AnalysisCore.Site.AddStoredFeature(document, storedFeatureDescriptor, useAnalysisStore);
				StoredFeatureHelper storedFeatureHelper = new StoredFeatureHelper(objectStoreCommands, storedFeatureDescriptor.Id);
				List<long> list = new List<long>();
				int subjectCount = colocMatrix.SubjectCount;
				for (int i = 0; i < subjectCount; i++)
				{
					IEnumerable<KeyValuePair<int, DistanceInRange>> subjectValues = colocMatrix.GetSubjectValues(i);
					if (!subjectValues.Any())
					{
						continue;
					}
					int num = -1;
					double closestDistance = double.PositiveInfinity;
					foreach (KeyValuePair<int, DistanceInRange> item in subjectValues)
					{
						if (item.Value.Distance.Value < closestDistance)
						{
							num = item.Key;
							closestDistance = item.Value.Distance.Value;
						}
					}
					if (num != -1)
					{
						DistanceObject subject = colocMatrix.GetSubject(i);
						ReferenceObject reference = colocMatrix.GetReference(num);
						storedFeatureHelper.SetFeatureValueDouble(0, subject.Id, closestDistance);
						storedFeatureHelper.SetFeatureValueInt64(1, subject.Id, reference.Id);
						list.Add(subject.Id);
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Returns a new matrix with the same references and subjects but at most one entry per
		/// subject, the one with the smallest distance. For example, a subject at 2 µm from
		/// reference 0 and 1.5 µm from reference 3 keeps only the entry for reference 3.
		/// </summary>
		private ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> ExtractClosestReferences(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, IProgressMonitor monitor)
		{
			List<ReferenceObject> list = colocMatrix.References.ToList();
			List<DistanceObject> list2 = colocMatrix.Subjects.ToList();
			SparseMatrixCreationProperties properties = SparseMatrixCreationProperties.OneReferenceToManySubjects | SparseMatrixCreationProperties.ManyReferencesToOneSubject;
			ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> sparseMatrix = SparseMatrixCreator.CreateMatrix<ReferenceObject, DistanceObject, DistanceInRange>(list, list2, properties);
			int count = list2.Count;
			for (int i = 0; i < count; i++)
			{
				IEnumerable<KeyValuePair<int, DistanceInRange>> subjectValues = colocMatrix.GetSubjectValues(i);
				if (!subjectValues.Any())
				{
					monitor.Worked();
					continue;
				}
				int num = -1;
				double closestDistance = double.PositiveInfinity;
				DistanceInRange value = default(DistanceInRange);
				foreach (KeyValuePair<int, DistanceInRange> item in subjectValues)
				{
					if (item.Value.Distance.Value < closestDistance)
					{
						num = item.Key;
						closestDistance = item.Value.Distance.Value;
						value = item.Value;
					}
				}
				if (num != -1)
				{
					sparseMatrix.SetValue(num, i, value);
				}
				monitor.Worked();
			}
			return sparseMatrix;
		}

		/// <summary>
		/// Turns the matrix into a name-indexed one for export, keeping only references and
		/// subjects that have values. Rows stay in reference order and columns in subject order, so
		/// the row counter only moves on references with values.
		/// </summary>
		private ISparseMatrix<string, string, Length> Compact(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix)
		{
			int referenceCount = colocMatrix.ReferenceCount;
			int subjectCount = colocMatrix.SubjectCount;
			string[] rows = (from index in Enumerable.Range(0, colocMatrix.ReferenceCount)
					where colocMatrix.HasValuesForReference(index)
					select colocMatrix.GetReference(index).Name)
				.ToArray();
			List<string> list = new List<string>();
			// Maps an original subject index to its compact column; e.g. if only subjects 1 and 4
			// have values, 1 maps to 0 and 4 to 1.
			Dictionary<int, int> dictionary = new Dictionary<int, int>();
			int num = 0;
			for (int i = 0; i < subjectCount; i++)
			{
				if (colocMatrix.HasValuesForSubject(i))
				{
					list.Add(colocMatrix.GetSubject(i).Name);
					dictionary[i] = num++;
				}
			}
			SparseMatrixCreationProperties properties = SparseMatrixCreationProperties.OneReferenceToManySubjects | SparseMatrixCreationProperties.ManyReferencesToOneSubject;
			ISparseMatrix<string, string, Length> sparseMatrix = SparseMatrixCreator.CreateMatrix<string, string, Length>(rows, list, properties);
			num = 0;
			for (int j = 0; j < referenceCount; j++)
			{
				IEnumerable<KeyValuePair<int, DistanceInRange>> referenceValues = colocMatrix.GetReferenceValues(j);
				if (!referenceValues.Any())
				{
					continue;
				}
				foreach (KeyValuePair<int, DistanceInRange> item in referenceValues)
				{
					sparseMatrix.SetValue(num, dictionary[item.Key], item.Value.Distance);
				}
				num++;
			}
			return sparseMatrix;
		}

		/// <summary>
		/// Without subject tags every object type is offered; otherwise the distinct types of the
		/// subject tags are used, plus the group type when grouping is on.
		/// </summary>
		protected override int[] GetOutputObjectTypes(int index = 0)
		{
			if (InputPorts[0].ObjectTags == null || InputPorts[0].ObjectTags.Length == 0)
			{
				return ObjectTypes.GetAll();
			}

			int[] array = StorageFactory.GetObjectTagIdentifiers(InputPorts[0], InputPorts[0].ObjectTags).Where((ObjectTagIdentifier objTag) => objTag != null)
                .SelectMany((ObjectTagIdentifier objTag) => objTag.ObjectTypes).Distinct().ToArray();
			if (m_settings.CreateGroups)
			{
				array = array.Union(new[] { ObjectTypes.Group }).ToArray();
			}
			return array;
		}
	}
}
