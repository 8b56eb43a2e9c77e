/*
 * Keeps a camera panel in two-way sync with the camera of the current 3D viewer. SetViewerContext
 * subscribes to the context's events. When the viewer type changes, the panel is enabled for a 3D
 * view model and zeroed otherwise. Position3DChanged reads the viewer camera and pushes model
 * rotation, camera orientation and position into CameraInputViewModel and the sphericalSlider.
 * Edits in the view model and drags on the slider flow the other way: helper methods build a new
 * CameraProperties from an existing one, and UpdateCamera assigns it to the view model. Slider
 * drags rely on the m_camera and m_cubeRotation snapshot taken at RotationStarted, so each drag
 * event rotates that snapshot rather than the result of the previous event.
 */
using System;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using calnera.browser.CameraXYZ;
using calnera.browser.interop;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;
using Microsoft.Extensions.Logging;
using RotationEventArgs = calnera.browser.CameraXYZ.RotationEventArgs;
using Vector3 = System.Numerics.Vector3;
using Quaternion = System.Windows.Media.Media3D.Quaternion;
using calnera.browser.Utils;

namespace calnera.browser.CameraPanel
{
    /// <summary>
    /// Interaction logic for CameraControl.xaml
    /// </summary>
    public partial class CameraControl
    {
        // Cached camera properties
        CameraProperties m_camera;
        /// <summary>
        /// Cube rotation of the slider captured at drag start and end; in axis-aligned mode each
        /// drag step composes its relative rotation onto this value.
        /// </summary>
        Quaternion m_cubeRotation;
        /// <summary>
        /// Stays null until SetViewerContext receives a context; every handler reaches the view
        /// model through it and returns early unless that view model is IViewModel3d.
        /// </summary>
        private ViewerContext m_viewerContext;
        public CameraControl()
        {
            // The view model must exist before InitializeComponent so XAML bindings find it, and
            // before Init subscribes to its PropertyChanged.
            CameraInputViewModel = new CameraInputViewModel();
            // Bindings in the XAML resolve against this control, for example CameraInputViewModel.
            DataContext = this;
            InitializeComponent();
            Background = SystemColors.ControlBrush;
            Init();
        }

        /// <summary>
        /// Init
        /// </summary>
        private void Init()
        {
            // Routes every edit made in the panel's fields to the viewer camera.
            CameraInputViewModel.PropertyChanged += CameraInputViewModel_PropertyChanged;
        }

        /// <summary>
        /// OnViewerTypeChanged
        /// </summary>
        private void OnViewerTypeChanged(object sender, EventArgs e)
        {
            // With no context, viewModel is null and the else branch disables the panel.
            var viewModel = m_viewerContext?.getViewModel();
            var viewModel3D = viewModel as IViewModel3d;
            if (viewModel3D != null)
            {
                IsEnabled = true;
                CameraInputViewModel.ToolEnabled = true;
                // Fills the fields from the current camera right away instead of waiting for the
                // next camera event.
                Position3DChanged(viewModel, EventArgs.Empty);
            }
            else
            {
                // While the view model is not 3D, the property-changed handler returns early, so
                // zeroing these fields never reaches a camera.
                IsEnabled = false;
                CameraInputViewModel.ToolEnabled = false;
                CameraInputViewModel.ModelRotationX = 0;
                CameraInputViewModel.ModelRotationY = 0;
                CameraInputViewModel.ModelRotationZ = 0;
                CameraInputViewModel.CameraOrientationX = 0;
                CameraInputViewModel.CameraOrientationY = 0;
                CameraInputViewModel.CameraOrientationZ = 0;
                CameraInputViewModel.CameraPositionX = 0;
                CameraInputViewModel.CameraPositionY = 0;
                CameraInputViewModel.CameraPositionZ = 0;
            }
        }

        /// <summary>
        /// ViewModel property
        /// </summary>
        public CameraInputViewModel CameraInputViewModel { get; }

