using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentEmColumn element.
/// </summary>
public class InstrumentEmColumnMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// The only data of its own. Everything else comes from the base store.
    /// </summary>
    private string name;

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

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:InstrumentEmColumnMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:InstrumentEmColumnMetadata" />.</returns>
    public InstrumentEmColumnMetadata Clone()
    {
        var instrumentEmColumnMetadata = new InstrumentEmColumnMetadata();
        AddClonedItems(instrumentEmColumnMetadata);
        return instrumentEmColumnMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentEmColumnMetadata instrumentEmColumnMetadata)
        {
            // Set through the property; the effect is the same as assigning the field.
            instrumentEmColumnMetadata.Name = name;
        }
    }

    /// <summary>
    /// Loads this instance from the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to load from.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // A missing attribute loads as an empty string, not null.
        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // A null or empty name writes no attribute, so both reload as an empty string.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue(Keys.Name, name);
        }
    }

    /// <summary>
    /// Gets the XPath of the XML element in the scheme.
    /// </summary>
    /// <returns>The XML child path.</returns>
    protected override string[] GetSchemaPath()
    {
        // Element name used for this record in the schema.
        return new[] { "InstrumentEmColumn" };
    }
}
