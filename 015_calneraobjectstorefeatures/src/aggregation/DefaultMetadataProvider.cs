/*
 * Resolves metadata text by key for groups and for single items. Group lookups answer Well from
 * the group name and take FileName, PlateId, StagePosition and ImageType from the group's first
 * item. Any other group key gives null. Item lookups answer Well and Field from the item's names
 * and pass other non-null keys to the region.
 */
using calnera.objectstore.aggregation;

namespace calnera.objectstore.features.aggregation;

public class DefaultMetadataProvider : IAggregationMetadataProvider
{
    public virtual string? GetGroupMetadata(AggregationDataGroup group, string metadataKey)
    {
        return metadataKey switch
        {
            "Well" => group.GroupName,
            "FileName" => GetFirstRegionMetadata(group, metadataKey),
            "PlateId" => GetFirstRegionMetadata(group, metadataKey),
            "StagePosition" => GetFirstRegionMetadata(group, metadataKey),
            "ImageType" => GetFirstRegionMetadata(group, metadataKey),
            _ => null
        };
    }

    public virtual string? GetRegionMetadata(AggregationDataItem item, string metadataKey)
    {
        return metadataKey switch
        {
            "Well" => item.GroupName,
            "Field" => item.ItemName,
            null => null,
            _ => item.Region.GetData(metadataKey)
        };
    }

    /// <summary>
    /// An empty group gives null instead of an item lookup.
    /// </summary>
    private string? GetFirstRegionMetadata(AggregationDataGroup group, string metadataKey)
    {
        var item = group.Items.FirstOrDefault();

        if (item != null)
        {
            return GetRegionMetadata(item, metadataKey);
        }

        return null;
    }
}
