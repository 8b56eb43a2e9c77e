/*
 * Reports where a segment's mask data begins and ends, and how many items it holds, in the
 * coordinates the region mask itself uses. CreateInstance walks from the 3D mask to its layers at
 * Z1 and Z2. From there it takes the top row of the first layer and the bottom row of the last,
 * then fills a ScanlineStatisticsFeature. Any empty step returns an all-zero record.
 */
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider;


public class ScanlineStatisticsFeatureDescriptor
  : FeatureDescriptor<ScanlineStatisticsFeature>
{
    public const string ID = "calnera.analysis.features.scanline-stats";

    public ScanlineStatisticsFeatureDescriptor()
      : base(id: ID, name: "Scanline Statistics")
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
        // A null object also fails this pattern test, so a missing object gives null. Empty masks
        // further down give a zero-filled record instead.
        if (segment is not SegmentObject)
        {
            return null;
        }
        RegionMask3D regionMask3D = segment.GetRegionMask();
        if (regionMask3D.IsEmpty)
        {
            return new ScanlineStatisticsFeature();
        }
        // The layer at Z1 is checked on its own, apart from the whole-mask check above.
        var firstRegionMask = regionMask3D.GetRegionMask(regionMask3D.Z1);
        if (firstRegionMask.IsEmpty)
        {
            return new ScanlineStatisticsFeature();
        }
        // Only the top row's scanline is read, so FirstX is that row's X1 on the lowest layer. It
        // is not the smallest X over the whole mask.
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
        // Likewise, LastX is X2 of the bottom row on the highest layer.
        var lastScanline = lastRegionMask.GetScanLineAt(lastRegionMask.Bounds.Y2);
        if (lastScanline.IsEmpty())
        {
            return new ScanlineStatisticsFeature();
        }
        // ItemCount adds Items.Length over every scanline of every layer, so two layers with 3 and
        // 2 items give 5.
        return new ScanlineStatisticsFeature()
        {
            FirstX = firstScanline.X1,
            FirstY = firstRegionMask.Bounds.Y1,
            FirstZ = regionMask3D.Z1,
            LastX = lastScanline.X2,
            LastY = lastRegionMask.Bounds.Y2,
            LastZ = regionMask3D.Z2,
            ItemCount = regionMask3D.RegionMasks.Sum(pair => pair.Value.GetAllScanLines().Sum(scanline => scanline.Items.Length))
        };
    }
}
