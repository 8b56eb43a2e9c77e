using System.Collections.ObjectModel;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// One topography data item: its textures and height maps, each a subset of the image.
/// </summary>
public class TopographyDataItemMetadata : MetadataStore
{
    private TopographyTextureMetadataCollection? textures;

    private TopographyHeightMapMetadataCollection? heightMaps;

    public string? Id { get; set; }

    public TopographyTextureMetadataCollection Textures
    {
        get => textures ??= new TopographyTextureMetadataCollection();
        set => textures = value;
    }

    public TopographyHeightMapMetadataCollection HeightMaps
    {
        get => heightMaps ??= new TopographyHeightMapMetadataCollection();
        set => heightMaps = value;
    }

    public new TopographyDataItemMetadata Clone()
    {
        var result = new TopographyDataItemMetadata();
        AddClonedItems(result);
        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is TopographyDataItemMetadata storeTyped)
        {
            storeTyped.Id = Id;
            storeTyped.textures = textures?.Clone();
            storeTyped.heightMaps = heightMaps?.Clone();
        }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        Id = st.GetAttributeValue<string?>(nameof(Id), null);
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        switch (st1.Name)
        {
            case nameof(Textures):
                st1.LoadElementData(Textures);
                return true;
            case nameof(HeightMaps):
                st1.LoadElementData(HeightMaps);
                return true;
            default:
                return base.LoadSingleElement(st1);
        }
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        if (Id != null)
        {
            st.SetAttributeValue(nameof(Id), Id);
        }

        st.SaveElementDataOrRemoveElement(nameof(Textures), textures, textures is { Count: > 0 });
        st.SaveElementDataOrRemoveElement(nameof(HeightMaps), heightMaps, heightMaps is { Count: > 0 });
    }

    protected override void ClearCore()
    {
        base.ClearCore();
        Id = null;
        textures = null;
        heightMaps = null;
    }

    protected override string[] GetSchemaPath()
    {
        return ["TopographyData", "Items", "Item"];
    }
}

/// <summary>
/// A texture or height map of a topography data item: an id and the image subset holding it.
/// </summary>
public abstract class TopographySubsetMetadata : MetadataStore
{
    private SubsetBounds? bounds;

    public string? Id { get; set; }

    public SubsetBounds Bounds
    {
        get => bounds ??= new SubsetBounds();
        set => bounds = value;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is TopographySubsetMetadata storeTyped)
        {
            storeTyped.Id = Id;
            storeTyped.bounds = bounds?.Clone();
        }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        Id = st.GetAttributeValue<string?>(nameof(Id), null);
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (st1.Name == nameof(Bounds))
        {
            st1.LoadElementData(Bounds);
            return true;
        }

        return base.LoadSingleElement(st1);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        if (Id != null)
        {
            st.SetAttributeValue(nameof(Id), Id);
        }

        st.SaveElementDataOrRemoveElement(nameof(Bounds), bounds, bounds != null);
    }

    protected override void ClearCore()
    {
        base.ClearCore();
        Id = null;
        bounds = null;
    }
}

/// <summary>A texture of a topography data item.</summary>
public class TopographyTextureMetadata : TopographySubsetMetadata
{
    protected override string[] GetSchemaPath() => ["TopographyData", "Items", "Item", "Textures", "Texture"];
}

/// <summary>A height map of a topography data item, with the scaling of its height values.</summary>
public class TopographyHeightMapMetadata : TopographySubsetMetadata
{
    private TopographyHeightMapScalingMetadata? scaling;

    public TopographyHeightMapScalingMetadata Scaling
    {
        get => scaling ??= new TopographyHeightMapScalingMetadata();
        set => scaling = value;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is TopographyHeightMapMetadata storeTyped)
        {
            storeTyped.scaling = (TopographyHeightMapScalingMetadata?)scaling?.Clone();
        }
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (st1.Name == nameof(Scaling))
        {
            st1.LoadElementData(Scaling);
            return true;
        }

