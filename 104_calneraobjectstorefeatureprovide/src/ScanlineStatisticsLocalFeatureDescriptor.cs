/*
 * Computes the same scanline statistics as ScanlineStatisticsFeatureDescriptor, with X and Y
 * shifted by the image offset the context reports for the segment. The empty checks and the choice
 * of first and last scanline are identical; only the final step differs.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider;


public class ScanlineStatisticsLocalFeatureDescriptor
  : FeatureDescriptor<ScanlineStatisticsFeature>
{
    public const string ID = "calnera.analysis.features.scanline-stats-local";

    public ScanlineStatisticsLocalFeatureDescriptor()
      : base(id: ID, name: "Scanline Statistics (Local)")
    {
        Categories = ["Advanced"];
    }

    public override string Group => "Segments";

    public override ObjectParts GetRequiredParts()
    => ObjectParts.RegionMask;

    public override bool IsObjectSupported(byte objectTypeID)
      => objectTypeID == (byte)ObjectTypes.Segment;

    public override ScanlineStatisticsFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var segment = context.GetObject(objectId);
        // Null objects and non-segments give null. Empty masks below give an all-zero record that
        // is not shifted by any offset.
        if (segment is not SegmentObject)
        {
            return null;
        }
        RegionMask3D regionMask3D = segment.GetRegionMask();
        if (regionMask3D.IsEmpty)
        {
            return new ScanlineStatisticsFeature();
        }
        var firstRegionMask = regionMask3D.GetRegionMask(regionMask3D.Z1);
        if (firstRegionMask.IsEmpty)
        {
            return new ScanlineStatisticsFeature();
        }
        // FirstX comes from the top row of the lowest layer, and LastX from the bottom row of the
        // highest layer.
        var firstScanline = firstRegionMask.GetScanLineAt(firstRegionMask.Bounds.Y1);
        if (firstScanline.IsEmpty())
        {
            return new ScanlineStatisticsFeature();
        }
        var lastRegionMask = regionMask3D.GetRegionMask(regionMask3D.Z2);
        if (lastRegionMask.IsEmpty)
        {
            return new ScanlineStatisticsFeature();
        }
        var lastScanline = lastRegionMask.GetScanLineAt(lastRegionMask.Bounds.Y2);
        if (lastScanline.IsEmpty())
        {
            return new ScanlineStatisticsFeature();
        }
        // The offset is read only after every check passes, so empty masks never query it.
        var imageOffset = context.GetImageOffset(segment);
        // X and Y lose the offset while Z stays as stored, so X1 = 120 with offset X = 100 gives
        // FirstX = 20. ItemCount is unaffected.
        return new ScanlineStatisticsFeature()
        {
            FirstX = firstScanline.X1 - imageOffset.X,
            FirstY = firstRegionMask.Bounds.Y1 - imageOffset.Y,
            FirstZ = regionMask3D.Z1,
            LastX = lastScanline.X2 - imageOffset.X,
            LastY = lastRegionMask.Bounds.Y2 - imageOffset.Y,
            LastZ = regionMask3D.Z2,
            ItemCount = regionMask3D.RegionMasks.Sum(pair => pair.Value.GetAllScanLines().Sum(scanline => scanline.Items.Length))
        };
    }
}
