/*
 * Holds the options that drive object meshing (quality, smoothing, simplification tolerances,
 * pixel size), serialisable to JSON with SurfaceQuality written by name. LiveSettings builds an
 * instance from current meshing preferences.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.meshing.preferences;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.objectstore.meshing;

public class ObjectMeshingSettings
{
    /// <summary>
    /// Voxel caps for each quality from ExtraLow to Native, computed once at type initialisation.
    /// </summary>
    public static readonly long[] SurfaceQualityVoxelCap =
    [
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.ExtraLow), 
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.VeryLow),
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.Low),
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.Medium),
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.High),
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.VeryHigh),
        MeshUtilities.GetVoxelCountCap(SurfaceQuality.Native),
    ];

    /// <summary>
    /// These defaults are not applied to new instances, whose float properties start at 0.
    /// </summary>
    public static float DefaultErrorToleranceFactor => 0.5f;
    public static float DefaultMaxSurfaceAreaMetricRatio => 1.1f;

    public int SmoothingIterations { get; set; }
    
    [JsonConverter(typeof(StringEnumConverter))]
    public SurfaceQuality SurfaceQuality { get; set; }

    public bool UseMeshSimplification { get; set; }

    public float ErrorToleranceFactor { get; set; }
    public float MaxSurfaceAreaMetricRatio { get; set; }
    
    public bool UseBinarySmoothing { get; set; }

    public PixelSize PixelSize { get; set; }

    /// <summary>
    /// A new object on every access, so callers may change it freely; PixelSize is left at its
    /// default.
    /// </summary>
    public static ObjectMeshingSettings LiveSettings =>
        new ObjectMeshingSettings
        {
            SmoothingIterations = MeshingPreferences.LiveSurfaceSmoothing,
            SurfaceQuality = MeshingPreferences.LiveSurfaceQuality,
            UseMeshSimplification = true,
            ErrorToleranceFactor = MeshingPreferences.ErrorToleranceFactor,
            MaxSurfaceAreaMetricRatio = MeshingPreferences.MaxSurfaceAreaMetricRatio,
            UseBinarySmoothing = MeshingPreferences.IsBinarySmoothingEnabled,
        };
}
