/*
 * Drives the ROI clipping dialog. It keeps a RoiClippingViewModel in sync with the viewer's
 * clipping region and scene bounds, and shows edits as a live preview by setting a custom clipping
 * box and scene subregion on the internal model. The dialog and view model exist only between
 * OpenDialog and the dialog's Closed event. The EveViewModel setter moves event subscriptions
 * between viewers and clears any preview on the outgoing one. Apply writes the edited range back
 * as the adapter's ClippingRegion, and closing the dialog removes the preview and detaches from
 * the viewer.
 */
using calnera.browser;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.core;
using static calnera.BrowserUI;
using SharpDX;
using System;
using Vision.Wpf.Controls;

namespace calnera.eveviewer.Palettes.ClippingPalette {
    internal class RoiClippingController {
        private RoiClippingViewModel m_roiClippingViewModel;
        private RoiClippingDialog m_dialog;
        private EveViewerModel m_eveViewModel;


        public RoiClippingController() {
        }

        public EveViewerModel EveViewModel {
            get { return m_eveViewModel; }
            // Order matters: the preview is cleared while the old model is still current, because
            // DeactivateRoiPreview reads EveViewModel. Setting the same value returns early, which
            // also ends the chain when the Closed handler assigns null.
            set {
                if (m_eveViewModel == value) return;
                DeactivateRoiPreview();
                var context = m_eveViewModel?.ViewerContext;
                if (context != null) {
                    context.DocumentChanged -= ViewerContext_DocumentChanged;
                    context.ScopeChanged -= ViewerContext_ScopeChanged;
                    var document = context.getDocument();
                    if (document != null)
                        document.StructureChanged -= Document_StructureChanged;
                }
                m_eveViewModel = value;
                UpdateRoiViewModel();
                context = m_eveViewModel?.ViewerContext;
                if (context != null) {
                    context.DocumentChanged += ViewerContext_DocumentChanged;
                    context.ScopeChanged += ViewerContext_ScopeChanged;;
                    var document = context.getDocument();
                    if (document != null)
                        document.StructureChanged += Document_StructureChanged;
                }
                // Clearing the viewer closes the dialog, and the dialog's Closed handler then
                // resets the controller's state.
                if (m_eveViewModel == null)
                    m_dialog?.Close();
            }
        }

        /// <summary>
        /// These handlers only refresh the view model, which does nothing while no dialog is open.
        /// </summary>
        private void Document_StructureChanged(object sender, DocumentStructureChangedEventArgs e) {
            UpdateRoiViewModel();
        }

        private void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e) {
            UpdateRoiViewModel();
        }

