using calnera.analysis.segmentation;
using System;

namespace calnera.analysis.preferences
{
    /// <summary>
    /// Preferences related to the analysis project format
    /// </summary>
    public class AnalysisPreferences : ISyncedPreferences
    {
        /// <summary>
        /// Path to use for the [Custom] Document Folder Mode.
        /// </summary>
        public string CustomPath { get; set; }

        /// <summary>
        /// Interval between two attempts to open a project file if reading fails.
        /// </summary>
        public int OpenErrorRetryInterval { get; set; } = 10;

        /// <summary>
        /// Number of attempts to open the project file.
        /// </summary>
        public int OpenErrorRetryCount { get; set; } = 10;

        /// <summary>
        /// Whether to crop preview to the input's ROI (true) or to the data bounds (false).
        /// Setting this to false can lead to a different preview for the same analysis.
        /// The only reason to change this is for compatibility with an existing old install.
        /// </summary>
        public bool PreviewCropToInputRoI { get; set; } = true;

        /// <summary>
        /// Whether voxel operations should maintain the voxel's color range (true) or scale to whole pixel type range (false).
        /// Change only for compatibility with an existing old install.
        /// </summary>
        public bool VoxelOperationsMaintainColorRange { get; set; } = true;

        /// <summary>
        /// Document Folder Mode.
        /// </summary>
        public DocumentFolders DocumentFolder { get; set; }

        /// <summary>
        /// GZip settings to use for the analysis.
        /// </summary>
        public AnalysisGZipCompression GZipCompression { get; set; }

        /// <summary>
        /// Whether to preserve all tags when reading and writing the project file.
        /// This may lead to issues with operations where the tags have a generated UUID.
        /// Without this the tags are only preserved if this tag is annotated on the project with the identifier of the operation.
        /// </summary>
        public bool PreserveAllTags { get; set; }

        /// <summary>
        /// Whether to keep the STOs on the object-store even if undone.
        /// </summary>
        public bool KeepObjectsOnUndo { get; set; }

        /// <summary>
        /// Whether Holes are allowed by default for objects
        /// </summary>
        public bool AllowHoles { get; set; }

        /// <summary>
        /// Whether operations should be performed plane-wise (if possible).
        /// </summary>
        public bool PerformPlaneWise { get; set; }

        /// <summary>
        /// Whether objects should be meshed by default.
        /// </summary>
        public bool MeshObjects { get; set; }

        /// <summary>
        /// The default connectivity for neighbourhoods
        /// </summary>
        public ConnectivityType Connectivity { get; set; } = ConnectivityType.FullXY;

        /// <summary>
        /// Pref pattern for object names
        /// $t .. type (default: object)
        /// $i .. SourceProcedureId ( as int)
        /// $I .. Generated Id (incremental id) (if object SourceProcedureId is -1, use $i instead)
        /// $o .. channel
        /// </summary>
        public string ObjectNamePattern { get; set; } = "$t #$I ($o)";

        /// <summary>
        /// Preview results to be initially highlighted are defined by this.
        /// </summary>
        public EvaluationScenario DefaultEvaluationAmount { get; set; }

        /// <summary>
        /// Once an older Pipeline is migrated, it might want to use the outdated behavior where
        /// non-explicit values (such as all channels) are stored as such.
        /// </summary>
        public bool ApplyOldBehaviorOnMigration { get; set; }

        /// <summary>
        /// No doc comment; going by the name and default, this is the thread count kept free while
        /// a preview runs.
        /// </summary>
        public int NumberOfFreeThreadsDuringPreview { get; set; } = 2;

        /// <summary>
        /// Even if more threads are available, no more than this number will be taken for the FilterThreadManagement component.
        /// Use in case too many active threads in this component leads to performance bottlenecks.
        /// </summary>
        public int MaximumThreadsForFiltering { get; set; } = int.MaxValue;

        /// <summary>
        /// Whether to calculate reference geometry (e.g. parent) for the objects upon preloading
        /// </summary>
        public bool DistancePreloadReferenceGeometry { get; set; } = true;

        /// <summary>
        /// Threshold above which the distance calculation uses an octree instead of an rtree.
        /// </summary>
        public int DistanceContourOctreeThreshold { get; set; } = 100;


        /// <summary>
        /// Enables compatibility setting during PipelinRunner execution for a better backward compatibility 
        /// (such as ensuring there is no change in the truth property settings)
        /// </summary>
        public bool PipelineRunnerApplyCompatibilitySettings { get; set; } = true;

        /// <summary>
        /// Raised by RequestSync so that listeners can persist or propagate the current values.
        /// </summary>
        public event EventHandler SyncRequested;

        /// <summary>
        /// Each call goes through the core preference store; the instance returned is whatever that
        /// store holds.
        /// </summary>
        public static AnalysisPreferences Get()
        {
            return AnalysisCore.Preferences.GetPreferences<AnalysisPreferences>();
        }

        public void RequestSync()
        {
            SyncRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
