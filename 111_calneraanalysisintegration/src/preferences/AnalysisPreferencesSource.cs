/*
 * Maps the analysis preferences model onto a preferences node. Each private property reads one
 * key, falling back to the value in a fresh default model, and writes that key back. Load copies
 * every property into the shared model and Save copies them all out again. Because the base
 * constructor calls Load and then Save, fallback and range-corrected values are written back at
 * once. A second class does the same for the Cellpose model folder, in a child node named
 * CellposeOp under the same analysis node.
 */
using System;
using calnera.analysis.preferences;
using calnera.browser.preferences;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.integration.preferences
{
	#region analysis

	internal class AnalysisPreferencesSource : PreferencesSource<AnalysisPreferences>
	{
		/// <summary>
		/// CellposePreferencesSource looks up this same node name and keeps its values in a child
		/// node.
		/// </summary>
		internal const string AnalysisPreferenceNodeName = "com.calnera.browser.module.AnalysisUI";

		// Node "Analysis" properties
		private const string PREF_DOCUMENT_MODE = @"document_mode";
		private const string PREF_CUSTOM_PATH = @"custom_path";
		private const string PREF_GZIP_COMPRESSION = @"gzip_compression";
		private const string PREF_PRESERVE_ALL_TAGS = @"preserve all tags";
		private const string PREF_KEEP_OBJECTS_ON_UNDO = @"keep_objects_on_undo";

		// Node "Segmentation" properties
		private const string PREF_OBJECTNAMEPATTERN = @"object_name_pattern";
		private const string PREF_ALLOW_HOLES = @"use_holes";
		private const string PREF_CONNECTIVITY = @"connectivity";
		private const string PREF_PERFORMPLANEWISE = @"perform_planewise";

		// Node "MeshStore" properties
		private const string PREF_EVALUATIONSCENARIO = @"evaluation_amount";

		// Node "ViewerSettings" properties
		private const string PREF_MESHOBJECTS = @"mesh_objects";

		// Node "ViewerSettings" properties
		private const string PREF_PREVIEWCROPTOINPUTROI = @"PreviewCropToInputRoI";
		private const string PREF_MAINTAINCOLORRANGE = @"maintain_color_range";
		private const string PREF_OPEN_ERROR_RETRY_COUNT = @"open_error_retry_count";
		private const string PREF_OPEN_ERROR_RETRY_INTERVAL = @"open_error_retry_interval";
		private const string PREF_NUMBER_OF_FREE_THREADS_DURING_PREVIEW = @"number_of_free_threads_during_preview";
		private const string PREF_MAXIMUM_NUMBER_OF_THREADS_FOR_FILTERING = @"maximum_number_of_threads_for_filtering";
		private const string PREF_APPLY_OLD_BEHAVIOR_ON_MIGRATION = @"apply_old_behavior_on_migration";
		private const string PREF_PIPELINE_RUNNER_APPLY_COMPATIBILITY_SETTINGS = "pipeline_runner_apply_compatibility_settings";

		// We need a copy of the model for delayed evaluation
		private readonly AnalysisPreferences m_defaults = new AnalysisPreferences();

		/// <summary>
		/// The base constructor loads every key and saves it straight back before this
		/// constructor's empty body runs.
		/// </summary>
		public AnalysisPreferencesSource() : base(calnera.Browser.PreferencesService.getPreferencesRootNode(AnalysisPreferenceNodeName))
		{
		}

		/// <summary>
		/// Besides construction, the base class also calls this whenever the node reports a change,
		/// so the model follows edits made to the node elsewhere.
		/// </summary>
		protected override void Load()
		{
			m_value.CustomPath = CustomPath;
			m_value.DocumentFolder = DocumentFolder;
			m_value.GZipCompression = GZipCompression;
			m_value.PreserveAllTags = PreserveAllTags;
			m_value.KeepObjectsOnUndo = KeepObjectsOnUndo;
			m_value.ObjectNamePattern = ObjectNamePattern;
			m_value.AllowHoles = AllowHoles;
			m_value.Connectivity = Connectivity;
			m_value.PerformPlaneWise = PerformPlaneWise;
			m_value.MeshObjects = MeshObjects;
			m_value.DefaultEvaluationAmount = DefaultEvaluationAmount;
			m_value.PreviewCropToInputRoI = PreviewCropToInputRoI;
			m_value.VoxelOperationsMaintainColorRange = VoxelOperationsMaintainColorRange;
			m_value.OpenErrorRetryCount = OpenErrorRetryCount;
			m_value.OpenErrorRetryInterval = OpenErrorRetryInterval;
			m_value.NumberOfFreeThreadsDuringPreview = NumberOfFreeThreadsDuringPreview;
			m_value.MaximumThreadsForFiltering = MaximumThreadsForFiltering;
			// The two Distance values use their property names as keys in the node.
			m_value.DistanceContourOctreeThreshold = DistanceContourOctreeThreshold;
			m_value.DistancePreloadReferenceGeometry = DistancePreloadReferenceGeometry;
			m_value.ApplyOldBehaviorOnMigration = ApplyOldBehaviorOnMigration;
			m_value.PipelineRunnerApplyCompatibilitySettings = PipelineRunnerApplyCompatibilitySettings;
		}

		/// <summary>
		/// A new preference needs a line here and a matching one in Load; without both, it is
		/// either never persisted or never read back into the model.
		/// </summary>
		protected override void Save()
		{
			CustomPath = m_value.CustomPath;
			DocumentFolder = m_value.DocumentFolder;
			GZipCompression = m_value.GZipCompression;
			PreserveAllTags = m_value.PreserveAllTags;
			KeepObjectsOnUndo = m_value.KeepObjectsOnUndo;
			ObjectNamePattern = m_value.ObjectNamePattern;
			AllowHoles = m_value.AllowHoles;
			Connectivity = m_value.Connectivity;
			PerformPlaneWise = m_value.PerformPlaneWise;
			MeshObjects = m_value.MeshObjects;
			DefaultEvaluationAmount = m_value.DefaultEvaluationAmount;
			PreviewCropToInputRoI = m_value.PreviewCropToInputRoI;
			VoxelOperationsMaintainColorRange = m_value.VoxelOperationsMaintainColorRange;
			OpenErrorRetryCount = m_value.OpenErrorRetryCount;
			OpenErrorRetryInterval = m_value.OpenErrorRetryInterval;
			NumberOfFreeThreadsDuringPreview = m_value.NumberOfFreeThreadsDuringPreview;
			MaximumThreadsForFiltering = m_value.MaximumThreadsForFiltering;
			DistanceContourOctreeThreshold = m_value.DistanceContourOctreeThreshold;
			DistancePreloadReferenceGeometry = m_value.DistancePreloadReferenceGeometry;
			ApplyOldBehaviorOnMigration = m_value.ApplyOldBehaviorOnMigration;
			PipelineRunnerApplyCompatibilitySettings = m_value.PipelineRunnerApplyCompatibilitySettings;
		}

		#region properties

		/// <summary>
		/// Both directions go through CheckDocumentFolders, so a stored integer outside
		/// WorkingDirectory..Custom reads as WorkingDirectory, and an out-of-range model value is
		/// stored as WorkingDirectory instead.
		/// </summary>
		private DocumentFolders DocumentFolder
		{
			get
			{
				var v = m_preferenceNode.getInt32(PREF_DOCUMENT_MODE, (int)m_defaults.DocumentFolder);
				return CheckDocumentFolders((DocumentFolders)v);
			}
			set => m_preferenceNode.setInt32(PREF_DOCUMENT_MODE, (int)CheckDocumentFolders(value));
		}

		private string CustomPath
		{
			get
			{
				string value = m_preferenceNode.getString(PREF_CUSTOM_PATH, m_defaults.CustomPath);

				// An empty or whitespace path resolves to the working path. Because the base
				// constructor saves right after loading, that resolved path is then stored under
				// custom_path in place of the blank value.
				if (String.IsNullOrWhiteSpace(value))
				{
					return calnera.Browser.LocationService.WorkingPath;
				}

				return value;
			}
			set => m_preferenceNode.setString(PREF_CUSTOM_PATH, value);
		}

		private AnalysisGZipCompression GZipCompression
		{
			// The stored integer is cast to the enum with no range check, unlike DocumentFolder,
			// so any integer found in the node reaches the model unchanged; the same holds for
			// Connectivity and DefaultEvaluationAmount.
			get => (AnalysisGZipCompression)m_preferenceNode.getInt32(PREF_GZIP_COMPRESSION, (int)m_defaults.GZipCompression);
			set => m_preferenceNode.setInt32(PREF_GZIP_COMPRESSION, (int)value);
		}

		private bool PreserveAllTags
		{
			get => m_preferenceNode.getBoolean(PREF_PRESERVE_ALL_TAGS, m_defaults.PreserveAllTags);
			set => m_preferenceNode.setBoolean(PREF_PRESERVE_ALL_TAGS, value);
		}

		private bool KeepObjectsOnUndo
		{
			get => m_preferenceNode.getBoolean(PREF_KEEP_OBJECTS_ON_UNDO, m_defaults.KeepObjectsOnUndo);
			set => m_preferenceNode.setBoolean(PREF_KEEP_OBJECTS_ON_UNDO, value);
		}

		private string ObjectNamePattern
		{
			get => m_preferenceNode.getString(PREF_OBJECTNAMEPATTERN, m_defaults.ObjectNamePattern);
			set => m_preferenceNode.setString(PREF_OBJECTNAMEPATTERN, value);
		}

		private bool AllowHoles
		{
			get => m_preferenceNode.getBoolean(PREF_ALLOW_HOLES, m_defaults.AllowHoles);
			set => m_preferenceNode.setBoolean(PREF_ALLOW_HOLES, value);
		}

		private segmentation.ConnectivityType Connectivity
		{
			get => (segmentation.ConnectivityType)m_preferenceNode.getInt32(PREF_CONNECTIVITY, (int)m_defaults.Connectivity);
			set => m_preferenceNode.setInt32(PREF_CONNECTIVITY, (int)value);
		}

		private bool PerformPlaneWise
		{
			get => m_preferenceNode.getBoolean(PREF_PERFORMPLANEWISE, m_defaults.PerformPlaneWise);
			set => m_preferenceNode.setBoolean(PREF_PERFORMPLANEWISE, value);
		}

		private bool MeshObjects
		{
			get => m_preferenceNode.getBoolean(PREF_MESHOBJECTS, m_defaults.MeshObjects);
			set => m_preferenceNode.setBoolean(PREF_MESHOBJECTS, value);
		}

		private EvaluationScenario DefaultEvaluationAmount
		{
			get => (EvaluationScenario)(m_preferenceNode.getInt32(PREF_EVALUATIONSCENARIO, (int)m_defaults.DefaultEvaluationAmount));
			set => m_preferenceNode.setInt32(PREF_EVALUATIONSCENARIO, (int)value);
		}

		private bool PreviewCropToInputRoI
		{
			get => m_preferenceNode.getBoolean(PREF_PREVIEWCROPTOINPUTROI, m_defaults.PreviewCropToInputRoI);
			set => m_preferenceNode.setBoolean(PREF_PREVIEWCROPTOINPUTROI, value);
		}

		private bool VoxelOperationsMaintainColorRange
		{
			get => m_preferenceNode.getBoolean(PREF_MAINTAINCOLORRANGE, m_defaults.VoxelOperationsMaintainColorRange);
			set => m_preferenceNode.setBoolean(PREF_MAINTAINCOLORRANGE, value);
		}

		private int OpenErrorRetryCount
		{
			get => m_preferenceNode.getInt32(PREF_OPEN_ERROR_RETRY_COUNT, m_defaults.OpenErrorRetryCount);
			set => m_preferenceNode.setInt32(PREF_OPEN_ERROR_RETRY_COUNT, value);
		}

		private int OpenErrorRetryInterval
		{
			get => m_preferenceNode.getInt32(PREF_OPEN_ERROR_RETRY_INTERVAL, m_defaults.OpenErrorRetryInterval);
			set => m_preferenceNode.setInt32(PREF_OPEN_ERROR_RETRY_INTERVAL, value);
		}

		private int NumberOfFreeThreadsDuringPreview
		{
			get => m_preferenceNode.getInt32(PREF_NUMBER_OF_FREE_THREADS_DURING_PREVIEW, m_defaults.NumberOfFreeThreadsDuringPreview);
			set => m_preferenceNode.setInt32(PREF_NUMBER_OF_FREE_THREADS_DURING_PREVIEW, value);
		}

		private int MaximumThreadsForFiltering
		{
			get => m_preferenceNode.getInt32(PREF_MAXIMUM_NUMBER_OF_THREADS_FOR_FILTERING, m_defaults.MaximumThreadsForFiltering);
			set => m_preferenceNode.setInt32(PREF_MAXIMUM_NUMBER_OF_THREADS_FOR_FILTERING, value);
		}

		private int DistanceContourOctreeThreshold
		{
			// With nameof the key is the property name itself, so renaming this property changes
			// the key and previously stored values would fall back to the default.
			get => m_preferenceNode.getInt32(nameof(DistanceContourOctreeThreshold), m_defaults.DistanceContourOctreeThreshold);
			set => m_preferenceNode.setInt32(nameof(DistanceContourOctreeThreshold), value);
		}

		private bool DistancePreloadReferenceGeometry
		{
			get => m_preferenceNode.getBoolean(nameof(DistancePreloadReferenceGeometry), m_defaults.DistancePreloadReferenceGeometry);
			set => m_preferenceNode.setBoolean(nameof(DistancePreloadReferenceGeometry), value);
		}

		private bool ApplyOldBehaviorOnMigration
		{
			get => m_preferenceNode.getBoolean(PREF_APPLY_OLD_BEHAVIOR_ON_MIGRATION, m_defaults.ApplyOldBehaviorOnMigration);
			set => m_preferenceNode.setBoolean(PREF_APPLY_OLD_BEHAVIOR_ON_MIGRATION, value);
		}

		private bool PipelineRunnerApplyCompatibilitySettings
		{
			get => m_preferenceNode.getBoolean(PREF_PIPELINE_RUNNER_APPLY_COMPATIBILITY_SETTINGS, m_defaults.PipelineRunnerApplyCompatibilitySettings);
			set => m_preferenceNode.setBoolean(PREF_PIPELINE_RUNNER_APPLY_COMPATIBILITY_SETTINGS, value);
		}

		/// <summary>
		/// Any value from WorkingDirectory to Custom inclusive passes as is; a value below
		/// WorkingDirectory or above Custom, for example from a hand-edited node, yields
		/// WorkingDirectory.
		/// </summary>
		private DocumentFolders CheckDocumentFolders(DocumentFolders value)
		{
			if (value >= DocumentFolders.WorkingDirectory && value <= DocumentFolders.Custom)
			{
				return value;
			}

			return DocumentFolders.WorkingDirectory;
		}

		private DocumentSaveModes CheckDocumentSaveModes(DocumentSaveModes value)
		{
			if (value >= DocumentSaveModes.Never && value <= DocumentSaveModes.Ask)
			{
				return value;
			}

			return DocumentSaveModes.Always;
		}
		#endregion
	}
	#endregion

	#region cellpose

	/// <summary>
	/// Keeps only the Cellpose model directory path, in the CellposeOp child of the analysis node,
	/// and also hands the current default folder to the model on each load.
	/// </summary>
	internal class CellposePreferencesSource : PreferencesSource<CellposePreferences>
	{
		const string CELLPOSE_MODEL_DIRECTORY_PATH = @"Cellpose model directory path";

		public CellposePreferencesSource() : base(GetPreferencesNode())
		{
		}

		/// <summary>
		/// Static because it supplies the argument of the base constructor call, before any
		/// instance member can be used.
		/// </summary>
		private static IPreferencesNode GetPreferencesNode()
		{
			var analysisUi = AnalysisPreferencesSource.AnalysisPreferenceNodeName;
			var root = calnera.Browser.PreferencesService.getPreferences(analysisUi);

			return root.getPreferencesNode("CellposeOp");
		}

		/// <summary>
		/// GetDefaultFolder runs twice per load, once as the getter's fallback and once here, and
		/// each run may create the folder.
		/// </summary>
		protected override void Load()
		{
			m_value.CellposeModelDirectoryPath = CellposeModelDirectoryPath;
			m_value.DefaultCellposeModelDirectoryPath = GetDefaultFolder();
		}

		/// <summary>
		/// Only the chosen path is written; the default folder is recomputed on every Load rather
		/// than stored.
		/// </summary>
		protected override void Save()
		{
			CellposeModelDirectoryPath = m_value.CellposeModelDirectoryPath;
		}

		#region properties
		private string CellposeModelDirectoryPath
		{
			// The fallback is evaluated before the node is read, so the default folder is
			// resolved, and created if missing, even when a path is already stored.
			get => m_preferenceNode.getString(CELLPOSE_MODEL_DIRECTORY_PATH, GetDefaultFolder());
			set => m_preferenceNode.setString(CELLPOSE_MODEL_DIRECTORY_PATH, value);
		}

		/// <summary>
		/// Resolves the Cellpose Models folder under the working path and creates it if missing. A
		/// failure in either step is logged and yields null, which then becomes both the getter's
		/// fallback and the model's default path.
		/// </summary>
		private static string GetDefaultFolder()
		{
			try
			{
				var workingFolder = calnera.Browser.LocationService.ResolveWorkingPath("Cellpose Models");
				var path = System.IO.Path.Combine(workingFolder);
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
				return path;
			}
			catch (Exception exception)
			{
				LogManager.GetLogger<CellposePreferences>()
					.LogError(exception, "Failed to provide a default Cellpose model directory.");
			}

			return null;
		}
		#endregion
	}
	#endregion
}
