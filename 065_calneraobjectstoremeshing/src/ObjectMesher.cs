/*
 * Builds a surface mesh for a segment object. GetMesh derives per-axis scale-down factors from the
 * quality's voxel cap and optionally smooths the region mask with BinarySmoothing. It then wraps
 * the mask in a DataProviderDC, runs Mesher and applies high-order smoothing. GetGeoInstance turns
 * the result into a coloured GeometryInstance, returning null for a missing mesh or a cancelled
 * monitor.
 */
using calnera.eve;
using calnera.eve.meshing;
using calnera.ImageAbstraction;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.regionmask;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Drawing;

namespace calnera.objectstore.meshing;

public static class ObjectMesher
{
    private static readonly ILogger Log;

    static ObjectMesher()
    {
        Log = LogManager.GetLogger(typeof(ObjectMesher));
        Limits.MaxVertices = int.MaxValue;
    }

    public static GeometryInstance GetGeoInstance(SegmentObject segment, ObjectMeshingSettings settings, MeshingProgressMonitor monitor)
    {
        var mesh = GetMesh(segment, settings, monitor);
        if (null == mesh || monitor.IsCanceled)
        {
            return null;
        }

        var geoInstance = MeshUtilities.ConvertMeshToGeometricObject(mesh);
        // GetColor yields an ARGB int; alpha is dropped and the channels are scaled to 0-1.
        var segmentFillColor = System.Drawing.Color.FromArgb(ObjectColor.GetColor(segment.Id, segment.Color));
        geoInstance.SurfaceColor = new Color3(segmentFillColor.R / 255.0f, segmentFillColor.G / 255.0f, segmentFillColor.B / 255.0f);
        return geoInstance;
    }

    public static MesherResult GetMesh(SegmentObject segment, ObjectMeshingSettings settings, MeshingProgressMonitor monitor)
    {
        // A segment without geometries yields null before any work.
        if (segment?.Geometries == null || monitor.IsCanceled)
        {
            return null;
        }

        var segmentSizeX = segment.Bounds.SizeX;
        var segmentSizeY = segment.Bounds.SizeY;
        var segmentSizeZ = segment.Bounds.SizeZ;
        var minSegmentDim = Math.Min(Math.Min(segmentSizeX, segmentSizeY), segmentSizeZ);
        // The quality's voxel cap sets the scale-down factors, which GetSamplingResolution later
        // turns into sample counts.
        var voxelCountTarget = MeshUtilities.GetVoxelCountCap(settings.SurfaceQuality);
        (var areaScaleDownX, var areaScaleDownY, var areaScaleDownZ) =
            MeshUtilities.CalculateDataScaling(
                    segmentSizeX,
                    segmentSizeY,
                    segmentSizeZ,
                    voxelCountTarget,
                    new Vector3?()
            );

        var regionMask = segment.GetRegionMask();
        // Smoothing needs both the setting and a positive window-size preference.
        if (settings.UseBinarySmoothing && MeshingPreferences.BinarySmoothingWindowSize > 0)
        {
            regionMask = ApplyBinarySmoothing(settings, regionMask, monitor);
        }

        if (monitor.IsCanceled) return null;
        var dataProvider = new DataProviderDC(regionMask);
        var samplingResolution = DataProviderDC.GetSamplingResolution(segmentSizeX, segmentSizeY, segmentSizeZ, areaScaleDownX, areaScaleDownY, areaScaleDownZ);
        var mesherSettings = GetMesherSettings(dataProvider, samplingResolution, settings, minSegmentDim);
        var mesherResult = Mesher.Run(mesherSettings, monitor, monitor.Token);

        // for removing broken non-manifold artefacts (holes in manifold mesh)
        if (!monitor.IsCanceled && mesherResult != null)
            mesherResult.HighOrderSmooth(SmoothType.Uniform, settings.SmoothingIterations, 0.75f, settings.MaxSurfaceAreaMetricRatio);

        return mesherResult;
    }

    private static RegionMask3D ApplyBinarySmoothing(ObjectMeshingSettings settings, RegionMask3D regionMask, MeshingProgressMonitor monitor)
    {
        var windowSize = MeshingPreferences.BinarySmoothingWindowSize;
        // Computed in long to avoid int overflow. Volumes up to ten window cubes stay unsmoothed:
        // window 5 needs more than 1250 voxels, so a 10x10x10 box (1000) is skipped.
        var minimumVolumeSize = (long)windowSize * windowSize * windowSize * 10;
        var volumeSize = (long)regionMask.SizeX * regionMask.SizeY * regionMask.SizeZ;
        if (volumeSize <= minimumVolumeSize)
        {
            Log.Debug($"Skipping binary smoothing due to small volume size. " +
                           $"Volume size: {volumeSize}, Minimum required: {minimumVolumeSize}");
            return regionMask;
        }

        var smoothedRegionMask = BinarySmoothing.Apply(regionMask, settings, monitor);
        // Falls back to the input mask when smoothing returned nothing or left an empty mask.
        return (smoothedRegionMask == null || smoothedRegionMask.IsEmpty) ? regionMask : smoothedRegionMask;
    }

    private static MesherSettings GetMesherSettings(DataProviderDC dataProviderDC, Int3 samplingResolution, ObjectMeshingSettings settings, int minSegmentDim)
    {
        // Adaptivity follows the simplification flag, and only then is an error tolerance set.
        var mesherSettings = new MesherSettings(dataProviderDC, samplingResolution)
        {
            OptimizeVertices = false,

            MaxDegreeOfParallelism = MeshingPreferences.MaxParallelMeshPatchCount,
            UseISPC = MeshingPreferences.UseISPC,

            Adaptive = settings.UseMeshSimplification,
        };
        if (settings.UseMeshSimplification)
        {
            mesherSettings.ErrorTolerance = CalculateErrorTolerance(settings.ErrorToleranceFactor, minSegmentDim, mesherSettings.VoxelSize, settings.PixelSize);
        }

        return mesherSettings;
    }

    private static float CalculateErrorTolerance(float errorToleranceFactor, int minSegmentDim, Vector3 voxelSize, PixelSize pixelSize)
    {
        // The tolerance scales with the smallest segment dimension and voxel edge: factor 0.5,
        // dimension 40 and voxel size 0.25 give 5.
        var minVoxelSize = Math.Min(Math.Min(voxelSize.X, voxelSize.Y), voxelSize.Z);
        var errorToleranceVoxDist = errorToleranceFactor * minSegmentDim * minVoxelSize;
        return errorToleranceVoxDist;
    }
}
