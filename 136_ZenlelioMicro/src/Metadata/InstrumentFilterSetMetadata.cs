using System.Collections.ObjectModel;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Contains the meta data of a InstrumentFilterSet element (see the MDS schema).
/// </summary>
public class InstrumentFilterSetMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// Null until read or loaded. A reference without a non-empty Id counts as absent.
    /// </summary>
    private ObjectReference dichroicRef;
    /// <summary>
    /// These collections hold only ids. Filters are resolved against an InstrumentMetadata at call
    /// time, not stored here.
    /// </summary>
    private ObjectReferenceCollection emissionFilterReferences;
    private ObjectReferenceCollection excitationFilterReferences;
    /// <summary>
    /// An attribute field, kept apart from the references.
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
    /// Specifies whether dichroic reference information is present.
    /// </summary>
    /// <value>True if dichroic reference information is present; otherwise false.</value>
    public bool HasDichroicRef => dichroicRef is { Id: { Length: > 0 } };

    /// <summary>
    /// Gets or sets the dichroic reference.
    /// </summary>
    /// <value>The dichroic reference.</value>
    public ObjectReference DichroicRef
    {
        get
        {
            if (dichroicRef == null)
            {
                dichroicRef = new ObjectReference();
            }

            return dichroicRef;
        }
        set
        {
            dichroicRef = value;
        }
    }

    /// <summary>
    /// Specifies whether emission filter references are present.
    /// </summary>
    /// <value>True if emission filter references are present; otherwise false.</value>
    public bool HasEmissionFilterReferences => emissionFilterReferences is { Count: > 0 };

    /// <summary>
    /// Gets or sets the emission filter reference information.
    /// </summary>
    /// <value>The emission filter references.</value>
    public ObjectReferenceCollection EmissionFilterReferences
    {
        get
        {
            if (emissionFilterReferences == null)
            {
                // The collection gets the element name used for each of its reference items.
                emissionFilterReferences = new ObjectReferenceCollection(Keys.EmissionFilterRef);
            }

            return emissionFilterReferences;
        }
        set
        {
            emissionFilterReferences = value;
        }
    }

    /// <summary>
    /// Specifies whether excitation filter references are present.
    /// </summary>
    /// <value>True if excitation filter references are present; otherwise false.</value>
    public bool HasExcitationFilterReferences => excitationFilterReferences is { Count: > 0 };

    /// <summary>
    /// Gets or sets the excitation filter reference information.
    /// </summary>
    /// <value>The excitation filter references.</value>
    public ObjectReferenceCollection ExcitationFilterReferences
    {
        get
        {
            if (excitationFilterReferences == null)
            {
                excitationFilterReferences = new ObjectReferenceCollection(Keys.ExcitationFilterRef);
            }

            return excitationFilterReferences;
        }
        set
        {
            excitationFilterReferences = value;
        }
    }

    /// <summary>
    /// Gets the dichroic.
    /// </summary>
    /// <value>The dichroic.</value>
    public InstrumentDichroicMetadata GetDichroic(InstrumentMetadata instrumentMetadata)
    {
        // A null instrumentMetadata, or one without dichroics, gives null rather than throwing.
        if (HasDichroicRef && instrumentMetadata is { HasDichroics: true })
        {
            // The lookup runs on every call; nothing is cached, so later changes to the
            // instrument's dichroics are seen. It may return null when the id has no match.
            return instrumentMetadata.Dichroics.Find(dichroicRef.Id);
        }

        return null;
    }

    /// <summary>
    /// Gets the emission filters.
    /// </summary>
    /// <value>The emission filters.</value>
    public Collection<InstrumentFilterMetadata> GetEmissionFilters(InstrumentMetadata instrumentMetadata)
    {
        // Always returns a collection, empty when nothing can be resolved, so callers need no null
        // check.
        Collection<InstrumentFilterMetadata> collection = [];
        if (HasEmissionFilterReferences && instrumentMetadata is { HasFilters: true })
        {
            foreach (var emissionFilterReference in emissionFilterReferences)
            {
                // Empty ids and ids that do not resolve are skipped silently, so the result can be
                // shorter than the reference list. Order follows the references.
                if (!string.IsNullOrEmpty(emissionFilterReference.Id))
                {
                    InstrumentFilterMetadata findFilter = instrumentMetadata.Filters.Find(emissionFilterReference.Id);
                    if (findFilter != null)
                    {
                        collection.Add(findFilter);
                    }
                }
            }
        }

        return collection;
    }

    /// <summary>
    /// Gets the excitation filters.
    /// </summary>
    /// <value>The excitation filters.</value>
    public Collection<InstrumentFilterMetadata> GetExcitationFilters(InstrumentMetadata instrumentMetadata)
    {
        Collection<InstrumentFilterMetadata> collection = [];
        // Same resolution rules as GetEmissionFilters, applied to the excitation references.
        if (HasExcitationFilterReferences && instrumentMetadata is { HasFilters: true })
        {
            foreach (var excitationFilterReference in excitationFilterReferences)
            {
                // Empty ids and ids with no matching filter are skipped, so the result may be
                // shorter than the reference list.
                if (!string.IsNullOrEmpty(excitationFilterReference.Id))
                {
                    InstrumentFilterMetadata findFilter = instrumentMetadata.Filters.Find(excitationFilterReference.Id);
                    if (findFilter != null)
                    {
                        collection.Add(findFilter);
                    }
                }
            }
        }

        return collection;
    }

    /// <summary>
    /// Gets the dichroic wavelengths string.
    /// </summary>
    /// <returns>The dichroic wavelength string.</returns>
    public string GetDichroicWavelengthsString(InstrumentMetadata instrumentMetadata)
    {
        InstrumentDichroicMetadata dichroic = GetDichroic(instrumentMetadata);
        if (dichroic != null)
        {
            return dichroic.GetWavelengthsString();
        }

        // An empty string when the dichroic reference is missing or unresolved.
        return string.Empty;
    }

    /// <summary>
    /// Gets the emission wavelengths string.
    /// </summary>
    /// <returns>The emission wavelength string.</returns>
    public string GetEmissionWavelengthsString(InstrumentMetadata instrumentMetadata)
    {
        // Example: two emission filters with ranges 500–550 and 600–650 give "500 - 550, 600 -
        // 650".
        return GetWavelengthsString(GetEmissionFilters(instrumentMetadata));
    }

    /// <summary>
    /// Gets the excitation wavelengths string.
    /// </summary>
    /// <returns>The excitation wavelength string.</returns>
    public string GetExcitationWavelengthsString(InstrumentMetadata instrumentMetadata)
    {
        return GetWavelengthsString(GetExcitationFilters(instrumentMetadata));
    }

    /// <summary>
    /// Creates a deep copy of the specified <see cref="InstrumentFilterSetMetadata" />.
    /// </summary>
    /// <returns>A deep copy of the specified <see cref="InstrumentFilterSetMetadata" />.</returns>
    public InstrumentFilterSetMetadata Clone()
    {
        var instrumentFilterSetMetadata = new InstrumentFilterSetMetadata();
        AddClonedItems(instrumentFilterSetMetadata);
        return instrumentFilterSetMetadata;
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    protected override void ClearCore()
    {
        base.ClearCore();
        // Setting all three to null makes every Has* reference check false.
        dichroicRef = null;
        emissionFilterReferences = null;
        excitationFilterReferences = null;
    }

    /// <summary>
    /// Adds the items of this instance to the specified <see cref="T:MetadataStore" />.
    /// </summary>
    /// <param name="store">The <see cref="T:MetadataStore" /> to add items to.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentFilterSetMetadata instrumentFilterSetMetadata)
        {
            if (dichroicRef != null)
            {
                // References are cloned, not shared. The filters and dichroic they point to are
                // not copied.
                instrumentFilterSetMetadata.dichroicRef = dichroicRef.Clone();
            }

            if (emissionFilterReferences != null)
            {
                instrumentFilterSetMetadata.emissionFilterReferences = emissionFilterReferences.Clone();
            }

            if (excitationFilterReferences != null)
            {
                instrumentFilterSetMetadata.excitationFilterReferences = excitationFilterReferences.Clone();
            }

            instrumentFilterSetMetadata.name = name;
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
        switch (st1.Name)
        {
            // Each key is the element name, so load and save must use the same key names.
            case Keys.DichroicRef:
                st1.LoadElementData(DichroicRef);
                break;
            case Keys.EmissionFilters:
                // The getter creates the collection before loading into it.
                st1.LoadElementData(EmissionFilterReferences);
                break;
            case Keys.ExcitationFilters:
                st1.LoadElementData(ExcitationFilterReferences);
                break;
            default:
                num = false;
                break;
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
        name = st.GetAttributeValue(Keys.Name, string.Empty);
    }

    /// <summary>
    /// Saves this instance to the specified storage element.
    /// </summary>
    /// <param name="st">The storage element to save to.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // A reference object with an empty Id is still written here, because only null is skipped.
        st.SaveElementDataOrRemoveElement(Keys.DichroicRef, dichroicRef);
        // Passing the Has* flag means an existing but empty collection also writes no element.
        st.SaveElementDataOrRemoveElement(Keys.EmissionFilters, emissionFilterReferences, HasEmissionFilterReferences);
        st.SaveElementDataOrRemoveElement(Keys.ExcitationFilters, excitationFilterReferences,
            HasExcitationFilterReferences);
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
        return new[] { "InstrumentFilterSet" };
    }

    /// <summary>
    /// Joins one "cut-in - cut-out" pair per filter with ", ". A null or empty collection gives an
    /// empty string.
    /// </summary>
    private static string GetWavelengthsString(Collection<InstrumentFilterMetadata> filters)
    {
        var result = string.Empty;
        if (filters != null)
        {
            foreach (var filter in filters)
            {
                if (!filter.HasTransmittanceRange)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(result))
                {
                    result += ", ";
                }

                // Filters without a range are skipped above, so reading TransmittanceRange here
                // creates nothing. Numbers use the current culture.
                result += filter.TransmittanceRange.CutIn + " - " + filter.TransmittanceRange.CutOut;
            }
        }

        return result;
    }
}
