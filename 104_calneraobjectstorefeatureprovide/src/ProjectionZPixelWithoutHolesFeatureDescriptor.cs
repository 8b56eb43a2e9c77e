/*
 * Computes the same projection measures as ProjectionZPixelFeatureDescriptor, but on a mask whose
 * inclusions are filled after the z projection. The object's region mask is projected, filled,
 * then measured by voxel counting and by marching squares. Each area and circumference pair yields
 * a roundness.
 */
using System;
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider;

public class ProjectionZPixelWithoutHolesFeatureDescriptor : FeatureDescriptor<ProjectionZPixelFeature>
{
    public const string ID = "calnera.analysis.features.projected-properties-pixel-without-holes";

    public ProjectionZPixelWithoutHolesFeatureDescriptor() :
        base(ID, "Projection (XY/Z, Pixel, Filled Holes)")
    {
        // The extra "WithoutHoles" category separates this variant from the plain projection
        // descriptor, which lists only "Advanced".
        Categories = ["Advanced", "WithoutHoles"];
    }

    public override string Group => "Segments";

    public override ProjectionZPixelFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var calneraObject = context.GetObject(objectId);
        if (null == calneraObject)
        {
            return null;
        }

        // Only the segment and Blob3D numeric types are measured; any other type gives null.
        if ((calneraObject.NumericTypeId != (byte)ObjectTypes.Segment) && (calneraObject.NumericTypeId != (byte)NumericTypeId.Blob3D))
        {
            return null;
        }

        var pixelSize = PixelSize.Default;

        var mask = RegionMaskOperations3D.ZProjection(calneraObject.GetRegionMask());
        // Filling happens after projection, so the voxel count, both circumferences and the mesh
        // area all come from the filled mask; this is the only step that differs from the plain
        // descriptor.
        mask = mask.FillInclusions();

        var voxelArea = mask.GetVoxelCount() * pixelSize.X * pixelSize.Y;
        var voxelCircum = ProjectionZFeatureDescriptor.CalculateCircumference(mask, pixelSize);
        MarchingSquaresBasedFeatureCalculator.CalculateMarchingSquareFeature(mask, pixelSize, token,
            out var meshArea, out var meshCircum);

        // Uses the same roundness formula 4πA/P²: a filled area of 314 with a perimeter of 62.8
        // gives about 1.0.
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
