/*
 * Measures holes of a segment in 3D. Enclosed regions of its region mask are found directly,
 * without projecting, and their voxel counts give the hole count, summed voxels, fraction and
 * volume. The member indexes order the outputs as Count, Volume, VoxelCount, Percentage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record HolesFeature: IFeature
    {
        [UnitlessFeatureMember("Count", 0, ValueDataType.Int64)]
        public long Count { get; init; }

        [UnitlessFeatureMember("Percentage", 3, ValueDataType.Float64)]
        public double Percentage { get; init; }

        [UnitlessFeatureMember("VoxelCount", 2, ValueDataType.Int64)]
        public long VoxelCount { get; init; }

        [VolumeFeatureMember("Volume", 1)]
        public double Volume { get; init; }
    }

    public class HolesFeatureDescriptor : FeatureDescriptor<HolesFeature>
    {
        public const string ID = "calnera.analysis.features.holes";
        public HolesFeatureDescriptor() : base(ID, "Hole Statistics")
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

        public override HolesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            if (context.GetObject(objectId) is not SegmentObject obj)
                return null;

            // When Geometries is null, the lifted comparison is false, so only a non-null empty
            // collection returns here.
            if (obj.Geometries?.Count <= 0)
                return null;

            var regionMask = obj.GetRegionMask();

            // The cancellation token is passed into the inclusion search so the search can observe
            // cancellation.
            var inclusions = RegionMaskOperations3D.GetInclusions(regionMask, false, token);

            long totalVoxelCountInZUnclosed = 0;

            foreach (var inclusion in inclusions)
            {
                totalVoxelCountInZUnclosed += inclusion.GetVoxelCount();
            }

            var pixelSize = context.GetPixelSize(obj);

            // Percentage divides hole voxels by hole plus mask voxels, e.g. 50 and 950 give 0.05.
            // Volume multiplies the hole voxel count by all three pixel sizes.
            return new HolesFeature
            {
                Count = inclusions.Length,
                Percentage = totalVoxelCountInZUnclosed / (double)(totalVoxelCountInZUnclosed + regionMask.GetVoxelCount()),
                VoxelCount = totalVoxelCountInZUnclosed,
                Volume = Volume.CubicMicroMeters(totalVoxelCountInZUnclosed * pixelSize.X * pixelSize.Y * pixelSize.Z).Value
            };
        }
    }
}