        /// <summary>
        /// SetViewerContext
        /// </summary>
        /// <param name="context"></param>
        internal void SetViewerContext(ViewerContext context)
        {
            // Handlers are detached from the previous context first, so the control never listens
            // to two contexts at once.
            if (m_viewerContext != null)
            {
                m_viewerContext.Position3DChanged -= Position3DChanged;
                m_viewerContext.ViewerTypeChanged -= OnViewerTypeChanged;
            }

            // A null context only detaches the handlers; m_viewerContext keeps its previous value.
            if (context != null)
            {
                m_viewerContext = context;
                m_viewerContext.Position3DChanged += Position3DChanged;
                m_viewerContext.ViewerTypeChanged += OnViewerTypeChanged;
            }

            // Refreshes the enabled state and the field values for the new context immediately.
            OnViewerTypeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Try to update the viewmodel when e.g. the view orientation was changed by the panel itself.
        /// </summary>
        private void Position3DChanged(ViewModel sender, EventArgs e)
        {
            if (sender is not IViewModel3d viewModel3d)
            {
                return;
            }

            // The camera's model transform, in System.Numerics form.
            var viewMatrix = MatrixOperations.ConvertFromInteropMatrix(viewModel3d.Camera.ModelTransform);
            var up = new Vector3(viewModel3d.Camera.Up.X, viewModel3d.Camera.Up.Y, viewModel3d.Camera.Up.Z);
            var right = new Vector3(viewModel3d.Camera.Right.X, viewModel3d.Camera.Right.Y, viewModel3d.Camera.Right.Z);
            var front = new Vector3(viewModel3d.Camera.Front.X, viewModel3d.Camera.Front.Y, viewModel3d.Camera.Front.Z);

            var center = new Vector3(0.0f);
            // The eye sits two units from the origin, opposite to the camera's front, so the view
            // matrix built from it looks at the origin with the camera's up vector.
            var eye = new Vector3(-front.X * 2.0f, -front.Y * 2.0f, -front.Z * 2.0f);

            // The negated volume origin becomes a translation that moves the volume back onto the
            // origin.
            var volumeOrigin = MatrixOperations.CalculateVolumeOrigin(viewMatrix) * -1;
            var cameraModelMatrix = MatrixOperations.GenerateViewMatrix(eye, center, up);
            var volumeModelMatrix = MatrixOperations.GenerateTranslationMatrix(volumeOrigin);
            var intermediateMatrix = cameraModelMatrix * viewMatrix * volumeModelMatrix;

            // Update cube rotation angle (global/relative)
            if (!CameraInputViewModel.UseAxisAlignedMode)
            {
                // Only in free mode does the cube follow the view; in axis-aligned mode the slider
                // drag sets the cube rotation instead.
                var cubeRotation = ComputeCubeRotation();
                // Rebuilding the quaternion from its own axis and angle gives a unit quaternion.
                sphericalSlider.SetCubeRotation(new Quaternion(cubeRotation.Axis, cubeRotation.Angle), false);
            }

            // Update RotationAngle

            var rotation = System.Numerics.Quaternion.CreateFromRotationMatrix(viewMatrix);
            // Rotations that contain NaN or infinity are not pushed, so the fields keep their
            // previous values.
            if (!rotation.HasNaNOrInfinityValue())
            {
                CameraInputViewModel.ModelRotation = new System.Numerics.Quaternion(rotation.X, rotation.Y, rotation.Z, rotation.W);
            }

            // Update Orientation
            var orientation = System.Numerics.Quaternion.CreateFromRotationMatrix(cameraModelMatrix);
            if (!orientation.HasNaNOrInfinityValue())
            {
                CameraInputViewModel.CameraOrientation = orientation;                
                // The view model receives the orientation unchanged, while the slider receives it
                // with the Z component negated.
                sphericalSlider.SetCameraOrientation(new Quaternion(orientation.X, orientation.Y, -orientation.Z, orientation.W));
            }

            // Update Position
            if (!new Vector3(viewModel3d.Camera.Position.X, viewModel3d.Camera.Position.Y, viewModel3d.Camera.Position.Z).HasNaNOrInfinityValue())
            {
                // The camera position is copied as is, provided none of its components is NaN or
                // infinite.
                CameraInputViewModel.CameraPosition = new Vector3(viewModel3d.Camera.Position.X, viewModel3d.Camera.Position.Y, viewModel3d.Camera.Position.Z);
            }
        }

        /// <summary>
        /// Uses the same matrix chain as Position3DChanged and returns the rotation of the combined
        /// matrix with W negated. For a unit quaternion this is the inverse rotation: 90° about Z,
        /// (0, 0, 0.707, 0.707), becomes (0, 0, 0.707, -0.707), which is -90° about Z. Outside a 3D
        /// view it returns a default quaternion.
        /// </summary>
        private Quaternion ComputeCubeRotation()
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return new Quaternion();
            }
            var viewMatrix = MatrixOperations.ConvertFromInteropMatrix(viewModel3D.Camera.ModelTransform);
            var up = new Vector3(viewModel3D.Camera.Up.X, viewModel3D.Camera.Up.Y, viewModel3D.Camera.Up.Z);
            var right = new Vector3(viewModel3D.Camera.Right.X, viewModel3D.Camera.Right.Y, viewModel3D.Camera.Right.Z);
            var front = new Vector3(viewModel3D.Camera.Front.X, viewModel3D.Camera.Front.Y, viewModel3D.Camera.Front.Z);

