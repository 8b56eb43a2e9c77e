/*
 * Groups the objects of the input selection by the value of one feature. The scriptable properties
 * read and write a settings object that holds the choices. Configure checks the selected object
 * type and the feature against the input, and lets GroupByFeatureRunner consolidate and validate
 * the grouping definitions. It then declares the output tags: one named after the operation and,
 * when AssignGroupTags is set, one per group, whose name is written back into that group. RunCore
 * finds the input object ids, copies the settings into a GroupByFeatureJobSettings snapshot for
 * the runner, and then tags and publishes the grouped objects. Configure must run before RunCore,
 * because it fills the object type filter that the id query uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysisoperations.store;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using static calnera.analysis.AnalysisCore;

namespace calnera.analysisoperations.grouping {
	/// <summary>
	/// Creates one object group for each distinct feature value range.
	/// </summary>
	/// <remarks>
	/// This operation considers the value of an object feature to determine the groups
	/// and assigns the objects of the input subjects to the respective groups.
	/// </remarks>
	[Operation("calnera.analysis.volume.GroupObjectsByFeature",
		Name = "Group Objects by Feature",
		ShortName = "Group by Feature",
		CategoryId = "operation.category.volume",
		HelpId = 1062)]
	public class GroupByFeatureOperation : ObjectSourceOperationBase, IFeatureValueReferenceOperation	{
		/// <summary>
		/// Every scriptable property reads and writes this object. LoadJsonSettings replaces it
		/// with a new instance, so a reference kept across a load points at stale settings.
		/// </summary>
		private GroupByFeatureOperationSettings m_settings;
		/// <summary>
		/// Configure sets this to all types when SelectedObjectType is 0 and to that single type
		/// otherwise. RunCore uses it as the type filter of the id query, and it stays null until
		/// Configure has run.
		/// </summary>
		private int[] m_selectedObjectTypes;

		/// <summary>
		/// Sets up one mask input port and one mask output port and starts from the default
		/// settings. With the defaults no feature is chosen and no groups are defined, so Configure
		/// fails until both are set.
		/// </summary>
		public GroupByFeatureOperation(OperationDescriptor descriptor)
			: base(descriptor)
		{
			CreateInputPort("Objects", StorageType.Mask);
			CreateOutputPort("Objects", StorageType.Mask);
			// The input port accepts only these three object types.
			InputPorts[0].SupportedObjectTypes = new[] { 30, 40, 50 };

			m_settings = GroupByFeatureOperationSettings.CreateDefault();
		}

		internal GroupByFeatureOperationSettings Settings { get { return m_settings; } }

		#region Nugget properties

		/// <summary>
		/// Like the other settings properties, the setter raises a change notification only when
		/// the value actually differs. A value of 0 means all object types.
		/// </summary>
		[Scriptable]
		public int SelectedObjectType
		{
			get { return (int)m_settings.SelectedObjectType; }
			set {
				if (m_settings.SelectedObjectType != value) {
					m_settings.SelectedObjectType = value;
					OnPropertyChanged("SelectedObjectType");
				}
			}
		}

		[Scriptable]
		public bool AssignGroupTags {
			get { return m_settings.AssignGroupTags; }
			set {
				if (m_settings.AssignGroupTags != value) {
					m_settings.AssignGroupTags = value;
					OnPropertyChanged("AssignGroupTags");
				}
			}
		}

		[Scriptable]
		public bool CreateGroups {
			get { return m_settings.CreateGroups; }
			set {
				if (m_settings.CreateGroups != value) {
					m_settings.CreateGroups = value;
					OnPropertyChanged("CreateGroups");
				}
			}
		}

		/// <summary>
		/// Exposed to scripts under the name MaintainEmptyGroups.
		/// </summary>
		[Scriptable(Name = "MaintainEmptyGroups")]
		public bool CreateEmptyGroups
		{
			get { return m_settings.CreateEmptyGroups; }
			set {
				if (m_settings.CreateEmptyGroups != value) {
					m_settings.CreateEmptyGroups = value;
					OnPropertyChanged("CreateEmptyGroups");
				}
			}
		}

		public bool AllowGapsBetweenGroups
		{
			get { return m_settings.AllowGapsBetweenGroups; }
			set {
				if (m_settings.AllowGapsBetweenGroups != value) {
					m_settings.AllowGapsBetweenGroups = value;
					OnPropertyChanged("AllowGapsBetweenGroups");
				}
			}
		}

		public bool OneGroupPerDiscreteValue
		{
			get { return m_settings.OneGroupPerDiscreteValue; }
			set {
				if (m_settings.OneGroupPerDiscreteValue != value) {
					m_settings.OneGroupPerDiscreteValue = value;
					OnPropertyChanged("OneGroupPerDiscreteValue");
				}
			}
		}

		/// <summary>
		/// This is for backwards compatibility when feature Ids were serialized as strings.
		/// </summary>
		[Scriptable(Name = "Feature")]
		public string FeatureAsString
		{
			// Converts through FeatureStringConverter in both directions. The setter goes through
			// Feature, so the usual change notification still fires.
			get { return FeatureStringConverter.FeatureToString(Feature); }
			set { Feature = FeatureStringConverter.StringToFeature(value); }
		}

		public FeatureValueReference Feature
		{
			get { return m_settings.Feature; }
			set {
				if (m_settings.Feature != value) {
					m_settings.Feature = value;
					OnPropertyChanged("Feature");
				}
			}
		}

		[Scriptable]
		public List<FeatureGroupingDefinition> GroupingDefinitions
		{
			get { return m_settings.GroupingDefinitions; }
			set {
				// Only list references are compared, so editing the current list in place raises
				// nothing. Use NotifyGroupingDefinitionsChanged for in-place edits.
				if (m_settings.GroupingDefinitions != value) {
					m_settings.GroupingDefinitions = value;
					OnPropertyChanged("GroupingDefinitions");
				}
			}
		}

		public void NotifyGroupingDefinitionsChanged()
		{
			// Raises the GroupingDefinitions notification for edits made inside the current list,
			// which the setter cannot detect.
			OnPropertyChanged(nameof(GroupingDefinitions));
		}

		#endregion // Nugget properties

		private void HandleSettingsChanged(object sender,
			System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedObjectType") {
				OnPropertyChanged(e.PropertyName);
			} else {
				NotifyPropertiesChanged();
			}
			// Make sure the Result page updates to reflect the changes
			Pipeline?.NotifyOperationOutputsChanged(Adapter);
		}

		public override bool SupportsObjectNamePattern()
		{
			return false;
		}

		protected override ObjectOperationType OperationType
		{
			get {
				// Tagging existing objects with group tags counts as modifying them. Without group
				// tags the operation is treated as a source of objects.
				return Settings.AssignGroupTags
					? ObjectOperationType.ObjectModification
					: ObjectOperationType.ObjectSource;
			}
		}

		public override OperationResult Configure()
		{
			var result = base.Configure();
			if (result.IsError) {
				return result;
			}

			var inputTypes = GetPrimaryInputPort().GetInputObjectTypes();
			// A setting of 0 widens the filter to all object types. For example, input types {30,
			// 40} with setting 0 pass the intersection check below, while setting 50 fails it
			// because the intersection is empty.
			m_selectedObjectTypes = Settings.SelectedObjectType == 0
				? ObjectTypes.GetAll()
				: new[] { Settings.SelectedObjectType };
			if (inputTypes.Intersect(m_selectedObjectTypes).Count() == 0) {
				return OperationResult.Error("Selected object type isn't compatible with input selection");
			}

			if (Settings.Feature == null) {
				return OperationResult.Error("No feature selected");
			}

			// The descriptor must resolve, and it must support at least one selected type and at
			// least one input type. The two checks are separate, so a feature supported only by a
			// selected type that the input lacks still fails.
			var fd = FeatureRegistry.Instance.GetFeatureDescriptor(Settings.Feature.FeatureId);
			if (fd == null) {
				return OperationResult.Error("Feature missing.");
			}

			if (!m_selectedObjectTypes.Any(type => fd.IsObjectSupported((byte)type ))) {
				return OperationResult.Error("Selected feature isn't supported by the selected object type");
			}
			if (!inputTypes.Any(type => fd.IsObjectSupported((byte)type))) {
				return OperationResult.Error("Selected feature isn't supported by the input selection");
			}

			// The empty check and the range validation below both see the definitions as this call
			// leaves them.
			GroupByFeatureRunner.ConsolidateGroups(Settings);

			if (Settings.GroupingDefinitions == null || Settings.GroupingDefinitions.Count == 0) {
				return OperationResult.Error("No groups defined");
			}

			// The first identifier is named after the operation. RunCore tags the output objects
			// with the first output tag, so this identifier has to stay first in the array set on
			// the output port.
			var idBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
			var outputObjectTypes = GetOutputObjectTypes();
			idBuilder.AddNew(Adapter.Name, outputObjectTypes,
				ModificationColorModes, DefaultOutputColorMode, Color.Cyan, false, true);

			// Each group gets its own tag, and the generated tag name is written back into the
			// group definition. Configure therefore changes the settings it reads.
			if (Settings.AssignGroupTags) {
				foreach (var group in Settings.GroupingDefinitions) {
					var newTag = idBuilder.AddNew(group.GroupName, outputObjectTypes, NoneColorModes,
						ColorMode.ORIGINAL, Color.Cyan, false, true);
					group.GroupTag = newTag.Name;
				}
			}

			OutputPorts[0].Extent.ObjectTags = idBuilder.ToArray();

			// Ranges are validated only after the tags have been set on the output port. An
			// invalid range therefore returns an error with those tags already set.
			var validationRes = GroupByFeatureRunner.ValidateRanges(Settings.GroupingDefinitions);
			if (!validationRes.IsOk) {
				return validationRes;
			}

			return result;
		}

		protected override OperationResult RunCore(IProgressMonitor monitor)
		{
			// The checks below return an error for a missing input storage, a missing store
			// factory, a negative scope id (no image set) or a missing output storage before any
			// work starts.
			var inputObjects = (ObjectStorage)GetPrimaryInputPort().Storage;
			if (inputObjects == null) {
				return OperationResult.Error("No input storage available.");
			}
			var osf = GetObjectStoreFactory(inputObjects.Document);
			if (osf == null) {
				return OperationResult.Error("Could not get object store.");
			}

			var scopeId = GetScopeId(inputObjects);
			if (scopeId.Value < 0) {
				return OperationResult.Error("No image set available");
			}

			var outputObjects = (ObjectStorage)GetPrimaryOutputPort().Storage;
			if (outputObjects == null) {
				return OperationResult.Error("No output storage available");
			}

			// Retrieve Ids of input objects
			long[] objectIds;
			// The store is disposed as soon as the ids are read. This query runs outside the try
			// below, so its exceptions are not turned into an error result here.
			using (var osInput = osf.CreateStore()) {
				var objIdSel = new FindObjectIdSelection()
				{
					ScopeId = scopeId,
					Tags = GetPrimaryInputPort().GetObjectTags(),
					ObjectTypes = m_selectedObjectTypes
				};
				objectIds = osInput.FindObjectIds(objIdSel).ToArray();
			}

			try {
				// The runner works on a snapshot in which the feature descriptor and value index
				// are resolved and each grouping definition is copied through
				// ExtendBaseDefinition.
				var groupingJobSettings = GroupByFeatureJobSettings.FromOperationSettings(m_settings);

				var operation = new GroupByFeatureRunner(FeatureContextFactory.GetFactory(inputObjects.Document, true), scopeId,
					objectIds, groupingJobSettings);
				try {
					operation.Run(monitor);
				}
				catch (Exception ex) {
					return OperationResult.Error("GroupByFeatureRunner failed", ex);
				}

				// Append tags to objects
				var groupIds = groupingJobSettings.GroupingDefinitions.Select(g => g.GroupId).ToArray();
				var objInGroupIds = groupingJobSettings.GroupingDefinitions.SelectMany(g => g.ChildIds).ToArray();
				IObjectStoreCommands osOut;
				using (osOut = osf.CreateCommands()) {
					// Every tag written here is the first output tag, the one named after the
					// operation. Group objects are tagged only when CreateGroups is set, while
					// member objects are always tagged.
					var groupTag = osOut.FindCreateTag(outputObjects.Extent.ObjectTags.First().Name, scopeId);
					if (Settings.CreateGroups) {
						osOut.AddTag(groupIds, groupTag.Id);
					}
					osOut.AddTag(objInGroupIds.ToArray(), groupTag.Id);
				}

				// Add output objects
				if (Settings.CreateGroups) {
					// Group objects are added as owned content and member objects as managed
					// content.
					outputObjects.AddOwned(groupIds, true);
				}
				outputObjects.AddManaged(objInGroupIds);

				// Query and publish changed objects
				Site.RaiseObjectsTagsChanged(outputObjects.Document, objInGroupIds, true);

				// Cancellation is checked only after all results are written, so a canceled run
				// keeps the tags and outputs added above.
				return monitor.IsCanceled
					? OperationResult.Canceled()
					: OperationResult.Ok();
			}
			catch (Exception ex) {
				return OperationResult.Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Can be replaced from inside the assembly. By default it asks Site for the document's
		/// object store factory.
		/// </summary>
		internal Func<IDocument, IObjectStoreFactory> GetObjectStoreFactory { get; set; } = 
			doc => Site.GetObjectStoreFactory(doc, true);

		/// <summary>
		/// Defaults to the storage's own ScopeID. RunCore treats a value below 0 as no image set.
		/// </summary>
		internal Func<ObjectStorage, ScopeID> GetScopeId { get; set; } = storage => storage.ScopeID;

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			// Replaces the whole settings object, passing CreateDefault to the base loader.
			m_settings = LoadJsonSettings(json, errorHandler, GroupByFeatureOperationSettings.CreateDefault);
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			// Stores the settings as JSON text inside the element, which is the counterpart of
			// LoadJsonSettings.
			element.InnerText = JsonConvert.SerializeObject(Settings);
		}

		#region IFeatureValueReferenceOperation implementation

		public IEnumerable<string> GetFeatureIds()
		{
			// Yields zero or one id, depending on whether a feature is chosen.
			if (Settings.Feature != null) {
				return new string[] { Settings.Feature.FeatureId };
			}
			return Array.Empty<string>();
		}

		public IEnumerable<FeatureValueReference> GetFeatureReferences()
		{
			if (Settings.Feature != null) {
				return new FeatureValueReference[] { Settings.Feature };
			}
			return Array.Empty<FeatureValueReference>();
		}

		void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
		{
			// Renames the feature id in place on the existing reference. The notification is
			// raised even when no mapping applies or no feature is set.
			if (Settings.Feature != null && featureMapping.TryGetValue(Settings.Feature.FeatureId, out var newFeatureId)) {
				Settings.Feature.FeatureId = newFeatureId;
			}
			// Notify UI
			OnPropertyChanged(nameof(Feature));
		}

		#endregion //IFeatureValueReferenceOperation implementation

		protected override int[] GetOutputObjectTypes(int index = 0)
		{
			// Input port not yet established.
			if (InputPorts[index].ObjectTags == null || InputPorts[index].ObjectTags.Length == 0) {
				return ObjectTypes.GetAll();
			}

			// Collects the distinct object types of the resolved input tags and skips unresolved
			// ones, then adds type 60 when CreateGroups is set. For example, tags of types {30,
			// 40} and {40} give {30, 40, 60}.
			var res = StorageFactory.GetObjectTagIdentifiers(InputPorts[index], InputPorts[index].ObjectTags)
					.Where(objTag => objTag != null)
					.SelectMany(objTag => objTag.ObjectTypes)
					.Distinct()
					.ToArray();
			if (Settings.CreateGroups) {
				res = res.Union(new[] { 60 }).ToArray();
			}
			return res;
		}
	}

	#region Settings

	/// <summary>
	/// Flags shared by the operation settings and the job snapshot that is handed to the runner.
	/// FromOperationSettings copies each of them.
	/// </summary>
	public abstract class GroupByFeatureSettingsBase
	{
		public int SelectedObjectType;
		public bool AssignGroupTags;
		public bool CreateGroups;
		public bool CreateEmptyGroups;
		public bool AllowGapsBetweenGroups;
		public bool OneGroupPerDiscreteValue;
	}

	[System.Reflection.Obfuscation]
	public class GroupByFeatureOperationSettings : GroupByFeatureSettingsBase
	{
		/// <summary>
		/// The defaults turn on tag assignment, group creation and empty groups. The other flags
		/// stay false, and SelectedObjectType is 0, meaning all object types.
		/// </summary>
		public static GroupByFeatureOperationSettings CreateDefault()
		{
			return new GroupByFeatureOperationSettings()
			{
				AssignGroupTags = true,
				CreateGroups = true,
				CreateEmptyGroups = true,
			};
		}

		/// <summary>
		/// Starts as an empty list while Feature starts null, so a default settings object fails
		/// Configure.
		/// </summary>
		public List<FeatureGroupingDefinition> GroupingDefinitions = new List<FeatureGroupingDefinition>();
		public FeatureValueReference Feature;
	}

	public class GroupByFeatureJobSettings : GroupByFeatureSettingsBase
	{
		/// <summary>
		/// Looks up the feature descriptor in the registry by id and takes the value index, which
		/// is 0 when no feature is set. The definitions become a new array of job definitions.
		/// </summary>
		public static GroupByFeatureJobSettings FromOperationSettings(GroupByFeatureOperationSettings settings)
		{
			return new GroupByFeatureJobSettings()
			{
				FeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(settings.Feature?.FeatureId),
				FeatureValueIndex = settings.Feature?.ValueIndex ?? 0,
				GroupingDefinitions = settings.GroupingDefinitions
					.Select(group => FeatureGroupingJobDefinition.ExtendBaseDefinition(group))
					.ToArray(),
				AllowGapsBetweenGroups = settings.AllowGapsBetweenGroups,
				AssignGroupTags = settings.AssignGroupTags,
				CreateEmptyGroups = settings.CreateEmptyGroups,
				CreateGroups = settings.CreateGroups,
				OneGroupPerDiscreteValue = settings.OneGroupPerDiscreteValue,
				SelectedObjectType = settings.SelectedObjectType
			};
		}

		public IFeatureDescriptor<IFeature> FeatureDescriptor;
		public int FeatureValueIndex;
		public FeatureGroupingJobDefinition[] GroupingDefinitions;
	}

	#endregion // Settings
}
