using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentEmDetector element.
/// </summary>
public class InstrumentEmDetectorMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// An attribute field, handled apart from the stored string values.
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
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    public string Type
    {
        get
        {
            // Unset string values read as an empty string, never null.
            return GetValue(Keys.Type, string.Empty);
        }
        set
        {
            SetValue(Keys.Type, value);
        }
    }

    /// <summary>
    /// Gets or sets the detector technology.
    /// </summary>
    /// <value>The detector technology.</value>
    public string DetectorTechnology
    {
        get
        {
            return GetValue(Keys.DetectorTechnology, string.Empty);
        }
        set
        {
            SetValue(Keys.DetectorTechnology, value);
        }
    }

    /// <summary>
    /// Gets or sets the electron sensitivity.
    /// </summary>
    /// <value>The electron sensitivity.</value>
    public string ElectronSensitivity
    {
        get
        {
            return GetValue(Keys.ElectronSensitivity, string.Empty);
        }
        set
        {
            SetValue(Keys.ElectronSensitivity, value);
        }
    }

    /// <summary>
    /// Gets or sets the ion sensitivity.
    /// </summary>
    /// <value>The ion sensitivity.</value>
    public string IonSensitivity
    {
        get
        {
            return GetValue(Keys.IonSensitivity, string.Empty);
        }
        set
        {
            SetValue(Keys.IonSensitivity, value);
        }
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:InstrumentEmDetectorMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:InstrumentEmDetectorMetadata" />.</returns>
    public InstrumentEmDetectorMetadata Clone()
    {
        var instrumentEmSourceMetadata = new InstrumentEmDetectorMetadata();
        AddClonedItems(instrumentEmSourceMetadata);
        // Only the name needs copying by hand; Type and the sensitivity values are stored values
        // handled by the base copy.
        return instrumentEmSourceMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentEmDetectorMetadata instrumentEmDetectorMetadata)
        {
            // The name is not part of the base store, so it is copied here.
            instrumentEmDetectorMetadata.Name = name;
        }
    }

    /// <summary>
    /// Loads this instance from the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to load from.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // A missing attribute gives an empty string.
        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Empty names are skipped, so an empty and a null name both save to no attribute.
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
        return new[] { "InstrumentEmDetector" };
    }
}
