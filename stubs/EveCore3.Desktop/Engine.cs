// State of the EVE render engine stand-in (see EveCoreControl.cs): the settings, camera, lights,
// slices and interactors the viewer sets and reads back. Nothing is rendered: pictures are empty
// bitmaps, picking finds nothing and the GPU reports no OpenGL 4.6.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using calnera.eve.model;
using calnera.eve.Rendering;
using SharpDX;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;

namespace calnera.eve
{
    public enum EyeMode { Mono, Left, Right }

    public enum InputMappings { Qwerty, Qwertz, Azerty }

    public enum ViewPreset { Front, Top, Left, Back, Bottom, Right }

    public enum ProgressChangeType { Start, Update, End, LoadStart, LoadEnd, LoadingProgressed, PrefetchingProgressed }

    /// <summary>Camera of the scene. The engine's field of view runs between MinimumFov and MaximumFov by the projection factor.</summary>
    public partial class EveCamera : INotifyPropertyChanged
    {
        public const float MinimumFov = 10f;
        public const float MaximumFov = 90f;

        public event PropertyChangedEventHandler PropertyChanged;

        public Vector3 Position { get; set; } = new Vector3(0, 0, 3);
        public Vector3 Up { get; set; } = Vector3.Up;
        public Vector3 Right { get; set; } = Vector3.Right;
        public Vector3 ViewDirection { get; set; } = Vector3.ForwardRH;
        public Matrix ModelTransform { get; set; } = Matrix.Identity;
        public float ProjectionFactor { get; set; } = 0.35f;
        public float EyeSeparationFactor { get; set; }
        public Vector3 CenterOfRotation { get; set; }

        /// <summary>Field of view in degrees, from the projection factor.</summary>
        public float Fov
        {
            get => MinimumFov + ProjectionFactor * (MaximumFov - MinimumFov);
            set => ProjectionFactor = (value - MinimumFov) / (MaximumFov - MinimumFov);
        }

        public void RotateModel(Vector3 axis, float degrees) => ModelTransform = ModelTransform * Matrix.RotationAxis(axis, MathUtil.DegreesToRadians(degrees));

        /// <summary>Normalised image-plane position (0..1, Y up) of a render-space point.</summary>
        public PointF ProjectToImageplane(Vector3 renderspaceCoordinate, RenderSettings settings)
        {
            float aspect = settings.RenderHeight > 0 ? (float)settings.RenderWidth / settings.RenderHeight : 1f;
            var view = getViewMatrix(EyeMode.Mono);
            var proj = Matrix.PerspectiveFovRH(MathUtil.DegreesToRadians(Fov), aspect, 0.01f, 100f);
            var model = Vector3.TransformCoordinate(renderspaceCoordinate, ModelTransform);
            var p = Vector3.TransformCoordinate(model, view * proj);
            return new PointF((p.X + 1f) / 2f, (p.Y + 1f) / 2f);
        }
        public float FocalLengthAdjustment { get; set; }

        public void RotateModelYaw(float degrees) => ModelTransform = ModelTransform * Matrix.RotationY(MathUtil.DegreesToRadians(degrees));

        public void RotateModelPitch(float degrees) => ModelTransform = ModelTransform * Matrix.RotationX(MathUtil.DegreesToRadians(degrees));

        public void moveForward(float distance) => Position += ViewDirection * distance;

