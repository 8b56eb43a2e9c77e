using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentCylindricalLens element.
/// </summary>
public class InstrumentCylindricalLensMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// Kept as a field rather than a stored value because it is read from and written to an XML
    /// attribute, not a child element.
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
    /// Specifies whether the focal length is present.
    /// </summary>
    /// <value>True if the focal length is present; otherwise false.</value>
    public bool HasFocalLength => HasValue(Keys.FocalLength) && !double.IsNaN(FocalLength);

    /// <summary>
    /// Gets or sets the focal length.
    /// </summary>
    /// <value>The focal length.</value>
    public double FocalLength
    {
        get
        {
            // NaN is returned when the value is unset; HasFocalLength relies on this.
            return GetValue(Keys.FocalLength, double.NaN);
        }
        set
        {
            SetValue(Keys.FocalLength, value);
        }
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:InstrumentCylindricalLensMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:InstrumentCylindricalLensMetadata" />.</returns>
    public InstrumentCylindricalLensMetadata Clone()
    {
        var instrumentCylindricalLensMetadata = new InstrumentCylindricalLensMetadata();
        AddClonedItems(instrumentCylindricalLensMetadata);
        return instrumentCylindricalLensMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentCylindricalLensMetadata instrumentCylindricalLensMetadata)
        {
            // The name is not part of the base store, so it has to be copied here by hand.
            instrumentCylindricalLensMetadata.name = name;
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
        // Null and empty names are both left out, so they round-trip as an empty string.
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
        return new[] { "InstrumentCylindricalLens" };
    }
}
