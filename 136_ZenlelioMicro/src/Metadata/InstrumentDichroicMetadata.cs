using System.Text;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the data of a InstrumentDichroic element.
/// </summary>
public class InstrumentDichroicMetadata : InstrumentMetadataStore
{
    private string name;
    /// <summary>
    /// Null until first read or load. HasWavelengths treats both null and empty as absent.
    /// </summary>
    private List<double> wavelengths;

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
    /// Gets the wavelengths.
    /// </summary>
    /// <value>The wavelengths.</value>
    public List<double> Wavelengths
    {
        get
        {
            if (wavelengths == null)
            {
                // Reading Wavelengths creates an empty list, but HasWavelengths stays false until
                // an item is added.
                wavelengths = [];
            }

            return wavelengths;
        }
        set
        {
            // The assigned list is kept as is, not copied, so later changes by the caller show up
            // here.
            wavelengths = value;
        }
    }

    /// <summary>
    /// Specifies whether Wavelengths information is present.
    /// </summary>
    /// <value>True if Wavelengths information is present; otherwise false.</value>
    public bool HasWavelengths => wavelengths is { Count: > 0 };

    /// <summary>
    /// Gets the wavelengths string.
    /// </summary>
    /// <returns>A string of all wavelengths (or empty string).</returns>
    public string GetWavelengthsString()
    {
        // Example: wavelengths 488 and 561 give "488, 561". Numbers use the current culture's
        // format, so the text is for display, not for parsing.
        StringBuilder sb = new StringBuilder(string.Empty);
        if (wavelengths != null)
        {
            for (int i = 0; i < wavelengths.Count; i++)
            {
                // The separator is added only between items, so there is no leading or trailing
                // comma.
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }

                sb.Append(wavelengths[i].ToString());
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="InstrumentDichroicMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="InstrumentDichroicMetadata" />.</returns>
    public InstrumentDichroicMetadata Clone()
    {
        var instrumentDichroicMetadata = new InstrumentDichroicMetadata();
        AddClonedItems(instrumentDichroicMetadata);
        return instrumentDichroicMetadata;
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    protected override void ClearCore()
    {
        base.ClearCore();
        // Setting the field to null drops the whole list, so HasWavelengths is false after
        // clearing.
        wavelengths = null;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" /> .
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add the items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentDichroicMetadata instrumentDichroicMetadata)
        {
            // An empty list is not copied, so the copy holds null and reads as having no
            // wavelengths, the same as the source.
            if (HasWavelengths)
            {
                // Builds a new list so that the copy and the source never share one list instance.
                instrumentDichroicMetadata.wavelengths = new List<double>((wavelengths.ToArray().Clone() as double[]) ?? []);
            }

            instrumentDichroicMetadata.name = name;
        }
    }

    /// <summary>
    /// Loads this instance from the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to load from.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Old values are removed first so that loading replaces the list instead of adding to it.
        if (HasWavelengths)
        {
            wavelengths.Clear();
        }

        IXStorage element = st.GetElement(Keys.Wavelengths);
        if (element != null)
        {
            IXStorage[] elements = element.GetElements(Keys.Wavelength);
            foreach (IXStorage imageStorage in elements)
            {
                // The Wavelengths getter creates the list if needed. A value that cannot be parsed
                // is added as NaN, so the count still matches the number of elements.
                Wavelengths.Add(PropertyConverter.GetDoubleFromInvariantString(imageStorage.Value, double.NaN));
            }
        }

        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // The old element is removed first, so an empty list leaves no stale Wavelengths element
        // in the file.
        st.RemoveElement(Keys.Wavelengths);
        if (HasWavelengths)
        {
            IXStorage storage = st.OpenElement(Keys.Wavelengths);
            foreach (double wavelength in wavelengths)
            {
                // One child element per value, in list order. Loading reads them back in the same
                // order.
                storage.AddElementValue(Keys.Wavelength, wavelength);
            }
        }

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
        return new[] { "InstrumentDichroic" };
    }
}
