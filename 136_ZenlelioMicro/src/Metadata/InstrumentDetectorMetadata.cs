using System.Windows;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the meta data of a InstrumentDetector element of an InstrumentScan instance (see the MDS schema).
/// </summary>
public class InstrumentDetectorMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// Kept as an attribute field; it is copied, loaded and saved separately from the stored
    /// values.
    /// </summary>
    private string name;
    /// <summary>
    /// Created lazily by DetectorAdapter, so null means no adapter data.
    /// </summary>
    private DetectorAdapterMetadata detectorAdapter;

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
    /// Gets the detector adapter.
    /// </summary>
    /// <value>The detector adapter.</value>
    public DetectorAdapterMetadata DetectorAdapter
    {
        get
        {
            // Reading the property creates the adapter, and HasDetectorAdapter becomes true from
            // then on.
            if (detectorAdapter == null)
            {
                detectorAdapter = new DetectorAdapterMetadata();
            }

            return detectorAdapter;
        }
    }

    /// <summary>
    /// Specifies whether DetectorAdapter information is present.
    /// </summary>
    /// <value>True if DetectorAdapter information is present; otherwise false.</value>
    public bool HasDetectorAdapter => detectorAdapter != null;

    /// <summary>
    /// Gets or sets the amplification gain.
    /// </summary>
    /// <value>The amplification gain.</value>
    public double AmplificationGain
    {
        get
        {
            // Like the other numeric values, NaN means not set.
            return GetValue(Keys.AmplificationGain, double.NaN);
        }
        set
        {
            SetValue(Keys.AmplificationGain, value);
        }
    }

    /// <summary>
    /// Gets or sets the gain.
    /// </summary>
    /// <value>The gain.</value>
    public double Gain
    {
        get
        {
            return GetValue(Keys.Gain, double.NaN);
        }
        set
        {
            SetValue(Keys.Gain, value);
        }
    }

    /// <summary>
    /// Gets or sets the voltage.
    /// </summary>
    /// <value>The voltage.</value>
    public double Voltage
    {
        get
        {
            return GetValue(Keys.Voltage, double.NaN);
        }
        set
        {
            SetValue(Keys.Voltage, value);
        }
    }

    /// <summary>
    /// Gets or sets the zoom.
    /// </summary>
    /// <value>The zoom.</value>
    public Size Zoom
    {
        // Zoom is stored as one text value. When it is missing or cannot be parsed, it reads as a
        // Size of NaN by NaN instead of zero.
        get => Storage.GetElementValue(Keys.Zoom, string.Empty).GetSizeFromString(new Size(double.NaN, double.NaN));
        // Written in invariant culture, so files read the same way under any locale.
        set => Storage.SetElementValue(Keys.Zoom, value.GetInvariantStringFromSize());
    }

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
    /// Gets or sets the offset.
    /// </summary>
    /// <value>The offset.</value>
    public double Offset
    {
        get
        {
            return GetValue(Keys.Offset, double.NaN);
        }
        set
        {
            SetValue(Keys.Offset, value);
        }
    }

    /// <summary>
    /// Gets or sets the default gamma.
    /// </summary>
    /// <value>The default gamma.</value>
    public double GammaDefault
    {
        get
        {
            return GetValue(Keys.GammaDefault, double.NaN);
        }
        set
        {
            SetValue(Keys.GammaDefault, value);
        }
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:InstrumentDetectorMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:InstrumentDetectorMetadata" />.</returns>
    public InstrumentDetectorMetadata Clone()
    {
        var instrumentDetectorMetadata = new InstrumentDetectorMetadata();
        AddClonedItems(instrumentDetectorMetadata);
        return instrumentDetectorMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentDetectorMetadata instrumentDetectorMetadata)
        {
            if (detectorAdapter != null)
            {
                // Deep copy of the adapter, including its own manufacturer and micro lens array.
                instrumentDetectorMetadata.detectorAdapter = detectorAdapter.Clone();
            }

            // Strings are immutable, so copying the reference is enough.
            instrumentDetectorMetadata.name = name;
        }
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
        // In the XML the child is called "Adapter", not "DetectorAdapter". Load and save must keep
        // using the same name.
        if (name == "Adapter")
        {
            // The getter creates the adapter before loading, so after loading an Adapter element
            // HasDetectorAdapter is true.
            st1.LoadElementData(DetectorAdapter);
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
        // The same "Adapter" element name as in loading. A null adapter writes nothing under it.
        st.SaveElementDataOrRemoveElement("Adapter", detectorAdapter);
        // Empty names are not written, so they reload as an empty string.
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
        return new[] { "InstrumentDetector" };
    }
}
