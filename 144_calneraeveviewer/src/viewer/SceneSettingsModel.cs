/*
 * Defines fixed camera presets and the model for scene overlay settings. CameraStates supplies
 * CameraProperties that share one camera placement at (0, 0, 2.25) looking along -Z and differ
 * only in the model rotation applied. SceneSettingsModel owns a Camera and toggles the measure
 * box, its grid, scale and text, and the orientation cross. When a RenderService is registered,
 * each setter stores its flag, writes it to EvePreferences and forwards it to the service. Reset
 * reloads the two public flags from preferences and resets the camera inside one notification
 * batch.
 */
using calnera.browser.interop;
using calnera.eve;
using calnera.eve.ImageDataService.Rendering;
using calnera.eveviewer.model;
using calnera.eveviewer.preferences;
using calnera.eveviewer.Services;
using SharpDX;
using System;
using System.Runtime.CompilerServices;
using CameraProperties = calnera.eve.CameraProperties;
using Vector3 = SharpDX.Vector3;
using Matrix = SharpDX.Matrix;

namespace calnera.eveviewer.viewer
{
    internal static class CameraStates
    {
        /// <summary>
        /// Built anew on every get by combining three rotations into one matrix. It reads
        /// DefaultProjectionFactor at that moment, so a later change to that field affects HomeView
        /// but not the readonly presets below.
        /// </summary>
        public static CameraProperties HomeView
        {
            get
            {
                Quaternion q1 = Quaternion.RotationYawPitchRoll(0, -1.5707963f, 0);
                Quaternion q2 = Quaternion.RotationYawPitchRoll(-0.7853981633974483f, 0, 0);
                Quaternion q3 = Quaternion.RotationYawPitchRoll(0, -0.2991992478843122f, 0);

                // Quaternion multiplication is not commutative, so reordering q1, q2 and q3
                // changes the resulting orientation.
                Matrix modelRotation = Matrix.RotationQuaternion(q1 * q2 * q3);

                var cameraProps = new CameraProperties
                {
                    Position = new Vector3(0, 0, 2.25f),
                    Up = new Vector3(0, 1, 0),
                    Front = new Vector3(0, 0, -1f),
                    Right = new Vector3(1, 0, 0),
                    ModelRotation = modelRotation,
                    ModelScale = 1.0f,
                    ModelLimitUpper = new Vector3(1.0f),
                    ProjectionFactor = DefaultProjectionFactor
                };
                return cameraProps;
            }
        }
        /// <summary>
        /// Static initializers run in declaration order, so this field must stay above the readonly
        /// presets that read it; declared below them, they would capture 0 instead of 0.45. The
        /// field is mutable, but those presets read it only once, at type initialization.
        /// </summary>
        public static float DefaultProjectionFactor = 0.45f;
        /// <summary>
        /// The model is turned by pi about the pitch axis; BottomView uses the identity rotation as
        /// its reference.
        /// </summary>
        public static readonly CameraProperties TopView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.RotationYawPitchRoll(0, (float)Math.PI, 0),
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
        public static readonly CameraProperties BottomView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.Identity,
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
        /// <summary>
        /// Front and back views pitch the model by minus and plus half pi respectively.
        /// </summary>
        public static readonly CameraProperties FrontView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.RotationYawPitchRoll(0, -(float)Math.PI / 2f, 0),
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
        public static readonly CameraProperties BackView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.RotationYawPitchRoll(0, (float)Math.PI / 2f, 0),
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
        /// <summary>
        /// Left and right views combine a half-pi roll with a yaw of minus or plus half pi.
        /// </summary>
        public static readonly CameraProperties LeftView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.RotationYawPitchRoll(-(float)Math.PI / 2f, 0, (float)Math.PI / 2f),
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
        public static readonly CameraProperties RightView = new()
        {
            Position = new Vector3(0, 0, 2.25f),
            Up = new Vector3(0, 1, 0),
            Front = new Vector3(0, 0, -1f),
            Right = new Vector3(1f, 0, 0),
            ModelRotation = Matrix.RotationYawPitchRoll((float)Math.PI / 2f, 0, (float)Math.PI / 2f),
            ModelScale = 1.0f,
            ModelLimitUpper = new Vector3(1.0f),
            ProjectionFactor = DefaultProjectionFactor
        };
    }
    internal class SceneSettingsModel : ModelBase
    {
        /// <summary>
        /// Backing flags for the overlay properties. Each setter assigns its flag before checking
        /// for a RenderService, so a flag can change without being persisted or sent.
        /// </summary>
        bool isOrientationCrossVisible, isOrientationCrossOnBox;
        bool isMeasureboxVisible;
        bool isBoxGridVisible;
        bool isBoxScaleVisible;
        bool isBoxTextVisible;

