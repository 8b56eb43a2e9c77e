/*
 * Holds one process-wide, static catalogue of metadata data sources that other code can list,
 * extend and look up. The static constructor fills two separate collections with the same six
 * entries: a frequent subset and a full list. Only the full list grows, through
 * MergeDataSourceItems, and both lookup methods scan only the full list in insertion order,
 * returning the first match.
 */
namespace Zenlelio.Micro.Metadata;

public static class MetadataPathPool
{
    const string AdditionalMetadataPathPoolFileName = "MetadataPathPool.xml";

    static string additionalMetadataPathFileName;
    static MetadataListItemCollection dataSourceItems;
    static MetadataListItemCollection frequentDataSourceItems;


    // Constructors ==========================================================================
    #region --- Constructors ----

    static MetadataPathPool()
    {
        // The value is a bare file name with no directory, and nothing in this class changes it
        // after this assignment.
        additionalMetadataPathFileName = AdditionalMetadataPathPoolFileName;
        dataSourceItems = new MetadataListItemCollection();
        frequentDataSourceItems = new MetadataListItemCollection();

        // Each collection gets its own MetadataListItem instances, so changing an entry in one
        // list does not show through the other.
        frequentDataSourceItems.Add(new MetadataListItem("ImageRelativeTime", "Relative Time", "DataSource_ImageRelativeTime", "ImageRelativeTime", "TimeSpan"));
        frequentDataSourceItems.Add(new MetadataListItem("AcquisitionTime", "Acquisition Time", "DataSource_AcquisitionTime", "AcquisitionTime"));
        frequentDataSourceItems.Add(new MetadataListItem("ImageRelFocusPosition", "Relative Focus", "DataSource_ImageRelFocusPosition", "ImageRelFocusPosition", "Distance"));
        frequentDataSourceItems.Add(new MetadataListItem("FocusPosition", "Focus Position", "DataSource_FocusPosition", "FocusPosition", "Distance"));
        frequentDataSourceItems.Add(new MetadataListItem("ExposureTime", "Exposure Time", "DataSource_ExposureTime", "ExposureTime", "TimeSpan"));
        frequentDataSourceItems.Add(new MetadataListItem("MultiChannelName", "Multichannel Name", "DataSource_MultiChannelName", "MultiChannelName"));

        // Merged items are appended after these six, so these keep their places as the first
        // candidates in the lookups below.
        dataSourceItems.Add(new MetadataListItem("ImageRelativeTime", "Relative Time", "DataSource_ImageRelativeTime", "ImageRelativeTime", "TimeSpan"));
        dataSourceItems.Add(new MetadataListItem("AcquisitionTime", "Acquisition Time", "DataSource_AcquisitionTime", "AcquisitionTime", "DateTime"));
        dataSourceItems.Add(new MetadataListItem("ImageRelFocusPosition", "Relative Focus", "DataSource_ImageRelFocusPosition", "ImageRelFocusPosition", "Distance"));
        dataSourceItems.Add(new MetadataListItem("FocusPosition", "Focus Position", "DataSource_FocusPosition", "FocusPosition", "Distance"));
        dataSourceItems.Add(new MetadataListItem("ExposureTime", "Exposure Time", "DataSource_ExposureTime", "ExposureTime", "TimeSpan"));
        dataSourceItems.Add(new MetadataListItem("MultiChannelName", "Multichannel Name", "DataSource_MultiChannelName", "MultiChannelName"));
    }

    #endregion


    // Object Model ==========================================================================
    #region --- Object Model ----

    public static string AdditionalMetadataPathFileName
    {
        get
        {
            return additionalMetadataPathFileName;
        }
    }

    public static MetadataListItemCollection DataSourceItems
    {
        get
        {
            return dataSourceItems;
        }
    }


    public static MetadataListItemCollection FrequentDataSourceItems
    {
        get
        {
            return frequentDataSourceItems;
        }
    }

    #endregion


    // Operations ============================================================================
    #region --- Operations ---

    public static void MergeDataSourceItems(MetadataListItemCollection newDataSources)
    {
        // A null argument makes the foreach throw a NullReferenceException before anything is
        // added.
        foreach (MetadataListItem item in newDataSources)
        {
            // Existing entries win: an item is added only when no entry with an equal Value is
            // found. Each added item is at once part of dataSourceItems, so a later item in
            // newDataSources with the same Value is skipped too.
            if (dataSourceItems.GetAtValue(item.Value) is null)
            {
                dataSourceItems.Add(item);
            }
        }
    }


    public static MetadataListItem? GetMetadataListItemWithDisplayValue(string? displayValue)
    {
        foreach (MetadataListItem item in dataSourceItems)
        {
            // This compares the string form of DisplayValue by ordinal, case-sensitive equality
            // and skips entries whose DisplayValue is null.
            if (item.DisplayValue is not null && item.DisplayValue.ToString() == displayValue)
            {
                return item;
            }
        }
        return null;
    }

    public static string GetDisplayValueWithValue(string value)
    {
        foreach (MetadataListItem item in dataSourceItems)
        {
            if (item.Value is not null && item.Value.ToString() == value)
            {
                // Falls back to Text when the matched entry has no DisplayValue, and an unknown
                // value yields string.Empty rather than null.
                return item.DisplayValue != null ? item.DisplayValue.ToString() : item.Text;
            }
        }
        return string.Empty;
    }

    #endregion
}