        /// <summary>Shifts the camera along the direction (a unit vector) by the distance.</summary>
        public void Move(Vector3 direction, float distance)
        {
            Position += direction * distance;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position)));
        }

        public Vector3 CalculateVolumeOrigin() => Vector3.Zero;

        public Vector3 CalculateImageplaneIntersection(Point location, RenderSettings settings) => Position;

        public Matrix getViewMatrix(EyeMode mode) => Matrix.LookAtRH(Position, Position + ViewDirection, Up);

        public void resetCamera()
        {
            Position = new Vector3(0, 0, 3);
            Up = Vector3.Up;
            Right = Vector3.Right;
            ViewDirection = Vector3.ForwardRH;
            ModelTransform = Matrix.Identity;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position)));
        }

        public void resetProjection() => ProjectionFactor = 0.35f;

        public CameraProperties getCameraProperties() => new CameraProperties
        {
            Position = Position, Up = Up, Right = Right, Front = ViewDirection,
            ModelRotation = ModelTransform, ProjectionFactor = ProjectionFactor
        };

        public void setCameraProperties(CameraProperties props)
        {
            Position = props.Position;
            Up = props.Up;
            Right = props.Right;
            ViewDirection = props.Front;
            ModelTransform = props.ModelRotation;
            ProjectionFactor = props.ProjectionFactor;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Position)));
        }
    }

    public partial class CameraProperties
    {
        public static CameraProperties Default => new CameraProperties { Front = Vector3.ForwardRH, Up = Vector3.Up, Right = Vector3.Right, Position = new Vector3(0, 0, 3), ModelRotation = Matrix.Identity, ModelScale = 1f, ProjectionFactor = 0.35f };
    }

    /// <summary>Scene overlay settings: colours, orientation cross, stereo and the UI pictures laid over the scene.</summary>
    public partial class UISettings
    {
        private readonly List<UIImage> m_elements = new List<UIImage>();

        public Color BackgroundColor1 { get; set; } = Color.Black;
        public Color BackgroundColor2 { get; set; } = Color.Black;
        public bool DarkBackground { get; set; } = true;
        public bool EnableStereo { get; set; }
        public bool IsOrientationMarkerContextSensitive { get; set; }
        public Color LabelBackColor { get; set; }
        public Color LabelForeColor { get; set; }
        public Color MeasureBoxGridColor { get; set; }
        public Color MeasureBoxMainColor { get; set; }
        public MeasureboxSetup MeasureboxSetup { get; set; } = new MeasureboxSetup();
        public bool PanningUpdatesCoR { get; set; }
        public bool RotationUpdatesCoR { get; set; }
        public ProjectionMode ProjectionMode { get; set; } = ProjectionMode.Perspective3D;
        public bool RenderFontBordered { get; set; }
        public bool RenderOrientationCrossOnAxes { get; set; }
        public bool ShowOrientationCross { get; set; }
        public bool ShowOrientationMarker { get; set; }
        public bool ShowSecondaryProgress { get; set; }
        public bool ShowPrimaryProgress { get; set; }
        public bool ShowMeasurebox { get; set; }
        public bool EnableMomentumMode { get; set; }
        public bool IsFocusZoomingEnabled { get; set; }
        public bool SceneInteractionInProgress { get; set; }
        public float UIScaling { get; set; } = 1f;

        public void addUIElement(UIImage image)
        {
            if (!m_elements.Contains(image))
                m_elements.Add(image);
        }

        public void removeUIElement(UIImage image) => m_elements.Remove(image);

        public UIImage GetUiElementForId(int id) => m_elements.Find(e => e.Id == id);
    }

    public partial class UIImage
    {
        private static int s_nextId;

        public int Id { get; } = System.Threading.Interlocked.Increment(ref s_nextId);
        public bool AccentEdges { get; set; }
        public int ImageWidth => Width;
        public int ImageHeight => Height;
    }

    /// <summary>What the measure box around the volume shows.</summary>
    public class MeasureboxSetup
    {
        public bool ShowOutlineBox { get; set; }
        public bool ShowGrid { get; set; }
        public bool ShowScale { get; set; }
        public bool ShowScaleInfo { get; set; }
        public float MeasureBoxOpacity { get; set; } = 1f;
    }

    /// <summary>Light of the scene.</summary>
    public partial class Light
    {
        public Color3 Color { get; set; } = new Color3(1, 1, 1);
        public float Intensity { get; set; } = 1f;
        public float Azimuth { get; set; }
        public float Elongation { get; set; }
        public bool EnhancedUniform { get; set; }
        public Lightmode Lightmode { get; set; } = Lightmode.Uniform;
        public float GeometryAmbientStrength { get; set; }
        public float GeometryDiffuseStrength { get; set; }
        public float GeometrySpecularStrength { get; set; }
        public float GeometryShininess { get; set; }
        public float VolumeShininess { get; set; }
        public float VolumetricAmbientStrength { get; set; }
        public float VolumetricDiffuseStrength { get; set; }
        public float VolumetricSpecularStrength { get; set; }
        public float Exposure { get; set; }
        public float Highlights { get; set; }
        public float Shadows { get; set; }
        public float WhitePoint { get; set; }
        public bool WhitePointCorrection { get; set; }

        public void SetDirection(float azimuth, float elongation)
        {
            Azimuth = azimuth;
            Elongation = elongation;
        }
    }

    /// <summary>A clipping plane through the volume: position, two rotation angles and how it clips and shows.</summary>
    public partial class DataSlice
    {
        /// <summary>The plane's name as the clipping panel shows it ("Plane XY", "Plane XZ", "Plane YZ").</summary>
        public string Name { get; set; }
        public Vector3 Position { get; set; }
        public float FirstRotationAngle { get; set; }
        public float SecondRotationAngle { get; set; }
        public bool ClipNormal { get; set; } = true;
        public bool ClipCounterNormal { get; set; }
        public bool Enabled { get; set; }
        public bool OutlineVisible { get; set; }
        public bool ApplyClippingToVolumeRendering { get; set; } = true;
        public bool ApplyClippingToGeometryRendering { get; set; } = true;
        public Color3 SliceColor { get; set; } = new Color3(1, 1, 1);
        public SliceRenderMode RenderMode { get; set; } = SliceRenderMode.Outline;
        public SliceHandle Handle { get; } = new SliceHandle();

        public void updateScaling(Vector3 voxelScaling)
        {
        }

        public DataSlice Copy() => (DataSlice)MemberwiseClone();

        public void ApplyTo(DataSlice target)
        {
            target.Position = Position;
            target.FirstRotationAngle = FirstRotationAngle;
            target.SecondRotationAngle = SecondRotationAngle;
            target.ClipNormal = ClipNormal;
            target.ClipCounterNormal = ClipCounterNormal;
            target.Enabled = Enabled;
            target.OutlineVisible = OutlineVisible;
            target.ApplyClippingToVolumeRendering = ApplyClippingToVolumeRendering;
            target.ApplyClippingToGeometryRendering = ApplyClippingToGeometryRendering;
            target.SliceColor = SliceColor;
            target.RenderMode = RenderMode;
        }
    }

    public partial class ChannelSettings
    {
        public bool Visible { get; set; } = true;
        public bool InvertCtf { get; set; }
        public CtfMapping CtfMapping { get; set; } = CtfMapping.Linear;
        public IntensityTransferFunction ITF { get; set; }
        public string Name { get; set; }
        public float MinIntensity { get; set; }
        public float MaxIntensity { get; set; }
    }

    public partial class PerformanceSettings
    {
        public const float DefaultLodStepsizeFactor = 1f;

        public float StepsizeFactor { get; set; } = DefaultLodStepsizeFactor;
        public float InteractiveSamplingRateFactor { get; set; } = 1f;
        public float InteractiveSizeFactor { get; set; } = 1f;
        public float OfflineStepsize { get; set; } = 1f;
        public float OnlineStepsize { get; set; } = 1f;
        public ScissoringMode ScissoringMode { get; set; }
        public ScissoringEnablement ScissoringEnablement { get; set; }
        public int SplitCountHor { get; set; } = 1;
        public int SplitCountVert { get; set; } = 1;
        public bool SuspendLodRequestsDuringMove { get; set; }
    }

    public partial class DataSettings
    {
        public bool Cache16Bit { get; set; }
        public long CustomQualityMB { get; set; }
        public DataQualitySetting DataQuality { get; set; } = DataQualitySetting.Auto;
        public LodBias LodBias { get; set; } = LodBias.Auto;
        public long MaxVideoMemoryBytes { get; set; }
        public calnera.eve.data.BlockSize OfflineVolumeSize { get; set; } = calnera.eve.data.BlockSize.Empty;
        public bool UseRgbProjection { get; set; }

        public long GetMaxOverallSize() => MaxVideoMemoryBytes;

        /// <summary>The stand-in finds no GPU: no video memory.</summary>
        public static long GetAvailableVideoRamBytes(GpuProperties gpu) => 0;
    }

    public class DebugSettings
    {
        public bool FPSCounter { get; set; }
        public bool HighResolutionDryRun { get; set; }
        public bool LODDebugColors { get; set; }
        public bool RenderStatisticsEnabled { get; set; }
    }

    public class CustomClippingBox
    {
        public bool CustomClippingActive { get; set; }
        public Vector3 Lower { get; set; }
        public Vector3 Upper { get; set; } = new Vector3(1);
    }

    /// <summary>Render settings of a scene: mode, frame, channels, slices, light and the sub-settings.</summary>
    public partial class RenderSettings
    {
        private readonly List<ChannelSettings> m_channels = new List<ChannelSettings>();

        public EveCamera Camera { get; } = new EveCamera();
        public UISettings UI { get; } = new UISettings();
        public Light Light { get; } = new Light();
        public PerformanceSettings PerformanceSettings { get; } = new PerformanceSettings();
        public DataSettings DataSettings { get; } = new DataSettings();
        public DebugSettings DebugSettings { get; } = new DebugSettings();
        public CustomClippingBox CustomClippingBox { get; } = new CustomClippingBox();
        public DataSlice Slice1 { get; } = new DataSlice { Name = "Plane XY" };
        public DataSlice Slice2 { get; } = new DataSlice { Name = "Plane XZ" };
        public DataSlice Slice3 { get; } = new DataSlice { Name = "Plane YZ" };
        public IEnumerable<(DataSlice Slice, int Index)> Slices => new[] { (Slice1, 0), (Slice2, 1), (Slice3, 2) };
        public RenderMode RenderMode { get; set; } = RenderMode.Volumetric;
        public VolumetricEnhancementMode VolumetricEnhancementMode { get; set; }
        public int CurrentFrame { get; set; }
        public bool MomentumModeActive { get; set; }
        public float ZScaling { get; set; } = 1f;
        public int RenderWidth { get; set; }
        public int RenderHeight { get; set; }
        public bool SuspendLoDLoadingUpdates { get; set; }
        public bool SuspendDataUpload { get; set; }
        public int MaxAccumulationCount { get; set; }
        public bool PauseLiveAccumulation { get; set; }
        public bool HasData { get; set; }
        /// <summary>The clipping plane selected in the scene, or null.</summary>
        public DataSlice SelectedSlice { get; private set; }
        public BoundingBox? SceneSubregion { get; set; }
        public RenderPath RenderPath { get; set; }
        public bool UseInterleavedRaycasting { get; set; }
        public bool RenderInterpolated { get; set; } = true;
        public bool ApplySmoothing { get; set; }
        public Vector3 VoxelScaling { get; set; } = new Vector3(1);
        public Vector3 VolumeDimension { get; set; }

        public List<ChannelSettings> GetChannels() => m_channels;

        /// <summary>The channels of the volume (the stand-in holds one volume: all channels).</summary>
        public List<ChannelSettings> GetChannels(VolumeInstance volume) => m_channels;

        public Vector3 GetVoxelScaling() => VoxelScaling;

        public Vector3 GetVolumeDimension() => VolumeDimension;

        public Vector3 GetVoxelOverflowFactor() => Vector3.One;

        public void resetMomentum() => MomentumModeActive = false;

        public void selectSlice(int index) => SelectedSlice = index == 0 ? Slice1 : index == 1 ? Slice2 : index == 2 ? Slice3 : null;
    }

    public enum ScissoringEnablement { Off, LodSlicesOnly, Legend, Always }

    public class SliceHandle
    {
        public bool IsEnabled { get; set; } = true;
        public bool IsRotateHandleDisabled { get; set; }
    }

    /// <summary>Milliseconds since start, as the engine's timers count.</summary>
    public static class EveTimer
    {
        private static readonly System.Diagnostics.Stopwatch s_watch = System.Diagnostics.Stopwatch.StartNew();

        public static long Milliseconds => s_watch.ElapsedMilliseconds;
    }

    public static class EveLogging
    {
        public static object LoggerFactory { get; private set; }

        public static void UseLoggerFactory(object loggerFactory) => LoggerFactory = loggerFactory;
    }

    /// <summary>A volume in the scene, by the id of its source.</summary>
    public partial class VolumeInstance
    {
        public VolumeInstance(int volumeSourceId)
        {
            VolumeSourceId = volumeSourceId;
        }

        public int VolumeSourceId { get; }

        public calnera.eve.model.VolumeProperties VolumeProperties { get; set; } = new calnera.eve.model.VolumeProperties();
    }

    public abstract partial class VolumeSourceBase
    {
        private static int s_nextId;

        /// <summary>Id of this source, unique in the process.</summary>
        public int VolumeSourceId { get; } = System.Threading.Interlocked.Increment(ref s_nextId);

        public calnera.eve.model.VolumeProperties VolumeProperties { get; set; } = new calnera.eve.model.VolumeProperties();

        public VolumeInstance VolumeInstance { get; set; }

        /// <summary>Size of a voxel (x, y, z) as the source reports it.</summary>
        public Vector3 PixelSize { get; set; } = Vector3.One;
    }

    /// <summary>Intensity transfer table of a channel: 256 entries of blue, green, red, opacity.</summary>
    public interface IntensityTransferFunction
    {
        void applyITF(IntensityTransferFunction itf);

        IntensityTransferFunction getDeepCopy();

        byte[] getITFBuffer();
    }

    /// <summary>What the GPU offers; the stand-in has none.</summary>
    public partial class GpuProperties
    {
        public string Name { get; set; } = "n/a";
        public string ErrorMessage { get; set; }
        public bool OGL46 { get; set; }
        public bool Barrier { get; set; }
        public bool ILSExtension { get; set; }
        public bool SupportsDynamicLod { get; set; }
    }

    public partial class PickingResult
    {
        public float DataDistance { get; set; } = float.MaxValue;
        public float GeoDistance { get; set; } = float.MaxValue;
        public Vector3 DataPosInStack { get; set; }
        public Vector3 GeoPosInStack { get; set; }
        public List<int> GeometryIds { get; } = new List<int>();
        public bool IsDataDropValid { get; set; }
        public bool IsGeoDropValid { get; set; }
    }

    public partial class ImageDataCoordinates
    {
        public object Image { get; set; }
        public int T { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public partial class ProgressChangedEventArgs
    {
        public ProgressChangeType ChangeType { get; set; }
        public float Progress { get; set; }
        public float ProgressPrefetch { get; set; }
    }

    public partial class SliceInteractionState
    {
        public bool IsMoveInteraction { get; set; }
        public bool IsRotateInteraction { get; set; }
    }

    public partial class OfflineEveController
    {
        private int m_width, m_height;

        /// <summary>A controller rendering the model off screen; the control stands for the window the renderer would use.</summary>
        public OfflineEveController(calnera.eve.model.EveModel model, System.Windows.Forms.Control parent)
        {
            Model = model;
        }

        public calnera.eve.model.EveModel Model { get; }

        /// <summary>Size of the block (x, y, z) that fits memoryLimit bytes, halving the largest side until it does.</summary>
        public static int[] GetVolumeSize(long memoryLimit, int sizeX, int sizeY, int sizeZ, int channelCount, int border)
        {
            int[] s = { sizeX, sizeY, sizeZ };
            while (GetMemorySize(s[0], s[1], s[2], channelCount, border) > memoryLimit && (s[0] > 1 || s[1] > 1 || s[2] > 1))
            {
                int i = s[0] >= s[1] && s[0] >= s[2] ? 0 : s[1] >= s[2] ? 1 : 2;
                s[i] = Math.Max(1, s[i] / 2);
            }
            return s;
        }

        /// <summary>Bytes of a 16-bit block with its border on every side, for all channels.</summary>
        public static long GetMemorySize(int sizeX, int sizeY, int sizeZ, int channelCount, int border)
        {
            return (long)(sizeX + 2 * border) * (sizeY + 2 * border) * (sizeZ + 2 * border) * Math.Max(1, channelCount) * 2;
        }

        public void SetTargetSize(int width, int height)
        {
            m_width = width;
            m_height = height;
        }

        public void beginOfflineExportOperation(long cacheSize, bool handleEnvironmentChanges, bool flag)
        {
        }

        public void endOfflineExportOperation()
        {
        }

        public void refreshInternalSettings(long cacheSize)
        {
        }

        public Bitmap runOfflineRendering(IOfflineRenderProgress progress) => new Bitmap(Math.Max(1, m_width), Math.Max(1, m_height));

        public Bitmap runOfflineRendering360(int width, int height, IOfflineRenderProgress progress) => new Bitmap(Math.Max(1, width), Math.Max(1, height));
    }

    /// <summary>Renderer side of an engine instance: pictures of the scene (empty here), picking (finds nothing), render/stack mapping.</summary>
    public partial class EveController
    {
        public RendererState RendererState { get; set; } = RendererState.Stopped;

        public bool OnlineRenderingSuspended { get; private set; }

        /// <summary>The data resolution at which a voxel covers about a pixel of the picture: the picture's larger side along the volume's longest axis, scaled by the voxel size; quality scales it.</summary>
        public static Vector3 CalculateSmartResolution(System.Drawing.Size imageSize, EveCamera camera, VolumeSourceBase volumeSource, Vector3 voxelSize, float quality)
        {
            var p = volumeSource.VolumeProperties;
            var extent = new Vector3(p.SizeX, p.SizeY, p.SizeZ) * voxelSize;
            float longest = Math.Max(extent.X, Math.Max(extent.Y, extent.Z));
            if (longest <= 0)
                return new Vector3(p.SizeX, p.SizeY, p.SizeZ);
            float pixels = Math.Max(imageSize.Width, imageSize.Height) * Math.Max(quality, 0.01f);
            var r = extent / longest * pixels / voxelSize;
            return new Vector3(Math.Min(p.SizeX, r.X), Math.Min(p.SizeY, r.Y), Math.Min(p.SizeZ, r.Z));
        }

        public Bitmap CreateThumbnail(System.Drawing.Size size) => new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));

        public SceneBitmapResult GetSceneBitmap(bool withUi) => new SceneBitmapResult();

        public SceneBitmapResult GetSceneBitmap(bool withUi, int width, int height) => new SceneBitmapResult();

        public PickingSample[] PickLocation(VolumeInstance volume, Point location, int sampleCount, int channel) => new PickingSample[Math.Max(0, sampleCount)];

        public PickingResult getPickingInfo(int x, int y) => new PickingResult();

        public List<int> PickGeometryId(int x, int y, int numberOfSamplesPerPixel, bool dilatationMode) => new List<int>();

        /// <summary>Geometry ids per pixel of the last picture; the stand-in draws none, so the buffer is empty.</summary>
        public void RetrievePickingBuffer(out uint[] data, out int width, out int height)
        {
            data = new uint[0];
            width = 0;
            height = 0;
        }

        public Vector3 RenderToStack(Vector3 render, Vector3 size) => render;

        public Vector3 StackToRender(VolumeInstance volume, Vector3 stack, bool normalized) => stack;

        public void SuspendOnlineRendering() => OnlineRenderingSuspended = true;

        public void ResumeOnlineRendering(bool rerender) => OnlineRenderingSuspended = false;
    }

    /// <summary>A picture of the scene as the renderer gives it; the stand-in's is empty.</summary>
    public class SceneBitmapResult
    {
        public SceneBuffer SceneBuffer { get; set; } = SceneBuffer.Empty;

        /// <summary>Per channel, the depth of the first hit of each pixel of the scene (0: no hit), row by row.</summary>
        public byte[][] DropBuffer { get; set; } = new byte[0][];
    }

    public enum RenderPath { TIMESERIES, SERVER_PATHTRACING_RENDERPATH }

    public enum NotificationCategory { Info, Warning, Error }

    public enum NotificationSource { Renderer, Data, Geometry, Interaction }

    public class CameraUtilities
    {
        private readonly RenderSettings m_settings;

        public CameraUtilities(RenderSettings settings) => m_settings = settings;

        public float GetDefaultViewDistance() => 3f;

        public void ApplyViewPreset(ViewPreset preset)
        {
            var cam = m_settings.Camera;
            cam.resetCamera();
            switch (preset)
            {
                case ViewPreset.Top: cam.RotateModelPitch(90f); break;
                case ViewPreset.Left: cam.RotateModelYaw(90f); break;
                case ViewPreset.Back: cam.RotateModelYaw(180f); break;
                case ViewPreset.Bottom: cam.RotateModelPitch(-90f); break;
                case ViewPreset.Right: cam.RotateModelYaw(-90f); break;
            }
        }

        public void ZoomToFit()
        {
        }

        public Vector3 GetCenterOfBounds() => Vector3.Zero;

        /// <summary>The centre of the box (given in the volume's render space).</summary>
        public Vector3 GetCenterOfBounds(VolumeInstance volume, BoundingBox bounds) => (bounds.Minimum + bounds.Maximum) * 0.5f;

        /// <summary>Moves the camera back from the centre along its view until the box's largest extent fills the view.</summary>
        public void ZoomToFit(VolumeInstance volume, BoundingBox bounds, Vector3 center)
        {
            var size = bounds.Maximum - bounds.Minimum;
            float extent = Math.Max(size.X, Math.Max(size.Y, size.Z));
            float halfFov = MathUtil.DegreesToRadians(m_settings.Camera.Fov) * 0.5f;
            float distance = extent * 0.5f / (float)Math.Tan(Math.Max(halfFov, 0.01f));
            m_settings.Camera.Position = center - m_settings.Camera.ViewDirection * distance;
        }

        public void CenterOnPoint(Vector3 point, bool animate = false) => m_settings.Camera.Position = point - m_settings.Camera.ViewDirection * GetDefaultViewDistance();
    }

    public class InteractorProperties
    {
        public Vector3 CenterOfRotation { get; private set; }

        public void ResetCenterOfRotation() => CenterOfRotation = Vector3.Zero;

        public void SetCenterOfRotation(Vector3 point) => CenterOfRotation = point;

        public void UpdateCenterOfRotation()
        {
        }

        /// <summary>The engine picks the scene under the screen location for the new centre; the stand-in, which draws nothing, picks nothing.</summary>
        public void UpdateCenterOfRotation(System.Drawing.Point location)
        {
        }

        public void UpdateFocusMarkerFromCor()
        {
        }
    }

    public class SlicesInteractor
    {
        public SliceInteractionState State { get; } = new SliceInteractionState();
        public List<ISliceInteractionHandler> SliceInteractionHandlers { get; } = new List<ISliceInteractionHandler>();
        public bool IsHandleInteractionEnabled { get; set; }
    }

    /// <summary>A sample found along the view ray and whether it is only the fallback (no sample met the criterion).</summary>
    public struct ExtendedPickingSample
    {
        public PickingSample PickingSample { get; set; }
        public bool IsFallbackValue { get; set; }
    }

    public partial class DataLocationService
    {
        public ExtendedPickingSample? FindMaximumValue(VolumeInstance volume, Point location, float radius = 0) => null;

        public ExtendedPickingSample? FindClosestValue(VolumeInstance volume, Point location, float radius) => null;
    }

    public partial class EveCore
    {
        private EveCore()
        {
            Model = new EveModel();
            Controller = new EveController();
            CameraUtilities = new CameraUtilities(Model.RenderSettings);
        }

        public EveModel Model { get; }
        public EveController Controller { get; }
        public CameraUtilities CameraUtilities { get; }
        public DataLocationService DataLocationService { get; } = new DataLocationService();
        public InteractorProperties InteractorProps { get; } = new InteractorProperties();
        public SlicesInteractor SlicesInteractor { get; } = new SlicesInteractor();
        public Interactor ActiveInteractor { get; set; }
        public InputMappings InputMapping { get; private set; }
        public bool Running { get; private set; }

        public event EventHandler<EngineNotificationEventArgs> EngineNotification;

        public static EveCore Start(byte[] sessionKey) => new EveCore();

        public void StartRenderer(IntPtr windowHandle) => Running = true;

        public void Stop() => Running = false;

        public void DisengageActiveInteractor(bool rerender) => ActiveInteractor?.disengage(rerender);

        public void SetInputMapping(InputMappings mapping) => InputMapping = mapping;
    }
}

