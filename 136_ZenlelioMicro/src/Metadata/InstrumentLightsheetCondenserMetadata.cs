using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>Contains the data of a InstrumentLightsheetCondenser element.</summary>
public class InstrumentLightsheetCondenserMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// An attribute field; LightsheetNA is kept in the base store instead.
    /// </summary>
    private string name;

    /// <summary>Gets or sets the name.</summary>
    /// <value>The name.</value>
    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    /// <summary>Gets or sets the lightsheet na.</summary>
    /// <value>The lightsheet na.</value>
    public double LightsheetNA
    {
        get
        {
            // NaN means the numerical aperture was not set; test with double.IsNaN.
            return GetValue(Keys.LightsheetNA, double.NaN);
        }
        set
        {
            SetValue(Keys.LightsheetNA, value);
        }
    }

    /// <summary>Clones the specified <see cref="T:MetadataStore" />.</summary>
    /// <returns>
    /// A deep copy of the specified <see cref="T:InstrumentLightsheetCondenserMetadata" />.</returns>
    public InstrumentLightsheetCondenserMetadata Clone()
    {
        var instrumentLightsheetCondenserMetadata = new InstrumentLightsheetCondenserMetadata();
        // LightsheetNA is copied by the base; only the name is copied by hand in AddClonedItems.
        AddClonedItems(instrumentLightsheetCondenserMetadata);
        return instrumentLightsheetCondenserMetadata;
    }

    /// <summary>Adds the cloned items.</summary>
    /// <param name="store">The store.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentLightsheetCondenserMetadata instrumentLightsheetCondenserMetadata)
        {
            // The name is not part of the base store, so it is copied here.
            instrumentLightsheetCondenserMetadata.name = name;
        }
    }

    /// <summary>Loads from XML core.</summary>
    /// <param name="st">The st.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // A missing attribute gives an empty string.
        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>Saves to XML core.</summary>
    /// <param name="st">The st.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // A null or empty name writes no attribute.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue(Keys.Name, name);
        }
    }

    /// <summary>Gets the schema path.</summary>
    /// <returns>The XML child path.</returns>
    protected override string[] GetSchemaPath()
    {
        // Element name used for this record in the schema.
        return new[] { "InstrumentLightsheetCondenser" };
    }
}
