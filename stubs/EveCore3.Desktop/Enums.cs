// Enumerations of the EVE render engine stand-in (see EveCoreControl.cs).
using System;

namespace calnera.eve
{
    public enum RenderMode
    {
        None, Off, Volumetric, Transparency, Mip, MIP, MAX, MaximumIntensity, MaximumIntensityProjection, VolumeMip, SingleChannelMIP, EmbossMIP, AverageIntensity, ISO_Surface, Mida, Objects, ObjectsOnly, Slice
    }

    public enum Lightmode
    {
        Disabled, Uniform, Directional, Point, Auto, AmbientDark, MinimalWithDynamicModulationForMPR
    }

    public enum VolumetricEnhancementMode
    {
        None, NoEnhancement, EnhanceLowlights, Hybrid, MIP, EM, TRANSPARENCY_MIP, Transparency
    }

    public enum LodBias
    {
        Auto, Adaptive, Balance, High, Medium, Quality, Speed, OneOverLod, OneOverLodChunk
    }

    public enum DataQualitySetting
    {
        Auto, Adaptive, Preview, Draft, Rough, VERY_LOW, LOW, Low, LowMedium, MEDIUM, Medium, Normal, Standard, HIGH, High, VeryHigh, VERY_HIGH, ExtremelyHigh, ULTRA, CUSTOM
    }

    public enum SliceInteractionEventType
    {
        AddSlice, Changed, MouseMove, SliceHovered, SliceHoverEnded
    }

    public enum ProjectionMode
    {
        Perspective, Perspective3D, AnaglyphRedCyan, SideBySide, Superimposed
    }

    public enum SliceRenderMode
    {
        None, Disabled, Removed, Outline, Etched, ColoredTransparent, TexturedBinary, TexturedOpaque, TexturedTransparent, TransparentCut
    }

    public enum ImageDataLocationStrategy
    {
        PreferClosest, MaximumIntensity, SeparateByLike, SeparateGeoThenData
    }

    [Flags]
    public enum UsageHint : long
    {
        None = 0, Normal = 0, Opaque = 1L << 0, Transparent = 1L << 1, Dynamic = 1L << 2, DynamicDraw = 1L << 3, StaticDraw = 1L << 4, Instancing = 1L << 5, Sphere = 1L << 6, Combine = 1L << 7, All = 1L << 8, Read = 1L << 9, Static = 1L << 10
    }

    public enum ScissoringMode
    {
        Off, On
    }

    public enum EvePixelType
    {
        UInt8, UInt16, UInt32, I16, I32, F0, F32, Float, Float32, Rgb
    }


}


namespace calnera.eve.Rendering
{
    public enum RendererState
    {
        Stopped, Running, CompletedFullHighRes, Error
    }

}

namespace calnera.eve.Rendering.Geometry
{
    public enum GeometryRenderMode
    {
        Phong, Phong2, Phong3, Transparent, Transparency, Glass, GlassTransparent, ShineThroghTransparent, SurfaceWithLines, DepthPrePass, Release
    }

    public enum GeometryType
    {
        TriangleMesh, Triangles = TriangleMesh, TRIANGLE_MESH = TriangleMesh, Filled_Triangle, Line, LineStrip, Point, Sphere, Cylinder, Edge, Custom
    }

}

namespace calnera.eve.Rendering.Interfacing
{
    public enum SamplingQuality
    {
        VeryLow, Low, Medium, High, VeryHigh, Nyquist, NyquistND36, LodBased
    }

}