        public SceneSettingsModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // The Camera must exist before Reset runs, since Reset calls Camera.Reset.
            Camera = new Camera(serviceProvider);
            // Reset uses ModelBase's BeginUpdate/EndUpdate, which here only batch notifications
            // and do not suspend any service.
            Reset();
        }
        public Camera Camera { get; }

        public bool IsMeasureBoxVisible
        {
            get => isMeasureboxVisible;
            set
            {
                isMeasureboxVisible = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                // There is no equality check, so each assignment persists and pushes the value
                // again even when it is unchanged.
                EvePreferences.View.ShowMeasurebox = isMeasureboxVisible;
                renderService.SetMeasureboxVisible(isMeasureboxVisible);
                NotifyPropertyChanged();
            }
        }

        public bool IsOrientationCrossVisible
        {
            get => isOrientationCrossVisible;
            set
            {
                isOrientationCrossVisible = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.View.ShowOrientationCross = isOrientationCrossVisible;

                renderService.SetOrientationCrossVisible(isOrientationCrossVisible);
                NotifyPropertyChanged();
            }
        }

        bool BoxGridVisible
        {
            get => isBoxGridVisible;
            set
            {
                isBoxGridVisible = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.MeasureboxGrid = isBoxGridVisible;
                // Only the grid argument is filled and the scale and text positions receive null;
                // BoxScaleVisible and BoxTextVisible fill their own positions in the same way.
                renderService.SetMeasureboxProperties(isBoxGridVisible, null, null);
                NotifyPropertyChanged();
            }
        }
        bool BoxScaleVisible
        {
            get => isBoxScaleVisible;
            set
            {
                isBoxScaleVisible = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.MeasureboxScale = isBoxScaleVisible;
                renderService.SetMeasureboxProperties(null, isBoxScaleVisible, null);
                NotifyPropertyChanged();
            }
        }
        bool BoxTextVisible
        {
            get => isBoxTextVisible;
            set
            {
                isBoxTextVisible = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.MeasureboxText = isBoxTextVisible;
                renderService.SetMeasureboxProperties(null, null, isBoxTextVisible);
                NotifyPropertyChanged();
            }
        }
        bool OrientationCrossOnBox
        {
            get => isOrientationCrossOnBox;
            set
            {
                isOrientationCrossOnBox = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                // The preference uses an enum while the service takes the bool: true is saved as
                // AtAxis and false as Corner.
                EvePreferences.OrientationCrossPosition = isOrientationCrossOnBox
                    ? OrientationCrossPosition.AtAxis
                    : OrientationCrossPosition.Corner;

                renderService.SetOrientationCrossOnBox(isOrientationCrossOnBox);
                NotifyPropertyChanged();
            }
        }
        public override void Reset()
        {
            // Reloads only the orientation cross and measure box flags; the grid, scale, text and
            // cross-position flags are not touched here.
            BeginUpdate();

            IsOrientationCrossVisible = EvePreferences.View.ShowOrientationCross;
            IsMeasureBoxVisible = EvePreferences.View.ShowMeasurebox;

            // The camera is reset after the two flags and before the single aggregate notification
            // raised by EndUpdate.
            Camera.Reset();

            EndUpdate();
        }

    }
}
