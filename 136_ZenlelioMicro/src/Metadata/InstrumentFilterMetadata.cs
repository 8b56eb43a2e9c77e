using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentFilter element.
/// </summary>
public class InstrumentFilterMetadata : InstrumentMetadataStore
{
    private string name;
    /// <summary>
    /// Created lazily by TransmittanceRange, so null means no range data.
    /// </summary>
    private TransmittanceRangeMetadata transmittanceRange;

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
    /// Gets the transmittance range.
    /// </summary>
    /// <value>The transmittance range.</value>
    public TransmittanceRangeMetadata TransmittanceRange
    {
        get
        {
            // Reading the property creates an empty range, so HasTransmittanceRange turns true as
            // a side effect.
            if (transmittanceRange == null)
            {
                transmittanceRange = new TransmittanceRangeMetadata();
            }

            return transmittanceRange;
        }
    }

    /// <summary>
    /// Specifies whether transmittance range information is present.
    /// </summary>
    /// <value>True if transmittance range information is present; otherwise false.</value>
    public bool HasTransmittanceRange => transmittanceRange != null;

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    /// <value>The type.</value>
    public string Type
    {
        get
        {
            return GetValue(Keys.Type, string.Empty);
        }
        set
        {
            SetValue(Keys.Type, value);
        }
    }

    /// <summary>
    /// Only checks that the key exists; an empty stored string still counts as present.
    /// </summary>
    public bool HasType => HasValue(Keys.Type);

    /// <summary>
    /// Gets or sets the filter wheel.
    /// </summary>
    /// <value>The filter wheel.</value>
    public string FilterWheel
    {
        get
        {
            return GetValue(Keys.FilterWheel, string.Empty);
        }
        set
        {
            SetValue(Keys.FilterWheel, value);
        }
    }

    /// <summary>
    /// Same as HasType: presence of the key, not a non-empty value.
    /// </summary>
    public bool HasFilterWheel => HasValue(Keys.FilterWheel);

    /// <summary>
    /// Creates a deep copy of the specified <see cref="InstrumentFilterMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="InstrumentFilterMetadata" />.</returns>
    public InstrumentFilterMetadata Clone()
    {
        var instrumentFilterMetadata = new InstrumentFilterMetadata();
        AddClonedItems(instrumentFilterMetadata);
        return instrumentFilterMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentFilterMetadata instrumentFilterMetadata)
        {
            if (transmittanceRange != null)
            {
                // Deep copy of the range, so editing the copy's cut-in or cut-out leaves the
                // source unchanged.
                instrumentFilterMetadata.transmittanceRange = transmittanceRange.Clone();
            }

            // The name is not part of the base store, so it is copied here.
            instrumentFilterMetadata.name = name;
        }
    }

    protected override string[] GetSchemaPath()
    {
        return new[] { "InstrumentFilter" };
    }

    /// <summary>
    /// Loads the specified storage element.
    /// </summary>
    /// <param name="st1">The storage element to load.</param>
    /// <returns>True if the element was loaded; otherwise false.</returns>
    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (base.LoadSingleElement(st1))
        {
            return true;
        }

        var num = true;
        var name = st1.Name;
        // The element name is taken from the property name, so renaming the property changes the
        // XML name as well.
        if (name == nameof(TransmittanceRange))
        {
            // The getter creates the range before loading into it.
            st1.LoadElementData(TransmittanceRange);
        }
        else
        {
            num = false;
        }

        return num;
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
        // Uses the same nameof-based element name as loading. A null range writes nothing under
        // it.
        st.SaveElementDataOrRemoveElement(nameof(TransmittanceRange), transmittanceRange);
        // A null or empty name writes no attribute.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue(Keys.Name, name);
        }
    }
}
