
/*
 * Wraps a single optional SIM processing settings child: it is created lazily by its getter,
 * deep-copied on Clone, filled when an element named ProcessingSettings is loaded and saved from
 * its backing field so that saving does not create it.
 */
namespace Zenlelio.Micro.Metadata;

public class AppliancesSIMMetadata : MetadataStore
{
    private SIMProcessingSettingsMetadata? processingSettings;

    public bool HasProcessingSettings => processingSettings != null;

    public SIMProcessingSettingsMetadata ProcessingSettings
    {
        get
        {
            processingSettings ??= new SIMProcessingSettingsMetadata();

            return processingSettings;
        }

        set => processingSettings = value;
    }

    public AppliancesSIMMetadata Clone()
    {
        var result = new AppliancesSIMMetadata();

        AddClonedItems(result);

        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        // When the target is some other store type, only the base items are copied.
        if (store is AppliancesSIMMetadata storeTyped)
        {
            if (processingSettings != null)
            {
                storeTyped.processingSettings = processingSettings.Clone();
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
            case nameof(ProcessingSettings):
                // Reading through the property creates the settings object on demand, so the
                // element's data always has a target to load into.
                st1.LoadElementData(ProcessingSettings);
                break;

            default:
                res = false;
                break;
        }

        return res;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        st.SaveElementDataOrRemoveElement(nameof(ProcessingSettings), processingSettings);
    }

    /// <summary>
    /// Overrides the schema path with the single segment SIMData.
    /// </summary>
    protected override string[] GetSchemaPath()
    {
        return ["SIMData"];
    }
}