            var center = new Vector3(0.0f);
            var eye = new Vector3(-front.X * 2.0f, -front.Y * 2.0f, -front.Z * 2.0f);

            var volumeOrigin = MatrixOperations.CalculateVolumeOrigin(viewMatrix) * -1;
            var cameraModelMatrix = MatrixOperations.GenerateViewMatrix(eye, center, up);
            var volumeModelMatrix = MatrixOperations.GenerateTranslationMatrix(volumeOrigin);

            var partialOrentation = System.Numerics.Quaternion.CreateFromRotationMatrix(cameraModelMatrix * viewMatrix * volumeModelMatrix);
            return new Quaternion(partialOrentation.X, partialOrentation.Y, partialOrentation.Z, -partialOrentation.W);
        }

        /// <summary>
        /// SphericalSlider_RotationChanged
        /// </summary>
        private void SphericalSlider_RotationChanged(object sender, EventArgs e)
        {
            // PartialRotationAngle is in degrees; it goes through GetRadian wherever a
            // System.Numerics quaternion is built.
            RotationEventArgs args = e as RotationEventArgs;

            if (m_viewerContext?.getViewModel() is not IViewModel3d)
            {
                return;
            }

            // Only the ModelRotation and CameraOrientation modes react to the slider; any other
            // mode ignores the drag.
            switch (CameraInputViewModel.SelectedInteractionMode)
            {
                case InteractionMode.ModelRotation:
                    UpdateCamera(RotateModel(args));
                    // In axis-aligned mode the cube turns by the drag's partial rotation about the
                    // event axis, composed onto the cube rotation saved at drag start. The second
                    // argument is false here, as it is in Position3DChanged.
                    if (CameraInputViewModel.UseAxisAlignedMode)
                    {
                        // Update the cube rotation (calnera privat spec) but dont handle event updates...
                        var relativeCubeRotation = new Quaternion(new Vector3D(args.RotationAxis.X, args.RotationAxis.Y, args.RotationAxis.Z), args.PartialRotationAngle);
                        if (!relativeCubeRotation.HasNaNOrInfinityValue())
                        {
                            sphericalSlider.SetCubeRotation(m_cubeRotation * relativeCubeRotation, false);
                        }

                    }
                    break;
                case InteractionMode.CameraOrientation:
                    UpdateCamera(RotateCamera(args));
                    break;
            }
        }