namespace calnera.eve.data
{
    [Flags]
    public enum CachedFrameState { None = 0, ProcessedPreview = 1, Loaded = 2, FullyLoaded = 4, Float = 8, AnyLoaded = ProcessedPreview | Loaded | FullyLoaded }

    public class CachedFrameInfo
    {
        public int Frame { get; set; }
        public CachedFrameState State { get; set; }
        public bool IsOnlyFallback { get; set; }
    }

    public class CachedLodInfo
    {
        public int Level { get; set; }
        public int VolumeSizeX { get; set; }
        public int VolumeSizeY { get; set; }
        public int VolumeSizeZ { get; set; }
        public int BlockLimit { get; set; }
        public int AllocatedBlocks { get; set; }
        public int UsedBlocks { get; set; }
    }

    /// <summary>What one volume keeps in the voxel cache; the stand-in caches nothing.</summary>
    public class VoxelCacheClientInfo
    {
        public int Id { get; set; }
        public CachedFrameInfo[] CachedFrames { get; set; } = new CachedFrameInfo[0];
        public CachedLodInfo[] CachedLOD { get; set; } = new CachedLodInfo[0];
        public long CurrentCacheSize { get; set; }
        public long MaxCacheSize { get; set; }
        public int ChannelCount { get; set; }
        public int DataSizeX { get; set; }
        public int DataSizeY { get; set; }
        public int DataSizeZ { get; set; }
        public long VolumeSizeX { get; set; }
        public long VolumeSizeY { get; set; }
        public long VolumeSizeZ { get; set; }
        public long BlockCountX { get; set; }
        public long BlockCountY { get; set; }
        public long BlockCountZ { get; set; }
        public long FallbackSizeX { get; set; }
        public long FallbackSizeY { get; set; }
        public long FallbackSizeZ { get; set; }
    }

