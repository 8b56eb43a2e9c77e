using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentEmStage element.
/// </summary>
public class InstrumentEmStageMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// An attribute field; StageType is kept in the base store instead.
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
    /// Gets or sets the stage type.
    /// </summary>
    /// <value>The stage type.</value>
    public string StageType
    {
        get
        {
            // Unset reads as an empty string, never null.
            return GetValue(Keys.StageType, string.Empty);
        }
        set
        {
            SetValue(Keys.StageType, value);
        }
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:InstrumentEmStageMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:InstrumentEmStageMetadata" />.</returns>
    public InstrumentEmStageMetadata Clone()
    {
        var instrumentEmScanMetadata = new InstrumentEmStageMetadata();
        AddClonedItems(instrumentEmScanMetadata);
        // StageType is copied by the base; only the name is copied by hand in AddClonedItems.
        return instrumentEmScanMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentEmStageMetadata instrumentEmDetectorMetadata)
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
        // A missing attribute loads as an empty string.
        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // A null or empty name writes no attribute.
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
        return new[] { "InstrumentEmStage" };
    }
}
