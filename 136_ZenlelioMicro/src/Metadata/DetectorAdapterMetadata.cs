using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the meta data of a DetectorAdapter element.
/// </summary>
public class DetectorAdapterMetadata : MetadataStore
{
    /// <summary>
    /// Created lazily by the Manufacturer getter, so a null field means no manufacturer data. This
    /// lets HasManufacturer and saving tell "absent" apart from "empty".
    /// </summary>
    private ManufacturerMetadata manufacturer;
    /// <summary>
    /// Created lazily by the MicroLensArray getter. It stays null until it is read or loaded.
    /// </summary>
    private MicroLensArrayMetadata microLensArray;

    /// <summary>
    /// Gets or sets the magnification.
    /// </summary>
    /// <value>The magnification.</value>
    public double Magnification
    {
        get
        {
            // NaN marks a magnification that was never set, so callers must test with double.IsNaN
            // rather than comparing to zero.
            return GetValue("Magnification", double.NaN);
        }
        set
        {
            SetValue("Magnification", value);
        }
    }

    /// <summary>
    /// Gets the manufacturer.
    /// </summary>
    /// <value>The manufacturer.</value>
    public ManufacturerMetadata Manufacturer
    {
        get
        {
            // Reading this property creates the record, so after the first read HasManufacturer is
            // true even if nothing is set on it.
            if (manufacturer == null)
            {
                manufacturer = new ManufacturerMetadata();
            }

            return manufacturer;
        }
    }

    /// <summary>
    /// Specifies whether Manufacturer information is present.
    /// </summary>
    /// <value>True if manufacturer information is present; otherwise false.</value>
    public bool HasManufacturer => manufacturer != null;

    /// <summary>
    /// Gets the micro lens array.
    /// </summary>
    /// <value>The micro lens array.</value>
    public MicroLensArrayMetadata MicroLensArray
    {
        get
        {
            // Same lazy creation as Manufacturer: any read makes HasMicroLensArray true.
            return microLensArray ?? (microLensArray = new MicroLensArrayMetadata());
        }
    }

    /// <summary>
    /// Specifies whether MicroLensArray information is present.
    /// </summary>
    /// <value>True if MicroLensArray information is present; otherwise false.</value>
    public bool HasMicroLensArray => microLensArray != null;

    /// <summary>
    /// Creates a deep copy of the specified <see cref="T:DetectorAdapterMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="T:DetectorAdapterMetadata" />.</returns>
    public DetectorAdapterMetadata Clone()
    {
        var detectorAdapterMetadata = new DetectorAdapterMetadata();
        // Stored values and both child records are copied through the override chain, so the copy
        // shares no child instance with this one.
        AddClonedItems(detectorAdapterMetadata);
        return detectorAdapterMetadata;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is DetectorAdapterMetadata detectorAdapterMetadata)
        {
            // A missing child stays null in the copy, so the copy reports the same Has* state as
            // the source.
            if (manufacturer != null)
            {
                detectorAdapterMetadata.manufacturer = manufacturer.Clone();
            }

            if (microLensArray != null)
            {
                detectorAdapterMetadata.microLensArray = microLensArray.Clone();
            }
        }
    }

    /// <summary>
    /// Loads the specified storage element.
    /// </summary>
    /// <param name="st1">The storage element to load.</param>
    /// <returns>True if the element was loaded; otherwise false.</returns>
    protected override bool LoadSingleElement(IXStorage st1)
    {
        // Elements known to the base class are handled first; only the rest are matched here.
        if (base.LoadSingleElement(st1))
        {
            return true;
        }

        var num = true;
        switch (st1.Name)
        {
            case "Manufacturer":
                // Going through the getter creates the record before loading into it.
                st1.LoadElementData(Manufacturer);
                break;
            case Keys.MicroLensArray:
                st1.LoadElementData(MicroLensArray);
                break;
            default:
                // Returning false lets a caller know the element was not recognised here.
                num = false;
                break;
        }

        return num;
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // When the field is null, nothing is written under this name, so an untouched manufacturer
        // adds no element.
        st.SaveElementDataOrRemoveElement("Manufacturer", manufacturer);
        st.SaveElementDataOrRemoveElement(Keys.MicroLensArray, microLensArray);
    }

    /// <summary>
    /// Gets the XPath of the XML element in the scheme.
    /// </summary>
    /// <returns>The XML child path.</returns>
    protected override string[] GetSchemaPath()
    {
        return new[] { "DetectorAdapter" };
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    protected override void ClearCore()
    {
        base.ClearCore();
        // Clearing drops the manufacturer and the micro lens array, so HasManufacturer and
        // HasMicroLensArray turn false.
        manufacturer = null;
        microLensArray = null;
    }

    private static class Keys
    {
        /// <summary>
        /// The key equals the element name used in the XML, "MicroLensArray".
        /// </summary>
        public const string MicroLensArray = nameof(MicroLensArray);
    }
}
