/*
 * Holds system-level SEM values as strings in the base key/value store, each read as an empty
 * string when unset, plus a Name kept outside the store. Because Name lives in its own field,
 * clone, load and save each handle it explicitly after calling the base implementation: it is
 * copied across, read from and written to a Name attribute rather than an element.
 */
namespace Zenlelio.Micro.Metadata;

public class SEMSystemParametersMetadata : MetadataStore
{
    /// <summary>
    /// Kept in a private field rather than the store, so it is handled separately in clone, load
    /// and save, and unlike the string properties below it may be null.
    /// </summary>
    private string? name;

    /// <summary>
    /// The Name property is a plain wrapper around the field with no lazy default.
    /// </summary>
    public string? Name
    { 
        get => name;
        set => name = value;
    }

    /// <summary>
    /// Like the SEM parameter values, every property here is keyed by its own name via nameof, so
    /// renaming one changes the key it reads and writes.
    /// </summary>
    public string ProbeCurrent
    {
        get => GetValue(nameof(ProbeCurrent), "");
        set => SetValue(nameof(ProbeCurrent), value);
    }

    public string ElectronDose
    {
        get => GetValue(nameof(ElectronDose), "");
        set => SetValue(nameof(ElectronDose), value);
    }

    public string FilamentType
    {
        get => GetValue(nameof(FilamentType), "");
        set => SetValue(nameof(FilamentType), value);
    }

    public string FilamentCurrent
    {
        get => GetValue(nameof(FilamentCurrent), "");
        set => SetValue(nameof(FilamentCurrent), value);
    }

    public string OptiBeamMode
    {
        get => GetValue(nameof(OptiBeamMode), "");
        set => SetValue(nameof(OptiBeamMode), value);
    }

    public string ApertureSelection
    {
        get => GetValue(nameof(ApertureSelection), "");
        set => SetValue(nameof(ApertureSelection), value);
    }

    public string VPAperture
    {
        get => GetValue(nameof(VPAperture), "");
        set => SetValue(nameof(VPAperture), value);
    }

    public string AirWaterMode
    {
        get => GetValue(nameof(AirWaterMode), "");
        set => SetValue(nameof(AirWaterMode), value);
    }

    public string StageTemperature
    {
        get => GetValue(nameof(StageTemperature), "");
        set => SetValue(nameof(StageTemperature), value);
    }

    public string BeamCurrent
    {
        get => GetValue(nameof(BeamCurrent), "");
        set => SetValue(nameof(BeamCurrent), value);
    }

    public string ExtractorVoltage
    {
        get => GetValue(nameof(ExtractorVoltage), "");
        set => SetValue(nameof(ExtractorVoltage), value);
    }

    public string ExtractionCurrent
    {
        get => GetValue(nameof(ExtractionCurrent), "");
        set => SetValue(nameof(ExtractionCurrent), value);
    }

    public string ApertureNumber
    {
        get => GetValue(nameof(ApertureNumber), "");
        set => SetValue(nameof(ApertureNumber), value);
    }

    public string HighCurrentMode
    {
        get => GetValue(nameof(HighCurrentMode), "");
        set => SetValue(nameof(HighCurrentMode), value);
    }

    public string FIBVoltage
    {
        get => GetValue(nameof(FIBVoltage), "");
        set => SetValue(nameof(FIBVoltage), value);
    }

    public string FIBMode
    {
        get => GetValue(nameof(FIBMode), "");
        set => SetValue(nameof(FIBMode), value);
    }

    public string FIBProbeCurrent
    {
        get => GetValue(nameof(FIBProbeCurrent), "");
        set => SetValue(nameof(FIBProbeCurrent), value);
    }

    public string FIBAperture
    {
        get => GetValue(nameof(FIBAperture), "");
        set => SetValue(nameof(FIBAperture), value);
    }

    public string FIBGISChannel
    {
        get => GetValue(nameof(FIBGISChannel), "");
        set => SetValue(nameof(FIBGISChannel), value);
    }

    public SEMSystemParametersMetadata Clone()
    {
        var result = new SEMSystemParametersMetadata();

        AddClonedItems(result);

        return result;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        if (store is SEMSystemParametersMetadata storeTyped)
        {
            // Strings are immutable, so sharing the reference gives the copy an independent value.
            storeTyped.name = name;
        }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        // string.Empty is passed as the fallback for a missing attribute, and the assignment
        // replaces whatever name was set before loading.
        name = st.GetAttributeValue(nameof(Name), string.Empty);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        // Null and empty names both write no attribute, so after a save and reload the two cannot
        // be told apart.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue(nameof(Name), Name);
        }
    }
}
