/*
 * Measures holes in a segment's Z projection. The 3D region mask is flattened along Z and the
 * enclosed regions of the flat mask are found. Their cell counts give the hole count, summed size,
 * fraction and area. The member attributes index the outputs as Count, Area, VoxelCount,
 * Percentage, independent of declaration order.
 */
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;
using System.Buffers.Binary;
using System.Diagnostics.CodeAnalysis;
using calnera.objectstore.data;
using calnera.units;
using calnera.units.arithmetic;
using System.Threading;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record HolesProjectionZFeature: IFeature
    {
        [UnitlessFeatureMember("Count", 0, ValueDataType.Int64)]
        public long Count { get; init; }

        [UnitlessFeatureMember("Percentage", 3, ValueDataType.Float64)]
        public double Percentage { get; init; }

        [UnitlessFeatureMember("VoxelCount", 2, ValueDataType.Int64)]
        public long VoxelCount { get; init; }

        [AreaFeatureMember("Area", 1)]
        public double Area { get; init; }
    }

    public class HolesProjectionZFeatureDescriptor : FeatureDescriptor<HolesProjectionZFeature>
    {
        public const string ID = "calnera.analysis.features.holes-projected";
        public HolesProjectionZFeatureDescriptor() : base(ID, "Hole Statistics Projection (XY/Z)")
        {
        }

        public override string Group => "Segments";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Mesh | ObjectParts.Voxel;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
          return (ObjectType) objectTypeID switch
          {
            ObjectType.Segment => true,
            _ => false
          };
        }

        public override HolesProjectionZFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var obj = context.GetObject(objectId) as SegmentObject;
            if (obj is null)
                return null;

            // A segment without geometries produces no feature.
            if (obj.Geometries.Count == 0)
                return null;

            var regionMask = obj.GetRegionMask();

            var projection = RegionMaskOperations3D.ZProjection(regionMask);

            var inclusions = RegionMaskOperations.GetInclusions(projection);

            // Summed over all inclusions. Despite the name, it counts cells of the flat
            // projection.
            long totalVoxelCountInZUnclosed = 0;

            foreach (var inclusion in inclusions)
            {
                totalVoxelCountInZUnclosed += inclusion.GetVoxelCount();
            }

            var pixelSize = context.GetPixelSize(obj);

            // Percentage is a fraction, not a percent, and its denominator adds the hole cells to
            // the projection's own count. For example, 20 hole cells beside 80 projection cells
            // give 20 / 100 = 0.2. Area multiplies the hole count by the X and Y pixel sizes only.
            return new HolesProjectionZFeature
            {
                Count = inclusions.Length,
                Percentage = (double)totalVoxelCountInZUnclosed / (totalVoxelCountInZUnclosed + projection.GetVoxelCount()),
                VoxelCount = totalVoxelCountInZUnclosed,
                Area = Area.SquareMicroMeters(totalVoxelCountInZUnclosed * pixelSize.X * pixelSize.Y).Value
            };
        }
    }
}
