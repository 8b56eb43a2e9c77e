/*
 * SIM processing options kept as named entries in the base store, each paired with a Has check.
 * Numeric options read as NaN and text options as an empty string when unset, and Clone depends
 * only on the base copying since no state lives outside the store.
 */
namespace Zenlelio.Micro.Metadata;

public class SIMProcessingSettingsMetadata : MetadataStore
{
    public bool HasSABCEpsilon =>
        HasValue(nameof(SABCEpsilon));

    public double SABCEpsilon
    {
        // NaN as the default lets a caller detect a missing number with double.IsNaN as well as
        // through HasSABCEpsilon; NaN never equals itself, so compare with IsNaN rather than ==.
        get => GetValue(nameof(SABCEpsilon), double.NaN);
        set => SetValue(nameof(SABCEpsilon), value);
    }

    public bool HasSABCDecay =>
        HasValue(nameof(SABCDecay));

    public double SABCDecay
    {
        get => GetValue(nameof(SABCDecay), double.NaN);
        set => SetValue(nameof(SABCDecay), value);
    }

    public bool HasNormalizeMode =>
        HasValue(nameof(NormalizeMode));

    public string NormalizeMode
    {
        get => GetValue(nameof(NormalizeMode), string.Empty);
        set => SetValue(nameof(NormalizeMode), value);
    }

    public bool HasFilterName =>
        HasValue(nameof(FilterName));

    public string FilterName
    {
        get => GetValue(nameof(FilterName), string.Empty);
        set => SetValue(nameof(FilterName), value);
    }

    public bool HasFilterHarmonics =>
        HasValue(nameof(FilterHarmonics));

    public string FilterHarmonics
    {
        get => GetValue(nameof(FilterHarmonics), string.Empty);
        set => SetValue(nameof(FilterHarmonics), value);
    }

    public bool HasFilterSize =>
        HasValue(nameof(FilterSize));

    public double FilterSize
    {
        get => GetValue(nameof(FilterSize), double.NaN);
        set => SetValue(nameof(FilterSize), value);
    }

    public SIMProcessingSettingsMetadata Clone()
    {
        var result = new SIMProcessingSettingsMetadata();

        AddClonedItems(result);

        return result;
    }

    /// <summary>
    /// Overrides the schema path with the single segment SIMProcessingSettings.
    /// </summary>
    protected override string[] GetSchemaPath()
    {
        return ["SIMProcessingSettings"];
    }
}
