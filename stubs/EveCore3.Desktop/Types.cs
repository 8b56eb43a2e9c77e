// Types of the EVE render engine stand-in (see EveCoreControl.cs).
using System;
using System.Collections.Generic;

namespace calnera.eve
{
    /// <summary>A picture the engine lays over the scene: its pixels (32-bit BGRA rows), where it sits and whether it shows.</summary>
    public partial class UIImage
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public byte[] Pixels { get; private set; }

        public System.Drawing.PointF CenterPosition { get; set; }

        public bool CenterOnX { get; set; }

        public bool CenterOnY { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>The drawn size as factors of the picture's own size.</summary>
        public System.Drawing.PointF Scaling { get; private set; } = new System.Drawing.PointF(1, 1);

        /// <summary>Rotation of the drawn picture about its centre, in degrees.</summary>
        public float RotationAroundCenter { get; set; }

        public void SetScaling(float x, float y)
        {
            Scaling = new System.Drawing.PointF(x, y);
        }

        public static UIImage FromBitmap(System.Drawing.Bitmap bitmap)
        {
            var rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new byte[bitmap.Width * bitmap.Height * 4];
                for (int y = 0; y < bitmap.Height; y++)
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * bitmap.Width * 4, bitmap.Width * 4);
                return new UIImage { Width = bitmap.Width, Height = bitmap.Height, Pixels = pixels };
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }

    public interface Interactor
    {
        void handleMouseDown(System.Drawing.Point location, System.Windows.Forms.MouseButtons button);

        void handleMouseUp(System.Drawing.Point location, System.Windows.Forms.MouseButtons button);

        void handleMouseMove(System.Drawing.Point location);

        void handleMouseDoubleClick(System.Drawing.Point location, System.Windows.Forms.MouseButtons button);

        void handleMouseWheel(float delta, System.Drawing.Point location);

        void handleKeyDown(System.Windows.Forms.Keys key);

        void handleKeyUp(System.Windows.Forms.Keys key);

        void disengage(bool rerender);
    }

    public partial class Track3D
    {
    }

    /// <summary>
    /// A camera state as the engine takes and gives it: view vectors, the model's centre, rotation,
    /// scale and upper limit, and the projection factor.
    /// </summary>
    public partial class CameraProperties
    {
        public SharpDX.Vector3 Front { get; set; }

        public SharpDX.Vector3 Position { get; set; }

        public SharpDX.Vector3 Right { get; set; }

        public SharpDX.Vector3 Up { get; set; }

        public SharpDX.Vector3 ModelCenter { get; set; }

        public SharpDX.Matrix ModelRotation { get; set; }

        public float ModelScale { get; set; }

        public SharpDX.Vector3 ModelLimitUpper { get; set; }

        public float ProjectionFactor { get; set; }
    }

    public partial class DataSlice
    {
    }

    public partial class PickingResult
    {
    }

    public partial class VolumeInstance
    {
    }

    public partial class ProgressChangedEventArgs : EventArgs
    {
    }

    public partial class OfflineEveController
    {
    }

    public class Texture
    {
    }

    public partial class TrackSection
    {
    }

    public partial class RenderSettings
    {
    }

    public partial class ChannelSettings
    {
    }

    public partial class Light
    {
    }

    public enum CtfMapping
    {
        Linear, Stretch, Repeat, Flipped, Jet
    }

    /// <summary>
    /// The engine's matrix helpers, on SharpDX's matrices (translation in the fourth row).
    /// </summary>
    public static class MatrixGenerator
    {
        public static SharpDX.Matrix GenerateTranslationMatrix(SharpDX.Vector3 translation)
        {
            return SharpDX.Matrix.Translation(translation);
        }

        public static SharpDX.Matrix GenerateTranslationMatrix(float x, float y, float z)
        {
            return SharpDX.Matrix.Translation(x, y, z);
        }

        public static SharpDX.Matrix Transpose(SharpDX.Matrix matrix)
        {
            return SharpDX.Matrix.Transpose(matrix);
        }
    }

    public static partial class GeometryProvider
    {
    }

    public partial class DataSettings
    {
    }

    public partial class DataLocationService
    {
    }

    public partial class SceneGeometry
    {
    }

    /// <summary>
    /// A volume the engine reads plane by plane: the program's reader supplies the values.
    /// </summary>
    public abstract partial class VolumeSourceBase
    {
        public abstract double GetGlobalMaxIntensityValue(int eveChannel);