    public class GlobalVoxelCacheInfo
    {
        public long CurrentCacheSize { get; set; }
        public long MaxCacheSize { get; set; }
        public long FreeMemory { get; set; }
        public List<VoxelCacheClientInfo> Clients { get; } = new List<VoxelCacheClientInfo>();
    }

    /// <summary>The process-wide voxel cache of the engine: its size limit; no volume is cached in the stand-in.</summary>
    public class GlobalVoxelCache
    {
        public static GlobalVoxelCache Instance { get; } = new GlobalVoxelCache();

        public const ulong DefaultMaxCacheSize = 4UL << 30;

        public const ulong DefaultFreeMemory = 1UL << 30;

        public long MaxCacheSize { get; private set; } = (long)DefaultMaxCacheSize;

        public ulong FreeMemory { get; private set; } = DefaultFreeMemory;

        /// <summary>Share of the cache for quality (finer levels) against quantity (more frames).</summary>
        public float QualityQuatatyRatio { get; set; } = 0.5f;

        public bool IsSuspended { get; private set; }

        public long GetMaxCacheSize() => MaxCacheSize;

        public void Suspend() => IsSuspended = true;

        public void Resume() => IsSuspended = false;

        /// <summary>Limits the cache to maxCacheSize bytes, keeping freeMemory bytes of the machine free.</summary>
        public void SetMemoryRestrictions(ulong maxCacheSize, ulong freeMemory)
        {
            MaxCacheSize = (long)maxCacheSize;
            FreeMemory = freeMemory;
        }

