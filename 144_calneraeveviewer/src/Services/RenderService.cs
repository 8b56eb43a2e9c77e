using calnera.eve;
using calnera.eve.model;
using SharpDX;
using System.Drawing;
using calnera.eveviewer.preferences;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Central service for all render-related operations in the 4D Viewer.
    /// 
    /// This service encapsulates all direct interactions with <see cref="EveModel.RenderSettings"/>
    /// and coordinates the proper notification of model changes through <see cref="ServiceBase.NotifyRenderModelChanged"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Responsibilities:</b>
    /// </para>
    /// <list type="bullet">
    /// <item>Measurebox configuration (visibility, grid, scale, opacity)</item>
    /// <item>Orientation cross configuration</item>
    /// <item>Zoom-to-cursor and momentum mode settings</item>
    /// <item>Camera manipulation (position, orientation, FOV)</item>
    /// <item>Render mode and volumetric enhancement settings</item>
    /// <item>Center-of-rotation management</item>
    /// <item>Smart resolution calculation</item>
    /// </list>
    /// 
    /// <para>
    /// <b>Usage by other services:</b>
    /// </para>
    /// <list type="bullet">
    /// <item><see cref="SceneStateService"/> handles lighting and volume material rendering settings</item>
    /// <item><see cref="UIService"/> manages the single <see cref="UIImage"/> object pool on the model</item>
    /// </list>
    /// </remarks>
    internal class RenderService : ServiceBase
    {
        /// <summary>
        /// All state is read through EveModel on each call, so a service built before a model is
        /// loaded picks up the model once it exists.
        /// </summary>
        public RenderService(EveViewerModel viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// Gets whether the render settings are properly initialized.
        /// </summary>
        public bool HasActiveData => EveModel?.RenderSettings?.HasData ?? false;

        #region Measurebox Operations

        /// <summary>
        /// Sets the visibility of the measure box.
        /// </summary>
        /// <param name="visible">True to show measure box, false to hide.</param>
        public void SetMeasureboxVisible(bool visible)
        {
            // A null model means nothing is loaded yet; the setting is dropped rather than stored
            // for later.
            if (EveModel == null) return;

            EveModel.RenderSettings.UI.ShowMeasurebox = visible;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Sets individual measurebox visual properties while preserving unspecified values.
        /// </summary>
        /// <param name="isGridVisible">Grid visibility, or null to preserve current value.</param>
        /// <param name="isScaleVisible">Scale visibility, or null to preserve current value.</param>
        /// <param name="isTextVisible">Scale info text visibility, or null to preserve current value.</param>
        public void SetMeasureboxProperties(bool? isGridVisible = null,
                                            bool? isScaleVisible = null,
                                            bool? isTextVisible = null)
        {
            // MeasureboxSetup is rebuilt whole rather than edited in place, so every field must be
            // copied over; a field added later that is left out of the initializer is reset to its
            // default.
            var current = EveModel.RenderSettings.UI.MeasureboxSetup;
            var newSetup = new MeasureboxSetup
            {
                ShowGrid = isGridVisible ?? current.ShowGrid,
                ShowScale = isScaleVisible ?? current.ShowScale,
                ShowScaleInfo = isTextVisible ?? current.ShowScaleInfo,
                MeasureBoxOpacity = current.MeasureBoxOpacity
            };

            EveModel.RenderSettings.UI.MeasureboxSetup = newSetup;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        #endregion

        #region Orientation Cross Operations

        /// <summary>
        /// Sets the visibility of the orientation cross.
        /// </summary>
        /// <param name="visible">True to show orientation cross, false to hide.</param>
        public void SetOrientationCrossVisible(bool visible)
        {
            if (EveModel == null) return;

            EveModel.RenderSettings.UI.ShowOrientationCross = visible;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Sets whether the orientation cross is rendered on the axes directly.
        /// </summary>
        /// <param name="onAxis">True to render on axes, false to render inside measure box.</param>
        public void SetOrientationCrossOnBox(bool onAxis)
        {
            // Unlike the other setters there is no null-model guard, so calling this before a
            // model is loaded throws.
            EveModel.RenderSettings.UI.RenderOrientationCrossOnAxes = onAxis;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        #endregion

        #region Zoom and Navigation Operations

        /// <summary>
        /// Enables or disables zoom-to-cursor mode.
        /// </summary>
        /// <param name="enabled">True to enable zoom-to-cursor, false to disable.</param>
        public void SetZoomToCursorEnabled(bool enabled)
        {
            if (EveModel == null) return;

            EveModel.RenderSettings.UI.IsFocusZoomingEnabled = enabled;
            // The marker shows only when zoom-to-cursor is on and the preference allows it; e.g.
            // enabled=true with ShowCorIndicator=false hides it.
            EveModel.RenderSettings.UI.ShowOrientationMarker = enabled && EvePreferences.ShowCorIndicator;
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Enables or disables momentum mode (inertia-based navigation).
        /// </summary>
        /// <param name="enabled">True to enable momentum mode, false to disable.</param>
        public void SetMomentumModeEnabled(bool enabled)
        {
            if (EveModel == null) return;

            EveModel.RenderSettings.UI.EnableMomentumMode = enabled;

            // Turning momentum off while the view is still coasting must stop the motion and close
            // the interactive operation it started, or the view keeps drifting and stays in
            // interactive mode.
            if (!enabled && EveModel.RenderSettings.MomentumModeActive)
            {
                EveModel.RenderSettings.resetMomentum();
                EveModel.EndInteractiveOperation();
            }

            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Calculates the optimal resolution for the current viewport and data.
        /// </summary>
        /// <returns>Optimal resolution as Vector3.</returns>
        public Vector3 CalculateSmartResolution()
        {
            // Both services are optional; with either missing, or no model, the result is
            // Vector3.Zero and callers must treat zero as "no resolution".
            var uiService = m_viewerModel.GetService<UIService>();
            var dataService = m_viewerModel.GetService<DataService>();

            if (uiService == null || dataService == null || EveModel == null)
            {
                return Vector3.Zero;
            }

            Size renderSize = uiService.GetClientSize();
            Vector3 relativePixelSize = dataService.GetRelativePixelsize();

            // Only the first volume source is used, so this throws when the model holds no volume
            // sources.
            var resolution = EveController.CalculateSmartResolution(
                renderSize,
                m_viewerModel.RenderCamera,
                m_viewerModel.InternalModel.VolumeSources[0],
                relativePixelSize,
                1.0f);

            return new Vector3(resolution.X, resolution.Y, resolution.Z);
        }

        /// <summary>
        /// Projects a 3D render space coordinate to 2D image plane coordinates.
        /// </summary>
        /// <param name="renderspaceCoordinate">3D coordinate in render space.</param>
        /// <returns>2D coordinate on image plane.</returns>
        public PointF ProjectToImagePlane(Vector3 renderspaceCoordinate)
        {
            if (EveModel == null) return new PointF();

            return EveModel.RenderSettings.Camera.ProjectToImageplane(renderspaceCoordinate, EveModel.RenderSettings);
        }

        #endregion

        #region Camera Operations

        /// <summary>
        /// Sets the camera position and look-at target.
        /// </summary>
        /// <param name="position">New camera position, or null to keep current.</param>
        /// <param name="lookat">Camera look-at target, or null to keep current.</param>
        public void SetCamera(Vector3? position = null, Vector3? lookat = null)
        {
            // Camera properties are read, changed and written back as a whole; the setters in this
            // region raise no change notice, so a redraw depends on the camera or a later notice.
            var props = EveModel.RenderSettings.Camera.getCameraProperties();

            if (position.HasValue)
            {
                props.Position = new Vector3(position.Value.X, position.Value.Y, position.Value.Z);
            }

            if (lookat.HasValue)
            {
                // Front is the unit direction from the position to the target, using the new
                // position when both are given. A target equal to the position gives a zero-length
                // vector to normalize.
                props.Front = Vector3.Normalize(new Vector3(lookat.Value.X, lookat.Value.Y, lookat.Value.Z) - props.Position);
            }

            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Sets the camera up vector.
        /// </summary>
        /// <param name="v">New up vector.</param>
        public void SetCameraUp(Vector3 v)
        {
            // Only Up is replaced; Front and Right are not adjusted to stay perpendicular to it.
            var props = EveModel.RenderSettings.Camera.getCameraProperties();
            props.Up = new Vector3(v.X, v.Y, v.Z);
            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Sets the camera field of view angle.
        /// </summary>
        /// <param name="fov">Field of view in degrees.</param>
        internal void SetFov(float fov)
        {
            // The FOV, Z scaling, render mode and centre-of-rotation setters here change the model
            // without raising a change notice; the caller must trigger the redraw.
            EveModel.RenderSettings.Camera.Fov = fov;
        }

        /// <summary>
        /// Gets the current camera field of view angle.
        /// </summary>
        /// <returns>Field of view in degrees.</returns>
        internal float GetFov()
        {
            return EveModel.RenderSettings.Camera.Fov;
        }

        /// <summary>
        /// Sets the Z-axis scaling factor.
        /// </summary>
        /// <param name="zScale">New Z scaling factor.</param>
        internal void SetZScale(float zScale)
        {
            EveModel.RenderSettings.ZScaling = zScale;
        }

        /// <summary>
        /// Gets the current Z-axis scaling factor.
        /// </summary>
        /// <returns>Current Z scaling factor.</returns>
        internal float GetZScale()
        {
            return EveModel.RenderSettings.ZScaling;
        }

        /// <summary>
        /// Sets the camera right vector.
        /// </summary>
        /// <param name="v">New right vector.</param>
        public void SetCameraRight(Vector3 v)
        {
            var props = EveModel.RenderSettings.Camera.getCameraProperties();
            props.Right = new Vector3(v.X, v.Y, v.Z);
            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Gets the current camera state.
        /// </summary>
        /// <returns>Current camera properties.</returns>
        internal CameraProperties GetCameraState()
        {
            return EveModel.RenderSettings.Camera.getCameraProperties();
        }

        /// <summary>
        /// Sets the camera front vector.
        /// </summary>
        /// <param name="v">New front vector.</param>
        public void SetCameraFront(Vector3 v)
        {
            var props = EveModel.RenderSettings.Camera.getCameraProperties();
            props.Front = new Vector3(v.X, v.Y, v.Z);
            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Sets the model transform matrix.
        /// </summary>
        /// <param name="modelTransform">New 4x4 transform matrix.</param>
        internal void SetModelTransform(Matrix modelTransform)
        {
            var props = EveModel.RenderSettings.Camera.getCameraProperties();
            // The matrix is copied element by element into ModelRotation, so a full 4x4 transform,
            // translation row included, is stored in a field named for rotation.
            props.ModelRotation = new Matrix(modelTransform.M11, modelTransform.M12, modelTransform.M13, modelTransform.M14,
                                            modelTransform.M21, modelTransform.M22, modelTransform.M23, modelTransform.M24,
                                            modelTransform.M31, modelTransform.M32, modelTransform.M33, modelTransform.M34,
                                            modelTransform.M41, modelTransform.M42, modelTransform.M43, modelTransform.M44);
            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Sets the model center coordinates.
        /// </summary>
        /// <param name="modelCenter">New model center position.</param>
        internal void SetModelCenter(Vector3 modelCenter)
        {
            var props = EveModel.RenderSettings.Camera.getCameraProperties();
            props.ModelCenter = new Vector3(modelCenter.X, modelCenter.Y, modelCenter.Z);
            EveModel.RenderSettings.Camera.setCameraProperties(props);
        }

        /// <summary>
        /// Rotates the model around an arbitrary axis.
        /// </summary>
        /// <param name="axis">Rotation axis vector.</param>
        /// <param name="angle">Rotation angle in radians.</param>
        internal void RotateModel(Vector3 axis, float angle)
        {
            EveModel.RenderSettings.Camera.RotateModel(axis, angle);
            // Rotation is the only camera operation in this class that notifies, using the Camera
            // change kind rather than Rendering.
            NotifyRenderModelChanged(EveModelChanges.Camera);
        }

        #endregion

        #region Render Mode Operations

        /// <summary>
        /// Sets the render mode and volumetric enhancement mode.
        /// </summary>
        /// <param name="renderMode">The new render mode.</param>
        /// <param name="veMode">The new volumetric enhancement mode.</param>
        internal void SetRenderMode(RenderMode renderMode, VolumetricEnhancementMode veMode = VolumetricEnhancementMode.None)
        {
            // The enhancement mode defaults to None, so calling this with only a render mode
            // clears any enhancement that was set.
            m_viewerModel.InternalModel.RenderSettings.RenderMode = renderMode;
            m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = veMode;
        }

        /// <summary>
        /// Gets the current render mode.
        /// </summary>
        /// <returns>The current render mode.</returns>
        internal RenderMode GetRenderMode()
        {
            return m_viewerModel.InternalModel.RenderSettings.RenderMode;
        }

        /// <summary>
        /// Gets the current volumetric enhancement mode.
        /// </summary>
        /// <returns>The current volumetric enhancement mode.</returns>
        internal VolumetricEnhancementMode GetVolumetricEnhancementMode()
        {
            return m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode;
        }

        /// <summary>
        /// Starts an interactive operation (transformation).
        /// </summary>
        public void StartInteractiveOperation()
        {
            EveModel.StartInteractiveOperation();
        }

        /// <summary>
        /// Ends an interactive operation (transformation).
        /// </summary>
        public void EndInteractiveOperation()
        {
            EveModel.EndInteractiveOperation();
        }

        /// <summary>
        /// Converts UI render mode to model render mode.
        /// </summary>
        internal void SetRenderMode(viewer.RenderMode renderMode)
        {
            // Mip and Volumetric both clear enhancement; Transparency is Volumetric plus the
            // Transparency enhancement.
            switch (renderMode)
            {
                case viewer.RenderMode.Mip:
                    m_viewerModel.InternalModel.RenderSettings.RenderMode = calnera.eve.RenderMode.MAX;
                    m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
                    break;
                case viewer.RenderMode.Volumetric:
                    m_viewerModel.InternalModel.RenderSettings.RenderMode = calnera.eve.RenderMode.Volumetric;
                    m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.None;
                    break;
                case viewer.RenderMode.Transparency:
                    m_viewerModel.InternalModel.RenderSettings.RenderMode = calnera.eve.RenderMode.Volumetric;
                    m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode = VolumetricEnhancementMode.Transparency;
                    break;
                default:
                    // Any other UI mode maps to Slice and leaves the enhancement mode unchanged
                    // from before.
                    m_viewerModel.InternalModel.RenderSettings.RenderMode = calnera.eve.RenderMode.Slice;
                    break;
            }
        }

        #endregion

        #region Center-of-Rotation (COR) Operations

        /// <summary>
        /// Sets a custom center of rotation.
        /// </summary>
        /// <param name="cor">The new center of rotation position.</param>
        internal void SetCenterOfRotation(Vector3 cor)
        {
            EveModel.RenderSettings.Camera.CenterOfRotation = cor;
        }

        /// <summary>
        /// Resets the center of rotation to the default volume origin.
        /// </summary>
        internal void ResetCenterOfRotation()
        {
            // The origin is recomputed from the current volume each time rather than cached.
            EveModel.RenderSettings.Camera.CenterOfRotation = EveModel.RenderSettings.Camera.CalculateVolumeOrigin();
        }

        /// <summary>
        /// Updates the COR marker position from the current center of rotation.
        /// </summary>
        internal void UpdateCorMaker()
        {
            m_viewerModel.EveCore.InteractorProps.UpdateFocusMarkerFromCor();
        }

        /// <summary>
        /// Enables or disables slice handle interaction.
        /// </summary>
        internal void SetSliceHandleInteractionEnabled(bool enabled)
        {
            m_viewerModel.EveCore.SlicesInteractor.IsHandleInteractionEnabled = enabled;
        }

        #endregion
    }
}
