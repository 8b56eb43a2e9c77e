/*
 * Measures segment objects on the result of ZProjection applied to their region mask.
 * CreateInstance fetches the object and its pixel size and derives two measures from the pixels:
 * area from the pixel count, and circumference from boundary counts in CalculateCircumference. It
 * takes mesh-based area and circumference from MarchingSquaresBasedFeatureCalculator and packs
 * both sets into one ProjectionZFeature. CalculateCircumference is public static so the
 * filled-holes descriptor can share it.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.units;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider;


public class ProjectionZFeatureDescriptor
  : FeatureDescriptor<ProjectionZFeature>
{
    public const string ID = "calnera.analysis.features.projected-properties";
    public const string Name = "Projection (XY/Z)";

    public ProjectionZFeatureDescriptor()
      : base(id: ID, name: "Projection (XY/Z)")
    {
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
        // Segments and tissue structures both pass this check; any other type yields null rather
        // than an empty feature.
        if (obj.NumericTypeId != (byte)ObjectTypes.Segment && obj.NumericTypeId != (byte)ObjectId.TissueStructure)
        {
            return null;
        }

        var pixelSize = context.GetPixelSize(obj);


        RegionMask regions = obj.GetRegionMask().ZProjection();

        var voxelCount = regions.GetVoxelCount();
        // Area is pixel count times one pixel's footprint, so 100 pixels of 0.5 × 0.5 give 25.
        double area = voxelCount * pixelSize.X * pixelSize.Y;
        double circumference = CalculateCircumference(regions, pixelSize);

        MarchingSquaresBasedFeatureCalculator.CalculateMarchingSquareFeature(regions, pixelSize, token,
                                                                             out double meshArea,
                                                                             out double meshCircumference);

        // Roundness is 4πA/P², which equals 1 for a circle; a 3×2 block of unit pixels gives
        // 4π·6/100 ≈ 0.75. A zero circumference makes the double division yield NaN or infinity
        // rather than throw.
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

    public static double CalculateCircumference(RegionMask mask, PixelSize pixelSize)
    {

        // maximal number of pixels that do belong to circumference of given areas, given the min/max extension
        var numPixelHorz = mask.SelectMany(scanline => scanline.Items).Count() * 2;

        // actual number of pixels that form the y circumference, calculated via symmetric difference of consecutive lines
        long numPixelVert = 0;
        // The range starts one row above Bounds.Y1 and its last step compares Bounds.Y2 with Y2+1,
        // so the top and bottom rows are each diffed against the line just outside them.
        var minYExt = mask.Bounds.Y1 - 1;
        var maxYExt = mask.Bounds.Y2;
        for (int yExt = minYExt; yExt <= maxYExt; yExt++)
        {
            var symmetricDiffScanLine = mask.GetScanLineAt(yExt).SymmetricDifference(mask.GetScanLineAt(yExt + 1));
            numPixelVert += symmetricDiffScanLine.GetVoxelCount();
        }

        // Row differences count horizontal edges, each one pixel wide (X), while the two ends
        // counted per item are vertical edges, each one pixel tall (Y). Take a solid 3×2 block
        // stored as one item per row, with empty lines outside it: the items give 4 and the
        // differences give 3+0+3=6, so the result is 6·X + 4·Y.
        return numPixelVert * pixelSize.X + numPixelHorz * pixelSize.Y;
    }
}