        public GlobalVoxelCacheInfo GetVoxelCacheInfo(bool includeClients) => new GlobalVoxelCacheInfo { MaxCacheSize = MaxCacheSize, FreeMemory = (long)FreeMemory };
    }
}

namespace calnera.eve.Rendering
{
    /// <summary>Memory the engine's primitive (geometry) memory manager may use.</summary>
    public static class PrimitiveMemoryManagerInfo
    {
        public static long MemoryLimitInBytes { get; set; } = 2L << 30;
    }

    public partial struct PickingSample
    {
        public float Intensity { get; set; }
        public SharpDX.Vector3 Location { get; set; }
        public float DistanceFromCamera { get; set; }
    }

    public partial class EngineNotificationEventArgs
    {
        public NotificationCategory Category { get; set; }
        public NotificationSource Source { get; set; }
        public string Message { get; set; }
    }
}

namespace calnera.eve.model
{
    /// <summary>Region (origin and size in voxels), channel and frame count of a volume.</summary>
    public partial class VolumeProperties
    {
        public VolumeProperties()
        {
        }

        public VolumeProperties(int x, int y, int z, int sizeX, int sizeY, int sizeZ, int channelCount, int frameCount)
        {
            X = x;
            Y = y;
            Z = z;
            SizeX = sizeX;
            SizeY = sizeY;
            SizeZ = sizeZ;
            ChannelCount = channelCount;
            FrameCount = (ulong)Math.Max(0, frameCount);
        }

