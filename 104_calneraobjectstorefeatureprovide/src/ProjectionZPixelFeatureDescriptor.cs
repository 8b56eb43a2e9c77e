/*
 * Measures the z projection of a segment or Blob3D object in pixel terms.
 * RegionMaskOperations3D.ZProjection projects the object's region mask. Area and circumference are
 * then taken both by voxel counting and by the marching-squares calculator, and each pair gives a
 * roundness value.
 */
using System;
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

public class ProjectionZPixelFeatureDescriptor : FeatureDescriptor<ProjectionZPixelFeature>
{
    public const string ID = "calnera.analysis.features.projected-properties-pixel";

    public ProjectionZPixelFeatureDescriptor() :
        base(ID, "Projection (XY/Z, Pixel)")
    {
        Categories = ["Advanced"];
    }

    public override string Group => "Segments";

    public override ProjectionZPixelFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var calneraObject = context.GetObject(objectId);
        if (null == calneraObject)
        {
            return null;
        }

        // Objects of any other numeric type return null rather than throwing.
        if ((calneraObject.NumericTypeId != (byte)ObjectTypes.Segment)
            && (calneraObject.NumericTypeId != (byte)NumericTypeId.Blob3D))
        {
            return null;
        }

        var pixelSize = PixelSize.Default;

        var mask = RegionMaskOperations3D.ZProjection(calneraObject.GetRegionMask());

        // Area is the voxel count scaled by pixel width and height; 50 voxels with a pixel size of
        // 1 by 1 give 50.
        var voxelArea = mask.GetVoxelCount() * pixelSize.X * pixelSize.Y;
        var voxelCircum = ProjectionZFeatureDescriptor.CalculateCircumference(mask, pixelSize);
        MarchingSquaresBasedFeatureCalculator.CalculateMarchingSquareFeature(mask, pixelSize, token,
            out var meshArea, out var meshCircum);

        // Roundness is 4πA/P², which is 1 for a circle; a 10 by 10 square with area 100 and
        // perimeter 40 gives 4π·100/1600 ≈ 0.785.
        var feature = new ProjectionZPixelFeature
        {
            VoxelArea = voxelArea,
            VoxelCircumference = voxelCircum,
            VoxelRoundness = 4 * Math.PI * voxelArea / (voxelCircum * voxelCircum),
            MeshArea = meshArea,
            MeshCircumference = meshCircum,
            MeshRoundness = 4 * Math.PI * meshArea / (meshCircum * meshCircum),
        };

        return feature;
    }

    public override ObjectParts GetRequiredParts()
    {
        return ObjectParts.Geometry;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == (byte)ObjectTypes.Segment)
        {
            return true;
        }
        return false;
    }
}
