
/*
 * Holds an optional SEM parameters child on top of the base metadata store and takes part in the
 * base class's clone, load and save passes. The child is created lazily by its getter, so
 * HasParameters reports whether one exists without creating it, and Clone copies it deeply through
 * AddClonedItems.
 */
namespace Zenlelio.Micro.Metadata;

public class AppliancesSEMMetadata : MetadataStore
{
    private SEMParametersMetadata? parameters;

    public bool HasParameters => parameters != null;

    public SEMParametersMetadata Parameters
    {
        get
        {
            parameters ??= new SEMParametersMetadata();

            return parameters;
        }
        set => parameters = value;
    }

    public AppliancesSEMMetadata Clone()
    {
        var result = new AppliancesSEMMetadata();

        AddClonedItems(result);
        
        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        if (store is AppliancesSEMMetadata storeTyped)
        {
            if (parameters != null)
            {
                storeTyped.parameters = parameters.Clone();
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
            case nameof(Parameters):
                st1.LoadElementData(Parameters);
                break;

            default:
                res = false;
                break;
        }

        return res;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        // Passing the field rather than the Parameters property keeps saving from creating an
        // empty child as a side effect of the lazy getter.
        st.SaveElementDataOrRemoveElement(nameof(Parameters), parameters);
    }
}
