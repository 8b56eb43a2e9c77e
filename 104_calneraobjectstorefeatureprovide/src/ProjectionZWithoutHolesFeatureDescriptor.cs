/*
 * Produces the same projected measurements as ProjectionZFeatureDescriptor, but on the mask after
 * FillInclusions, under its own ID and a "WithoutHoles" category. Its flow matches that descriptor
 * step for step and reuses its CalculateCircumference. Both therefore emit ProjectionZFeature
 * records that differ only in the mask they measure.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.units;
using System.Threading;

namespace calnera.objectstore.featureprovider;


public class ProjectionZWithoutHolesFeatureDescriptor
  : FeatureDescriptor<ProjectionZFeature>
{
    public const string ID = "calnera.analysis.features.projected-properties-without-holes";

    public ProjectionZWithoutHolesFeatureDescriptor()
      : base(id: ID, name: "Projection (XY/Z, Filled Holes)")
    {
        Categories = ["WithoutHoles"];
    }

    public override string Group => "Segments";

    public override ObjectParts GetRequiredParts()
    => ObjectParts.Pixels | ObjectParts.RegionMask;

    public override bool IsObjectSupported(byte objectTypeID)
      => objectTypeID == (byte)ObjectTypes.Segment;

    public override ProjectionZFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var obj = context.GetObject(objectId);
        if (obj == null)
        {
            return null;
        }
        // Segments and tissue structures pass; any other type gives null.
        if (obj.NumericTypeId != (byte)ObjectTypes.Segment && obj.NumericTypeId != (byte)ObjectId.TissueStructure)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(obj);

        // FillInclusions runs after ZProjection, so it acts on the flattened mask. The voxel
        // count, circumference and mesh values below all use this result.
        RegionMask projInclusions = obj.GetRegionMask().ZProjection().FillInclusions();

        var voxelCount = projInclusions.GetVoxelCount();
        // Area is pixel count times pixel footprint, exactly as in the unfilled descriptor.
        double area = voxelCount * pixelSize.X * pixelSize.Y;
        double circumference = ProjectionZFeatureDescriptor.CalculateCircumference(projInclusions, pixelSize);

        MarchingSquaresBasedFeatureCalculator.CalculateMarchingSquareFeature(projInclusions, pixelSize, token,
                                                                             out double meshArea,
                                                                             out double meshCircumference);

        // Roundness uses the same 4πA/P² formula as the other descriptor. A zero circumference
        // gives NaN or infinity under double arithmetic.
        return new ProjectionZFeature
        {
            VoxelCount = voxelCount,
            VoxelArea = Area.SquareMicroMeters(area).Value,
            VoxelCircumference = Length.Micrometers(circumference).Value,
            VoxelRoundness = 4 * Math.PI * area / (circumference * circumference),
            MeshArea = Area.SquareMicroMeters(meshArea).Value,
            MeshCircumference = Length.Micrometers(meshCircumference).Value,
            MeshRoundness = 4 * Math.PI * meshArea / (meshCircumference * meshCircumference)
        };
    }
}