        /// <summary>
        /// CameraInputViewModel_PropertyChanged
        /// </summary>
        private void CameraInputViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return;
            }

            // This camera is adjusted below before it is passed to the helpers, which build new
            // CameraProperties from it.
            CameraProperties camera = viewModel3D.Camera;

            switch (e.PropertyName)
            {
            case nameof(CameraInputViewModel.ModelRotation):
                    /*  Update of model rotation:
                        The model rotation is expressed toward the world coordinate system. Setting the model matrix
                        to identity make sure that camera orientation and position are not influenced by an already
                        existing model transform.
                    */
                    camera.ModelTransform = MatrixOperations.ConvertToInteropMatrix(System.Numerics.Matrix4x4.Identity);
                    // Because the transform was just reset to identity, ModelRotation acts as an
                    // absolute rotation, not as an increment.
                    UpdateCamera(RotateModel(CameraInputViewModel.ModelRotation, camera));
                break;
                case nameof(CameraInputViewModel.CameraOrientation):


                    // The axes are reset to the standard frame (front along -Z) so that
                    // CameraOrientation is applied as an absolute orientation instead of being
                    // added to the current one.
                    camera.Right = new calnera.browser.interop.Vector3(1, 0, 0);
                    camera.Up = new calnera.browser.interop.Vector3(0, 1, 0);
                    camera.Front = new calnera.browser.interop.Vector3(0, 0, -1);

                    UpdateCamera(RotateCamera(CameraInputViewModel.CameraOrientation, camera));
                    break;
                case nameof(CameraInputViewModel.CameraPosition):
                    // Moves the camera while keeping its current axes; LookAt is recomputed along
                    // the current front.
                    UpdateCamera(TranslateCameraTo(CameraInputViewModel.CameraPosition, camera));
                    break;
                // A change notification whose name is "CameraInputViewModel" rebuilds the whole
                // camera from the three stored values, starting from the standard frame with an
                // identity model transform.
                case nameof(CameraInputViewModel):
                    {
                        // Reset the View to the standard coordinate system.

                        // Reset ViewMatrix
                        camera.Right = new calnera.browser.interop.Vector3(1, 0, 0);
                        camera.Up = new calnera.browser.interop.Vector3(0, 1, 0);
                        camera.Front = new calnera.browser.interop.Vector3(0, 0, -1);
                        camera.ModelTransform = MatrixOperations.ConvertToInteropMatrix(System.Numerics.Matrix4x4.Identity);

                        var cameraOrientation = RotateCamera(CameraInputViewModel.CameraOrientation, camera);
                        var cameraPosition = TranslateCameraTo(CameraInputViewModel.CameraPosition, cameraOrientation);
                        var modelOrientation = RotateModel(CameraInputViewModel.ModelRotation, camera);

                        // Each part comes from its own helper; the position is placed on the oriented
                        // camera so LookAt matches both, and no one change overrides another.
                        var newCamera = new CameraProperties
                        {
                            FOV = camera.FOV,
                            Front = cameraOrientation.Front,
                            Up = cameraOrientation.Up,
                            Right = cameraOrientation.Right,
                            LookAt = cameraPosition.LookAt,
                            ModelCenter = modelOrientation.ModelCenter,
                            ModelTransform = modelOrientation.ModelTransform,
                            Position = cameraPosition.Position
                        };
                        UpdateCamera(newCamera);
                    }
                    break;
                // Both the mode switch and the axis selection reposition the cube. The true
                // argument is passed on every call in this case.
                case nameof(CameraInputViewModel.UseAxisAlignedMode):
                case nameof(CameraInputViewModel.SelectedRelativeAxis):
                    if (CameraInputViewModel.UseAxisAlignedMode)
                    {
                        // Axis-aligned mode starts from an unrotated cube, offset by 0.1 along the
                        // selected axis. X gives (0.1, 0, 0), Y gives (0, 0.1, 0), and Z or any
                        // other value gives the origin.
                        sphericalSlider.SetCubeRotation(Quaternion.Identity, true);

                        switch (CameraInputViewModel.SelectedRelativeAxis)
                        {
                            case Axis.X:
                                sphericalSlider.SetCubePosition(new Vector3D(0.1, 0, 0), true);
                                break;
                            case Axis.Y:
                                sphericalSlider.SetCubePosition(new Vector3D(0, 0.1, 0), true);
                                break; 
                            case Axis.Z:
                            default:
                                sphericalSlider.SetCubePosition(new Vector3D(0, 0, 0), true);
                                break;
                        };
                    }
                    else
                    {
                        // Free mode makes the cube follow the current view and re-centres it. The
                        // update is skipped when the computed rotation contains NaN or infinity.
                        var cubeRotation = ComputeCubeRotation();
                        if (!cubeRotation.HasNaNOrInfinityValue())
                        {
                            sphericalSlider.SetCubeRotation(new Quaternion(cubeRotation.Axis, cubeRotation.Angle), true);
                            sphericalSlider.SetCubePosition(new Vector3D(0, 0, 0), true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// TranslateCameraTo
        /// </summary>
        private CameraProperties TranslateCameraTo(Vector3 newPosition, CameraProperties camera)
        {
            // The empty result is not applied, because UpdateCamera returns under the same
            // condition.
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return new CameraProperties();
            }

            // When the new camera position = (0,0,0), it is impossible to determine
            // the direction of camera's LookAt. To workaround this problem we shift the
            // position alittle bit.

            if (newPosition == Vector3.Zero)
            {
                newPosition = new Vector3(0.001f, 0, 0);
            }

            // Only Position and LookAt change; the axes, model transform and FOV are copied from
            // the given camera.
            var newLookAt = ComputeLookAt(newPosition, new Vector3(camera.Front.X, camera.Front.Y, camera.Front.Z));

            return new CameraProperties {
                Front = camera.Front,
                ModelCenter = camera.ModelCenter,
                ModelTransform = camera.ModelTransform,
                Position = new calnera.browser.interop.Vector3(newPosition.X, newPosition.Y, newPosition.Z),
                LookAt = new calnera.browser.interop.Vector3(newLookAt.X, newLookAt.Y, newLookAt.Z),
                Right = camera.Right,
                Up = camera.Up,
                FOV = camera.FOV
            };
        }

        /// <summary>
        /// ComputeLookAt
        /// </summary>
        private static Vector3 ComputeLookAt(Vector3 position, Vector3 front)
        {
            // LookAt lies two units from position along the normalized front. For position (1, 0,
            // 0) and front (0, 0, -5) the result is (1, 0, -2). A zero front normalizes to NaN
            // components.
            return position + 2.0f * Vector3.Normalize(new Vector3(front.X, front.Y, front.Z));
        }

        /// <summary>
        /// Chooses the snapshot camera's Right, Up or Front axis for an X, Y or other event,
        /// converts the degrees to radians, and rotates the drag-start snapshot.
        /// </summary>
        private CameraProperties RotateCamera(RotationEventArgs args)
        {
            Vector3 rotationAxis;
            var rotationRad = args.PartialRotationAngle;
            if (args.AxisType == RotationEventArgs.RotationAxisType.X)
            {
                rotationAxis = new Vector3(m_camera.Right.X, m_camera.Right.Y, m_camera.Right.Z);
            }
            else if (args.AxisType == RotationEventArgs.RotationAxisType.Y)
            {
                rotationAxis = new Vector3(m_camera.Up.X, m_camera.Up.Y, m_camera.Up.Z);
            }
            else
            {
                rotationAxis = new Vector3(m_camera.Front.X, m_camera.Front.Y, m_camera.Front.Z);
            }
            var rotation = System.Numerics.Quaternion.CreateFromAxisAngle(rotationAxis, GetRadian(rotationRad));
            return RotateCamera(rotation, m_camera);
        }

        /// <summary>
        /// Rotates Up, Front and Right by the quaternion while keeping Position, then places LookAt
        /// two units along the new front. Example: 90° about (0, 1, 0) turns front (0, 0, -1) into
        /// (-1, 0, 0) and right (1, 0, 0) into (0, 0, -1). With position (0, 0, 5), LookAt becomes
        /// (-2, 0, 5).
        /// </summary>
        private  CameraProperties RotateCamera(System.Numerics.Quaternion rotation, CameraProperties camera)
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return new CameraProperties();
            }


            var oldUp = new Vector3(camera.Up.X, camera.Up.Y, camera.Up.Z);
            var oldFront = new Vector3(camera.Front.X, camera.Front.Y, camera.Front.Z);
            var oldRight = new Vector3(camera.Right.X, camera.Right.Y, camera.Right.Z);


            var newUp = Vector3.Transform(oldUp, rotation);
            var newFront = Vector3.Transform(oldFront, rotation); // front is orthogonal to the center point, no translation needed. Only the rotation matrix will be needed to update the camera position
            var newRight = Vector3.Transform(oldRight, rotation);
            var newLookAt = ComputeLookAt(new Vector3(camera.Position.X, camera.Position.Y, camera.Position.Z), newFront);

            return new CameraProperties {
                    Front =  new calnera.browser.interop.Vector3(newFront.X, newFront.Y, newFront.Z),
                    ModelCenter = camera.ModelCenter,
                    ModelTransform = camera.ModelTransform,
                    Position = camera.Position,
                    LookAt = new calnera.browser.interop.Vector3(newLookAt.X, newLookAt.Y, newLookAt.Z),
                    Right = new calnera.browser.interop.Vector3(newRight.X, newRight.Y, newRight.Z),
                    Up= new calnera.browser.interop.Vector3(newUp.X, newUp.Y, newUp.Z),
                    FOV = camera.FOV
            };
        }

        /// <summary>
        /// Changes only ModelTransform, by applying the inverse of the given rotation to it. Every
        /// other camera value is copied unchanged.
        /// </summary>
        private CameraProperties RotateModel(System.Numerics.Quaternion rotation, CameraProperties camera)
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return new CameraProperties();
            }

            var oldMatrix = MatrixOperations.ConvertFromInteropMatrix(camera.ModelTransform);
            var newMatrix = new System.Numerics.Matrix4x4();
            if (CameraInputViewModel.UseAxisAlignedMode)
            {
                // In axis-aligned mode the inverse rotation is applied directly to the converted
                // matrix. In free mode, transposing before and after makes the rotation act from
                // the other side of the matrix.
                newMatrix = System.Numerics.Matrix4x4.Transform(oldMatrix, System.Numerics.Quaternion.Inverse(rotation));
            }
            else
            {
                // Transpose the model transform due to the roworder/columnorder missmatch between
                // .net and mscore.
                newMatrix = System.Numerics.Matrix4x4.Transpose(System.Numerics.Matrix4x4.Transform(System.Numerics.Matrix4x4.Transpose(oldMatrix), System.Numerics.Quaternion.Inverse(rotation)));
            }

            return new CameraProperties {
                    Front = camera.Front,
                    ModelCenter = camera.ModelCenter,
                    ModelTransform = MatrixOperations.ConvertToInteropMatrix(newMatrix),
                    LookAt = camera.LookAt,
                    Position = camera.Position,
                    Right = camera.Right,
                    Up =camera.Up,
                    FOV = camera.FOV
            };
        }

        /// <summary>
        /// RotateModel
        /// </summary>
        private CameraProperties RotateModel(RotationEventArgs args)
        {
            // Picks the rotation axis for the drag and delegates to RotateModel with the inverse
            // rotation. That method inverts again, so the two inversions cancel and the model
            // transform is turned by the rotation built here, starting from the drag-start
            // snapshot.
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return new CameraProperties();
            }

            // If AxisAligned mode is active, set rotation axis to world coordinate systems x and y axis.
            Vector3 rotationAxis;
            var rotationRad = args.PartialRotationAngle;
            if (args.AxisType == RotationEventArgs.RotationAxisType.X)
            {
                // World X, Y and Z are used in axis-aligned mode, and the snapshot camera's Right,
                // Up and Front otherwise.
                if (CameraInputViewModel.UseAxisAlignedMode)
                {
                    rotationAxis = new Vector3(1.0f, 0.0f, 0.0f);
                }
                else
                {
                    rotationAxis = new Vector3(m_camera.Right.X, m_camera.Right.Y, m_camera.Right.Z);
                }
            }
            else if (args.AxisType == RotationEventArgs.RotationAxisType.Y)
            {
                if (CameraInputViewModel.UseAxisAlignedMode)
                {
                    rotationAxis = new Vector3(0.0f, 1.0f, 0.0f);
                }
                else
                {
                    rotationAxis = new Vector3(m_camera.Up.X, m_camera.Up.Y, m_camera.Up.Z);
                }                
            }
            else
            {
                if (CameraInputViewModel.UseAxisAlignedMode)
                {
                    rotationAxis = new Vector3(0.0f, 0.0f, 1.0f);
                    rotationRad *= -1;
                }
                else
                {
                    rotationAxis = new Vector3(m_camera.Front.X, m_camera.Front.Y, m_camera.Front.Z);
                }
                rotationRad *= -1;
            }
            var rotation = System.Numerics.Quaternion.CreateFromAxisAngle(rotationAxis, GetRadian(rotationRad));

            return RotateModel(System.Numerics.Quaternion.Inverse(rotation), m_camera);
        }

        /// <summary>
        /// UpdateCamera
        /// </summary>
        private void UpdateCamera(CameraProperties newCamera)
        {
            // Replaces the viewer's camera as a whole; it does nothing when the current view model
            // is not 3D.
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return;
            }
            viewModel3D.Camera = newCamera;
        }

        /// <summary>
        /// GetRadian
        /// </summary>
        /// <param name="angle">The angle in degree</param>
        /// <returns>The angle in radian</returns>
        private float GetRadian(double angle)
        {
            // Example: 90 becomes π/2, about 1.5708, narrowed to float.
            return (float)(angle * Math.PI / 180.0);
        }

        /// <summary>
        /// SphericalSlider_RotationStarted
        /// </summary>
        private void SphericalSlider_RotationStarted(object sender, EventArgs e)
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return;
            }

            // Snapshots the camera and the cube rotation, which every RotationChanged event of
            // this drag uses as its base. StartInteractiveOperation is paired with
            // EndInteractiveOperation in RotationEnded.
            m_camera = viewModel3D.Camera;
            m_cubeRotation = sphericalSlider.GetCubeRotation();

            viewModel3D.StartInteractiveOperation();
        }

        /// <summary>
        /// SphericalSlider_RotationEnded
        /// </summary>
        private void SphericalSlider_RotationEnded(object sender, EventArgs e)
        {
            if (m_viewerContext?.getViewModel() is not IViewModel3d viewModel3D)
            {
                return;
            }

            // Refreshes the snapshot to the result of the drag before ending the interactive
            // operation.
            m_camera = viewModel3D.Camera;
            m_cubeRotation = sphericalSlider.GetCubeRotation();

            viewModel3D.EndInteractiveOperation();
        }

        /// <summary>
        /// TextBox_KeyDown
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var txt = (TextBox)sender;
                DependencyProperty prop = TextBox.TextProperty;
                BindingExpression binding = BindingOperations.GetBindingExpression(txt, prop);
                // Enter writes the typed text to the bound source at once, which triggers the
                // property-changed handler for that value. A text box without a binding on Text
                // does nothing.
                binding?.UpdateSource();
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
            // Selects the whole text on focus so that typing replaces it; marking the event
            // handled stops it from routing further.
            e.Handled = true;
        }
    }
}