        public abstract double GetGlobalMinIntensityValue(int eveChannel);

        public abstract EvePixelType GetPixelType();

        public abstract void ReadUInt8(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, int frame, int plane, int eveChannel, byte[] targetBuffer);

        public abstract void ReadUInt16(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, int frame, int plane, int eveChannel, ushort[] targetBuffer);

        public abstract void ReadUInt32(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, int frame, int plane, int eveChannel, uint[] targetBuffer);

        public abstract void ReadSingle(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, int frame, int plane, int eveChannel, float[] targetBuffer);
    }

    public partial class ImageDataCoordinates
    {
    }

    public partial class PerformanceSettings
    {
    }

    /// <summary>Pixels of a rendered scene (rows of 32-bit BGRA); the stand-in renders nothing, so buffers are empty.</summary>
    public class SceneBuffer
    {
        public static readonly SceneBuffer Empty = new SceneBuffer(0, 0, new byte[0]);

        public SceneBuffer(int width, int height, byte[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        public byte[] Pixels { get; }
    }

    public partial class GpuProperties
    {
    }

    public partial class EveCamera
    {
    }

    public partial class EveController
    {
    }

    public partial class UISettings
    {
    }

    public partial class SliceInteractionState
    {
    }

    public interface IViewerObjectSupport
    {
    }

    public interface ISliceInteractionHandler
    {
    }

    public interface IMoviePlayerAware
    {
    }

    public interface IOfflineRenderProgress
    {
    }

    public interface ICancelationSource
    {
    }

    public interface ISliceAwareInteractor
    {
    }

    public interface IViewerCoordinateTransformer
    {
    }

}

namespace calnera.eve.model
{
    public partial class EveModel
    {
    }

    public partial class EveModelChangedEventArgs : EventArgs
    {
    }

}

namespace calnera.eve.support
{
    /// <summary>Helpers of the engine's support library.</summary>
    /// <summary>Angle conversions of the engine's geometry helpers.</summary>
    public static class GeometryOperations
    {
        public const float DegToRad = (float)(Math.PI / 180.0);

        public const float RadToDeg = (float)(180.0 / Math.PI);
    }