        return base.LoadSingleElement(st1);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SaveElementDataOrRemoveElement(nameof(Scaling), scaling, scaling != null);
    }

    protected override void ClearCore()
    {
        base.ClearCore();
        scaling = null;
    }

    protected override string[] GetSchemaPath() => ["TopographyData", "Items", "Item", "HeightMaps", "HeightMap"];
}

/// <summary>The scaling of height values: a stored value times the factor gives the height in the unit.</summary>
public class TopographyHeightMapScalingMetadata : MetadataStore
{
    public double Factor
    {
        get => GetValue(nameof(Factor), 1.0);
        set => SetValue(nameof(Factor), value);
    }

    /// <summary>The unit of the heights, such as "µm"; empty when none is stored.</summary>
    public string Unit
    {
        get => GetValue(nameof(Unit), string.Empty);
        set => SetValue(nameof(Unit), value);
    }

    protected override string[] GetSchemaPath() => ["TopographyData", "Items", "Item", "HeightMaps", "HeightMap", "Scaling"];
}

/// <summary>
/// An ordered list of metadata stores saved as child elements of one name.
/// </summary>
public abstract class TopographyMetadataCollection<T, TSelf> : Collection<T>, IXPersistable
    where T : MetadataStore, new()
    where TSelf : TopographyMetadataCollection<T, TSelf>, new()
{
    protected abstract string ItemElementName { get; }

    public TSelf Clone()
    {
        var result = new TSelf();
        foreach (var item in this)
        {
            result.Add((T)item.Clone());
        }

        return result;
    }

    public void LoadFromXml(IXStorage st)
    {
        Clear();
        foreach (IXStorage itemStorage in st.GetElements(ItemElementName))
        {
            var item = new T();
            item.LoadFromXml(itemStorage);
            Add(item);
        }
    }

    public void SaveToXml(IXStorage st)
    {
        st.RemoveNodes();
        foreach (var item in this)
        {
            st.SaveAddElementData(ItemElementName, item);
        }
    }
}

public class TopographyDataItemMetadataCollection : TopographyMetadataCollection<TopographyDataItemMetadata, TopographyDataItemMetadataCollection>
{
    protected override string ItemElementName => "Item";
}

public class TopographyTextureMetadataCollection : TopographyMetadataCollection<TopographyTextureMetadata, TopographyTextureMetadataCollection>
{
    protected override string ItemElementName => "Texture";
}

public class TopographyHeightMapMetadataCollection : TopographyMetadataCollection<TopographyHeightMapMetadata, TopographyHeightMapMetadataCollection>
{
    protected override string ItemElementName => "HeightMap";
}

public class TopographyScalingItemMetadataCollection : TopographyMetadataCollection<TopographyScalingItemMetadata, TopographyScalingItemMetadataCollection>
{
    protected override string ItemElementName => "Item";
}

/// <summary>
/// One scaling of the topography data; its values stay in the kept elements of the store.
/// </summary>
public class TopographyScalingItemMetadata : MetadataStore
{
    protected override string[] GetSchemaPath() => ["TopographyData", "TopographyScaling", "Items", "Item"];
}

/// <summary>
/// The scalings of the topography data.
/// </summary>
public class TopographyScalingMetadata : MetadataStore
{
    private TopographyScalingItemMetadataCollection? items;

    public bool HasItems => items is { Count: > 0 };

    public TopographyScalingItemMetadataCollection Items
    {
        get => items ??= new TopographyScalingItemMetadataCollection();
        set => items = value;
    }

    public new TopographyScalingMetadata Clone()
    {
        var result = new TopographyScalingMetadata();
        AddClonedItems(result);
        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is TopographyScalingMetadata storeTyped)
        {
            storeTyped.items = items?.Clone();
        }
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (st1.Name == nameof(Items))
        {
            st1.LoadElementData(Items);
            return true;
        }

        return base.LoadSingleElement(st1);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SaveElementDataOrRemoveElement(nameof(Items), items, HasItems);
    }

    protected override void ClearCore()
    {
        base.ClearCore();
        items = null;
    }

    protected override string[] GetSchemaPath() => ["TopographyData", "TopographyScaling"];
}
