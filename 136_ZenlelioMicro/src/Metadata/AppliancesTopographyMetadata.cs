
/*
 * Keeps two optional children, a scaling record and a collection of data items, each created
 * lazily by its getter and deep-copied on Clone. GetScalingItem and SetScalingItem treat the
 * scaling record as holding a single item at index 0. Loading routes elements named
 * TopographyScaling or Items to these children after the base class declines them, and saving
 * passes each field together with its Has flag.
 */
namespace Zenlelio.Micro.Metadata;

public class AppliancesTopographyMetadata : MetadataStore
{
    private TopographyDataItemMetadataCollection? items;

    private TopographyScalingMetadata? topographyScaling;

    public bool HasTopographyScaling => topographyScaling != null;

    /// <summary>
    /// Unlike HasTopographyScaling, an existing but empty collection counts as absent.
    /// </summary>
    public bool HasItems => items is { Count: > 0 };

    public TopographyScalingMetadata TopographyScaling
    {
        get
        {
            topographyScaling ??= new TopographyScalingMetadata();

            return topographyScaling;
        }

        set => topographyScaling = value;
    }

    public TopographyDataItemMetadataCollection Items
    {
        get
        {
            items ??= new TopographyDataItemMetadataCollection();

            return items;
        }

        set => items = value;
    }

    /// <summary>
    /// HasTopographyScaling is checked first so a read never creates an empty scaling record; with
    /// no record or no items the result is null.
    /// </summary>
    public TopographyScalingItemMetadata? GetScalingItem() => HasTopographyScaling && TopographyScaling.HasItems ? TopographyScaling.Items[0] : null;

    public void SetScalingItem(TopographyScalingItemMetadata item)
    {
        if (item == null)
        {
            return;
        }

        // Any previous items are dropped so the list holds exactly this one, the one
        // GetScalingItem returns; touching TopographyScaling creates the record if it was absent.
        TopographyScaling.Items.Clear();
        TopographyScaling.Items.Add(item);
    }

    public AppliancesTopographyMetadata Clone()
    {
        var result = new AppliancesTopographyMetadata();

        AddClonedItems(result);

        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        if (store is AppliancesTopographyMetadata storeTyped)
        {
            if (topographyScaling != null)
            {
                storeTyped.topographyScaling = topographyScaling.Clone();
            }

            if (items != null)
            {
                storeTyped.items = items.Clone();
            }
        }
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (base.LoadSingleElement(st1))
        {
            return true;
        }

        var res = true;

        switch (st1.Name)
        {
            case nameof(TopographyScaling):
                st1.LoadElementData(TopographyScaling);
                break;

            case nameof(Items):
                st1.LoadElementData(Items);
                break;

            default:
                res = false;
                break;
        }

        return res;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        st.SaveElementDataOrRemoveElement(nameof(TopographyScaling), topographyScaling, HasTopographyScaling);
        st.SaveElementDataOrRemoveElement(nameof(Items), items, HasItems);
    }

    protected override string[] GetSchemaPath()
    {
        return ["TopographyData"];
    }
}
