// Scene geometry of the EVE render engine stand-in (see EveCoreControl.cs): the instances, tracks
// and settings the viewer hands over are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.eve.Rendering.Geometry;
using SharpDX;

namespace calnera.eve
{
    public enum StylizeMode { None, Off, Full, FullSilhouette, HighlightWithBase, Hovered }

    public enum TrackColorMode { FixedColor, Classification, Cycles }

    /// <summary>On which of the three clipping planes a geometry is clipped.</summary>
    public class GeometryClipState
    {
        public bool ClipOnPlane1 { get; set; }
        public bool ClipOnPlane2 { get; set; }
        public bool ClipOnPlane3 { get; set; }
        public bool Any => ClipOnPlane1 || ClipOnPlane2 || ClipOnPlane3;
    }

    public class GeometryClippingRegion
    {
        public Vector3 CustomClipRegionLower { get; set; }
        public Vector3 CustomClipRegionUpper { get; set; }
    }

    public class DataRefreshRequest
    {
        public int[] Frames { get; set; }
    }

    public class TrackPoint
    {
        public TrackPoint(long segmentId, Vector3 position, Vector3 color, int timePoint)
        {
            SegmentId = segmentId;
            Position = position;
            Color = color;
            TimePoint = timePoint;
        }

        public long SegmentId { get; }
        public Vector3 Position { get; }
        public Vector3 Color { get; set; }
        public int TimePoint { get; }
    }

    public partial class TrackSection
    {
        public TrackSection(TrackPoint startPoint, TrackPoint endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public TrackPoint StartPoint { get; }
        public TrackPoint EndPoint { get; }
    }

    /// <summary>A track: its sections from point to point and how it is drawn.</summary>
    public partial class Track3D
    {
        private static int s_nextId;
        private readonly List<TrackSection> m_sections = new List<TrackSection>();

        public int GeometryId { get; } = System.Threading.Interlocked.Increment(ref s_nextId);
        public IReadOnlyList<TrackSection> TrackSections => m_sections;
        public string Name { get; set; }
        public Vector3 Color { get; set; }
        public Vector3 BackdropColor { get; set; }
        public float LineWidth { get; set; } = 1f;
        public float Opacity { get; set; } = 1f;
        public float ShineThroughness { get; set; }
        public bool RenderBackdrop { get; set; }
        public bool RenderHalo { get; set; }
        public bool Visible { get; set; } = true;
        public TrackColorMode ColorMode { get; set; }
        public GeometryClipState ClipState { get; set; } = new GeometryClipState();

        public void AddTrackSection(TrackSection section) => m_sections.Add(section);
    }

    /// <summary>The tracks of a scene and their colour gradient.</summary>
    public class TrackCollection
    {
        private readonly List<Track3D> m_tracks = new List<Track3D>();

        public IReadOnlyList<Track3D> Tracks => m_tracks;
        public IList<Color3> TrackGradient { get; private set; } = new List<Color3>();

        public void AddTrack(Track3D track) => m_tracks.Add(track);

        public void RemoveRange(IEnumerable<Track3D> tracks)
        {
            foreach (var t in tracks.ToList())
                m_tracks.Remove(t);
        }

        public void ClearTrackCollection() => m_tracks.Clear();

        public void SetTrackGradient(IList<Color3> colors) => TrackGradient = colors;

        public void SetTrackDataDirty()
        {
        }

        public void SetTrackPropsDirty()
        {
        }
    }

    public partial class RenderSettings
    {
        public TrackCollection TrackCollection { get; } = new TrackCollection();
    }

    public partial class GeometryInstance
    {
        public GeometryInstance(GeometricObject geometry)
            : this(geometry, UsageHint.Normal)
        {
        }

        public Color3 BackdropColor { get; set; }
        public GeometryClipState ClipState { get; set; } = new GeometryClipState();
        public GeometryClippingRegion CustomClippingRegion { get; set; }
        public float LineWidth { get; set; } = 1f;
        public bool RenderBackdrop { get; set; }
        public GeometryRenderStyle RenderStyle { get; set; } = new GeometryRenderStyle();
        public StylizeMode StylizeMode { get; set; }
        public bool SupportClipping { get; set; } = true;

        public void Rescale(Vector3 factors) => Scaling = Scaling * factors;