    public static partial class Utilities
    {
        /// <summary>Physical memory of the machine in KB (MemTotal of /proc/meminfo); 0 where it cannot be read.</summary>
        public static ulong GetTotalPhysKB()
        {
            try
            {
                foreach (var line in System.IO.File.ReadLines("/proc/meminfo"))
                    if (line.StartsWith("MemTotal:"))
                        return ulong.Parse(line.Substring(9).Trim().Split(' ')[0]);
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>The pixel position in the render target as parts of its size (0..1, y up as the image plane).</summary>
        public static System.Drawing.PointF AbsoluteToNormalizedScreenPosition(RenderSettings settings, System.Drawing.Point location)
        {
            float width = Math.Max(1, settings.RenderWidth), height = Math.Max(1, settings.RenderHeight);
            return new System.Drawing.PointF(location.X / width, 1f - location.Y / height);
        }

        /// <summary>
        /// Whether the normalised screen point lies inside the polygon of the render-space corners as the camera
        /// shows it, and how far the polygon's centre is from the camera.
        /// </summary>
        public static IntersectionResult CheckIntersection(calnera.eve.model.EveModel model, System.Drawing.PointF point, IList<SharpDX.Vector3> corners, bool applyModelTransform)
        {
            var settings = model.RenderSettings;
            var camera = settings.Camera;
            var projected = new List<System.Drawing.PointF>();
            SharpDX.Vector3 centre = SharpDX.Vector3.Zero;
            foreach (var corner in corners)
            {
                projected.Add(camera.ProjectToImageplane(corner, settings));
                centre += corner;
            }
            if (corners.Count > 0)
                centre /= corners.Count;
            if (applyModelTransform)
                centre = SharpDX.Vector3.TransformCoordinate(centre, camera.ModelTransform);
            bool inside = false;
            for (int i = 0, j = projected.Count - 1; i < projected.Count; j = i++)
            {
                var a = projected[i];
                var b = projected[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return new IntersectionResult { IsHit = inside, Depth = SharpDX.Vector3.Distance(camera.Position, centre) };
        }

        /// <summary>A hit of a screen point on a polygon: whether it hit, and the polygon's distance from the camera.</summary>
        public struct IntersectionResult
        {
            public bool IsHit { get; set; }
            public float Depth { get; set; }
        }

        /// <summary>Scales a voxel size so the largest extent of the region (dimension times voxel size) is 1.</summary>
        public static SharpDX.Vector3 NormalizeDimension(SharpDX.Vector3 voxelScaling, SharpDX.Vector3 dimension)
        {
            var extent = voxelScaling * dimension;
            float max = Math.Max(extent.X, Math.Max(extent.Y, extent.Z));
            return max <= 0 ? voxelScaling : voxelScaling / max;
        }
    }

    /// <summary>The profiler the engine and the viewer write steps to; null when profiling is off.</summary>
    public static class EveProfiler
    {
        public static IProfiler Instance;
    }

    public interface IProfiler
    {
        IProfilingStep Step(string name);
    }

    public interface IProfilingStep : IDisposable
    {
        void SetArg(string name, string value);
    }

}

namespace calnera.eve.Rendering
{
    public partial struct PickingSample
    {
    }

    public partial class EngineNotificationEventArgs : EventArgs
    {
    }

}

namespace calnera.eve.Rendering.Geometry
{
    public partial struct GeometryRenderStyle
    {
    }

}

namespace calnera.eve.Rendering.Interfacing
{
    public static partial class GpuPropertiesCollector
    {
    }

}

namespace calnera.eve.Rendering.SceneObjects
{
    public partial class HandleInteractionEventArgs : EventArgs
    {
        public BoxedScreenSizeHandle Handle { get; set; }

        public (float, float) MouseDelta { get; set; }
    }

    /// <summary>
    /// A handle geometry in the scene that keeps its size on screen; the engine's interactor raises
    /// hover and drag events on it (none here: the stand-in takes no mouse input).
    /// </summary>
    /// <summary>The colours the engine draws interaction handles with.</summary>
    public class Handle
    {
        public static SharpDX.Color3 DefaultColor { get; set; } = new SharpDX.Color3(1f, 0.8f, 0f);

        public static SharpDX.Color3 DefaultColorDisabled { get; set; } = new SharpDX.Color3(0.5f, 0.5f, 0.5f);
    }

    public class BoxedScreenSizeHandle : Handle
    {
        private readonly calnera.eve.GeometryInstance m_geometry;
        private readonly calnera.eve.model.EveModel m_model;

        public BoxedScreenSizeHandle(calnera.eve.GeometryInstance geometry, calnera.eve.model.EveModel model)
        {
            m_geometry = geometry;
            m_model = model;
        }

        public event EventHandler<HandleInteractionEventArgs> HoverStarted;
        public event EventHandler<HandleInteractionEventArgs> HoverEnded;
        public event EventHandler<HandleInteractionEventArgs> InteractionStarted;
        public event EventHandler<HandleInteractionEventArgs> Interacting;
        public event EventHandler<HandleInteractionEventArgs> InteractionEnded;

        public SharpDX.Vector3 BoxSize { get; set; }

        /// <summary>The model's dimensions scaled so the largest is 1; the handle keeps its size on screen relative to them.</summary>
        public SharpDX.Vector3 NormalizedModelDimensions { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsHovered { get; private set; }
        public bool IsInteracting { get; private set; }
        public float Opacity { get; set; } = 1f;

        public bool IsVisible
        {
            get => m_geometry.Visible;
            set => m_geometry.Visible = value;
        }

        public SharpDX.Vector3 Position
        {
            get => m_geometry.Position;
            set => m_geometry.Position = value;
        }

        public SharpDX.Vector3 Rotation
        {
            get => m_geometry.Rotation;
            set => m_geometry.Rotation = value;
        }

        public SharpDX.Vector3 Scaling
        {
            get => m_geometry.Scaling;
            set => m_geometry.Scaling = value;
        }

        /// <summary>Puts the handle's geometry into the scene.</summary>
        public virtual void Init()
        {
            m_model?.SceneGeometry.Add(m_geometry, calnera.eve.UsageHint.Sphere);
        }

        /// <summary>Takes the handle's geometry out of the scene.</summary>
        public void Cleanup()
        {
            m_model?.SceneGeometry.Remove(m_geometry, calnera.eve.UsageHint.Sphere);
        }
    }

}

namespace calnera.eve.Overlays
{
    /// <summary>
    /// A 2D shape the engine draws over the rendered scene; shapes are shown until hidden.
    /// </summary>
    public abstract class OverlayShape
    {
        public bool IsVisible { get; set; } = true;
    }

    /// <summary>
    /// Keeps the overlay shapes of one engine instance in the order they were added.
    /// </summary>
    public class OverlayManager
    {
        private readonly List<OverlayShape> m_shapes = new List<OverlayShape>();

        public IReadOnlyList<OverlayShape> Shapes => m_shapes;

        public void AddShape(OverlayShape shape)
        {
            if (!m_shapes.Contains(shape))
                m_shapes.Add(shape);
        }

        public void RemoveShape(OverlayShape shape)
        {
            m_shapes.Remove(shape);
        }
    }

    /// <summary>
    /// An image of width x height pixels (4 bytes each) placed at X, Y of the viewer.
    /// </summary>
    public class ImageOverlayShape : OverlayShape
    {
        public ImageOverlayShape(byte[] pixelData, int width, int height, int x, int y)
        {
            PixelData = pixelData;
            Width = width;
            Height = height;
            X = x;
            Y = y;
        }

        public byte[] PixelData { get; private set; }

        public int Width { get; }

        public int Height { get; }

        public int X { get; set; }

        public int Y { get; set; }

        public void SetPixelData(byte[] pixelData)
        {
            PixelData = pixelData;
        }
    }

    /// <summary>A path of line segments drawn over the scene.</summary>
    public partial class PathOverlayShape : OverlayShape
    {
        public List<System.Windows.Media.LineSegment> LineSegments { get; } = new List<System.Windows.Media.LineSegment>();

        public double StrokeThickness { get; set; } = 1.0;

        public SharpDX.Color StrokeColor { get; set; }

        public SharpDX.Color FillColor { get; set; }

        /// <summary>Whether the last point joins the first (a filled outline).</summary>
        public bool IsClosed { get; set; }

        public void AddLineSegment(System.Windows.Media.LineSegment segment)
        {
            LineSegments.Add(segment);
        }
    }

    public enum ShapeType
    {
        Rectangle, Ellipse
    }

    /// <summary>A rectangle or ellipse drawn over the scene, in view pixels.</summary>
    public class SimpleOverlayShape : OverlayShape
    {
        public SimpleOverlayShape(ShapeType shapeType, SharpDX.Rectangle bounds, SharpDX.Color strokeColor, SharpDX.Color fillColor, float strokeThickness)
        {
            ShapeType = shapeType;
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
            StrokeColor = strokeColor;
            FillColor = fillColor;
            StrokeThickness = strokeThickness;
        }

        public ShapeType ShapeType { get; set; }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public SharpDX.Color StrokeColor { get; set; }

        public SharpDX.Color FillColor { get; set; }

        public float StrokeThickness { get; set; }
    }

}

namespace calnera.eve.Interaction
{
    public partial class TrackballInteractor
    {
    }

    public partial class ZoomInteractor
    {
    }

    public partial class PanningInteractor
    {
    }

    public partial class FPSInteractor
    {
    }

}

namespace calnera.eve.data
{
    /// <summary>A volume size in voxels (x, y, z); Empty is 0 x 0 x 0.</summary>
    public class BlockSize
    {
        public static readonly BlockSize Empty = new BlockSize(0, 0, 0);

        public BlockSize(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public int X { get; }

        public int Y { get; }

        public int Z { get; }
    }

}

namespace calnera.eve.PerformanceEvaluation
{
    public partial class PerformanceTestResult
    {
    }

    public static partial class PerformanceEvaluator
    {
    }

}

namespace calnera.eve.ImageDataService.Rendering
{
    internal static class NamespaceMarker { }
}

namespace calnera.eve.session
{
    internal static class NamespaceMarker { }
}

namespace calnera.eve.interaction
{
    internal static class NamespaceMarker { }
}

namespace calnera.eve.CollisionDetection
{
    internal static class NamespaceMarker { }
}

namespace EveCore3
{
    internal static class NamespaceMarker { }
}

namespace EveCore3.Desktop
{
    internal static class NamespaceMarker { }
}

namespace EveCore3.Render
{
    internal static class NamespaceMarker { }
}

namespace EveCore3.Scene
{
    internal static class NamespaceMarker { }
}
