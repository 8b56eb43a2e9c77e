/*
 * Backs a WPF camera panel. It holds camera orientation, camera position and model rotation as
 * editable per-axis values. It also derives visibility and enablement flags for the panel from the
 * selected interaction mode and option toggles. Each rotation is kept twice, as three degree
 * fields and as a quaternion: setting an axis in degrees rebuilds the quaternion from all three
 * angles, and setting a quaternion converts it back to degrees, so either side can drive the
 * other. Every setter raises PropertyChanged for its own name and for each derived property it
 * affects, which is how bound views stay in step.
 */
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

using static calnera.BrowserUI;

namespace calnera.browser.CameraPanel;

public class CameraInputViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Tolerance for the position setters: an incoming value that NearlyEqual judges equal to the
    /// current one within this amount is ignored, and no notification is raised.
    /// </summary>
    private const double NearlyEqualEpsilon = 0.009;

    /// <summary>
    /// Degree angles per axis, the values the panel edits directly; when a quaternion is built, X
    /// maps to roll, Y to pitch and Z to yaw.
    /// </summary>
    private double cameraOrientationX;
    private double cameraOrientationY;
    private double cameraOrientationZ;
    private double cameraPositionX;
    private double cameraPositionY;
    private double cameraPositionZ;
    private double modelRotationX;
    private double modelRotationY;
    private double modelRotationZ;

    /// <summary>
    /// Last quaternions assigned. The quaternion getters ignore these and rebuild from the degree
    /// fields, so these serve only as the previous value the quaternion setters compare against.
    /// </summary>
    private Quaternion cameraOrientation = Quaternion.Identity;
    private Quaternion modelRotation = Quaternion.Identity;

    private InteractionMode selectedInteractionMode;
    private Axis selctedRelativeAxis;
    private bool toolEnabled = true;
    private bool useAxisAlignedMode;
    private bool useExpertMode;

    private ICommand openRelativeInputDialog;

    /// <summary>
    /// Home and reset run viewer actions. The toggle flips UseExpertMode through its setter, so
    /// turning expert mode off also resets the interaction mode.
    /// </summary>
    public CameraInputViewModel()
    {
        HomeViewCommand = new RelayCommand(_ => ResetToHomeView());
        ToggleExpertModeCommand = new RelayCommand(_ => UseExpertMode = !UseExpertMode);
        ResetViewCommand = new RelayCommand(_ => ResetView());
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool UseAxisAlignedMode
    {
        get => useAxisAlignedMode;
        set
        {
            if (useAxisAlignedMode == value)
            {
                return;
            }

            useAxisAlignedMode = value;
            OnPropertyChanged();

            // The axis visibilities read this flag, so bound axis controls must be told to re-read
            // them.
            OnPropertyChanged(nameof(SelectedRelativeAxis));
            OnPropertyChanged(nameof(XAxisVisibility));
            OnPropertyChanged(nameof(YAxisVisibility));
            OnPropertyChanged(nameof(ZAxisVisibility));
        }
    }

    public InteractionMode SelectedInteractionMode
    {
        get => selectedInteractionMode;
        set
        {
            if (selectedInteractionMode == value)
            {
                return;
            }

            selectedInteractionMode = value;
            OnPropertyChanged();

            // ToolEnabled is listed because its getter also reads the interaction mode, not only
            // its own flag.
            OnPropertyChanged(nameof(CanRotate));
            OnPropertyChanged(nameof(CubeVisibility));
            OnPropertyChanged(nameof(CameraVisibility));
            OnPropertyChanged(nameof(ToolVisibility));
            OnPropertyChanged(nameof(AxisAlignmentOptionVisibility));
            OnPropertyChanged(nameof(ToolEnabled));
            OnPropertyChanged(nameof(XAxisVisibility));
            OnPropertyChanged(nameof(YAxisVisibility));
            OnPropertyChanged(nameof(ZAxisVisibility));
        }
    }

    public Axis SelectedRelativeAxis
    {
        get => selctedRelativeAxis;
        set
        {
            if (selctedRelativeAxis == value)
            {
                return;
            }

            selctedRelativeAxis = value;
            OnPropertyChanged();

            OnPropertyChanged(nameof(XAxisVisibility));
            OnPropertyChanged(nameof(YAxisVisibility));
            OnPropertyChanged(nameof(ZAxisVisibility));
        }
    }

    public bool CanRotate => ((SelectedInteractionMode == InteractionMode.CameraOrientation) || (SelectedInteractionMode == InteractionMode.ModelRotation));

    public Visibility CubeVisibility => SelectedInteractionMode switch
    {
        InteractionMode.ModelRotation => Visibility.Visible,
        _ => Visibility.Hidden
    };

    public Visibility CameraVisibility => SelectedInteractionMode == InteractionMode.CameraOrientation ? Visibility.Visible : Visibility.Hidden;

    public Visibility ToolVisibility => SelectedInteractionMode == InteractionMode.CameraPosition ? Visibility.Hidden : Visibility.Visible;

    /// <summary>
    /// Every axis is shown unless axis-aligned mode is on and the mode is ModelRotation. In that
    /// case only the axis equal to SelectedRelativeAxis is shown, so with Y selected, X and Z
    /// become Hidden.
    /// </summary>
    public Visibility XAxisVisibility
    {
        get
        {
            if (!UseAxisAlignedMode)
            {
                return Visibility.Visible;
            }

            if (SelectedInteractionMode != InteractionMode.ModelRotation)
            {
                return Visibility.Visible;
            }

            return SelectedRelativeAxis != Axis.X || !UseAxisAlignedMode ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public Visibility YAxisVisibility
    {
        get
        {
            if (!UseAxisAlignedMode)
            {
                return Visibility.Visible;
            }

            if (SelectedInteractionMode != InteractionMode.ModelRotation)
            {
                return Visibility.Visible;
            }

            return SelectedRelativeAxis != Axis.Y || !UseAxisAlignedMode ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public Visibility ZAxisVisibility
    {
        get
        {
            if (!UseAxisAlignedMode)
            {
                return Visibility.Visible;
            }

            if (SelectedInteractionMode != InteractionMode.ModelRotation)
            {
                return Visibility.Visible;
            }

            return SelectedRelativeAxis != Axis.Z || !UseAxisAlignedMode ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public bool ToolEnabled
    {
        // Reads false in CameraPosition mode whatever was stored, while the setter compares and
        // stores only the raw flag. Setting true in that mode therefore still reads back false.
        get => toolEnabled && SelectedInteractionMode != InteractionMode.CameraPosition;
        set
        {
            if (toolEnabled == value)
            {
                return;
            }

            toolEnabled = value;
            OnPropertyChanged();
        }
    }

    public Visibility AxisAlignmentOptionVisibility => SelectedInteractionMode switch
    {
        InteractionMode.ModelRotation => Visibility.Visible,
        _ => Visibility.Hidden
    };

    public Quaternion CameraOrientation
    {
        get
        {
            // Rebuilt from the three degree fields on every read. For example, X 0, Y 0, Z 90
            // becomes yaw π/2 with zero pitch and roll before FromEuler.
            EulerSet euler = new()
            {
                Yaw = GetRadian(CameraOrientationZ),
                Pitch = GetRadian(CameraOrientationY),
                Roll = GetRadian(CameraOrientationX)
            };

            return QuaternionEulerConverter.FromEuler(euler);
        }
        // The new value is stored before the comparison, so even a near-equal quaternion replaces
        // the old one. Only a change beyond 1e-05 recomputes the degree fields and notifies the
        // per-axis properties; no notification for CameraOrientation itself is raised here.
        set
        {
            Quaternion orientation = cameraOrientation;
            cameraOrientation = value;

            if (cameraOrientation.IsAlmostEqualTo(orientation, 1e-05))
            {
                return;
            }

            EulerSet euler = QuaternionEulerConverter.ToEuler(value);
            cameraOrientationX = GetDegree(euler.Roll);
            cameraOrientationY = GetDegree(euler.Pitch);
            cameraOrientationZ = GetDegree(euler.Yaw);

            OnPropertyChanged(nameof(CameraOrientationX));
            OnPropertyChanged(nameof(CameraOrientationY));
            OnPropertyChanged(nameof(CameraOrientationZ));
        }
    }

    public Vector3 CameraPosition
    {
        // Components are narrowed from double to float, so precision finer than float holds is
        // lost here.
        get => new((float)CameraPositionX, (float)CameraPositionY, (float)CameraPositionZ);
        // Writes the backing fields directly, bypassing the per-axis setters, so the ±100 clamp
        // and the NearlyEqualEpsilon check do not apply to values set this way.
        set
        {
            cameraPositionX = value.X;
            cameraPositionY = value.Y;
            cameraPositionZ = value.Z;

            OnPropertyChanged(nameof(CameraPositionX));
            OnPropertyChanged(nameof(CameraPositionY));
            OnPropertyChanged(nameof(CameraPositionZ));
        }
    }

    public Quaternion ModelRotation
    {
        get
        {
            EulerSet euler = new()
            {
                Yaw = GetRadian(ModelRotationZ),
                Pitch = GetRadian(ModelRotationY),
                Roll = GetRadian(ModelRotationX)
            };

            return QuaternionEulerConverter.FromEuler(euler);
        }
        // Same scheme as CameraOrientation: store first, then refresh the degree fields and notify
        // only on a change beyond 1e-05.
        set
        {
            Quaternion rotation = modelRotation;
            modelRotation = value;

            if (modelRotation.IsAlmostEqualTo(rotation, 1e-05))
            {
                return;
            }

            EulerSet euler = QuaternionEulerConverter.ToEuler(value);
            modelRotationX = GetDegree(euler.Roll);
            modelRotationY = GetDegree(euler.Pitch);
            modelRotationZ = GetDegree(euler.Yaw);

            OnPropertyChanged(nameof(ModelRotationX));
            OnPropertyChanged(nameof(ModelRotationY));
            OnPropertyChanged(nameof(ModelRotationZ));
        }
    }

    public ICommand HomeViewCommand { get; }

    public ICommand ToggleExpertModeCommand { get; }

    public ICommand ResetViewCommand { get; }

    public double CameraOrientationX
    {
        get => cameraOrientationX;
        set
        {
            cameraOrientationX = value;

            // Keeps the stored quaternion in step with the new angle. A later write-back of the
            // same orientation through CameraOrientation is then seen as unchanged and does not
            // overwrite the typed degrees with values recomputed by ToEuler.
            cameraOrientation = CameraOrientation;
            OnPropertyChanged(nameof(CameraOrientationX));
            OnPropertyChanged(nameof(CameraOrientation));
        }
    }

    public double CameraOrientationY
    {
        get => cameraOrientationY;
        set
        {
            cameraOrientationY = value;

            cameraOrientation = CameraOrientation;
            OnPropertyChanged(nameof(CameraOrientationY));
            OnPropertyChanged(nameof(CameraOrientation));
        }
    }

    public double CameraOrientationZ
    {
        get => cameraOrientationZ;
        set
        {
            cameraOrientationZ = value;

            cameraOrientation = CameraOrientation;
            OnPropertyChanged(nameof(CameraOrientationZ));
            OnPropertyChanged(nameof(CameraOrientation));
        }
    }

    public double CameraPositionX
    {
        get => cameraPositionX;
        set
        {
            // The check compares against the incoming value before clamping. At 100, a write of
            // 250 passes the check, stores 100 again and still notifies.
            if (cameraPositionX.NearlyEqual(value, NearlyEqualEpsilon))
            {
                return;
            }

            // Clamped to the range -100 to 100: 250 is stored as 100 and -130 as -100.
            if (value > 100)
            {
                cameraPositionX = 100;
            }
            else if (value < -100)
            {
                cameraPositionX = -100;
            }
            else
            {
                cameraPositionX = value;
            }

            OnPropertyChanged(nameof(CameraPositionX));
            OnPropertyChanged(nameof(CameraPosition));
        }
    }

    public double CameraPositionY
    {
        get => cameraPositionY;
        set
        {
            if (cameraPositionY.NearlyEqual(value, NearlyEqualEpsilon))
            {
                return;
            }

            if (value > 100)
            {
                cameraPositionY = 100;
            }
            else if (value < -100)
            {
                cameraPositionY = -100;
            }
            else
            {
                cameraPositionY = value;
            }

            OnPropertyChanged(nameof(CameraPositionY));
            OnPropertyChanged(nameof(CameraPosition));
        }
    }

    public double CameraPositionZ
    {
        get => cameraPositionZ;
        set
        {
            if (cameraPositionZ.NearlyEqual(value, NearlyEqualEpsilon))
            {
                return;
            }

            if (value > 100)
            {
                cameraPositionZ = 100;
            }
            else if (value < -100)
            {
                cameraPositionZ = -100;
            }
            else
            {
                cameraPositionZ = value;
            }

            OnPropertyChanged(nameof(CameraPositionZ));
            OnPropertyChanged(nameof(CameraPosition));
        }
    }

    public double ModelRotationX
    {
        get => modelRotationX;
        set
        {
            modelRotationX = value;

            // As for the camera angles, rebuilds the stored quaternion from all three degree
            // fields so it matches what ModelRotation now returns.
            modelRotation = ModelRotation;
            OnPropertyChanged(nameof(ModelRotationX));
            OnPropertyChanged(nameof(ModelRotation));
        }
    }

    public double ModelRotationY
    {
        get => modelRotationY;
        set
        {
            modelRotationY = value;

            modelRotation = ModelRotation;
            OnPropertyChanged(nameof(ModelRotationY));
            OnPropertyChanged(nameof(ModelRotation));
        }
    }

    public double ModelRotationZ
    {
        get => modelRotationZ;
        set
        {
            modelRotationZ = value;

            modelRotation = ModelRotation;
            OnPropertyChanged(nameof(ModelRotationZ));
            OnPropertyChanged(nameof(ModelRotation));
        }
    }

    public bool UseExpertMode
    {
        get => useExpertMode;
        set
        {
            if (useExpertMode == value)
            {
                return;
            }

            useExpertMode = value;
            // Switch to an interaction mode that is available in basic mode.
            if (!useExpertMode)
            {
                // Assigning through the property raises the mode's dependent notifications before
                // this setter's own notifications below.
                SelectedInteractionMode = InteractionMode.ModelRotation;
            }

            OnPropertyChanged();
            OnPropertyChanged(nameof(AxisAlignmentOptionVisibility));
        }
    }

    internal void ResetView()
    {
        // Both reset methods run a named action against whichever viewer is active at call time,
        // passing null and "panel" as the remaining arguments. ResetView uses the top camera
        // action; ResetToHomeView uses the home one.
        ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
        BrowserUI.ActionManager.runActionWithLogging("eveviewer.camera_top", viewerContext, null, "panel");
    }

    public void ResetToHomeView()
    {
        ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
        BrowserUI.ActionManager.runActionWithLogging("eveviewer.camera_home", viewerContext, null, "panel");
    }

    private float GetRadian(double angle)
    {
        // Degrees to radians, narrowed to float: 90 gives about 1.5708.
        return (float)(angle * System.Math.PI / 180.0);
    }

    private float GetDegree(double radian)
    {
        // Inverse of GetRadian, also narrowed to float: π/2 gives about 90.
        return (float)(radian * 180.0 / System.Math.PI);
    }

    private bool AreAnglesAlmostEqual(double a, double b, double epsilon)
    {
        // C# % keeps the sign of the dividend, so -90 stays -90 while 270 stays 270. The second
        // test catches such pairs, since their difference has magnitude 360.
        a %= 360.0;
        b %= 360.0;

        if (a.NearlyEqual(b, epsilon))
        {
            return true;
        }

        if (System.Math.Abs(a - b).NearlyEqual(360, epsilon))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// With no argument, CallerMemberName supplies the calling property's name, which is why
    /// setters call it bare for their own notification.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string property = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