        public ulong FrameCount { get; set; } = 1;
        public int ChannelCount { get; set; }
        /// <summary>The largest of the three sizes.</summary>
        public int SizeMax => Math.Max(SizeX, Math.Max(SizeY, SizeZ));

        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public int SizeZ { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    /// <summary>Scene model of an engine instance: render settings, volumes, geometry and the change notifications.</summary>
    public partial class EveModel
    {
        public RenderSettings RenderSettings { get; } = new RenderSettings();
        public SceneGeometry SceneGeometry { get; } = new SceneGeometry();
        public SceneData SceneData { get; } = new SceneData();
        public List<VolumeSourceBase> VolumeSources { get; } = new List<VolumeSourceBase>();
        public int Border { get; set; } = 1;
        public bool IsDataModelActive { get; private set; }
        public int InteractiveOperations { get; private set; }

        public event EventHandler<EveModelChangedEventArgs> EveModelChanged;

        public event EventHandler<calnera.eve.ProgressChangedEventArgs> ProgressChanged;

        public void RaiseModelChanges(EveModelChanges changes) => RaiseModelChanges(changes, null);

        public void RaiseModelChanges(EveModelChanges changes, object sender) => EveModelChanged?.Invoke(sender ?? this, new EveModelChangedEventArgs(changes));

        public void StartInteractiveOperation() => InteractiveOperations++;

        public void EndInteractiveOperation() => InteractiveOperations = Math.Max(0, InteractiveOperations - 1);

        public void ResetSceneInteraction() => InteractiveOperations = 0;

        public void InitializeDataModel(VolumeSourceBase source, object parent, bool resetSlices, bool useLod, int lodLevelOverride)
        {
            VolumeSources.Clear();
            VolumeSources.Add(source);
            RenderSettings.HasData = true;
        }

        public void SetDataModelActive() => IsDataModelActive = true;

        public void RefreshDataModel(DataRefreshRequest request) => RaiseModelChanges(EveModelChanges.ModelLodUpdate);

        public void ResetGPUCache()
        {
        }

        public void SetDataModelInactive() => IsDataModelActive = false;

        public Dictionary<int, calnera.eve.data.VoxelCacheClientInfo> GetCacheInfo() => new Dictionary<int, calnera.eve.data.VoxelCacheClientInfo> { { 0, new calnera.eve.data.VoxelCacheClientInfo() } };

        public OfflineEveModel CreateOfflineModel(bool remapLut = false, bool createScalebar = true) => new OfflineEveModel(this);

        internal void ReportProgress(calnera.eve.ProgressChangedEventArgs e) => ProgressChanged?.Invoke(this, e);
    }

    /// <summary>A copy of a scene model that renders off screen (high-resolution pictures, movies).</summary>
    public class OfflineEveModel
    {
        public OfflineEveModel(EveModel source)
        {
            InternalModel = new EveModel();
            InternalModel.RenderSettings.RenderMode = source.RenderSettings.RenderMode;
            InternalModel.RenderSettings.Camera.setCameraProperties(source.RenderSettings.Camera.getCameraProperties());
            InternalModel.VolumeSources.AddRange(source.VolumeSources);
        }

        public EveModel InternalModel { get; }

        public Dictionary<int, calnera.eve.data.VoxelCacheClientInfo> GetCacheInfo() => InternalModel.GetCacheInfo();
    }

    public class SceneData
    {
        public List<VolumeInstance> VolumeInstances { get; } = new List<VolumeInstance>();

        public void AddVolumeInstance(VolumeInstance volume) => VolumeInstances.Add(volume);
    }

    public partial class EveModelChangedEventArgs
    {
        public EveModelChangedEventArgs(EveModelChanges changes) => Changes = changes;

        public EveModelChanges Changes { get; }

        public bool HasChange(EveModelChanges change) => Changes.HasFlag(change);
    }
}

namespace calnera.eve.Interaction
{
    /// <summary>Base of the engine's navigation interactors: they remember where a drag started; the camera is not moved here.</summary>
    public abstract class NavigationInteractorBase : Interactor
    {
        protected NavigationInteractorBase(EveCore eveCore)
        {
            EveCore = eveCore;
        }

