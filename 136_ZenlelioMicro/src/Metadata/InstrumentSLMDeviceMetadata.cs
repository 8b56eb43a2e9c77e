using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Stores Spatial Light Modulator Device metadata.
/// </summary>
public class InstrumentSLMDeviceMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// Held outside the value store; the clone, load and save overrides below are what keep it.
    /// </summary>
    private string? name = null;


    /// <summary>
    /// Gets/sets the name of the SLM Device (registered in the Zen software).
    /// </summary>
    public string? Name { get => name; set => name = value; }

    /// <summary>
    /// Gets/sets the hardware Version of the SLM Device.
    /// </summary>
    public string? HardwareVersion { get => GetValue(nameof(HardwareVersion), string.Empty); set => SetValue(nameof(HardwareVersion), value); }

    /// <summary>
    /// Gets/sets the pixel pitch (on sample plane) in µm
    /// </summary>
    public double PixelPitch { get => GetValue(nameof(PixelPitch), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(PixelPitch)); else SetValue(nameof(PixelPitch), value); } }

    /// <summary>
    /// Gets/sets the magnification from SLM plane into the sample space (objective magnification divided by tube lens magnification).
    /// </summary>
    public double MagnificationIntoSampleSpace { get => GetValue(nameof(MagnificationIntoSampleSpace), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(MagnificationIntoSampleSpace)); else SetValue(nameof(MagnificationIntoSampleSpace), value); } }

    /// <summary>
    /// Gets/sets the wavelength of the user top handle
    /// </summary>
    public double WavelengthTop { get => GetValue(nameof(WavelengthTop), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(WavelengthTop)); else SetValue(nameof(WavelengthTop), value); } }

    /// <summary>
    /// Gets/sets the wavelength of the user center handle
    /// </summary>
    public double WavelengthCenter { get => GetValue(nameof(WavelengthCenter), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(WavelengthCenter)); else SetValue(nameof(WavelengthCenter), value); } }

    /// <summary>
    /// Gets/sets the wavelength of the user bottom handle
    /// </summary>
    public double WavelengthBottom { get => GetValue(nameof(WavelengthBottom), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(WavelengthBottom)); else SetValue(nameof(WavelengthBottom), value); } }

    /// <summary>
    /// Gets/sets the alignment X/Y offset of the user top handle
    /// </summary>
    public double AlignmentOffsetTop { get => GetValue(nameof(AlignmentOffsetTop), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(AlignmentOffsetTop)); else SetValue(nameof(AlignmentOffsetTop), value); } }

    /// <summary>
    /// Gets/sets the alignment X/Y offset of the user center handle
    /// </summary>
    public double AlignmentOffsetCenter { get => GetValue(nameof(AlignmentOffsetCenter), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(AlignmentOffsetCenter)); else SetValue(nameof(AlignmentOffsetCenter), value); } }

    /// <summary>
    /// Gets/sets the alignment X/Y offset of the user bottom handle
    /// </summary>
    public double AlignmentOffsetBottom { get => GetValue(nameof(AlignmentOffsetBottom), double.NaN); set { if (double.IsNaN(value)) Storage.RemoveElement(nameof(AlignmentOffsetBottom)); else SetValue(nameof(AlignmentOffsetBottom), value); } }

    /// <summary>
    /// Returns a clone of this instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public new InstrumentSLMDeviceMetadata Clone()
    {
        var clone = new InstrumentSLMDeviceMetadata();
        AddClonedItems(clone);
        return clone;
    }

    /// <summary>
    /// Performs a deep copy.
    /// </summary>
    /// <param name="store">The destination store.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        // Copy stored values through the base, then the name field it does not track.
        base.AddClonedItems(store);
        if (store is InstrumentSLMDeviceMetadata clone)
        {
            clone.name = name;
        }
    }

    /// <summary>
    /// Loads InstrumentSLMDevice Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // An absent Name attribute gives an empty string, not null.
        name = st.GetAttributeValue("Name", string.Empty);
    }

    /// <summary>
    /// Saves InstrumentSLMDevice Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Null or empty names are not written, so the attribute is optional in saved files.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue("Name", name);
        }
    }

    /// <summary>
    /// Gets the schema path.
    /// </summary>
    /// <returns>Schema path.</returns>
    protected override string[] GetSchemaPath() => ["InstrumentSLMDevice"];
}
