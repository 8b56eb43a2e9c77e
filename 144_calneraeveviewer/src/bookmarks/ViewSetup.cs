/*
 * Captures a restorable snapshot of an EveViewerModel's view: the camera, the three slice settings
 * with their clipping-plane flags, and each slice position as a relative value. Apply writes these
 * back in a fixed order: camera first, then slice state, then positions converted back to absolute
 * values through ClippingService.
 */
using calnera.eve;
using calnera.visionui.control.rendering;
using calnera.eveviewer.Services;

namespace calnera.eveviewer.bookmarks
{
    internal class ViewSetup
    {
        public CameraProperties0301 Camera { get; private set; }
        public SliceProperties Slice1 { get; private set; }
        public SliceProperties Slice2 { get; private set; }
        public SliceProperties Slice3 { get; private set; }

        // Important: Store the relative, normalized Slice Positions (0.0 to 1.0)
        public float Slice1_RelativePosition { get; private set; }
        public float Slice2_RelativePosition { get; private set; }
        public float Slice3_RelativePosition { get; private set; }

        public ViewSetup(EveViewerModel model)
        {
            Camera = new CameraProperties0301(model.RenderCamera.getCameraProperties());

            // Capture Slices
            ClippingSettingsModel clippingSettings = model.GetAdapter<ClippingSettingsModel>();
            // Slice1 is paired with the XY plane's object-clipping flag, Slice2 with XZ and Slice3
            // with YZ.
            Slice1 = new SliceProperties(model.InternalModel.RenderSettings.Slice1, clippingSettings.PlaneXY.IsClippingObjects);
            Slice2 = new SliceProperties(model.InternalModel.RenderSettings.Slice2, clippingSettings.PlaneXZ.IsClippingObjects);
            Slice3 = new SliceProperties(model.InternalModel.RenderSettings.Slice3, clippingSettings.PlaneYZ.IsClippingObjects);

            // Calculate Relative Positions (Normalized 0.0 - 1.0)
            ClippingService clippingService = model.GetService<ClippingService>();
            // Without the service, all three relative positions keep their default of 0.
            if (clippingService != null)
            {
                Slice1_RelativePosition = clippingService.GetRelativeSlicePosition(model.InternalModel.RenderSettings.Slice1);
                Slice2_RelativePosition = clippingService.GetRelativeSlicePosition(model.InternalModel.RenderSettings.Slice2);
                Slice3_RelativePosition = clippingService.GetRelativeSlicePosition(model.InternalModel.RenderSettings.Slice3);
            }
        }

        public void Apply(EveViewerModel model)
        {
            // 1. Set Camera
            model.RenderCamera.setCameraProperties(Camera.ToEveCameraProperties());

            // 2. Set Slice Visibility/Direction
            Slice1.ApplyTo(model.InternalModel.RenderSettings.Slice1);
            Slice2.ApplyTo(model.InternalModel.RenderSettings.Slice2);
            Slice3.ApplyTo(model.InternalModel.RenderSettings.Slice3);

            // 3. Set Positions
            ClippingService clippingService = model.GetService<ClippingService>();
            // If the service is missing at apply time, the camera and slice state are still
            // restored, but the slice positions keep their current values.
            if (clippingService != null)
            {
                // Positions are set last so that CalculateAbsoluteSlicePosition receives each
                // slice after ApplyTo has restored it. A stored 0.5 is therefore converted against
                // the current slice, not reused as an absolute coordinate.
                model.InternalModel.RenderSettings.Slice1.Position = clippingService.CalculateAbsoluteSlicePosition(model.InternalModel.RenderSettings.Slice1, Slice1_RelativePosition);
                model.InternalModel.RenderSettings.Slice2.Position = clippingService.CalculateAbsoluteSlicePosition(model.InternalModel.RenderSettings.Slice2, Slice2_RelativePosition);
                model.InternalModel.RenderSettings.Slice3.Position = clippingService.CalculateAbsoluteSlicePosition(model.InternalModel.RenderSettings.Slice3, Slice3_RelativePosition);
            }
        }
    }
}