        public GeometryInstance getDeepCopy()
        {
            var copy = (GeometryInstance)MemberwiseClone();
            return copy;
        }
    }

    /// <summary>Settings for all geometry of a scene.</summary>
    public class SceneGeometrySettings
    {
        public bool ShowGeometry { get; set; } = true;
        public bool ClipGeometryOnVolumeBounds { get; set; }
        public float DefaultGeometryShinethrough { get; set; }
        public float DefaultTrackWidth { get; set; } = 1f;
        public float LineWidth { get; set; } = 1f;
        public bool DimFuture { get; set; }
        public int DragonTailLength { get; set; }
        public float DragonTailFalloff { get; set; }
        public int LookAheadLength { get; set; }
        public bool EnableDragonTail { get; set; }
        public bool EnableTrackGeometry { get; set; } = true;
        public bool EnableTrackSpots { get; set; }
        public bool EnableTrackVectors { get; set; }
        public int LevelsOfTranslucency { get; set; } = 1;
    }

    /// <summary>Geometry instances of a scene by id.</summary>
    public partial class SceneGeometry
    {
        private readonly Dictionary<int, GeometryInstance> m_instances = new Dictionary<int, GeometryInstance>();
        private readonly object m_lock = new object();

        public SceneGeometrySettings Settings { get; } = new SceneGeometrySettings();

        /// <summary>On which clipping planes the scene's geometry is clipped.</summary>
        public GeometryClipState ClipState { get; set; } = new GeometryClipState();

        public int PropsDirtyCount { get; private set; }

        public IReadOnlyCollection<GeometryInstance> Instances
        {
            get { lock (m_lock) return m_instances.Values.ToList(); }
        }

        public void Add(IEnumerable<GeometryInstance> instances) => Add(instances, UsageHint.Normal);

        public void Add(IEnumerable<GeometryInstance> instances, UsageHint hint)
        {
            lock (m_lock)
                foreach (var i in instances)
                    m_instances[i.InstanceId] = i;
        }

        public void Add(GeometryInstance instance, UsageHint hint = UsageHint.Normal) => Add(new[] { instance }, hint);

        public void Remove(IEnumerable<GeometryInstance> instances, UsageHint hint = UsageHint.Normal)
        {
            lock (m_lock)
                foreach (var i in instances)
                    m_instances.Remove(i.InstanceId);
        }

        public void Remove(GeometryInstance instance, UsageHint hint = UsageHint.Normal) => Remove(new[] { instance }, hint);

        public void RemoveTriangles(IEnumerable<GeometryInstance> instances, UsageHint hint) => Remove(instances, hint);

        public void RemoveLines(IEnumerable<GeometryInstance> instances, UsageHint hint) => Remove(instances, hint);

        public void ClearAll()
        {
            lock (m_lock)
                m_instances.Clear();
        }

        public GeometryInstance GetGeometryInstanceById(int id)
        {
            lock (m_lock)
                return m_instances.TryGetValue(id, out var i) ? i : null;
        }

        public void RunBatchUpdate(Action<SceneGeometry> update) => update(this);

        public void SetAllPropsDirty() => PropsDirtyCount++;

        public void SetPropsDirty() => PropsDirtyCount++;

        public void SetPropsDirty(UsageHint hint) => PropsDirtyCount++;
    }

    public static partial class GeometryProvider
    {
        /// <summary>A UV sphere of the radius around the origin.</summary>
        public static GeometricObject ProvideSphere(float radius, int slices, int stacks, bool flag = false)
        {
            var v = new List<float>();
            var f = new List<int>();
            for (int i = 0; i <= stacks; i++)
            {
                double phi = Math.PI * i / stacks;
                for (int j = 0; j <= slices; j++)
                {
                    double theta = 2 * Math.PI * j / slices;
                    v.Add((float)(radius * Math.Sin(phi) * Math.Cos(theta)));
                    v.Add((float)(radius * Math.Cos(phi)));
                    v.Add((float)(radius * Math.Sin(phi) * Math.Sin(theta)));
                }
            }
            for (int i = 0; i < stacks; i++)
                for (int j = 0; j < slices; j++)
                {
                    int a = i * (slices + 1) + j, b = a + slices + 1;
                    f.AddRange(new[] { a, b, a + 1, b, b + 1, a + 1 });
                }
            var g = new GeometricObject(v.ToArray(), null, f.ToArray()) { GeometryType = GeometryType.Sphere };
            g.GenerateNormalsFromVertices();
            return g;
        }