        private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args) {
            UpdateRoiViewModel();
            // Close the window if ViewerContext has no document present
            if (args.NewDocument == null && m_dialog != null)
                m_dialog.Close();
        }

        #region ROI clipping

        /// <summary>
        /// Only one dialog is kept, so calling this while it is open does nothing.
        /// </summary>
        public void OpenDialog() {
            var dialog = m_dialog;
            if (dialog == null) {
                m_roiClippingViewModel = new RoiClippingViewModel();
                m_roiClippingViewModel.Apply = RelayCommand.Create(Apply_Execute);
                m_roiClippingViewModel.Reset = RelayCommand.Create(Reset_Execute);
                // The view model is filled before PropertyChanged is hooked, so the initial values
                // do not trigger a preview render.
                UpdateRoiViewModel();
                m_roiClippingViewModel.PropertyChanged += ViewModel_PropertyChanged;
                m_dialog = new RoiClippingDialog {DataContext = m_roiClippingViewModel};
                m_dialog.Closed += OnRoiClippingDialog_Closed;
                WindowManager.OpenToolWindow(m_dialog);
            }
        }

        /// <summary>
        /// Only the six range coordinates and InteractiveMode act here. Changes to the Min/Max
        /// bounds are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(RoiClippingViewModel.X1):
                case nameof(RoiClippingViewModel.X2):
                case nameof(RoiClippingViewModel.Y1):
                case nameof(RoiClippingViewModel.Y2):
                case nameof(RoiClippingViewModel.Z1):
                case nameof(RoiClippingViewModel.Z2):
                    OnRoiChanged();
                    break;
                case nameof(RoiClippingViewModel.InteractiveMode):
                    OnInteractiveModeChanged();
                    break;
            }
        }

        /// <summary>
        /// Toggled by slider drags in the dialog. Leaving interactive mode ends the operation and
        /// then forces a re-render.
        /// </summary>
        private void OnInteractiveModeChanged() {
            if (m_roiClippingViewModel.InteractiveMode) {
                EveViewModel.InternalModel.StartInteractiveOperation();
            } else {
                EveViewModel.InternalModel.EndInteractiveOperation();
                EveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.isReRenderNeeded);
            }
        }

        /// <summary>
        /// Converts the inclusive UI ranges to start plus size. X and Y are 0-based: X1 10 and X2
        /// 19 give X 10, SizeX 10. Z is shown 1-based: Z1 1 and Z2 5 give Z 0, SizeZ 5.
        /// OnRoiChanged then rebuilds the preview from the current values.
        /// </summary>
        private void Apply_Execute() {
            var csvm = EveViewModel.GetAdapter<ClippingSettingsModel>();
            var cr = new ClippingRegion {
                X = m_roiClippingViewModel.X1,
                SizeX = m_roiClippingViewModel.X2 - m_roiClippingViewModel.X1 + 1,
                Y = m_roiClippingViewModel.Y1,
                SizeY = m_roiClippingViewModel.Y2 - m_roiClippingViewModel.Y1 + 1,
                Z = m_roiClippingViewModel.Z1 - 1,
                SizeZ = m_roiClippingViewModel.Z2 - m_roiClippingViewModel.Z1 + 1,
            };
            csvm.ClippingRegion = cr;
            OnRoiChanged();
        }

        /// <summary>
        /// Each assignment that changes a value already triggers OnRoiChanged through
        /// PropertyChanged. The final call covers the case where nothing changed.
        /// </summary>
        private void Reset_Execute() {
            m_roiClippingViewModel.X1 = m_roiClippingViewModel.MinX;
            m_roiClippingViewModel.X2 = m_roiClippingViewModel.MaxX;
            m_roiClippingViewModel.Y1 = m_roiClippingViewModel.MinY;
            m_roiClippingViewModel.Y2 = m_roiClippingViewModel.MaxY;
            m_roiClippingViewModel.Z1 = m_roiClippingViewModel.MinZ;
            m_roiClippingViewModel.Z2 = m_roiClippingViewModel.MaxZ;
            OnRoiChanged();
        }

        /// <summary>
        /// Inverse of the Apply conversion, turning start plus size into inclusive ends: X 10 with
        /// SizeX 10 gives X1 10, X2 19; Z 0 with SizeZ 5 gives Z1 1, Z2 5. The Z bounds are shifted
        /// by one the same way. Once the dialog is open, each coordinate changed here fires
        /// OnRoiChanged.
        /// </summary>
        private void UpdateRoiViewModel() {
            if (m_roiClippingViewModel == null) return;
            var scene = EveViewModel?.getScope();
            if (scene != null) {
                var cr = m_eveViewModel.ClippingRegion;
                var bounds = scene.Bounds;
                m_roiClippingViewModel.MinX = bounds.X;
                m_roiClippingViewModel.MaxX = bounds.MaxX;
                m_roiClippingViewModel.X1 = cr.X;
                m_roiClippingViewModel.X2 = cr.X + cr.SizeX - 1;
                m_roiClippingViewModel.MinY = bounds.Y;
                m_roiClippingViewModel.MaxY = bounds.MaxY;
                m_roiClippingViewModel.Y1 = cr.Y;
                m_roiClippingViewModel.Y2 = cr.Y + cr.SizeY - 1;
                m_roiClippingViewModel.MinZ = bounds.Z + 1;
                m_roiClippingViewModel.MaxZ = bounds.MaxZ + 1;
                m_roiClippingViewModel.Z1 = cr.Z + 1;
                m_roiClippingViewModel.Z2 = cr.Z + cr.SizeZ;
            } else {
                m_roiClippingViewModel.MinX = 0;
                m_roiClippingViewModel.MaxX = 0;
                m_roiClippingViewModel.X1 = 0;
                m_roiClippingViewModel.X2 = 0;
                m_roiClippingViewModel.MinY = 0;
                m_roiClippingViewModel.MaxY = 0;
                m_roiClippingViewModel.Y1 = 0;
                m_roiClippingViewModel.Y2 = 0;
                m_roiClippingViewModel.MinZ = 1;
                m_roiClippingViewModel.MaxZ = 1;
                m_roiClippingViewModel.Z1 = 1;
                m_roiClippingViewModel.Z2 = 1;
            }
        }

        /// <summary>
        /// Needs an internal model. The fractional box from CalculateRoiPreviewRegion drives both
        /// the scene subregion and the custom clipping box. All scene geometry is marked dirty
        /// before the re-render is raised.
        /// </summary>
        private void OnRoiChanged() {
            if (EveViewModel?.InternalModel == null) return;
            var (lower, upper) = CalculateRoiPreviewRegion();
            UpdateDataSubregion(lower, upper);
            EveViewModel.InternalModel.RenderSettings.CustomClippingBox.Lower = lower;
            EveViewModel.InternalModel.RenderSettings.CustomClippingBox.Upper = upper;
            EveViewModel.InternalModel.RenderSettings.CustomClippingBox.CustomClippingActive = true;
            EveViewModel.InternalModel.SceneGeometry.SetAllPropsDirty();
            EveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.isReRenderNeeded);
        }

        /// <summary>
        /// Expresses the UI coordinates as fractions of the current clipping region. Example: cr.X
        /// 10, SizeX 10, X1 12 and X2 17 give 0.2 and 0.7. Without a model, the unit box is
        /// returned.
        /// </summary>
        private (Vector3 lower, Vector3 upper) CalculateRoiPreviewRegion() {
            if (EveViewModel?.InternalModel == null)
                return (Vector3.Zero, Vector3.One);
            var cr = EveViewModel.ClippingRegion;
            float baseX1 = (m_roiClippingViewModel.X1 - cr.X) / (float) cr.SizeX;
            float baseX2 = (m_roiClippingViewModel.X2 - cr.X) / (float) cr.SizeX;
            float baseY1 = (m_roiClippingViewModel.Y1 - cr.Y) / (float) cr.SizeY;
            float baseY2 = (m_roiClippingViewModel.Y2 - cr.Y) / (float) cr.SizeY;
            float baseZ1 = (m_roiClippingViewModel.Z1 - cr.Z) / (float) cr.SizeZ;
            float baseZ2 = (m_roiClippingViewModel.Z2 - cr.Z) / (float) cr.SizeZ;
            var lower = new Vector3(baseX1, baseY1, baseZ1);
            var upper = new Vector3(baseX2, baseY2, baseZ2);
            return (lower, upper);
        }

        /// <summary>
        /// Turns fractions into coordinates centered on the volume, using the size of the first
        /// volume source, so at least one source must exist. Example: SizeX 200 with lower 0.2 and
        /// upper 0.7 gives -60 and 40.
        /// </summary>
        private void UpdateDataSubregion(Vector3 lower, Vector3 upper) {
            if (EveViewModel?.InternalModel == null) return;
            VolumeProperties volumeProperties = EveViewModel.InternalModel.VolumeSources[0].VolumeProperties;
            var size = new Vector3(volumeProperties.SizeX, volumeProperties.SizeY, volumeProperties.SizeZ);
            EveViewModel.InternalModel.RenderSettings.SceneSubregion = new BoundingBox((lower - new Vector3(0.5f)) * size, (upper - new Vector3(0.5f)) * size);
        }

        private void ResetDataSubRegion() {
            if (EveViewModel?.InternalModel == null) return;
            EveViewModel.InternalModel.RenderSettings.SceneSubregion = null;
        }

        /// <summary>
        /// The subregion is cleared every time. The clipping box is reset to the unit box, and a
        /// re-render raised, only if the box was active, so closing without a preview causes no
        /// extra render.
        /// </summary>
        private void DeactivateRoiPreview() {
            ResetDataSubRegion();
            if (EveViewModel?.InternalModel is { } model && model.RenderSettings.CustomClippingBox.CustomClippingActive) {
                model.RenderSettings.CustomClippingBox.Lower = new Vector3(0);
                model.RenderSettings.CustomClippingBox.Upper = new Vector3(1);
                model.RenderSettings.CustomClippingBox.CustomClippingActive = false;
                model.SceneGeometry.SetAllPropsDirty();
                model.RaiseModelChanges(EveModelChanges.isReRenderNeeded);
            }
        }

        /// <summary>
        /// Steps run in order. First the preview is removed. Then the region is applied if OK set
        /// ApplyOnClose, with null counting as false. Finally the state is dropped. Apply
        /// reactivates the preview through OnRoiChanged, and the final EveViewModel = null clears
        /// it again through the setter. m_dialog is nulled before that assignment, so the setter
        /// does not close the dialog a second time.
        /// </summary>
        private void OnRoiClippingDialog_Closed(object sender, EventArgs e) {
            DeactivateRoiPreview();
            if (m_dialog != null && m_roiClippingViewModel != null && EveViewModel != null) {
                if (m_roiClippingViewModel.ApplyOnClose ?? false)
                    Apply_Execute();
            }
            m_roiClippingViewModel = null;
            m_dialog = null;
            EveViewModel = null;
        }

        #endregion

    }
}
