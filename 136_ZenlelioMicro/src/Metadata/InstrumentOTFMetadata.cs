using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Instrument OTF metadata.
/// </summary>
public class InstrumentOTFMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// The correction collar setting during acquisition (e.g. for immersion objectives).
    /// </summary>
    public string Correction
    {
        // An absent correction setting reads as an empty string, so callers cannot tell "not
        // recorded" from an empty value.
        get => GetValue(nameof(Correction), string.Empty);
        set => SetValue(nameof(Correction), value);
    }

    /// <summary>
    /// Immersion liquid used for the corresponding objective (in case the objective needs immersion).
    /// </summary>
    public string Immersion
    {
        get => GetValue(nameof(Immersion), string.Empty);
        set => SetValue(nameof(Immersion), value);
    }

    /// <summary>
    /// Numerical aperture of the lens.
    /// </summary>
    public double LensNA
    {
        // NaN is the default, so an unset aperture is distinguishable from zero; compare with
        // double.IsNaN, not ==.
        get => GetValue(nameof(LensNA), double.NaN);
        set => SetValue(nameof(LensNA), value);
    }

    /// <summary>
    /// Product nominal Magnification (objective)
    /// </summary>
    public double NominalMagnification
    {
        // Unset reads as NaN; any product computed from it, such as a total magnification, is NaN
        // too.
        get => GetValue(nameof(NominalMagnification), double.NaN);
        set => SetValue(nameof(NominalMagnification), value);
    }

    /// <summary>
    /// Calibrated Magnification (Objective, Optovar, Taublier)
    /// </summary>
    public double CalibratedMagnification
    {
        get => GetValue(nameof(CalibratedMagnification), double.NaN);
        set => SetValue(nameof(CalibratedMagnification), value);
    }

    /// <summary>
    /// Working distance of the objective in micrometers.
    /// </summary>
    public double WorkingDistance
    {
        get => GetValue(nameof(WorkingDistance), double.NaN);
        set => SetValue(nameof(WorkingDistance), value);
    }

    /// <summary>
    /// Indicates whether or not an iris is present in the light path.
    /// </summary>
    public bool Iris
    {
        // An absent element reads as false, so "no iris" and "never recorded" look the same.
        get => GetValue(nameof(Iris), false);
        set => SetValue(nameof(Iris), value);
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public new InstrumentOTFMetadata Clone()
    {
        var clone = new InstrumentOTFMetadata();
        // The base copy fills the new store, so all stored values travel to the clone without
        // per-property code.
        AddClonedItems(clone);
        return clone;
    }

    /// <summary>
    /// Gets the schema path.
    /// </summary>
    /// <returns>Schema path.</returns>
    protected override string[] GetSchemaPath() => ["InstrumentOTF"];
}