        public EveCore EveCore { get; }

        public Point? DragStart { get; private set; }

        public virtual void handleMouseDown(Point location, MouseButtons button) => DragStart = location;

        public virtual void handleMouseUp(Point location, MouseButtons button) => DragStart = null;

        public virtual void handleMouseMove(Point location)
        {
        }

        public virtual void handleMouseDoubleClick(Point location, MouseButtons button)
        {
        }

        public virtual void handleMouseWheel(float delta, Point location)
        {
        }

        public virtual void handleKeyDown(Keys key)
        {
        }

        public virtual void handleKeyUp(Keys key)
        {
        }

        public virtual void disengage(bool rerender) => DragStart = null;
    }

    public partial class TrackballInteractor : NavigationInteractorBase
    {
        public TrackballInteractor(EveCore eveCore)
            : base(eveCore)
        {
        }

        /// <summary>The axis of the orientation cross the rotation is locked to; null: free rotation.</summary>
        public OrientationCrossAxis? LockToAxis { get; set; }
    }

    public enum OrientationCrossAxis
    {
        X, Y, Z
    }

    public partial class ZoomInteractor : NavigationInteractorBase
    {
        public ZoomInteractor(EveCore eveCore)
            : base(eveCore)
        {
        }

        public bool UpdateCorOnWheelZoom { get; set; } = true;
    }

    public partial class PanningInteractor : NavigationInteractorBase
    {
        public PanningInteractor(EveCore eveCore)
            : base(eveCore)
        {
        }

    }

    public partial class FPSInteractor : NavigationInteractorBase
    {
        public FPSInteractor(EveCore eveCore)
            : base(eveCore)
        {
        }

    }
}
