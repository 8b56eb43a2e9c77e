using System;

using calnera.analysis.preferences;
using calnera.analysis.segmentation;

namespace calnera.analysisui.preferences
{
    /// <summary>
    /// The mvvm model for the preference page
    /// </summary>
    internal class OperationsPreferenceModel : IDisposable
    {
        /// <summary>
        /// Whether a maintenance of the color range is desired
        /// </summary>
        public bool MaintainColorRange { get; set; }

        /// <summary>
        /// Whether voxel masks should be turned into polygon meshes directly
        /// </summary>
        public bool MeshObjects { get; set; }

        /// <summary>
        /// Whether holes are allowed when transforming contours to masks
        /// </summary>
        public bool AllowHoles { get; set; }

        /// <summary>
        /// Whether operations should operate only on xy planes or take extended
        /// regions into account.
        /// </summary>
        public bool PerformPlaneWise { get; set; }

        /// <summary>
        /// Whether connectivity should be checked only via faces or
        /// also including the diagonal neighbors.
        /// </summary>
        public bool ConnectFace { get; set; }
        /// <summary>
        /// Whether connectivity should also be considered in xy planes, regardless
        /// of whether objects with the same index appear in other planes
        /// </summary>
        public bool ConnectFullXY { get; set; }
        /// <summary>
        /// Whether connectivity should be considered in all directions, regardless
        /// of whether objects with the same index appear in other planes
        /// </summary>
        public bool ConnectFull { get; set; }
        /// <summary>
        /// Neither loaded nor saved by this model, and the XAML binds nothing to it.
        /// </summary>
        public bool StoreAll { get; set; }
        public bool PreserveAllTags { get; set; }
        public bool KeepObjectsOnUndo { get; set; }
        public string ObjectNamePattern { get; set; }

        public void Dispose() {
        }

        /// <summary>
        /// Copies the stored preferences into the bindable properties; later edits stay local until
        /// SaveSettings runs.
        /// </summary>
        public void LoadSettings() {
            AnalysisPreferences preferences = AnalysisPreferences.Get();
            MaintainColorRange = preferences.VoxelOperationsMaintainColorRange;
            MeshObjects = preferences.MeshObjects;
            AllowHoles = preferences.AllowHoles;
            PerformPlaneWise = preferences.PerformPlaneWise;
            // Each radio flag mirrors one connectivity value, so at most one is true after
            // loading.
            ConnectFace = preferences.Connectivity == ConnectivityType.Face;
            ConnectFullXY = preferences.Connectivity == ConnectivityType.FullXY;
            ConnectFull = preferences.Connectivity == ConnectivityType.Full;
            PreserveAllTags = preferences.PreserveAllTags;
            KeepObjectsOnUndo = preferences.KeepObjectsOnUndo;
            ObjectNamePattern = preferences.ObjectNamePattern;
        }

        /// <summary>
        /// Writes every property back to the shared preferences and then requests a sync so the
        /// values persist.
        /// </summary>
        public void SaveSettings() {
            AnalysisPreferences preferences = AnalysisPreferences.Get();
            preferences.VoxelOperationsMaintainColorRange = MaintainColorRange;
            preferences.MeshObjects = MeshObjects;
            preferences.AllowHoles = AllowHoles;
            preferences.PerformPlaneWise = PerformPlaneWise;
            // The checks run in order, so if several flags were true, the last one (Full) wins; if
            // none is true, the stored connectivity keeps its previous value.
            if (ConnectFace) {
                preferences.Connectivity = ConnectivityType.Face;
            }
            if (ConnectFullXY) {
                preferences.Connectivity = ConnectivityType.FullXY;
            }
            if (ConnectFull) {
                preferences.Connectivity = ConnectivityType.Full;
            }
            preferences.PreserveAllTags = PreserveAllTags;
            preferences.KeepObjectsOnUndo = KeepObjectsOnUndo;
            preferences.ObjectNamePattern = ObjectNamePattern;
            // Runs after all assignments so the sync picks up the complete set of changes.
            preferences.RequestSync();
        }
    }
}