        /// <summary>A cone of the height and base radius along +Y, its base optionally closed.</summary>
        public static GeometricObject ProvideCone(float height, float radius, int slices, bool closeBase, bool flag)
        {
            var v = new List<float> { 0, height, 0, 0, 0, 0 };
            var f = new List<int>();
            for (int j = 0; j < slices; j++)
            {
                double theta = 2 * Math.PI * j / slices;
                v.Add((float)(radius * Math.Cos(theta)));
                v.Add(0);
                v.Add((float)(radius * Math.Sin(theta)));
            }
            for (int j = 0; j < slices; j++)
            {
                int a = 2 + j, b = 2 + (j + 1) % slices;
                f.AddRange(new[] { 0, b, a });
                if (closeBase) f.AddRange(new[] { 1, a, b });
            }
            var g = new GeometricObject(v.ToArray(), null, f.ToArray()) { GeometryType = GeometryType.Custom };
            g.GenerateNormalsFromVertices();
            return g;
        }

        public static GeometricObject ProvidePoint(Vector3 point)
        {
            var g = new GeometricObject { GeometryType = GeometryType.Point };
            g.addVertex(new Vertex(point.X, point.Y, point.Z));
            return g;
        }

        public static GeometricObject ProvideLinestrip(IEnumerable<Vector3> points)
        {
            var g = new GeometricObject { GeometryType = GeometryType.LineStrip };
            foreach (var p in points)
                g.addVertex(new Vertex(p.X, p.Y, p.Z));
            return g;
        }

        /// <summary>Separate lines, two points each.</summary>
        public static GeometricObject ProvideLineSet(List<Vector3> points)
        {
            var g = ProvideLinestrip(points);
            g.GeometryType = GeometryType.Line;
            return g;
        }
    }
}

namespace calnera.eve.Rendering.Geometry
{
    /// <summary>How a geometry is drawn; a value, changed by copies (with).</summary>
    public partial struct GeometryRenderStyle
    {
        public GeometryRenderStyle()
        {
            Opacity = 1f;
            GlassTransparency = 0f;
            ShineThroughness = 0f;
            RenderMode = GeometryRenderMode.Phong;
            UseLighting = true;
        }

        public float Opacity { get; set; }
        public float GlassTransparency { get; set; }
        public float ShineThroughness { get; set; }
        public GeometryRenderMode RenderMode { get; set; }
        public bool UseLighting { get; set; }
    }
}

namespace calnera.eve.PerformanceEvaluation
{
    public partial class PerformanceTestResult
    {
        public double CpuTime { get; set; }
        public Dictionary<string, double> GpuAverages { get; } = new Dictionary<string, double>();
    }

    /// <summary>Scores of a performance test: 100 for a reference machine, more for faster ones; 0 without timings.</summary>
    public static class PerformanceScore
    {
        private const double ReferenceCpuTime = 1000.0;
        private const double ReferenceGpuTime = 10.0;

        public static (int Cpu, int Gpu) Calculate(PerformanceTestResult result)
        {
            if (result == null)
                return (0, 0);
            int cpu = result.CpuTime > 0 ? (int)(100.0 * ReferenceCpuTime / result.CpuTime) : 0;
            double gpuTime = result.GpuAverages.Count > 0 ? System.Linq.Enumerable.Average(result.GpuAverages.Values) : 0;
            int gpu = gpuTime > 0 ? (int)(100.0 * ReferenceGpuTime / gpuTime) : 0;
            return (cpu, gpu);
        }
    }

    public static partial class PerformanceEvaluator
    {
        /// <summary>The stand-in has no GPU to test: an empty result.</summary>
        public static PerformanceTestResult RunPerformanceTest(byte[] sessionKey) => new PerformanceTestResult();
    }
}

namespace calnera.eve.Rendering.Interfacing
{
    public static partial class GpuPropertiesCollector
    {
        /// <summary>The stand-in finds no OpenGL 4.6 GPU.</summary>
        public static GpuProperties CollectFullGpuInfo(byte[] sessionKey, System.Windows.Forms.Control window) => new GpuProperties { ErrorMessage = "OpenGL 4.6 is not supported" };
    }
}
