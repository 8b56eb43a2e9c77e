using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.interop
{
    /// <summary>Orthogonal plane a clipping slice lies in.</summary>
    public enum ClippingPlane
    {
        XYPlane,
        XZPlane,
        YZPlane,
        XPlane,
        YPlane,
        ZPlane
    }

    /// <summary>Light model of a 3D viewer.</summary>
    public enum LightMode
    {
        Uniform,
        Point,
        Directional
    }

    /// <summary>Whether a channel is coloured by one colour or by a gradient.</summary>
    public enum ChannelColorMode
    {
        SingleColor,
        UseGradient
    }

    /// <summary>Whether a channel's intensities map linearly or through a gradation curve.</summary>
    public enum ColorMode
    {
        Linear,
        Gradation
    }

    /// <summary>One clipping slice of a 3D viewer.</summary>
    public class ClippingProperties
    {
        public ClippingPlane ClippingPlane { get; set; }
        public bool Enabled { get; set; }
        public bool ClipNormal { get; set; }
        public bool ClipCounterNormal { get; set; }
        public bool ApplyClippingToVolumeRendering { get; set; }
        public bool OutlineVisible { get; set; }
        public Vector3 Position { get; set; }
        public float Angle1 { get; set; }
        public float Angle2 { get; set; }
        public SliceRenderMode RenderMode { get; set; }
        public Color3 Color { get; set; }
    }

    /// <summary>Box, scale and orientation cross shown around the volume.</summary>
    public class SceneProperties
    {
        public bool BoxVisible { get; set; }
        public bool BoxGridVisible { get; set; }
        public bool BoxScaleVisible { get; set; }
        public bool BoxTextVisible { get; set; }
        public bool OrientationCrossVisible { get; set; }
        public bool OrientationCrossOnBox { get; set; }
    }

    /// <summary>Projection of a 3D viewer; a value of -1 or less leaves that setting as it is.</summary>
    public class ProjectionProperties
    {
        public double ScaleZ { get; set; }
        public double ProjectionAngle { get; set; }
        public double Zoom { get; set; }
    }

    /// <summary>Lighting of a 3D viewer.</summary>
    public class LightingProperties
    {
        public LightMode Mode { get; set; }
        public double Azimuth { get; set; }
        public double Elongation { get; set; }
        public double Intensity { get; set; }
        public bool IsTonemappingEnabled { get; set; }
    }

    /// <summary>Display settings of one channel; ranges are normalised to 0..1.</summary>
    public class ChannelProperties
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; }
        public Color3 Color { get; set; }
        public ChannelColorMode ChannelColorMode { get; set; }
        public calnera.ImageAbstraction.ColorGradient ColorGradient { get; set; }
        public ColorMode ColorMode { get; set; }
        public double Gamma { get; set; }
        public PointF[] GammaGradation { get; set; }
        public double RangeMin { get; set; }
        public double RangeMax { get; set; }
    }

    /// <summary>An iso-surface of one channel at one time point; the threshold is a 0..1 fraction of the display range.</summary>
    public class IsoSurfaceProperties
    {
        public int Channel { get; set; }
        public int Time { get; set; }
        public float Threshold { get; set; }
        public bool IsVisible { get; set; }
        public Color3 Color { get; set; }
    }

    /// <summary>Opacity curve of a channel as points in 0..1.</summary>
    public class OpacityGradation
    {
        public OpacityGradation(Vector2[] points)
        {
            Points = points;
        }

        public Vector2[] Points { get; }
    }

    /// <summary>A 3D view as the host and remote clients read and set it.</summary>
    public interface IViewModel3d
    {
        CameraProperties Camera { get; set; }
        List<ClippingProperties> Clipping { get; set; }
        SceneProperties SceneProperties { get; set; }
        ProjectionProperties Projection { get; set; }
        LightingProperties Lighting { get; set; }
        List<ChannelProperties> Channels { get; set; }
        RenderMode RenderMode { get; set; }
        List<OpacityGradation> Opacity { get; set; }
        Color3 Background { get; set; }
        List<IsoSurfaceProperties> IsoSurfaces { get; set; }

        void StartInteractiveOperation();

        void EndInteractiveOperation();
    }
}
