using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentIncubation element.
/// </summary>
public class InstrumentIncubationMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// An attribute field; the other text values of this record are kept in the base store.
    /// </summary>
    private string name;

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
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

    /// <summary>
    /// Gets or sets the user defined name.
    /// </summary>
    /// <value>The user defined name.</value>
    public string UserDefinedName
    {
        get
        {
            // UserDefinedName is a stored element value, unlike Name, which is an attribute. Unset
            // reads as an empty string.
            return GetValue(Keys.UserDefinedName, string.Empty);
        }
        set
        {
            SetValue(Keys.UserDefinedName, value);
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
    /// Gets or sets the temperature control mode.
    /// </summary>
    /// <value>The temperature control mode.</value>
    public string TemperatureControlMode
    {
        get
        {
            // Kept as free text; no set of allowed modes is enforced here.
            return GetValue(Keys.TemperatureControlMode, string.Empty);
        }
        set
        {
            SetValue(Keys.TemperatureControlMode, value);
        }
    }

    /// <summary>
    /// Gets or sets the temperature control parameter set.
    /// </summary>
    /// <value>The temperature control parameter set.</value>
    public string TemperatureControlParameterSet
    {
        get
        {
            // Also free text, with an empty string when unset.
            return GetValue(Keys.TemperatureControlParameterSet, string.Empty);
        }
        set
        {
            SetValue(Keys.TemperatureControlParameterSet, value);
        }
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="InstrumentIncubationMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="InstrumentIncubationMetadata" />.</returns>
    public InstrumentIncubationMetadata Clone()
    {
        var instrumentIncubationMetadata = new InstrumentIncubationMetadata();
        AddClonedItems(instrumentIncubationMetadata);
        // The four stored text values are copied by the base; only the name is copied by hand.
        return instrumentIncubationMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentIncubationMetadata instrumentIncubationMetadata)
        {
            // The name is not part of the base store, so it is copied here.
            instrumentIncubationMetadata.name = name;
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
        // Null and empty names both write no attribute, so both reload as an empty string.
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
        return new[] { "InstrumentIncubation" };
    }
}
